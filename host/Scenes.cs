// Builds the app's scenes as the scene files hold them: the objects, components and field values the code reads.
// Scene 0 is the loader; scene 1, the main scene, is built when the code loads it.
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// Set by Register and read elsewhere, such as the actions page's download step, which
		/// builds its address from host.ServerUrl; it is null until Register runs.
		/// </summary>
		internal static HostApp host;
		/// <summary>
		/// Name of the scene most recently built; each builder sets it first, and the screen report
		/// prints it. It is null before any scene is built.
		/// </summary>
		public static string Current { get; private set; }

		/// <summary>
		/// Fills the engine's tables that scenes are built from: slot 0 pairs the loader's name
		/// with its builder, and slot 1 does the same for the main scene. It also puts the
		/// localization asset and every page and game registration in place.
		/// </summary>
		public static void Register(HostApp app)
		{
			host = app;
			// The remote localization CSV address is derived from the host's server URL, so it
			// follows whatever server the app is pointed at.
			AppSettings.LocalizationCSVURL = app.ServerUrl + "pub/localization_quiver.csv";
			Engine.SceneNames[0] = "LoaderScene";
			Engine.SceneNames[1] = "Main";
			Engine.SceneBuilders[0] = BuildLoaderScene;
			Engine.SceneBuilders[1] = BuildMainScene;
			// Read synchronously from the app's own directory. If the file is missing, ReadAllText
			// throws and none of the page or game registrations below run.
			TextAsset csv = new TextAsset(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Localization.csv")));
			csv.name = "Localization";
			Engine.Resources["Localization"] = csv;
			Pages.RegisterSamplePages();
			VRGamesAndMinigames.Register();
			QuizAndCampaignGames.Register();
			TouchGames.Register();
			Share.Register();
		}

		// The NGUI root every scene's interface hangs from, with its camera.
		static Transform UIRootObject()
		{
			// The root carries a UIPanel so the widgets under it are drawn, and is put on the UI
			// layer. Its child camera with UICamera renders that interface.
			GameObject root = Obj("UI Root", null, typeof(UIRoot), typeof(UIPanel));
			root.layer = LayerMask.NameToLayer("UI");
			Obj("Camera", root.transform, typeof(Camera), typeof(UICamera));
			return root.transform;
		}

		public static void BuildLoaderScene()
		{
			Current = "LoaderScene";
			Transform ui = UIRootObject();

			// Kept outside the UI root; the loader is given only its VuforiaInitialization
			// component.
			GameObject vuforia = Obj("VuforiaInitialization", null, typeof(VuforiaInitialization));

			UISlider progressBar = Add<UISlider>("ProgressBar", ui);
			UILabel labelLoading = Label("LabelLoading", ui, "Loader.Loading");
			UILabel labelUnpacking = Label("LabelUnpacking", ui, "Loader.Unpacking");
			GameObject languageButton = Button("LanguageButton", ui);

			GameObject cameraRequired = Obj("CameraAccessRequired", ui);
			// The instructions label and the settings button sit under CameraAccessRequired, so
			// they share that object's active state, which the access checker is handed.
			UILabel instructions = Label("CameraInstructions", cameraRequired.transform, "Settings.CameraInstructionsAndroid");
			GameObject settingsButton = Button("SettingsButton", cameraRequired.transform);

			LanguageSelectionPanel languagePanel = LanguagePanel(ui);

			GameObject loaderGO = Obj("Loader", ui);
			// Left inactive while its components are added and wired, so their Awake and OnEnable
			// run only at the SetActive(true) below, with every field already set.
			loaderGO.SetActive(false);
			CameraAccessChecker checker = loaderGO.AddComponent<CameraAccessChecker>();
			checker.cameraAccessRequiredGO = cameraRequired;
			checker.settingsButtonGO = settingsButton;
			// Takes the UILocalize that the Label helper put on the instructions label. If there
			// were none, this field would be null.
			checker.instructionsLabelLocalization = instructions.GetComponent<UILocalize>();
			loaderGO.AddComponent<BundledContentUnpacker>();
			Loader loader = loaderGO.AddComponent<Loader>();
			loader.progressBar = progressBar;
			loader.vuforiaInitialization = vuforia.GetComponent<VuforiaInitialization>();
			loader.labelLoading = labelLoading;
			loader.labelUnpacking = labelUnpacking;
			loader.languageSelectionPanel = languagePanel;
			loader.languageButtonGO = languageButton;
			loaderGO.SetActive(true);
		}

		// The language picker both scenes hold: a table of flag options over a full-screen collider.
		static LanguageSelectionPanel LanguagePanel(Transform ui)
		{
			GameObject panelGO = Obj("LanguageSelectionPanel", ui);
			// Inactive during setup for the same reason as the loader. Its contents are switched
			// off before the panel is switched on, so the panel starts active with nothing
			// showing.
			panelGO.SetActive(false);
			LanguageSelectionPanel panel = panelGO.AddComponent<LanguageSelectionPanel>();
			GameObject contents = Obj("LanguagePanelContents", panelGO.transform);
			GameObject fullscreen = Obj("LanguagePanelBackground", contents.transform, typeof(UIWidget), typeof(BoxCollider));
			panel.fullscreenCollider = fullscreen;
			panel.backgroundSprite = Sprite("LanguagePanelFrame", contents.transform);
			panel.languageOptionTable = Add<UITable>("LanguageTable", contents.transform);
			panel.panelContentsGO = contents;
			// Built as an asset rather than placed in the scene: the option has no parent and is
			// handed to the panel as its option prefab.
			panel.languageOptionPrefab = Engine.BuildAsset(() =>
			{
				GameObject option = Obj("LanguageOption", null, typeof(UIWidget), typeof(BoxCollider));
				LanguageOption lo = option.AddComponent<LanguageOption>();
				lo.spriteHolder = Obj("Flag", option.transform);
				lo.flagSprite = lo.spriteHolder.AddComponent<UISprite>();
				lo.languageLabel = Label("LanguageName", option.transform);
				return option;
			});
			contents.SetActive(false);
			panelGO.SetActive(true);
			return panel;
		}
	}
}
