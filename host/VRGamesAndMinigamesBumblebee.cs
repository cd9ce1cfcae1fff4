// Page prefabs of the Bumblebee road and beach minigames: the page's AR scene with the minigame at the
// page's centre (world units, as the minigame's physics reads them) and its page interface. The road holds four
// containers to jump (a jump lifts the bee 0.44 over the 0.25 high containers) before the finish at 12; the beach holds
// eight obstacles in the right lane, two in the left near the end, and the finish at 12.5.
using UnityEngine;
using UnityEngine.StandIn;
using Bumblebee;
using static Host.Build;

namespace Host
{
	public static partial class VRGamesAndMinigames
	{
		// The page's scene root: its page info, whose colouring goes on the minigame's model, and the minigame at its centre.
		static GameObject MinigamePage(string code, out Transform minigame)
		{
			GameObject root = new GameObject(code);
			ColARPageInfo info = root.AddComponent<ColARPageInfo>();
			info.musicTrack = Clip(code + "Music", 30f);
			info.popupSound = Clip(code + "Popup", 0.5f);
			minigame = Obj("Minigame", root.transform).transform;
			minigame.gameObject.layer = LayerMask.NameToLayer("Minigame");
			info.materialsToTexture = new[] { Mat(code + "Colouring") };
			Obj("Model", minigame).AddComponent<MeshRenderer>().sharedMaterial = info.materialsToTexture[0];
			return root;
		}

		static GameObject Bee(Transform parent, float size)
		{
			GameObject bee = Obj("Bumblebee", parent);
			bee.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
			Box(bee, Vector3.one * size, false, new Vector3(0f, size / 2f, 0f));
			bee.AddComponent<AudioSource>().clip = Clip("BeeEngine", 2f);
			AnimatorController c = Controller("idle", "idle", "run", "jump");
			Go(c, "idle", "run", "running");
			Go(c, "run", "idle", "running", AnimatorController.Mode.IfNot);
			Go(c, null, "jump", "jump");
			Go(c, "jump", "run", null);
			Animated(bee, c);
			return bee;
		}

		static MinigameCamera MinigameCam(Transform parent, Transform bee)
		{
			GameObject cam = Obj("Minigame Camera", parent);
			cam.AddComponent<Camera>().cullingMask = LayerMask.GetMask("Minigame");
			MinigameCamera mc = cam.AddComponent<MinigameCamera>();
			mc.target = bee;
			return mc;
		}

		static GameObject Finish<T>(Transform parent, float x) where T : Component
		{
			GameObject finish = At(Obj("Finish", parent), x, 0.5f);
			Box(finish, new Vector3(0.5f, 1f, 1f));
			finish.AddComponent<T>();
			return finish;
		}

		static GameObject BumblebeeRoad()
		{
			GameObject root = MinigamePage("bumblebeeroad", out Transform t);
			RoadMinigame game = t.gameObject.AddComponent<RoadMinigame>();
			GameObject road = Obj("Road", t);
			Box(road, new Vector3(14f, 0.2f, 1f), false, new Vector3(6f, -0.1f, 0f));
			GameObject beeGO = Bee(t, 0.3f);
			Body(beeGO, false);
			RoadBumblebee bee = beeGO.AddComponent<RoadBumblebee>();
			bee.game = game;
			bee.jumpForce = 40f;
			bee.jumpSound = Clip("Jump");
			GameObject foot = Obj("Foot", beeGO.transform);
			foot.layer = 0;
			Box(foot, new Vector3(0.2f, 0.05f, 0.2f));
			foot.AddComponent<AudioSource>().clip = Clip("Footstep", 0.2f);
			foot.AddComponent<Footfall>();
			road.AddComponent<Road>().bumbleBee = beeGO;
			foreach (float x in new[] { 2.5f, 5f, 7.5f, 10f })
			{
				GameObject container = At(Obj("Container", t), x, 0f);
				Box(container, new Vector3(0.3f, 0.25f, 0.6f), false, new Vector3(0f, 0.125f, 0f));
				Body(container, false);
				container.AddComponent<AudioSource>().clip = Clip("ContainerHit");
				container.AddComponent<ShippingContainer>().hitEffectPrefab = Engine.BuildAsset(() => new GameObject("Container Dust"));
			}
			Finish<RoadFinishArea>(t, 12f);
			game.bumbleBee = bee;
			game.minigameCam = MinigameCam(t, beeGO.transform);
			MinigameUI<RoadMinigameUI>(root, "bumblebeeroad", "Tap to jump over the containers and reach the finish within 30 seconds");
			return root;
		}

		static GameObject BumblebeeBeach()
		{
			GameObject root = MinigamePage("bumblebeebeach", out Transform t);
			BeachMinigame game = t.gameObject.AddComponent<BeachMinigame>();
			GameObject beeGO = Bee(t, 0.2f);
			Body(beeGO, false).useGravity = false;
			BeachBumblebee bee = beeGO.AddComponent<BeachBumblebee>();
			bee.game = game;
			foreach ((float x, float z) in new[] { (2f, 0.25f), (3f, 0.25f), (4f, 0.25f), (5f, 0.25f), (6f, 0.25f), (7f, 0.25f), (8f, 0.25f), (9f, 0.25f), (11f, -0.25f), (11.6f, -0.25f) })
			{
				GameObject obstacle = At(Obj("Obstacle", t), x, 0f, z);
				Box(obstacle, Vector3.one * 0.2f, false, new Vector3(0f, 0.1f, 0f));
				BeachObstacle o = obstacle.AddComponent<BeachObstacle>();
				o.hitClip = Clip("Splash");
				o.hitEffectPrefab = Engine.BuildAsset(() => new GameObject("Sand Spray"));
			}
			Finish<BeachFinishArea>(t, 12.5f);
			game.bumbleBee = bee;
			game.minigameCam = MinigameCam(t, beeGO.transform);
			MinigameUI<BeachMinigameUI>(root, "bumblebeebeach", "Tap to swerve between the lanes and reach the finish within 30 seconds");
			return root;
		}

		// The page interface both minigames share: intro with start, countdown, the running labels over a tap area, game over.
		static void MinigameUI<T>(GameObject page, string code, string instructions) where T : MonoBehaviour
		{
			GameObject root = Engine.BuildAsset(() => Obj(code + "UI", null, typeof(UIWidget)));
			T ui = root.AddComponent<T>();
			Transform t = root.transform;
			UIWidget intro = Add<UIWidget>("Intro", t);
			Text("Instructions", intro.transform, instructions, 200f);
			GameObject start = Btn("StartButton", intro.transform, 0f, -200f, text: "Start");
			UILabel countdown = Label("Countdown", t);
			UIWidget play = Add<UIWidget>("Play", t);
			GameObject tap = Obj("TapArea", play.transform, typeof(UIWidget), typeof(BoxCollider));
			tap.GetComponent<UIWidget>().SetDimensions(2000, 2000);
			tap.GetComponent<UIWidget>().ResizeCollider();
			// Lifted off the interface's plane (taps go by screen position alone): the interface's colliders share the world
			// with the minigame at the page's centre, and the bee must not run into them.
			tap.transform.localPosition = new Vector3(0f, 0f, 1000f);
			UILabel distance = Text("Distance", play.transform, "", 550f).GetComponent<UILabel>();
			UILabel time = Text("Time", play.transform, "", 500f).GetComponent<UILabel>();
			UIWidget over = Add<UIWidget>("GameOver", t);
			UILabel result = Text("Result", over.transform, "", 200f).GetComponent<UILabel>();
			UILabel record = Text("Record", over.transform, "", 100f).GetComponent<UILabel>();
			GameObject replay = Btn("ReplayButton", over.transform, 0f, -200f, text: "Play again");
			GameObject clear = Btn("ClearRecordButton", over.transform, 0f, -350f, text: "Clear record");
			foreach ((string field, object value) in new (string, object)[] { ("introWidget", intro), ("startButton", start), ("countdownNumberLabel", countdown),
				("tickSound", Clip("Tick")), ("goSound", Clip("Go")), ("playWidget", play), ("distanceLabel", distance), ("timeLabel", time), ("tapBackground", tap),
				("gameOverWidget", over), ("replayButton", replay), ("gameOverLabel", result), ("recordLabel", record), ("clearRecordButton", clear) })
				Set(ui, field, value);
			page.GetComponent<ColARPageInfo>().uiPrefabGO = root;
		}
	}
}
