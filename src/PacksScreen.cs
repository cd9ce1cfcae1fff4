/*
 * Builds and maintains a scrolling grid of page pack list items, one for each pack passed to
 * InitializePagePackListItem, and wires buttons that restore purchases, forget unlocks and
 * download unlocked content. Awake sizes the grid, its collider and its scrollbar to the screen
 * width. Adds, removes and refreshes each run as coroutines that wait for the end of the frame
 * before the grid repositions. packListItems is the shared record that the refresh, download and
 * thumbnail passes walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PacksScreen : UIScreen {
	bool screenActive = false;
	
	/// <summary>
	/// Holds every created item, shown or hidden, and removal takes items out of it as well as
	/// destroying them.
	/// </summary>
	List<PackListItem> packListItems = new List<PackListItem>();

	public float pagePackTableWidth { get; private set; }
	public int numPacksPerRow { get; private set; }
	
	public UIGrid packGrid;
	public GameObject forgetButtonGO;
	public GameObject restoreButtonGO;
	public GameObject downloadUnlockedButtonGO;
	
	public bool useForgetButton = false;

	public GameObject packListItemPrefab;

	public GameObject pagePacksGroup;
	public GameObject pagePacksDraggablePanel;
	public GameObject pagePacksScrollbar;
	
	void AddPackListItem(PagePack pagePack) {
		Logger.Log (this, "Adding list item for page pack: " + pagePack.code);
		GameObject itemGO = NGUITools.AddChild(packGrid.gameObject, packListItemPrefab);
		PackListItem ppItem = itemGO.GetComponent<PackListItem>();
		ppItem.Initialize(pagePack);

		// Hidden packs are still tracked, so a later display refresh can show them.
		packListItems.Add(ppItem);
		
		// No FOUC.
		NGUITools.SetActive(itemGO, pagePack.ShowInUI);
	}
	
	void Awake() {
		// Determine number of packs before Start().
		numPacksPerRow = 2;

		if (UIController.Instance.UIActualWidth > 700) {
			numPacksPerRow = 3;
		}

		packGrid.maxPerLine = numPacksPerRow;
		packGrid.Reposition();

		// Resize page pack list widths.
		float totalWidth = numPacksPerRow * packGrid.cellWidth;
		// For example, 3 per row with a cellWidth of 300 gives a total of 900: the collider
		// becomes 900 wide, the grid starts at x -450 so the rows centre on the group, and the
		// scrollbar sits at x 460.
		BoxCollider packGroupBC = pagePacksGroup.GetComponent<Collider>() as BoxCollider;
		packGroupBC.size = new Vector3(totalWidth, packGroupBC.size.y, 1f);
		packGrid.transform.localPosition = new Vector3(-totalWidth/2f, 0, 0);
		
		// Scrollbar off to the side.
		pagePacksScrollbar.transform.localPosition = new Vector3(totalWidth/2f + 10f, 400, 0f);
		
		// Clear out packs.
		Utility.DestroyAllChildren(packGrid.transform);
		
		// The useForgetButton value at Awake time decides whether the button is wired or
		// destroyed.
		SetupForgetButton();

		UIEventListener.Get (restoreButtonGO).onClick += delegate(GameObject sender) {
			RestorePurchases();

		};

		UIEventListener.Get (downloadUnlockedButtonGO).onClick += delegate(GameObject sender) {
			DownloadUnlockedContent();

		};
	}

	void SetupForgetButton() {
		if (useForgetButton) {
			UIEventListener.Get (forgetButtonGO).onClick += delegate(GameObject sender) {
				IAPManager.Instance.InAppPurchase.ForgetUnlocked();
			};

		} else {
			Destroy(forgetButtonGO);
		}
	}

	/// <summary>
	/// Works in two passes: the first counts the items and totals their payload size for the log,
	/// and the second starts each selected pack's update strategy. Only unlocked packs that are
	/// shown in the UI and set to DownloadCurrent or UpdateToLatest qualify; any other strategy
	/// falls through the switch.
	/// </summary>
	void DownloadUnlockedContent() {
		// How much content are we preparing to download?
		int numPacksPrepared = 0;
		int totalPackDataSize = 0;

		List<PagePack> packsPrepared = new List<PagePack>();

		foreach (PackListItem item in packListItems) {
			// Make sure it's visible.
			PagePack pack = item.pagePack;
			
			if (pack != null && pack.Unlocked && pack.ShowInUI) {
				switch (pack.currentUpdateStrategy) {
				case PagePack.UpdateStrategy.DownloadCurrent:
					numPacksPrepared++;
					Logger.Log(this, pack.name);
					totalPackDataSize += pack.PagePackPayload(true);
					packsPrepared.Add(pack);
					break;
				case PagePack.UpdateStrategy.UpdateToLatest:
					numPacksPrepared++;
					Logger.Log(this, pack.name);
					// An upgrade counts the latest version's payload, not the current one's.
					totalPackDataSize += pack.LatestPagePack.PagePackPayload(true);
					packsPrepared.Add(pack);
					break;	
				}
			}
		}

		Logger.Log(this, numPacksPrepared + " Page packs to download, totaling " + FileUtils.FilesizeString(totalPackDataSize));

		foreach (PagePack pack in packsPrepared) {
			pack.DoUpdateStrategy();
		}
	}

	/// <summary>
	/// The restore and its analytics event run only when the parental gate reports success.
	/// </summary>
	void RestorePurchases() {
		UIController.Instance.ShowParentalGate(ParentalGatePanel.GatedAccessType.InAppPurchaseRefresh, (success) =>
		{
			if(success) {
				IAPManager.Instance.InAppPurchase.RestorePurchases();
				AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PURCHASE, AnalyticsManager.GA_EV_PURRESTORED, string.Empty, 0);
			}
		});
	}

	public void InitializePagePackListItem(PagePack pagePack) {
		StartCoroutine(AddPackListItemProcess(pagePack));
	}
	
	IEnumerator AddPackListItemProcess(PagePack pagePack) {
		AddPackListItem(pagePack);
		
		// Waiting lets the new child take its active state before the grid lays itself out again.
		yield return new WaitForEndOfFrame();
		
		packGrid.repositionNow = true;
		packGrid.Reposition();
		
		yield break;
	}

	public void RefreshPagePacksForDisplay() {
		StartCoroutine(RefreshPagePacksForDisplayCo());
	}

	IEnumerator RefreshPagePacksForDisplayCo() {
		// Show / hide.
		foreach (PackListItem item in packListItems) {
			// Prefixes the name with the pack's order, so order 3 and name Animals give "3 Page
			// Pack: Animals".
			item.name = PagePackManager.Instance.GetPagePackOrder(item.pagePack.code) + " Page Pack: " + item.pagePack.name;
			NGUITools.SetActive(item.gameObject, item.pagePack.ShowInUI);			
		}
		
		yield return new WaitForEndOfFrame();
		
		packGrid.repositionNow = true;
		
		yield break;
	}
	
	public void RefreshTableLayout() {
		StartCoroutine(RefreshTableLayoutCo());
	}
	
	IEnumerator RefreshTableLayoutCo() {		
		yield return new WaitForEndOfFrame();
		
		packGrid.repositionNow = true;
		
		yield return new WaitForEndOfFrame();
		
		yield break;
	}
	
	public void RemovePagePackListItem(PagePack pagePack) {
		StartCoroutine(RemovePagePackProcess(pagePack));
	}
	
	IEnumerator RemovePagePackProcess(PagePack pagePack) {
		Logger.Log (this, "Removing UI item for page pack: " + pagePack.code);
		
		// Takes the first item whose pack compares equal with ==; if none is found, the method
		// only logs an error.
		PackListItem ppUI = packListItems.Where(p => p.pagePack == pagePack).FirstOrDefault();
		
		if (ppUI == null) {
			Logger.LogError (this, "Could not find page pack to remove from UI");
		} else {
			packListItems.Remove(ppUI);
			UnityEngine.Object.Destroy(ppUI.gameObject);
		}
		
		// Destroy takes effect after the current update, so waiting keeps the removed item out of
		// the repositioned grid.
		yield return new WaitForEndOfFrame();
		
		packGrid.repositionNow = true;
		packGrid.Reposition();
		
		yield break;
	}
	
	public void BecameActive() {
		screenActive = true;

		IAPManager.Instance.InAppPurchase.InAppPurchaseRefresh();

		// Make sure displays are good.
		foreach (PackListItem ppUI in packListItems) {
			ppUI.LoadThumbnail();
		}

		// Need to hide/show cover images.
		RefreshPagePacksForDisplay();
	}
	
	public void BecameInactive() {
		screenActive = false;
		
		// To save memory, destroy thumbnails of page packs.
		foreach (PackListItem ppUI in packListItems) {
			// Pairs with LoadThumbnail in BecameActive, which reloads the thumbnails on the next
			// activation.
			ppUI.UnloadThumbnail();
		}
	}
}
