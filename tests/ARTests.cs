// The AR play screen, driven through the host: the camera sees a picture made here of a coloured page (four
// coloured quarters in a dark frame) placed as the camera stand-in places the page; then the rules those jobs rest on.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ARTests
	{
		// Boot, download the free packs, go to the play screen.
		const string ToPlay = "wait 8; tap FirstDownloadYesButton; wait 10; tap PlayButton; wait 2; ";
		static readonly byte[][] Quarters = { new byte[] { 220, 30, 30 }, new byte[] { 30, 200, 30 }, new byte[] { 30, 30, 220 }, new byte[] { 240, 220, 20 } };

		// A 360x640 picture (the 720x1280 screen's shape, which the camera frame is stretched over) with a page of that
		// size in the middle filling 80% of the view on its tighter side; quarters top-left, top-right, bottom-left,
		// bottom-right: red, green, blue, yellow.
		static void PageImage(string folder, string file, float pageW, float pageH)
		{
			const int W = 360, H = 640;
			float d = Math.Max(pageW / (0.8f * W / H), pageH / 0.8f);
			float hx = pageW / d / (W / (float)H) * W / 2, hy = pageH / d * H / 2;
			byte[] px = new byte[W * H * 3];
			for (int y = 0; y < H; y++)
				for (int x = 0; x < W; x++)
				{
					float u = x - W / 2f, v = y - H / 2f;
					bool page = Math.Abs(u) < hx && Math.Abs(v) < hy, frame = page && (Math.Abs(u) > hx - 3 || Math.Abs(v) > hy - 3);
					byte[] c = !page ? new byte[] { 200, 200, 200 } : frame ? new byte[] { 20, 20, 20 } : Quarters[(v < 0 ? 0 : 2) + (u < 0 ? 0 : 1)];
					Array.Copy(c, 0, px, (y * W + x) * 3, 3);
				}
			using FileStream f = File.Create(Path.Combine(folder, file));
			new ImageWriter().WritePng(px, W, H, StbImageWriteSharp.ColorComponents.RedGreenBlue, f);
		}

		static HostRun Run(string commands, string prefs, (string file, float w, float h) image)
		{
			string data = HostRun.NewDataFolder();
			if (prefs != null) File.WriteAllText(Path.Combine(data, "playerprefs.txt"), prefs);
			PageImage(data, image.file, image.w, image.h);
			return HostRun.Start(commands, data);
		}

		static readonly (string, float, float) Portrait = ("page.png", 210, 297), Landscape = ("wide.png", 297, 210);

		static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

		// A page of the paid pack becomes the active page; its purchase panel shows
		// and nothing is captured.
		[Fact]
		public void CameraOnLockedPageShowsItsPurchasePanelInsteadOfCapturing()
		{
			HostRun run = Run("wait 8; tap PlayButton; wait 2; camera page.png space01; wait 3; show", null, Portrait);
			Assert.Contains("label PurchasePageName: Rocket", run.Output);
			Assert.False(Directory.Exists(Path.Combine(run.DataFolder, "pages", "space01")), run.Output);
		}

		// Capture in each extraction mode (0 Homography, 2 BilinearThreaded, 3 ShaderBased): the page area of the picture
		// is saved as farm01_last.png, the scene comes from the bundle textured with it and hears reset then begin.
		[Theory]
		[InlineData(0)]
		[InlineData(2)]
		[InlineData(3)]
		public void CaptureSavesThePageAreaAndPopsTheSceneUp(int mode)
		{
			HostRun run = Run(ToPlay + "camera page.png farm01; wait 3; show", "ExtractionMode\ti\t" + mode + "\n", Portrait);
			ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(run.DataFolder, "pages", "farm01", "farm01_last.png")), StbImageSharp.ColorComponents.RedGreenBlue);
			for (int q = 0; q < 4; q++)
			{
				int x = png.Width * (q % 2 == 0 ? 1 : 3) / 4, y = png.Height * (q < 2 ? 1 : 3) / 4, o = (y * png.Width + x) * 3;
				for (int c = 0; c < 3; c++) Assert.InRange(png.Data[o + c], Quarters[q][c] - 12, Quarters[q][c] + 12);
			}
			Assert.Contains("Setting texture on ModelMaterial on page farm01", run.Log);
			Assert.True(run.Log.IndexOf("farm01: reset") < run.Log.IndexOf("farm01: begin"), run.Log);
			Assert.Contains("label PageTitle: Barn", run.Output);
		}

		// A box's sides are captured one by one; the first starts the scene.
		[Fact]
		public void BoxSidesAreCapturedOneByOne()
		{
			HostRun run = Run(ToPlay + "camera side.png box01.Left; wait 3; camera side.png box01.Right; wait 3", null, ("side.png", 120, 60));
			int left = run.Log.IndexOf("Setting texture on LeftMaterial"), right = run.Log.IndexOf("Setting texture on RightMaterial");
			Assert.True(left > 0 && right > left, run.Log);
			Assert.Equal(1, Count(run.Log, "Loaded scene content: box01"));
		}

		// Refresh and the forget timing: a scene out of view is kept for 5 s, then forgotten and counted; refresh forgets at
		// once, and the page still in view is captured again.
		[Fact]
		public void IdleTimeoutAndRefreshForgetTheSceneAndCountTheView()
		{
			HostRun run = Run(ToPlay + "camera page.png farm01; wait 3; camera none; wait 4; show; wait 2; show; camera page.png farm01; wait 3; tap RefreshButton; wait 0.5; show; wait 2", null, Portrait);
			string[] shows = run.Output.Split("scene: Main").Skip(1).ToArray();
			Assert.Contains("PageTitle: Barn", shows[0]);
			Assert.DoesNotContain("PageTitle: Barn", shows[1]);
			Assert.DoesNotContain("PageTitle: Barn", shows[2]);
			Assert.Contains("PageViewed_farm01\ti\t2", run.PlayerPrefs);
			Assert.Equal(3, Count(run.Log, "farm01: begin"));
		}

		// The save button writes a new PNG of the colouring beside the last one (before a capture it saves nothing);
		// the home screen shows the last colouring of its page, read back.
		[Fact]
		public void SaveButtonWritesTheColouringAndHomeReadsTheLastOneBack()
		{
			HostRun run = Run(ToPlay + "tap SaveButton; camera page.png pukeko; wait 3; tap SaveButton; tap PlayBackButton; wait 1; show", null, Portrait);
			string[] saved = Directory.GetFiles(Path.Combine(run.DataFolder, "pages", "pukeko"), "pukeko_*.png");
			Assert.Equal(2, saved.Length);
			Assert.Contains(saved, f => Regex.IsMatch(Path.GetFileName(f), @"^pukeko_\d+\.png$"));
			Assert.Contains("image ExplanationPage: 256x256", run.Output);
		}

		// The colour-analysis page counts red over its left and right halves, samples the top-left quarter's colour
		// and its capture button reports the texture.
		[Fact]
		public void ColourAnalysisAndSamplingOfTheCapturedPage()
		{
			HostRun run = Run(ToPlay + "camera page.png colouranalysisbear; wait 3; tap CaptureTextureButton; show", null, Portrait);
			float left = float.Parse(Regex.Match(run.Log, @"red share left ([\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
			Assert.InRange(left, 0.4f, 0.5f);
			Assert.Contains("colouranalysisbear: red share right 0", run.Log);
			Assert.Contains("colour at top left RGBA(0.8", run.Log);
			Assert.Contains("label ToastLabel: Texture Captured", run.Output);
		}

		// With no page in view a touch focuses the camera; the page's button turns to the front camera, which
		// forgets the scene, and the page is captured again through it.
		[Fact]
		public void CameraFocusAndDirection()
		{
			HostRun run = Run(ToPlay + "touch 360 300; camera wide.png farm02; wait 3; tap SwitchCameraButton; wait 4", null, Landscape);
			Assert.Contains("Doing camera focus", run.Log);
			int back = run.Log.IndexOf("farm02: front camera False"), forgot = run.Log.IndexOf("Forgetting page Tractor", back);
			Assert.True(back > 0 && forgot > back && run.Log.IndexOf("farm02: front camera True") > forgot, run.Log);
		}

		// The lock button shows the page's VR scene and UI; unlock returns to AR.
		[Fact]
		public void LockButtonEntersVRAndUnlockReturns()
		{
			HostRun run = Run(ToPlay + "camera page.png farm01; wait 3; tap LockPageButton; wait 1; camera none; wait 7; show; tap LockPageButton; wait 1; show", null, Portrait);
			string[] shows = run.Output.Split("scene: Main").Skip(1).ToArray();
			Assert.Contains("label VRPageName: Barn", shows[0]);
			Assert.Contains("label LockedPageLabel: farm01", shows[0]);
			Assert.DoesNotContain("VRPageName", shows[1]);
			// Unlocking forgets the page, once: out of view while locked, it was kept.
			Assert.Equal(1, Count(run.Log.Substring(run.Log.IndexOf("Lock page button pressed")), "Forgetting page Barn"));
		}

		// Pinning keeps the scene out of view past the idle time; a tap on empty space places the pinned scene
		// there; unpin; pin a copy from a prefab and drop it; with nothing pinned a tap on empty space does nothing.
		[Fact]
		public void PinUnpinAndPinFromPrefab()
		{
			HostRun run = Run(ToPlay + "camera wide.png farm02; wait 3; tap PinButton; camera none; wait 7; show; tap WhereButton; touch 200 300; wait 0.5; tap WhereButton; " +
				"tap PinButton; tap PinPrefabButton; wait 0.2; tap PinButton; tap CleanupPinButton; camera wide.png farm02; wait 1; touch 360 900; wait 1", null, Landscape);
			Assert.Contains("label PageTitle: Tractor", run.Output);
			int pinned = run.Log.IndexOf("farm02: pinned"), unpinned = run.Log.IndexOf("farm02: unpinned");
			Assert.True(pinned > 0 && unpinned > pinned, run.Log);
			Assert.DoesNotContain("Forgetting page Tractor", run.Log.Substring(pinned, unpinned - pinned));
			string[] at = Regex.Matches(run.Log, @"farm02: model at .* turned").Select(m => m.Value).ToArray();
			Assert.Equal(2, at.Length);
			Assert.NotEqual(at[0], at[1]);
			Assert.True(run.Log.IndexOf("farm02 prefab: unpinned") > run.Log.IndexOf("farm02 prefab: pinned"), run.Log);
			Assert.DoesNotContain("Exception", run.Log);
		}

		// A drag turns the pinned scene, a pinch grows it, the gyro turns the AR camera; the page's gyro camera
		// turns with the gyro, a double tap resets it, Back returns to the AR camera (WhereButton reports the transforms).
		[Fact]
		public void DragPinchAndGyroMoveThePinnedSceneAndTheGyroCamera()
		{
			const string Turn = "gyro 0 0.3826834 0 0.9238795; wait 0.5; tap WhereButton; ";
			HostRun run = Run(ToPlay + "camera wide.png farm02; wait 3; tap PinButton; drag 300 600 400 600 1; pinch 360 640 200 300 1; " + Turn +
				"tap PinButton; gyro 0 0 0 1; tap GyroButton; wait 2; " + Turn + "touch 360 900; touch 360 900; tap WhereButton; tap PlayBackButton; wait 1; tap WhereButton; show", null, Landscape);
			string[] at = Regex.Matches(run.Log, @"farm02: model at .*").Select(m => m.Value).ToArray();
			Assert.Equal(4, at.Length);
			Assert.EndsWith("turned (0, 260, 0) scale (1.64, 1.64, 1.64); viewing camera ARCamera turned (45, 270, 270)", at[0]);
			Assert.EndsWith("viewing camera GyroCamera turned (45, 315, 0)", at[1]);
			Assert.EndsWith("viewing camera GyroCamera turned (45, 0, 0)", at[2]);
			Assert.Contains("viewing camera ARCamera", at[3]);
			Assert.Contains("farm02: gyro camera off", run.Log);
			Assert.Contains("screen: Play", run.Output);
		}

		// Pause and resume, scale, the help overlay, and turning the phone tells the page.
		[Fact]
		public void ButtonBarPauseScaleHelpAndOrientation()
		{
			HostRun run = Run(ToPlay + "camera page.png farm01; wait 3; tap PauseButton; tap PauseButton; tap ScaleButton; tap HelpButton; show; orient landscape", null, Portrait);
			Assert.True(run.Log.IndexOf("Paused: False") > run.Log.IndexOf("Paused: True"), run.Log);
			Assert.Contains("SceneScaleChanged:Scale:2", run.Log);
			Assert.Contains("button HelpCloseButton", run.Output);
			Assert.Contains("farm01: orientation changed", run.Log.Substring(run.Log.IndexOf("Help button pressed")));
		}

		// The 1 s capture gate: a page with corners out of view never captures; a break in the view restarts the wait;
		// 1 s of steady view captures.
		[Fact]
		public void CaptureWaitsForOneSecondOfAllCornersInView()
		{
			HostRun run = Run(ToPlay + "camera page.png farm01 1.3; wait 2; show; camera page.png farm01; wait 0.6; camera page.png farm01 1.3; wait 0.1; camera page.png farm01; wait 0.7; show; wait 0.5; show", null, Portrait);
			string[] shows = run.Output.Split("scene: Main").Skip(1).ToArray();
			Assert.DoesNotContain("PageTitle", shows[0] + shows[1]);
			Assert.Contains("label PageTitle: Barn", shows[2]);
			Assert.Equal(1, Count(run.Log, "Time to save last farm01"));
		}

		// Camera direction: a pinned scene is not forgotten when the camera turns, it is pinned again; leaving the play
		// screen turns back to the back camera.
		[Fact]
		public void CameraTurnKeepsAPinnedSceneAndLeavingPlayReturnsToTheBackCamera()
		{
			HostRun run = Run(ToPlay + "camera wide.png farm02; wait 3; tap PinButton; tap SwitchCameraButton; wait 3; tap PinButton; tap PlayBackButton; wait 3; tap PlayButton; wait 3", null, Landscape);
			string turned = run.Log.Substring(run.Log.IndexOf("farm02: pinned"));
			Assert.Equal(2, Count(turned, "farm02: pinned"));
			Assert.Contains("farm02: front camera True", turned);
			Assert.DoesNotContain("Forgetting page Tractor", turned.Substring(0, turned.IndexOf("front camera True")));
			Assert.EndsWith("False", Regex.Matches(run.Log, @"farm02: front camera \w+").Last().Value);
		}
	}

	// Extraction geometry: the homography from the unit square to the page corners in the camera image.
	public class ExtractionGeometryTests
	{
		static Vector2 Apply(float[] h, Vector2 p)
		{
			float w = h[2] * p.x + h[5] * p.y + h[8];
			return new Vector2((h[0] * p.x + h[3] * p.y + h[6]) / w, (h[1] * p.x + h[4] * p.y + h[7]) / w);
		}

		[Fact]
		public void HomographyTakesTheSquareOntoAPerspectivePage()
		{
			Vector2[] square = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
			Vector2[] page = { new Vector2(100, 50), new Vector2(500, 80), new Vector2(420, 400), new Vector2(160, 380) };
			float[] h = ViewportBasedHomographyBasedTextureExtraction.CalcHomography(square, page);
			for (int i = 0; i < 4; i++) Assert.True((Apply(h, square[i]) - page[i]).magnitude < 0.01f);
			// The square's centre goes to where the page's diagonals cross, not to the corners' average.
			Vector2 c = Apply(h, new Vector2(0.5f, 0.5f));
			Assert.True(Math.Abs((c.x - 100) * (400 - 50) - (c.y - 50) * (420 - 100)) < 1f && Math.Abs((c.x - 500) * (380 - 80) - (c.y - 80) * (160 - 500)) < 1f);
		}

		[Fact]
		public void CornersInALineGiveTheIdentityAndMirroringFlipsTheImage()
		{
			Vector2[] square = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
			Vector2[] line = { new Vector2(0, 0), new Vector2(1, 1), new Vector2(2, 2), new Vector2(3, 3) };
			UnityEngine.StandIn.Engine.DataFolder = HostRun.NewDataFolder();
			Assert.Equal(new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 }, ViewportBasedHomographyBasedTextureExtraction.CalcHomography(line, square));
			Vector3[] viewport = { new Vector3(0.1f, 0.2f, 1), new Vector3(0.9f, 0.2f, 1), new Vector3(0.9f, 0.8f, 1), new Vector3(0.1f, 0.8f, 1) };
			Vector2[] mirrored = ViewportBasedHomographyBasedTextureExtraction.getPageCornersInBackgroundTexture(new Rect(0, 0, 640, 480), viewport, null, true);
			Assert.True((mirrored[0] - new Vector2(576, 96)).magnitude < 0.01f && (mirrored[2] - new Vector2(64, 384)).magnitude < 0.01f);
		}
	}
}
