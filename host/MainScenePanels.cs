// Builds the main scene's play screen (button bars, page UI holders, tip and help panels, purchase and update panels,
// capture previews) and the panels over every screen (error, first download, parental gate, language, toast, flash).
using UnityEngine;
using UnityEngine.Audio;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		static GameObject PlayScreen(Transform ui, UIController c)
		{
			GameObject play = Screen("PlayScreen", ui, null);
			Transform t = play.transform;
			// Two page UI holders share depth 3; only the first is handed to the controller.
			c.sceneUIHolderGO = Panel("Panel: Page UI Holder", t, 3).gameObject;
			Panel("Panel: Page VR UI Holder", t, 3);

			c.infoPanelsGroupGO = Obj("InfoPanels", t);
			Transform info = c.infoPanelsGroupGO.transform;
			c.tipPanelWholePageGO = Sprite("TipWholePage", info).gameObject;
			c.tipPanelFocusCameraGO = Obj("TipFocusCamera", info);
			Sprite("TapToFocusHint", c.tipPanelFocusCameraGO.transform).gameObject.AddComponent<TapToFocusHint>();
			c.processingPanelGO = Sprite("ProcessingPanel", info).gameObject;
			Label("ProcessingLabel", c.processingPanelGO.transform, "General.PleaseWait");
			c.resetGyroPanelGO = Sprite("ResetGyroPanel", info).gameObject;

			c.buttonBar = BuildButtonBar(t);
			c.purchasePanel = BuildPurchasePanel(t);
			c.updatePanel = BuildUpdatePanel(t);

			// Play-screen panel depths stack as page UI 3, button bar 4, purchase and update 5,
			// help and AR warning 6, VR loading 7, capture preview 8.
			HelpPanel help = Add<HelpPanel>("HelpOverlay", Panel("HelpOverlayPanel", t, 6).transform);
			c.playHelpOverlayGO = help.gameObject;
			Sprite("HelpOverlayBackground", help.transform).SetDimensions(720, 1280);
			help.printGroupGO = Group("HelpPrint", help.transform, 0, 300);
			help.colorGroupGO = Group("HelpColor", help.transform, 0, 0);
			help.playGroupGO = Group("HelpPlay", help.transform, 0, -300);
			// Each help group gets a picture named after it, e.g. "HelpPrintPicture".
			foreach (GameObject g in new[] { help.printGroupGO, help.colorGroupGO, help.playGroupGO }) Sprite(g.name + "Picture", g.transform);
			help.closeButtonGO = Btn("HelpCloseButton", help.transform, 300, 500);

			ARWarningMessage warning = Add<ARWarningMessage>("ARWarning", Panel("ARWarningPanelHolder", t, 6).transform);
			warning.panelGO = Sprite("ARWarningPanel", warning.transform).gameObject;
			warning.panelGO.GetComponent<UISprite>().SetDimensions(600, 300);
			warning.okButtonGO = Btn("ARWarningOKButton", warning.panelGO.transform, 0, -200, "General.OK");

			c.vrLoadingGroup = Panel("VRLoading", t, 7).gameObject;
			c.vrLoadingFadeSprite = Sprite("VRLoadingFade", c.vrLoadingGroup.transform);
			c.vrLoadingFadeSprite.SetDimensions(720, 1280);
			c.vrLoadingMessage = Label("VRLoadingMessage", c.vrLoadingGroup.transform, "General.PleaseWait").gameObject;
			// VR loading starts hidden.
			c.vrLoadingGroup.SetActive(false);

			BuildScreenshotHandler(t);
			return play;
		}

		// The bar of play-screen buttons, in a horizontal and a vertical layout (the vertical one's names end in "V").
		static ButtonBar BuildButtonBar(Transform play)
		{
			ButtonBar bb = Panel("ButtonBar", play, 4).gameObject.AddComponent<ButtonBar>();
			Transform t = bb.transform;
			bb.HorizontalButtonBar = Bar(t, true);
			bb.VerticalButtonBar = Bar(t, false);
			bb.backButtonAlwaysOnGO = Btn("PlayBackButton", t, -310, 590, "General.Back");
			bb.languageButtonGO = Btn("PlayLanguageButton", t, -230, 590);
			bb.experimentalButtonGO = Btn("ExperimentalButton", t, 230, 590);
			bb.helpButtonGO = Btn("HelpButton", t, 310, 590);
			bb.lockPageButtonGO = Btn("LockPageButton", t, 310, 490);
			bb.lockedPageLabel = At(Label("LockedPageLabel", t), 0, 490);
			bb.saveButtonGO = Btn("SaveButton", t, 230, 490);
			bb.saveButtonGO.AddComponent<SaveTexture>();
			Btn("FavoriteButton", t, 150, 490).AddComponent<FavoriteUploader>();
			bb.videoRecordingIndicatorGO = Group("RecordingIndicator", t, 0, 420);
			bb.videoRecordingTimeLabel = Label("RecordingTime", bb.videoRecordingIndicatorGO.transform);
			bb.videoRecordingLightSprite = At(Sprite("RecordingLight", bb.videoRecordingIndicatorGO.transform), -80, 0);
			bb.fullScreenUIWidget = Widget("PlayScreenArea", t, 720, 1280);
			return bb;
		}

		// One layout of the bar: its button grid slides in from the bottom (horizontal) or the right edge (vertical).
		static ButtonBar.ButtonBarControls Bar(Transform bar, bool horizontal)
		{
			// The vertical layout's names get a "V" suffix, so "tap" can address either copy of a
			// button, e.g. "ScreenshotButton" and "ScreenshotButtonV".
			string v = horizontal ? "" : "V";
			ButtonBar.ButtonBarControls b = new ButtonBar.ButtonBarControls();
			b.playScreenButtonsGroupGO = Obj((horizontal ? "Horizontal" : "Vertical") + "ButtonBar", bar);
			Transform g = b.playScreenButtonsGroupGO.transform;
			// The screen is 720 × 1280 around 0, 0, so its edges are at ±360 and ±640. The
			// horizontal grid at y −690 starts 50 below the bottom edge; the vertical one at x 400
			// starts 40 past the right edge.
			b.buttonGrid = horizontal ? At(Add<UIGrid>("ButtonGrid", g), 0, -690) : At(Add<UIGrid>("ButtonGridV", g), 400, 0);
			b.buttonGrid.pivot = UIWidget.Pivot.Center;
			b.buttonGrid.arrangement = horizontal ? UIGrid.Arrangement.Horizontal : UIGrid.Arrangement.Vertical;
			UIWidget area = b.buttonGrid.gameObject.AddComponent<UIWidget>();
			// The grid's area is the strip it fills: 720 × 100 along the bottom, 100 × 1280 down
			// the side.
			area.SetDimensions(horizontal ? 720 : 100, horizontal ? 100 : 1280);
			Transform grid = b.buttonGrid.transform;
			// Buttons are placed at 0, 0; the grid's arrangement decides where they end up.
			b.screenshotButtonGO = Btn("ScreenshotButton" + v, grid, 0, 0);
			b.videoRecordButtonGO = Btn("VideoButton" + v, grid, 0, 0);
			b.refreshButtonGO = Btn("RefreshButton" + v, grid, 0, 0);
			b.playButtonGO = Btn("PauseButton" + v, grid, 0, 0);
			b.scaleButtonGO = Btn("ScaleButton" + v, grid, 0, 0);
			b.flashLightButtonGO = Btn("FlashlightButton" + v, grid, 0, 0);
			// The toggle is a child of the group, not of the grid, so the grid does not arrange
			// it. It is 200 × 40 horizontal and 40 × 200 vertical.
			b.playButtonDraggerGO = horizontal ? Btn("ButtonBarToggle", g, 0, -610, null, 200, 40) : Btn("ButtonBarToggleV", g, 340, 0, null, 40, 200);

			AudioRecordingControls audio = Add<AudioRecordingControls>("AudioChoice" + v, g);
			// The four audio buttons are 150 apart, centred on the group: −225, −75, 75, 225.
			At(audio, horizontal ? 0 : 200, horizontal ? -450 : 0);
			audio.sceneOnlyButtonGO = Btn("SceneAudioButton" + v, audio.transform, -225, 0);
			audio.sceneAndMicrophoneButtonGO = Btn("SceneAndMicAudioButton" + v, audio.transform, -75, 0);
			audio.microphoneOnlyButtonGO = Btn("MicAudioButton" + v, audio.transform, 75, 0);
			audio.noAudioButtonGO = Btn("NoAudioButton" + v, audio.transform, 225, 0);
			b.AudioRecordingControlsGO = audio;
			return b;
		}

		static PurchasePanel BuildPurchasePanel(Transform play)
		{
			PurchasePanel p = Add<PurchasePanel>("PurchasePanel", Panel("PurchasePanelHolder", play, 5).transform);
			Transform t = p.transform;
			Sprite("PurchasePanelBackground", t).SetDimensions(600, 900);
			p.packLabel = At(Label("PurchasePackName", t), 0, 400);
			p.pageLabel = At(Label("PurchasePageName", t), 0, 350);
			p.purchaseMessageLabel = At(Label("PurchaseMessage", t), 0, 300);
			p.pagesGrid = At(Add<UIGrid>("PurchasePagesGrid", t), -240, 220);
			// Every call builds a separate prefab asset; the pages screen builds its own.
			p.pageButtonPrefab = PageItemPrefab();
			p.purchaseButtonGO = Btn("PurchaseButton", t, -150, -350, null, 250, 80);
			p.priceLabel = Label("PurchasePrice", p.purchaseButtonGO.transform);
			p.alreadyPurchasedButtonGO = Btn("RestorePurchaseButton", t, 150, -350, "PagePacks.AlreadyPurchased", 250, 80);
			p.purchaseProblemGroupGO = Group("PurchaseProblem", t, 0, -350);
			Sprite("PurchaseProblemIcon", p.purchaseProblemGroupGO.transform);
			p.previewPanel = Obj("PurchasePreview", t);
			// The preview background is drawn at depth 10 and the page at 11 above it. The preview
			// group starts hidden.
			p.previewCollider = Area("PurchasePreviewBackground", p.previewPanel.transform, 720, 1280, 10).gameObject;
			p.previewTexture = Tex("PurchasePreviewPage", p.previewPanel.transform, false, 450, 500);
			p.previewTexture.depth = 11;
			p.previewPanel.SetActive(false);
			return p;
		}

		static UpdatePanel BuildUpdatePanel(Transform play)
		{
			UpdatePanel p = Add<UpdatePanel>("UpdatePanel", Panel("UpdatePanelHolder", play, 5).transform);
			Transform t = p.transform;
			// Depth −1 puts the hit area under the panel's other widgets.
			p.panelHitGO = Area("UpdatePanelArea", t, 600, 600, -1).gameObject;
			p.packLabel = At(Label("UpdatePackName", t), 0, 250);
			p.pageLabel = At(Label("UpdatePageName", t), 0, 200);
			p.pageThumbTexture = At(Tex("UpdatePageThumbnail", t), -200, 100);
			p.packPageCountLabel = At(Label("UpdatePackPageCount", t), 200, 100);
			p.updateMessageLabel = At(Label("UpdateMessage", t), 0, 0);
			p.downloadMessageLabel = At(Label("UpdateDownloading", t, "General.PleaseWait"), 0, 0);
			// The three anchors sit at x −150, 0 and 150. The download button starts on the middle
			// one and skip on the right one.
			p.ButtonLeftAnchorGO = At(Widget("UpdateButtonLeft", t, 200, 80), -150, -200).gameObject;
			p.ButtonMidAnchorGO = At(Widget("UpdateButtonMiddle", t, 200, 80), 0, -200).gameObject;
			p.ButtonRightAnchorGO = At(Widget("UpdateButtonRight", t, 200, 80), 150, -200).gameObject;
			p.downloadButtonGO = Btn("DownloadButton", t, 0, -200, null, 200, 80);
			p.updateLabel = Label("DownloadButtonLabel", p.downloadButtonGO.transform, "PagePacks.Download");
			p.skipButtonGO = Btn("SkipButton", t, 150, -200, null, 200, 80);
			Label("SkipButtonLabel", p.skipButtonGO.transform, "General.Later");
			p.progressBarGroup = Group("UpdateProgressGroup", t, 0, -100);
			p.downloadProgress = Add<UIProgressBar>("UpdateProgress", p.progressBarGroup.transform);
			Sprite("UpdateProgressBar", p.downloadProgress.transform);
			p.progressLabel = Label("UpdateProgressPercent", p.progressBarGroup.transform);
			return p;
		}

		static void BuildScreenshotHandler(Transform play)
		{
			ScreenshotHandler h = Add<ScreenshotHandler>("ScreenshotHandler", Panel("CapturePreview", play, 8).transform);
			Transform t = h.transform;
			// Blank texture used while a capture is loading.
			h.waitingToLoadTexture = Blank();
			h.ScreenshotTexture = Tex("ScreenshotPreview", t, false, 600, 900);
			h.SaveScreenshotButton = At(Tex("SaveScreenshotButton", h.ScreenshotTexture.transform, true), -150, -500).gameObject;
			h.ExitScreenshotButton = Btn("CloseScreenshotButton", h.ScreenshotTexture.transform, 150, -500);
			UITexture video = Tex("VideoPreview", t, true, 600, 900);
			h.VideoPlayer = video.gameObject.AddComponent<MediaPlayerCtrl>();
			h.PlayVideoButton = Btn("PlayVideoButton", video.transform, 0, 0);
			// Depth 1 lifts the play button over the video preview it sits on.
			h.PlayVideoButton.GetComponent<UISprite>().depth = 1;
			h.SaveVideoButton = At(Tex("SaveVideoButton", video.transform, true), -150, -500).gameObject;
			h.ExitVideoButton = Btn("CloseVideoButton", video.transform, 150, -500);
		}

		static void BuildPanels(Transform ui, UIController c)
		{
			// Depth 20 puts the flash over every panel built here. Overlay depths are first
			// download 7, error 8, language 9, parental gate 10, Vuforia error 12, toast 15.
			UISprite flash = Sprite("Flash", Panel("FlashPanel", ui, 20).transform);
			flash.SetDimensions(720, 1280);
			// A scene root built during the UI build, so the activation loop switches it on before
			// the UI.
			ScreenCaptureManager capture = Root("ScreenCaptureManager").AddComponent<ScreenCaptureManager>();
			capture.DefaultScreencaptureWatermarkMaterial = Mat("Watermark");
			capture.flashSprite = flash;
			capture.cameraSound = Clip("CameraShutter");
			// An empty mixer group, so the field is never null.
			capture.MicrophoneMixerGroup = new AudioMixerGroup();

			Toast toast = Add<Toast>("Toast", Panel("ToastPanel", ui, 15).transform);
			toast.toastTransform = At(Sprite("ToastBackground", toast.transform), 0, -400).transform;
			toast.toastLabel = Label("ToastLabel", toast.toastTransform);

			ErrorPanel error = Add<ErrorPanel>("ErrorPanel", Panel("ErrorPanelHolder", ui, 8).transform);
			Sprite("ErrorPanelBackground", error.transform).SetDimensions(600, 500);
			error.titleLabel = At(Label("ErrorTitle", error.transform), 0, 200);
			error.messageLabel = At(Label("ErrorMessage", error.transform), 0, 50);
			error.emailSupportLabel = At(Label("ErrorSupportText", error.transform), 0, -60);
			error.okButtonGO = Btn("ErrorOKButton", error.transform, -120, -180, "General.OK");
			error.contactSupportButtonGO = Btn("ErrorSupportButton", error.transform, 120, -180, "Settings.ContactSupport", 200, 80);
			c.errorPanel = error;

			FirstDownloadPanel first = Add<FirstDownloadPanel>("FirstDownloadPanel", Panel("FirstDownloadPanelHolder", ui, 7).transform);
			Sprite("FirstDownloadBackground", first.transform).SetDimensions(600, 400);
			first.yesButtonGO = Btn("FirstDownloadYesButton", first.transform, -120, -120, "PagePacks.Download", 200, 80);
			At(Label("FirstDownloadMessage", first.transform, "FirstDownload.Message"), 0, 80);
			first.noButtonGO = Btn("FirstDownloadNoButton", first.transform, 120, -120, null, 200, 80);
			Label("FirstDownloadNoButtonLabel", first.noButtonGO.transform, "General.NotNow");
			c.firstDownloadPanel = first;

			c.parentalGatePanel = BuildParentalGate(Panel("ParentalGatePanelHolder", ui, 10).transform);
			c.languageSelectionPanel = LanguagePanel(Panel("LanguagePanelHolder", ui, 9).transform);
			// The backdrop goes under the panel's other widgets and the language options above
			// them.
			c.languageSelectionPanel.fullscreenCollider.GetComponent<UIWidget>().depth = -1;
			c.languageSelectionPanel.languageOptionPrefab.GetComponent<UIWidget>().depth = 2;
			// This relies on settingsScreenGameObject already being set, which BuildMainUI does
			// before it calls BuildPanels.
			c.settingsScreen = c.settingsScreenGameObject.GetComponent<SettingsScreen>();

			VuforiaErrorHandler vuforia = Add<VuforiaErrorHandler>("VuforiaErrorHandler", Panel("VuforiaErrorPanelHolder", ui, 12).transform);
			vuforia.ErrorPanel = Sprite("VuforiaErrorPanel", vuforia.transform).gameObject;
			vuforia.ErrorPanel.GetComponent<UISprite>().SetDimensions(600, 600);
			vuforia.ErrorLabel = At(Label("VuforiaErrorLabel", vuforia.ErrorPanel.transform), 0, 100);
			// Both buttons are centred, at y −156 and −88.
			vuforia.CameraAccessButton = Btn("CameraAccessButton", vuforia.ErrorPanel.transform, 0, -156, null, 250, 80);
			vuforia.ContactSupportButton = Btn("VuforiaSupportButton", vuforia.ErrorPanel.transform, 0, -88, "Settings.ContactSupport", 250, 80);
		}

		// The gate: three of its pictures are shown at a time; the challenge names the one to hold.
		static ParentalGatePanel BuildParentalGate(Transform holder)
		{
			ParentalGatePanel gate = Add<ParentalGatePanel>("ParentalGatePanel", holder);
			gate.panelContentsGO = Obj("ParentalGateContents", gate.transform);
			Transform contents = gate.panelContentsGO.transform;
			gate.fullscreenCollider = Area("ParentalGateBackground", contents, 720, 1280, 0).gameObject;
			gate.dialogHolderGO = Obj("ParentalGateDialog", contents);
			Transform d = gate.dialogHolderGO.transform;
			Sprite("ParentalGateFrame", d).SetDimensions(500, 400);
			At(Label("ParentalGateTitle", d, "ParentalGate.Title"), 0, 150);
			gate.challengeMessageLabel = At(Label("ParentalGateChallenge", d, "ParentalGate.ChallengeApple"), 0, 80);
			gate.timerProgressBar = At(Add<UIProgressBar>("ParentalGateTimer", d), 0, -150);
			Sprite("ParentalGateTimerBar", gate.timerProgressBar.transform);
			// The three targets share depth 5. Each name also ends its challenge key, so "Apple"
			// pairs with "ParentalGate.ChallengeApple", the key the challenge label starts with.
			foreach (string name in new[] { "Apple", "Car", "Dog" })
			{
				UITexture picture = Tex(name, d, true);
				picture.depth = 5;
				GateTarget target = picture.gameObject.AddComponent<GateTarget>();
				target.targetName = name;
				target.localizeKey = "ParentalGate.Challenge" + name;
			}
			return gate;
		}
	}
}
