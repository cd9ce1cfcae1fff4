/*
 * A thumbnail cell for one page in a pack grid. Initialize sizes the texture to the cell, requests
 * the thumbnail from TextureManager and hooks clicks; OnDestroy releases that request. Update
 * polls the page's preview resource every frame. While the preview is not Valid, the cell is grey
 * and its download is pushed to priority 10. Once it is Valid, the cell is tinted by view count:
 * slightly darker while the page is unviewed, white once viewed. Clicks are forwarded through
 * OnClicked only when the preview is Valid.
 */
using UnityEngine;

public class PageUIItem : MonoBehaviour
{
    public Page page;
    public UITexture pageTexture;
    public PagePackUIItem parentUIItem;
    /// <summary>
    /// Starts at -1 so that the first check in Update, against a non-negative view count, always
    /// differs and applies a tint.
    /// </summary>
    private int timesViewed = -1;

    public event UIEventListener.VoidDelegate OnClicked;

    private void OnDestroy()
    {
        //Release our hold on the resource
        TextureManager.Instance.ReleaseTexture(ThumbnailLoaded);
    }

    public void Initialize(PagePackUIItem parent, Page page)
    {
        this.parentUIItem = parent;
        this.page = page;

        // Leaves a 10-pixel gap inside the cell, so a 110-wide cell gives a 100x100 texture.
        int cSize = Mathf.RoundToInt(parent.pagesGrid.cellWidth) - 10;
        pageTexture.SetDimensions(cSize, cSize);

        // Priority 10 is the same value Update enforces for the preview download.
        TextureManager.Instance.RequestTexture(this.page.thumbnail, ThumbnailLoaded, 10);
        
        UIEventListener.Get(pageTexture.gameObject).onClick += OnTextureClick;
    }

    /// <summary>
    /// Unlike the other overload, this one leaves parentUIItem unset.
    /// </summary>
    public void Initialize(float cellWidth, Page page)
    {        
        this.page = page;

        int cSize = Mathf.RoundToInt(cellWidth) - 10;
        pageTexture.SetDimensions(cSize, cSize);

        TextureManager.Instance.RequestTexture(this.page.thumbnail, ThumbnailLoaded, 10);
        
        UIEventListener.Get(pageTexture.gameObject).onClick += OnTextureClick;
    }

    private void ThumbnailLoaded(Texture2D tex)
    {
        pageTexture.mainTexture = tex;
    }

    private void OnTextureClick(GameObject sender)
    {
        if (page != null && page.preview.status == Resource.Status.Valid)
        {
            if (OnClicked != null)
            {
                // Passes this item's GameObject rather than the texture's, so a listener can
                // GetComponent<PageUIItem> on it, as PagesScreen does.
                OnClicked(gameObject);
            }
        }
    }

    private void RefreshViewCount()
    {
        if (timesViewed == 0)
        {
            pageTexture.color = new Color(0.85f, 0.85f, 0.85f, 1f);            
        }
        else
        {
            pageTexture.color = Color.white;
        }
    }

	private void Update ()
	{
	    if (page != null)
	    {
            //When we are ready to display the thumbnail, pass the texture onto our texture object
            if (page.preview.status == Resource.Status.Valid)
            {
                int viewCount = page.TimesViewed;
                if (viewCount != timesViewed)
                {
                    timesViewed = viewCount;
                    RefreshViewCount();
                }
            }
            else
            {
                pageTexture.color = Color.gray;

                //Ensure this resource will download first.
                if (page.preview.downloadPriority != 10)
                {
                    page.preview.downloadPriority = 10;
                    PagePackManager.Instance.ReorderPendingDownloads();
                }
            }
	    }
	}
}
