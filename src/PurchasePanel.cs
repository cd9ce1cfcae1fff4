/*
 * Shows the lock screen for a page whose pack is not yet purchased: a grid of buttons for every
 * page in that pack, a localized unlock message, the pack price, buy and restore buttons, and a
 * tappable full-size preview of any page. ShowPurchaseMessage sets currentPage and rebuilds the
 * grid only when the page changes. While a page is set, Update re-checks the store state every
 * frame. Each page button starts the ShowPreview coroutine, which asks TextureManager for the
 * preview and waits on the loadingPreview flag that PreviewLoaded clears. HidePurchasePanel and a
 * tap on the preview both release that texture, and HidePurchasePanel also clears currentPage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PurchasePanel : MonoBehaviour
{
	public UILabel packLabel;
	public UILabel pageLabel;
	public UILabel purchaseMessageLabel;

	// Preview
	public GameObject previewPanel;
	public GameObject previewCollider;
	public UITexture previewTexture;
	/// <summary>
	/// Cleared by PreviewLoaded. ShowPreview sets it back to true before each request and waits
	/// until it turns false.
	/// </summary>
	private bool loadingPreview = true;

	public GameObject pageButtonPrefab;
	public UIGrid pagesGrid;
	/// <summary>
	/// Holds the page buttons built for the current pack. It is cleared whenever the grid children
	/// are destroyed, so it never keeps destroyed items.
	/// </summary>
	private List<PageUIItem> pagesObjects;

	public GameObject purchaseButtonGO;
	public UILabel priceLabel;

	public GameObject purchaseProblemGroupGO;

	public GameObject alreadyPurchasedButtonGO;

	/// <summary>
	/// Null until ShowPurchaseMessage runs, and null again after HidePurchasePanel. The click
	/// handlers and Update do nothing while it is null.
	/// </summary>
	public ColARTarget currentPage { get; private set; }

	void Awake()
	{
		// Allocated in Awake so the list exists before ShowPurchaseMessage or HidePurchasePanel
		// can be called from other components.
		pagesObjects = new List<PageUIItem>();
	}

	void Start()
	{
		transform.localPosition = Vector3.zero;
		UIEventListener.Get(purchaseButtonGO).onClick 			+= OnPurchaseClicked;

		UIEventListener.Get(alreadyPurchasedButtonGO).onClick 	+= OnAlreadyPurchasedClicked;
        UIEventListener.Get(previewCollider).onClick            += PreviewColliderClicked;
    }

    void OnEnable()
    {
        // Re-applies the texts each time the panel is shown. This also resets the restore button
        // label left over from an earlier restore attempt.
        OnLocalize();
    }

    /// <summary>
    /// Runs every frame from Update. The buy and restore buttons appear only when the pack's store
    /// product is valid and the device can make payments; otherwise the problem group replaces
    /// them.
    /// </summary>
    void RefreshPurchaseInfo()
	{
		PagePack selectedPack = currentPage.page.ownerPack;
		if (selectedPack.iapProduct.valid && IAPManager.Instance.InAppPurchase.CanMakePayments)
		{
			priceLabel.text = selectedPack.iapProduct.formattedPrice;
			NGUITools.SetActive(purchaseButtonGO, true);
			NGUITools.SetActive(alreadyPurchasedButtonGO, true);
			NGUITools.SetActive(purchaseProblemGroupGO, false);
		}
		else
		{
			NGUITools.SetActive(purchaseButtonGO, false);
			NGUITools.SetActive(alreadyPurchasedButtonGO, false);
			NGUITools.SetActive(purchaseProblemGroupGO, true);
		}
	}

	void OnPurchaseClicked(GameObject sender)
	{
		if (currentPage == null)
		{
			return;
		}

		UIController.Instance.PurchasePagePack(currentPage.page.ownerPack);

	}

	void OnAlreadyPurchasedClicked(GameObject sender)
	{
		if (currentPage == null)
		{
			return;
		}
		
		Logger.Log(this, "User wants to restore purchases. Already purchased pack: " + currentPage.page.ownerPack.code);
		
		StartCoroutine(AlreadyPurchasedCo());
		
	}

	IEnumerator AlreadyPurchasedCo()
	{
		UILabel buttonLabel = alreadyPurchasedButtonGO.GetComponentInChildren<UILabel>();
		Collider buttonCollider = alreadyPurchasedButtonGO.GetComponentInChildren<Collider>();
		
		// Shows a waiting text while the restore is pending.
		buttonLabel.GetComponent<UILocalize>().key = "General.PleaseWait";
		buttonLabel.SendMessage("OnLocalize");
		
		// Blocks further taps so a second restore cannot start before the first one reports back.
		buttonCollider.enabled = false;
		
		// The callback picks the label from the outcome. A successful restore still reports "not
		// yet purchased" when this pack's product is not marked purchased afterwards. The button
		// is re-enabled in every case.
		yield return IAPManager.Instance.InAppPurchase.RestorePurchasesWithResult(
			(bool restoreSuccessful) => {
				if (restoreSuccessful)
				{
					bool purchased = currentPage.page.ownerPack.iapProduct.purchased;
					if (!purchased)
					{
						buttonLabel.GetComponent<UILocalize>().key = "PagePacks.NotYetPurchased";
						buttonLabel.SendMessage("OnLocalize");
					}
					else
					{
						buttonLabel.GetComponent<UILocalize>().key = "PagePacks.PurchaseRestored";
						buttonLabel.SendMessage("OnLocalize");
					}
				}
				else 
				{
					buttonLabel.GetComponent<UILocalize>().key = "PagePacks.CouldNotRestore";
					buttonLabel.SendMessage("OnLocalize");
				}
				
				buttonCollider.enabled = true;
			});
	}

	void Update()
	{
		if(currentPage != null)
		{
			RefreshPurchaseInfo();
		}
	}

	
	void OnLocalize()
	{
		if(currentPage != null)
		{
			ShowPurchaseMessage(currentPage);
		}

		// Resets the restore button to its default text, replacing any result that
		// AlreadyPurchasedCo left on it.
		UILabel buttonLabel = alreadyPurchasedButtonGO.GetComponentInChildren<UILabel>();
		
		buttonLabel.GetComponent<UILocalize>().key = "PagePacks.AlreadyPurchased";
		buttonLabel.SendMessage("OnLocalize");
	}
	
	public void ShowPurchaseMessage(ColARTarget page)
	{
		// Compared before currentPage is assigned. Calling again with the same page, as OnLocalize
		// does, only refreshes the texts and keeps the existing buttons.
		if (currentPage != page)
		{
			//	Create page buttons for this pack
			Utility.DestroyAllChildren(pagesGrid.transform);
			pagesObjects.Clear();

			pagesGrid.maxPerLine = 4;
			//	480 = total width of items
			float cellSize = 480 / pagesGrid.maxPerLine;
			pagesGrid.cellWidth = cellSize;
			pagesGrid.cellHeight = cellSize;

			foreach (Page pageData in page.page.ownerPack.pages)
			{
				AddButtonForPage(pageData, cellSize);
			}

			// Asks the grid to lay out the newly added children.
			pagesGrid.repositionNow = true;
		}

		currentPage = page;
		
		PagePack selectedPack = currentPage.page.ownerPack;
		
		pageLabel.text = LocalizationManager.Instance.GetLocalizedValue(currentPage.page.names);
		packLabel.text = LocalizationManager.Instance.GetLocalizedValue(selectedPack.names);
		
		if(selectedPack != null)
		{
			// The localized template holds [PAGE] and [PAGE_PACK] placeholders. The pack name is
			// wrapped in NGUI color markup so it renders white.
			string purchaseMessage = Localization.Get("Play.TapToUnlock");
			
			UnityEngine.Debug.Log (purchaseMessage);
			
			purchaseMessage = purchaseMessage.Replace("[PAGE]", LocalizationManager.Instance.GetLocalizedValue(currentPage.page.names));
			purchaseMessage = purchaseMessage.Replace("[PAGE_PACK]",  "[FFFFFF]" + LocalizationManager.Instance.GetLocalizedValue(selectedPack.names) + "[-]");

			purchaseMessageLabel.text = purchaseMessage;
		}
	}

	public void HidePurchasePanel()
	{
		Utility.DestroyAllChildren(pagesGrid.transform);
		pagesObjects.Clear();

		// Releases the preview texture that was requested with the PreviewLoaded callback.
		TextureManager.Instance.ReleaseTexture(PreviewLoaded);

		currentPage = null;
	}

	private void AddButtonForPage(Page page, float cellSize)
	{
		GameObject pageButtonGO = NGUITools.AddChild(pagesGrid.gameObject, pageButtonPrefab);
		pageButtonGO.name = page.orderWithinPack + " Button for " + (page.code);

		PageUIItem pageButton = pageButtonGO.GetComponent<PageUIItem>();
		pageButton.Initialize(cellSize, page);

		// The handler reads the PageUIItem from the clicked object rather than from the local
		// variable, then starts a preview coroutine for it.
		pageButton.OnClicked += (sender) =>
		{
			PageUIItem pageButtonSender = sender.GetComponent<PageUIItem>();

			StartCoroutine(ShowPreview(pageButtonSender));
		};

		pagesObjects.Add(pageButton);
	}

    /// <summary>  
    /// hide the preview panel and clear loaded textures
    /// </summary>  
    private void PreviewColliderClicked(GameObject GO)
    {
        //hide the preview panel
        NGUITools.SetActive(previewPanel, false);

        // clear
        TextureManager.Instance.ReleaseTexture(PreviewLoaded);
    }

    /// <summary>  
    /// Sets the texture of the preview panel
    /// </summary>  
    /// <param name="tex">the page preview image</param>  
    private void PreviewLoaded(Texture2D tex)
    {
        //set the preview panel
        previewTexture.mainTexture = tex;

        //preview is loaded
        loadingPreview = false;
    }

    /// <summary>  
    /// Shows the preview on the preview panel
    /// </summary>  
    /// <param name="pageUIItem">the page of which the preview should be shown</param>  
    private IEnumerator ShowPreview(PageUIItem pageUIItem)
    {
        if (pageUIItem == null)
        {
            Logger.LogError(this, "Cannot display preview for null page UI item");
            yield break;
        }

        Logger.Log(this, "Showing preview for page " + pageUIItem.page.code);

        //resource is not valid
        if (pageUIItem.page.preview.status != Resource.Status.Valid)
        {
            Logger.LogError(this, "Cannot display preview if resource is not valid");
            yield break;
        }

        //get the texture resource
        loadingPreview = true;
        // The flag is set before this call on purpose. If PreviewLoaded runs at once, the flag is
        // already cleared and the wait below returns immediately.
        TextureManager.Instance.RequestTexture(pageUIItem.page.preview, PreviewLoaded);

        //wait until preview has been loaded
        yield return new WaitUntil(() => !loadingPreview);

        //check if there is a texture to display
        if(previewTexture.mainTexture == null)
        {
            // Reached when the loader handed back no texture; the preview panel stays hidden.
            Logger.LogError(this, "No page preview texture to display");
            yield break;
        }
        
        //resize since preview texture is still getting bigger in inspector
        float textureAspect = (float)previewTexture.mainTexture.height / (float)previewTexture.mainTexture.width;

        //also make it a bit bigger
        float w;
        float h;
        // Width is fixed at 450 unless that makes the height exceed 500. Example: a preview 800
        // wide and 1200 high has aspect 1.5, which gives 450 by 675. The height is then clamped to
        // 500 and the width becomes 333.3, stored as 333 by 500 after the int casts.
        ComputeSize(textureAspect, 450.0f, 500.0f, out w, out h);
        previewTexture.width = (int)w;
        previewTexture.height = (int)h;

        //show the preview panel
        NGUITools.SetActive(previewPanel, true);
    }

    /// <summary>
    /// Fits a box with the given height-to-width ratio to targetWidth. When the height would exceed
    /// maxHeight, both sides shrink so the ratio is kept.
    /// </summary>
    private void ComputeSize(float aspect, float targetWidth, float maxHeight, out float w, out float h)
    {
        w = targetWidth;
        h = w * aspect;
        if (h > maxHeight)
        {
            h = maxHeight;
            w = h / aspect;
        }
    }

}
