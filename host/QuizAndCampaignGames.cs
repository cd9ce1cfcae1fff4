// Page prefabs as their asset bundles hold them: the space comparison with its ordering quiz, the
// travel-map quiz, the Dot Day popup, the pumpkin carving and the fireworks magician. Art is blank; the objects,
// colliders, placeholder animator controllers, clips and field values are those the game code reads.
// Each scene is laid out under "Content", scaled to the page's width as content under a Vuforia target is: x right,
// z up the page (-0.71..0.71), y off it. The pages are 2.1 units wide, the scale the code's world units imply (the quiz
// keeps its objects 0.2 apart, the map drags within 1 unit of the page centre and flies 0.2 units a second), so all is
// played at the camera's default distance.
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class QuizAndCampaignGames
	{
		public static void Register()
		{
			Pages.Register("spacecomparison", SpaceComparison);
			Pages.Register("zenvelor", ZenveLor);
			Pages.Register("dotday", DotDay);
			Pages.Register("pumpkincarving", Pumpkin);
			Pages.Register("fireworks", Fireworks);
		}

		static Vector2 PageSize(string code)
		{
			Page page = PagePackManager.Instance?.GetPagePackForPage(code)?.GetPage(code);
			return page != null && page.targetWidth > 1f ? new Vector2(page.targetWidth, page.targetHeight) : new Vector2(210f, 297f);
		}

		static Transform Content(GameObject root, string code)
		{
			GameObject content = Obj("Content", root.transform);
			content.transform.localScale = Vector3.one * PageSize(code).x;
			return content.transform;
		}

		// A blank shape: a renderer with its own material.
		static GameObject Shape(string name, Transform parent)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<MeshRenderer>().sharedMaterial = Mat(name);
			return go;
		}

		static ParticleSystem Particles(string name, Transform parent)
		{
			ParticleSystem ps = Obj(name, parent).AddComponent<ParticleSystem>();
			ps.playOnAwake = false;
			return ps;
		}

		static Animator Animated(GameObject go, string defaultState, params (string name, float length, bool loop)[] states)
		{
			AnimatorController c = new AnimatorController { defaultState = defaultState };
			foreach (var s in states) c.states.Add(new AnimatorController.State { name = s.name, length = s.length, loop = s.loop });
			Animator a = go.AddComponent<Animator>();
			a.runtimeAnimatorController = c;
			return a;
		}

		// A transition (from null: any state) on a trigger, or when the clip ends if there is none.
		static void Go(Animator a, string from, string to, string trigger = null, AnimatorController.Mode mode = AnimatorController.Mode.If, float threshold = 0f)
		{
			AnimatorController.Transition t = new AnimatorController.Transition { from = from, to = to };
			if (trigger != null) t.conditions.Add(new AnimatorController.Condition { parameter = trigger, mode = mode, threshold = threshold });
			((AnimatorController)a.runtimeAnimatorController).transitions.Add(t);
		}

		// An FSM that logs when its object is switched on (PlayMaker starts an FSM as its object is enabled).
		static void LogWhenShown(GameObject go, string text) => Pages.Fsm(go, go.name).Fsm.AddState("Shown", Pages.Log(text));

		// The rocket launches from the intro into space, the comparison steps through sizes 1-8 (the planets' animator
		// follows "Step"), and the quiz asks for three of the ten objects dragged onto the circles smallest first; the
		// objects' index is their size order: Moon, Mercury, Mars, Venus, Earth, Neptune, Uranus, Saturn, Jupiter, Sun.
		static readonly string[] spaceObjects = { "Moon", "Mercury", "Mars", "Venus", "Earth", "Neptune", "Uranus", "Saturn", "Jupiter", "Sun" };

		static GameObject SpaceComparison()
		{
			const string code = "spacecomparison";
			GameObject root = Pages.PlainModel(code);
			Transform c = Content(root, code);
			SpaceComparisonScene scene = root.AddComponent<SpaceComparisonScene>();
			scene.introPartGO = Obj("IntroPart", c);
			scene.comparisonPartGO = Obj("ComparisonPart", c);
			scene.quizPartGO = Obj("QuizPart", c);

			GameObject rocketGO = At(Obj("Rocket", c, typeof(AudioSource)), 0.3f, 0.02f, 0.45f);
			Animator anim = Animated(rocketGO, "on_pad", ("on_pad", 1f, true), ("intro_reset", 0.1f, false), ("launch", 2f, false),
				("flying_in_space", 1f, true), ("to_comparison", 1f, false), ("idle_comparison_mode", 1f, true), ("touch_reaction", 1f, false));
			Go(anim, null, "intro_reset", "Start Intro");
			Go(anim, "intro_reset", "on_pad");
			Go(anim, "on_pad", "launch", "Launch");
			Go(anim, "launch", "flying_in_space");
			Go(anim, null, "flying_in_space", "Start Flying In Space");
			Go(anim, null, "to_comparison", "Start Comparison Mode");
			Go(anim, "to_comparison", "idle_comparison_mode");
			Go(anim, "idle_comparison_mode", "touch_reaction", "Do Touch Reaction");
			Go(anim, "touch_reaction", "idle_comparison_mode");
			GameObject body = At(Shape("RocketBody", rocketGO.transform), 0f, 0.05f, 0f, 0.1f);
			body.AddComponent<BoxCollider>();
			body.AddComponent<RocketTouchHandler>();
			SpaceComparisonRocket rocket = rocketGO.AddComponent<SpaceComparisonRocket>();
			rocket.scene = scene;
			rocket.rocketLaunchSmokeParticles = Particles("LaunchSmoke", rocketGO.transform);
			rocket.rocketFlameParticles = Particles("Flame", rocketGO.transform);
			rocket.rocketStartSound = Clip("RocketStart", 2f);
			rocket.rocketLoopSound = Clip("RocketLoop", 3f);
			rocket.showSpaceObjectsSound = Clip("ShowSpaceObjects");
			rocket.showFamiliarObjectsSound = Clip("ShowFamiliarObjects");
			scene.rocket = rocket;

			SpaceComparisonHandIndicator hand = Obj("HandIndicator", c).AddComponent<SpaceComparisonHandIndicator>();
			hand.scene = scene;
			hand.target = rocketGO;
			hand.offset = new Vector3(0f, c.localScale.x * 0.15f, 0f);
			hand.handMaterial = Mat("Hand");
			hand.handQuad = Shape("HandQuad", hand.transform);
			hand.handQuadVector = new Vector3(0f, 0.2f, 0f);
			rocket.handIndicator = hand;

			GameObject background = Shape("SpaceBackground", c);
			SpaceComparisonBackground bg = background.AddComponent<SpaceComparisonBackground>();
			bg.scene = scene;
			bg.distanceSpaceIsFullyOn = c.localScale.x * 2.4f;
			bg.distanceSpaceIsFullyOff = c.localScale.x * 9.5f;

			// Asteroids cross the intro from x -1.5 of their holder and shrink away past x 1.
			scene.asteroidHolder = At(Obj("Asteroids", scene.introPartGO.transform), 0f, 0.15f, 0f, 0.3f);
			scene.asteroidHolder.SetActive(false);
			scene.asteroidPrefab = Engine.BuildAsset(() =>
			{
				GameObject a = Shape("Asteroid", null);
				a.AddComponent<SpaceComparisonAsteroid>();
				return a;
			});

			GameObject planets = At(Obj("Planets", scene.comparisonPartGO.transform), 0f, 0.05f, 0.1f);
			scene.planetAnim = Animated(planets, "relative_scale", ("relative_scale", 1f, true));
			string[] steps = { "moon_mercury_mars", "mercury_mars_venus", "mars_venus_earth", "venus_earth_neptune", "earth_neptune_uranus", "neptune_uranus_saturn", "uranus_saturn_jupiter", "solar_system" };
			for (int i = 0; i < steps.Length; i++)
			{
				((AnimatorController)scene.planetAnim.runtimeAnimatorController).states.Add(new AnimatorController.State { name = steps[i], loop = true });
				Go(scene.planetAnim, null, steps[i], "Step", AnimatorController.Mode.Equals, i + 1);
			}
			for (int i = 0; i < spaceObjects.Length; i++)
				At(SpaceObject(spaceObjects[i], i, planets.transform), -0.4f + 0.09f * i, 0f, 0f, 0.06f);

			scene.quiz = Quiz(scene);
			root.GetComponent<ColARPageInfo>().uiPrefabGO = Engine.BuildAsset(SpaceComparisonUI);
			return root;
		}

		// An object of the comparison: its space body, the familiar thing of the same size, and a name label.
		static GameObject SpaceObject(string name, int index, Transform parent)
		{
			GameObject o = Obj(name, parent);
			SpaceComparisonObject sco = o.AddComponent<SpaceComparisonObject>();
			sco.index = index;
			sco.spaceObject = Shape("Space", o.transform);
			sco.familiarObject = Shape("Familiar", o.transform);
			sco.labelGO = Obj("Label", o.transform);
			sco.labelGO.AddComponent<TextMesh>().text = name;
			return o;
		}

		// The quiz lies on a surface over the page: three holders below, three circles above, 0.3 of the page's width (0.63
		// units) apart, as the quiz pushes a dragged object 0.2 units clear of the others; a circle takes an object within
		// 0.2 of its own units (0.06 of the page's width).
		static SpaceComparisonQuiz Quiz(SpaceComparisonScene scene)
		{
			GameObject quizGO = At(Obj("Quiz", scene.quizPartGO.transform), 0f, 0.04f, 0f);
			quizGO.AddComponent<BoxCollider>().size = new Vector3(1f, 0.01f, 1.42f);
			SpaceComparisonQuiz quiz = quizGO.AddComponent<SpaceComparisonQuiz>();
			quiz.scene = scene;
			quiz.dragHolders = new GameObject[3];
			quiz.placementCircles = new GameObject[3];
			TextMesh[] names = new TextMesh[3];
			for (int i = 0; i < 3; i++)
			{
				float x = -0.3f + 0.3f * i;
				quiz.dragHolders[i] = At(Obj("DragHolder" + i, scene.quizPartGO.transform), x, 0.045f, -0.3f, 0.1f);
				quiz.placementCircles[i] = At(Obj("Circle" + i, scene.quizPartGO.transform), x, 0.045f, 0.15f, 0.3f);
				quiz.placementCircles[i].AddComponent<SpaceComparisonPlacementCircle>();
				Shape("Ring", quiz.placementCircles[i].transform);
				names[i] = At(Obj("SizeLabel", quiz.placementCircles[i].transform), 0f, 0f, -0.4f).AddComponent<TextMesh>();
			}
			(quiz.smallTextMesh, quiz.middleTextMesh, quiz.largeTextMesh) = (names[0], names[1], names[2]);
			quiz.quizItemsInOrder = new GameObject[spaceObjects.Length];
			for (int i = 0; i < spaceObjects.Length; i++)
			{
				int index = i;
				quiz.quizItemsInOrder[i] = Engine.BuildAsset(() =>
				{
					GameObject item = SpaceObject(spaceObjects[index], index, null);
					item.AddComponent<BoxCollider>();
					return item;
				});
			}
			quiz.planetPlacementSound = Clip("PlanetPlaced");
			quiz.quizFailSound = Clip("QuizFail");
			quiz.quizSuccessSound = Clip("QuizSuccess");
			return quiz;
		}

		static GameObject SpaceComparisonUI()
		{
			GameObject go = Obj("SpaceComparisonUI", null, typeof(UIWidget));
			SpaceComparisonUI ui = go.AddComponent<SpaceComparisonUI>();
			Transform t = go.transform;
			ui.goToIntroPartButton = Btn("IntroButton", t, -240f, -560f, text: "Launch pad");
			ui.goToComparisonPartButton = Btn("CompareButton", t, 0f, -560f, text: "Compare sizes");
			ui.goToQuizPartButton = Btn("QuizButton", t, 240f, -560f, text: "Quiz");
			ui.comparisonPartUIGroup = Obj("ComparisonGroup", t);
			ui.moveComparisonLeftButton = Btn("SmallerButton", ui.comparisonPartUIGroup.transform, -280f, -400f, text: "Smaller");
			ui.moveComparisonRightButton = Btn("BiggerButton", ui.comparisonPartUIGroup.transform, 280f, -400f, text: "Bigger");
			ui.quizPartUIGroup = Obj("QuizGroup", t);
			Transform q = ui.quizPartUIGroup.transform;
			ui.quizModeReturnButton = Btn("QuizReturnButton", q, -280f, -560f, text: "Back");
			ui.quizModeInstructionsPanel = Obj("QuizInstructions", q, typeof(UIPanel));
			Label("QuizInstructionsLabel", ui.quizModeInstructionsPanel.transform, null, "Drag the three objects onto the circles, smallest first");
			ui.quizModeWonPanel = Obj("QuizWonPanel", q);
			ui.winningStreakLabel = Label("StreakLabel", ui.quizModeWonPanel.transform);
			ui.quizModePlayAgainButton = Btn("PlayAgainButton", ui.quizModeWonPanel.transform, 0f, -200f, text: "Play again");
			return go;
		}
	}
}
