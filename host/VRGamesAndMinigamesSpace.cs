// Page prefabs of the rocket in space: the rocket with its net, the falling entities, four missions and the
// interface. The rocket's net spans 1 local unit each side of it, so holding the middle catches most pink stars and
// holding an edge catches none.
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class VRGamesAndMinigames
	{
		/// <summary>
		/// Builds an entity prefab with component T through Engine.BuildAsset. A zero collider size
		/// skips the box, which is how the asteroid is made without one.
		/// </summary>
		static GameObject SpaceEntity<T>(string name, Vector3 collider) where T : SpaceEntity => Engine.BuildAsset(() =>
		{
			GameObject go = new GameObject(name);
			go.AddComponent<T>();
			if (collider != Vector3.zero) Box(go, collider);
			return go;
		});

		static GameObject RickySpaceVR()
		{
			GameObject root = new GameObject("rickyspace_vr");
			RickySpaceGame game = root.AddComponent<RickySpaceGame>();
			game.GameName = "Ricky Space";
			game.associatedPageCode = "rickyspace";
			game.materialsToApplyColoring = new[] { Mat("RickySpaceColouring") };

			GameObject play = Obj("Game Play", root.transform);
			// Halving this group's scale halves every world distance under it. For example, the
			// net's 2-wide box spans 0.5 world units each side of the rocket.
			play.transform.localScale = Vector3.one * 0.5f;
			GameObject rocketGO = Obj("Rocket", play.transform);
			Rocket rocket = rocketGO.AddComponent<Rocket>();
			// The rocket's own box is 1 × 1.5 × 1 in Game Play's local units.
			Box(rocketGO, new Vector3(1f, 1.5f, 1f));
			Body(rocketGO);
			rocketGO.AddComponent<AudioSource>().clip = Clip("RocketEngine", 5f);
			// A LowPowerThreshold of 25 is an integer, while the steering limit of 4 is a float.
			rocket.rocketMaxHorizontalMovement = 4f;
			rocket.LowPowerThreshold = 25;
			rocket.rocketModel = Obj("Rocket Model", rocketGO.transform);
			AnimatorController model = Controller("Closed", "Closed", "Open");
			Go(model, "Closed", "Open", "Hatch Status", AnimatorController.Mode.Equals, 1f);
			Go(model, "Open", "Closed", "Hatch Status", AnimatorController.Mode.Equals, 0f);
			Animated(rocket.rocketModel, model);
			rocket.uncontrollableRocketModel = Obj("Spinning Rocket Model", rocketGO.transform);
			// The net sits 1 unit above the rocket. Its 2-wide box gives the 1-unit reach on each
			// side.
			GameObject net = At(Obj("Net", rocketGO.transform), 0f, 1f);
			Box(net, new Vector3(2f, 0.5f, 1f));
			rocket.net = net.AddComponent<RocketNet>();
			// The net and rocket point at each other, so the net can report catches to its own
			// rocket.
			rocket.net.rocket = rocket;
			game.rocket = rocket;

			RickySpaceMission[] missions = new RickySpaceMission[4];
			// burn[i] goes to mission i + 1. The value 15 passed beside it is the same for all
			// four missions.
			float[] burn = { 8f, 3f, 4f, 3f };
			for (int i = 0; i < 4; i++)
			{
				missions[i] = Mission<RickySpaceMission>(play.transform, i + 1, 15f, burn[i]);
				// Every mission includes pink stars and asteroids; the chained assignment sets
				// both flags.
				missions[i].includePinkStars = missions[i].includeAsteroids = true;
				missions[i].destination = Obj("Destination", missions[i].transform);
			}
			// Each later mission adds exactly one entity type: aliens in mission 2, blue stars in
			// mission 3 and comets in mission 4.
			missions[1].includeAliens = true;
			missions[2].includeBlueStars = true;
			missions[3].includeComets = true;
			game.missions = missions;
			game.tempEntitiesHolder = Obj("Temp Entities", play.transform);

			game.pinkStarPrefab = SpaceEntity<PinkStar>("Pink Star", Vector3.one);
			game.alienPrefab = SpaceEntity<Alien>("Alien", Vector3.one);
			game.blueStarPrefab = SpaceEntity<BlueStar>("Blue Star", Vector3.one);
			game.cometPrefab = SpaceEntity<Comet>("Comet", Vector3.one);
			// A zero size means the asteroid prefab has no box collider.
			game.asteroidPrefab = SpaceEntity<Asteroid>("Asteroid", Vector3.zero);

			game.openingSceneRocket = Obj("Opening Rocket", play.transform);
			game.lostInSpaceRocket = Obj("Lost Rocket", play.transform);
			game.endOfGameRocket = Obj("Landing Rocket", play.transform);
			AnimatorController landing = Controller("start", "start");
			// The landing plays once for 13 s instead of looping.
			landing.states[0].loop = false;
			landing.states[0].length = 13f;
			Animated(game.endOfGameRocket, landing);

			// The background is 20 units along z, under the root and outside the half-scaled Game
			// Play group.
			GameObject background = At(Obj("Background", root.transform), 0f, 0f, 20f);
			background.AddComponent<MeshRenderer>().sharedMaterial = Mat("Stars");
			background.AddComponent<SpaceBackground>().game = game;

			GameObject sounds = Obj("Sounds", root.transform);
			RickySpaceSounds snd = sounds.AddComponent<RickySpaceSounds>();
			snd.lowFuelSource = sounds.AddComponent<AudioSource>();
			snd.lowFuelSource.clip = Clip("LowFuel", 2f);
			// Only the low-fuel sound loops; it is an AudioSource on the Sounds object rather than
			// a clip set by field name.
			snd.lowFuelSource.loop = true;
			// Each listed field on RickySpaceSounds is set by name through Set, with a clip named
			// after that field. A name missing from the class would not be caught here.
			foreach (string f in new[] { "pinkStarCaughtSound", "alienCaughtSound", "blueStarCaughtSound", "cometHitSound", "cometFlybySound", "hatchSound", "ohNoLostSound", "fuelToppedUpSound", "beginSound", "missionCompleteSound", "rocketLandingSound" })
				Set(snd, f, Clip(f));
			game.sounds = snd;
			return root;
		}

		static GameObject RickySpaceVRUI()
		{
			GameObject root = new GameObject("rickyspace_vrUI");
			root.AddComponent<UIWidget>();
			RickySpaceGameUI ui = root.AddComponent<RickySpaceGameUI>();
			// Passes four mission intros, four completion texts in the same order, and one loss
			// text. The lines below place their widgets in ui.introUIGroup, ui.powerHolder and
			// ui.missionTutorialGroup.
			OGInterface(ui, new[] { "Mission 1: catch the pink stars", "Mission 2: keep away from the aliens", "Mission 3: blue stars warp you ahead", "Mission 4: watch out for comets" },
				new[] { "Mission 1 complete!", "Mission 2 complete!", "Mission 3 complete!", "You landed the rocket!" }, "The rocket ran out of power");
			Text("IntroTitle", ui.introUIGroup.transform, "Rocket in space", 200f);
			ui.powerLevelSlider = Add<UISlider>("PowerLevel", ui.powerHolder.transform);
			string[] steps = { "Touch left or right to steer the rocket", "Aliens in the net take power", "Blue stars make the rocket warp", "Comets knock the rocket off course" };
			GameObject[] tut = new GameObject[4], skip = new GameObject[4];
			for (int i = 0; i < 4; i++)
			{
				// Each of the four tutorial groups gets one step text and a Skip button at (250,
				// -500).
				tut[i] = Text("Tutorial" + (i + 1) + "Step", ui.missionTutorialGroup[i].transform, steps[i], 300f);
				skip[i] = Btn("SkipTutorialButton", ui.missionTutorialGroup[i].transform, 250f, -500f, text: "Skip");
			}
			ui.m1TutStep1 = tut[0];
			// Only mission 1 gets a second tutorial step, which explains power from pink stars.
			ui.m1TutStep2 = Text("Tutorial1Power", ui.missionTutorialGroup[0].transform, "Pink stars in the net give power", 300f);
			ui.m2TutStep1 = tut[1];
			ui.m3TutStep1 = tut[2];
			ui.m4TutStep1 = tut[3];
			ui.m1SkipTutButton = skip[0];
			ui.m2SkipTutButton = skip[1];
			ui.m3SkipTutButton = skip[2];
			ui.m4SkipTutButton = skip[3];
			return root;
		}
	}
}
