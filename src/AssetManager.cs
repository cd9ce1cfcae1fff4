using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// This class is used to make requets to download an asset. 
/// It needs an assetBundleName, the assetName of the asset you want to get, and a callback
/// This is the public interface to the Asset Manager
/// </summary>
public class AssetManager : MonoBehaviour, AssetManagerImpl
{
    public delegate void AssetLoadedCallback(GameObject loadedAsset);

    private static AssetManager _Instance = null;

    private AssetManagerImpl AssetManagerImpl;
    
    public static AssetManager Instance
    {
        get
        {
            // Resolved lazily and cached; stays null, and is searched for again, while the scene
            // has no AssetManager.
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<AssetManager>();
            }
            return _Instance;
        }
    }

    // Use this for initialization
    public void Start()
    {
        Init();
    }

    void Init()
    {
        // A second call keeps the existing implementation rather than replacing it.
        if (AssetManagerImpl != null)
        {
            return;
        }
        
        AssetManagerImpl = new AssetBundleManager();
    }
	
    /// <summary>
    /// Initialises on demand so requests made before Start still reach an implementation.
    /// </summary>
    public void RequestAsset(string assetBundleName, string assetName, string assetPath, AssetLoadedCallback callback)
    {
        if (AssetManagerImpl == null)
        {
            Init();
        }

        AssetManagerImpl.RequestAsset(assetBundleName, assetName, assetPath, callback);
    }

    /// <summary>
    /// Needs Init to have run first, through Start or RequestAsset.
    /// </summary>
    public bool ReleaseAsset(GameObject reference)
    {
        return AssetManagerImpl.ReleaseAsset(reference);
    }

    public bool AssetReady(string assetBundleName)
    {
        return AssetManagerImpl.AssetReady(assetBundleName);
    }

    /// <summary>
    /// Returns null until an implementation exists.
    /// </summary>
    public Dictionary<string, List<GameObject>> GetAssetReferences()
    {
        if (AssetManagerImpl != null)
        {
            return AssetManagerImpl.GetAssetReferences();
        }

        return null;
    }
}
