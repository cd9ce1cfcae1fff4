// The travel map's page prefab. The map lies over the page in world units, as its code measures them (drags
// within 1 unit of the page centre, markers shown within 0.75 of it, flights at 0.2 units a second), and carries three
// destinations; the plane flies to the one tapped, and the quiz there is read from the quiz text below.
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class QuizAndCampaignGames
	{
		// The quiz file: "D<tab>destination" starts a question, "Q" its text, "A" an option, "A*" the right option.
		internal const string TravelQuiz =
			"D\tParis\nQ\tWhich tower stands in Paris?\nA*\tThe Eiffel Tower\nA\tBig Ben\nA\tThe CN Tower\n" +
			"D\tParis\nQ\tWhich river runs through Paris?\nA\tThe Thames\nA*\tThe Seine\nA\tThe Danube\n\n" +
			"D\tTokyo\nQ\tWhich country is Tokyo in?\nA*\tJapan\nA\tChina\nA\tKorea\n" +
			"D\tTokyo\nQ\tWhich mountain can you see from Tokyo?\nA\tKilimanjaro\nA*\tMount Fuji\nA\tEverest\n\n" +
			"D\tBora Bora\nQ\tWhich ocean is Bora Bora in?\nA\tAtlantic\nA*\tPacific\nA\tIndian\n" +
			"D\tBora Bora\nQ\tWhat surrounds the island?\nA*\tA lagoon\nA\tA desert\nA\tA glacier\n";

		// Where each destination lies on the map (map units: the map is turned half round and scaled by its code, 8 at rest
		// and 16 at a destination, so a flight brings the destination to the centre; at the start each lies 0.6-0.7 units
		// from it).
		static readonly (string name, float x, float z)[] destinations = { ("Paris", 0.04f, -0.06f), ("Tokyo", -0.07f, -0.025f), ("Bora Bora", -0.05f, 0.07f) };

		static GameObject ZenveLor()
		{
			const string code = "zenvelor";
			GameObject root = Pages.PlainModel(code);
			Transform c = Content(root, code);
			ZenveLorScene scene = root.AddComponent<ZenveLorScene>();

			// The map lies just above the page's own model, 8 units across at rest.
			GameObject holder = At(Obj("MapHolder", root.transform), 0f, 0.02f, 0f);
			GameObject mapGO = Obj("Map", holder.transform);
			mapGO.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			mapGO.AddComponent<MeshRenderer>().sharedMaterial = Mat("WorldMap");
			mapGO.AddComponent<BoxCollider>().size = new Vector3(1f, 0.001f, 1f);
			ZenveLorMap map = mapGO.AddComponent<ZenveLorMap>();
			map.destinationPrefabGO = Engine.BuildAsset(() =>
			{
				GameObject d = Obj("Destination", null);
				d.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
				ZenveLorDestination dest = d.AddComponent<ZenveLorDestination>();
				dest.markerGO = Shape("Marker", d.transform);
				dest.markerRenderer = dest.markerGO.GetComponent<Renderer>();
				dest.dropShadowGO = Shape("DropShadow", d.transform);
				return d;
			});
			foreach (var (name, x, z) in destinations)
				At(Obj(name, mapGO.transform), x, 0.001f, z).AddComponent<ZenveLorDestinationLocation>().DestinationName = name;

			GameObject planeHolder = At(Obj("PlaneHolder", c), 0f, 0.05f, 0f, 0.05f);
			ZenveLorPlane plane = Obj("Plane", planeHolder.transform).AddComponent<ZenveLorPlane>();
			plane.planeModel = Shape("PlaneModel", plane.transform);

			root.GetComponent<ColARPageInfo>().uiPrefabGO = Engine.BuildAsset(ZenveLorUI);
			return root;
		}

		static GameObject ZenveLorUI()
		{
			GameObject go = Obj("ZenveLorUI", null, typeof(UIWidget));
			ZenveLorSceneUI ui = go.AddComponent<ZenveLorSceneUI>();
			Transform t = go.transform;
			ui.introPart = Obj("IntroPart", t, typeof(UIPanel));
			Label("IntroLabel", ui.introPart.transform, null, "Fly around the world and answer a quiz at every stop");
			ui.closeIntroButtonGO = Btn("CloseIntroButton", ui.introPart.transform, 0f, -200f, text: "Let's go");

			ui.mainPart = Obj("MainPart", t);
			Transform m = ui.mainPart.transform;
			ui.buttonGO = Obj("GoButton", m, typeof(UITexture), typeof(BoxCollider));
			ui.buttonGO.transform.localPosition = new Vector3(0f, -450f, 0f);
			ui.buttonGO.GetComponent<UITexture>().ResizeCollider();
			ui.planeLandButtonTexture = new Texture2D(2, 2) { name = "FlyThere" };
			ui.planeTakeOffButtonTexture = new Texture2D(2, 2) { name = "TakeOff" };
			ui.quizButtonGO = Btn("QuizAgainButton", m, 250f, -450f, text: "Quiz again");
			ui.selectADestinationLabel = Label("SelectDestinationLabel", m, null, "Tap a place on the map to go there");
			ui.portraitLabelsGO = At(Obj("PortraitLabels", m), 0f, 500f, 0f);
			ui.welcomeToLabelP = Label("WelcomeLabel", ui.portraitLabelsGO.transform);
			ui.destinationLabelP = Label("DestinationLabel", ui.portraitLabelsGO.transform);
			ui.landscapeLabelsGO = At(Obj("LandscapeLabels", m), 0f, 300f, 0f);
			ui.welcomeToLabelL = Label("WelcomeLabelLandscape", ui.landscapeLabelsGO.transform);
			ui.destinationLabelL = Label("DestinationLabelLandscape", ui.landscapeLabelsGO.transform);
			ui.destinationSelectedClip = Clip("DestinationSelected");

			// The quiz: answers slide in 80 pixels apart below the question, from 150 above the centre.
			ZenveLorQuiz quiz = Obj("Quiz", t).AddComponent<ZenveLorQuiz>();
			quiz.contentHolderGO = Obj("QuizContent", quiz.transform);
			quiz.questionHolder = At(Obj("QuestionHolder", quiz.contentHolderGO.transform), 0f, 250f, 0f);
			quiz.questionLabel = Label("QuestionLabel", quiz.questionHolder.transform);
			quiz.answersHolder = At(Obj("AnswersHolder", quiz.contentHolderGO.transform), 0f, 150f, 0f);
			quiz.resultLabel = Label("ResultLabel", quiz.contentHolderGO.transform);
			quiz.answerPrefabGO = Engine.BuildAsset(() =>
			{
				GameObject a = Obj("Answer", null, typeof(BoxCollider));
				ZenveLorQuizAnswer answer = a.AddComponent<ZenveLorQuizAnswer>();
				answer.backgroundTexture = a.AddComponent<UITexture>();
				answer.backgroundTexture.SetDimensions(500, 70);
				answer.backgroundTexture.ResizeCollider();
				answer.answerLabel = Label("AnswerLabel", a.transform);
				return a;
			});
			quiz.answerCorrectClip = Clip("AnswerCorrect");
			quiz.answerIncorrectClip = Clip("AnswerIncorrect");
			quiz.questionData = new TextAsset(TravelQuiz) { name = "ZenveLorQuiz" };
			ui.quiz = quiz;
			return go;
		}
	}
}
