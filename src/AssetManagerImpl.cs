using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How AssetManager loads prefabs from asset bundles and counts the references held on them.
/// </summary>
public interface AssetManagerImpl
{
	void RequestAsset(string assetBundleName, string assetName, string assetPath, AssetManager.AssetLoadedCallback callback);

	bool ReleaseAsset(GameObject reference);

	bool AssetReady(string assetBundleName);

	Dictionary<string, List<GameObject>> GetAssetReferences();
}
