/*
 * Drives the coloring page's button bar, which exists as a horizontal and a vertical copy of the
 * same controls. Start wires both copies to shared click handlers, caches their sprites and, after
 * one frame, picks a layout from the screen shape. Most methods write the same values to both
 * copies, so they stay in step whichever layout is active. Other managers call the Notify and
 * Update methods to show recording, screenshot, pause and zoom state. Update auto-hides the
 * slid-out buttons after playButtonsShowLength seconds without clicks, runs the recording timer
 * and stops recordings that pass MaxVideoLength.
 */
using UnityEngine;
using System.Collections;
using Vuforia;
using System;

/// <summary>
/// Controls the appearance behavior of the buttons
/// that appear on the main colored page screen
/// depending on the phone's orientation.
/// </summary>
public class ButtonBar : MonoBehaviour
{
  /// <summary>
  /// One layout's set of controls; two instances exist, one per orientation. Unity does not
  /// serialize the sprite properties, so they stay null until Start fills them with GetComponent.
  /// This is a struct held in a field, so assignments must go straight through HorizontalButtonBar
  /// or VerticalButtonBar; changing a local copy would leave the field untouched.
  /// </summary>
  [Serializable]
  public struct ButtonBarControls
  {
    /// <summary>
    /// Grid that lays out this bar's buttons; SetButtonBarOrientation recomputes its cell size from
    /// its UIWidget size and child count.
    /// </summary>
    public UIGrid buttonGrid;

    public GameObject screenshotButtonGO;
    public UISprite screenshotButtonSprite { get; set; }

    public GameObject videoRecordButtonGO;
    public UISprite videoRecordingSprite { get; set; }

    /// <summary>
    /// Can be unset; Start and SetPlayButtonsActive check it for null before hiding it.
    /// </summary>
    public AudioRecordingControls AudioRecordingControlsGO;

    public GameObject refreshButtonGO;

    public GameObject playButtonGO;
    public UISprite playButtonSprite { get; set; }

    public GameObject scaleButtonGO;
    public UISprite scaleButtonSprite { get; set; }

    public GameObject flashLightButtonGO;
    public UISprite flashLightButtonSprite { get; set; }

    /// <summary>
    /// Clicking it toggles whether playScreenButtonsGroupGO, the group that SetPlayButtonsActive
    /// moves, is slid out.
    /// </summary>
    public GameObject playButtonDraggerGO;
    public GameObject playScreenButtonsGroupGO;
  }
  public ButtonBarControls HorizontalButtonBar;
  public ButtonBarControls VerticalButtonBar;

  public GameObject backButtonAlwaysOnGO;
  public GameObject languageButtonGO;
  private UISprite languageSprite;
  public GameObject helpButtonGO;
  public GameObject experimentalButtonGO;
  public GameObject lockPageButtonGO;
  public UILabel lockedPageLabel;
  public GameObject saveButtonGO;

  /// <summary>
  /// Seconds the slid-out buttons stay visible after the last click; used only when
  /// autoHideButtonBar is set.
  /// </summary>
  public float playButtonsShowLength = 5f;
  /// <summary>
  /// Time of the last button click, taken from Time.realtimeSinceStartup so the auto-hide countdown
  /// ignores Time.timeScale; most click handlers reset it.
  /// </summary>
  private float lastButtonActivationTime = 0f;

  private bool buttonsActive = false;
  public bool autoHideButtonBar = false;

  /// <summary>
  /// Set by NotifyRecordingStarted and cleared by NotifiyRecordingStopped; it gates the timer in
  /// Update and ends the RecordingLightFlash loop.
  /// </summary>
  private bool isRecording;
  /// <summary>
  /// NGUI RealTime.time when recording began; Update subtracts it to get the elapsed length.
  /// </summary>
  private float recordingStartTime;
  private static readonly float MaxVideoLength = 300f; // The maximum time allowed for a single video, in seconds

  // Iphone X features two additional elements
  public GameObject videoRecordingIndicatorGO;
  /// <summary>
  /// Shows the elapsed recording time as mm:ss, written by Update.
  /// </summary>
  public UILabel videoRecordingTimeLabel;
  public UISprite videoRecordingLightSprite;
  /// <summary>
  /// Its width and height convert safe-area insets from screen pixels into UI units in
  /// SetPlayButtonsActive.
  /// </summary>
  public UIWidget fullScreenUIWidget;

  /// <summary>
  /// Extra rotation in degrees about Z that HandleOrientationChange adds to the play-screen buttons
  /// on top of the shared rotation.
  /// </summary>
  private float buttonAngle;

  /// <summary>
  /// Torch state that ToggleFlashlight inverts; the button icons mirror it.
  /// </summary>
  private bool flashOn = false;

  public enum ButtonBarOrientation
  {
    Horizontal,
    Vertical
  }
  /// <summary>
  /// Which layout's play-screen group is active; set only by SetButtonBarOrientation.
  /// </summary>
  public ButtonBarOrientation currentOrientation { get; private set; }

  /// <summary>
  /// True while the play-screen buttons are slid out.
  /// </summary>
  public bool BarActive
  {
    get { return buttonsActive; }
  }

  /// <summary>
  /// Runs as a coroutine so it can wait one frame before choosing the layout. The sprite lookups
  /// must come before UpdateScaleButton and UpdatePlayButton, which write to those sprites.
  /// </summary>
  IEnumerator Start()
  {
    // Hide lock page button if not required
    if (!AppSettings.Instance.enableLockPageButton)
    {
      Destroy(lockPageButtonGO);
      Destroy(lockedPageLabel.gameObject);
    }

    // Hide the save screenshot button if not required
    if (!AppSettings.Instance.newSaveMethod)
    {
      Destroy(saveButtonGO);
    }

    //Set up the language button
    languageSprite = languageButtonGO.GetComponent<UISprite>();
    // Only the press-down edge (state true) opens the language panel; the release calls the same
    // handler with false, which is ignored.
    UIEventListener.Get(languageButtonGO).onPress += (GameObject go, bool state) =>
    {
      if(state)
      {
        Logger.Log(this, "Language button pressed");
        UIController.Instance.languageSelectionPanel.SetPanelVisible(true);
      }
    };

    // Without recorder support, both record buttons are destroyed and their fields set to null,
    // which HandleOrientationChange checks before rotating them.
    if (ScreenCaptureManager.Instance.VideoRecordingSupported)
    {
      UIEventListener.Get(HorizontalButtonBar.videoRecordButtonGO).onClick += OnVideoRecordClick;
      UIEventListener.Get(VerticalButtonBar.videoRecordButtonGO).onClick += OnVideoRecordClick;
      HorizontalButtonBar.videoRecordingSprite = HorizontalButtonBar.videoRecordButtonGO.GetComponent<UISprite>();
      VerticalButtonBar.videoRecordingSprite = VerticalButtonBar.videoRecordButtonGO.GetComponent<UISprite>();
    }
    else
    {
      Destroy(HorizontalButtonBar.videoRecordButtonGO);
      Destroy(VerticalButtonBar.videoRecordButtonGO);
      HorizontalButtonBar.videoRecordButtonGO = null;
      VerticalButtonBar.videoRecordButtonGO = null;
    }

    // The recording indicator starts hidden; NotifyRecordingStarted shows it and
    // NotifiyRecordingStopped hides it again.
    NGUITools.SetActive(videoRecordingIndicatorGO, false);

    if(HorizontalButtonBar.AudioRecordingControlsGO != null)
    {
      HorizontalButtonBar.AudioRecordingControlsGO.HideControls();
    }
    if(VerticalButtonBar.AudioRecordingControlsGO != null)
    {
      VerticalButtonBar.AudioRecordingControlsGO.HideControls();
    }

    // Both layouts share the same handlers, so a click on either copy has the same effect.
    UIEventListener.Get(HorizontalButtonBar.playButtonDraggerGO).onClick += TogglePlayScreenButtons;
    UIEventListener.Get(HorizontalButtonBar.screenshotButtonGO).onClick += OnScreenshotClick;
    UIEventListener.Get(HorizontalButtonBar.refreshButtonGO).onClick += OnRefreshClick;
    UIEventListener.Get(HorizontalButtonBar.scaleButtonGO).onClick += OnScaleClick;
    UIEventListener.Get(HorizontalButtonBar.playButtonGO).onClick += OnPlayPauseClick;

    UIEventListener.Get(VerticalButtonBar.playButtonDraggerGO).onClick += TogglePlayScreenButtons;
    UIEventListener.Get(VerticalButtonBar.screenshotButtonGO).onClick += OnScreenshotClick;
    UIEventListener.Get(VerticalButtonBar.refreshButtonGO).onClick += OnRefreshClick;
    UIEventListener.Get(VerticalButtonBar.scaleButtonGO).onClick += OnScaleClick;
    UIEventListener.Get(VerticalButtonBar.playButtonGO).onClick += OnPlayPauseClick;

    UIEventListener.Get(backButtonAlwaysOnGO).onClick += OnMenuReturnClick;
    UIEventListener.Get(helpButtonGO).onClick += OnHelpClick;
    UIEventListener.Get(experimentalButtonGO).onClick += OnExperimentalClick;
    UIEventListener.Get(lockPageButtonGO).onClick += OnLockPageClick;

    UIEventListener.Get(HorizontalButtonBar.flashLightButtonGO).onClick += OnFlashLightClick;
    HorizontalButtonBar.flashLightButtonSprite = HorizontalButtonBar.flashLightButtonGO.GetComponent<UISprite>();

    UIEventListener.Get(VerticalButtonBar.flashLightButtonGO).onClick += OnFlashLightClick;
    VerticalButtonBar.flashLightButtonSprite = VerticalButtonBar.flashLightButtonGO.GetComponent<UISprite>();

    // Keeps the refresh and scale buttons in step with the viewed camera; see OnCameraChange.
    ColARManager.Instance.OnCameraChange += OnCameraChange;

    // Collect all the UISprite components for the main color page buttons
    HorizontalButtonBar.playButtonSprite = HorizontalButtonBar.playButtonGO.GetComponent<UISprite>();
    HorizontalButtonBar.scaleButtonSprite = HorizontalButtonBar.scaleButtonGO.GetComponent<UISprite>();
    HorizontalButtonBar.screenshotButtonSprite = HorizontalButtonBar.screenshotButtonGO.GetComponent<UISprite>();

    VerticalButtonBar.playButtonSprite = VerticalButtonBar.playButtonGO.GetComponent<UISprite>();
    VerticalButtonBar.scaleButtonSprite = VerticalButtonBar.scaleButtonGO.GetComponent<UISprite>();
    VerticalButtonBar.screenshotButtonSprite = VerticalButtonBar.screenshotButtonGO.GetComponent<UISprite>();

    // Reset the sliding groups to their rest position, then snap them hidden without a tween so
    // the bar starts collapsed.
    HorizontalButtonBar.playScreenButtonsGroupGO.transform.localPosition = Vector3.zero;
    VerticalButtonBar.playScreenButtonsGroupGO.transform.localPosition = Vector3.zero;
    SetPlayButtonsActive(false, false);

    UpdateScaleButton();
    UpdatePlayButton();

    // After this one-frame wait, narrow screens get the horizontal layout and all others the
    // vertical one.
    yield return new WaitForEndOfFrame();
    // Initialize portrait state
    // There is a bug in NGUITools.CurrentOrientation that it always returns landscape on start.
    // To bypass this bug is why we are waiting till the end of frame here.

    
    SetButtonBarOrientation(UIController.Instance.IsNarrowScreen ? ButtonBarOrientation.Horizontal: ButtonBarOrientation.Vertical);

  }

  /// <summary>
  /// Shows the current language's sprite on the language button; languageSprite is null until Start
  /// assigns it, hence the check.
  /// </summary>
  void RefreshLocalizationUI()
  {
    if(languageSprite != null)
    {
      languageSprite.spriteName = LocalizationManager.Instance.CurrentLanguageInfo.spriteName;
    }
    
  }

  /// <summary>
  /// Called by NGUI's localization system when the language changes.
  /// </summary>
  void OnLocalize()
  {
    RefreshLocalizationUI();
  }

  /// <summary>
  /// Activates the chosen layout's play-screen group and deactivates the other. It then sizes each
  /// grid's cells so its children spread across the grid widget, leaving padding at both ends.
  /// </summary>
  private void SetButtonBarOrientation(ButtonBarOrientation orient)
  {
    currentOrientation = orient;

    HorizontalButtonBar.playScreenButtonsGroupGO.SetActive(currentOrientation == ButtonBarOrientation.Horizontal);
    VerticalButtonBar.playScreenButtonsGroupGO.SetActive(currentOrientation == ButtonBarOrientation.Vertical);

    // The button bar always slides from the edge of the screen
    // This requires a fresh calculation of the cell width on the UIGrid
    int horButtonCount = HorizontalButtonBar.buttonGrid.transform.childCount;
    float horUigridWidthPx = HorizontalButtonBar.buttonGrid.GetComponent<UIWidget>().width;
    // Horizontal example: a 1000 px wide grid gets 50 px padding at each end, leaving 900 px; with
    // 6 children each cell is 150 px.
    float horSidePaddinPx = horUigridWidthPx * 0.05f;
    float horAvailableWidth = horUigridWidthPx - (horSidePaddinPx * 2);
    float horButtonWidth = horAvailableWidth / horButtonCount;

    HorizontalButtonBar.buttonGrid.cellWidth = horButtonWidth;

    // The following is a workaround to force a grid reposition
    // http://forum.unity3d.com/threads/resposition-uigrid-immediatly.231134/#post-1475025
    HorizontalButtonBar.buttonGrid.enabled = true;

    int vertButtonCount = VerticalButtonBar.buttonGrid.transform.childCount;
    float vertUiGridHeightPx = VerticalButtonBar.buttonGrid.GetComponent<UIWidget>().height;
    float vertSidePadding = vertUiGridHeightPx * 0.05f * 0.2f; // For some weird reason the paddining is exaggerated in the y axis 
    // Vertical example: a 1000 px tall grid gets 1000 × 0.05 × 0.2 = 10 px padding at each end,
    // leaving 980 px; with 5 children that is 196 px, which the next step caps at 120.
    float vertAvailableHeight = vertUiGridHeightPx - (vertSidePadding * 2);
    float vertButtonHeight = vertAvailableHeight / vertButtonCount;
    // Cells are never taller than 120 units, so a short list keeps 120-unit spacing instead of
    // stretching to fill the height.
    vertButtonHeight = Mathf.Min(vertButtonHeight, 120);

    VerticalButtonBar.buttonGrid.cellHeight = vertButtonHeight;

    // The following is a workaround to force a grid reposition
    // http://forum.unity3d.com/threads/resposition-uigrid-immediatly.231134/#post-1475025
    VerticalButtonBar.buttonGrid.enabled = true;

  }

  /// <summary>
  /// Called with whether the device has a torch. If it does, both buttons show the off icon and are
  /// activated. If not, both buttons are destroyed and the grids laid out again. Either way flashOn
  /// goes back to false; the torch itself is not switched here.
  /// </summary>
  public void UpdateFlashLightSupport(bool flashLightSupported)
  {
    if(flashLightSupported)
    {
      HorizontalButtonBar.flashLightButtonSprite.spriteName = "q_light_off";
      VerticalButtonBar.flashLightButtonSprite.spriteName = "q_light_off";
      if(HorizontalButtonBar.flashLightButtonGO != null)
      {
        HorizontalButtonBar.flashLightButtonGO.SetActive(true);
      }
      if (VerticalButtonBar.flashLightButtonGO != null)
      {
        VerticalButtonBar.flashLightButtonGO.SetActive(true);
      }
    }
    else
    {
      Destroy(HorizontalButtonBar.flashLightButtonGO);
      Destroy(VerticalButtonBar.flashLightButtonGO);
      // Optimize the layout once the flash light button is removed
      SetButtonBarOrientation(currentOrientation);
    }

    flashOn = false;
  }

  /// <summary>
  /// Each frame, while the bar is out, refreshes the scale icon and checks auto-hide. It also
  /// advances the recording timer, shows the experimental button only in ShaderBasedRealtime mode
  /// and shows the locked page code.
  /// </summary>
  void Update()
  {
    if (buttonsActive)
    {
      // Zoom state can change elsewhere, so the icon is polled for as long as the bar is visible.
      UpdateScaleButton();

      if (autoHideButtonBar)
      {
        // Example: with playButtonsShowLength 5 and a last click at 10.0 s, the bar hides on the
        // first frame after 15.0 s.
        float timeActive = Time.realtimeSinceStartup - lastButtonActivationTime;
        if (timeActive > playButtonsShowLength)
        {
          SetPlayButtonsActive(false, true);
        }
      }
    }

    if(isRecording)
    {
      float recordingElapsedDuration = RealTime.time - recordingStartTime;
      // Example: 75.6 s elapsed floors to 75 s, a TimeSpan of 1 min 15 s, shown as 01:15.
      int seconds = Mathf.FloorToInt(recordingElapsedDuration);
      TimeSpan durationSpan = new TimeSpan(0, 0, seconds);
      string elapsedTimeFormatted = string.Format("{0:00}:{1:00}", durationSpan.Minutes, durationSpan.Seconds);
      videoRecordingTimeLabel.text = elapsedTimeFormatted;

      // Past 300 s the recording is stopped; isRecording is not cleared here, only by
      // NotifiyRecordingStopped.
      if (recordingElapsedDuration > MaxVideoLength)
      {
        ScreenCaptureManager.Instance.StopRecording();
        Logger.Log(this, "Stopped video recording because maximum recording time exceeded");
      }
    }

    // Check front end mode
    if(AppSettings.Instance.ExtractionMode == AppSettings.ExtractionModes.ShaderBasedRealtime)
    {
      experimentalButtonGO.SetActive(true);
    }
    else
    {
      experimentalButtonGO.SetActive(false);
    }

    // Unity's null check also treats a destroyed label as null, so this is skipped once Start has
    // removed it. The label shows the locked page code, or an empty string when no page is locked.
    if(lockedPageLabel != null)
    {
      string lockedStatus = ColARManager.Instance.LockedPage == null ? string.Empty : ColARManager.Instance.LockedPage.PageCode;
      lockedPageLabel.text = lockedStatus;
    }
  }

  /// <summary>
  /// Like most handlers, it first resets the auto-hide countdown.
  /// </summary>
  void OnFlashLightClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    ToggleFlashlight();
  }

  void ToggleFlashlight()
  {
    SetFlashLightOn(!flashOn);
  }

  /// <summary>
  /// Switches the Vuforia camera torch and sets both icons: q_light when on, q_light_off when off.
  /// </summary>
  void SetFlashLightOn(bool on)
  {
    flashOn = on;
    CameraDevice.Instance.SetFlashTorchMode(flashOn);
    HorizontalButtonBar.flashLightButtonSprite.spriteName = on ? "q_light" : "q_light_off";
    VerticalButtonBar.flashLightButtonSprite.spriteName = on ? "q_light" : "q_light_off";
  }

  void OnScreenshotClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    ScreenCaptureManager.Instance.TakeScreenshot();
  }

  /// <summary>
  /// While a recording runs, a click stops it. Otherwise the click does not start a recording; it
  /// opens the audio recording controls on both layouts.
  /// </summary>
  void OnVideoRecordClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    if(ScreenCaptureManager.Instance.videoRecorder.IsRecording)
    {
      ScreenCaptureManager.Instance.StopRecording();
    }
    else
    {
      // Show the audio recording controls
      HorizontalButtonBar.AudioRecordingControlsGO.ShowControls();
      VerticalButtonBar.AudioRecordingControlsGO.ShowControls();
    }

    Logger.Log(this, "Video recording button pressed");
  }

  void OnRefreshClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    UIController.Instance.RefreshColoring();
  }

  /// <summary>
  /// When a view other than the AR camera is shown, back disables the gyro camera and broadcasts
  /// DeactivateGyroCamera to PlayMaker FSMs; if no GyroCameraController exists, nothing happens.
  /// Only from the AR camera does it return to the home screen.
  /// </summary>
  void OnMenuReturnClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;

    if(ColARManager.Instance.CurrentViewingCamera != ColARManager.Instance.ARCamera)
    {
      GyroCameraController gyroCamera = FindObjectOfType<GyroCameraController>();
      if(gyroCamera != null)
      {
        gyroCamera.DisableGyroCamera();
        PlayMakerFSM.BroadcastEvent("DeactivateGyroCamera");
      }
    }
    else
    {
      UIController.Instance.ReturnToHomeScreen();
    }
    
  }

  void OnHelpClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    UIController.Instance.TogglePlayHelpOverlay();
    Logger.Log(this, "Help button pressed");
  }

  /// <summary>
  /// Switches the extraction mode to ShaderBased and refreshes; the mode is then no longer
  /// ShaderBasedRealtime, so Update hides this button on its next frame. It does not reset the
  /// auto-hide countdown.
  /// </summary>
  void OnExperimentalClick(GameObject sender)
  {
    AppSettings.Instance.ExtractionMode = AppSettings.ExtractionModes.ShaderBased;

    ColARManager.Instance.HandleRefresh();

    Logger.Log(this, "Extraction Mode set to Default");
  }

  /// <summary>
  /// Toggles the lock: locks onto the active page when no page is locked, otherwise unlocks.
  /// </summary>
  void OnLockPageClick(GameObject sender)
  {
    if(ColARManager.Instance.LockedPage == null)
    {
      ColARManager.Instance.LockOntoActivePage();
    }
    else
    {
      ColARManager.Instance.UnlockFromPage();
    }

    Logger.Log(this, "Lock page button pressed");
  }

  void OnScaleClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    UIController.Instance.CycleScale();
  }

  void OnPlayPauseClick(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    UIController.Instance.HandlePlayPause();
  }

  /// <summary>
  /// Flips the slid-out state, always with a tween.
  /// </summary>
  void TogglePlayScreenButtons(GameObject sender)
  {
    lastButtonActivationTime = Time.realtimeSinceStartup;
    SetPlayButtonsActive(!buttonsActive, true);
  }

  /// <summary>
  /// Hooked to OnCameraChange in Start. The refresh and scale buttons keep their sprite and
  /// collider enabled only while the AR camera is the viewing camera, so in any other view they are
  /// invisible and unclickable. Any running recording is stopped on every camera change.
  /// </summary>
  public void OnCameraChange()
  {
    bool darkCameraActive = ColARManager.Instance.CurrentViewingCamera == ColARManager.Instance.ARCamera;

    // Disable refresh when logo is on
    HorizontalButtonBar.refreshButtonGO.GetComponent<UISprite>().enabled = darkCameraActive;
    HorizontalButtonBar.refreshButtonGO.GetComponent<BoxCollider>().enabled = darkCameraActive;

    // Disable scale button when logo is on
    HorizontalButtonBar.scaleButtonGO.GetComponent<UISprite>().enabled = darkCameraActive;
    HorizontalButtonBar.scaleButtonGO.GetComponent<BoxCollider>().enabled = darkCameraActive;

    // Disable refresh when logo is on
    VerticalButtonBar.refreshButtonGO.GetComponent<UISprite>().enabled = darkCameraActive;
    VerticalButtonBar.refreshButtonGO.GetComponent<BoxCollider>().enabled = darkCameraActive;

    // Disable scale button when logo is on
    VerticalButtonBar.scaleButtonGO.GetComponent<UISprite>().enabled = darkCameraActive;
    VerticalButtonBar.scaleButtonGO.GetComponent<BoxCollider>().enabled = darkCameraActive;

    // Stop any in progress recording when the camera view changes
    if(ScreenCaptureManager.Instance.videoRecorder != null && ScreenCaptureManager.Instance.videoRecorder.IsRecording)
    {
      ScreenCaptureManager.Instance.StopRecording();
    }
  }

  /// <summary>
  /// Slides both play-screen groups out (ac true) or back to zero (ac false). The move is tweened
  /// over 0.3 s when smooth is set and instant otherwise. Hiding also hides the audio controls, and
  /// the new state is always reported to UIController.
  /// </summary>
  public void SetPlayButtonsActive(bool ac, bool smooth)
  {
    buttonsActive = ac;

    // Make sure controls on the audio slider are hidden if button bar
    // ends up hidden
    if (!buttonsActive && HorizontalButtonBar.AudioRecordingControlsGO != null)
    {
      HorizontalButtonBar.AudioRecordingControlsGO.HideControls();
    }
    if (!buttonsActive && VerticalButtonBar.AudioRecordingControlsGO != null)
    {
      VerticalButtonBar.AudioRecordingControlsGO.HideControls();
    }

    float animation_length = 0.3f; // s
    Rect safeArea = Screen.safeArea;
    float screenPixelWidth = Screen.width;
    float screenPixelHeight = Screen.height;
    // The slide distance is 80 units plus the safe-area inset converted to UI units. Example: a
    // 102 px inset on a 2436 px tall screen with a 1334-unit widget gives 80 + 1334 × 102 / 2436 ≈
    // 135.9 units up. The vertical group moves left, hence the minus sign.
    float HorSpacing = 80f + fullScreenUIWidget.height * (safeArea.y / screenPixelHeight);
    float VerSpacing = -(80f + fullScreenUIWidget.width * (safeArea.x / screenPixelWidth));
    if (smooth)
    {
      TweenPosition twPos = TweenPosition.Begin(HorizontalButtonBar.playScreenButtonsGroupGO, animation_length, new Vector3(0, buttonsActive ? HorSpacing : 0, 0));
      twPos.method = UITweener.Method.EaseInOut;

      TweenPosition twPos2 = TweenPosition.Begin(VerticalButtonBar.playScreenButtonsGroupGO, animation_length, new Vector3(buttonsActive ? VerSpacing : 0, 0, 0));
      twPos2.method = UITweener.Method.EaseInOut;
    }
    else
    {
      HorizontalButtonBar.playScreenButtonsGroupGO.transform.localPosition = new Vector3(0, buttonsActive ? HorSpacing : 0, 0);
      VerticalButtonBar.playScreenButtonsGroupGO.transform.localPosition = new Vector3(buttonsActive ? VerSpacing : 0, 0, 0);
    }

    UIController.Instance.NotifyButtonBarChange(buttonsActive);
  }

  /// <summary>
  /// Hides both play-screen groups and the back, help and language buttons; the experimental, lock
  /// and save buttons are left as they are.
  /// </summary>
  public void ConfigureForVRMode()
  {
    // Disable all the non‐VR buttons in the middle band
    NGUITools.SetActive(HorizontalButtonBar.playScreenButtonsGroupGO, false);
    NGUITools.SetActive(VerticalButtonBar.playScreenButtonsGroupGO, false);

    NGUITools.SetActive(backButtonAlwaysOnGO, false);
    NGUITools.SetActive(helpButtonGO, false);
    NGUITools.SetActive(languageButtonGO, false);

  }

  /// <summary>
  /// Reverses ConfigureForVRMode by activating both play-screen groups and the back, help and
  /// language buttons.
  /// </summary>
  public void ConfigureForARMode()
  {
    // Make all the non-VR buttons in the middle band visible
    NGUITools.SetActive(HorizontalButtonBar.playScreenButtonsGroupGO, true);
    NGUITools.SetActive(VerticalButtonBar.playScreenButtonsGroupGO, true);

    // The only buttons that are immediately visible are the back and help
    NGUITools.SetActive(backButtonAlwaysOnGO, true);
    NGUITools.SetActive(helpButtonGO, true);
    NGUITools.SetActive(languageButtonGO, true);
  }

  /// <summary>
  /// A paused state shows the play icon; a running state shows the pause icon.
  /// </summary>
  public void UpdatePlayButton()
  {
    HorizontalButtonBar.playButtonSprite.spriteName = UIController.Instance.timePaused ? "q_play" : "q_pause";
    VerticalButtonBar.playButtonSprite.spriteName = UIController.Instance.timePaused ? "q_play" : "q_pause";
  }

  /// <summary>
  /// A zoomed-in active page shows the zoom-out icon; with no active page, the zoom-in icon is
  /// shown.
  /// </summary>
  public void UpdateScaleButton()
  {
    bool sprite_zoom_in = false;
    if (ColARManager.Instance.ActivePage != null)
    {
      sprite_zoom_in = ColARManager.Instance.ActivePage.ZoomedIn;
    }
    HorizontalButtonBar.scaleButtonSprite.spriteName = sprite_zoom_in ? "q_zoom_out" : "q_zoom_in";
    VerticalButtonBar.scaleButtonSprite.spriteName = sprite_zoom_in ? "q_zoom_out" : "q_zoom_in";
  }

  /// <summary>
  /// Tweens the always-visible buttons to q, and the play-screen buttons to q combined with an
  /// extra buttonAngle rotation about Z. The record and flashlight buttons may have been destroyed
  /// or set to null, so they are checked first.
  /// </summary>
  public void HandleOrientationChange(Quaternion q, float duration)
  {
    // With the exception of the middle band group, rotate all other elements
    TweenRotationNearest.Begin(helpButtonGO, duration, q);
    TweenRotationNearest.Begin(backButtonAlwaysOnGO, duration, q);
    TweenRotationNearest.Begin(languageButtonGO, duration, q);
    TweenRotationNearest.Begin(experimentalButtonGO, duration, q);

    // Play screen buttons need a special addition angle
    q = q * Quaternion.Euler(0, 0, buttonAngle);

    TweenRotationNearest.Begin(HorizontalButtonBar.playButtonGO, duration, q);
    TweenRotationNearest.Begin(HorizontalButtonBar.screenshotButtonGO, duration, q);
    TweenRotationNearest.Begin(HorizontalButtonBar.refreshButtonGO, duration, q);
    TweenRotationNearest.Begin(HorizontalButtonBar.scaleButtonGO, duration, q);

    TweenRotationNearest.Begin(VerticalButtonBar.playButtonGO, duration, q);
    TweenRotationNearest.Begin(VerticalButtonBar.screenshotButtonGO, duration, q);
    TweenRotationNearest.Begin(VerticalButtonBar.refreshButtonGO, duration, q);
    TweenRotationNearest.Begin(VerticalButtonBar.scaleButtonGO, duration, q);

    if (HorizontalButtonBar.videoRecordButtonGO != null)
    {
      TweenRotationNearest.Begin(HorizontalButtonBar.videoRecordButtonGO, duration, q);
    }
    if (VerticalButtonBar.videoRecordButtonGO != null)
    {
      TweenRotationNearest.Begin(VerticalButtonBar.videoRecordButtonGO, duration, q);
    }

    if (HorizontalButtonBar.flashLightButtonGO != null)
    {
      TweenRotationNearest.Begin(HorizontalButtonBar.flashLightButtonGO, duration, q);
    }
    if (VerticalButtonBar.flashLightButtonGO != null)
    {
      TweenRotationNearest.Begin(VerticalButtonBar.flashLightButtonGO, duration, q);
    }
  }

  /// <summary>
  /// Acts only when a page is active. Locking fixes the page's scale and greys out and disables
  /// both scale buttons. Unlocking only restores the buttons and does not touch the page.
  /// </summary>
  public void SetScaleLocked(bool locked)
  {
    ColARTarget activePage = ColARManager.Instance.ActivePage;

    if (activePage != null)
    {
      if (locked)
      {
        // Locks the page to its current scale
        activePage.LockScale();
      }

      HorizontalButtonBar.scaleButtonSprite.color = locked ? Color.grey : Color.white;
      HorizontalButtonBar.scaleButtonGO.GetComponent<Collider>().enabled = !locked;
      VerticalButtonBar.scaleButtonSprite.color = locked ? Color.grey : Color.white;
      VerticalButtonBar.scaleButtonGO.GetComponent<Collider>().enabled = !locked;

      Logger.Log(this, "Scale locked: " + locked);
    }
  }

  /// <summary>
  /// Marks recording as running, switches both record icons to the stop icon, starts the blinking
  /// light and shows the indicator.
  /// </summary>
  public void NotifyRecordingStarted()
  {
    isRecording = true;
    recordingStartTime = RealTime.time;

    HorizontalButtonBar.videoRecordingSprite.spriteName = "q_video_stop";
    VerticalButtonBar.videoRecordingSprite.spriteName = "q_video_stop";

    StartCoroutine(RecordingLightFlash());

    NGUITools.SetActive(videoRecordingIndicatorGO, true);
  }

  /// <summary>
  /// From the recording request until the stop, both record buttons are unclickable and half
  /// transparent; NotifiyRecordingStopped restores them.
  /// </summary>
  public void NotifyRecordingPending()
  {
    HorizontalButtonBar.videoRecordButtonGO.GetComponent<Collider>().enabled = false;
    VerticalButtonBar.videoRecordButtonGO.GetComponent<Collider>().enabled = false;
    HorizontalButtonBar.videoRecordingSprite.alpha = 0.5f;
    VerticalButtonBar.videoRecordingSprite.alpha = 0.5f;
  }

  /// <summary>
  /// Resets all recording UI; clearing isRecording also ends the timer in Update and the blink
  /// loop.
  /// </summary>
  public void NotifiyRecordingStopped()
  {
    isRecording = false;
    HorizontalButtonBar.videoRecordingSprite.spriteName = "q_video";
    VerticalButtonBar.videoRecordingSprite.spriteName = "q_video";

    HorizontalButtonBar.videoRecordButtonGO.GetComponent<Collider>().enabled = true;
    VerticalButtonBar.videoRecordButtonGO.GetComponent<Collider>().enabled = true;
    HorizontalButtonBar.videoRecordingSprite.alpha = 1f;
    VerticalButtonBar.videoRecordingSprite.alpha = 1f;
    NGUITools.SetActive(videoRecordingIndicatorGO, false);
  }

  /// <summary>
  /// Blinks the light 0.5 s on and 0.5 s off. The loop checks isRecording only between waits, so it
  /// ends at the first check after the flag is cleared.
  /// </summary>
  IEnumerator RecordingLightFlash()
  {
    // State of the light flash is on or off
    bool on = true;
    while (isRecording)
    {
      videoRecordingLightSprite.alpha = on ? 1 : 0;
      yield return new WaitForSeconds(0.5f);

      on = !on;
    }
  }

  /// <summary>
  /// Blocks repeat screenshots until NotifyScreenshotProcessStopped turns the colliders back on and
  /// restores full opacity.
  /// </summary>
  public void NotifyScreenshotProcessStarted()
  {
    // Disable until screen shot is confirmed complete using a coroutine
    HorizontalButtonBar.screenshotButtonGO.GetComponent<Collider>().enabled = false;
    VerticalButtonBar.screenshotButtonGO.GetComponent<Collider>().enabled = false;

    // Display transparent white to indicate screenshot is saving
    HorizontalButtonBar.screenshotButtonSprite.alpha = 0.5f;
    VerticalButtonBar.screenshotButtonSprite.alpha = 0.5f;
  }
  public void NotifyScreenshotProcessStopped()
  {
    HorizontalButtonBar.screenshotButtonGO.GetComponent<Collider>().enabled = true;
    VerticalButtonBar.screenshotButtonGO.GetComponent<Collider>().enabled = true;

    HorizontalButtonBar.screenshotButtonSprite.alpha = 1;
    VerticalButtonBar.screenshotButtonSprite.alpha = 1;
  }

}
