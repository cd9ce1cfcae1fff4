// Builds the page prefabs as their asset bundles hold them: present chase, shark and the touch scenes
// (train, bus, butterfly, dragonfly, dinosaur and volcano, fish, cow, horse, sailboat, pirate ship).
// Page space is the tracked page's, in the units the scenes' code counts in (the page is 2.1 x 2.97): x right, z up the
// page, y off it; the page's own model (Pages.PlainModel) lies 0.021 above the page, so every touch point stands above
// it. Present chase, bus and dragonfly stand on a "Stage" just above the page.
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	/// <summary>
	/// Registers one builder per page code with Pages.Register; each builder returns the page root.
	/// Every UI prefab is kept on the root's PageInfo as uiPrefabGO rather than under the root.
	/// Presents, UI roots and building blocks go through Engine.BuildAsset rather than under the
	/// page.
	/// </summary>
	public static class TouchGames
	{
		public static void Register()
		{
			Pages.Register("presentchase", PresentChase);
			Pages.Register("shark", Shark);
			Pages.Register("train", Train);
			Pages.Register("bus", Bus);
			Pages.Register("butterfly", Butterfly);
			Pages.Register("dragonfly", Dragonfly);
			Pages.Register("dinosaur", Dinosaur);
			Pages.Register("fish", Fish);
			Pages.Register("cow", Cow);
			Pages.Register("horse", Horse);
			Pages.Register("sailboat", Sailboat);
			Pages.Register("pirateship", PirateShip);
		}

		/// <summary>
		/// Adds an AudioSource to go that holds the named clip. With playOnAwake off, the sound
		/// plays only when the scene's code starts it; loop is set only for continuous sounds such
		/// as wings, buzz and snoring.
		/// </summary>
		static AudioSource Sound(GameObject go, string clip, bool loop = false)
		{
			AudioSource s = go.AddComponent<AudioSource>();
			s.clip = Clip(clip);
			s.loop = loop;
			s.playOnAwake = false;
			return s;
		}

		/// <summary>
		/// Makes a named child of parent and passes it through At with the three components of
		/// position. A BoxCollider of the given size is added only when collider is non-null, so
		/// parts meant for touching need a size and plain anchors pass none. The collider's centre
		/// is left for the caller to set.
		/// </summary>
		static GameObject Part(string name, Transform parent, Vector3 position, Vector3? collider = null)
		{
			GameObject go = At(Obj(name, parent), position.x, position.y, position.z);
			if (collider != null) go.AddComponent<BoxCollider>().size = collider.Value;
			return go;
		}

		/// <summary>
		/// Every scene that calls this gets a child named Stage 0.02 above the root. The scene's
		/// parts go under the stage, not the root, so the header's "just above the page" offset
		/// applies to each of them.
		/// </summary>
		static Transform Stage(GameObject root)
		{
			return Part("Stage", root.transform, new Vector3(0f, 0.02f, 0f)).transform;
		}

		/// <summary>
		/// loop follows playOnAwake. Systems that start by themselves (the volcano's smoke, fire
		/// and rocks) repeat. The others (launch, splash, cannons) run one 1 s burst with 1 s
		/// lifetimes each time code plays them.
		/// </summary>
		static ParticleSystem Particles(string name, Transform parent, bool playOnAwake = false)
		{
			ParticleSystem ps = Add<ParticleSystem>(name, parent);
			ps.playOnAwake = playOnAwake;
			ps.loop = playOnAwake;
			ps.duration = 1f;
			ps.startLifetime = 1f;
			return ps;
		}

		// A placeholder animator controller: states (name, clip length in seconds, looping, events at times) and transitions.
		static Animator Anim(GameObject go, string first, AnimatorController.State[] states, params AnimatorController.Transition[] transitions)
		{
			// The controller takes the GameObject's name. The scene starts in the state named by
			// first, which should match one of the states passed in.
			AnimatorController c = new AnimatorController { name = go.name, defaultState = first };
			c.states.AddRange(states);
			c.transitions.AddRange(transitions);
			Animator a = go.AddComponent<Animator>();
			a.runtimeAnimatorController = c;
			return a;
		}

		static AnimatorController.State State(string name, float length, bool loop, params (float time, string call)[] events)
		{
			AnimatorController.State s = new AnimatorController.State { name = name, length = length, loop = loop };
			// Events are added in the order given. Two events at the same time, such as the
			// shark's HideIndicator and SharkBite at 3.5 s, keep their listed order in the state's
			// list.
			foreach ((float time, string call) in events) s.events.Add(new AnimationEvent { time = time, functionName = call });
			return s;
		}

		/// <summary>
		/// Each transition carries exactly one condition. With the default mode If and threshold 0,
		/// the transition waits on a bool or trigger parameter. Greater and Less compare a float
		/// parameter with threshold.
		/// </summary>
		static AnimatorController.Transition When(string from, string to, string parameter, AnimatorController.Mode mode = AnimatorController.Mode.If, float threshold = 0f)
		{
			AnimatorController.Transition t = new AnimatorController.Transition { from = from, to = to };
			t.conditions.Add(new AnimatorController.Condition { parameter = parameter, mode = mode, threshold = threshold });
			return t;
		}

		/// <summary>
		/// Carries no condition and only hasExitTime, so from follows on to to without any
		/// parameter. It is used to return from one-shot states such as jump, kick and get up.
		/// </summary>
		static AnimatorController.Transition After(string from, string to) => new AnimatorController.Transition { from = from, to = to, hasExitTime = true };

		static GameObject UI(string name)
		{
			// The widget root is built through Engine.BuildAsset with no parent and put on the
			// layer named UI. PageInfo.uiPrefabGO holds it, not the page hierarchy.
			GameObject ui = Engine.BuildAsset(() => Obj(name, null, typeof(UIWidget)));
			ui.layer = LayerMask.NameToLayer("UI");
			return ui;
		}

		/// <summary>
		/// Square texture of size × size, named for the button it stands for.
		/// </summary>
		static Texture2D Tex(string name, int size) => new Texture2D(size, size) { name = name };

		// Geoffrey walks to where the ground is touched and picks up the presents that appear near him.
		static GameObject PresentChase()
		{
			// The ground, Geoffrey, the game object and the present holder all hang from the
			// stage. They share its 0.02 offset, so the ground collider sits with them.
			GameObject root = Pages.PlainModel("presentchase");
			Transform stage = Stage(root);
			// The ground collider is the full 2.1 x 2.97 page and 0.01 thick, so a touch anywhere
			// on the page can hit it.
			GameObject ground = Part("Ground", stage, Vector3.zero, new Vector3(2.1f, 0.01f, 2.97f));
			ground.layer = LayerMask.NameToLayer("Minigame");
			GroundPlane plane = ground.AddComponent<GroundPlane>();
			// Bit mask holding only the ground's own layer. For example, layer 8 gives 1 << 8 =
			// 256, so the plane's casts ignore Geoffrey and the presents.
			plane.layersToHit = 1 << ground.layer;

			GameObject geoffreyGO = Part("Geoffrey", stage, Vector3.zero, new Vector3(0.2f, 0.3f, 0.2f));
			// The collider is 0.3 high, so a centre at half its height, 0.15, puts its bottom at
			// Geoffrey's feet on the ground.
			geoffreyGO.GetComponent<BoxCollider>().center = new Vector3(0f, 0.15f, 0f);
			geoffreyGO.AddComponent<Rigidbody>().isKinematic = true;
			Material skin = new Material(Shader.Find("Custom/GeoffreyOfficialBlend")) { name = "Geoffrey" };
			// speed above 0.1 starts walking and below 0.1 stops it. At exactly 0.1 neither
			// condition holds, so the current state stays. The jump transition has a null from
			// state and the trigger jump; after its 0.5 s it returns to idle.
			Anim(geoffreyGO, "idle", new[] { State("idle", 1f, true), State("walk", 1f, true), State("jump", 0.5f, false) },
				When("idle", "walk", "speed", AnimatorController.Mode.Greater, 0.1f), When("walk", "idle", "speed", AnimatorController.Mode.Less, 0.1f),
				When(null, "jump", "jump"), After("jump", "idle"));
			GeoffreyPresentChaser geoffrey = geoffreyGO.AddComponent<GeoffreyPresentChaser>();
			geoffrey.groundPlane = plane;

			GameObject game = Part("PresentChaseGame", stage, Vector3.zero);
			PresentChaseGame g = game.AddComponent<PresentChaseGame>();
			g.geoffrey = geoffrey;
			g.geoffreyMaterial = skin;
			g.presentHolder = Part("Presents", stage, Vector3.zero);
			// Each prefab is a separate asset; presentHolder is the scene object the game keeps
			// its presents under.
			g.presentPrefabs = new[] { PresentPrefab("RedPresent"), PresentPrefab("BluePresent") };
			g.successClips = new[] { Clip("Yay"), Clip("Woohoo") };
			g.tickNormalClip = Clip("Tick", 0.2f);
			g.tickQuickClip = Clip("TickQuick", 0.2f);
			g.timeUpClip = Clip("TimeUp");
			// Presents only ever appear in the 0.25 to 1 pair kept here; what the game does with
			// the two values is its own.
			g.presentSpawnDelay = new Vector2(0.25f, 1f);

			GameObject ui = UI("PresentChaseUI");
			PresentChaseUI pui = ui.AddComponent<PresentChaseUI>();
			// The UI is laid out in widget units around the centre: the toggle at bottom left
			// (-250, -450) and the timer at top (y 450). The replay button sits 150 below the
			// score screen's centre and moves with it.
			pui.ToggleTextureButtonGO = Btn("ToggleTextureButton", ui.transform, -250f, -450f);
			pui.timerBackgroundGO = Sprite("TimerBackground", ui.transform).gameObject;
			pui.timerBackgroundGO.transform.localPosition = new Vector3(0f, 450f, 0f);
			pui.timerForeground = Add<UITexture>("TimerForeground", pui.timerBackgroundGO.transform);
			pui.scoreScreenGO = Sprite("ScoreScreen", ui.transform).gameObject;
			pui.scoreText = Label("Score", pui.scoreScreenGO.transform);
			pui.replayButtonGO = Btn("ReplayButton", pui.scoreScreenGO.transform, 0f, -150f);
			// The page root does not own the UI. The page keeps it here and a separate UI root is
			// made from it.
			root.GetComponent<PageInfo>().uiPrefabGO = ui;
			return root;
		}

		static GameObject PresentPrefab(string name) => Engine.BuildAsset(() =>
		{
			GameObject p = Obj(name, null, typeof(Present));
			BoxCollider box = p.AddComponent<BoxCollider>();
			box.size = new Vector3(0.15f, 0.15f, 0.15f);
			// A centre at half the 0.15 height puts the trigger box's base on the present's
			// origin, so a present placed on the ground is fully above it.
			box.center = new Vector3(0f, 0.075f, 0f);
			box.isTrigger = true;
			return p;
		});

		// The shark circles; while the pointer shows over the fish, touching the fish saves it.
		static GameObject Shark()
		{
			GameObject root = Pages.PlainModel("shark");
			// SharkInteraction lives on the root. The fish and the shark are children of the root,
			// linked to it only through the fields set below.
			SharkInteraction si = root.AddComponent<SharkInteraction>();
			GameObject fish = Part("Fish", root.transform, new Vector3(0.4f, 0.1f, 0.4f));
			si.fishAnim = Anim(fish, "swim", new[] { State("swim", 2f, true), State("escape", 2f, true) },
				When("swim", "escape", "Blend", AnimatorController.Mode.Less, 0.5f), When("escape", "swim", "Blend", AnimatorController.Mode.Greater, 0.5f));
			// Blend starts at 1, above the 0.5 threshold, so the fish stays in swim until Blend is
			// set below 0.5. Back above 0.5 it returns to swim; at exactly 0.5 it stays put.
			si.fishAnim.SetFloat("Blend", 1f);
			// The touch box is 0.6 x 0.2 x 0.6 and lifted 0.05, and it is a child of the fish, so
			// it follows the fish as it swims.
			si.sharkTouchPoint = Part("SharkTouchPoint", fish.transform, new Vector3(0f, 0.05f, 0f), new Vector3(0.6f, 0.2f, 0.6f));
			si.touchIndicator = Part("TouchIndicator", fish.transform, Vector3.zero);
			// A straight line from (0, 0) to (1, 1), so the pointer's value equals its normalised
			// time.
			si.touchIndicator.AddComponent<SharkTouchIndicator>().pointerCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			si.successSound = Clip("FishSaved");
			si.failSound = Clip("FishEaten");

			GameObject shark = Part("Shark", root.transform, new Vector3(-0.4f, 0.1f, -0.4f));
			si.biteAudioSource = Sound(shark, "Bite");
			// One lap of 6 s: the pointer shows from 2 s to 3.5 s, then the bite and, half a second later, its result.
			Anim(shark, "circle", new[] { State("circle", 6f, true, (2f, "ShowIndicator"), (3.5f, "HideIndicator"), (3.5f, "SharkBite"), (4f, "SharkBiteResult")) });
			// The shark's animator events are taken by SharkAnimationEvents on the shark, which
			// hands them to the root's SharkInteraction.
			shark.AddComponent<SharkAnimationEvents>().sharkInteraction = si;
			return root;
		}

		// Train: the whistle button and the toggle between the train and the looping track.
		static GameObject Train()
		{
			GameObject root = Pages.PlainModel("train");
			TrainScene ts = root.AddComponent<TrainScene>();
			ts.whistleAudio = Sound(root, "Whistle");
			ts.allAboardClip = Clip("AllAboard");
			// The train view stands 0.1 above the root and the track view at its origin. The
			// scene's code chooses which one shows.
			ts.trainScene = Part("TrainView", root.transform, new Vector3(0f, 0.1f, 0f));
			ts.trackScene = Part("TrackView", root.transform, Vector3.zero);
			Animation loop = Add<Animation>("Track", ts.trackScene.transform);
			// One 8 s looping clip added under the name loop, which is the name to play it by.
			loop.AddClip(new AnimationClip { name = "loop", length = 8f, wrapMode = WrapMode.Loop }, "loop");

			GameObject ui = UI("TrainUI");
			TrainSceneUI tui = ui.AddComponent<TrainSceneUI>();
			tui.whistleButtonGO = Btn("WhistleButton", ui.transform, -250f, -450f);
			// Built by hand rather than with Btn. The BoxCollider must exist before ResizeCollider
			// runs, and then UIButton is added on the same object.
			GameObject toggle = Add<UITexture>("ToggleButton", ui.transform).gameObject;
			toggle.transform.localPosition = new Vector3(250f, -450f, 0f);
			toggle.AddComponent<BoxCollider>();
			toggle.GetComponent<UITexture>().ResizeCollider();
			toggle.AddComponent<UIButton>();
			tui.toggleButtonGO = toggle;
			tui.trainButtonTexture = Tex("TrainButton", 32);
			tui.trackButtonTexture = Tex("TrackButton", 64);
			// The button starts with the track texture, the one shown while the train view is up,
			// since pressing it leads to the track.
			toggle.GetComponent<UITexture>().mainTexture = tui.trackButtonTexture;
			root.GetComponent<PageInfo>().uiPrefabGO = ui;
			return root;
		}

		// Bus: horn and headlights buttons; touching the bus moves it to the other lane.
		static GameObject Bus()
		{
			GameObject root = Pages.PlainModel("bus");
			BusScene bs = root.AddComponent<BusScene>();
			bs.hornAudio = Sound(root, "Horn");
			bs.headLightSwitchSound = Clip("Switch", 0.2f);
			// The road, day lights and night lights hang from the root, not the stage; only the
			// bus itself rides on the stage.
			bs.roadMaterial = new Material(Shader.Find("Custom/ScrollingRoad")) { name = "Road" };
			bs.dayLightsGO = Part("DayLights", root.transform, Vector3.zero);
			bs.nightLightsGO = Part("NightLights", root.transform, Vector3.zero);
			Transform stage = Stage(root);
			GameObject bus = Part("Bus", stage, new Vector3(0.2f, 0f, 0.3f), new Vector3(0.3f, 0.25f, 0.6f));
			// Half the collider's 0.25 height, so the box stands on the stage instead of sinking
			// half into it.
			bus.GetComponent<BoxCollider>().center = new Vector3(0f, 0.125f, 0f);
			bus.AddComponent<Bus>();
			bs.headLightsOnMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "HeadLightsOn" };
			bs.headLightsOffMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "HeadLightsOff" };
			bs.headLightsGO = Part("HeadLights", bus.transform, new Vector3(0f, 0.1f, 0.3f));
			// The headlights start with the off material, matching lights that begin switched off.
			bs.headLightsGO.AddComponent<MeshRenderer>().sharedMaterial = bs.headLightsOffMaterial;
			// The headlights sit at z 0.3, the front edge of the 0.6-long bus box, and the beams
			// another 0.2 ahead. Both follow the bus when it changes lane.
			bs.headLightBeamsGO = Part("HeadLightBeams", bus.transform, new Vector3(0f, 0.1f, 0.5f));
			bs.busShadowGO = Part("BusShadow", bus.transform, Vector3.zero);

			GameObject ui = UI("BusUI");
			BusSceneUI bui = ui.AddComponent<BusSceneUI>();
			bui.hornButtonGO = Btn("HornButton", ui.transform, -250f, -450f);
			bui.lightsButtonGO = Btn("LightsButton", ui.transform, 250f, -450f);
			root.GetComponent<PageInfo>().uiPrefabGO = ui;
			return root;
		}

		// Butterfly: touched, it flies five hops (up to 0.7 units aside, 0.4 units a second) about its resting point
		// above the page's centre and lands.
		static GameObject Butterfly()
		{
			GameObject root = Pages.PlainModel("butterfly");
			// The 0.2 x 0.06 x 0.2 touch box is centred on the butterfly, 1.284 above the root.
			GameObject bf = Part("Butterfly", root.transform, new Vector3(0f, 1.284f, 0f), new Vector3(0.2f, 0.06f, 0.2f));
			// The looping wing sound is not kept in a field. It sits on the butterfly for the
			// Butterfly component to find on its own object.
			Sound(bf, "Wings", true);
			Butterfly b = bf.AddComponent<Butterfly>();
			// The bool Flying drives both directions: If moves idle to fly and IfNot moves fly
			// back to idle.
			b.butterflyAnim = Anim(bf, "idle", new[] { State("idle", 1f, true), State("fly", 0.5f, true) },
				When("idle", "fly", "Flying"), When("fly", "idle", "Flying", AnimatorController.Mode.IfNot));
			GameObject bg = Part("Background", root.transform, Vector3.zero);
			bg.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { name = "ButterflyBackground" };
			// The curve falls from 1 at time 0 to 0 at time 1.
			bg.AddComponent<ButterflyBackground>().curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
			return root;
		}

		// Dragonfly: touched, it hops five times about the page and comes back.
		static GameObject Dragonfly()
		{
			GameObject root = Pages.PlainModel("dragonfly");
			// The dragonfly rides the stage 0.1 up and 0.5 along z. The component is added after
			// its AudioSource and Animator, which already sit on the same object.
			GameObject df = Part("Dragonfly", Stage(root), new Vector3(0f, 0.1f, 0.5f), new Vector3(0.25f, 0.06f, 0.25f));
			Sound(df, "Buzz", true);
			Anim(df, "idle", new[] { State("idle", 1f, true), State("fly", 0.3f, true) },
				When("idle", "fly", "Flying"), When("fly", "idle", "Flying", AnimatorController.Mode.IfNot));
			df.AddComponent<Dragonfly>();
			return root;
		}

		// Dinosaur and volcano: the dinosaur walks and roars; touching the volcano sets it erupting.
		static GameObject Dinosaur()
		{
			GameObject root = Pages.PlainModel("dinosaur");
			GameObject dino = Part("Dinosaur", root.transform, new Vector3(-0.5f, 0.02f, -0.6f));
			Dinosaur d = dino.AddComponent<Dinosaur>();
			d.footPrintClips = new[] { Clip("Step1", 0.3f), Clip("Step2", 0.3f) };
			d.roarClips = new[] { Clip("Roar", 1.5f) };
			// In each 4 s loop the feet land at 1 s and 2 s and the roar comes at 3 s, so one roar
			// follows every two steps.
			Anim(dino, "walk", new[] { State("walk", 4f, true, (1f, "FootDown"), (2f, "FootDown"), (3f, "Roar")) });

			GameObject volcano = Part("Volcano", root.transform, new Vector3(0.4f, 0.15f, 0.6f), new Vector3(0.8f, 0.3f, 0.8f));
			DinosaurVolcano v = volcano.AddComponent<DinosaurVolcano>();
			// All four volcano systems pass true, so Particles makes them loop as well as start on
			// awake.
			v.smokePS = Particles("Smoke", volcano.transform, true);
			v.firePS = Particles("Fire", volcano.transform, true);
			v.rocksPS = new[] { Particles("Rocks1", volcano.transform, true), Particles("Rocks2", volcano.transform, true) };
			v.fireLight = Add<Light>("FireLight", volcano.transform);
			// The rumble does not loop.
			v.rumbleAudio = Sound(volcano, "Rumble", false);
			return root;
		}

		// Fish: touching the fish makes it jump, with its launch, wiggle and splash.
		static GameObject Fish()
		{
			GameObject root = Pages.PlainModel("fish");
			FishInteraction fi = root.AddComponent<FishInteraction>();
			GameObject fish = Part("Fish", root.transform, new Vector3(0.3f, 0.05f, 0.4f));
			// In the 2 s jump the events fire at 0.1 s (launch), 0.8 s (wiggle) and 1.8 s
			// (splash). After the jump the fish goes back to swim with no parameter.
			fi.fishAnim = Anim(fish, "swim", new[] { State("swim", 2f, true), State("jump", 2f, false, (0.1f, "FishLaunch"), (0.8f, "FishWiggle"), (1.8f, "FishSplash")) },
				When("swim", "jump", "Jump"), After("jump", "swim"));
			FishAnimationEvents fe = fish.AddComponent<FishAnimationEvents>();
			fe.launchParticleEffect = Particles("Launch", fish.transform);
			fe.splashParticleEffect = Particles("Splash", fish.transform);
			fe.splashSoundEffect = Sound(fish, "Splash");
			// The wiggle's AudioSource sits on its own child named Wiggle rather than on the fish.
			fe.wiggleSoundEffect = Sound(Obj("Wiggle", fish.transform), "Wiggle");
			// The touch box is 0.6 x 0.2 x 0.4 and lifted 0.05, and it is a child of the fish, so
			// it moves with the fish.
			fi.fishTouchPoint = Part("FishTouchPoint", fish.transform, new Vector3(0f, 0.05f, 0f), new Vector3(0.6f, 0.2f, 0.4f));
			return root;
		}

		// Cow: touching the cow makes it jump and moo, at most once in 2 s.
		static GameObject Cow()
		{
			GameObject root = Pages.PlainModel("cow");
			CowInteraction ci = root.AddComponent<CowInteraction>();
			GameObject cow = Part("Cow", root.transform, new Vector3(-0.2f, 0.02f, 0.2f));
			// Jump is taken only from graze, and the 1 s jump returns to graze by exit time.
			ci.cowAnim = Anim(cow, "graze", new[] { State("graze", 3f, true), State("jump", 1f, false) }, When("graze", "jump", "Jump"), After("jump", "graze"));
			ci.cowTouchPoint = Part("CowTouchPoint", cow.transform, new Vector3(0f, 0.2f, 0f), new Vector3(0.8f, 0.4f, 0.5f));
			ci.mooClips = new[] { Clip("Moo1", 1.2f), Clip("Moo2", 1.2f) };
			return root;
		}

		// Horse: head, neck, rump, foot and belly each start their own move; the belly lies it down and gets it up,
		// the head sends a lying horse to sleep.
		static GameObject Horse()
		{
			GameObject root = Pages.PlainModel("horse");
			HorseInteraction hi = root.AddComponent<HorseInteraction>();
			GameObject horse = Part("Horse", root.transform, new Vector3(0f, 0.02f, 0f));
			// Shake head, rear, shake butt and kick are reached only from standing idle and return
			// there. Up and Down lies the horse down from standing. From lying or sleeping, Up and
			// Down gets it up, and Sleep works only while it is lying.
			hi.horseAnim = Anim(horse, "standing idle",
				new[] { State("standing idle", 2f, true), State("shake head", 1f, false), State("rear", 2f, false), State("shake butt", 1f, false),
					State("kick", 1f, false), State("lie down", 1.5f, false), State("lie down idle", 2f, true), State("sleeping idle", 3f, true), State("get up", 1.5f, false) },
				When("standing idle", "shake head", "Shake Head"), After("shake head", "standing idle"),
				When("standing idle", "rear", "Rear"), After("rear", "standing idle"),
				When("standing idle", "shake butt", "Shake Butt"), After("shake butt", "standing idle"),
				When("standing idle", "kick", "Kick"), After("kick", "standing idle"),
				When("standing idle", "lie down", "Up and Down"), After("lie down", "lie down idle"),
				When("lie down idle", "sleeping idle", "Sleep"), When("lie down idle", "get up", "Up and Down"),
				When("sleeping idle", "get up", "Up and Down"), After("get up", "standing idle"));
			GameObject butterfly = Part("HorseButterfly", horse.transform, new Vector3(0.6f, 0.6f, 0.5f));
			hi.butterflyAnim = Anim(butterfly, "sit", new[] { State("sit", 1f, true) });
			// Vector3 is a struct, so each of the five touch points receives its own copy of this
			// 0.3 x 0.2 x 0.3 size.
			Vector3 box = new Vector3(0.3f, 0.2f, 0.3f);
			// The touch points run along the horse's x from head (0.7) to foot (-0.7), all at z
			// 0.5. The foot box is at y 0.1; the others are higher up the body.
			hi.headTouchPoint = Part("HeadTouchPoint", horse.transform, new Vector3(0.7f, 0.4f, 0.5f), box);
			hi.neckTouchPoint = Part("NeckTouchPoint", horse.transform, new Vector3(0.35f, 0.4f, 0.5f), box);
			hi.bellyTouchPoint = Part("BellyTouchPoint", horse.transform, new Vector3(0f, 0.3f, 0.5f), box);
			hi.buttTouchPoint = Part("ButtTouchPoint", horse.transform, new Vector3(-0.35f, 0.4f, 0.5f), box);
			hi.footTouchPoint = Part("FootTouchPoint", horse.transform, new Vector3(-0.7f, 0.1f, 0.5f), box);
			hi.neighClips = new[] { Clip("Neigh1"), Clip("Neigh2") };
			hi.snortClip = Clip("Snort");
			hi.kickClip = Clip("Kick");
			hi.shakeButtClip = Clip("ShakeButt");
			// Snoring loops, unlike the one-shot clips above.
			hi.snoringAudio = Sound(horse, "Snore", true);
			return root;
		}

		// Sailboat: touching the water turns the boat about to one side and swings it round the page to the touch.
		static GameObject Sailboat()
		{
			GameObject root = Pages.PlainModel("sailboat");
			// The water box is 2 x 2.8, inside the 2.1 x 2.97 page, and it carries
			// SailboatInteraction, so touches land on the water itself.
			GameObject water = Part("Water", root.transform, new Vector3(0f, 0.03f, 0f), new Vector3(2f, 0.02f, 2.8f));
			SailboatInteraction si = water.AddComponent<SailboatInteraction>();
			si.sailboatRotation = Part("SailboatRotation", root.transform, new Vector3(0f, 0.04f, 0f));
			// The boat sits 0.6 out along x from SailboatRotation at the page's centre. Turning
			// the parent therefore carries the boat round a circle of radius 0.6.
			si.sailboat = Part("Sailboat", si.sailboatRotation.transform, new Vector3(0.6f, 0f, 0f));
			return root;
		}

		// Pirate ship: it rocks and creaks; touched, it fires its cannons.
		static GameObject PirateShip()
		{
			GameObject root = Pages.PlainModel("pirateship");
			GameObject ship = Part("PirateShip", root.transform, new Vector3(0f, 0.15f, 0.4f), new Vector3(0.6f, 0.3f, 1.2f));
			PirateShip ps = ship.AddComponent<PirateShip>();
			ps.cannonPS = new[] { Particles("CannonLeft", ship.transform), Particles("CannonRight", ship.transform) };
			// Each cannon's AudioSource sits on its own particle object, index for index: 0 is the
			// left cannon and 1 the right.
			ps.cannonAudioSources = new[] { Sound(ps.cannonPS[0].gameObject, "CannonLeft"), Sound(ps.cannonPS[1].gameObject, "CannonRight") };
			ps.cannonClips = new[] { Clip("Boom1"), Clip("Boom2") };
			// The creak source starts with Creak, and creakClips is a separate pair of clips.
			ps.creakAudio = Sound(ship, "Creak");
			ps.creakClips = new[] { Clip("Creak1"), Clip("Creak2") };
			return root;
		}
	}
}
