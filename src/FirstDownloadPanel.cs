using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Encapsulates the behavior of the first-download panel, allowing users to download all unlocked content
/// for free over WiFi.
/// </summary>
public class FirstDownloadPanel : MonoBehaviour {
	public GameObject yesButtonGO, noButtonGO;
	
	/// <summary>
	/// Records when the panel was shown; the button handlers ignore clicks within one second of
	/// this.
	/// </summary>
	private float TimeShown;
	
	
	private void Start () {
		// all inactive to prevent delegates getting called
		transform.localPosition = Vector3.zero;
		UIEventListener.Get(yesButtonGO).onClick += OnYesButtonClicked;
		UIEventListener.Get(noButtonGO).onClick += OnNoButtonClicked;
		NGUITools.SetActive(gameObject, false);
	}
	
	/// <summary>
	/// Gets whether this panel should be displayed to the user, depending on whether it's the first
	/// time the user has run the app and they are on WiFi.
	/// </summary>
	/// <returns><c>true</c> if the panel should be shown; otherwise, <c>false</c>.</returns>
	public bool ShouldShow() {
		// don't show if the setting is off
		if (!AppSettings.Instance.showFirstRunDownloadPopup) return false;

		// show only if this is the first run of the app and the user is on WiFi
		return (PlayerPrefs.GetInt("IsFirstRun", 1) == 1 
				&& Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork);
	}
	
    /// <summary>
    /// Show the panel.
    /// </summary>
    public void Show() {
		NGUITools.SetActive(gameObject, true);
		// Clearing the flag when the panel is shown means ShouldShow returns false on later runs,
		// whichever button is pressed.
		PlayerPrefs.SetInt("IsFirstRun", 0);
		
		TimeShown = Time.time;
    }
	
	/// <summary>
	/// Hide the panel.
	/// </summary>
	public void Hide() {
		NGUITools.SetActive(gameObject, false);
	}

    /// <summary>
    /// Handle the yes button being clicked.
    /// </summary>
    /// <param name="sender">Sender.</param>
	private void OnYesButtonClicked(GameObject sender) {
		// Ignores clicks for one second after Show, so a tap meant for an earlier screen cannot
		// accept the download.
		if(Time.time - TimeShown > 1) {
			DownloadUnlockedContent();
			NGUITools.SetActive(gameObject, false);
		}
	}

    /// <summary>
    /// Handle the no button being clicked.
    /// </summary>
    /// <param name="sender">Sender.</param>
	private void OnNoButtonClicked(GameObject sender) {
		if(Time.time - TimeShown > 1) {
			Hide();
		}
	}
	
    /// <summary>
    /// Initiate downloading of all unlocked content.
    /// </summary>
	private void DownloadUnlockedContent() {
		int num = 0;
		int pagePackSize = 0;
		List<PagePack> pagesToDownload = new List<PagePack>();
		// Only unlocked packs shown in the UI are counted, and only those whose strategy is
		// DownloadCurrent or UpdateToLatest. For UpdateToLatest the size comes from LatestPagePack
		// instead of the pack itself.
		foreach(PagePack p in PagePackManager.Instance.pagePacks) {
			if (p != null && p.Unlocked && p.ShowInUI) {
				switch(p.currentUpdateStrategy) {
				case PagePack.UpdateStrategy.DownloadCurrent:
					num++;
					Logger.Log(this, p.name);
					pagePackSize += p.PagePackPayload(true);
					pagesToDownload.Add(p);
					break;
				case PagePack.UpdateStrategy.UpdateToLatest:
					num++;
					Logger.Log(this, p.name);
					pagePackSize += p.LatestPagePack.PagePackPayload(true);
					pagesToDownload.Add(p);
					break;
				default:
					break;
				}
			}
		}
		// The total size is only logged here. Downloads start after the loop so that the count and
		// size are complete first.
		Logger.Log(this, num + " Page packs to download, totaling " + FileUtils.FilesizeString(pagePackSize));
		
		// trigger downloads
		foreach(PagePack p in pagesToDownload) p.DoUpdateStrategy();
	}
}
