/*
 * Loads page content out of asset bundles through AssetManager: the AR scene for a page, the VR
 * scene with its separate UI, and the multi-page target layout. Each load coroutine calls
 * AssetManager.Instance.RequestAsset, sets a finished flag inside the request callback, and waits
 * on that flag before it ends. Each instantiated clone is recorded in InstanceToPrefab against its
 * source prefab, so ReleaseAsset can later hand that prefab back to AssetManager. The constructor
 * creates an AssetManager object when none exists, so construction must come before any load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleContentManager : ContentManagerImpl
{

    /// <summary>
    /// Maps each clone made here to the prefab it came from. Entries are added on load and removed
    /// on release, so the map holds only clones that are still live.
    /// </summary>
    public Dictionary<GameObject, GameObject> InstanceToPrefab = null;

    public AssetBundleContentManager()
    {
        // Every load below goes through AssetManager.Instance, so one must exist before any
        // request is made.
        if (AssetManager.Instance == null)
        {
            new GameObject("AssetManager").AddComponent<AssetManager>();
        }

        InstanceToPrefab = new Dictionary<GameObject, GameObject>();
    }

    public IEnumerator LoadVRSceneContentCo(Page page, ContentManager.VRSceneLoadCallback callback)
    {
        // get the aggregated pack information
        PagePack pagePack = PagePackManager.Instance.GetPagePackForPage(page.code);

        // get the asset name to load from the bundle
        string vrAssetName = page.code + "_vr";
        // With a page code of "p1", the two requests ask the page pack's bundle for "p1_vr" and
        // "p1_vrUI".
        string vrUIAssetName = page.code + "_vrUI";

        GameObject vrSceneGO = null;
        GameObject vrSceneUI = null;
        bool uiHasFinished = false;

        // request VR Scene content
        bool sceneHasFinished = false;
        // Scene and UI requests run in parallel; the wait below needs both flags.
        AssetManager.Instance.RequestAsset(pagePack.code, vrAssetName, pagePack.asset.bundle.LocalPath, (VRGO) =>
        {
            // A null prefab means the bundle file or the asset was missing. The flag is still set,
            // so the shared wait can finish.
            if (VRGO != null)
            {
                vrSceneGO = GameObject.Instantiate(VRGO);
                vrSceneGO.name = vrAssetName;
                Logger.Log(this, "Got VR prefab for: " + page.code);
                InstanceToPrefab.Add(vrSceneGO, VRGO);
            }
            else
            {
                Logger.LogError(this, "No asset found called: " + page.code);
            }
            sceneHasFinished = true;
        });

        // request VR Scene UI content
        AssetManager.Instance.RequestAsset(pagePack.code, vrUIAssetName, pagePack.asset.bundle.LocalPath, (VRUI) =>
        {
            if (VRUI != null)
            {
                vrSceneUI = GameObject.Instantiate(VRUI);
                vrSceneUI.name = vrUIAssetName;
                Logger.Log(this, "Got VR UI prefab for: " + page.code);
                InstanceToPrefab.Add(vrSceneUI, VRUI);
            }
            else
            {
                Logger.LogError(this, "No UI asset found called: " + page.code);
            }
            uiHasFinished = true;
        });

        // Continues only after both request callbacks have reported.
        yield return new WaitUntil(()=> sceneHasFinished && uiHasFinished);

        // Either argument is null when its asset was not found.
        callback(vrSceneGO, vrSceneUI);
    }


    public IEnumerator LoadMultiPageInfoCo(ColARMultiPage page, ContentManager.MultiPageLoadCallback callback)
    {
        // get the aggregated pack information
        PagePack pagePack = PagePackManager.Instance.GetPagePackForPage(page.page.code);

        // Blocks until the pack's asset and then its bundle exist, checking once per frame.
        if(pagePack.asset == null)
        {
            yield return new WaitUntil(()=> { return pagePack.asset != null; });
        }
        if(pagePack.asset.bundle == null)
        {
            yield return new WaitUntil(() => { return pagePack.asset.bundle != null; });
        }

        // When the bundle is not yet valid, it is queued for download at priority 10 and the
        // pending queue is reordered. This coroutine then ends without calling the callback.
        if (pagePack.asset.bundle.status != Resource.Status.Valid)
        {
            pagePack.asset.bundle.downloadPriority = 10;
            pagePack.asset.bundle.Download();
            PagePackManager.Instance.ReorderPendingDownloads();

            // On download, the whole load is re-entered through ContentManager, which starts this
            // coroutine again with the same page and callback.
            pagePack.asset.bundle.OnResourceDownloaded += (r) =>
            {
                ContentManager.Instance.LoadMultiPageInfo(page, callback);
            };

            yield break;
        }

        // request multi page target information
        bool hasFinished = false;
        // The multi-page prefab is named by the page code itself.
        AssetManager.Instance.RequestAsset(pagePack.code, page.page.code, pagePack.asset.bundle.LocalPath, (prefab) =>
        {
            // Assumes the prefab carries a ColARMultiPageInfo component; otherwise this throws
            // and hasFinished stays false.
            if (prefab == null)
            {
                Logger.LogError(this, "No asset found called: " + page.page.code);
                // The caller's callback is never invoked when the prefab is missing.
                hasFinished = true;
                return;
            }
            ColARMultiPageInfo MultiPageInfo = prefab.GetComponent<ColARMultiPageInfo>();

            // Collects exactly six entries, one per side, from the prefab's ColARMultiPageInfo.
            Dictionary<ColARMultiPage.enumSides, QuiverMultiPageTarget> Targets = new Dictionary<ColARMultiPage.enumSides, QuiverMultiPageTarget>();
            Targets.Add(ColARMultiPage.enumSides.Top, MultiPageInfo.TopSide);
            Targets.Add(ColARMultiPage.enumSides.Bottom, MultiPageInfo.BottomSide);
            Targets.Add(ColARMultiPage.enumSides.Left, MultiPageInfo.LeftSide);
            Targets.Add(ColARMultiPage.enumSides.Right, MultiPageInfo.RightSide);
            Targets.Add(ColARMultiPage.enumSides.Front, MultiPageInfo.FrontSide);
            Targets.Add(ColARMultiPage.enumSides.Back, MultiPageInfo.BackSide);

            if (callback != null)
            {
                callback(MultiPageInfo.TargetSize, Targets);
            }

            // The prefab is only read, never instantiated, so it is released here and never enters
            // InstanceToPrefab.
            AssetManager.Instance.ReleaseAsset(prefab);

            hasFinished = true;
        });

        yield return new WaitUntil(() => hasFinished);
    }



    public IEnumerator LoadSceneContentCo(Page page, ContentManager.SceneLoadCallback callback)
    {
        // get the aggregated pack information
        PagePack pagePack = PagePackManager.Instance.GetPagePackForPage(page.code);

        bool hasFinished = false;
        AssetManager.Instance.RequestAsset(pagePack.code, page.code, pagePack.asset.bundle.LocalPath, (prefab) =>
        {
            if (prefab != null)
            {
                Logger.Log(this, "Got prefab for: " + page.code);
                GameObject scene = GameObject.Instantiate(prefab);
                scene.name = page.code;
                // A missing PageInfo is logged, but the clone is still parented, recorded and
                // passed to the callback.
                page.pageInfo = scene.GetComponent<PageInfo>();

                if (page.pageInfo == null)
                {
                    Logger.LogError(this, "Could not get page info component from loaded asset");
                }
                else
                {
                    Logger.Log(this, "Loaded scene content: " + page.pageInfo.pageCode);

                    // Take the page localization from the page info if one exists
                    if (page.pageInfo.LocalizationCSV != null)
                    {
                        // A page localization manager is built only when the PageInfo has a CSV.
                        page.localizationManager = new ColARPageLocalizationManager(page.pageInfo.LocalizationCSV.bytes);
                    }
                }
                // Parenting under sceneGO matters because ContentManager.UnloadSceneContent
                // releases each child of sceneGO. Resetting the local transform places the clone
                // at the parent's origin with no rotation and unit scale.
                scene.transform.parent = page.sceneGO.transform;
                scene.transform.localPosition = Vector3.zero;
                scene.transform.localRotation = Quaternion.identity;
                scene.transform.localScale = Vector3.one;

                InstanceToPrefab.Add(scene, prefab);

                if (callback != null)
                {
                    callback(scene);
                }
            }
            else
            {
                // The callback is skipped here, so callers get no notice that the asset is
                // missing.
                Logger.LogError(this, "No asset found called: " + page.code);
            }
            hasFinished = true;
        });
        
        yield return new WaitUntil(()=>hasFinished);
    }

    /// <summary>
    /// Releases the asset.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    public void ReleaseAsset(GameObject gameObject)
    {
        // An instance that was not loaded here only produces a warning.
        if(InstanceToPrefab.ContainsKey(gameObject))
        {
            // The instance entry is dropped on every release, so the prefab's count is
            // decremented once per instance.
            AssetManager.Instance.ReleaseAsset(InstanceToPrefab[gameObject]);
            // Dropping the entry means a second release of the same instance takes the warning
            // branch instead of decrementing the prefab's count again.
            InstanceToPrefab.Remove(gameObject);
        }
        else
        {
            Debug.LogWarning("Releasing Unknown Asset");
        }
    }
}
