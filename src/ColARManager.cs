/*
 * Keeps a registry of page targets keyed by page code, picks one active page on a polling loop,
 * and drives the Vuforia AR camera between AR and VR modes, front and back direction and
 * background mirroring. Start fixes the viewing camera, reads the current mirroring and launches
 * PageChecker, which every 0.1 s expires idle scenes and then chooses the active page. Pages enter
 * and leave through RegisterPage and DeregisterPage, while scenes report through NotifySceneStart
 * and NotifySceneEnd. Locking onto a page saves camera state, switches to VR and loads that page's
 * VR content, and unlocking undoes these steps in reverse. Most state changes are announced
 * through the events declared below.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vuforia;

/// <summary>
/// Awake reads VideoFrameAccess from this same GameObject, and the attribute makes Unity add that
/// component if it is missing.
/// </summary>
[RequireComponent(typeof(VideoFrameAccess))]
public class ColARManager : MonoBehaviour {

	//=======================================================================//
	//======= DATA MEMBERS
	//=======================================================================//
	//
	public delegate void ActivePageChangeHandler(ColARTarget page);
	public delegate void SceneStartedHandler(ColARTarget page);
	public delegate void SceneEndedHandler(ColARTarget page);
	public delegate void CameraPostRenderHandler();
	public delegate void ChangeCameraDirectionCallback();
	public delegate void CurrentCameraChangeHandler();
	public delegate void PageRegistrationHandler(ColARTarget page);
	public delegate void PageDeregistrationHandler(ColARTarget page);
	public delegate void RenderTexturePreChangeHandler();
	public delegate void ActivePageGeneratedHandler(ColARTarget page);
	public delegate void CameraSettingsChangedEvent(CameraDevice.CameraDirection cameraDirection, VuforiaRenderer.VideoBackgroundReflection cameraMirrored);

	/// <summary>
	/// Every event starts with an empty handler, so it can be raised without a null check even when
	/// nobody has subscribed.
	/// </summary>
	public event CameraSettingsChangedEvent OnCameraSettingsChanged = delegate { };

	private static ColARManager instance = null;
	/// <summary>
	/// Found lazily with a scene search on first access, because the field is not assigned anywhere
	/// else in this class; gives null if no ColARManager exists in the scene.
	/// </summary>
	public static ColARManager Instance { get { if (instance == null) instance = FindObjectOfType<ColARManager>(); return instance; } }

	public Material CueMaterial;
	public Material MaskMaterial;
	public ShaderExtractor ShaderExtractor;

	// Camera Settings relevant data -
	CameraDevice.CameraDirection cameraDirection = CameraDevice.CameraDirection.CAMERA_BACK;
	public CameraDevice.CameraDirection CameraDirection { get { return cameraDirection; } }
	protected VuforiaRenderer.VideoBackgroundReflection cameraMirrored;
	public VuforiaRenderer.VideoBackgroundReflection BGReflection { get { return cameraMirrored; } }
	/// <summary>
	/// ON gives true and OFF gives false. DEFAULT leaves the choice to the camera: true only for
	/// the front camera.
	/// </summary>
	public bool CameraMirrored {
		get {
			if (cameraMirrored == VuforiaRenderer.VideoBackgroundReflection.ON)
				return true;
			else if (cameraMirrored == VuforiaRenderer.VideoBackgroundReflection.OFF)
				return false;
			else
				return cameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT;
		}
	}

	public Camera CurrentViewingCamera { get; private set; }
	/// <summary>
	/// Each access searches the VuforiaBehaviour's children for a Camera, caching the behaviour as
	/// a side effect; gives null when no VuforiaBehaviour is in the scene.
	/// </summary>
	public Camera ARCamera { 
		get {
            if (vuforiaBehaviour == null) { vuforiaBehaviour = FindObjectOfType<VuforiaBehaviour>(); }

			if (vuforiaBehaviour != null) { 
				return vuforiaBehaviour.GetComponentInChildren<Camera>();
			}
			return null;
		} 
	}
	public VideoFrameAccess VideoFrame { get; private set; }
	private GameObject backgroundPlane;
	/// <summary>
	/// Cached after the first lookup, and cleared whenever vuforiaBehaviour is null; this getter
	/// does not search for the behaviour itself.
	/// </summary>
	public GameObject BackgroundPlane {
		get {
            if (vuforiaBehaviour != null) { 
				if (backgroundPlane == null) { 
					backgroundPlane = vuforiaBehaviour.GetComponentInChildren<BackgroundPlaneBehaviour>().gameObject;
				}
			} else {
				backgroundPlane = null;
			}
			return backgroundPlane;
		} 
	}

	// For saving the state of camera when entering VR mode.
	private Matrix4x4 storedProjectionMatrix;
	/// <summary>
	/// Only the projection matrix is copied from the camera; position, rotation and scale are set
	/// to fixed identity values, so returning to AR puts the camera transform back at identity.
	/// </summary>
	private Vector3 storedPosition;
	private Quaternion storedRotation;
	private Vector3 storedScale;
	private bool inVR;
	/// <summary>
	/// Snapshot taken when the app pauses and written back two frames after it resumes.
	/// </summary>
	private Matrix4x4 projectionMatrixOnPause;
	private Vector3 cameraPositionOnPause;
	private Quaternion cameraOrientationOnPause;

	private GameObject currentVRUI;
	private GameObject currentVRScene;

	/// <summary>
	/// One target per page code; RegisterPage replaces an earlier target that has the same code.
	/// </summary>
	public Dictionary<string, ColARTarget> pages = new Dictionary<string, ColARTarget>();
	public ColARTarget ActivePage { get; private set; }

	/// <summary>
	/// Scenes that are currently running; NotifySceneStart clears it before adding, so it normally
	/// holds at most one.
	/// </summary>
	private List<ColARTarget> ActivePageScenes = new List<ColARTarget>();

	public VuforiaBehaviour vuforiaBehaviour { get; private set; }

	/// <summary>
	/// The inVR guard keeps a second call from overwriting the saved AR projection with the VR one.
	/// </summary>
	void ConfigureCameraForVR() {
		if (inVR) {
			return;
		}

		inVR = true;

		storedProjectionMatrix = ARCamera.projectionMatrix;
		storedPosition = Vector3.zero;
		storedRotation = Quaternion.Euler(0f, 0f, 0f);
		storedScale = Vector3.one;

		ApplyVRCameraSettings();
	}
	void ApplyVRCameraSettings() {
		// Need to reset the projection matrix to get it out of oblique mode
		// which has issues when used with VR.
		ARCamera.ResetProjectionMatrix();

		// Vertical field of view in degrees, which Unity applies by rebuilding the projection
		// after the reset above.
		ARCamera.fieldOfView = 20;

		ARCamera.transform.localPosition = Vector3.zero;
		// Aims the camera at world point (0,0,1) with world up as Y.
		ARCamera.transform.LookAt (new Vector3(0, 0, 1), new Vector3(0, 1, 0));
	}
	void ConfigureCameraForAR() {
		ARCamera.projectionMatrix = storedProjectionMatrix;
		ARCamera.transform.localPosition = storedPosition;
		ARCamera.transform.localRotation = storedRotation;
		ARCamera.transform.localScale = storedScale;

		inVR = false;
	}
	/// <summary>
	/// On resume the camera state is written back only after two end-of-frame waits, so it is
	/// applied after the first frames have rendered.
	/// </summary>
	private IEnumerator OnApplicationPause(bool pauseStatus) {
		// On pause, store the state of the AR camera
		if (pauseStatus) {
			projectionMatrixOnPause = ARCamera.projectionMatrix;
			cameraPositionOnPause = ARCamera.transform.localPosition;
			cameraOrientationOnPause = ARCamera.transform.localRotation;

		} else { // On un-pausing, wait two frames then re-configure the AR camera.
			yield return new WaitForEndOfFrame ();
			yield return new WaitForEndOfFrame ();

			ARCamera.projectionMatrix = projectionMatrixOnPause;
			ARCamera.transform.localPosition = cameraPositionOnPause;
			ARCamera.transform.localRotation = cameraOrientationOnPause;
		}

		yield break;
	}

	public ColARTarget LockedPage { get; private set; }
	public void LockOntoPage(ColARTarget page) {
		StartCoroutine (LockOntoPageCo (page));
	}
	/// <summary>
	/// A null page only clears LockedPage. Otherwise the order is: hide the tracked page, switch
	/// the UI to VR, save the camera and apply VR settings, wait one frame, show the loading
	/// screen, then load the content.
	/// </summary>
	private IEnumerator LockOntoPageCo(ColARTarget page) {
		LockedPage = page;
		if (LockedPage != null) {
			LockedPage.gameObject.SetActive (false);
			UIController.Instance.SetPlayMode (UIController.PlayMode.VR);
			ConfigureCameraForVR ();

			yield return new WaitForEndOfFrame ();

			yield return StartCoroutine (UIController.Instance.ShowVRLoadingScreen ());

			// Looked up by name, so a GameObject called "VR Holder" must exist in the scene.
			var holder = GameObject.Find ("VR Holder");

			// Load the VR content from Page
			ContentManager.Instance.LoadVRSceneContent (LockedPage.page, 
				(vrSceneGO, vrSceneUI) => { 
					// If either object fails to load, nothing is parented, but the loading screen
					// is still hidden.
					if (vrSceneGO != null && vrSceneUI != null) { 
						currentVRScene = vrSceneGO;
						currentVRUI = vrSceneUI;

						currentVRUI.transform.parent = GameObject.Find("Panel: Page VR UI Holder").transform;
						currentVRUI.transform.localPosition = Vector3.zero;
						currentVRUI.transform.localRotation = Quaternion.identity;
						currentVRUI.transform.localScale = Vector3.one;

                        currentVRScene.transform.parent = holder.transform;
						currentVRScene.transform.localPosition = Vector3.zero;
						currentVRScene.transform.localRotation = Quaternion.identity;
						currentVRScene.transform.localScale = Vector3.one;
                    }
					UIController.Instance.HideVRLoadingScreen(); 
				}); 
		}
	}

	public void LockOntoActivePage() {
		LockOntoPage (ActivePage);
	}

	public void UnlockFromPage() {
		StartCoroutine(UnlockFromPageCo());
	}
	/// <summary>
	/// Expects LockedPage to be set, because its first line reads LockedPage.gameObject.
	/// </summary>
	private IEnumerator UnlockFromPageCo() {
		LockedPage.gameObject.SetActive (true);
		LockedPage.Forget ();
		LockedPage = null;
		ContentManager.Instance.ReleaseVRContent(currentVRScene, currentVRUI);

        Destroy(currentVRScene);
        currentVRScene = null;

		Destroy(currentVRUI);
		currentVRUI = null;

		yield return new WaitForEndOfFrame ();
		var holder = GameObject.Find ("VR Holder");
		// Unity's Destroy takes effect at the end of the frame, so the holders are emptied one
		// frame later to remove anything else that was left under them.
		Utility.DestroyAllChildren (holder.transform);

		var uiHolder = GameObject.Find("Panel: Page VR UI Holder");
		Utility.DestroyAllChildren (uiHolder.transform);

        // Clearing the active page lets the next CheckActivePage choose from the pages that are
        // tracked at that moment.
        SetActivePage (null);

		yield return new WaitForEndOfFrame ();
		// The AR camera is restored one more frame later, after the VR objects are gone.
		ConfigureCameraForAR ();
		UIController.Instance.SetPlayMode (UIController.PlayMode.AR);
	}

	public event ActivePageChangeHandler OnActivePageChanged = delegate { };
	public event ActivePageGeneratedHandler OnActivePageGenerated = delegate { };

	public event SceneStartedHandler OnSceneStarted = delegate { };
	public event SceneStartedHandler OnSceneEnded = delegate { };

	public event CameraPostRenderHandler OnCameraPostRender = delegate { };

	public event CurrentCameraChangeHandler OnCameraChange = delegate { };

	public event PageRegistrationHandler OnPageRegistered = delegate { };
	public event PageDeregistrationHandler OnPageDeregistered = delegate { };

	public event RenderTexturePreChangeHandler OnRenderTexturePreChange = delegate { };
	//=======================================================================//

	//
	//=======================================================================//
	//======= MonoBehaviour INTERFACE
	//=======================================================================//
	//
	void Awake() {
		VideoFrame = GetComponent<VideoFrameAccess>();
		if (VideoFrame == null) {
			Logger.LogError(this, "Could not locate Video Frame Access object");
		}
		if (vuforiaBehaviour == null) {
			vuforiaBehaviour = FindObjectOfType<VuforiaBehaviour> ();
        }
        // Logs network and proxy settings at startup; this does not affect the camera or page
        // logic.
        NetworkSettings.Instance.LogNetworkConnection();
        NetworkSettings.Instance.LogProxySettings();
    }
	//
	void Start() {

		// The camera clears to a solid color.
		ARCamera.clearFlags = CameraClearFlags.SolidColor;
		setCurrentCamera(ARCamera);

        var cameraConfig = VuforiaRenderer.Instance.GetVideoBackgroundConfig();
        // Seeds the local mirroring state from Vuforia's current background config, so that
        // MirrorCamera starts cycling from the real value.
        cameraMirrored = cameraConfig.reflection;

        StartCoroutine(PageChecker());
    }

    public void OnEnable() {
        // Camera.onPostRender is a static Unity callback, so the handler is added and removed
        // together with the component's enabled state.
        Camera.onPostRender += PostRenderHandler;
    }
    public void OnDisable() {
        Camera.onPostRender -= PostRenderHandler;
    }
    //
    private IEnumerator PageChecker() {
		SetActivePage (null); // Start page as null
		// The loop ends once the component is disabled, and OnEnable does not start it again.
		while (enabled) {
			CheckActiveScenes ();
			CheckActivePage ();

			float t = RealTime.time;
			// Yields frame by frame until 0.1 s of RealTime.time has passed; at 60 fps that is
			// about six frames per check.
			while (RealTime.time - t < 0.1f) {
				yield return new WaitForEndOfFrame ();
			}
		}
	}
	//
	public void RegisterPage(ColARTarget target) {
		if (target == null) {
			return;
		}

		// A repeated code removes the old target first, so the Add below cannot throw on a
		// duplicate key. For example, code "A" registered by pack P1 and then by pack P2 leaves
		// only P2's target.
		if (pages.ContainsKey (target.PageCode)) {
			// Building this message reads page.ownerPack.code on both targets.
			Logger.LogWarning (this, "Page: " + target.PageCode + " was already registered with a different page pack. Deregistering old page (Existing Pack: " + pages [target.PageCode].page.ownerPack.code + " New Pack: " + target.page.ownerPack.code + ")");
			DeregisterPage (pages [target.PageCode]);
		}

		pages.Add (target.PageCode, target);

		Logger.Log (this, "Registered page: " + target.PageCode + ". Pages: " + pages.Count);

		OnPageRegistered(target);
	}
	//
	public void DeregisterPage(ColARTarget target) {
		// Null is ignored. The target is forgotten only if it is the active page or has a running
		// scene, and the event fires even if its code was not registered.
		if (target == null) {
			return;
		}

		if (pages.ContainsKey (target.PageCode)) {
			pages.Remove (target.PageCode);
		}

		if (ActivePage == target) {
			target.Forget ();
			SetActivePage (null);
		}

		if (ActivePageScenes.Contains (target)) {
			target.Forget ();
			ActivePageScenes.Remove (target);
		}

		Logger.Log (this, "Deregistered page: " + target.PageCode + ". Pages: " + pages.Count);

		OnPageDeregistered (target);
	}
	//
	public ColARTarget FindPageByCode(string code) {
		ColARTarget p = null;
		// Gives null when the code is absent; a null code makes Dictionary throw
		// ArgumentNullException.
		pages.TryGetValue (code, out p);

		return p;
	}

	protected void SetActivePage(ColARTarget target) {
		// Raises OnActivePageChanged only when the value actually changes, so setting the same
		// page again does nothing.
		if (target != ActivePage) {
			ActivePage = target;
			OnActivePageChanged (ActivePage);
		}
	}

	/// <summary>
	/// Turning tracking on registers the frame format again and triggers autofocus.
	/// resetShaderExtractor lets ChangeCameraDirection cycle tracking without creating or
	/// destroying the extraction render texture.
	/// </summary>
	public void SetTrackingEnabled(bool e, bool resetShaderExtractor = true) {
        if (vuforiaBehaviour == null) {
            vuforiaBehaviour = FindObjectOfType<VuforiaBehaviour>();
        }

        if (vuforiaBehaviour != null) { 
			vuforiaBehaviour.enabled = e;
		}

		if (e) {
			VideoFrame.RegisterFormat ();
			VideoFrame.TriggerAutoFocus ();
		}

		if (resetShaderExtractor) {
			// refresh extractor
			if (e) {
				// The render texture is created only when the settings ask for shader-based
				// extraction, but it is destroyed whenever tracking is turned off.
				if (AppSettings.Instance.ExtractionUsesShader ()) {
                    int resolution = Utility.GetRTTShaderSize();
                    ShaderExtractor.CreateRenderTexture (resolution);
				}
			} else {
				ShaderExtractor.DestroyRenderTexture ();
			}
		}
	}

	public void PreChangeRenderTexture() {
		OnRenderTexturePreChange ();
	}
	
	public void DisableCamera() {
		StartCoroutine (DisableCameraAfterDelay ());
	}
	/// <summary>
	/// A front camera is first switched back to the rear one; after two more frames the AR camera
	/// component is disabled.
	/// </summary>
	private IEnumerator DisableCameraAfterDelay() {
		// Switch back to the rear camera before turning the camera off.
		if (cameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT) {
			yield return StartCoroutine (ChangeCameraDirection (CameraDevice.CameraDirection.CAMERA_BACK, null));
		}

		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		Instance.ARCamera.enabled = false;
	}

	public bool GetTrackingEnabled() {
        if (vuforiaBehaviour == null) {
            vuforiaBehaviour = FindObjectOfType<VuforiaBehaviour>();
        }

        if (vuforiaBehaviour == null) {
			return false;
		}
		return vuforiaBehaviour.enabled;
	}

	public Vector3 GetARCameraPositionRelativeToPage(ColARPage page) {
		// A world-space offset between the camera and the page's trackable; it is not rotated into
		// the page's own frame.
		return (ARCamera.transform.position - page.PageTrackableBehaviour.transform.position);
	}

	public void OnPageGenerated(ColARTarget page) {
		OnActivePageGenerated (page);

		// Subscribers run first, and only then is the owning pack marked as viewed.
		page.page.ownerPack.HasBeenViewed = true;
	}

	//
	//========================= PRIVATE MEMBERS


	//
	private void CheckActiveScenes() {
		List<ColARTarget> remove = new List<ColARTarget> ();
		foreach (ColARTarget s in ActivePageScenes) {
			// A scene expires after timeTillResetInactivePage of inactivity unless it is pinned,
			// locked, kept on the page or holding tracking.
			if (s.TimeSinceLastActive ()> AppSettings.Instance.timeTillResetInactivePage && !s.isPinned && LockedPage != s && !s.remainOnPage && !s.lockPageTracking) {
				remove.Add (s);
			}
		}
		// Forget is called after the scan, so anything it removes from ActivePageScenes does not
		// disturb the enumeration.
		foreach (ColARTarget s in remove) {
			s.Forget ();
		}
	}
	//
	private void CheckActivePage() {

		// The order of precedence is: a locked page always wins; an active page with remainOnPage
		// or lockPageTracking is kept; otherwise the first tracked page in dictionary order is
		// chosen. Only when no page is tracked does the idle timeout below apply.
		if (LockedPage == null) {
			if (ActivePage != null) {
				if (ActivePage.remainOnPage || ActivePage.lockPageTracking) {
					return;
				}
			}
			var newPage = pages.Values.FirstOrDefault (p => p.PageTracked);
			if (newPage != null) {
				SetActivePage (newPage);
				return;
			}
		} else {
			SetActivePage (LockedPage);
			return;
		}

		// If the timeout is 5 s and the active, unpinned page was last seen 6 s ago, it is
		// forgotten and the active page becomes null.
		if (ActivePage != null && ActivePage.TimeSinceLastActive () > AppSettings.Instance.timeTillResetInactivePage && !ActivePage.isPinned) {
			ActivePage.Forget ();
			SetActivePage (null);
		}
	}

	public void NotifySceneEnd(ColARTarget page) {
		ActivePageScenes.Remove (page);
		OnSceneEnded (page);
	}
	public void NotifySceneStart(ColARTarget page) {
		// A scene that starts outside the Play screen is forgotten at once and is never listed.
		if (UIController.Instance.GetCurrentScreen () != UIController.UIScreenID.Play) {
			page.Forget ();
			return;
		}

		// The loop expects Forget to remove the first entry from ActivePageScenes, since nothing
		// inside the loop removes it.
		while (ActivePageScenes.Count() > 0) {
			ActivePageScenes[0].Forget (); // Clean up scenes from other pages
		}
		ActivePageScenes.Add (page);
		OnSceneStarted (page);
	}

	public void PostRenderHandler(Camera cam) {
		// Post-render callbacks from other cameras are ignored.
		if (cam == ARCamera) {
			OnCameraPostRender ();
		}
	}

	public void HandleRefresh() {
		if (ActivePage != null) {
			ActivePage.Forget ();
		}
	}

    //
    public int TotalActiveTrackables() {
        // Gives -1 when no ObjectTracker exists; otherwise counts the trackables in all active
        // datasets.
        var objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        if (objectTracker == null) {
            Logger.Log(this, "Could not compute total active trackables. Null tracker.");
            return -1;
        }

        var dataSets = objectTracker.GetActiveDataSets();
        int total = 0;
        foreach (var dataSet in dataSets) {
            foreach (var trackable in dataSet.GetTrackables()) {
                total++;
            }
        }
        Logger.Log(this, "Number of active trackables: " + total);
        return total;
    }

	public void setCurrentCamera(Camera c) {
		// OnCameraChange fires only when a different camera is set.
		if (CurrentViewingCamera != c) {
			CurrentViewingCamera = c;
			OnCameraChange ();
		}
	}

	public void ToggleCameraDirection() {
		if (cameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT) {
			SetCameraDirectionFront (false);
		} else {
			SetCameraDirectionFront (true);
		}
	}

	public void SetCameraDirectionFront(bool useFront) {
		SetCameraDirectionFront (useFront, null);
	}
	/// <summary>
	/// When the camera already faces the requested way, the callback runs at once and the camera
	/// device is not restarted.
	/// </summary>
	public void SetCameraDirectionFront(bool useFront, ChangeCameraDirectionCallback callback) {
		if (useFront && cameraDirection != CameraDevice.CameraDirection.CAMERA_FRONT) {
			StartCoroutine(ChangeCameraDirection (CameraDevice.CameraDirection.CAMERA_FRONT, callback));
		} else if (!useFront && cameraDirection == CameraDevice.CameraDirection.CAMERA_FRONT) {
			StartCoroutine(ChangeCameraDirection (CameraDevice.CameraDirection.CAMERA_BACK, callback));
		} else if (callback != null) {
			callback ();
		}
	}
	/// <summary>
	/// Stops, deinitializes, initializes in the new direction and restarts the camera device, with
	/// two frames between steps. On any failure the callback still runs and cameraDirection stays
	/// unchanged.
	/// </summary>
	private IEnumerator ChangeCameraDirection(CameraDevice.CameraDirection direction, ChangeCameraDirectionCallback callback) {
		if (ActivePage != null) {
			// The active page is forgotten unless it is pinned, holds tracking or is kept on the
			// page.
			if (!ActivePage.isPinned && !ActivePage.lockPageTracking && !ActivePage.remainOnPage) {
                Debug.LogWarning("Forgetting Page");
				ActivePage.Forget ();
			}
		}

		if (!CameraDevice.Instance.Stop ()) {
			Debug.LogError ("Could not stop video device");
			if (callback != null) {
				callback ();
			}
			yield break;
		}
		if (!CameraDevice.Instance.Deinit ()) {
			Debug.LogError ("Could not deinit video device");
			if (callback != null) {
				callback ();
			}
			yield break;
		}

		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		if (!CameraDevice.Instance.Init (direction)) {
			Debug.LogError ("Could not init video device");
			if (callback != null) {
				callback ();
			}
			yield break;
		}

		var config = VuforiaRenderer.Instance.GetVideoBackgroundConfig();
        // Each direction change resets mirroring to DEFAULT, so the default reflection applies to
        // the new camera.
        config.reflection = VuforiaRenderer.VideoBackgroundReflection.DEFAULT;
        VuforiaRenderer.Instance.SetVideoBackgroundConfig(config);

		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		if (!CameraDevice.Instance.Start ()) {
			Debug.LogError ("Could not start video device");
			if (callback != null) {
				callback ();
			}
			yield break;
		} 

		// Tracking is switched off for one frame and then on again, leaving the extraction render
		// texture alone.
		SetTrackingEnabled (false, false);
		yield return new WaitForEndOfFrame ();
		SetTrackingEnabled (true, false);

		cameraDirection = direction;

        cameraMirrored = VuforiaRenderer.VideoBackgroundReflection.DEFAULT;
        cameraDirection = direction;

		VideoFrame.RegisterFormat ();

        // An active pin is released and set again for the new camera.
        if (PinningManager.Instance != null && PinningManager.Instance.isPinned) {
			PinningManager.Instance.UnPin ();
			PinningManager.Instance.Pin (false);
		}

		// Only the back camera resets culling here; switching to the front camera leaves
		// ReverseCulling as it was.
		if (cameraDirection == CameraDevice.CameraDirection.CAMERA_BACK) {
			ReverseCullingDirection.Instance.ReverseCulling = false;
		}

		PlayMakerFSM.BroadcastEvent("CameraDirectionChanged");

		if (callback != null) {
			callback ();
		}

		OnCameraSettingsChanged (CameraDirection, BGReflection);
	}

	public void MirrorCamera() {
		// Cycles DEFAULT, then OFF, then ON, then back to DEFAULT; each step restarts the camera
		// through SetMirror.
		if (cameraMirrored == VuforiaRenderer.VideoBackgroundReflection.DEFAULT) {
			cameraMirrored = VuforiaRenderer.VideoBackgroundReflection.OFF;
		} else if (cameraMirrored == VuforiaRenderer.VideoBackgroundReflection.OFF) {
			cameraMirrored = VuforiaRenderer.VideoBackgroundReflection.ON;
		} else {
			cameraMirrored = VuforiaRenderer.VideoBackgroundReflection.DEFAULT;
		}

		StartCoroutine (SetMirror (cameraMirrored));
	}

	/// <summary>
	/// Restarts the camera device in its current direction with the new reflection, ignoring the
	/// device's return values. It then toggles a freshly found VuforiaBehaviour off for one frame
	/// before registering the frame format again.
	/// </summary>
	IEnumerator SetMirror(VuforiaRenderer.VideoBackgroundReflection reflect) {
		Vuforia.CameraDevice.Instance.Stop ();
		Vuforia.CameraDevice.Instance.Deinit ();
		Vuforia.CameraDevice.Instance.Init (Vuforia.CameraDevice.Instance.GetCameraDirection ());

		var config = VuforiaRenderer.Instance.GetVideoBackgroundConfig ();
		config.reflection = reflect;
		VuforiaRenderer.Instance.SetVideoBackgroundConfig (config);

		Vuforia.CameraDevice.Instance.Start ();

		VuforiaBehaviour vuforiaBehaviour = FindObjectOfType<VuforiaBehaviour> ();
		if (vuforiaBehaviour != null) {
			vuforiaBehaviour.enabled = false;
			yield return new WaitForEndOfFrame ();
			vuforiaBehaviour.enabled = true;
		}

		VideoFrame.RegisterFormat ();

		OnCameraSettingsChanged (CameraDirection, BGReflection);
    }

	public void OnPageCaptured(ColARTarget page) {
		// Ends every running scene, relying on Forget to remove each first entry as in
		// NotifySceneStart.
		while (ActivePageScenes.Count () > 0) {
			ActivePageScenes [0].Forget (); // Clean up scenes from other pages
		}
	}
}
