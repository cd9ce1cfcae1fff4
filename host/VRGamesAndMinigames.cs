// Page prefabs of the Carnevale float race and the rocket in space (VR games on the OG game classes), the
// fence runner and the two Bumblebee minigames. Each prefab holds the objects, colliders, placeholder animator
// controllers, clips and field values the game's code reads; art is blank.
// Carnevale and the rocket game play on a "Game Play" object at half scale: a touch across the screen steers the vehicle
// over 3.3 local units each side of the centre, past the lane the entities spawn in (±1.75 and ±2.25).
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class VRGamesAndMinigames
	{
		public static void Register()
		{
			// The three VR games each pass three builders to Register: the plain page model, the
			// game prefab and its UI prefab.
			Pages.Register("carnevale", () => Pages.PlainModel("carnevale"), CarnevaleVR, CarnevaleVRUI);
			Pages.Register("rickyspace", () => Pages.PlainModel("rickyspace"), RickySpaceVR, RickySpaceVRUI);
			Pages.Register("sysatro_murphyfence", () => Pages.PlainModel("sysatro_murphyfence"), FenceVR, FenceVRUI);
			Pages.Register("bumblebeeroad", BumblebeeRoad);
			Pages.Register("bumblebeebeach", BumblebeeBeach);
		}

		/// <summary>
		/// Colliders are triggers unless trigger is false, as on the end scene's restart button,
		/// and default to a zero centre.
		/// </summary>
		static BoxCollider Box(GameObject go, Vector3 size, bool trigger = true, Vector3 centre = default)
		{
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.size = size;
			box.center = centre;
			box.isTrigger = trigger;
			return box;
		}

		static Rigidbody Body(GameObject go, bool kinematic = true)
		{
			Rigidbody rb = go.AddComponent<Rigidbody>();
			rb.isKinematic = kinematic;
			// Gravity is the opposite of kinematic: a kinematic body never falls, and a
			// non-kinematic one does.
			rb.useGravity = !kinematic;
			return rb;
		}

		// A label placed on the interface, shown by `show` while its group is active.
		static GameObject Text(string name, Transform parent, string text, float y = 0f) => At(Label(name, parent, null, text).gameObject, 0f, y);

		/// <summary>
		/// Every state is marked looping and left without a length. The controller, unlike Anim's,
		/// is not named.
		/// </summary>
		static AnimatorController Controller(string defaultState, params string[] states)
		{
			AnimatorController c = new AnimatorController { defaultState = defaultState };
			foreach (string s in states) c.states.Add(new AnimatorController.State { name = s, loop = true });
			return c;
		}

		static AnimatorController.Transition Go(AnimatorController c, string from, string to, string parameter, AnimatorController.Mode mode = AnimatorController.Mode.If, float threshold = 0f)
		{
			AnimatorController.Transition t = new AnimatorController.Transition { from = from, to = to };
			// A null parameter gives a transition with no condition.
			if (parameter != null) t.conditions.Add(new AnimatorController.Condition { parameter = parameter, mode = mode, threshold = threshold });
			c.transitions.Add(t);
			return t;
		}

		static Animator Animated(GameObject go, AnimatorController c)
		{
			Animator a = go.AddComponent<Animator>();
			a.runtimeAnimatorController = c;
			return a;
		}

		// The interface parts every OG game shares: fade, countdown, intro, per-mission groups, failure, finger, power gauge.
		static void OGInterface(OGGameUI ui, string[] intros, string[] completed, string failed)
		{
			Transform t = ui.transform;
			ui.fadeTexture = Add<UITexture>("Fade", t);
			ui.fadeTexture.SetDimensions(2000, 2000);
			ui.fadeTexture.color = Color.black;
			ui.introUIGroup = Obj("IntroGroup", t);
			ui.tapToPlayButtonGO = Btn("TapToPlayButton", ui.introUIGroup.transform, 0f, -300f, text: "Tap to play");
			ui.missionTutorialUIGroup = Obj("TutorialGroup", t);
			// The tutorial, intro and completed arrays all take their size from intros. completed
			// therefore needs at least as many entries as intros, or the loop below indexes past
			// its end.
			ui.missionTutorialGroup = new GameObject[intros.Length];
			ui.missionIntroUIGroup = Obj("MissionIntroGroup", t);
			ui.missionIntroGroup = new GameObject[intros.Length];
			ui.missionCompletedUIGroup = Obj("MissionCompleteGroup", t);
			ui.missionCompletedGroup = new GameObject[intros.Length];
			for (int i = 0; i < intros.Length; i++)
			{
				ui.missionTutorialGroup[i] = Obj("Tutorial" + (i + 1), ui.missionTutorialUIGroup.transform);
				ui.missionIntroGroup[i] = Text("MissionIntro" + (i + 1), ui.missionIntroUIGroup.transform, intros[i], 200f);
				ui.missionCompletedGroup[i] = Text("MissionComplete" + (i + 1), ui.missionCompletedUIGroup.transform, completed[i], 200f);
			}
			ui.missionCountdownUIGroup = Obj("CountdownGroup", t);
			// Index 0 holds "3" and index 2 holds "1", so the labels stand in countdown order.
			ui.countdownLabel = new[] { Text("Countdown3", ui.missionCountdownUIGroup.transform, "3"), Text("Countdown2", ui.missionCountdownUIGroup.transform, "2"), Text("Countdown1", ui.missionCountdownUIGroup.transform, "1") };
			ui.beginLabel = Text("Begin", ui.missionCountdownUIGroup.transform, "Go!");
			ui.missionFailedUIGroup = Obj("MissionFailedGroup", t);
			// The failure text is not kept in a field; it shows and hides with
			// missionFailedUIGroup.
			Text("MissionFailed", ui.missionFailedUIGroup.transform, failed, 200f);
			ui.gameOverTryAgainButtonGO = Btn("TryAgainButton", ui.missionFailedUIGroup.transform, -150f, -200f, text: "Start again");
			ui.gameOverRetryLevelButtonGO = Btn("RetryMissionButton", ui.missionFailedUIGroup.transform, 150f, -200f, text: "Try this mission again");
			ui.exitButtonGO = Btn("ExitGameButton", t, -300f, 580f, text: "Exit");
			ui.finger = Sprite("Finger", t).gameObject;
			ui.fingerArrow = Sprite("FingerArrow", t).gameObject;
			ui.powerHolder = At(Obj("PowerGauge", t), 0f, -120f);
			ui.powerLabel = Label("Power", ui.powerHolder.transform);
			ui.powerArrow = Sprite("PowerArrow", ui.powerHolder.transform).gameObject;
			ui.powerLowDangerTexture = Add<UITexture>("PowerLow", ui.powerHolder.transform);
			ui.scoreLabel = Label("Score", t);
			ui.distanceLabel = Label("Distance", t);
			ui.retainGaugeTime = 2f;
		}

		// The mission objects of an OG game: each with its entity holder, its spawns and its run.
		static T Mission<T>(Transform parent, int number, float distance, float burnRate) where T : OGMission
		{
			GameObject go = Obj("Mission " + number, parent);
			T m = go.AddComponent<T>();
			// Each mission carries its number, its distance and its power burn rate. Its entities
			// go under its own Entities child.
			m.MissionNumber = number;
			m.DistanceToDestination = distance;
			m.powerBurnRate = burnRate;
			m.entityHolder = Obj("Entities", go.transform);
			return m;
		}

		static GameObject CarnevaleVR()
		{
			// A bare GameObject, not the page's model: this prefab is the game scene, and the page
			// model is built by its own builder.
			GameObject root = new GameObject("carnevale_vr");
			CarnevaleGame game = root.AddComponent<CarnevaleGame>();
			game.GameName = "Carnevale";
			game.associatedPageCode = "carnevale";
			game.materialsToApplyColoring = new[] { Mat("CarnevaleColouring") };

			game.introSceneGO = Obj("Intro Scene", root.transform);
			game.introSceneCameraTrackGO = At(Obj("Intro Camera Track", game.introSceneGO.transform), 0f, 2f, -10f);
			game.introSceneCameraTrackGO.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);

			GameObject play = Obj("Game Play", root.transform);
			// Everything under Game Play is at half scale, so the float's sizes and moves count in
			// halved world units.
			play.transform.localScale = Vector3.one * 0.5f;
			game.gamePlayGO = play;
			GameObject floatGO = Obj("Float", play.transform);
			CarnevaleFloat fl = floatGO.AddComponent<CarnevaleFloat>();
			// A 0.6 x 1 x 0.6 trigger with a kinematic body and no gravity, so the float meets the
			// triggers of lanterns, gates and other floats without falling.
			Box(floatGO, new Vector3(0.6f, 1f, 0.6f));
			Body(floatGO);
			fl.DefaultSpeed = 4f;
			fl.MaxHorizontalMovement = 3f;
			fl.LowPowerThreshold = 25;
			fl.floatObject = Obj("Float Model", floatGO.transform);
			Animated(fl.floatObject, Controller("Rowing", "Rowing"));
			fl.failedFloatObject = Obj("Failed Float Model", floatGO.transform);
			// Falling moves to Loop 1 while Show Loop 1 is set, and Loop 1 moves to Loop 2 once it
			// is cleared.
			AnimatorController failed = Controller("Falling", "Falling", "Loop 1", "Loop 2");
			Go(failed, "Falling", "Loop 1", "Show Loop 1");
			Go(failed, "Loop 1", "Loop 2", "Show Loop 1", AnimatorController.Mode.IfNot);
			Animated(fl.failedFloatObject, failed);
			fl.glow = Obj("Glow", floatGO.transform);
			fl.glow.AddComponent<MeshRenderer>().sharedMaterial = Mat("FloatGlow");
			fl.tutorialRowingAudio = floatGO.AddComponent<AudioSource>();
			fl.tutorialRowingAudio.clip = Clip("TutorialRowing", 2f);
			fl.gameRowingAudio = floatGO.AddComponent<AudioSource>();
			fl.gameRowingAudio.clip = Clip("GameRowing", 2f);
			// Runs after both rowing sources are added, so both stay silent until played and then
			// loop.
			foreach (AudioSource s in floatGO.GetComponents<AudioSource>()) { s.playOnAwake = false; s.loop = true; }
			game.carnevaleFloat = fl;

			GameObject env = Obj("Environment", play.transform);
			game.carnevaleEnvironment = env.AddComponent<CarnevaleEnvironment>();
			game.carnevaleEnvironment.game = game;
			game.carnevaleEnvironment.buildingBlockHolderGO = Obj("Building Blocks", env.transform);
			game.carnevaleEnvironment.buildingBlockPrefab = Engine.BuildAsset(() => new GameObject("Building Block"));

			// Missions 1 and 2 run 80 units and mission 3 runs 60. Mission 1 burns power at 1.5
			// and the others at 1. Lanterns appear in all three, flag gates only in 2 and other
			// floats only in 3.
			CarnevaleMission m1 = Mission<CarnevaleMission>(play.transform, 1, 80f, 1.5f);
			m1.includeLanterns = true;
			CarnevaleMission m2 = Mission<CarnevaleMission>(play.transform, 2, 80f, 1f);
			m2.includeLanterns = m2.includeFlagGates = true;
			CarnevaleMission m3 = Mission<CarnevaleMission>(play.transform, 3, 60f, 1f);
			m3.includeLanterns = m3.includeOtherFloats = true;
			game.missions = new OGMission[] { m1, m2, m3 };
			game.tempEntitiesHolder = Obj("Temp Entities", play.transform);

			game.finishLineGO = Obj("Finish Line", play.transform);
			game.finishLineGO.AddComponent<CarnevaleFinishLine>().finishLineMaterial = Mat("FinishLine");

			game.lanternPrefab = Engine.BuildAsset(() =>
			{
				GameObject go = new GameObject("Lantern");
				go.AddComponent<Lantern>();
				Box(go, new Vector3(1.5f, 1f, 0.5f));
				return go;
			});
			game.flagGatePrefab = Engine.BuildAsset(() =>
			{
				GameObject go = new GameObject("Flag Gate");
				FlagGate gate = go.AddComponent<FlagGate>();
				// Only the 0.6-wide centre box is kept as successCollider. It spans x ±0.3, and
				// the two 0.4-wide posts at ±0.9 span 0.7 to 1.1 on each side, leaving a 0.4 gap
				// between the centre box and each post.
				gate.successCollider = Box(go, new Vector3(0.6f, 1f, 0.2f));
				Box(go, new Vector3(0.4f, 1f, 0.2f), true, new Vector3(-0.9f, 0f, 0f));
				Box(go, new Vector3(0.4f, 1f, 0.2f), true, new Vector3(0.9f, 0f, 0f));
				return go;
			});
			game.otherFloatPrefab = Engine.BuildAsset(() =>
			{
				GameObject go = new GameObject("Other Float");
				OtherFloat other = go.AddComponent<OtherFloat>();
				go.AddComponent<SphereCollider>().isTrigger = true;
				other.cowDragonGO = Obj("Cow Dragon", go.transform);
				other.spottedHorseGO = Obj("Spotted Horse", go.transform);
				other.owlGO = Obj("Owl", go.transform);
				return go;
			});

			game.endSceneGO = Obj("End Scene", root.transform);
			// Both camera tracks are turned 90° about y.
			game.endSceneCameraTrackGO = At(Obj("End Camera Track", game.endSceneGO.transform), 0f, 1f, -6f);
			game.endSceneCameraTrackGO.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			GameObject restart = At(Obj("RestartGameButton", game.endSceneGO.transform), 0f, 1f, 0f);
			game.restartGameButton = restart.AddComponent<TapButton>();
			// The only collider in this builder with trigger false.
			Box(restart, new Vector3(3f, 2f, 0.2f), false);

			GameObject lights = Obj("Lights", root.transform);
			game.introSceneLightsGroup = Obj("Intro Lights", lights.transform);
			game.gamePlayLightsGroup = Obj("Game Play Lights", lights.transform);
			game.endSceneLightsGroup = Obj("End Scene Lights", lights.transform);
			game.light1 = Add<Light>("Light 1", lights.transform);
			game.light2 = Add<Light>("Light 2", lights.transform);
			// Both lights share one game colour (white) and one fail colour (red).
			game.light1ColorGame = game.light2ColorGame = Color.white;
			game.light1ColorFail = game.light2ColorFail = Color.red;

			GameObject sounds = Obj("Sounds", root.transform);
			CarnevaleGameSounds snd = sounds.AddComponent<CarnevaleGameSounds>();
			snd.musicSource = sounds.AddComponent<AudioSource>();
			snd.musicSource.playOnAwake = false;
			snd.gameMusicIntro = Clip("CarnevaleMusicIntro", 4f);
			snd.gameMusicLoop = Clip("CarnevaleMusicLoop", 20f);
			snd.failMusic = Clip("CarnevaleFailMusic", 10f);
			snd.winMusic = Clip("CarnevaleWinMusic", 20f);
			// Each name is both the field Set fills on snd and the name of the clip Clip makes.
			foreach (string f in new[] { "buttonSound", "beginSound", "missionCompleteSound", "collectedLanternSound", "hitFloatSound", "hitFloatCowDragon", "hitFloatSpottedHorse", "hitFloatOwl", "betweenFlagsSound", "missedFlagsSound", "ginaBouncingSound", "fireworksSound" })
				Set(snd, f, Clip(f));
			game.sounds = snd;
			return root;
		}

		static GameObject CarnevaleVRUI()
		{
			GameObject root = new GameObject("carnevale_vrUI");
			root.AddComponent<UIWidget>();
			CarnevaleGameUI ui = root.AddComponent<CarnevaleGameUI>();
			// The three intros, three completed texts and the failure text decide how many mission
			// groups OGInterface builds. Here that is three, which the tutorial indexing below
			// relies on.
			OGInterface(ui, new[] { "Mission 1: collect the lanterns", "Mission 2: row between the flags", "Mission 3: steer past the other floats" },
				new[] { "Mission 1 complete!", "Mission 2 complete!", "You won the float race!" }, "Your lantern ran out of power");
			Transform t = root.transform;
			Text("IntroTitle", ui.introUIGroup.transform, "Carnevale float race", 200f);
			// missionTutorialGroup[0] to [2] exist only because three intros were passed above.
			Transform tut1 = ui.missionTutorialGroup[0].transform, tut2 = ui.missionTutorialGroup[1].transform, tut3 = ui.missionTutorialGroup[2].transform;
			ui.m1TutStep1 = Text("Tutorial1Steer", tut1, "Touch left or right to steer the float", 300f);
			ui.m1TutStep2 = Text("Tutorial1Power", tut1, "Lanterns give your float power", 300f);
			ui.m3TutStep1 = Text("Tutorial2Gates", tut2, "Row between the flags for power; touching a flag costs power", 300f);
			ui.m2TutStep1 = Text("Tutorial3Floats", tut3, "Other floats hold you up: steer around them", 300f);
			// All three skip buttons share one name, each in its own mission's tutorial group.
			ui.m1SkipTutButton = Btn("SkipTutorialButton", tut1, 250f, -500f, text: "Skip");
			ui.m2SkipTutButton = Btn("SkipTutorialButton", tut2, 250f, -500f, text: "Skip");
			ui.m3SkipTutButton = Btn("SkipTutorialButton", tut3, 250f, -500f, text: "Skip");
			// The lantern sits in the power gauge's holder, so it shows with the gauge.
			ui.lantern = Add<CarnevaleLantern>("Lantern", ui.powerHolder.transform);
			ui.lantern.lanternTexture = Add<UITexture>("LanternTexture", ui.lantern.transform);
			ui.lantern.lanternSparkleTexture = Add<UITexture>("LanternSparkle", ui.lantern.transform);
			ui.lantern.lanternBurstTexture = Add<UITexture>("LanternBurst", ui.lantern.transform);
			ui.lanternWentOutGO = Obj("LanternWentOut", t);
			Text("LanternWentOutLabel", ui.lanternWentOutGO.transform, "The lantern went out", 300f);
			ui.lanternGlowTexture = Add<UITexture>("LanternGlow", ui.lanternWentOutGO.transform);
			ui.lanternGoneOutTexture = Add<UITexture>("LanternGoneOut", ui.lanternWentOutGO.transform);
			ui.confettiTexture = Add<UITexture>("Confetti", t);
			return root;
		}
	}
}
