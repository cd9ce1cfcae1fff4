using UnityEngine;

/// <summary>
/// Panel that will display a message to suggest the need to download resource 
/// for a selected context. 
/// </summary>
public class UpdatePanel : MonoBehaviour
{
    /// <summary>
    /// Labels to see the Page its preview picture and the message 
    /// it will have to offer the update
    /// </summary>
    public UILabel packLabel;
    public UILabel pageLabel;
    public UILabel updateMessageLabel;
    public UILabel downloadMessageLabel;
    public UITexture pageThumbTexture;

    /// <summary>
    /// Update call and Skip update button related widgets.
    /// </summary>
    public GameObject downloadButtonGO;
    public UILabel updateLabel;
    public GameObject ButtonLeftAnchorGO;
    public GameObject ButtonMidAnchorGO;
    public GameObject ButtonRightAnchorGO;
    public GameObject skipButtonGO;

    /// <summary>
    /// Bar to show the progress of the update and the shroud to stop clicks
    /// </summary>
    public UIProgressBar downloadProgress;
    public UILabel progressLabel;
    public GameObject panelHitGO;
    public GameObject progressBarGroup;
    public UILabel packPageCountLabel;

    /// <summary>
    /// Remembers whether the last arrangement included the skip button, so ShowProgress can restore
    /// it each frame after hiding it during a download.
    /// </summary>
    private bool showSkipButton = false;
    /// <summary>
    /// Set by UpdateText. While it is true, ShowProgress re-runs OnLocalize every frame in the
    /// prompt states, and nothing here sets it back to false.
    /// </summary>
    private bool doesRequireUpdate = false;
    private enum ButtonArrangement
    {
        SkipOnly,
        UpdateOnly,
        Both
    }
    public ColARTarget currentPage { get; private set; }

    void Start()
    {
        transform.localPosition = Vector3.zero;
        UIEventListener.Get(downloadButtonGO).onClick += OnDownloadClicked;
        // The hit area under the panel starts the same update as the download button, so a tap
        // anywhere on the panel counts as a download.
        UIEventListener.Get(panelHitGO).onClick += OnDownloadClicked;
        UIEventListener.Get(skipButtonGO).onClick += OnSkipClicked;
    }

    /// <summary>
    /// Refresh the message for the current page and hide the message labels
    /// </summary>
    void OnEnable()
    {
        // This does nothing until ShowDownloadMessage has assigned a page. Both message labels
        // start hidden, and the next ShowProgress call turns the right one back on.
        OnLocalize();
        NGUITools.SetActive(updateMessageLabel.gameObject, false);
        NGUITools.SetActive(downloadMessageLabel.gameObject, false);
    }

    /// <summary>
    /// Start the update for the current page
    /// </summary>
    private void OnDownloadClicked(GameObject sender)
    {
        DoUpdate();
    }

    /// <summary>
    /// Store the current time within the current update pack
    /// </summary>
    private void OnSkipClicked(GameObject sender)
    {
        // realtimeSinceStartup is in seconds and ignores Time.timeScale. Skipping only records the
        // time; it does not hide this panel.
        currentPage.page.ownerPack.skipUpdatePromptTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Download the current pack if new content needs it. Update to the latest if there is a newer version
    /// </summary>
    public void DoUpdate()
    {
        // This is null until ShowDownloadMessage has run at least once.
        if (currentPage == null)
        {
            return;
        }

        // Only the download and update strategies are recorded for analytics. Other strategies
        // still reach DoUpdateStrategy below.
        switch (currentPage.page.ownerPack.currentUpdateStrategy)
        {
            case (PagePack.UpdateStrategy.DownloadCurrent):
                AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PAGES, AnalyticsManager.GA_EV_PAGETRIGGERPACKDOWNLOAD, currentPage.PageCode);
                break;
            case (PagePack.UpdateStrategy.UpdateToLatest):
                AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_PAGES, AnalyticsManager.GA_EV_PAGETRIGGERPACKUPDATE, currentPage.PageCode);
                break;
        }

        // The pack is marked as viewed before its update strategy runs.
        currentPage.page.ownerPack.HasBeenViewed = true;

        currentPage.page.ownerPack.DoUpdateStrategy();
    }

    void Update()
    {
        // only show the progress once a page has been assigned
        if (currentPage != null)
        {
            // Runs every frame once a page is set, and reads currentPage.page.ownerPack without
            // null checks.
            ShowProgress();
        }
    }

    /// <summary>
    /// With both buttons, download sits on the left anchor and skip on the right. A single button
    /// takes the middle anchor.
    /// </summary>
    private void SetArrangement(ButtonArrangement arrangement)
    {
        switch (arrangement)
        {
            case (ButtonArrangement.Both):
                downloadButtonGO.GetComponent<UIWidget>().SetAnchor(ButtonLeftAnchorGO, 0, 0, 0, 0);
                skipButtonGO.GetComponent<UIWidget>().SetAnchor(ButtonRightAnchorGO, 0, 0, 0, 0);
                showSkipButton = true;
                NGUITools.SetActive(skipButtonGO, true);
                NGUITools.SetActive(downloadButtonGO, true);
                break;
            case (ButtonArrangement.UpdateOnly):
                downloadButtonGO.GetComponent<UIWidget>().SetAnchor(ButtonMidAnchorGO, 0, 0, 0, 0);
                showSkipButton = false;
                NGUITools.SetActive(skipButtonGO, false);
                NGUITools.SetActive(downloadButtonGO, true);
                break;
            case (ButtonArrangement.SkipOnly):
                skipButtonGO.GetComponent<UIWidget>().SetAnchor(ButtonMidAnchorGO, 0, 0, 0, 0);
                showSkipButton = true;
                NGUITools.SetActive(skipButtonGO, true);
                NGUITools.SetActive(downloadButtonGO, false);
                break;
        }
    }

    private void OnLocalize()
    {
        if (currentPage != null)
        {
            ShowDownloadMessage(currentPage);
        }
    }

    /// <summary>
    /// Attempt to show the panel appropriate for the pack that is being worked with
    /// </summary>
    public void ShowDownloadMessage(ColARTarget page)
    {
        currentPage = page;
        pageLabel.text = LocalizationManager.Instance.GetLocalizedValue(currentPage.page.names);
        packLabel.text = LocalizationManager.Instance.GetLocalizedValue(currentPage.page.ownerPack.names);

        var pack = currentPage.page.ownerPack;
        if (pack != null)
        {
            string message = string.Empty;
            // NotRequired falls to default, which leaves the message empty and keeps the previous
            // button arrangement.
            switch (pack.currentUpdateStrategy)
            {
                case PagePack.UpdateStrategy.DownloadCurrent:
                    message = Localization.Get("Play.TapToDownload", true);
                    SetArrangement(ButtonArrangement.UpdateOnly);
                    UIController.Instance.SetLabelLocalizationKey(updateLabel, "PagePacks.Download", true);
                    break;
                case PagePack.UpdateStrategy.UpdateToLatest:
                    message = Localization.Get("Play.TapToUpdate", true);
                    // Skipping is offered only when the installed pack is still usable. Any other
                    // status forces the update.
                    if (pack.status == PagePack.Status.Complete ||
                        pack.status == PagePack.Status.MissingNonEssentials)
                    {
                        SetArrangement(ButtonArrangement.Both);
                    }
                    else
                    {
                        SetArrangement(ButtonArrangement.UpdateOnly);
                    }
                    UIController.Instance.SetLabelLocalizationKey(updateLabel, "PagePacks.Update", true);
                    break;
                // No update label is set here, because this arrangement hides the download button.
                case PagePack.UpdateStrategy.RequireAppUpdate:
                    message = Localization.Get("PagePacks.AppUpdateRequired", true);
                    SetArrangement(ButtonArrangement.SkipOnly);
                    break;
                default:
                    break;
            }
            // When there is no newer version, the owner pack itself is used. ShowProgress and
            // ShowDownloadProgress repeat the same fallback.
            PagePack LatestPack = currentPage.page.ownerPack.LatestPagePack;
            if (LatestPack == null)
            {
                LatestPack = currentPage.page.ownerPack;
            }
            // The error flag is read from the latest pack, not from the owner pack.
            if (LatestPack.downloadError == false)
            {
                message = message.Replace("[PAGE]", LocalizationManager.Instance.GetLocalizedValue(currentPage.page.names));
                // [FFFFFF] and [-] are NGUI colour markup. The pack name shows in white, then the
                // previous colour returns.
                message = message.Replace("[PAGE_PACK]", "[FFFFFF]" + LocalizationManager.Instance.GetLocalizedValue(pack.names) + "[-]");
                updateMessageLabel.text = message;
            }
            else
            {
                // This text is not localized and ignores the strategy message built above.
                message = "There was an error downloading. Please check your internet connection and try again";
                updateMessageLabel.text = message;
            }

            packPageCountLabel.text = pack.pages.Count.ToString();
        }
        // ThumbnailLoaded is also the key that HideUpdatePanel uses to release this texture.
        TextureManager.Instance.RequestTexture(currentPage.page.thumbnail, ThumbnailLoaded, 10);
    }

    public void UpdateText()
    {
        // Only raises the flag. The labels refresh on the next ShowProgress call.
        doesRequireUpdate = true;
    }

    /// <summary>
    /// Show the download progress and user message as appropriate
    /// </summary>
    private void ShowProgress()
    {
        PagePack LatestPack = currentPage.page.ownerPack.LatestPagePack;
        if (LatestPack == null)
        {
            LatestPack = currentPage.page.ownerPack;
        }
        // Default visibility for every frame. The downloading branch below swaps these two labels.
        NGUITools.SetActive(updateMessageLabel.gameObject, true);
        NGUITools.SetActive(downloadMessageLabel.gameObject, false);
        switch (LatestPack.currentUpdateStrategy)
        {
            case PagePack.UpdateStrategy.DownloadCurrent:
                // The prompt shows only when on-demand data is needed and not yet downloading.
                // Every other case, including no data needed, shows the progress bar.
                if (LatestPack.RequiresOnDemandDataDownload() && !LatestPack.IsDownloadingOnDemandData())
                {
                    // if we have a new pack to install show the skip and update buttons and make the panel clickable
                    NGUITools.SetActive(skipButtonGO, showSkipButton);
                    NGUITools.SetActive(downloadButtonGO, true);
                    NGUITools.SetActive(progressBarGroup, false);
                    if (doesRequireUpdate)
                    {
                        OnLocalize();
                    }
                }
                else
                {
                    // the user has started a download (passively) so show the progress bar and hide skip button and panel click
                    NGUITools.SetActive(downloadButtonGO, false);
                    NGUITools.SetActive(skipButtonGO, false);
                    NGUITools.SetActive(progressBarGroup, true);
                    NGUITools.SetActive(updateMessageLabel.gameObject, false);
                    NGUITools.SetActive(downloadMessageLabel.gameObject, true);
                    ShowDownloadProgress();
                }
                break;
            case PagePack.UpdateStrategy.UpdateToLatest:
                // If we need an update, we require download. Hide the progress and show the skip and panel click
                NGUITools.SetActive(skipButtonGO, showSkipButton);
                NGUITools.SetActive(downloadButtonGO, true);
                NGUITools.SetActive(progressBarGroup, false);
                if (doesRequireUpdate)
                {
                    OnLocalize();
                }
                break;
            case PagePack.UpdateStrategy.RequireAppUpdate:
                NGUITools.SetActive(progressBarGroup, false);
                NGUITools.SetActive(downloadButtonGO, false);
                NGUITools.SetActive(skipButtonGO, false);
                if (doesRequireUpdate)
                {
                    OnLocalize();
                }
                break;
            case PagePack.UpdateStrategy.NotRequired:
                // This catches the edge case that an update panel was shown while an update wasn't required.
                // Attempt to hide the update panel and update the labels.
                Logger.LogError(this, "Update Panel was shown, but there is no update required. Will attempt to install latest page pack.");
                NGUITools.SetActive(progressBarGroup, false);
                NGUITools.SetActive(downloadButtonGO, false);
                NGUITools.SetActive(skipButtonGO, false);
                if (doesRequireUpdate)
                {
                    OnLocalize();
                }
                // Just in case this happens, reinstall latest page pack if it isn't already installed.
                PagePackManager.Instance.InstallPagePack(LatestPack);
                break;
        }
    }

    /// <summary>
    /// Display the download progress
    ///</summary>
    private void ShowDownloadProgress()
    {
        PagePack LatestPack = currentPage.page.ownerPack.LatestPagePack;
        if (LatestPack == null)
        {
            LatestPack = currentPage.page.ownerPack;
        }
        // Outside a download the bar and label keep their last values.
        bool downloading = LatestPack.IsDownloadingOnDemandData() || LatestPack.IsDownloadingRequiredData();
        if (downloading)
        {
            float progress = LatestPack.DataDownloadProgress();
            // "P0" formats a 0 to 1 fraction as a whole percentage using the current culture, e.g.
            // 0.456 shows as "46%" in en-US.
            progressLabel.text = progress.ToString("P0");
            downloadProgress.value = progress;
        }
    }

    /// <summary>
    /// Release the page thumbnail when the panel is no longer needed
    /// </summary>
    public void HideUpdatePanel()
    {
        // The texture is released by the same callback that requested it in ShowDownloadMessage.
        TextureManager.Instance.ReleaseTexture(ThumbnailLoaded);
    }

    /// <summary>
    /// assign the texture with the picture for the page thumbnail 
    /// </summary>
    private void ThumbnailLoaded(Texture2D tex)
    {
        pageThumbTexture.mainTexture = tex;
    }
}
