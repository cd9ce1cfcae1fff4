// Through the host: the Carnevale float race and the rocket in space (played in VR from the locked page), the
// fence runner (VR) and the two Bumblebee minigames (on the page), each lost and won; then the rules they rest on, in this
// process: power use and the mission sequence of the OG games, the fence level's parsing and the fence's position maths.
using System;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
	public class VRGamesAndMinigamesTests
	{
		const string ToPlay = "wait 8; tap FirstDownloadYesButton; wait 10; tap PlayButton; wait 2; ";

		// A data folder holding page.png, a coloured page for the camera, and the phone's records if given.
		internal static string WithPage(string prefs = null)
		{
			string data = HostRun.NewDataFolder();
			byte[] px = new byte[36 * 64 * 3];
			for (int i = 0; i < px.Length; i++) px[i] = (byte)(i % 3 == 0 ? 220 : i % 7 * 30);
			using (FileStream f = File.Create(Path.Combine(data, "page.png"))) new ImageWriter().WritePng(px, 36, 64, ColorComponents.RedGreenBlue, f);
			if (prefs != null) File.WriteAllText(Path.Combine(data, "playerprefs.txt"), prefs);
			return data;
		}

		static HostRun Play(string code, string commands, string prefs = null) =>
			HostRun.Start(ToPlay + "camera page.png " + code + "; wait 5; " + commands, WithPage(prefs));

		static string Repeat(string commands, int n) => string.Concat(Enumerable.Repeat("; " + commands, n));

		// The screen printed by the first `show` that printed `label`.
		static string ScreenWith(string output, string label) => output.Split("scene: ").First(s => s.Contains(label));

		// The intro, a tutorial, the float held at the lane's edge gathers no lantern and its power runs out after
		// 100 / (1.5 burn x speed 4) = 17 s (on mission 1 only "start again" is offered); started again and held in the
		// middle it gathers lanterns through the three missions, wins, and the fireworks end waits for the restart tap.
		[Fact]
		public void CarnevaleRaceLostByPowerThenWonToTheFireworks()
		{
			HostRun run = Play("carnevale", "tap LockPageButton; wait 15; show; tap TapToPlayButton; wait 1; show; tap SkipTutorialButton; " +
				"drag 715 640 715 640 25; wait 25; show; tap TryAgainButton; wait 1; tap SkipTutorialButton; wait 35; tap SkipTutorialButton; " +
				"wait 35; tap SkipTutorialButton" + Repeat("wait 4; show", 18) + "; touch 360 640; wait 1; show");
			Assert.Contains("label IntroTitle: Carnevale float race", run.Output);
			Assert.Contains("label Tutorial1Steer: Touch left or right to steer the float", run.Output);
			string failed = ScreenWith(run.Output, "label MissionFailed: Your lantern ran out of power");
			Assert.Contains("button TryAgainButton", failed);
			Assert.DoesNotContain("RetryMissionButton", failed);
			Assert.Contains("PlayedMission, Mission 1, 17", run.Log);
			Assert.Contains("User chose to restart entire game", run.Log);
			Assert.Contains("Hit a lantern", run.Log);
			Assert.Contains("label MissionComplete3: You won the float race!", run.Output);
			Assert.Contains("label Tutorial1Steer", run.Output.Substring(run.Output.LastIndexOf("scene: ")));
		}

		// Held at the edge the rocket's net catches nothing and the power runs out; started again and held in the
		// middle the net catches the pink stars through the four missions to the landing.
		[Fact]
		public void RocketLostInSpaceThenLanded()
		{
			HostRun run = Play("rickyspace", "tap LockPageButton; wait 3; tap TapToPlayButton; wait 2; tap SkipTutorialButton; " +
				"drag 715 640 715 640 20; wait 15; show; tap TryAgainButton" + Repeat("wait 5; tap SkipTutorialButton; show", 55));
			Assert.Contains("label MissionFailed: The rocket ran out of power", run.Output);
			Assert.Contains("Caught entity: Pink Star", run.Log);
			Assert.Contains("MissionComplete, Mission 4", run.Log);
			Assert.Contains("label MissionComplete4: You landed the rocket!", run.Output);
		}

		// The level file's run with jumps timed before its three gaps: seven chillies, a life lost to the crow, the
		// cup wins; again without jumping three gaps take the three lives; close returns to the page.
		[Fact]
		public void FenceRunWonAtTheCupThenLostInTheGaps()
		{
			HostRun run = Play("sysatro_murphyfence", "tap LockPageButton; wait 3; show; tap FencePlayButton; wait 2.8; tap JumpButton; " +
				"wait 5.73; tap JumpButton; wait 5.8; tap JumpButton; show; wait 15; show; tap RetryButton; wait 30; show; tap CloseButton; wait 2; show");
			Assert.Contains("label InstructionsText", run.Output);
			string running = ScreenWith(run.Output, "label PointsLabel");
			Assert.Contains("label Life3", running);
			string won = ScreenWith(run.Output, "label WinText: You reached the cup!");
			Assert.Contains("label ScoreboardScore: 7", won);
			Assert.DoesNotContain("label Life", won);
			Assert.Contains("LevelComplete:Won", run.Log);
			Assert.Contains("label LoseText: No lives left", run.Output);
			Assert.Contains("GameExit", run.Log);
			Assert.Contains("label PageTitle: Murphy's fence", run.Output.Substring(run.Output.LastIndexOf("scene: ")));
		}

		// The minigames on the page, beside the VR games (a class of their own, so they run alongside them).
		public class Minigames
		{
			// Jumping the containers reaches the finish in 24 s, beating the kept 30 s record; without jumping the first
			// container holds the bee until the 30 s run out, and the record stays.
			[Fact]
			public void BumblebeeRoadWonWithARecordThenTooSlow()
			{
				HostRun run = Play("bumblebeeroad", "show; tap StartButton; wait 4.6" + Repeat("tap TapArea; wait 0.4", 50) +
					"; wait 3; show; tap ReplayButton; wait 1; tap StartButton; wait 36; show", "bumblebee_road_record\ti\t30\n");
				Assert.Contains("label Instructions: Tap to jump over the containers", run.Output);
				Assert.Contains("label Result: You made it in 24 seconds!", run.Output);
				string lost = ScreenWith(run.Output, "label Result: You took too long!");
				Assert.Contains("label Record: Record: 24 seconds", lost);
				Assert.Contains("bumblebee_road_record\ti\t24", run.PlayerPrefs);
			}

			// Swerving out of the obstacles' lane and back finishes in 25 s, slower than the kept 22 s record, which
			// stays; the record cleared, a run without swerving hits the obstacles and takes too long; the next win is the record.
			[Fact]
			public void BumblebeeBeachKeepsClearsAndSetsTheRecord()
			{
				const string win = "tap StartButton; wait 4.6; tap TapArea; wait 19.5; tap TapArea; wait 8; show; ";
				HostRun run = Play("bumblebeebeach", win + "tap ClearRecordButton; show; tap ReplayButton; wait 1; tap StartButton; wait 36; show; " +
					"tap ReplayButton; wait 1; " + win, "bumblebee_beach_record\ti\t22\n");
				string[] results = run.Output.Split("scene: ").Where(s => s.Contains("label Result:")).ToArray();
				Assert.Contains("label Result: You made it in 25 seconds!", results[0]);
				Assert.Contains("label Record: Record: 22 seconds", results[0]);
				Assert.DoesNotContain("Record:", results[1]);
				Assert.Contains("label Result: You took too long!", results[2]);
				Assert.DoesNotContain("Record:", results[2]);
				Assert.Contains("label Record: Record: 25 seconds", results[3]);
				Assert.Contains("bumblebee_beach_record\ti\t25", run.PlayerPrefs);
			}
		}

		// The games' rules on the live games, in this process: one app booted to the play screen for them all.
		public sealed class App : InProcessApp
		{
			public App() : base(WithPage(), ToPlay.TrimEnd(' ', ';')) { }

			// The page captured and locked: its VR game loaded (a page locked before is unlocked first).
			public void Lock(string code)
			{
				if (ColARManager.Instance.LockedPage != null) Do("tap LockPageButton; wait 2");
				Do($"camera {Path.Combine(Data, "page.png")} {code}; wait 5; tap LockPageButton; wait 3");
			}

			public string Screen() => Do("show");
		}

		[CollectionDefinition("VRGamesAndMinigames in process", DisableParallelization = true)]
		public class AppCollection : ICollectionFixture<App> { }

		[Collection("VRGamesAndMinigames in process")]
		public class Rules
		{
			readonly App app;
			public Rules(App app) { this.app = app; }

			// The first mission playing, its tutorial skipped.
			T Playing<T>(string code) where T : OGGame
			{
				app.Lock(code);
				app.Do("wait 15; tap TapToPlayButton; wait 1; tap SkipTutorialButton; wait 8");
				return UnityEngine.Object.FindObjectOfType<T>();
			}

			int PowerAfter(OGGame game, string commands)
			{
				app.Do(commands);
				return game.vehicle.PowerRemaining;
			}

			// Carnevale's power: at the lane's edge it burns 1.5 x speed 4 a second; a lantern gives 10, rowing between a gate's
			// flags 5, touching a flag costs 10; another float stalls the float (no burn while stopped) for 5 s; power stays
			// within 0-100.
			[Fact]
			public void CarnevalePowerUse()
			{
				CarnevaleGame game = Playing<CarnevaleGame>("carnevale");
				CarnevaleFloat fl = game.carnevaleFloat;
				GameObject holder = game.currentMission.entityHolder;
				fl.ForceVehiclePosition(3f);
				int p = PowerAfter(game, "wait 1");
				Assert.InRange(p - PowerAfter(game, "wait 2"), 11, 13);
				p = game.vehicle.PowerRemaining;
				game.SpawnLantern(holder, new Vector3(3f, 0f, 1f));
				Assert.InRange(PowerAfter(game, "wait 0.3") - p, 7, 10);
				p = game.vehicle.PowerRemaining;
				game.SpawnFlagGate(holder, new Vector3(3f, 0f, 1f));
				Assert.InRange(PowerAfter(game, "wait 0.3") - p, 2, 5);
				p = game.vehicle.PowerRemaining;
				game.SpawnFlagGate(holder, new Vector3(2.1f, 0f, 1f));
				Assert.InRange(PowerAfter(game, "wait 0.3") - p, -13, -10);
				game.SpawnOtherFloat(holder, new Vector3(3f, 0f, 1f));
				app.Do("wait 2.5");
				Assert.True(fl.Delayed);
				Assert.Equal(0f, fl.Speed);
				p = game.vehicle.PowerRemaining;
				Assert.InRange(p - PowerAfter(game, "wait 1"), 0, 1);
				app.Do("wait 2");
				Assert.False(fl.Delayed);
				fl.PowerRemaining = 150;
				Assert.InRange(PowerAfter(game, "wait 0.1"), 98, 100);
			}

			// The OG mission sequence: a completed mission leads to the next; a failed mission past the first offers "try this
			// mission again", which replays it, and "start again", which goes back to the first mission.
			[Fact]
			public void CarnevaleMissionSequence()
			{
				CarnevaleGame game = Playing<CarnevaleGame>("carnevale");
				app.Do("key Space; wait 1");
				Assert.Contains("label MissionComplete1: Mission 1 complete!", app.Screen());
				app.Do("wait 6");
				Assert.Contains("label Tutorial2Gates", app.Screen());
				app.Do("tap SkipTutorialButton; wait 8");
				game.vehicle.PowerRemaining = 0;
				app.Do("wait 22");
				string failed = app.Screen();
				Assert.Contains("label MissionFailed", failed);
				Assert.Contains("button RetryMissionButton", failed);
				app.Do("tap RetryMissionButton; wait 1");
				Assert.Contains("label Tutorial2Gates", app.Screen());
				app.Do("tap SkipTutorialButton; wait 8");
				game.vehicle.PowerRemaining = 0;
				app.Do("wait 22; tap TryAgainButton; wait 1");
				Assert.Contains("label Tutorial1Steer", app.Screen());
			}

			// The rocket's power: normal flight burns speed x 8 a second on mission 1; the net catches a pink star (+5, a star
			// counted) and an alien (-10); a blue star warps the rocket (speed 3, burning 0.75) for 8 s; a comet stalls it (burning 0.5,
			// the spinning model shown); stopped it burns nothing.
			[Fact]
			public void RocketPowerUse()
			{
				RickySpaceGame game = Playing<RickySpaceGame>("rickyspace");
				Rocket rocket = game.rocket;
				GameObject holder = game.currentMission.entityHolder;
				rocket.ForceVehiclePosition(4f);
				Assert.Equal(1f, rocket.GetCurrentPowerConsumption());
				int p = PowerAfter(game, "wait 0.5");
				Assert.InRange(p - PowerAfter(game, "wait 1"), 7, 9);
				p = game.vehicle.PowerRemaining;
				game.SpawnPinkStar(holder, new Vector3(4f, -1.5f, 0f));
				Assert.InRange(PowerAfter(game, "wait 0.5") - p, 0, 2);
				Assert.Equal(1, game.StarsCollected);
				p = game.vehicle.PowerRemaining;
				game.SpawnAlien(holder, new Vector3(4f, -1.5f, 0f)).GetComponent<Alien>().chasesRicky = false;
				Assert.InRange(PowerAfter(game, "wait 0.5") - p, -15, -12);
				game.SpawnBlueStar(holder, new Vector3(4f, -1.5f, 0f));
				app.Do("wait 1.3");
				Assert.Equal(0.75f, rocket.GetCurrentPowerConsumption());
				Assert.InRange(rocket.Speed, 2.8f, 3f);
				app.Do("wait 1.5");
				Assert.Equal(0.75f, rocket.GetCurrentPowerConsumption());
				game.SpawnComet(holder, new Vector3(4f, -1.5f, 0f));
				app.Do("wait 0.3");
				Assert.Equal(0.5f, rocket.GetCurrentPowerConsumption());
				Assert.True(rocket.uncontrollableRocketModel.activeSelf && !rocket.rocketModel.activeSelf);
				rocket.Stopped = true;
				Assert.Equal(0f, rocket.GetCurrentPowerConsumption());
			}

			// The level file's rules: comment and blank lines (CRLF) skipped, - / \ and space parts, an unknown part kept as a
			// normal one, low and high chillies, crows, token and crow lines shorter than the fence, the cup appended; no file, no level.
			[Fact]
			public void FenceLevelFileParsing()
			{
				MurphyFenceLevel level = new MurphyFenceLevel { levelData = new TextAsset("# a level\r\n\r\nLEVEL\t2\r\nTIME\t45\r\nSPEED\t3\r\nFENCE\t-/\\ x\r\nTOKENS\tcC\r\nBIRDS\t   b\r\n") };
				Assert.True(level.LoadLevelData());
				Assert.Equal((2, 45, 3f), (level.LevelNumber, level.InitialTimeAvailable, level.Speed));
				Assert.Equal(new[] { MurphyFenceLevel.FencePartType.Normal, MurphyFenceLevel.FencePartType.LeftTurn, MurphyFenceLevel.FencePartType.RightTurn,
					MurphyFenceLevel.FencePartType.Gap, MurphyFenceLevel.FencePartType.Normal, MurphyFenceLevel.FencePartType.Cup }, level.Parts.Select(p => p.partType));
				Assert.Equal(new[] { MurphyFenceLevel.FenceTokenType.ChiliLow, MurphyFenceLevel.FenceTokenType.ChiliHi, MurphyFenceLevel.FenceTokenType.None }, level.Parts.Take(3).Select(p => p.token));
				Assert.Equal(new[] { false, false, false, true, false, false }, level.Parts.Select(p => p.hasBird));
				Assert.True(level.Parts[1].IsTurn && level.Parts[2].IsTurn && !level.Parts[0].IsTurn);
				Assert.False(new MurphyFenceLevel().LoadLevelData());
			}

			// The fence laid out from the level file: each part one unit along z at the fence height, a left turn one unit to
			// the left and the right turn back; positions past either end keep to the first and last (cup) part; a turn is
			// coming when the next part turns; moving on snaps to the next part's start.
			[Fact]
			public void FencePositionMaths()
			{
				app.Lock("sysatro_murphyfence");
				MurphyFence fence = UnityEngine.Object.FindObjectOfType<MurphyFence>();
				Transform parts = fence.fencePartHolderGO.transform;
				void Near(float x, float z, Vector3 world) => Assert.True((parts.InverseTransformPoint(world) - new Vector3(x, 4.25f, z)).magnitude < 1e-3f, world.ToString());
				Near(0f, 2.5f, fence.GetFenceLinePosition(2.5f));
				Near(-0.5f, 9.5f, fence.GetFenceLinePosition(9.5f));
				Near(-0.5f, 10.5f, fence.GetFenceLinePosition(10.5f));
				Near(0f, 11f, fence.GetFenceLinePosition(11f));
				Near(-1f, 10f, fence.GetLookPoint(9.2f));
				Assert.Equal((0, 26), (fence.GetFencePartIndex(-3f), fence.GetFencePartIndex(100f)));
				Assert.Equal(MurphyFenceLevel.FencePartType.Cup, fence.GetFencePart(100f).fencePartInfo.partType);
				Assert.False(fence.TurnComing());
				for (int i = 0; i < 8; i++) fence.MoveToNextFencePart();
				Assert.Equal(8f, fence.FencePosition);
				Assert.True(fence.TurnComing());
			}

			// A fall into the first gap drops fast, then slowly down to a local height of 2.5, before the respawn.
			[Fact]
			public void FenceFallEndsInTheSlowDrop()
			{
				app.Lock("sysatro_murphyfence");
				Transform murphy = UnityEngine.Object.FindObjectOfType<MurphyFenceMurphy>().transform;
				app.Do("tap FencePlayButton; wait 2.5");
				float lowest = float.MaxValue;
				for (int i = 0; i < 30; i++) { app.Do("wait 0.1"); lowest = Mathf.Min(lowest, murphy.localPosition.y); }
				Assert.InRange(lowest, 2.4f, 2.6f);
			}
		}
	}
}
