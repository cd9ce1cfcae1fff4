using System.Collections;
using UnityEngine;

/// <summary>
/// How ContentManager gets a page's content: each load runs as a coroutine and answers through
/// its callback; ReleaseAsset gives back an instance made by one of the loads.
/// </summary>
public interface ContentManagerImpl
{
	IEnumerator LoadVRSceneContentCo(Page page, ContentManager.VRSceneLoadCallback callback);

	IEnumerator LoadMultiPageInfoCo(ColARMultiPage page, ContentManager.MultiPageLoadCallback callback);

	IEnumerator LoadSceneContentCo(Page page, ContentManager.SceneLoadCallback callback);

	void ReleaseAsset(GameObject gameObject);
}
