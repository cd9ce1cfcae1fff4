using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Tracks loaded bundles by file path and counts references per loaded prefab, so a bundle is
/// unloaded only once no prefab from it is still held.
/// </summary>
public class AssetBundleManager : AssetManagerImpl
{
    /// <summary>
    /// Keyed by the prefab returned from the bundle, not by scene instances; callers must release
    /// the same prefab object they were given.
    /// </summary>
    private Dictionary<GameObject, ActiveAssetBundleRef> ActiveAssetBundleReferences = new Dictionary<GameObject, ActiveAssetBundleRef>();
    private HashSet<string> loadingAssetBundles = new HashSet<string>();
    public Dictionary<string, AssetBundleRef> loadedAssetBundles { get; private set; }

    public AssetBundleManager()
    {
        loadedAssetBundles = new Dictionary<string, AssetBundleManager.AssetBundleRef>();
    }

#region AssetManagerImpl Methods
    /// <summary>
    /// Invokes the callback with null when the bundle file is not on disk.
    /// </summary>
    public void RequestAsset(string assetBundleName, string assetName, string assetBundlePath, AssetManager.AssetLoadedCallback callback)
    {
        if(AssetReady(assetBundlePath))
        {
            if(loadedAssetBundles.ContainsKey(assetBundlePath))
            {
                AssetManager.Instance.StartCoroutine(LoadAsset(assetBundlePath, assetName, callback));
            }
            else
            {
                AssetManager.Instance.StartCoroutine(LoadAssetBundle(assetBundlePath, assetName, callback));
            }
        }
        else
        {
            callback(null);
        }
    }

    public bool ReleaseAsset(GameObject reference)
    {
        // if this is one of our active references
        if(ActiveAssetBundleReferences.ContainsKey(reference))
        {
            // One release undoes one successful LoadAsset; the entry is dropped only when the
            // count reaches zero.
            ActiveAssetBundleReferences[reference].refCount--;
            
            if(ActiveAssetBundleReferences[reference].refCount <= 0)
            {
                string assetBundlePath = ActiveAssetBundleReferences[reference].assetBundlePath;

                ActiveAssetBundleReferences.Remove(reference);
                // if this reference is for a known asset bundle, remove the reference and unload
                // the asset bundle and remove it from the loaded asset bundles
                if(loadedAssetBundles.ContainsKey(assetBundlePath))
                {
                    loadedAssetBundles[assetBundlePath].ActiveReferences.Remove(reference);
                    // The bundle is unloaded only when no prefab from it is still referenced.
                    if(loadedAssetBundles[assetBundlePath].ActiveReferences.Count < 1)
                    {
                        // Unload(true) also destroys assets loaded from the bundle, so any
                        // instance still using them loses its meshes, materials or textures.
                        loadedAssetBundles[assetBundlePath].assetBundle.Unload(true);
                        loadedAssetBundles[assetBundlePath].assetBundle = null;
                        loadedAssetBundles.Remove(assetBundlePath);
                        // True only when the bundle itself was unloaded; every other path returns
                        // false.
                        return true;
                    }
                }
                else
                {
                    Debug.LogWarning("Tried to release asset bundle which wasn't loaded");
                }
            }
        }
        else
        {
            Debug.LogWarning("Tried to release asset which we had no reference of");
        }
        return false;
    }

    /// <summary>
    /// Loads the asset from the file, or generates a new one
    /// </summary>
    /// <param name="assetBundlePath"></param>
    /// <param name="assetName"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    IEnumerator LoadAsset(string assetBundlePath, string assetName, AssetManager.AssetLoadedCallback callback)
    {
        // start loading an asset from the asset bundle
        AssetBundleRequest abr = loadedAssetBundles[assetBundlePath].assetBundle.LoadAssetAsync(assetName);

        // Polls once per frame rather than yielding the request, so completion is seen at the end
        // of a frame.
        while(abr.isDone == false)
        {
            yield return new WaitForEndOfFrame();
        }

        GameObject asset = abr.asset as GameObject;

        if(asset != null)
        {
            // add the reference to the game object
            if(ActiveAssetBundleReferences.ContainsKey(asset) == false)
            {
                // Created with a count of zero because the increment below runs for both new and
                // existing entries.
                ActiveAssetBundleReferences.Add(asset, new ActiveAssetBundleRef() { assetBundlePath = assetBundlePath, refCount = 0 });
                loadedAssetBundles[assetBundlePath].ActiveReferences.Add(asset);
            }
            ActiveAssetBundleReferences[asset].refCount++;

            // pass back the loaded asset to whoever called this method
            callback(asset);
        }
        else
        {
            Logger.LogWarning(this, "No asset for " + assetName + " in bundle " + assetBundlePath);
            // The callback receives null when the named asset is missing or is not a GameObject,
            // so callers must handle null.
            callback(null);
        }
    }

    /// <summary>
    /// Loads the supplied asset bundle from file
    /// and then loads the asset inside it
    /// </summary>
    /// <param name="assetBundlePath"></param>
    IEnumerator LoadAssetBundle(string assetBundlePath, string assetName, AssetManager.AssetLoadedCallback callback)
    {
        // Two requests for the same unloaded bundle can both pass RequestAsset's check; the second
        // one waits for the first load to finish and then uses the loaded bundle.
        while(loadingAssetBundles.Contains(assetBundlePath))
        {
            yield return new WaitForEndOfFrame();
        }

        if(loadedAssetBundles.ContainsKey(assetBundlePath) == false)
        {
            loadingAssetBundles.Add(assetBundlePath);
            AssetBundleCreateRequest acr = AssetBundle.LoadFromFileAsync(assetBundlePath);

            while(acr.isDone == false)
            {
                yield return new WaitForEndOfFrame();
            }
            loadingAssetBundles.Remove(assetBundlePath);

            // If loading failed, acr.assetBundle is null; nothing is stored and the callback
            // receives null.
            if(acr.assetBundle == null)
            {
                Logger.LogWarning(this, "Failed to load asset bundle " + assetBundlePath);
                callback(null);
                yield break;
            }

            // Checked again after the wait so a bundle added by another coroutine is not added
            // twice.
            if(loadedAssetBundles.ContainsKey(assetBundlePath) == false)
            {
                loadedAssetBundles.Add(assetBundlePath, new AssetBundleRef() { assetBundle = acr.assetBundle, ActiveReferences = new List<GameObject>() });
            }
        }

        // load the asset
        AssetManager.Instance.StartCoroutine(LoadAsset(assetBundlePath, assetName, callback));
    }
#endregion

    public bool AssetReady(string assetBundlePath)
    {
        // Only checks that the file exists; it says nothing about whether the bundle loads.
        return File.Exists(assetBundlePath);
    }

    /// <summary>
    /// Returns the live reference lists, not copies, so changing them changes the manager's state.
    /// </summary>
    public Dictionary<string, List<GameObject>> GetAssetReferences()
    {
        Dictionary<string, List<GameObject>> dict = new Dictionary<string, List<GameObject>>();
        if(loadedAssetBundles != null)
        {
            foreach (var item in loadedAssetBundles)
            {
                dict.Add(item.Key, item.Value.ActiveReferences);
            }
        }
        return dict;
    }

#region Asset Bundle Data
    public class AssetBundleRef
    {
        public List<GameObject> ActiveReferences;
        public AssetBundle assetBundle;
    }

    class ActiveAssetBundleRef
    {
        public string assetBundlePath;
        public int refCount;
    }
#endregion
}
