using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class LegacyContentManager : ContentManagerImpl
{

    public LegacyContentManager()
    {
    }

    /// <summary>
    /// Reads the target size and six side targets from the prefab named by the page code. If the
    /// bundle is not valid yet, it starts a download and ends. The download-complete handler then
    /// restarts the whole load through ContentManager, so the callback fires on that later pass.
    /// The callback is not called when the file cannot be read or the asset is missing.
    /// </summary>
    public IEnumerator LoadMultiPageInfoCo(ColARMultiPage page, ContentManager.MultiPageLoadCallback callback)
    {
        PagePack pagePack = PagePackManager.Instance.GetPagePackForPage(page.page.code);

        // The pack's asset and its bundle may not exist yet, so each is awaited in turn. The
        // second wait dereferences asset, so it only works after the first has finished.
        if (pagePack.asset == null)
        {
			yield return new WaitUntil(() => pagePack.asset != null);
        }

        if (pagePack.asset.bundle == null)
        {
            yield return new WaitUntil(() => pagePack.asset.bundle != null);
        }


        if (pagePack.asset.bundle.status != Resource.Status.Valid)
        {

            // The priority of 10 is assigned before the download starts and before the pending
            // downloads are reordered.
            pagePack.asset.bundle.downloadPriority = 10;
	        pagePack.asset.bundle.Download ();
	        PagePackManager.Instance.ReorderPendingDownloads ();

	        
	        
            // The handler re-enters through ContentManager.Instance rather than resuming this
            // coroutine, so the lookup and wait steps run again once the file is local.
            pagePack.asset.bundle.OnResourceDownloaded += (Resource r) =>
            {
                ContentManager.Instance.LoadMultiPageInfo(page, callback);
            };
            yield break;
        }

        string bundlePath = pagePack.asset.bundle.LocalPath;

        WWW www = new WWW("file://" + bundlePath);
        www.threadPriority = ThreadPriority.High;

        yield return www;

        if (www.error != null)
        {
            Logger.LogError(this, "Could not load asset bundle from: " + bundlePath);
            www.Dispose();
            yield break;
        }

        AssetBundle assetBundle = null;
        try
        {
            assetBundle = www.assetBundle;
        }
        catch (UnityException e)
        {
            Logger.LogError(this, e.ToString());
        }


        if (assetBundle != null)
        {
            if (assetBundle.Contains(page.page.code))
            {

                AssetBundleRequest request = assetBundle.LoadAssetAsync(page.page.code);

                yield return request;

                GameObject prefab = request.asset as GameObject;

                ColARMultiPageInfo prefab_multiPageInfo = prefab.GetComponent<ColARMultiPageInfo>();


                // Keyed by side so callers can fetch a target by enumSides. Dictionary.Add throws
                // on a duplicate key, but each of the six sides is added exactly once.
                Dictionary<ColARMultiPage.enumSides, QuiverMultiPageTarget> Targets = new Dictionary<ColARMultiPage.enumSides, QuiverMultiPageTarget>();
                Targets.Add(ColARMultiPage.enumSides.Top, prefab_multiPageInfo.TopSide);
                Targets.Add(ColARMultiPage.enumSides.Bottom, prefab_multiPageInfo.BottomSide);
                Targets.Add(ColARMultiPage.enumSides.Left, prefab_multiPageInfo.LeftSide);
                Targets.Add(ColARMultiPage.enumSides.Right, prefab_multiPageInfo.RightSide);
                Targets.Add(ColARMultiPage.enumSides.Front, prefab_multiPageInfo.FrontSide);
                Targets.Add(ColARMultiPage.enumSides.Back, prefab_multiPageInfo.BackSide);


                if (callback != null)
                {
                    callback(prefab_multiPageInfo.TargetSize, Targets);
                }

                prefab = null;
            }

            // Unload(false) frees the bundle's own data but keeps assets already loaded from it,
            // so the targets handed to the callback remain usable.
            assetBundle.Unload(false);
        }

        www.Dispose();
        yield return null;
    }

    /// <summary>
    /// Instantiates the prefab whose asset name equals page.code and attaches it to page.sceneGO.
    /// Unlike the multi-page load, it uses asset.bundle directly without waiting for it, so the
    /// pack's bundle must already be set up.
    /// </summary>
    public IEnumerator LoadSceneContentCo(Page page, ContentManager.SceneLoadCallback callback)
    {
        PagePack pagePack = PagePackManager.Instance.GetPagePackForPage(page.code);
        string bundlePath = pagePack.asset.bundle.LocalPath;

        WWW www = new WWW("file://" + bundlePath);
        www.threadPriority = ThreadPriority.High;

        yield return www;

        if (www.error != null)
        {
            Logger.LogError(this, "Could not load asset bundle from: " + bundlePath);
            www.Dispose();
            yield break;
        }

        AssetBundle assetBundle = null;
        try
        {
            assetBundle = www.assetBundle;
        }
        catch (UnityException e)
        {
            Logger.LogError(this, e.ToString());
        }



        if (assetBundle != null)
        {
            if (assetBundle.Contains(page.code))
            {

                AssetBundleRequest request = assetBundle.LoadAssetAsync(page.code);

                yield return request;

                GameObject prefab = request.asset as GameObject;
                Logger.Log(this, "Got prefab for: " + page.code);

                GameObject newGO = GameObject.Instantiate(prefab);
                newGO.name = page.code;

                // pageInfo is assigned even when the component is missing, which replaces any
                // earlier value with null. A localization manager is built only when the PageInfo
                // carries a CSV, using that CSV's raw bytes.
                page.pageInfo = newGO.GetComponent<PageInfo>();
                if (page.pageInfo == null)
                {
                    Logger.LogError(this, "Could not get page info component from loaded asset");
                }
                else
                {
                    Logger.Log(this, "Loaded scene content: " + page.pageInfo.pageCode);

                    if (page.pageInfo.LocalizationCSV != null)
                    {
                        page.localizationManager = new ColARPageLocalizationManager(page.pageInfo.LocalizationCSV.bytes);
                    }
                }



                // Parenting happens whether or not PageInfo was found. Resetting local position,
                // rotation and scale places the content exactly at sceneGO's origin, whatever
                // transform the prefab was saved with.
                newGO.transform.parent = page.sceneGO.transform;
                newGO.transform.localPosition = Vector3.zero;
                newGO.transform.localRotation = Quaternion.identity;
                newGO.transform.localScale = Vector3.one;

                if (callback != null)
                {
                    callback(newGO);
                }
            }
            else
            {
                Logger.LogError(this, "No asset found called: " + page.code);
            }

            assetBundle.Unload(false);
        }
        else
        {
            Logger.LogError(this, "Asset bundle is null");
        }
        www.Dispose();
        yield return null;
    }





    /// <summary>
    /// Loads two prefabs named page.code plus "_vr" and "_vrUI"; for example, code "p1" gives
    /// "p1_vr" and "p1_vrUI". The UI prefab is loaded first. A missing asset is logged and left
    /// null, and the callback still runs with whatever did load, so callers must handle null for
    /// either object.
    /// </summary>
    public IEnumerator LoadVRSceneContentCo(Page page, ContentManager.VRSceneLoadCallback callback)
    {
        PagePack pagePack = PagePackManager.Instance.GetPagePackForPage(page.code);


        string vrAssetName = page.code + "_vr";
        string vrUIAssetName = page.code + "_vrUI";
        GameObject vrSceneGO = null;
        GameObject vrSceneUI = null;

        string bundlePath = pagePack.asset.bundle.LocalPath;

        WWW www = new WWW("file://" + bundlePath);
        www.threadPriority = ThreadPriority.High;

        yield return www;

        if (www.error != null)
        {
            Logger.LogError(this, "Could not load asset bundle from: " + bundlePath);
            www.Dispose();
        }
        else
        {
            AssetBundle assetBundle = null;
            try
            {
                assetBundle = www.assetBundle;
            }
            catch (UnityException e)
            {
                Logger.LogError(this, e.ToString());
            }



            if (assetBundle != null)
            {
                if (assetBundle.Contains(vrUIAssetName))
                {

                    AssetBundleRequest request = assetBundle.LoadAssetAsync(vrUIAssetName);

                    yield return request;

                    vrSceneUI = GameObject.Instantiate(request.asset as GameObject);
                    vrSceneUI.name = vrUIAssetName;

                    Logger.Log(this, "Got VR UI prefab for: " + page.code);
                }
                else
                {
                    Logger.LogError(this, "No UI asset found called: " + page.code);
                }

                if (assetBundle.Contains(vrAssetName))
                {

                    AssetBundleRequest request = assetBundle.LoadAssetAsync(vrAssetName);

                    yield return request;

                    vrSceneGO = GameObject.Instantiate(request.asset as GameObject);
                    vrSceneGO.name = vrAssetName;

                    Logger.Log(this, "Got VR prefab for: " + page.code);
                }
                else
                {
                    Logger.LogError(this, "No asset found called: " + page.code);
                }

                assetBundle.Unload(false);
            }
            else
            {
                Logger.LogError(this, "Asset bundle is null");
            }
        }
        www.Dispose();
        // Delays the callback until the current frame has finished rendering after the
        // instantiation.
        yield return new WaitForEndOfFrame();

        if (callback != null)
        {
            callback(vrSceneGO, vrSceneUI);
        }

        yield return null;
    }




    /// <summary>
    /// Has no body, so asking this manager to release an asset has no effect.
    /// </summary>
    public void ReleaseAsset(GameObject gameObject)
    {
    }

}
