/*
 * Runs one printed page as a multi-sided tracked object, with one QuiverMultiPageTarget per side
 * held in Targets. Register asks ContentManager for the page layout, and Initialize then builds
 * the capture cues, resets the page and subscribes to tracking events. Tracking changes show or
 * hide renderers, colliders and cues. Grabbing a side's texture starts the scene load chain
 * StartScene, PostLoad and LoadStages, and success marks the page Generated. Forget tears the
 * scene down and resets the shared flags Generated, generating and isLoading and the timers.
 */
using UnityEngine;
using Vuforia;
using System.Collections;
using System.Collections.Generic;

public class ColARMultiPage : ColARTarget {

    /// <summary>
    /// Keyed by side and null until Initialize runs, which is why most loops check it first.
    /// </summary>
    public Dictionary<enumSides, QuiverMultiPageTarget> Targets;
    public Vector3 TargetSize;

    public MultiTargetBehaviour MultiTrackableBehaviour {
        get;
        private set;
    }
    
    /// <summary>
    /// True as soon as any side reports OK this update, and false before Targets is loaded. The
    /// setter only reassigns its own parameter, so assigning this property stores nothing.
    /// </summary>
    public override bool OKThisUpdate {
        get {
            if (Targets != null) {
                foreach (KeyValuePair<enumSides, QuiverMultiPageTarget> pair in Targets) {
                    if (pair.Value.OKThisUpdate)
                        return true;
                }

                return false;
            }
            else
                return false;
        }

        protected set {
            value = false;
        }
    }

	public enum enumSides { Top, Bottom, Left, Right, Front, Back };

    void Update()
    {
		if (Targets != null) {
			foreach (KeyValuePair<enumSides, QuiverMultiPageTarget> pair in Targets) {
                // Each side gets the same two timer fields by ref, so all sides read and advance
                // one shared pair of timers.
                pair.Value.Update(ref timeCaptureBecameOK, ref timeHasBeenOK);
			}
		}
        if (Unlocked && Generated)
        {
            UpdateScale();
        }
    }


    /// <summary>
    /// The page is stored before the load request so that GetPageInfo, PageCode and scene loading
    /// can use it once Initialize is called back.
    /// </summary>
    public void Register(Page p)
    {
        page = p;
        ContentManager.Instance.LoadMultiPageInfo(this, Initialize);
        if (ColARManager.Instance != null)
            ColARManager.Instance.RegisterPage(this);
    }

    public void Deregister()
    {
        if (ColARManager.Instance != null)
            ColARManager.Instance.DeregisterPage(this);
    }

    private void Initialize (Vector3 _TargetSize, Dictionary<enumSides, QuiverMultiPageTarget> _Targets ) 
    {
        TargetSize = _TargetSize;
        Targets = _Targets;

        // The multi-target lives on the parent object, so this component has to sit on a child of
        // the trackable.
        MultiTrackableBehaviour = transform.parent.GetComponent<MultiTargetBehaviour>();
        if (MultiTrackableBehaviour == null)
            Debug.LogError("No trackable behaviour on page");

        captureCueRootGameObject = new GameObject("Capture Cue [" + PageCode + "]");
        captureCueRootGameObject.transform.parent = transform; //this is transform of child of actual trackable
        captureCueRootGameObject.transform.localPosition = Vector3.zero;
        captureCueRootGameObject.transform.localScale = Vector3.one;

        // Each side gets its back-reference and side key before its cue is parented under the
        // shared root.
        foreach (KeyValuePair<enumSides, QuiverMultiPageTarget> pair in Targets) {
            QuiverMultiPageTarget target = pair.Value;
            target.Initialize(this, pair.Key);
            target.CreateCaptureCue(captureCueRootGameObject.transform);
        }

        SetAllCuesVisible(true);

        // Hiding and forgetting put the page into a clean, ungenerated state. Registering for
        // events last means no tracking callback reaches a half-built page.
        OnTrackingLost();
        Forget();

        MultiTrackableBehaviour.RegisterTrackableEventHandler(this);
    }

    public override void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
    {
        if (ColARManager.Instance != null)
        {
            // Only DETECTED, TRACKED and EXTENDED_TRACKED count as found, and only while the
            // manager allows tracking; any other status is handled as lost.
            if (ColARManager.Instance.GetTrackingEnabled() && (newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED))
            {
                OnTrackingFound();
            }
            else
                OnTrackingLost();
        }
        // Stored even when there is no manager, so Forget can later re-show a page that is still
        // in view.
        currentTrackingStatus = newStatus;
    }

    /// <summary>
    /// Content visibility and every side's cue visibility switch together.
    /// </summary>
    private void SetContentEnabled(bool e)
    {
        Debug.Log("Showing content for " + PageCode + ": "  + e);
        ShowHideByComponents(e);

        if (Targets != null)
        {
            foreach ( var target in Targets)
            {
                if (target.Value != null)
                    target.Value.SetCueVisible(e);
            }
        }

        if (MultiTrackableBehaviour != null)
            Debug.Log("Trackable " + MultiTrackableBehaviour.TrackableName + (e ? " found" : " lost"));
    }

    private void OnTrackingFound()
    {
        SetContentEnabled(true);

        activationTime           = Time.realtimeSinceStartup;
        Activations++;

        // sceneActivationTime moves only for generated pages, so OnTrackingLost measures scene
        // time. For example, found at 10.0 and lost at 14.5 adds 4.5 to totalActiveTimeThisPopup.
        if (Generated)
        {
            sceneActivationTime = activationTime;
        }


        PageTracked = true;

        // A one-shot flag: remainOnPage is cleared on the next find, and then the flag itself is
        // cleared.
        if (resetRemainOnPageWhenTrackingFound && remainOnPage)
        {
            remainOnPage = false;
            resetRemainOnPageWhenTrackingFound = false;
        }
    }

    private void OnTrackingLost()
    {
        // With lockPageTracking set, the content stays visible after loss, but the timing and
        // PageTracked are still updated.
        if (!lockPageTracking)
            SetContentEnabled(false);

        deactivationTime = Time.realtimeSinceStartup;
        if (PageTracked && Generated)
        {
            float delta = deactivationTime - sceneActivationTime;
            Logger.Log(this, "Page " + PageName + " was active for " + delta + " seconds");
            totalActiveTimeThisPopup += delta;
        }

        PageTracked = false;
    }

    private void ShowHideByComponents (bool e)
    {
        // Passing true includes inactive children, so content that was disabled earlier is still
        // toggled.
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers)
            r.enabled = e;

        Collider[] colliders = GetComponentsInChildren<Collider>(true);
        foreach (Collider c in colliders)
            c.enabled = e;
    }

    /// <summary>
    /// Shared with every side through Update. Forget zeroes timeHasBeenOK and restarts
    /// timeCaptureBecameOK at the current time.
    /// </summary>
    private float   timeCaptureBecameOK = 0.0f;
    private float   timeHasBeenOK       = 0.0f;

    public bool generating  = false;

    private GameObject captureCueRootGameObject = null;

    /// <summary>
    /// Set from StartScene until LoadStages finishes. While it is set, Forget does nothing.
    /// </summary>
    private bool isLoading = false;


    #region API

    public override void Forget () 
    {
        if (isLoading) return;

        if (isPinned)
            PinningManager.Instance.UnPin();

        Logger.Log(this, "Forgetting page " + PageName);

        // The analytics value is the popup's total active seconds, rounded to a whole number.
        if (Generated)
        {
            page.TimesViewed++;

            // google analytics
            AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PAGES, AnalyticsManager.GA_EV_POPUP, PageCode, Mathf.RoundToInt(totalActiveTimeThisPopup));
        }

        remainOnPage = false;
        resetRemainOnPageWhenTrackingFound = false;

        if (lockPageTracking)
            lockPageTracking = false;

        Generated = false;
        generationTime = 0f;

        generating = false;

        timeHasBeenOK           = 0.0f;
        timeCaptureBecameOK     = Time.realtimeSinceStartup;

        // Teardown order: remove the UI, unload the scene, show the cues again, then mark the page
        // lost.
        UIController.Instance.RemovePageUI(GetPageInfo());

        ResetScene();
        SetAllCuesVisible(true);

        OnTrackingLost();

        // After the reset, a page still in view on the Play screen is shown again in its fresh
        // state rather than staying hidden.
        if (UIController.Instance != null && UIController.Instance.GetCurrentScreen() == UIController.UIScreenID.Play)
        {
            if (currentTrackingStatus == TrackableBehaviour.Status.DETECTED || currentTrackingStatus == TrackableBehaviour.Status.TRACKED || currentTrackingStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                OnTrackingFound();
            }
        }


        if (Targets != null)
        {
            foreach (var target in Targets)
            {
                if (target.Value != null)
                    target.Value.Forget();
            }
        }
    }

    void ResetScene ()
    {
        PlayMakerCustomUtils.BroadcastFSMEvent("reset", gameObject);
        ContentManager.Instance.UnloadSceneContent (page);
        ColARManager.Instance.NotifySceneEnd(this);

        // Extended tracking is stopped only when the page info opts in, matching where PostLoad
        // starts it.
        if (GetPageInfo() != null && GetPageInfo().UsesExtendedTracking)
        {
            MultiTrackableBehaviour.MultiTarget.StopExtendedTracking();
            Logger.Log(this, "Extended Tracking Disabled by Playmaker for page: " + PageCode);
        }
    }

    private void SetAllCuesVisible (bool visible)
    {
        Debug.Log("Set All Cues Visible");
        if (captureCueRootGameObject != null)
        {
            captureCueRootGameObject.SetActive(visible);
        }

        if ( Targets != null)
        {
            foreach ( var target in Targets)
            {
                // Unlike SetContentEnabled, this loop does not skip null side entries.
                target.Value.SetCueVisible(visible);
            }
        }
    }

    void OnDestroy()
    {
        // Each side is forgotten before its cue object is destroyed, and the shared root goes
        // last.
        if (Targets != null )
        {
            foreach ( var target in Targets )
            {
                target.Value.Forget();
                if ( target.Value.captureCueGameObject != null )
                    Object.Destroy(target.Value.captureCueGameObject);
            }
        }

        if ( captureCueRootGameObject != null )
            Destroy (captureCueRootGameObject);
    }
    
    public ColARMultiPageInfo GetPageInfo()
    {
        return page.pageInfo as ColARMultiPageInfo;
    }

    private void StartScene()
    {
        // isLoading is raised before the content request so that a Forget arriving mid-load is
        // ignored.
        isLoading = true;
        ContentManager.Instance.LoadSceneContent(page, PostLoad);

        ResetScale();
    }

    void PostLoad(GameObject sceneGO)
    {
        if (GetPageInfo() != null)
        {
            // Each side's material is refreshed from the loaded page info before the staged setup
            // begins.
            foreach (var target in Targets)
            {
                target.Value.UpdateMaterialFromScenePageInfo(GetPageInfo());
            }
        }

        StartCoroutine(LoadStages());

        if (GetPageInfo() != null && GetPageInfo().UsesExtendedTracking)
        {
            MultiTrackableBehaviour.MultiTarget.StartExtendedTracking();
            Logger.Log(this, "Extended Tracking Enabled for page: " + PageCode);
        }
    }

    IEnumerator LoadStages()
    {
        // When DoGrabCO sets generating, this waits until the grab callback clears it, so UI and
        // textures are set up only after the capture has ended.
        while (generating)
            yield return new WaitForEndOfFrame();

        GameObject ui = null;

        if (GetPageInfo() != null)
            ui = UIController.Instance.SetPageUI(GetPageInfo(), GetPageInfo().uiPrefabGO);


        if (page.localizationManager != null)
        {
            if (page.pageGO != null)
            {
                ColARPageLocalize[] locs = page.pageGO.GetComponentsInChildren<ColARPageLocalize>(true);
                foreach (ColARPageLocalize loc in locs)
                {
                    loc.localizationManager =page.localizationManager;
                }
            }
            if (ui != null)
            {
                ColARPageLocalize[] locs = ui.GetComponentsInChildren<ColARPageLocalize>(true);
                foreach (ColARPageLocalize loc in locs)
                {
                    loc.localizationManager = page.localizationManager;
                }
            }
        }

        // Applies the coloring textures, then matches visibility to the current tracking state
        // before the manager is told the scene started.
        UseColoringTexture();
        SetContentEnabled(PageTracked);
        ColARManager.Instance.NotifySceneStart (this);
        
        yield return new WaitForEndOfFrame();

        // The FSM "reset" and "begin" events go out one frame apart, and isLoading clears one
        // frame after "begin".
        PlayMakerCustomUtils.BroadcastFSMEvent("reset", gameObject);

        yield return new WaitForEndOfFrame();

        PlayMakerCustomUtils.BroadcastFSMEvent("begin", gameObject);

		yield return new WaitForEndOfFrame();
		isLoading = false;
    }
    
    void UseColoringTexture()
    {
		foreach(var pair in Targets)
		{
			pair.Value.UseColoringTexture();
		}
    }

	public void DoGrab(enumSides side) 
    {
        StartCoroutine(DoGrabCO(side));
    }

	IEnumerator DoGrabCO(enumSides side) 
    {
        UIController.Instance.ShowProcessingMessage(true);
        // Waiting until the end of the frame lets the processing message draw before the capture
        // work starts.
        yield return new WaitForEndOfFrame();

        if (!Generated)
        {
            ColARManager.Instance.OnPageCaptured(this);

            // Raised before StartScene so that LoadStages holds until the grab completes.
            generating = true;

            StartScene();

            ColARManager.Instance.OnPageGenerated(this);
        }

		// The callback clears generating on both outcomes. Only success sets Generated, restarts
		// the activity timers and applies the textures.
		Targets[side].GrabTexture((bool success) => 
        {
            generating = false;
            if (success)
            {
                Generated = true;
                generationTime = Time.realtimeSinceStartup;
                sceneActivationTime = generationTime;
                totalActiveTimeThisPopup = 0f;

                UseColoringTexture();
            }

            UIController.Instance.ShowProcessingMessage(false);

        });

    }

	/// <summary>
	/// Follows the grab's success path without waiting for a capture result: the page is marked
	/// Generated whether or not it already was. generating is never set here, so LoadStages does
	/// not wait.
	/// </summary>
	public void ShaderCaptured(enumSides side) 
    {
        if (!Generated)
        {
            ColARManager.Instance.OnPageCaptured(this);

            StartScene();

            ColARManager.Instance.OnPageGenerated(this);
        }

        Generated = true;
        generationTime = Time.realtimeSinceStartup;
        sceneActivationTime = generationTime;
        totalActiveTimeThisPopup = 0f;

        UseColoringTexture();

        UIController.Instance.ShowProcessingMessage(false);
    }

    #endregion

    // show/hide and pin functionality
    public override void RefreshVisibility()
    {
        // Visibility is taken from PageTracked, so it matches the last tracking event.
        SetContentEnabled(PageTracked);
    }

    public override Transform GetTrackableTransform()
    {
        return MultiTrackableBehaviour.transform;
    }
}
