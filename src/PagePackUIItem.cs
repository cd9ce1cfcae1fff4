/*
 * Shows one page pack as a card: text fields, thumbnail, a grid of page buttons, buy, bought or
 * problem controls, and an update strip with download progress. Initialize fills the card from the
 * pack and subscribes to the pack's update-strategy event and to the purchase change handler.
 * OnDestroy removes those subscriptions and releases the thumbnail. RefreshPurchaseInfo chooses
 * the purchase group and broadcasts OnLocalize, whose handler rereads the localized text and calls
 * RefreshUpdateInfo to set the strip from the pack's strategy. Update polls the download state
 * every frame and takes over the strip while data downloads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PagePackUIItem : MonoBehaviour {
	public PagePack pagePack;
	
	/// <summary>
	/// Stays empty while the price label shows the store's formatted price. Otherwise it holds a
	/// localization key that OnLocalize uses to fill the label.
	/// </summary>
	string priceLabelLocalizationKey = string.Empty;
	
	public UILabel packNameLabel;
	public UILabel packDescriptionLabel;
	public UILabel packCompanyLabel;
	public UILabel pageCountLabel;
	public UILabel packPriceLabel;
	
	public GameObject buyButtonGroupGO;
	public GameObject buyButton;
	public UILabel buyButtonLabel;
	
	public GameObject boughtGroupGO;
	public UILabel boughtLabel;
	
	public GameObject problemGroupGO;
	
	public UITable layoutTable;
	public UIGrid pagesGrid;
	/// <summary>
	/// Created in Awake, so Initialize must not run before Awake.
	/// </summary>
	List<PageUIItem> pagesObjects;

	public UITexture thumbnailTex;
	
	public UIProgressBar downloadProgress;
	public UILabel progressLabel;

	public UISprite updateStripBackground;
	public GameObject updateButton;
	public UILabel updateButtonLabel;
	public UISprite updateButtonSprite;
	public UILabel updateStatusLabel;

	public GameObject pageButtonPrefab;

	public event UIEventListener.VoidDelegate OnPageButtonClicked;
	
	void Awake() {
		pagesObjects = new List<PageUIItem>();
	}
	
	public void Initialize(PagePack pp) {
		Logger.Log(this, "Initializing page pack UI item: " + pp.code);

		// Destroy existing pages.
		Utility.DestroyAllChildren(pagesGrid.transform);
		// Clearing both the children and the list lets a later Initialize rebuild the page buttons
		// for another pack.
		pagesObjects.Clear();
		
		pagePack = pp;
		name = PagePackManager.Instance.GetPagePackOrder( pagePack.code ) + " Page Pack: " + pagePack.name;
		
		packCompanyLabel.text = pagePack.companyName;
		
		pageCountLabel.text = pagePack.pages.Count.ToString();

		TextureManager.Instance.RequestTexture(pagePack.thumbnail, ThumbnailLoaded, 10);

		// Set the maximum items per row.
		pagesGrid.maxPerLine = UIController.Instance.pagesScreen.numPagesPerRow;

		// Cells are square and split the table width evenly; for example, a width of 600 with 4
		// per row gives cells of 150 by 150.
		float cellSize = UIController.Instance.pagesScreen.pagePackTableWidth / pagesGrid.maxPerLine;

		// Adjust the capacity of the pages UI grid.
		pagesGrid.cellWidth = cellSize;
		pagesGrid.cellHeight = cellSize;

		foreach (Page page in pagePack.pages) {
			// Create buttons for pages of correct size.
			AddButtonForPage(page);
		}
		
		// The update strip starts hidden, and RefreshUpdateInfo below turns on what the pack's
		// strategy needs.
		NGUITools.SetActive(updateStripBackground.gameObject, false);
		NGUITools.SetActive(downloadProgress.gameObject, false);
		NGUITools.SetActive(updateStatusLabel.gameObject, false);

		// Need to watch our status changes.
		pagePack.OnUpdateStrategyChanged += HandleUpdateStrategyChanged;

		UIEventListener.Get (updateButton).onClick += delegate(GameObject sender) {
			DoUpdate();
		};
		
		UIEventListener.Get (buyButton).onClick += delegate(GameObject sender) {
			DoPurchase();
		};
		
		// Add delegate for changes in purchase status.
		IAPManager.Instance.InAppPurchase.changeHandler += RefreshPurchaseInfo;
		RefreshUpdateInfo();
		RefreshPurchaseInfo();

		pagesGrid.onReposition = ArrangePagesGrid;
		pagesGrid.repositionNow = true;
	}

	void HandleUpdateStrategyChanged(PagePack pp) {
		RefreshUpdateInfo();
	}

	void ThumbnailLoaded(Texture2D tex) {
		thumbnailTex.mainTexture = tex;
	}
	
	void OnDestroy() {
		// TextureManager first
		TextureManager.Instance.ReleaseTexture(ThumbnailLoaded);
		// Clean up our events.
		try {
			// A NullReferenceException while unsubscribing ends the cleanup quietly instead of
			// leaving OnDestroy.
			if (pagePack != null) {
				pagePack.OnUpdateStrategyChanged -= HandleUpdateStrategyChanged;
			}
			if (IAPManager.Instance != null) {
				IAPManager.Instance.InAppPurchase.changeHandler -= RefreshPurchaseInfo;
			}
		} catch (NullReferenceException) {
			return;
		}
	}
	
	void AddButtonForPage(Page page) {
		GameObject pageButtonGO = NGUITools.AddChild(pagesGrid.gameObject, pageButtonPrefab);
		pageButtonGO.name = page.orderWithinPack + " Button for " + page.code;
		
		PageUIItem pageUIItem = pageButtonGO.GetComponent<PageUIItem>();
		pageUIItem.Initialize(this, page);
		
		// Forwards each page button click to this item's listeners; the null check covers the case
		// of no subscribers.
		pageUIItem.OnClicked += delegate(GameObject go) {
			if (OnPageButtonClicked != null) {
				OnPageButtonClicked(go);
			}
		};

		pagesObjects.Add(pageUIItem);
	}
	
	void Update() {
		// While either kind of data downloads, the progress bar replaces the update button. When
		// downloading stops, only the bar is hidden, and the strip stays as RefreshUpdateInfo last
		// set it.
		bool downloading = ((pagePack.IsDownloadingOnDemandData() || pagePack.IsDownloadingRequiredData()));

		NGUITools.SetActive(downloadProgress.gameObject, downloading);

		if (downloading) {
			NGUITools.SetActive(updateStripBackground.gameObject, true);
			NGUITools.SetActive(updateButton.gameObject, false);
			
			float progress = pagePack.DataDownloadProgress();
			
			// P0 prints a whole percentage in the current culture, so a value of 0.42 shows as 42
			// percent.
			progressLabel.text = progress.ToString("P0");
			downloadProgress.value = progress;
			updateStatusLabel.text = string.Empty;
		}
	}
	
	void RefreshUpdateInfo() {
		if (pagePack == null) {
			return;
		}

		// A pack whose required purchase isn't confirmed starts with the strip hidden. The
		// strategy switch below then sets these same three objects for each strategy it lists.
		if (pagePack.requiresIAP && (pagePack.iapProduct == null || !pagePack.iapProduct.purchased)) {
			NGUITools.SetActive(updateButton.gameObject, false);
			NGUITools.SetActive(updateStatusLabel.gameObject, false);
			NGUITools.SetActive(updateStripBackground.gameObject, false);
		}

		switch (pagePack.currentUpdateStrategy) {
		case PagePack.UpdateStrategy.NotRequired:
			NGUITools.SetActive(updateButton.gameObject, false);
			NGUITools.SetActive(updateStatusLabel.gameObject, false);
			NGUITools.SetActive(updateStripBackground.gameObject, false);
			break;
		case PagePack.UpdateStrategy.DownloadCurrent: 
			// Update Current Version.
			NGUITools.SetActive(updateButton.gameObject, true);
			NGUITools.SetActive(updateStatusLabel.gameObject, true);
			NGUITools.SetActive(updateStripBackground.gameObject, true);

			string currentUpdateLabel = Localization.Get("PagePacks.DownloadSize", true);
			
			// The [SIZE] placeholder in the localized text is replaced with the current version's
			// payload as a readable file size.
			currentUpdateLabel = currentUpdateLabel.Replace("[SIZE]", FileUtils.FilesizeString(pagePack.PagePackPayload(true)));
			
			updateStatusLabel.text = currentUpdateLabel;
			break;
		case PagePack.UpdateStrategy.UpdateToLatest:
			// Update To Latest Version.
			NGUITools.SetActive(updateButton.gameObject, true);
			NGUITools.SetActive(updateStatusLabel.gameObject, true);
			NGUITools.SetActive(updateStripBackground.gameObject, true);

			string latestUpdateLabel = Localization.Get("PagePacks.DownloadSize", true);
			
			latestUpdateLabel = latestUpdateLabel.Replace("[SIZE]", FileUtils.FilesizeString(pagePack.LatestPagePack.PagePackPayload(true)));
			
			updateStatusLabel.text = latestUpdateLabel;
			break;
		// Shows the status text with no update button.
		case PagePack.UpdateStrategy.RequireAppUpdate:
			// Require App Update.
			NGUITools.SetActive(updateButton.gameObject, false);
			NGUITools.SetActive(updateStatusLabel.gameObject, true);
			NGUITools.SetActive(updateStripBackground.gameObject, true);
			updateStatusLabel.text = Localization.Get ("PagePacks.AppUpdateRequired", true);
			break;
		}
		
		ArrangePagesGrid();
	}
	
	void DoUpdate() {
		pagePack.DoUpdateStrategy();
		// Hides the button at once, and Update keeps it hidden while the download runs.
		NGUITools.SetActive(updateButton.gameObject, false);
	}

	public void DoLayout(float width) {
		// Rounds to whole pixels, so 333.6 becomes 334.
		base.GetComponent<UIWidget>().width = Mathf.RoundToInt(width);
	}
	
	void ArrangePagesGrid()	{
	}
	
	void ArrangePagesTable() {
	}
	
	void DoPurchase() {
		Logger.Log (this, "Purchase button pressed for " + pagePack.code);
		UIController.Instance.PurchasePagePack(pagePack);
	}
	
	#region InAppPurchase delegate methods
	
	void ShowBuyGroup(bool s) {
		NGUITools.SetActive(buyButtonGroupGO, s);
	}
	
	void ShowBoughtGroup(bool s) {
		NGUITools.SetActive(boughtGroupGO, s);
	}

	void ShowProblemGroup(bool s) {
		NGUITools.SetActive(problemGroupGO, s);
	}
	
	/// <summary>
	/// Exactly one of the buy, bought and problem groups ends up shown; the one exception is a null
	/// pack, which hides all three.
	/// </summary>
	public void RefreshPurchaseInfo() {
		if (pagePack == null) {
			Logger.LogError (this, "Page pack is null, cannot refresh purchase info");
			ShowBuyGroup(false);
			ShowBoughtGroup(false);
			ShowProblemGroup(false);
			return;
		}
		
		// Prepare text displays.
		packNameLabel.text = pagePack.name;
		packDescriptionLabel.text = pagePack.description;

		if (pagePack.requiresIAP) {
			if (pagePack.iapProduct == null) {
				Logger.LogError (this, "Could not find product for: " + pagePack.iapCode);
	
				// This shouldn't ever happen.
				ShowBuyGroup(false);
				ShowBoughtGroup(false);
				ShowProblemGroup(true);
				
			} else {
				// When the product isn't valid, neither the price label nor the localization key
				// changes here.
				if (pagePack.iapProduct.valid) {
					packPriceLabel.text = pagePack.iapProduct.formattedPrice;
					priceLabelLocalizationKey = string.Empty;
				}

				if (pagePack.iapProduct.purchased) {
					// Show bought.
					ShowBoughtGroup(true);
					UIController.Instance.SetLabelLocalizationKey(boughtLabel, "PagePacks.Unlocked", false);
					ShowBuyGroup(false);
					ShowProblemGroup(false);

				} else {
					// Do we have the ability to purchase?
					
					if (pagePack.iapProduct.valid && IAPManager.Instance.InAppPurchase.CanMakePayments) {
						// Show buy buttons.
						ShowBuyGroup(true);
						ShowBoughtGroup(false);
						ShowProblemGroup(false);
					} else {
						// Show problem.
						ShowBuyGroup(false);
						ShowBoughtGroup(false);
						ShowProblemGroup(true);
					}
				}
			}
		} else {
			ShowBuyGroup(false);
			ShowBoughtGroup(true);
			UIController.Instance.SetLabelLocalizationKey(boughtLabel, "PagePacks.Unlocked", false);

			// Free packs get their price text from this key when OnLocalize runs.
			priceLabelLocalizationKey = "PagePacks.Free";

			ShowProblemGroup(false);
		}

		// Refresh localization.
		BroadcastMessage("OnLocalize");
	}
	
	/// <summary>
	/// Runs whenever OnLocalize is broadcast, including from RefreshPurchaseInfo. It ends by
	/// refreshing the update strip, so the strip's localized text follows the language.
	/// </summary>
	private void OnLocalize() {
		if (pagePack == null)
			return;

		packNameLabel.text = LocalizationManager.Instance.GetLocalizedValue(pagePack.names);
		packDescriptionLabel.text = LocalizationManager.Instance.GetLocalizedValue(pagePack.descriptions);

		if (priceLabelLocalizationKey != string.Empty) {
			packPriceLabel.text = Localization.Get (priceLabelLocalizationKey, true);
		}
		
		RefreshUpdateInfo();
	}
	
	#endregion InAppPurchase delegatee methods
}
