// Page prefabs of the fence runner: the VR scene's launcher with the game scene, its level file and fence parts,
// and the VR interface's launcher with the game's buttons and labels. The runner's trigger reaches from the fence line
// to above the high chilli, so it meets every token, crow and the cup it passes; the jump (an animator state of 1.2 s)
// carries it over a gap.
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class VRGamesAndMinigames
	{
		// The level file as the game reads it: tab after each key; parts, tokens and crows one character per fence part.
		internal const string FenceLevel =
			"# One run along the fence: jump the three gaps, mind the crow, reach the cup\n" +
			"LEVEL\t1\n" +
			"TIME\t60\n" +
			"SPEED\t3\n" +
			"FENCE\t----- ---/\\-- ---\\/-- ----\n" +
			"TOKENS\t  c c  C   c   c   c  c\n" +
			"BIRDS\t                       b\n";

		/// <summary>
		/// Builds the VR page's root. The launcher's gameScenePrefab is FenceScene passed through
		/// Engine.BuildAsset, not a child of this root. FenceScene creates its own unparented root.
		/// </summary>
		static GameObject FenceVR()
		{
			GameObject root = new GameObject("sysatro_murphyfence_vr");
			MurphyFenceLauncher launcher = root.AddComponent<MurphyFenceLauncher>();
			launcher.gameScenePrefab = Engine.BuildAsset(FenceScene);
			return root;
		}

		/// <summary>
		/// Builds the interface's root the same way as FenceVR. It is a bare UIWidget whose
		/// launcher holds the FenceUI prefab built through Engine.BuildAsset.
		/// </summary>
		static GameObject FenceVRUI()
		{
			GameObject root = new GameObject("sysatro_murphyfence_vrUI");
			root.AddComponent<UIWidget>();
			root.AddComponent<MurphyFenceUILauncher>().gameUIPrefab = Engine.BuildAsset(FenceUI);
			return root;
		}

		/// <summary>
		/// Wraps a named empty GameObject in Engine.BuildAsset. The optional build callback runs on
		/// it before it is returned. Without a callback, as for the fence parts, the flower and the
		/// effects, the prefab is only the named object.
		/// </summary>
		static GameObject Prefab(string name, System.Action<GameObject> build = null) => Engine.BuildAsset(() =>
		{
			GameObject go = new GameObject(name);
			// The null-conditional call is what lets the plain prefabs pass no callback.
			build?.Invoke(go);
			return go;
		});

		static GameObject FenceScene()
		{
			GameObject root = new GameObject("Murphy Fence Game Scene");
			MurphyFenceGameScene scene = root.AddComponent<MurphyFenceGameScene>();
			scene.winAudioClip = Clip("FenceWin", 3f);
			scene.loseAudioClip = Clip("FenceLose", 3f);
			scene.materialsToApplyColoring = new[] { Mat("FenceColouring") };
			scene.level = root.AddComponent<MurphyFenceLevel>();
			// The level's TextAsset is made from the FenceLevel constant, so the fence, token and
			// crow rows of that string decide what the run builds.
			scene.level.levelData = new TextAsset(FenceLevel) { name = "murphyfence_level1" };

			GameObject fenceGO = Obj("Fence", root.transform);
			MurphyFence fence = fenceGO.AddComponent<MurphyFence>();
			// Fence parts are built under this holder child rather than under the fence itself.
			fence.fencePartHolderGO = Obj("Fence Parts", fenceGO.transform);
			fence.fencePartNormalPrefab = Prefab("Fence Part");
			fence.fencePartTurnPrefab = Prefab("Fence Turn");
			fence.fencePartGapPrefab = Prefab("Fence Gap");
			fence.flowerPrefab = Prefab("Flower");
			fence.tokenPrefab = Prefab("Chilli", go =>
			{
				MurphyFenceToken token = go.AddComponent<MurphyFenceToken>();
				token.tokenModelGO = Obj("Chilli Model", go.transform);
				token.collectionClip = Clip("ChilliCollected");
				// A 0.5 cube on the token. Its bottom, 0.25 below the token's origin, lines up
				// with the bottom of the runner's trigger box.
				Box(go, Vector3.one * 0.5f);
			});
			fence.crowPrefab = Prefab("Crow", go =>
			{
				MurphyFenceCrow crow = go.AddComponent<MurphyFenceCrow>();
				crow.crow = Obj("Crow Model", go.transform);
				// The crow starts Perched. The "impact" transition into Flying is added with no
				// named source state.
				AnimatorController c = Controller("Perched", "Perched", "Flying");
				Go(c, null, "Flying", "impact");
				Animated(crow.crow, c);
				crow.crowClip = Clip("Caw");
				Box(go, Vector3.one * 0.5f);
			});
			fence.cupPrefab = Prefab("Cup", go =>
			{
				go.AddComponent<MurphyFenceCup>().cupGO = Obj("Cup Model", go.transform);
				// The cup's box is 1 × 2 × 0.5, centred FenceHeight + 0.5 up and 0.5 forward. With
				// a FenceHeight of 1, for example, it spans heights 0.5 to 2.5.
				Box(go, new Vector3(1f, 2f, 0.5f), true, new Vector3(0f, MurphyFence.FenceHeight + 0.5f, 0.5f));
			});
			scene.fence = fence;

			GameObject murphyGO = Obj("Murphy", root.transform);
			MurphyFenceMurphy murphy = murphyGO.AddComponent<MurphyFenceMurphy>();
			// With playOnAwake off, the runner's AudioSource stays silent when the scene spawns;
			// the fall, jump and turn clips are held on the MurphyFenceMurphy component.
			murphyGO.AddComponent<AudioSource>().playOnAwake = false;
			murphy.murphyCharacter = Obj("Murphy Character", murphyGO.transform);
			Animated(murphy.murphyCharacter, RunnerController());
			murphy.cupGO = Obj("Murphy Cup", murphyGO.transform);
			murphy.effectSpawnPosition = Obj("Effects", murphyGO.transform).transform;
			murphy.pickupTokenEffectPrefab = Prefab("Chilli Sparkle");
			murphy.lifeLostEffectPrefab = Prefab("Life Lost Puff");
			murphy.fallSound = Clip("Fall");
			murphy.jumpSound = Clip("Jump");
			murphy.turnSound = Clip("Turn");
			GameObject trigger = Obj("Murphy Trigger", murphyGO.transform);
			// A 2.5-high box centred 1 up spans from 0.25 below the runner's origin to 2.25 above
			// it. This is the reach from the fence line to the high chilli.
			Box(trigger, new Vector3(0.4f, 2.5f, 0.4f), true, new Vector3(0f, 1f, 0f));
			// Unity only raises trigger events when one of the two colliders has a Rigidbody, so
			// this child gets its own.
			Body(trigger);
			trigger.AddComponent<MurphyFenceTrigger>().murphy = murphy;
			scene.murphy = murphy;
			return root;
		}

		// The runner's states: idle, run, a 1.2 s jump entered through "jump transition", trip and lose (left on backToRun).
		static AnimatorController RunnerController()
		{
			// The first name is the default state; the rest become states in order, so states[2]
			// is "jump".
			AnimatorController c = Controller("idle", "idle", "run", "jump", "trip", "lose");
			// The jump plays once for 1.2 s instead of looping, which is how long the runner is in
			// the air over a gap.
			c.states[2].loop = false;
			c.states[2].length = 1.2f;
			Go(c, "idle", "run", "run");
			Go(c, "run", "idle", "run", AnimatorController.Mode.IfNot);
			// The name is set on the returned transition, so this name belongs to the entry into
			// jump.
			AnimatorController.Transition jump = Go(c, null, "jump", "jump");
			jump.name = "jump transition";
			// Blends of 0.1 s into and out of the jump keep the hop at roughly its 1.2 s length.
			jump.duration = 0.1f;
			Go(c, "jump", "run", null).duration = 0.1f;
			Go(c, null, "trip", "trip");
			Go(c, null, "lose", "lose");
			// Both trip and lose only return to run once backToRun is set.
			Go(c, "trip", "run", "backToRun");
			Go(c, "lose", "run", "backToRun");
			return c;
		}

		static GameObject FenceUI()
		{
			GameObject root = new GameObject("Murphy Fence UI");
			root.AddComponent<UIWidget>();
			MurphyFenceUI ui = root.AddComponent<MurphyFenceUI>();
			Transform t = root.transform;
			ui.gameModeGroupGO = Obj("Game Mode", t);
			Transform g = ui.gameModeGroupGO.transform;
			// The change-scene and close buttons sit in the top corners, at x = ±300 and y = 580.
			ui.changeSceneButtonGO = Btn("ChangeSceneButton", g, 300f, 580f, text: "Scene");
			ui.characterSceneIcon = new Texture2D(2, 2);
			ui.gameSceneIcon = new Texture2D(2, 2);
			ui.closeButtonGO = Btn("CloseButton", g, -300f, 580f, text: "Close");
			ui.instructionsGroupGO = Obj("Instructions", g);
			Text("InstructionsText", ui.instructionsGroupGO.transform, "Run along the fence to the cup: tap Jump to hop over the gaps", 200f);
			ui.playButtonGO = Btn("FencePlayButton", ui.instructionsGroupGO.transform, 0f, -200f, text: "Play");
			ui.winGroupGO = Obj("Win", g);
			Text("WinText", ui.winGroupGO.transform, "You reached the cup!", 200f);
			ui.loseGroupGO = Obj("Lose", g);
			Text("LoseText", ui.loseGroupGO.transform, "No lives left", 200f);
			ui.retryButtonGO = Btn("RetryButton", g, 0f, -300f, text: "Play again");
			ui.jumpButtonGO = Btn("JumpButton", g, 250f, -500f, text: "Jump");
			ui.pointsGO = Obj("Points", g);
			ui.pointsLabel = Label("PointsLabel", ui.pointsGO.transform);
			ui.livesGO = Obj("Lives", g);
			// Creates three life labels, Life1 to Life3, under the Lives group.
			for (int i = 1; i <= 3; i++) Text("Life" + i, ui.livesGO.transform, "life " + i);
			ui.scoreboardGO = Obj("Scoreboard", g);
			ui.scoreboardScoreLabel = Label("ScoreboardScore", ui.scoreboardGO.transform);
			return root;
		}
	}
}
