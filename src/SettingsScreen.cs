/*
 * Ties the check boxes for download mode, page capture (extraction) mode and viewer mode to
 * AppSettings, and offers cache clearing, a support email and an optional third-party software
 * screen. Check box clicks write to AppSettings, and Update copies AppSettings back into the boxes
 * every frame, so they show the stored values even when these change elsewhere. Cache clearing and
 * the support email both pass through the parental gate first. Start wires the buttons once, while
 * BecameActive refreshes the cache size and email availability.
 */
using System;
using UnityEngine;

public class SettingsScreen : UIScreen
{
	public UIPanel scrollViewPanel;

	[Header("Group Game Objects")]
	public GameObject PageCaptureSettingsGO;
	public GameObject ViewerSettingsGO;
	public GameObject CacheSettingsGO;
	public GameObject ApplicationInfoGO;
	public GameObject SupportGO;

	[Header("Download Mode")]
	public UIToggle CheckBoxWWW;
	public UIToggle CheckBoxUnityWebRequest;
	public UIToggle CheckBoxWebClient;

	[Header("Page Capture Mode")]
	public UIToggle CheckBoxNormal;
	public UIToggle CheckBoxShader;
	public UIToggle CheckBoxShaderRT;

	[Header("Viewer Mode")]
	public UIToggle CheckBoxHandheld;
	public UIToggle CheckBoxCardboard;

	[Header("Cache")]
	public GameObject clearCacheButtonGO;
	public UILabel cacheSizeLabel;

	[Header("Version")]
	public UILabel appVersionLabel;

	[Header("Support")]
	public GameObject contactSupportButtonGO;
	public UILabel noEmailSetupLabel;
	/// <summary>
	/// Set from SupportEmailGenerator in Start and again in BecameActive. When false, the support
	/// button is disabled and a hint label is shown.
	/// </summary>
	public bool EmailPossible { get; private set; }

    [Header("Third Party Software")]
    public GameObject showThirdPartySoftwareButtonGO;


	void Start()
	{
		// Soft clipping keeps the scroll view contents inside the panel, with faded edges.
		scrollViewPanel.clipping = UIDrawCall.Clipping.SoftClip;

		UIEventListener.Get(clearCacheButtonGO).onClick 			+= ClearCache;

		appVersionLabel.text = AppSettings.Instance.ApplicationName + " Version " + AppSettings.Instance.ApplicationVersion;

		UIEventListener.Get(contactSupportButtonGO).onClick 		+= ContactSupport;

		// Each download handler acts only when its box ends up checked. Unchecking a box leaves
		// the stored mode as it was.
		UIEventListener.Get(CheckBoxWWW.gameObject).onClick += delegate(GameObject a) {
			if (CheckBoxWWW.value)
			{
				AppSettings.Instance.downloadMode = AppSettings.DownloadMode.WWW;
			}
		};
		
		UIEventListener.Get(CheckBoxUnityWebRequest.gameObject).onClick += delegate(GameObject a) {
			if (CheckBoxUnityWebRequest.value)
			{
				AppSettings.Instance.downloadMode = AppSettings.DownloadMode.UnityWebRequest;
			}
		};
		
		UIEventListener.Get(CheckBoxWebClient.gameObject).onClick += delegate(GameObject a) {
			if (CheckBoxWebClient.value)
			{
				AppSettings.Instance.downloadMode = AppSettings.DownloadMode.WebClient;
			}
		};

		UIEventListener.Get(CheckBoxNormal.gameObject).onClick += NormalClicked;
        UIEventListener.Get(CheckBoxShader.gameObject).onClick += FastClicked;
		UIEventListener.Get(CheckBoxShaderRT.gameObject).onClick += RealTimeClicked;

	    // When the screen is turned off in AppSettings, the button is destroyed rather than
	    // hidden, so no handler is ever attached to it.
	    if (AppSettings.Instance.useThirdPartySoftwareScreen)
	    {
	        UIEventListener.Get(showThirdPartySoftwareButtonGO).onClick += showThirdPartySoftwareClicked;
	    }
	    else
	    {
            Destroy(showThirdPartySoftwareButtonGO);
	    }

		EmailPossible = SupportEmailGenerator.CheckIfEmailPossible();
		NGUITools.SetActive(noEmailSetupLabel.gameObject, !EmailPossible);
		contactSupportButtonGO.GetComponent<UIButton>().isEnabled = EmailPossible;


		// Runs last so the table is laid out with the viewer group already shown or hidden.
		ArrangeGroups();
	}

	private void ArrangeGroups()
	{
		// The viewer group is visible only when Cardboard is supported. The table is then
		// repositioned so the remaining groups close the gap.
		ViewerSettingsGO.SetActive(AppSettings.Instance.CardboardSupport==true);

		//	Reposition the list in case sizes of descriptions changed
		GetComponentInChildren<UITable>().Reposition();
	}

	void Update()
	{
		// Both bilinear modes and homography all show as 'normal', so these boxes cannot tell them
		// apart. Any other value leaves the boxes untouched.
		switch (AppSettings.Instance.ExtractionMode)
		{
			case AppSettings.ExtractionModes.BilinearNonThreaded:
				CheckBoxNormal.value = true;
				CheckBoxShader.value = false;
				CheckBoxShaderRT.value = false;
				break;

			case AppSettings.ExtractionModes.BilinearThreaded:
				CheckBoxNormal.value = true;
				CheckBoxShader.value = false;
				CheckBoxShaderRT.value = false;
				break;

			case AppSettings.ExtractionModes.Homography:
				CheckBoxNormal.value = true;
				CheckBoxShader.value = false;
				CheckBoxShaderRT.value = false;
				break;

			case AppSettings.ExtractionModes.ShaderBased:
				CheckBoxNormal.value = false;
				CheckBoxShader.value = true;
				CheckBoxShaderRT.value = false;
				break;

			case AppSettings.ExtractionModes.ShaderBasedRealtime:
				CheckBoxNormal.value = false;
				CheckBoxShader.value = false;
				CheckBoxShaderRT.value = true;
				break;

			default:
				break;
		}

		// Exactly one download box is checked when the stored mode is one of these three values.
		CheckBoxWWW.value = AppSettings.Instance.downloadMode == AppSettings.DownloadMode.WWW;
		CheckBoxWebClient.value = AppSettings.Instance.downloadMode == AppSettings.DownloadMode.WebClient;
		CheckBoxUnityWebRequest.value = AppSettings.Instance.downloadMode == AppSettings.DownloadMode.UnityWebRequest;

		// A viewer mode other than these two leaves both boxes as they were.
		switch (AppSettings.Instance.ViewerMode)
		{
		case AppSettings.ViewerModes.Handheld:
			CheckBoxHandheld.value = true;
			CheckBoxCardboard.value = false;
			break;
			
		case AppSettings.ViewerModes.Cardboard:
			CheckBoxHandheld.value = false;
			CheckBoxCardboard.value = true;
			break;
		}
	}

	/// <summary>
	/// Selects the extraction mode.
	/// </summary>
	/// <param name="mode">Extraction mode selected.</param>
	private void SelectExtractionMode(AppSettings.ExtractionModes mode)
	{
		// Unlike the click handlers below, this also logs the choice and sends it as an analytics
		// event, using the mode name as the label.
		AppSettings.Instance.ExtractionMode = mode;
		Logger.Log(this, "Selected extraction mode: " + AppSettings.Instance.ExtractionMode);
		
		AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_RnD, AnalyticsManager.GA_EV_EXTRACTIONMODE, AppSettings.Instance.ExtractionMode.ToString());
		
	}

    #region normal

    /// <summary>
    /// Callback when the 'normal' extraction mode was clicked
    /// </summary>
    /// <param name="go"></param>
    public void NormalClicked(GameObject go)
    {
        if (CheckBoxNormal.value)
        {
            // Choosing 'normal' always stores Homography, never a bilinear mode, even though
            // Update shows all three as 'normal'.
            AppSettings.Instance.ExtractionMode = AppSettings.ExtractionModes.Homography;
        }
    }

    #endregion 

    #region fast

    /// <summary>
    /// Callback when the 'fast' extraction mode was clicked
    /// </summary>
    /// <param name="go"></param>
    public void FastClicked(GameObject go)
    {
        if (CheckBoxShader.value)
        {
            AppSettings.Instance.ExtractionMode = AppSettings.ExtractionModes.ShaderBased;
        }
    }

    #endregion 

    #region realtime
    
    /// <summary>
    /// Callback when the 'RealTime' extraction mode was clicked
    /// </summary>
    /// <param name="go"></param>
    public void RealTimeClicked(GameObject go)
	{
        if (CheckBoxShaderRT.value)
        {
            AppSettings.Instance.ExtractionMode = AppSettings.ExtractionModes.ShaderBasedRealtime;
        }
    }

    #endregion 

    public void HandheldClicked()
	{
		// The mode check means the display is switched only when the mode actually changes, so
		// repeated clicks do not call DisplayManager again.
		if (CheckBoxHandheld.value && AppSettings.Instance.ViewerMode != AppSettings.ViewerModes.Handheld)
		{
			AppSettings.Instance.ViewerMode = AppSettings.ViewerModes.Handheld;
			DisplayManager.SetDisplayHandheld();    
		}
	}
	
	public void CardboardClicked()
	{
		// Same rule as HandheldClicked, for the Cardboard display.
		if (CheckBoxCardboard.value && AppSettings.Instance.ViewerMode != AppSettings.ViewerModes.Cardboard)
		{
			AppSettings.Instance.ViewerMode = AppSettings.ViewerModes.Cardboard;
			DisplayManager.SetDisplayCardboard();
		}
	}

    private void showThirdPartySoftwareClicked(GameObject sender)
    {
        UIController.Instance.GoToThirdPartySoftwareScreen(null);
    }

    void ClearCache(GameObject sender)
	{
		//	Show parental gate
		UIController.Instance.ShowParentalGate(ParentalGatePanel.GatedAccessType.ClearCache, success => {
			// Nothing happens if the gate fails. On success the cache is cleared, the size label
			// is updated, and the catalog is requested again, since its cached files are gone.
			if (success)
			{
				Logger.Log(this, "Clearing DLC cache");
				PagePackManager.Instance.ClearLocalCache();
				RefreshCacheDirSize();

				PagePackManager.Instance.RetrieveCatalog();
			}	
		});
	}

	public void RefreshCacheDirSize()
	{
		// Sums the sizes of the DLC, PDF and page texture folders. The label shows only the total,
		// while each part is also logged.
		long dlcDirSize = FileUtils.GetDirectorySize(PagePackManager.Instance.dlcDirectory);
		long pdfDirSize = FileUtils.GetDirectorySize( PagePackManager.Instance.pdfDirectory );
		long pageTextureDirSize = FileUtils.GetDirectorySize( PagePackManager.Instance.pageTextureDirectory );

		string dlcDirSizeStr = FileUtils.FilesizeString((int)dlcDirSize);
		string pdfDirSizeStr = FileUtils.FilesizeString((int)pdfDirSize);
		string pageTextureDirSizeStr = FileUtils.FilesizeString((int)pageTextureDirSize);
		
		// The sum is taken as long and cast to int only for formatting.
		string totalSizeStr = FileUtils.FilesizeString((int)(dlcDirSize + pdfDirSize + pageTextureDirSize));
		
		cacheSizeLabel.text = totalSizeStr;
		
		Logger.Log(this, "DLC size: " + dlcDirSizeStr +"\tPDF size: " + pdfDirSizeStr +  "\tPage Texture size: " + pageTextureDirSizeStr +"\t Total Cache Size: " + totalSizeStr);
	}

	public void BecameActive()
	{
		// Refreshes the values that can change while the app runs: the cache size and whether an
		// email can be sent.
		RefreshCacheDirSize();

		EmailPossible = SupportEmailGenerator.CheckIfEmailPossible();
		NGUITools.SetActive(noEmailSetupLabel.gameObject, !EmailPossible);
		contactSupportButtonGO.GetComponent<UIButton>().isEnabled = EmailPossible;
	}

	void ContactSupport(GameObject sender)
	{
		Logger.Log(this, "Support button pressed");

		UIController.Instance.ShowParentalGate(ParentalGatePanel.GatedAccessType.SupportEmail, success =>
		{
			if (success)
			{
				// Runs only after the parental gate reports success.
				SupportEmailGenerator.SendSupportEmail();
			}
		});
	}

	void OnLocalize()
	{
		// Replaces the [EMAIL] placeholder with the support address from AppSettings. Runs again
		// whenever the language changes.
		noEmailSetupLabel.text = Localization.Get("Settings.EmailNotSetUp").Replace("[EMAIL]", AppSettings.Instance.supportEmailAddress);
	}
}
