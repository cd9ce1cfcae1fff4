// Builds the main scene's interface: header buttons and the screens UIController switches between (home, guide, pages,
// packs, settings, account, loading, third-party software). Positions are in UI units, the screen's centre at 0, 0.
using UnityEngine;
using UnityEngine.StandIn;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// Screens are built before the header and the overlay panels; BuildPanels must come last
		/// because it reads the settings screen.
		/// </summary>
		static void BuildMainUI(Transform ui, UIController c)
		{
			c.backgroundGameObject = Sprite("Background", ui).gameObject;
			c.backgroundGameObject.GetComponent<UISprite>().SetDimensions(720, 1280);
			// Depth −10 keeps the background under every widget of the UI root.
			c.backgroundGameObject.GetComponent<UISprite>().depth = -10;
			c.blackOutSprite = Sprite("BlackOut", ui);
			c.blackOutSprite.SetDimensions(720, 1280);
			Label("DevelopmentServerLabel", ui, null, "Development server").gameObject.AddComponent<DevelopmentServerLabel>();

			// PlayScreen and HomeScreen also fill controller fields beyond the screen object, such
			// as the button bar and deviceAndHandsGroup.
			c.homeScreenGameObject = HomeScreen(ui, c);
			c.playScreenGameObject = PlayScreen(ui, c);
			c.guideScreenGameObject = GuideScreen(ui);
			c.pagesScreenGameObject = PagesScreen(ui);
			c.packsScreenGameObject = PacksScreen(ui);
			c.settingsScreenGameObject = SettingsScreen(ui);
			c.accountScreenGameObject = AccountScreen(ui);
			c.loadingScreenGameObject = LoadingScreen(ui);
			c.thirdPartySoftwareScreenGameObject = ThirdPartySoftwareScreen(ui);

			Transform header = Panel("Header", ui, 5).transform;
			c.backButtonGameObject = Btn("BackButton", header, -310, 590, "General.Back");
			c.settingsButtonGO = Btn("SettingsButton", header, -310, 590, "Home.Settings");
			c.languageButtonGO = Btn("LanguageButton", header, -230, 590);
			c.accountButtonGO = Btn("AccountButton", header, -150, 590, "Home.Account");
			c.tutorialButtonGO = Btn("GuideButton", header, 230, 590, "Home.Guide");
			c.headerPlayButtonGO = Btn("HeaderPlayButton", header, 310, 590, "Home.Play");

			BuildPanels(ui, c);
		}

		static GameObject Screen(string name, Transform ui, string titleKey)
		{
			// Every screen is a depth 1 panel. A title key adds a label at y 500, near the top of
			// the 1280-high screen.
			GameObject s = Panel(name, ui, 1).gameObject;
			if (titleKey != null) At(Label(name + "Title", s.transform, titleKey), 0, 500);
			return s;
		}

		static GameObject HomeScreen(Transform ui, UIController c)
		{
			GameObject home = Screen("HomeScreen", ui, null);
			Transform t = home.transform;
			c.playButtonGO = Btn("PlayButton", t, 0, -300, "Home.Play", 300, 120);
			c.pagesButtonGO = Btn("PacksButton", t, 0, -450, "Home.Packs", 300, 120);

			// The explanation: a printed page coloured by a drawing hand, then the phone and hands showing the character.
			ExplanationAnimation ex = Add<ExplanationAnimation>("ExplanationAnimation", t);
			At(ex, 0, 150);
			ex.StartPaused = true;
			ex.pagesGroup = Obj("ExplanationPages", ex.transform);
			UITexture page = Tex("ExplanationPage", ex.pagesGroup.transform, false, 300, 400);
			ex.coloredTexture = Tex("ExplanationColoredPage", ex.pagesGroup.transform, false, 300, 400);
			// Filled type, so the coloured page can be revealed by its fill amount.
			ex.coloredTexture.type = UIBasicSprite.Type.Filled;
			ex.drawingHandsGroup = Obj("DrawingHands", ex.transform);
			ex.coloringHand = Sprite("ColoringHand", ex.drawingHandsGroup.transform).transform;
			ex.pencil = Obj("Pencil", ex.coloringHand).transform;
			ex.pencilTexture = Tex("PencilTexture", ex.pencil);
			ex.otherHand = Sprite("OtherHand", ex.drawingHandsGroup.transform).transform;
			ex.handStartPos = new Vector3(-100, 100, 0);
			ex.handStopPos = new Vector3(100, -100, 0);
			// The curve goes 0, 1, 0, 1, 0: two side-to-side swings over the unit time.
			ex.sideToSideCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1), new Keyframe(0.5f, 0), new Keyframe(0.75f, 1), new Keyframe(1, 0));
			ex.pencilJitterCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			ex.otherHandMovementCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			ex.pencilColorOverTime = new Gradient();
			ex.pencilColorOverTime.colorKeys = new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.blue, 1) };
			ex.deviceAndHandsGroup = Obj("DeviceAndHands", ex.transform);
			c.deviceAndHandsGroup = ex.deviceAndHandsGroup;
			UITexture characterView = Tex("CharacterView", ex.deviceAndHandsGroup.transform, false, 512, 256);
			ex.characterRTTPlane = characterView.gameObject;

			// The character the home-screen camera renders into the phone on the home screen.
			GameObject character = Root("HomeCharacter");
			// Both the character and its camera sit at x 1000, apart from the UI. The character is
			// 10 units further along z than the camera.
			character.layer = LayerMask.NameToLayer("Hidden");
			character.transform.position = new Vector3(1000, 0, 10);
			character.AddComponent<MeshFilter>();
			MeshRenderer r = character.AddComponent<MeshRenderer>();
			r.sharedMaterial = Mat("Character");
			ex.character = character;
			GameObject homeCam = Root("HomeScreenCamera");
			homeCam.transform.position = new Vector3(1000, 0, 0);
			Camera cam = homeCam.AddComponent<Camera>();
			// The camera sees only the "Hidden" layer, which holds the character. It starts
			// disabled and is handed to HomeScreenAnimation.
			cam.cullingMask = LayerMask.GetMask("Hidden");
			cam.enabled = false;

			HomeScreenAnimation anim = Add<HomeScreenAnimation>("HomeScreenAnimation", t);
			anim.homeScreenRenderingCamera = cam;
			// The same material the character renders with.
			anim.materialToTexture = r.sharedMaterial;
			anim.defaultTexture = Blank();
			anim.uiTextureToTexture = characterView;
			anim.pageTexture = page;

			// Print, colour, play: each button opens its popup group; the popup advances, its close button hides them.
			TutorialPopups tp = Add<TutorialPopups>("TutorialPopups", t);
			// Buttons are placed from their index: x −200, 0 and 200 at y −150.
			string[] steps = { "Print", "Color", "Play" };
			tp.buttons = new TutorialPopups.PCPButton[steps.Length];
			UISprite popup = Area("TutorialPopup", tp.transform, 500, 300, 10);
			At(popup, 0, -50);
			tp.pcpWidget = popup;
			tp.pcpClosePanelGO = Btn("TutorialCloseButton", popup.transform, 220, 120);
			for (int i = 0; i < steps.Length; i++)
			{
				GameObject group = Obj("Tutorial" + steps[i] + "Group", popup.transform);
				Sprite("Tutorial" + steps[i] + "Picture", group.transform);
				tp.buttons[i] = new TutorialPopups.PCPButton { buttonGO = Btn("Tutorial" + steps[i] + "Button", t, -200 + 200 * i, -150), groupGO = group };
			}
			// The printed-page animation belongs to the Print step's group, index 0.
			PrintedPageAnimation printed = Obj("PrintedPageAnimation", tp.buttons[0].groupGO.transform).AddComponent<PrintedPageAnimation>();
			printed.page = Tex("PrintedPage", printed.transform).gameObject;
			return home;
		}

		static GameObject GuideScreen(Transform ui)
		{
			GameObject guide = Screen("GuideScreen", ui, "Home.Guide");
			InstructionsScreen s = guide.AddComponent<InstructionsScreen>();
			Transform view = Panel("GuideScrollView", guide.transform, 2).transform;
			s.pageGrid = Add<UIGrid>("GuidePages", view);
			// Cell width equals the screen width, so one guide page sits across each screen width.
			s.pageGrid.cellWidth = 720;
			s.pageGrid.pivot = UIWidget.Pivot.Center;
			for (int i = 1; i <= 3; i++) Sprite("GuidePage" + i, s.pageGrid.transform).SetDimensions(600, 800);
			s.uiCenterOnChild = s.pageGrid.gameObject.AddComponent<UICenterOnChild>();
			s.prevButtonGO = Btn("GuidePrevButton", guide.transform, -300, -450);
			s.nextButtonGO = Btn("GuideNextButton", guide.transform, 300, -450);
			// Handlers are named as strings and resolved at run time, so they must match the
			// method names on InstructionsScreen.
			s.prevButtonGO.GetComponent<UIButton>().onClick.Add(new EventDelegate(s, "OnPreviousInstructionScreenClick"));
			s.nextButtonGO.GetComponent<UIButton>().onClick.Add(new EventDelegate(s, "OnNextInstructionScreenClick"));
			s.cursorParentGO = Group("GuideDots", guide.transform, 0, -450);
			s.cursorPrefabGO = Engine.BuildAsset(() => Sprite("GuideDot", null).gameObject);
			s.brightDot = Color.white;
			s.darkDot = Color.gray;
			s.visitLabel = VisitLink("GuideWebsiteLink", guide.transform, "Guide", -540);
			s.videoRecordButtonHelpGO = Sprite("GuideVideoHelp", guide.transform).gameObject;
			return guide;
		}

		// A label that opens the website (behind the parental gate) when pressed.
		static UILabel VisitLink(string name, Transform parent, string launchType, float y)
		{
			UILabel l = At(Label(name, parent), 0, y);
			// The label is sized before ResizeCollider so the collider covers 600 × 50.
			l.SetDimensions(600, 50);
			l.gameObject.AddComponent<BoxCollider>();
			l.ResizeCollider();
			l.gameObject.AddComponent<VisitURL>().launchType = launchType;
			return l;
		}

		// A page thumbnail cell: the thumbnail itself is what a tap reaches; the code names it "<order> Button for <code>".
		static GameObject PageItemPrefab() => Engine.BuildAsset(() =>
		{
			UITexture tex = Tex("PageItem", null, true, 150, 150);
			// The thumbnail texture is also the widget that carries the collider.
			tex.gameObject.AddComponent<PageUIItem>().pageTexture = tex;
			return tex.gameObject;
		});

		static GameObject PagesScreen(Transform ui)
		{
			GameObject pages = Screen("PagesScreen", ui, "Home.Pages");
			PagesScreen s = pages.AddComponent<PagesScreen>();
			Transform t = pages.transform;
			s.pagePacksGroup = At(Widget("PagePacksGroup", t, 600, 900), 0, -20).gameObject;
			s.visitLabel = VisitLink("PagesWebsiteLink", t, "Pages", -540);

			s.fullScreenPreviewHolderGO = Obj("PagePreview", t);
			Transform p = s.fullScreenPreviewHolderGO.transform;
			// Preview depths stack as background 20, page 21, colouring 22, PDF button 23.
			UISprite bg = Area("PagePreviewBackground", p, 720, 1280, 20);
			s.fullScreenPreviewCollider = bg.GetComponent<BoxCollider>();
			s.fullScreenPreviewTexture = At(Tex("PagePreviewPage", p, false, 600, 700), 0, 50);
			s.fullScreenPreviewTexture.depth = 21;
			s.fullScreenPreviewTextureColored = At(Tex("PagePreviewColoring", p, true, 150, 100), 220, -380);
			s.fullScreenPreviewTextureColored.depth = 22;
			s.infoGroupGO = Group("PagePreviewInfo", p, 0, 480);
			s.fullScreenPreviewPageNameLabel = Label("PagePreviewName", s.infoGroupGO.transform);
			s.fullScreenPreviewPageDescriptionLabel = At(Label("PagePreviewDescription", s.infoGroupGO.transform), 0, -40);
			s.fullScreenPreviewPagePackLabel = At(Label("PagePreviewPack", s.infoGroupGO.transform), 0, 40);
			s.pdfButtonGO = Btn("PDFButton", p, -220, -380);
			s.pdfButtonGO.GetComponent<UISprite>().depth = 23;
			s.PDFDownloadSprite = Sprite("PDFDownloadProgress", s.pdfButtonGO.transform);
			s.PDFDownloadSprite.type = UIBasicSprite.Type.Filled;

			// Built once outside the factory, so every pack item shares one page-item prefab.
			GameObject pageItem = PageItemPrefab();
			s.pagePackPrefab = Engine.BuildAsset(() =>
			{
				GameObject item = Obj("PagePackItem", null, typeof(UIWidget));
				PagePackUIItem pi = item.AddComponent<PagePackUIItem>();
				Transform it = item.transform;
				pi.packNameLabel = At(Label("PackName", it), 0, 420);
				pi.packDescriptionLabel = At(Label("PackDescription", it), 0, 380);
				pi.packCompanyLabel = At(Label("PackCompany", it), 0, 340);
				pi.pageCountLabel = At(Label("PageCount", it), 200, 420);
				pi.thumbnailTex = At(Tex("PackThumbnail", it), -220, 380);
				// The buy, bought and problem groups share the point 200, 360.
				pi.buyButtonGroupGO = Group("BuyGroup", it, 200, 360);
				pi.buyButton = Btn("BuyButton", pi.buyButtonGroupGO.transform, 0, 0);
				pi.buyButtonLabel = Label("BuyButtonLabel", pi.buyButton.transform);
				pi.packPriceLabel = At(Label("PackPrice", pi.buyButtonGroupGO.transform), 0, -50);
				pi.boughtGroupGO = Group("BoughtGroup", it, 200, 360);
				pi.boughtLabel = Label("BoughtLabel", pi.boughtGroupGO.transform, "PagePacks.Unlocked");
				pi.problemGroupGO = Group("ProblemGroup", it, 200, 360);
				Sprite("ProblemIcon", pi.problemGroupGO.transform);
				pi.layoutTable = Add<UITable>("PackLayout", it);
				pi.pagesGrid = At(Add<UIGrid>("PagesGrid", pi.layoutTable.transform), -300, 300);
				pi.downloadProgress = At(Add<UIProgressBar>("PackDownloadProgress", it), 0, 300);
				Sprite("PackDownloadBar", pi.downloadProgress.transform);
				pi.progressLabel = Label("PackDownloadPercent", pi.downloadProgress.transform);
				pi.updateStripBackground = At(Sprite("UpdateStrip", it), 0, 300);
				pi.updateButton = Btn("UpdateButton", it, 250, 300);
				pi.updateButtonSprite = pi.updateButton.GetComponent<UISprite>();
				pi.updateButtonLabel = Label("UpdateButtonLabel", pi.updateButton.transform, "PagePacks.Update");
				pi.updateStatusLabel = At(Label("UpdateStatus", it), -50, 300);
				pi.pageButtonPrefab = pageItem;
				return item;
			});
			return pages;
		}

		static GameObject PacksScreen(Transform ui)
		{
			GameObject packs = Screen("PacksScreen", ui, "Home.Packs");
			Transform t = packs.transform;
			PacksScreen s = packs.AddComponent<PacksScreen>();
			s.pagePacksDraggablePanel = Panel("PackScrollView", t, 2).gameObject;
			s.pagePacksGroup = Group("PackList", s.pagePacksDraggablePanel.transform, 0, 400);
			s.pagePacksGroup.AddComponent<BoxCollider>().size = new Vector3(500, 800, 1);
			s.packGrid = Add<UIGrid>("PackGrid", s.pagePacksGroup.transform);
			// 250 × 300 cells leave room around the 220 × 280 tiles.
			s.packGrid.cellWidth = 250;
			s.packGrid.cellHeight = 300;
			s.pagePacksScrollbar = Sprite("PackScrollbar", s.pagePacksDraggablePanel.transform).gameObject;
			s.forgetButtonGO = Btn("ForgetPurchasesButton", t, 0, -560);
			s.restoreButtonGO = Btn("RestoreButton", t, -150, -560, "PagePacks.AlreadyPurchased", 250, 80);
			s.downloadUnlockedButtonGO = Btn("DownloadAllButton", t, 150, -560, "PagePacks.Download", 250, 80);
			s.packListItemPrefab = Engine.BuildAsset(() =>
			{
				UISprite tile = Area("PackTile", null, 220, 280);
				PackListItem item = tile.gameObject.AddComponent<PackListItem>();
				item.thumbnailTex = At(Tex("PackTileThumbnail", tile.transform, false, 200, 200), 0, 30);
				item.packNameLabel = At(Label("PackTileName", tile.transform), 0, -110);
				return tile.gameObject;
			});
			return packs;
		}

		static GameObject SettingsScreen(Transform ui)
		{
			GameObject settings = Screen("SettingsScreen", ui, "Settings.Title");
			SettingsScreen s = settings.AddComponent<SettingsScreen>();
			s.scrollViewPanel = Panel("SettingsScrollView", settings.transform, 2);
			Transform table = At(Add<UITable>("SettingsTable", s.scrollViewPanel.transform), -300, 450).transform;

			Transform download = Obj("DownloadSettings", table).transform;
			// Each block is one choice: group 1 download method, 2 capture mode, 3 viewer. Rows
			// are 70 apart.
			s.CheckBoxWWW = Toggle("WWWToggle", download, 1, 0, "Settings.DownloadWWW");
			s.CheckBoxUnityWebRequest = Toggle("UnityWebRequestToggle", download, 1, -70, "Settings.DownloadUnityWebRequest");
			s.CheckBoxWebClient = Toggle("WebClientToggle", download, 1, -140, "Settings.DownloadWebClient");

			s.PageCaptureSettingsGO = Obj("PageCaptureSettings", table);
			Transform capture = s.PageCaptureSettingsGO.transform;
			s.CheckBoxNormal = Toggle("NormalCaptureToggle", capture, 2, 0, "Settings.CaptureNormal");
			s.CheckBoxShader = Toggle("ShaderCaptureToggle", capture, 2, -70, "Settings.CaptureFast");
			s.CheckBoxShaderRT = Toggle("RealtimeCaptureToggle", capture, 2, -140, "Settings.CaptureRealTime");

			s.ViewerSettingsGO = Obj("ViewerSettings", table);
			s.CheckBoxHandheld = Toggle("HandheldToggle", s.ViewerSettingsGO.transform, 3, 0, "Settings.ViewerHandheld");
			s.CheckBoxCardboard = Toggle("CardboardToggle", s.ViewerSettingsGO.transform, 3, -70, "Settings.ViewerCardboard");
			// Handler names are resolved at run time and must match methods on SettingsScreen.
			s.CheckBoxHandheld.onChange.Add(new EventDelegate(s, "HandheldClicked"));
			s.CheckBoxCardboard.onChange.Add(new EventDelegate(s, "CardboardClicked"));

			s.CacheSettingsGO = Obj("CacheSettings", table);
			s.clearCacheButtonGO = Btn("ClearCacheButton", s.CacheSettingsGO.transform, 0, 0, "Settings.ClearCache", 300, 80);
			s.cacheSizeLabel = At(Label("CacheSizeLabel", s.CacheSettingsGO.transform), 0, -70);

			s.ApplicationInfoGO = Obj("ApplicationInfo", table);
			s.appVersionLabel = Label("AppVersionLabel", s.ApplicationInfoGO.transform);
			s.showThirdPartySoftwareButtonGO = Btn("ThirdPartySoftwareButton", s.ApplicationInfoGO.transform, 0, -70, null, 300, 80);
			Label("ThirdPartySoftwareButtonLabel", s.showThirdPartySoftwareButtonGO.transform, "Settings.ThirdPartySoftware");

			s.SupportGO = Obj("Support", table);
			s.contactSupportButtonGO = Btn("ContactSupportButton", s.SupportGO.transform, 0, 0, "Settings.ContactSupport", 300, 80);
			s.noEmailSetupLabel = At(Label("NoEmailLabel", s.SupportGO.transform), 0, -70);
			return settings;
		}

		static GameObject AccountScreen(Transform ui)
		{
			GameObject account = Screen("AccountScreen", ui, "Home.Account");
			LoginScreen s = account.AddComponent<LoginScreen>();
			Transform t = account.transform;
			s.accountNameInput = Input("AccountNameInput", t, 300);
			s.emailInput = Input("EmailInput", t, 200);
			s.passwordInput = Input("PasswordInput", t, 100);
			// Login and create-account sit side by side; logout is centred on the same row.
			s.loginButtonGO = Btn("LoginButton", t, -150, -20, null, 250, 80);
			Label("LoginButtonLabel", s.loginButtonGO.transform, "Account.Login");
			s.createAccountButtonGO = Btn("CreateAccountButton", t, 150, -20, null, 250, 80);
			Label("CreateAccountButtonLabel", s.createAccountButtonGO.transform, "Account.CreateAccount");
			s.logoutButtonGO = Btn("LogoutButton", t, 0, -20, null, 250, 80);
			Label("LogoutButtonLabel", s.logoutButtonGO.transform, "Account.Logout");
			s.statusLabel = At(Label("AccountStatusLabel", t), 0, -150);
			return account;
		}

		static GameObject LoadingScreen(Transform ui)
		{
			GameObject loading = Screen("LoadingScreen", ui, "Loader.Loading");
			LoadingScreen s = loading.AddComponent<LoadingScreen>();
			s.progressBar = At(Add<UISlider>("LoadingProgressBar", loading.transform), 0, -300);
			Sprite("LoadingProgressFill", s.progressBar.transform);
			return loading;
		}

		static GameObject ThirdPartySoftwareScreen(Transform ui)
		{
			GameObject third = Screen("ThirdPartySoftwareScreen", ui, null);
			// Screen gets no title key, so this title label is added here at the same y 500.
			At(Label("ThirdPartySoftwareTitle", third.transform, "Settings.ThirdPartySoftware"), 0, 500);
			ThirdPartySoftwareScreen s = third.AddComponent<ThirdPartySoftwareScreen>();
			s.scrollViewPanel = Panel("ThirdPartySoftwareList", third.transform, 2);
			return third;
		}
	}
}
