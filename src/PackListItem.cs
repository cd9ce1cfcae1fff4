using UnityEngine;

/// <summary>
/// One pack tile on the Packs screen: the pack's name and thumbnail. A tap opens the pack's page
/// list. The thumbnail is only held while the Packs screen shows.
/// </summary>
public class PackListItem : MonoBehaviour
{
	public PagePack pagePack;
	public UILabel packNameLabel;
	public UITexture thumbnailTex;

	public void Initialize(PagePack pp)
	{
		pagePack = pp;
		name = PagePackManager.Instance.GetPagePackOrder(pagePack.code) + " Page Pack: " + pagePack.name;
		OnLocalize();
		LoadThumbnail();

		UIEventListener.Get(gameObject).onClick += delegate(GameObject sender) {
			Logger.Log(this, "Pack tapped: " + pagePack.code);
			UIController.Instance.ShowPackScreenForPack(pagePack);
		};
	}

	public void LoadThumbnail()
	{
		TextureManager.Instance.RequestTexture(pagePack.thumbnail, ThumbnailLoaded, 10);
	}

	public void UnloadThumbnail()
	{
		thumbnailTex.mainTexture = null;
		TextureManager.Instance.ReleaseTexture(ThumbnailLoaded);
	}

	void ThumbnailLoaded(Texture2D tex)
	{
		thumbnailTex.mainTexture = tex;
	}

	void OnLocalize()
	{
		if (pagePack != null)
		{
			packNameLabel.text = LocalizationManager.Instance.GetLocalizedValue(pagePack.names);
		}
	}

	void OnDestroy()
	{
		TextureManager.Instance.ReleaseTexture(ThumbnailLoaded);
	}
}
