// Through the host: the space comparison and its ordering quiz, the travel-map quiz, the Dot Day popup, the
// pumpkin carving and the fireworks magician, each started by its captured page; then the rules they rest on.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class QuizAndCampaignGamesTests
	{
		const string ToPlay = "wait 8; tap FirstDownloadYesButton; wait 10; tap PlayButton; wait 2; ";

		// A coloured page for the camera: left half red, right half blue.
		static string WithPage()
		{
			string data = HostRun.NewDataFolder();
			byte[] px = new byte[36 * 64 * 3];
			for (int i = 0; i < 36 * 64; i++) px[i * 3 + (i % 36 < 18 ? 0 : 2)] = 200;
			using FileStream f = File.Create(Path.Combine(data, "page.png"));
			new ImageWriter().WritePng(px, 36, 64, ColorComponents.RedGreenBlue, f);
			return data;
		}

		static HostRun Play(string code, string commands) => HostRun.Start(ToPlay + "camera page.png " + code + "; wait 5; " + commands, WithPage());

		static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

		// The space comparison in this process, where the quiz's draw of three objects is read off the scene: the rocket
		// launches, the comparison steps through sizes, and the quiz judges an order largest-first wrong and smallest-first right; the
		// streak shows after one and after two rounds in a row.
		[Collection("QuizAndCampaignGames in process")]
		public class InProcess
		{
			[Fact]
			public void SpaceComparisonLaunchesStepsAndJudgesTheOrderingQuiz()
			{
				string[] bySize = { "Moon", "Mercury", "Mars", "Venus", "Earth", "Neptune", "Uranus", "Saturn", "Jupiter", "Sun" };
				int[] x = { 183, 360, 537 };
				using InProcessApp host = new InProcessApp(WithPage(), ToPlay);
				string page = Path.Combine(host.Data, "page.png");
				host.Do($"camera {page} spacecomparison; wait 5; touch 539 909; wait 3; tap CompareButton; tap BiggerButton; wait 1; tap BiggerButton; wait 1");
				SpaceComparisonScene scene = UnityEngine.Object.FindObjectOfType<SpaceComparisonScene>();
				Assert.True(scene.rocket.Launched);
				Assert.Equal(3, scene.step);
				host.Do("tap SmallerButton; wait 1");
				Assert.Equal(2, scene.step);
				host.Do("tap QuizButton; wait 1");
				for (int round = 1; round <= 2; round++)
				{
					string[] held = scene.quiz.dragHolders.Select(h => h.transform.GetChild(0).name).ToArray();
					int[] order = Enumerable.Range(0, 3).OrderBy(i => Array.IndexOf(bySize, held[i])).ToArray();
					string Place(Func<int, int> holder) => host.Do(string.Concat(Enumerable.Range(0, 3).Select(k => $"drag {x[holder(k)]} 463 {x[k]} 729 0.5; ")) + "wait 1.5; show");
					if (round == 1) Assert.DoesNotContain("StreakLabel", Place(k => order[2 - k]));
					string won = host.Do("wait 4") + Place(k => order[k]);
					Assert.Contains(round == 1 ? "label StreakLabel: Have another go!" : "label StreakLabel: 2 in a row!", won);
					host.Do("tap PlayAgainButton; wait 1");
				}
			}
		}

		[CollectionDefinition("QuizAndCampaignGames in process", DisableParallelization = true)]
		public class InProcessCollection { }

		// The map dragged a hundred pixels right, Paris is tapped where it has gone (not where it was) and flown to;
		// its two questions come from the quiz file, one answered right and one wrong, and the score shows; the quiz can be
		// replayed, and taking off returns to the map with Paris at its centre.
		[Fact]
		public void TravelMapFliesToADestinationAndScoresItsQuiz()
		{
			HostRun run = Play("zenvelor", "wait 2; tap CloseIntroButton; wait 1; drag 360 600 460 600 1; touch 272 773; touch 372 773; show; tap GoButton; wait 10.5; show; " +
				"touch 360 790; wait 3; touch 360 790; wait 4; show; wait 2; tap QuizAgainButton; wait 1; show; tap GoButton; wait 2; show; touch 360 640");
			Assert.Equal(2, Count(run.Log, "User tapped: Paris"));
			Assert.Contains("label DestinationLabel: Paris", run.Output);
			Assert.Contains("label QuestionLabel: Which tower stands in Paris?", run.Output);
			Assert.Contains("label AnswerLabel: The CN Tower", run.Output);
			Assert.Equal((1, 1), (Count(run.Log, "Correct"), Count(run.Log, "Incorrect")));
			Assert.Contains("label ResultLabel: You got 1 correct!", run.Output);
			Assert.Equal(2, Count(run.Log, "There are 2 questions for Paris"));
			Assert.Contains("label SelectDestinationLabel: Tap a place on the map to go there", run.Output.Substring(run.Output.LastIndexOf("scene: Main")));
		}

		// The dot pops up from the colouring, and each tap of the Dot button shows another effect than the last.
		[Fact]
		public void DotDayPopsTheDotUpAndCyclesToADifferentEffect()
		{
			HostRun run = Play("dotday", "wait 3; tap DotButton; tap DotButton; tap DotButton; tap DotButton; tap DotButton");
			Assert.Contains("dotday: dot popped up", run.Log);
			string[] effects = Regex.Matches(run.Log, "dotday: (\\w+ dot)").Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(5, effects.Length);
			for (int i = 1; i < effects.Length; i++) Assert.NotEqual(effects[i - 1], effects[i]);
		}

		// The scene's FSM asks for the carve as it begins; the native carver's model is turned into the pumpkin.
		[Fact]
		public void PumpkinIsCarvedFromTheCapturedPage()
		{
			HostRun run = Play("pumpkincarving", "wait 2");
			Assert.Contains("pumpkincarving: begin", run.Log);
			Assert.Contains("pumpkincarving: pumpkin shown", run.Log);
			Assert.DoesNotContain("Exception", run.Log);
		}

		// A touch on the magician bursts three fireworks; a touch while they fly is ignored (no third show); the next
		// one fires again.
		[Fact]
		public void MagicianTouchLaunchesRocketsOncePerShow()
		{
			HostRun run = Play("fireworks", "touch 360 522; wait 2; touch 360 522; wait 4; touch 360 522; wait 6");
			Assert.Equal(3, Count(run.Log, "Touched the magician!"));
			Assert.Equal(6, Count(run.Log, "fireworks: burst"));
		}

		// The pumpkin's mesh from the native model: a 20x20 grid wrapped round (21 by 21 vertices, two triangles a cell),
		// the page's UVs, and each seam pair of vertices sharing one averaged normal.
		[Fact]
		public void PumpkinGeneratorBuildsTheMeshAndMergesSeamNormals()
		{
			Texture2D page = new Texture2D(8, 8), mask = new Texture2D(8, 8);
			PumpkinGenerator generator = new PumpkinGenerator();
			generator.DoCarve(page, mask, null);
			Assert.True(generator.IsFinishedProcessing());
			Mesh mesh = generator.CreateMesh();
			generator.ResetFinishedProcessing();
			generator.Cleanup();
			Assert.Equal(21 * 21, mesh.vertices.Length);
			Assert.Equal(20 * 20 * 6, mesh.triangles.Length);
			Assert.Equal(new Vector2(1f, 1f), mesh.uv[21 * 21 - 1]);
			for (int row = 0; row < 21; row++) Assert.Equal(mesh.normals[row * 21], mesh.normals[row * 21 + 20]);
		}

		// The quiz's overlap rule: circles apart or one inside the other do not meet; crossing ones meet at two points that lie
		// on both circles.
		[Fact]
		public void QuizCirclesMeetOnlyWhenTheyCross()
		{
			SpaceComparisonQuiz quiz = new SpaceComparisonQuiz();
			Assert.Equal(0, quiz.circle_circle_intersection(0, 0, 1, 3, 0, 1, out _, out _, out _, out _));
			Assert.Equal(0, quiz.circle_circle_intersection(0, 0, 3, 0.5f, 0, 1, out _, out _, out _, out _));
			Assert.Equal(1, quiz.circle_circle_intersection(0, 0, 1, 1, 0, 1, out float x, out float y, out float x2, out float y2));
			Assert.Equal((0.5f, 0.866f, 0.5f, -0.866f), ((float)Math.Round(x, 3), (float)Math.Round(y, 3), (float)Math.Round(x2, 3), (float)Math.Round(y2, 3)));
		}
	}
}
