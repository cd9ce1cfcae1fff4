using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// ContentManager is the main resource access mechanism for the ColARMix content pack
/// </summary>
public class ContentManager : MonoBehaviour
{
    /// <summary>
    /// Cached on first lookup; null is not cached, so the scene is searched again on each access
    /// while no instance exists.
    /// </summary>
    private static ContentManager instance = null;

    public ContentManagerImpl contentManagerImpl = null;
    public delegate void VRSceneLoadCallback(GameObject vrScene, GameObject vrSceneUI);
    public delegate void SceneLoadCallback(GameObject sceneGO);
    public delegate void MultiPageLoadCallback(Vector3 TargetSize, Dictionary<ColARMultiPage.enumSides, QuiverMultiPageTarget> Targets);

    private bool GarbageCollectAtEndOfFrame = false;

    /// <summary>
    /// Singleton Access
    /// </summary>
    public static ContentManager Instance
    {
        get
        {
            if(instance == null)
            {
                instance = FindObjectOfType<ContentManager>();
            }
            return instance;
        }
    }

    public void Start()
    {
        Init();
    }

    private void Init()
    {
        // Keeps an implementation already assigned in the inspector.
        if (contentManagerImpl != null) { return; }
        contentManagerImpl = new AssetBundleContentManager();
    }

    /// <summary>
    /// Loads the supplied VR scene and scene UI.
    /// </summary>
    /// <param name="page"></param>
    /// <param name="callback"></param>
    public void LoadVRSceneContent(Page page, VRSceneLoadCallback callback)
    {
        // Calls can come before Start has run, so each entry point initializes on demand.
        if (contentManagerImpl == null) Init();
        StartCoroutine(contentManagerImpl.LoadVRSceneContentCo(page, (vrScene, vrSceneUI) =>
        {
            callback(vrScene, vrSceneUI);
        }));
    }


    /// <summary>
    /// Loads a the MultiPage Target Info
    /// </summary>
    /// <param name="page"></param>
    /// <param name="callback"></param>
    public void LoadMultiPageInfo(ColARMultiPage page, MultiPageLoadCallback callback)
    {
        if (contentManagerImpl == null) Init();
        StartCoroutine(contentManagerImpl.LoadMultiPageInfoCo(page, callback));
    }


    /// <summary>
    /// For a page, loads the required scene data for displaying on the AR screen.
    /// </summary>
    /// <param name="page"></param>
    /// <param name="callback"></param>
    public void LoadSceneContent(Page page, SceneLoadCallback callback)
    {
        if (contentManagerImpl == null) Init();
        StartCoroutine(contentManagerImpl.LoadSceneContentCo(page, (sceneGO) =>
        {
            callback(sceneGO);
        }));
    }


    /// <summary>
    /// Unloads the given content. This will have no impact if the content is being used elsewhere.
    /// Call Resources.UnloadUnsusedAssets() to force an unload of things that are not being used.
    /// </summary>
    /// <param name="page"></param>
    public void UnloadSceneContent(Page page)
    {
        if (contentManagerImpl == null) Init();

        // Without a parent object no content can be released, so the page info is left untouched.
        if (page.sceneGO == null)
        {
            Logger.LogError(this, "Cannot unload content, null scene GameObject");
            return;
        }

        if (page.pageInfo != null)
        {
            page.pageInfo.uiPrefabGO = null;
            Destroy(page.pageInfo.gameObject);
            page.pageInfo = null;
        }

        // Releases every direct child before destroying them, since release looks each instance up
        // by the exact object.
        for (int i = 0; i < page.sceneGO.transform.childCount; i++)
        {
            contentManagerImpl.ReleaseAsset(page.sceneGO.transform.GetChild(i).gameObject);
        }

        Utility.DestroyAllChildren(page.sceneGO.transform);

        
        Logger.Log(this, "Removed all content for page: " + page.code);

        // Collection is put off to LateUpdate so it runs once, after the objects destroyed this
        // frame are gone.
        GarbageCollectAtEndOfFrame = true;
    }

    public void  ReleaseVRContent(GameObject vrScene, GameObject vrSceneUI)
    {
        if(vrScene != null)
        {
            // ReleaseVRContent does not initialize first; calling it before any load throws.
            contentManagerImpl.ReleaseAsset(vrScene);
        }

        if(vrSceneUI != null)
        {
            contentManagerImpl.ReleaseAsset(vrSceneUI);
        }
    }

    private void LateUpdate()
    {
        if(GarbageCollectAtEndOfFrame)
        {
            StartCoroutine(Utility.GarbageCollect());
            GarbageCollectAtEndOfFrame = false;
        }
    }
}
