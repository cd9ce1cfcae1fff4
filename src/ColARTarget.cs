using UnityEngine;
using Vuforia;

/// <summary>
/// Base of every trackable colouring page (single pages, box pages and the studio trackers): the
/// page it stands for, its tracking state and timings, what keeps it on screen, and the zoom of its
/// scene. Subclasses handle their trackable's events and the capture.
/// </summary>
public abstract class ColARTarget : MonoBehaviour, ITrackableEventHandler
{
    public enum CueStatus { AllSeen, NotAllSeen, Processing }

    public Color CueOKColor = Color.green;
    public Color CueNotOKColor = Color.red;
    public Color CueProcessingColor = Color.yellow;

    public Page page;

    // Pinned scenes, scenes held by their game and tracking-locked scenes are not forgotten when
    // the page goes out of view.
    public bool isPinned;
    public bool remainOnPage;
    public bool resetRemainOnPageWhenTrackingFound;
    public bool lockPageTracking;

    protected TrackableBehaviour.Status currentTrackingStatus = TrackableBehaviour.Status.NOT_FOUND;

    // Real-time seconds: when tracking was last found and lost, when the scene was generated and
    // when its current viewing period began, and the viewing time summed over this popup.
    protected float activationTime;
    protected float deactivationTime;
    protected float generationTime;
    protected float sceneActivationTime;
    protected float totalActiveTimeThisPopup;

    // The scene grows to twice its size when zoomed in, moving 2 scale units a second.
    protected float currentScaleValue = 1f;
    protected float minScaleValue = 1f;
    protected float maxScaleValue = 2f;
    protected float targetScaleValue = 1f;
    bool zoomedIn;

    public string PageCode
    {
        get { return page != null ? page.code : string.Empty; }
    }

    public string PageName
    {
        get { return page != null ? page.name : string.Empty; }
    }

    public TrackableBehaviour PageTrackableBehaviour { get; protected set; }

    public bool PageTracked { get; protected set; }

    public int Activations { get; protected set; }

    public bool Generated { get; protected set; }

    public virtual bool OKThisUpdate { get; protected set; }

    public bool Unlocked
    {
        get { return page != null && page.ownerPack != null && page.ownerPack.Unlocked; }
    }

    // The scene comes from the pack's asset bundle, so the page can pop up only once it is here.
    public bool ContentReady
    {
        get { return page != null && page.ownerPack != null && page.ownerPack.AssetBundleReady(); }
    }

    public bool ZoomedIn
    {
        get { return zoomedIn; }
        set
        {
            zoomedIn = value;
            targetScaleValue = zoomedIn ? maxScaleValue : minScaleValue;
        }
    }

    public abstract void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);

    public abstract void Forget();

    public abstract void RefreshVisibility();

    public abstract Transform GetTrackableTransform();

    public void Deregister()
    {
        if (ColARManager.Instance != null)
        {
            ColARManager.Instance.DeregisterPage(this);
        }
    }

    /// <summary>
    /// Seconds since tracking was lost; 0 while the page is tracked.
    /// </summary>
    public float TimeSinceLastActive()
    {
        return PageTracked ? 0f : Time.realtimeSinceStartup - deactivationTime;
    }

    /// <summary>
    /// Restarts the idle time, so a scene coming back from a pin is not forgotten at once.
    /// </summary>
    public void ResetLostTrackingTime()
    {
        deactivationTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Shows or hides the scene's renderers and colliders; its scripts keep running.
    /// </summary>
    public void SetSceneVisible(bool visible)
    {
        if (page == null || page.sceneGO == null)
        {
            return;
        }

        foreach (Renderer r in page.sceneGO.GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = visible;
        }
        foreach (Collider c in page.sceneGO.GetComponentsInChildren<Collider>(true))
        {
            c.enabled = visible;
        }
    }

    public void ToggleScale()
    {
        ZoomedIn = !ZoomedIn;
    }

    // Holds the scene at the scale it has now.
    public void LockScale()
    {
        targetScaleValue = currentScaleValue;
    }

    // Back to normal size at once, as a new scene starts.
    public void ResetScale()
    {
        ZoomedIn = false;
        currentScaleValue = minScaleValue;
        ApplyScale();
    }

    protected void UpdateScale()
    {
        if (!Mathf.Approximately(currentScaleValue, targetScaleValue))
        {
            currentScaleValue = Mathf.MoveTowards(currentScaleValue, targetScaleValue, RealTime.deltaTime * 2.0f);
            ApplyScale();
        }
    }

    void ApplyScale()
    {
        if (page != null && page.sceneGO != null)
        {
            page.sceneGO.transform.localScale = Vector3.one * currentScaleValue;
        }
    }
}
