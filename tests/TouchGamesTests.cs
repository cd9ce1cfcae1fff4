// Present chase, shark, the touch scenes and the studio. The page scenes answer with 3D moves and sounds that
// `show` cannot print, so these run the host in this process (its own HostApp, typed commands) and look at the scene the
// way the player does: where a thing is on the screen, what it is doing. The studio runs as a user starts it.
using System;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
	// One booted app for the class, alone in the test process while it runs: free packs downloaded, play screen.
	public sealed class TouchGamesApp : InProcessApp
	{
		public TouchGamesApp() : base(PageFolder(), "wait 8; tap FirstDownloadYesButton; wait 10; tap PlayButton; wait 2") { }

		public string Picture => Path.Combine(Data, "page.png");

		// A data folder holding the page picture the camera is shown.
		static string PageFolder()
		{
			string data = HostRun.NewDataFolder();
			byte[] px = new byte[360 * 640 * 3];
			for (int i = 0; i < px.Length; i += 3) { px[i] = (byte)(i % 1080 < 540 ? 220 : 40); px[i + 1] = 90; px[i + 2] = (byte)(i < px.Length / 2 ? 200 : 30); }
			using (FileStream f = File.Create(Path.Combine(data, "page.png"))) new ImageWriter().WritePng(px, 360, 640, ColorComponents.RedGreenBlue, f);
			return data;
		}
	}

	[CollectionDefinition("TouchGames in process", DisableParallelization = true)]
	public class TouchGamesCollection : ICollectionFixture<TouchGamesApp> { }

	[Collection("TouchGames in process")]
	public class TouchGamesTests
	{
		readonly TouchGamesApp host;

		public TouchGamesTests(TouchGamesApp host) { this.host = host; }

		string Do(string commands) => host.Do(commands);

		// The page's scene, freshly popped up: whatever scene was up is refreshed away first.
		GameObject Capture(string code)
		{
			Do($"tap RefreshButton; camera {host.Picture} {code}; wait 3");
			return Find(code);
		}

		static GameObject Find(string name) => Engine.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).LastOrDefault(g => g.name == name);

		static T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();

		static bool In(string animator, string state) => Get<Animator>(animator).GetCurrentAnimatorStateInfo(0).IsName(state);

		// Touches the top of the thing's collider where the camera shows it.
		void Touch(GameObject go)
		{
			Bounds b = go.GetComponent<Collider>().bounds;
			Vector3 p = Camera.main.WorldToScreenPoint(b.center + Vector3.up * b.extents.y);
			Do(FormattableString.Invariant($"touch {p.x:F0} {p.y:F0}"));
		}

		string Show() => host.Do("show");

		// Touching the opening present sends Geoffrey to it and starts the 20 s round; presents he reaches count;
		// at the end the score shows with a replay button, and replay clears it and sets out a new opening present.
		[Fact]
		public void PresentChaseScoresThePresentsCollectedInTheRoundAndReplays()
		{
			PresentChaseGame game = Capture("presentchase").GetComponentInChildren<PresentChaseGame>();
			Transform presents = game.presentHolder.transform;
			for (int i = 0; i < 4; i++)
			{
				while (presents.childCount == 0) Do("wait 0.1");
				Touch(presents.GetChild(0).gameObject);
				Do("wait 1.5");
			}
			Assert.Equal(PresentChaseGame.GameState.Running, game.CurrentState);
			Assert.True(game.presentsCollected >= 4);
			Do("wait 20");
			string over = Show();
			Assert.Contains("label Score: " + game.presentsCollected, over);
			Assert.Contains("button ReplayButton", over);
			Do("tap ReplayButton; wait 1.5");
			Assert.DoesNotContain("label Score", Show());
			Assert.Equal(PresentChaseGame.GameState.Pending, game.CurrentState);
			Assert.Equal(new Vector3(0f, 0f, 0.5f), presents.GetChild(0).localPosition);
		}

		// The timer bar shows the time left in eighths, rounded up: full at 20 s, 0.75 at 13 s, one eighth at 1 s; then time
		// is up, the bar goes and Geoffrey stops.
		[Fact]
		public void PresentChaseTimerShowsTheTimeLeftInEighths()
		{
			PresentChaseGame game = Capture("presentchase").GetComponentInChildren<PresentChaseGame>();
			UITexture bar = Get<UITexture>("TimerForeground");
			Do("wait 1.5");
			Touch(game.presentHolder.transform.GetChild(0).gameObject);
			foreach ((int left, float fill) in new[] { (20, 1f), (17, 0.875f), (13, 0.75f), (1, 0.125f) })
			{
				while (game.timeRemaining != left) Do("wait 0.1");
				Assert.Equal(fill, bar.fillAmount);
				Assert.True(bar.transform.parent.gameObject.activeInHierarchy);
			}
			Do("wait 1.1");
			Assert.Equal(PresentChaseGame.GameState.Over, game.CurrentState);
			Assert.False(bar.transform.parent.gameObject.activeInHierarchy);
			Assert.True(game.geoffrey.Locked);
		}

		// New presents appear one at a time, 0.5 to 1 from Geoffrey inside the 1 x 1 square about the page's centre; with
		// Geoffrey at a corner too far from the square, the present falls back to the centre.
		[Fact]
		public void PresentChaseSpawnsOnePresentNearGeoffreyOrAtTheCentre()
		{
			PresentChaseGame game = Capture("presentchase").GetComponentInChildren<PresentChaseGame>();
			Transform presents = game.presentHolder.transform, geoffrey = game.geoffrey.transform;
			Do("wait 1.5");
			for (int i = 0; i < 3; i++)
			{
				string taken = presents.GetChild(0).name;
				Touch(presents.GetChild(0).gameObject);
				Vector3? at = null;
				for (int f = 0; f < 60; f++)
				{
					Do("wait 0.03");
					Assert.True(presents.childCount <= 1);
					if (at == null && presents.childCount == 1 && presents.GetChild(0).name != taken) at = geoffrey.localPosition;
				}
				Vector3 p = presents.GetChild(0).localPosition;
				float d = Vector3.Distance(p, at.Value);
				Assert.True(d > 0.499f && d < 1.001f && Mathf.Abs(p.x) <= 0.5f && Mathf.Abs(p.z) <= 0.5f, p.ToString("F3") + " from " + at.Value.ToString("F3"));
			}
			game.presentSpawnDelay = new Vector2(4f, 4f);
			Touch(presents.GetChild(0).gameObject);
			Do("wait 1");
			Vector3 corner = Camera.main.WorldToScreenPoint(geoffrey.parent.TransformPoint(new Vector3(1f, 0f, 1.4f)));
			Do(FormattableString.Invariant($"touch {corner.x:F0} {corner.y:F0}; wait 3.5"));
			for (int f = 0; f < 200 && presents.childCount == 0; f++) Do("wait 0.03");
			Assert.Equal(Vector3.zero, presents.GetChild(0).localPosition);
		}

		// Touching the fish while the pointer shows saves it (it escapes); a touch after the pointer has gone does not.
		[Fact]
		public void SharkTouchInsideTheWindowSavesTheFishOutsideItDoesNot()
		{
			SharkInteraction shark = Capture("shark").GetComponent<SharkInteraction>();
			while (!shark.touchIndicator.activeSelf) Do("wait 0.1");
			Touch(shark.sharkTouchPoint);
			Assert.False(shark.touchIndicator.activeSelf);
			Assert.True(In("Fish", "escape"));
			while (!shark.touchIndicator.activeSelf) Do("wait 0.1");
			Assert.True(In("Fish", "swim"));
			while (shark.touchIndicator.activeSelf) Do("wait 0.1");
			Touch(shark.sharkTouchPoint);
			Do("wait 1");
			Assert.True(In("Fish", "swim"));
		}

		// The scenes with buttons: the train's toggle swaps train and track (and its icon), the whistle blows; the bus's
		// lights button turns night on, the horn sounds, and touching the bus moves it to the other lane.
		[Fact]
		public void TrainAndBusAnswerTheirButtonsAndTouch()
		{
			Capture("train");
			Assert.Contains("image ToggleButton: 64x64", Show());
			Do("tap ToggleButton; tap WhistleButton");
			Assert.True(Find("TrackView").activeSelf && !Find("TrainView").activeSelf);
			Assert.Contains("image ToggleButton: 32x32", Show());
			Assert.True(Get<AudioSource>("train").isPlaying);

			Capture("bus");
			Do("tap LightsButton; tap HornButton");
			Assert.True(Find("HeadLightBeams").activeSelf && Find("NightLights").activeSelf && !Find("DayLights").activeSelf);
			Assert.True(Get<AudioSource>("bus").isPlaying);
			Touch(Find("Bus"));
			Do("wait 1");
			Assert.Equal(-0.2f, Find("Bus").transform.localPosition.x, 3);
		}

		// The scenes touched in 3D: each answers a touch on its own part.
		[Fact]
		public void TouchScenesReactToTheirTouch()
		{
			Capture("fish");
			Touch(Find("FishTouchPoint"));
			Assert.True(In("Fish", "jump"));
			Do("wait 2");
			Assert.True(Get<AudioSource>("Fish").isPlaying);

			Capture("cow");
			Touch(Find("CowTouchPoint"));
			Assert.True(In("Cow", "jump"));
			Do("wait 1.2");
			Touch(Find("CowTouchPoint"));
			Assert.True(In("Cow", "graze"));

			Capture("horse");
			Touch(Find("BellyTouchPoint"));
			Do("wait 2");
			Touch(Find("HeadTouchPoint"));
			Assert.True(In("Horse", "sleeping idle") && Get<AudioSource>("Horse").isPlaying);

			Capture("dinosaur");
			Touch(Find("Volcano"));
			Do("wait 1");
			Assert.Equal(1f, Get<Light>("FireLight").intensity);

			Capture("pirateship");
			Touch(Find("PirateShip"));
			Assert.False(Get<PirateShip>("PirateShip").doRock);

			Capture("dragonfly");
			Touch(Find("Dragonfly"));
			Do("wait 0.5");
			Assert.True(In("Dragonfly", "fly"));

			// The butterfly's flight crosses the page in view: it is seen on the screen over 100 pixels from where it rested.
			Transform butterfly = Capture("butterfly").transform.Find("Butterfly");
			Vector2 rest = Camera.main.WorldToScreenPoint(butterfly.position);
			Touch(butterfly.gameObject);
			Do("wait 0.5");
			Assert.True(In("Butterfly", "fly"));
			bool seenAway = false;
			for (int i = 0; i < 40 && !seenAway; i++)
			{
				Do("wait 0.5");
				Vector2 p = Camera.main.WorldToScreenPoint(butterfly.position);
				seenAway = (p - rest).magnitude > 100f && p.x >= 0 && p.x < 720 && p.y >= 0 && p.y < 1280;
			}
			Assert.True(seenAway);

			// The boat swings round towards the touch on the water.
			Capture("sailboat");
			Do("touch 360 1000; wait 5");
			Assert.InRange(Find("SailboatRotation").transform.eulerAngles.y, 265f, 285f);
		}
	}

	[CollectionDefinition("Studio in process", DisableParallelization = true)]
	public class StudioCollection { }

	// The studio, started in this process with its log read.
	[Collection("Studio in process")]
	public class StudioTests
	{
		// The studio steps through the pages (wrapping round), activates, pauses and resets the page; every page shows
		// without an error, the Dot Day dot pops up in the colouring shown, and the pumpkin is carved from it, anew from the
		// next colouring; its upload completes.
		[Fact]
		public void StudioStepsPagesActivatesPausesResetsAndChangesColouring()
		{
			TextWriter stderr = Console.Error;
			StringWriter log = new StringWriter();
			Console.SetError(log);
			try
			{
				using InProcessApp studio = new InProcessApp(null, "wait 1", true);
				string[] shows = studio.Do("show; tap ActivateButton; tap PauseButton; show; tap PauseButton; tap ResetButton; tap NextPageButton; show; tap PrevPageButton; tap PrevPageButton; show").Split("scene: Studio").Skip(1).ToArray();
				var pages = StudioManager.Instance.pageInfos.Select(p => p.pageCode).ToList();
				Assert.Contains("label PageName: farm01", shows[0]);
				Assert.Contains("label PauseButtonLabel: Play", shows[1]);
				Assert.Contains("label PageName: farm02", shows[2]);
				Assert.Contains($"label PageCounts: Page {pages.Count - 1} ({pages.Count} total)", shows[3]);
				Assert.True(log.ToString().IndexOf("farm01: begin") < log.ToString().IndexOf("farm01: reset"));
				studio.Do(string.Concat(Enumerable.Repeat("tap NextPageButton; wait 2; ", pages.Count)));
				Assert.DoesNotContain("Exception", log.ToString());
				Assert.Contains("dotday: dot popped up", log.ToString());
				Vector3[] Carve()
				{
					studio.Do("tap ActivateButton; wait 1");
					return GameObject.Find("Pumpkin").GetComponent<MeshFilter>().sharedMesh.vertices;
				}
				studio.Do(string.Concat(Enumerable.Repeat("tap NextPageButton; ", pages.IndexOf("pumpkincarving") + 1)));
				Vector3[] first = Carve();
				studio.Do("tap NextTextureButton");
				Assert.False(first.SequenceEqual(Carve()));
				studio.Do("tap SubmitButton; wait 1; type NameInput Ana; type CaptionInput Grin; tap UploadButton; wait 3");
				Assert.Contains("PumpkinCarving:UploadSuccess", log.ToString());
				Assert.DoesNotContain("Exception", log.ToString());
			}
			finally { Console.SetError(stderr); }
		}
	}
}
