using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using HutongGames.PlayMaker;
using Vuforia;

public class UIController : MonoBehaviour
{
	private static UIController instance;

    public static readonly float uiAspect = 0.75f;
    public static readonly float RotateDurationButtons = 0.1f;
    public static readonly float RotateDurationPanels = 0.2f;
	#region Screens
	
    [Header("Screens")]
	public GameObject homeScreenGameObject;
	public GameObject playScreenGameObject;
	public GameObject guideScreenGameObject;
	public GameObject pagesScreenGameObject;
	public GameObject packsScreenGameObject;
	public GameObject settingsScreenGameObject;
    public GameObject accountScreenGameObject;
	public GameObject loadingScreenGameObject;
	public GameObject thirdPartySoftwareScreenGameObject;
	
	public enum UIScreenID
	{
		Home,
		Play,
		Guide,
		Pages,
		Packs,
		Settings,
		Loading,
        Account,
        ThirdPartySoftware
	};
	
	Dictionary<UIScreenID,GameObject> screens;
	
	UIScreenID currentScreen = UIScreenID.Loading;
	int oldScreen;
	#endregion
    
    #region Home Screen / Deeplink
    [Header("Home Screen")]
    public GameObject tutorialButtonGO, playButtonGO, pagesButtonGO;
    public GameObject deviceAndHandsGroup;
    public string HandsTextureiOS;
    public string HandsTextureGeneric;

    GameObject handsGO;
    HomeScreenAnimation homeScreenAnim;
    #endregion
    
	#region Header Buttons
    [Header("Header Buttons")]
    public GameObject headerPlayButtonGO;
    public GameObject backButtonGameObject;
    public GameObject languageButtonGO;
    public GameObject settingsButtonGO;
    public GameObject accountButtonGO;
    #endregion

    #region Page UI
    [UnityEngine.Tooltip("Default sound to play when the AR scene pops up off the page")]
    public AudioClip pagePopupSound;
    
    public GameObject backgroundGameObject;
	Dictionary<PageInfo,GameObject> PageUIGO = new Dictionary<PageInfo,GameObject>();
    #endregion

    #region Additional Panels
    public GameObject processingPanelGO;
    public GameObject resetGyroPanelGO;
	public GameObject tipPanelWholePageGO;
	public GameObject tipPanelFocusCameraGO;
	public GameObject infoPanelsGroupGO;

    public ErrorPanel errorPanel;
    public FirstDownloadPanel firstDownloadPanel;
    #endregion
    
    #region Scene UI
    public GameObject sceneUIHolderGO;
    public string lasterrorcode = string.Empty;
    bool fixedUI;
    #endregion
    
    #region HelpScreen
    public GameObject playHelpOverlayGO;
    bool playHelpOverlayVisible = false;
    #endregion

    #region VR Mode
    public enum PlayMode { AR, VR, Off };

    [Header("VR Mode")]
    public GameObject vrLoadingGroup;
    public UISprite vrLoadingFadeSprite;
    public GameObject vrLoadingMessage;

    public PlayMode playMode { get; private set; }
    #endregion

    #region Other
    [Header("Other")]
    public UISprite blackOutSprite;

    public ParentalGatePanel parentalGatePanel;
    public ButtonBar buttonBar;
    public PurchasePanel purchasePanel;
    public UpdatePanel updatePanel;

    public float ScreenAspect { get; private set; }
    public float UIActualWidth { get; private set; }
    public float WidthScale { get; private set; }
    public bool IsNarrowScreen { get; private set; }
    
    private float lastPressTime;

    public UICamera uiCamera { get; private set; }
    public bool TipPanelActive { get; private set; }
    public bool TipPanelFocusActive { get; private set; }
    public PagesScreen pagesScreen { get; private set; }
    public PacksScreen packsScreen { get; private set; }
    public bool PurchasePanelVisible { get; private set; }

    public bool timePaused { get; private set; }

    public UnityEngine.DeviceOrientation CurrentOrientation { get; private set; }

    UISprite languageSprite;
    bool languageMenuVisible;
    public LanguageSelectionPanel languageSelectionPanel;

    public SettingsScreen settingsScreen;

    bool vuforiaReady;
    private float pauseTime;

    public bool OverrideHomeScreenAfterAppPause;
    #endregion

    public static UIController Instance
	{
		get 
		{
			if( instance == null)
			{
				instance = (UIController)FindObjectOfType<UIController>();
			}
			return instance;
		}
	}

    public IEnumerator ShowVRLoadingScreen()
    {
        vrLoadingFadeSprite.alpha = 0f;
        NGUITools.SetActive(vrLoadingMessage, false);
        NGUITools.SetActive(vrLoadingGroup, true);

        yield return new WaitForEndOfFrame(); // wait for sprites to be added
        while (vrLoadingFadeSprite.alpha < 1f) {
            vrLoadingFadeSprite.alpha = Mathf.Clamp01(vrLoadingFadeSprite.alpha + Time.deltaTime * 1f);
            yield return new WaitForEndOfFrame();
        }

        NGUITools.SetActive(vrLoadingMessage, true);
        yield return new WaitForEndOfFrame(); // wait for items to show before exiting coroutine
    }
    public void HideVRLoadingScreen()
    {
        NGUITools.SetActive(vrLoadingGroup, false);        
    }



    private void Awake()
	{
        // HACK to fix audio source being disabled on iOS with Unity 4.2
		GameObject go = NGUITools.AddChild(this.gameObject);
		go.name = "NGUI Audio Source";
		NGUITools.audioSource = go.AddComponent<AudioSource>();
        
		Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
		uiCamera = FindObjectOfType<UICamera>();
		pagesScreen = FindObjectOfType<PagesScreen>();
        packsScreen = FindObjectOfType<PacksScreen>();
        settingsScreen = FindObjectOfType<SettingsScreen>();
        homeScreenAnim = FindObjectOfType<HomeScreenAnimation>();

        ScreenAspect = (float)Screen.width / Screen.height;
        UIActualWidth = 1024 * ScreenAspect;
        WidthScale = UIActualWidth / Screen.width;

        float narrowThreshold = 0.7f; // 4 : 3 is 0.75, 16 : 10 is 0.625
        IsNarrowScreen = (ScreenAspect < narrowThreshold);

        Logger.Log(this, "Screen Size: " + Screen.width + "x" + Screen.height + ", Aspect: " + ScreenAspect + ", Narrow: " + IsNarrowScreen);
        Logger.Log(this, "UI Width: " + UIActualWidth + ", Width Scale: " + WidthScale);

		screens = new Dictionary<UIScreenID, GameObject>();
		
		screens.Add( UIScreenID.Home, homeScreenGameObject);
		screens.Add( UIScreenID.Play, playScreenGameObject);
		screens.Add( UIScreenID.Guide, guideScreenGameObject);
		screens.Add( UIScreenID.Pages, pagesScreenGameObject);
		screens.Add( UIScreenID.Packs, packsScreenGameObject);
		screens.Add( UIScreenID.Settings, settingsScreenGameObject);
        screens.Add( UIScreenID.Account, accountScreenGameObject);
		screens.Add( UIScreenID.Loading, loadingScreenGameObject);
		screens.Add( UIScreenID.ThirdPartySoftware, thirdPartySoftwareScreenGameObject);

        SetPlayButtonsActive(false);
        StartCoroutine(OnInitialized());
        
		PagePackManager.Instance.OnCatalogRetrieved += OnCatalogRetrievedHandler;
        pauseTime = Time.realtimeSinceStartup;
		
		EnableBlackOut(false);
		
		if (AppSettings.Instance.buildTarget == AppSettings.BuildTarget.Development)
		{
			FindObjectOfType<DevelopmentServerLabel>().Show();
		}
		else
		{
			FindObjectOfType<DevelopmentServerLabel>().Hide();
		}
		
        GameObject handsPrefab = null;
        #if UNITY_EDITOR || UNITY_ANDROID
        handsPrefab = Resources.Load(HandsTextureGeneric) as GameObject;
        #elif UNITY_IOS
        handsPrefab = Resources.Load(HandsTextureiOS) as GameObject;
        #endif
        
        handsGO = Instantiate(handsPrefab) as GameObject;
        handsGO.transform.SetParent(deviceAndHandsGroup.transform, false);
        handsGO.transform.localScale = Vector3.one;
	}

    void OnDestroy()
    {
        Destroy(handsGO);
        Resources.UnloadUnusedAssets();
    }

	public void EnableBlackOut (bool e)
	{
		blackOutSprite.enabled = e;
	}

    public void SetPlayMode(PlayMode mode) {
        playMode = mode;
        ConfigureTrackingForCurrentState();

        if (playMode == PlayMode.AR) {
            NGUITools.SetActive(sceneUIHolderGO, true);
            buttonBar.ConfigureForARMode();
        }
        else {
            NGUITools.SetActive(sceneUIHolderGO, false);
            buttonBar.ConfigureForVRMode();
        }
    }

    public void TogglePlayMode() {
        if (playMode == PlayMode.AR) {
            SetPlayMode(PlayMode.VR);
        } else {
            SetPlayMode(PlayMode.AR);
        }
    }

    private void ConfigureTrackingForCurrentState() {
        if (!vuforiaReady) {
            ColARManager.Instance.DisableCamera();
            return;
        }

        if (ColARManager.Instance.CurrentViewingCamera != ColARManager.Instance.ARCamera) {
            GyroCameraController gctrl = FindObjectOfType<GyroCameraController>();
            if (gctrl != null) {
                gctrl.DisableGyroCamera();
                PlayMakerFSM.BroadcastEvent("DeactivateGyroCamera");
            }
        }

        if (currentScreen == UIScreenID.Play) {
            ColARManager.Instance.ARCamera.enabled = true;
            if (playMode == PlayMode.AR) {
                ColARManager.Instance.VideoFrame.RefreshFormat();
                ColARManager.Instance.SetTrackingEnabled(true, true);
                ColARManager.Instance.setCurrentCamera(ColARManager.Instance.ARCamera);
                ColARManager.Instance.ARCamera.cullingMask = LayerMask.GetMask("Default", "ShadowPlane", "AR Only");
            }
            else {
                ColARManager.Instance.SetTrackingEnabled(false, true);
            }
        }
        else {
            ColARManager.Instance.SetCameraDirectionFront(false,()=>{
                ColARManager.Instance.SetTrackingEnabled(false, true);

                // disable the camera to stop it rendering over the homescreen/guide screen
                ColARManager.Instance.DisableCamera();
            });
        }
    }

    
    #region Screen Navigation
    public void GoToPlayScreen(GameObject sender) 
	{
		UserSetCurrentScreen(UIScreenID.Play);
	}
	
	public void GoToHomeScreen(GameObject sender)
	{
		UserSetCurrentScreen(UIScreenID.Home);
	}
	
	public void GoToHelpScreen(GameObject sender)
	{
		UserSetCurrentScreen(UIScreenID.Guide);
	}
	
	public void GoToPagesScreen(GameObject sender)
	{
		UserSetCurrentScreen(UIScreenID.Pages);
	}
	
	public void GoToPacksScreen(GameObject sender)
	{
		UserSetCurrentScreen(UIScreenID.Packs);
	}
	
	public void GoToSettingsScreen(GameObject sender)
	{
		UserSetCurrentScreen(UIScreenID.Settings);
	}

    public void GoToAccountScreen(GameObject sender)
    {
        UserSetCurrentScreen(UIScreenID.Account);
    }

    public void GoToLoadingScreen(GameObject sender)
	{
		UserSetCurrentScreen(UIScreenID.Loading);
	}
	
	public void GoToThirdPartySoftwareScreen(GameObject sender)
	{
		UserSetCurrentScreen(UIScreenID.ThirdPartySoftware);
	}
    #endregion

    private void HandleMemoryWarning() {
        TextureManager.Instance.FreeAllTextures();
        System.GC.Collect(); // force garbage collection and maybe free some memory that was incompletely freed before
    }

    private void HandlePreExit()
    {
        Debug.Log("-> Pre Application Quit Enter");
		
        // detach all trackables from the Dataset to allow the dataset to be destroyed on iOS

        if (VuforiaBehaviour.Instance != null)
        {
            VuforiaBehaviour.Instance.enabled = true; // force it on, or our changes to targets are not recorded by Vuforia.
        }

		foreach (PagePack pp in PagePackManager.Instance.pagePacks)
		{
			// detach all trackables
			pp.UnloadDataset();
		}
		
		ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        objectTracker.Stop();
        CameraDevice.Instance.Stop();
        CameraDevice.Instance.Deinit();

        TrackerManager.Instance.DeinitTracker<ObjectTracker>();
        VuforiaManager.Instance.Deinit();

        Debug.Log("-> Pre Application Quit Exit");
    }

    void OnApplicationQuit() {
        HandlePreExit();
    }

	void Start() {
        // set callbacks
        IOSApplicationEventCallbackManager.SetMemoryMonitor(HandleMemoryWarning);
        IOSApplicationEventCallbackManager.SetPreExitMonitor(HandlePreExit);
        
        UICamera.fallThrough = gameObject;

        foreach( UIScreenID screen in screens.Keys  )
		{
			NGUITools.SetActive(screens[screen],true);
		}
		
		GetComponent<AudioSource>().ignoreListenerPause = true; // Keep audio from pausing when we pause the game (time.scale 0, audiolistener.pause true)
		
		SetPageUIVisible(false);

		ColARManager.Instance.OnActivePageChanged += OnActivePageChange;
        ColARManager.Instance.OnSceneStarted += OnSceneStarted;
        ColARManager.Instance.OnSceneEnded += OnSceneEnded;
		
        // home screen events
        UIEventListener.Get(tutorialButtonGO).onClick += GoToHelpScreen;
		UIEventListener.Get(playButtonGO).onClick += GoToPlayScreen;
        UIEventListener.Get(pagesButtonGO).onClick += GoToPacksScreen;

        // play and back events
		UIEventListener.Get(headerPlayButtonGO).onClick += GoToPlayScreen;
        UIEventListener.Get(backButtonGameObject).onClick += OnMenuReturnClick;

        FindObjectOfType<TutorialPopups>().SetupHomeScreenPrintColorPlay();
        infoPanelsGroupGO.transform.localPosition = Vector3.zero;
        tipPanelWholePageGO.transform.localPosition = Vector3.zero;
		tipPanelFocusCameraGO.transform.localPosition = Vector3.zero;
		processingPanelGO.transform.localPosition = Vector3.zero;
        resetGyroPanelGO.transform.localPosition = Vector3.zero;
        playHelpOverlayGO.transform.localPosition = Vector3.zero;

        parentalGatePanel.SetPanelVisible(false);
        languageSelectionPanel.SetPanelVisible(false);
		ShowProcessingMessage(false);
        SetPlayHelpOverlayVisible(false);
		SetTipPanelActive(false);
		SetTipFocusPanelActive(false);
		SetPurchasePanelVisible(false);
        SetUpdatePanelVisible(false);
		
        SetupLocalizationUI();

        // events for settings and account buttons
        UIEventListener.Get(settingsButtonGO).onPress += (go, state) => 
        {            
            if (state) {
                Logger.Log(this, "Settings button pressed");
                GoToSettingsScreen(null);
            }
        };

        UIEventListener.Get(accountButtonGO).onPress += (go, state) => {            
            if (state) {
                Logger.Log(this, "Account button pressed");
                GoToAccountScreen(null);
            }
        };

        if (!AppSettings.Instance.playScreenAppUIVisible)
		{
			buttonBar.GetComponent<UIPanel>().enabled = false;
			playScreenGameObject.GetComponent<UIPanel>().enabled = false;
		}

        GoToLoadingScreen(null);
	}

    void SetPlayButtonsActive(bool active) {
        NGUITools.SetActive(playButtonGO, active);
        NGUITools.SetActive(headerPlayButtonGO, active && (currentScreen == UIScreenID.Guide || currentScreen == UIScreenID.Pages));
    }

    public void ShowLanguageButton(bool show) {
        NGUITools.SetActive(languageButtonGO, show);
    }

    #region Localization
    public void UserSelectLanguage(string languageName)
    {
        if (!LocalizationManager.Instance.SelectLanguageByName(languageName))
            return;
		AnalyticsManager.Instance.RecordGoogleAnalyticsEvent (AnalyticsManager.GA_GENERIC, AnalyticsManager.GA_EV_LANGUAGE, 
			LocalizationManager.Instance.CurrentLanguageInfo.cultureName, 0);

        RefreshLocalizationUI();
    }

    void RefreshLocalizationUI()
    {
        languageSprite.spriteName = LocalizationManager.Instance.CurrentLanguageInfo.spriteName;
    }

    void SetupLocalizationUI()
    {
        LocalizationManager.Instance.SetupLocalization();

        languageSprite = languageButtonGO.GetComponent<UISprite>();
        UIEventListener.Get(languageButtonGO).onPress += (go, state) => {
            if (state) {
                Logger.Log(this, "Language button pressed");
                languageSelectionPanel.SetPanelVisible(true);
            }
        };

        UIRoot.Broadcast("PopulateLanguageLists");

        RefreshLocalizationUI();

        UIRoot.Broadcast("OnLocalize");
    }

    public bool SetLabelLocalizationKey(UILabel label, string key, bool localize = false)
    {
        if (label == null)
            return false;

        UILocalize uIL = label.GetComponent<UILocalize>();
        if (uIL == null)
            return false;

        uIL.key = key;
        if (localize) {
            uIL.gameObject.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
        return true;
    }
    #endregion

    void OnCatalogRetrievedHandler(bool success, string errorcode) {
		if( !success )
		{
			if (!PagePackManager.Instance.CatalogExists())
			{
	            if (NetworkSettings.Instance.GetNetworkReachability() == NetworkReachability.NotReachable)
				{
	                DisplayError(ErrorPanel.ErrorCauses.NoInternetConnection, errorcode);
				}
				else
				{
	                DisplayError(ErrorPanel.ErrorCauses.FailureToDownloadCatalog, errorcode);
				}
			}
		}
		else {
            ShowFirstDownloadPanelIfNeeded();
		}
    }

    public void DisplayError(ErrorPanel.ErrorCauses cause, string errorcode)
	{
        if (!AppSettings.Instance.hidePopupWindows && errorcode != lasterrorcode)
		{
			errorPanel.ShowErrorMessage(cause, errorcode);
		}
		lasterrorcode = errorcode;
	}

    public void ShowFirstDownloadPanelIfNeeded() {
        if (firstDownloadPanel.ShouldShow()) {
            firstDownloadPanel.Show();
        }
    }

    IEnumerator OnInitialized()
	{
		// wait for Vuforia to report that it is initialized to enable buttons 
		yield return new WaitUntil( ()=>{ return VuforiaRuntime.Instance.HasInitialized; });

        Logger.Log(this, "Vuforia initialization complete");

        vuforiaReady = true;
        SetPlayButtonsActive(true);
	}
	
	IEnumerator WaitToCheckForFlash()
	{
		yield return new WaitForEndOfFrame();
		bool flashlightSupported = CameraDevice.Instance.SetFlashTorchMode(false); 
		buttonBar.UpdateFlashLightSupport(flashlightSupported);
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
        Logger.Log(this, "Application Pause: " + pauseStatus);
        if (pauseStatus) {
            if (vuforiaReady) { 
                ColARManager.Instance.SetTrackingEnabled(false, true); 
            }

            pauseTime = Time.realtimeSinceStartup;
        }
        else {
            lasterrorcode = string.Empty; // Let the error be displayed again when we get back, if the error state persists

            NetworkSettings.Instance.LogNetworkConnection();
            NetworkSettings.Instance.LogProxySettings();

            if (!OverrideHomeScreenAfterAppPause && Time.realtimeSinceStartup - pauseTime > 15f) {
                GoToHomeScreen(null);
            }

            if (vuforiaReady) {
                if (ColARManager.Instance.CurrentViewingCamera != ColARManager.Instance.ARCamera) {
                    GyroCameraController gctrl = FindObjectOfType<GyroCameraController>();
                    if (gctrl != null) {
                        gctrl.DisableGyroCamera();
                        PlayMakerFSM.BroadcastEvent("DeactivateGyroCamera");
                    }
                }

                StopCoroutine("ResumeCamera");
                StartCoroutine(ResumeCamera());
            }

            if (PagePackManager.Instance.HasLoadedAllLocalPagePacks()) {
                PagePackManager.Instance.RetrieveCatalog();
            }
        }
	}
    IEnumerator ResumeCamera() {
        Logger.Log(this, "Resuming camera after quick app resume");

        if (CameraDevice.Instance.IsActive()) {
            CameraDevice.Instance.Stop();
        }
        yield return new WaitForSeconds(1);

        CameraDevice.Instance.Start();
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        ConfigureTrackingForCurrentState();
    }

    string currentTouchEvent = string.Empty;
    void OnDrag(Vector2 delta)
    {
        if (currentScreen == UIScreenID.Play)
        {
            currentTouchEvent = "drag";
        }
    }

    void OnPress(bool isDown)
    {
		// force pop ups off screen on touch
		if (currentScreen == UIScreenID.Home) UIRoot.Broadcast("HideTutorialPopups");

        if (currentScreen == UIScreenID.Play)
        {
            currentTouchEvent = isDown ? "touch" : "release";
			
			if (isDown)
			{
				// Do the camera focus if we haven't seen a page, or of this is a double-tap (or very quick tap) on the play screen
				if ( (ColARManager.Instance.ActivePage == null || (RealTime.time - lastPressTime) < 0.3f) )
				{
					GyroCameraController[] gyroCams = FindObjectsOfType<GyroCameraController>();
					if( gyroCams.Length > 0 ) // reset gyrocam since we are using setting gyro camera to set gyro reorientation after start.
					{
						foreach( GyroCameraController g in gyroCams )
						{
							g.ResetTracking();
						}
					}
                    else {
						Logger.Log(this, "Doing camera focus");
						ColARManager.Instance.VideoFrame.TriggerAutoFocus();
					}
				}
				
				lastPressTime = RealTime.time;
            }
        }
    }

    public void ShowUI(bool show) {
        uiCamera.GetComponent<Camera>().enabled = show;
    }

	#region Panels

	private void SetTipPanelActive(bool a)
	{
		TipPanelActive = a;
		NGUITools.SetActive(tipPanelWholePageGO, TipPanelActive);
	}
	
	private void SetTipFocusPanelActive(bool a)
	{
		TipPanelFocusActive = a;
		NGUITools.SetActive(tipPanelFocusCameraGO, TipPanelFocusActive);
	}
	
	private void CheckTipPanel()
	{
		if (!PurchasePanelVisible)
		{	
			ColARTarget page = ColARManager.Instance.ActivePage;
			if (page != null)
			{
				SetTipFocusPanelActive(false);
				if (!page.Generated && !page.OKThisUpdate && page.Unlocked && page.ContentReady)
				{
					SetTipPanelActive(true);
					return;
				}
			}
			else
			{
				SetTipFocusPanelActive(true);
				SetTipPanelActive(false);
				return;
			}
		}
		
		SetTipPanelActive(false);
		SetTipFocusPanelActive(false);
	}
	
	private void SetPurchasePanelVisible(bool a)
	{
		PurchasePanelVisible = a;
		
		if( !a )
		{
			purchasePanel.HidePurchasePanel();
		}
		
		NGUITools.SetActive(purchasePanel.gameObject, PurchasePanelVisible);
	}

    public void SetPlayHelpOverlayVisible(bool v) {
        playHelpOverlayVisible = v;
        NGUITools.SetActive(playHelpOverlayGO, playHelpOverlayVisible);
    }

    public bool TogglePlayHelpOverlay() {
        SetPlayHelpOverlayVisible(!playHelpOverlayVisible);
        return playHelpOverlayVisible;
    }

    private void CheckPagePanels()
	{
        ColARTarget page = ColARManager.Instance.ActivePage;

		if( page != null )
		{
			if (page.page.ownerPack.currentUpdateStrategy == PagePack.UpdateStrategy.RequireAppUpdate)
			{
				SetPurchasePanelVisible(false);

                if (updatePanel.currentPage != page) {
					updatePanel.ShowDownloadMessage(page);
				}
				
				SetUpdatePanelVisible(true);
			}
			else if (!page.Unlocked)
			{
				// dedicated purchase panel
                if (purchasePanel.currentPage != page)
				{
					purchasePanel.ShowPurchaseMessage(page);
				}
				
				SetPurchasePanelVisible(true);
                SetUpdatePanelVisible(false);
			}
            else if (page.page.ownerPack.currentUpdateStrategy == PagePack.UpdateStrategy.NotRequired || page.page.ownerPack.skipUpdatePromptTime > pauseTime) { 
                SetPurchasePanelVisible(false);
                SetUpdatePanelVisible(false);
            }
            else if (page.page.ownerPack.currentUpdateStrategy == PagePack.UpdateStrategy.DownloadCurrent && page.page.ownerPack.AssetBundleReady()) {
                SetPurchasePanelVisible(false);
                SetUpdatePanelVisible(false);
                if (!page.page.ownerPack.downloadError) { // if we still have an active error, we will show the error panel instead of updating
                    page.page.ownerPack.DoUpdateStrategy();
                }
            }
            else
			{
                SetPurchasePanelVisible(false);
                
                if (updatePanel.currentPage != page) {
					updatePanel.ShowDownloadMessage(page);
				}

                SetUpdatePanelVisible(true);
            }
		}
		else
		{
			SetPurchasePanelVisible(false);
            SetUpdatePanelVisible(false);
		}
    }

    public bool UpdatePanelVisible { get; private set; }
    private void SetUpdatePanelVisible(bool a)
    {
        UpdatePanelVisible = a;

        if (!a) {
            updatePanel.HideUpdatePanel();
        }

        NGUITools.SetActive(updatePanel.gameObject, UpdatePanelVisible);
        if (AppSettings.Instance.automaticDownloadAndUpdate && UpdatePanelVisible) {
            updatePanel.DoUpdate();
        }
    }

	#endregion

    float pressBackToQuitTimeRemaining = 0f;
    int rot;
    float buttonAngle;

    void Update() {
		// time remaining for back button to quit from home screen
		if (currentScreen == UIScreenID.Home) {
			pressBackToQuitTimeRemaining = Mathf.Max(0f, pressBackToQuitTimeRemaining - Time.deltaTime);
		} else {
			pressBackToQuitTimeRemaining = 0f;
		}
		
        if( Input.GetKeyDown(KeyCode.Escape) ) {
            if (currentScreen == UIScreenID.Home) {
			    if (languageSelectionPanel.GetPanelVisible()) {
				    languageSelectionPanel.SetPanelVisible(false);
				    pressBackToQuitTimeRemaining = 0;
			    }
                else if (pressBackToQuitTimeRemaining > 0) {
                    Logger.Log(this, "Back button pressed twice. Quitting");
				    Application.Quit();
				    Debug.Break(); // Debug.Break only works inside Unity Editor, good for testing that app quits as expected
			    }
			    else {
				    Toast.Instance.AddMessage(Localization.Get("Home.TapBackAgain"), 2);
				    pressBackToQuitTimeRemaining = 2f;
			    }
            }
            else {
                Logger.Log(this, "Back button pressed");
                if (ScreenshotHandler.Instance == null || !ScreenshotHandler.Instance.BackButtonPressed()) { // if the screenshot screen didn't handle the back button press
                    OnMenuReturnClick(null); // go back
                }
            }
		}
        
		CheckOrientation();
        
        if (currentScreen == UIScreenID.Play) {
			if (currentTouchEvent != string.Empty) {
                PlayMakerCustomUtils.BroadcastFSMEvent(currentTouchEvent, UICamera.lastEventPosition);

                if (ColARManager.Instance.ActivePage != null) {
                    switch (currentTouchEvent) {
                        case "touch":
                            ColARManager.Instance.ActivePage.BroadcastMessage("QuiverTouchEvent", UICamera.lastEventPosition, SendMessageOptions.DontRequireReceiver);
                            break;
                        case "release":
                            ColARManager.Instance.ActivePage.BroadcastMessage("QuiverReleaseEvent", UICamera.lastEventPosition, SendMessageOptions.DontRequireReceiver);
                            break;
                        case "drag":
                            ColARManager.Instance.ActivePage.BroadcastMessage("QuiverDragEvent", UICamera.lastEventPosition, SendMessageOptions.DontRequireReceiver);
                            break;
                    }
                }

                currentTouchEvent = string.Empty;
            }
            
            CheckPagePanels();
            CheckTipPanel();
        }
    }

    void CheckOrientation() {
        UnityEngine.DeviceOrientation newOrientation = Input.deviceOrientation;
        if (newOrientation != CurrentOrientation) {
            UpdateOrientation(newOrientation);
        }
    }

    void UpdateOrientation(UnityEngine.DeviceOrientation newOrientation) {
        CurrentOrientation = newOrientation;
        switch (CurrentOrientation) {
            case DeviceOrientation.Portrait:
            case DeviceOrientation.FaceUp:
            case DeviceOrientation.FaceDown:
                buttonAngle = rot = 0;
                break;
            case DeviceOrientation.LandscapeRight:
                buttonAngle = 90;
                rot = 1;
                break;
            case DeviceOrientation.LandscapeLeft:
                buttonAngle = 270;
                rot = 3;
                break;
            case DeviceOrientation.PortraitUpsideDown:
                buttonAngle = 180;
                rot = 2;
                break;
            default:
                buttonAngle = 0;
                rot = 0;
                break;
        }

        Quaternion angle = Quaternion.Euler(0, 0, buttonAngle);

        buttonBar.HandleOrientationChange(angle, RotateDurationButtons);

        if (TipPanelActive) {
            TweenRotationNearest.Begin(tipPanelWholePageGO, RotateDurationPanels, angle);
        } else {
            tipPanelWholePageGO.transform.localRotation = angle;
        }

        if (TipPanelFocusActive) {
            TweenRotationNearest.Begin(tipPanelFocusCameraGO, RotateDurationPanels, angle);
        } else {
            tipPanelFocusCameraGO.transform.localRotation = angle;
        }

        processingPanelGO.transform.localRotation = angle;

        resetGyroPanelGO.transform.localRotation = angle;
        
        if (PurchasePanelVisible) {
            TweenRotationNearest.Begin(purchasePanel.gameObject, RotateDurationPanels, angle);
        } else {
            purchasePanel.transform.localRotation = angle;
        }

        if (UpdatePanelVisible) {
            TweenRotationNearest.Begin(updatePanel.gameObject, RotateDurationPanels, angle);
        } else {
            updatePanel.transform.localRotation = angle;
        }

        Fsm.EventData.FloatData = buttonAngle;
        PlayMakerFSM.BroadcastEvent("OnDeviceOrientationChange");
        UIRoot.Broadcast("OnDeviceOrientationChange", buttonAngle);

        if (ColARManager.Instance.ActivePage != null) {
            ColARManager.Instance.ActivePage.BroadcastMessage("OnDeviceOrientationChange", buttonAngle, SendMessageOptions.DontRequireReceiver);
        }
    }

    IEnumerator RefreshOrientation() {
        yield return new WaitForEndOfFrame(); // wait till scene UI is added
        UpdateOrientation(CurrentOrientation);
    }

    public void NotifyButtonBarChange(bool bbActive) {
        UpdateSceneUIOffset();
    }

    private void UpdateSceneUIOffset() {
        float offset = 0;
        if (currentScreen == UIScreenID.Play) {
            if (buttonBar.currentOrientation == ButtonBar.ButtonBarOrientation.Horizontal && !fixedUI && buttonBar.BarActive) {
                offset = 85f;
            }

            TweenPosition.Begin(sceneUIHolderGO, 0.3f, new Vector3(0, offset, 0));
        }
    }

    public GameObject SetPageUI(PageInfo page, GameObject uiPrefab) {
        ClearUIHolder();

        if (uiPrefab != null) {
            if (currentScreen == UIScreenID.Play) {
                PageUIGO[page] = NGUITools.AddChild(sceneUIHolderGO, uiPrefab);
                if (!AppSettings.Instance.pageUIButtonsVisible) {
                    sceneUIHolderGO.GetComponent<UIPanel>().alpha = 0;
                }
                else {
                    sceneUIHolderGO.GetComponent<UIPanel>().alpha = 1;
                }
            }
            else {
                return null;
            }
            UpdateSceneUIOffset();
            StartCoroutine(RefreshOrientation());
            return PageUIGO[page];
        }
        return null;
    }

    void SetPageUIVisible(bool vis) {
        if (currentScreen == UIScreenID.Play) {
            sceneUIHolderGO.GetComponent<UIPanel>().enabled = vis;
        }
        UpdateSceneUIOffset();
    }

    public void RemovePageUI(PageInfo page) {
        if (page != null) {
            if (PageUIGO.ContainsKey(page)) {
                if (PageUIGO[page] != null) {
                    Destroy(PageUIGO[page]);
                }
                PageUIGO.Remove(page);
            }
        }
    }

    public void ClearUIHolder() {
        if (currentScreen == UIScreenID.Play) {
            Utility.DestroyAllChildren(sceneUIHolderGO.transform);
        }
    }

    public void SetCurrentMusicTrack(AudioClip clip) {
        // only do anything if the track is supposed to be different
        if (clip == null) {
            GetComponent<AudioSource>().Stop();
            return;
        } else if (GetComponent<AudioSource>().clip != clip) {
            GetComponent<AudioSource>().clip = clip;
        }

        if (!GetComponent<AudioSource>().isPlaying) {
            GetComponent<AudioSource>().Play();
        }
    }

    void OnActivePageChange(ColARTarget page) {
        RefreshForActivePage(page);
    }
    void RefreshForActivePage(ColARTarget page) {
        // Show/hide scene UI
        bool uiVis = (currentScreen == UIScreenID.Play);
        SetPageUIVisible(uiVis);

        if (page == null) {
            if (uiVis) {
                SetCurrentMusicTrack(null);
            }
            fixedUI = true;
            UpdateSceneUIOffset();
        }
        else {
            if (uiVis) {
                if (!page.Unlocked) {
                    SetCurrentMusicTrack(null);
                    AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PAGES, AnalyticsManager.GA_EV_LOCKEDVIEW, page.PageCode, 0L);
                } else if (!page.ContentReady) {
                    SetCurrentMusicTrack(null);
                } else {
                    if (page.GetType() == typeof(ColARPage) && (page as ColARPage).GetPageInfo() != null) {
                        SetCurrentMusicTrack((page as ColARPage).GetPageInfo().musicTrack);
                    }
                }
            }
        }
    }

    void OnSceneStarted(ColARTarget target) {
        if (target.GetType() == typeof(ColARPage)) {
            ColARPage page = target as ColARPage;
            ColARPageInfo pageInfo = page.GetPageInfo();
            if (pageInfo != null) {
                // Play a sound when it pops onto the screen
                if (pageInfo.playPopupSound) {
                    AudioClip clip = pageInfo.popupSound;
                    if (clip == null) {
                        clip = pagePopupSound;
                    }
                    AudioSource.PlayClipAtPoint(clip, Vector3.zero);
                }

                fixedUI = pageInfo.uiFixedInPlace;
                SetCurrentMusicTrack(pageInfo.musicTrack);
                UpdateSceneUIOffset();
            }
            else {
                Logger.LogError(this, "OnSceneStarted, but page has no PageInfo object");
            }
        }

        UnpauseIfPaused();
        ColARMixUIUnlockScale();
    }

    public void OnSceneEnded(ColARTarget page) {
        SetCurrentMusicTrack(null);
    }

    public void OnSceneStarted(ColARPageInfo pi) {
        if (pi != null) {
            // Play a sound when it pops onto the screen
            if (pi.playPopupSound) {
                AudioClip clip = pi.popupSound;
                if (clip == null) {
                    clip = pagePopupSound;
                }
                AudioSource.PlayClipAtPoint(clip, Vector3.zero);
            }

            fixedUI = pi.uiFixedInPlace;
            SetCurrentMusicTrack(pi.musicTrack);
            UpdateSceneUIOffset();
        }
        else {
            Logger.LogError(this, "OnSceneStarted, but page has no PageInfo object");
        }

        UnpauseIfPaused();
        ColARMixUIUnlockScale();
    }

    public void UserSetCurrentScreen(UIScreenID screen)
    {
        SetCurrentScreen(screen);
        AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_UI, AnalyticsManager.GA_EV_SCREEN, screen.ToString(), 0L);
        AnalyticsManager.Instance.RecordGoogleAnalyticsScreen(screen.ToString());
    }

    public UIScreenID GetCurrentScreen()
    {
        return currentScreen;
    }

	public void SetCurrentScreen(UIScreenID screen)
	{
		oldScreen = (int)currentScreen;
		currentScreen = screen;
		bool changeScreenView = (currentScreen != (UIScreenID)oldScreen);

        if ((screen != (UIScreenID)oldScreen) && ScreenshotHandler.Instance != null) {
            ScreenshotHandler.Instance.BackButtonPressed();
        }

        if (changeScreenView && oldScreen == (int)UIScreenID.Play) {
            ScreenCaptureManager.Instance.StopRecording();
        }

        if (AppSettings.Instance.ViewerMode == AppSettings.ViewerModes.Cardboard && changeScreenView) {
            if( screen == UIScreenID.Play ) {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else if( oldScreen == (int)UIScreenID.Play ) {
                Screen.orientation = ScreenOrientation.Portrait;
            }
        }
        
        homeScreenAnim.SetRenderingEnabled(currentScreen == UIScreenID.Home);
		
		foreach(UIScreenID s in screens.Keys)
		{
			bool active = s == currentScreen;
			screens[s].transform.localPosition = new Vector3(active ? 0 : 2000, active ? 0 : 2000, 0);
			screens[s].GetComponent<UIPanel>().alpha = active ? 1 : 0;
			screens[s].SendMessage(active ? "BecameActive" : "BecameInactive", SendMessageOptions.DontRequireReceiver);
		}
		
		NGUITools.SetActive(backgroundGameObject, (currentScreen != UIScreenID.Play));
		
        // buttons visibility
		bool btnVisBack = (currentScreen != UIScreenID.Home && currentScreen != UIScreenID.Play && currentScreen != UIScreenID.Loading);
		NGUITools.SetActive(backButtonGameObject, btnVisBack);

		bool btnVisPlay = currentScreen != UIScreenID.Play && currentScreen != UIScreenID.Home && currentScreen != UIScreenID.Loading;
		NGUITools.SetActive(headerPlayButtonGO, btnVisPlay);

        bool btnVisGuide = (currentScreen != UIScreenID.Guide && currentScreen != UIScreenID.Play && currentScreen != UIScreenID.Loading);
        if (btnVisGuide) {
            UIWidget wt = tutorialButtonGO.GetComponent<UIWidget>();
            wt.rightAnchor.absolute = btnVisPlay ? (-82) : (-12);
            wt.leftAnchor.absolute = wt.rightAnchor.absolute - 54;
        }
        NGUITools.SetActive(tutorialButtonGO, btnVisGuide);

        bool btnVisSettings = currentScreen == UIScreenID.Home;
        NGUITools.SetActive(settingsButtonGO, btnVisSettings);

        NGUITools.SetActive(accountButtonGO, AppSettings.Instance.UserAccountsEnabled && currentScreen == UIScreenID.Home);

        bool btnVisLang = currentScreen != UIScreenID.Play && currentScreen != UIScreenID.Guide;
        if (btnVisLang) {
            UIWidget wt = languageButtonGO.GetComponent<UIWidget>();
            wt.leftAnchor.absolute = (btnVisBack || btnVisSettings) ? 82 : 12;
            wt.rightAnchor.absolute = wt.leftAnchor.absolute + 54;
        }
        ShowLanguageButton(btnVisLang);
		
		switch(currentScreen)
		{
			case UIScreenID.Play:
            buttonBar.SetPlayButtonsActive(false, false);
            RefreshForActivePage(ColARManager.Instance.ActivePage);
            StartCoroutine(WaitToCheckForFlash());
                
            ARWarningMessage wm = FindObjectOfType<ARWarningMessage>();
            if (wm != null) {
                wm.ShowPanel();
            }
            break;

        default:
            RefreshForActivePage(null);
            SetCurrentMusicTrack(null);
            ColARManager.Instance.HandleRefresh(); // force the ar cam to un-render
            break;
		}
		
		if (currentScreen == UIScreenID.Home)
		{
			// force pop ups off screen on entering home screen
			UIRoot.Broadcast("HideTutorialPopups");
			
			// reset explanation animation
			ExplanationAnimation exanim = FindObjectOfType<ExplanationAnimation>();
			if (exanim != null)
			{
				exanim.StartPaused = false;
			}
		}

        ConfigureTrackingForCurrentState();
    }

	
	#region PagePacks
	public void RemovePagePackFromUI (PagePack pagePack)
	{
		if( pagePack == null)
			return;
		
		pagesScreen.PagePackRemoved(pagePack);
		packsScreen.RemovePagePackListItem (pagePack);
		
	}

    public void AddPagePackToUI(PagePack pagePack) {
        if (pagePack == null)
        {
            return;
        }
		
        pagesScreen.PagePackAdded(pagePack);
		packsScreen.InitializePagePackListItem (pagePack);
    }

	public void PurchasePagePack(PagePack pagePack)
	{	
        if (pagePack == null) {
            return;
        }

        ShowParentalGate(ParentalGatePanel.GatedAccessType.InAppPurchase, (success) => {
            if (success) {
                pagePack.Purchase();
            }
            else {
                Logger.Log(this, "Parental Gate NOT passed for In-App Purchase");
            }
        });
    }
	#endregion
	
	private void OnMenuReturnClick(GameObject sender)
	{
		switch( currentScreen )
		{
			case UIScreenID.Pages:
			pagesScreen.ClearPagesScreen();
			GoToPacksScreen(gameObject);
			break;
			
			case UIScreenID.Home: // handled by the animation button
			return;
			
            case UIScreenID.ThirdPartySoftware:
			GoToSettingsScreen(gameObject);
			break;
			
			case UIScreenID.Guide:
			UserSetCurrentScreen((UIScreenID)oldScreen);
			break;
			
			default:
			ReturnToHomeScreen();
			break;
		}
	}

    public void ReturnToHomeScreen() {
        if (currentScreen == UIScreenID.Play && playMode == PlayMode.VR) {
            ColARManager.Instance.UnlockFromPage();
        }
        else {
            GoToHomeScreen(null);
        }
    }


    #region Buttons presses
    public void RefreshColoring()
	{
		ColARManager.Instance.HandleRefresh(); // de-render the page so it can be re-rendered with a different gyrocam orientation to account for potential screen orientation switch
	}
	
	#region Pause
	
	public void UnpauseIfPaused()
	{
		if (timePaused) 
		{
			SetPaused(false);
		}
	}
	
    void SetPaused(bool paused)
    {
        timePaused = paused;
        Time.timeScale = timePaused ? 0f : 1f;
        AudioListener.pause = timePaused;
        buttonBar.UpdatePlayButton();
        Logger.Log(this, "Paused: " + timePaused);
    }

    void TogglePaused()
    {
        SetPaused(!timePaused);
    }
    
	public void HandlePlayPause()
	{
        TogglePaused();
		AnalyticsManager.Instance.RecordGoogleAnalyticsEvent (AnalyticsManager.GA_UI, AnalyticsManager.GA_EV_PAUSE, timePaused.ToString(), 0);
	}
	#endregion     
    
	public void CycleScale()
	{
        ColARTarget page = ColARManager.Instance.ActivePage;
        if (page != null)
        {
            page.ToggleScale();
			AnalyticsManager.Instance.RecordGoogleAnalyticsEvent (AnalyticsManager.GA_UI, AnalyticsManager.GA_EV_SCALE, "Scale", page.ZoomedIn ? 2 : 1);
        }
	}

	public void ColARMixUILockScale() {
		buttonBar.SetScaleLocked(true);
	}

	public void ColARMixUIUnlockScale() {
		buttonBar.SetScaleLocked(false);
	}
    #endregion

    #region Pack Screens
    public void ShowPackScreenForPack(string packCode)
    {
        ShowPackScreenForPack(PagePackManager.Instance.GetPagePack(packCode));
    }
	
    public void ShowPackScreenForPack(PagePack pp)
    {
        if (pp == null)
        {
            return;
        }

        pagesScreen.InitializePagePackDisplay(pp);
        GoToPagesScreen(gameObject);
    }
	#endregion

	public void ShowProcessingMessage(bool show)
	{
		NGUITools.SetActive(processingPanelGO, show);
	}

    public void ShowResetGyroMessage() {
        NGUITools.SetActive(resetGyroPanelGO, true);
        TweenAlpha ta = resetGyroPanelGO.GetComponentInChildren<TweenAlpha>();
        if (ta != null) {
            ta.ResetToBeginning();
            ta.enabled = true;
        }
    }
	
	#region External URLs
    public void ShowParentalGate(ParentalGatePanel.GatedAccessType gateType, System.Action<bool> handler) {
        parentalGatePanel.ShowParentalGate(gateType, handler);
    }

    public void VisitAppURL(string launchType) {
        ShowParentalGate(ParentalGatePanel.GatedAccessType.ExternalSite, (success) => {
            if (success) {
                string url = Localization.Get("Website.URL");
                AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_GENERIC, AnalyticsManager.GA_EV_URLVISITED, launchType, 0);
                Logger.Log(this, "Visiting App URL: " + url);
                Application.OpenURL(url);
            } else {
                Logger.Log(this, "Parental Gate NOT passed");
            }
        });
    }
	#endregion

	#region Asset Library
    public void EnableButton(GameObject buttonGO, bool e) {
        buttonGO.GetComponent<Collider>().enabled = e;
        UISprite sprite = buttonGO.GetComponent<UISprite>();
        if (sprite != null) {
            sprite.color = e ? Color.white : Color.grey;
        }
    }
	#endregion
}
