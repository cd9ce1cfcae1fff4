/*
 * A lazy singleton, Instance, finds the scene's AppSettings on first use and caches it. The three
 * user modes are read from PlayerPrefs on every get, falling back to the inspector defaults.
 * Setting a mode writes and saves it through SaveMode. buildTarget picks between the production
 * and development lists of catalog, blob and campaign servers.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The app's settings, one object in the main scene that every part reads through Instance.
/// The modes the user picks on the Settings screen (download, page capture, viewer) are kept in
/// PlayerPrefs, so they survive a restart; the fields give their defaults.
/// </summary>
public class AppSettings : MonoBehaviour
{
	/// <summary>
	/// Development switches all three server lists, through the Get...URLs methods, to their
	/// development copies.
	/// </summary>
	public enum BuildTarget
	{
		Production,
		Development
	}

	public enum DownloadMode
	{
		WWW,
		WebClient,
		UnityWebRequest
	}

	/// <summary>
	/// Stored in PlayerPrefs as the member's integer, so reordering or inserting members changes
	/// what an already saved value means.
	/// </summary>
	public enum ExtractionModes
	{
		Homography,
		BilinearNonThreaded,
		BilinearThreaded,
		ShaderBased,
		ShaderBasedRealtime
	}

	public enum ViewerModes
	{
		Handheld,
		Cardboard
	}

	private static readonly string DownloadModeKey = "DownloadMode";
	private static readonly string ExtractionModeKey = "ExtractionMode";
	private static readonly string ViewerModeKey = "ViewerMode";

	private static AppSettings instance;

	/// <summary>
	/// The lookup runs on first read and whenever the cached object reads as null, for example
	/// after it was destroyed. While no AppSettings is loaded, Instance returns null.
	/// </summary>
	public static AppSettings Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<AppSettings>();
			}
			return instance;
		}
	}

	// Read by LocalizationManager, which lives in the loader scene before this object exists.
	public static bool DownloadLocalizationCSV = false;
	public static string LocalizationCSVURL = "https://localization.example/pub/localization_quiver.csv";

	[Header("Application")]
	public string ApplicationVersion = "1.0.0";
	public BuildTarget buildTarget = BuildTarget.Production;
	public string supportEmailAddress = "support@example.com";
	public string AppURLForDisplay = "www.example.com";

	[Header("Content")]
	public bool UseDLC = true;
	public bool encryptCatalog = true;
	public string CurrentDLCPlatform = "Android";
	public List<int> AcceptedDLCVersions = new List<int> { 1 };
	public bool automaticDownloadAndUpdate = false;
	public bool showFirstRunDownloadPopup = true;

	[Header("Servers")]
	public List<string> catalogURLs = new List<string> { "https://content.example/catalog.xml" };
	public List<string> blobURLs = new List<string> { "https://content.example/blobs/" };
	public List<string> campaignURLs = new List<string> { "https://campaigns.example/api/" };
	public List<string> developmentCatalogURLs = new List<string> { "https://dev-content.example/catalog.xml" };
	public List<string> developmentBlobURLs = new List<string> { "https://dev-content.example/blobs/" };
	public List<string> developmentCampaignURLs = new List<string> { "https://dev-campaigns.example/api/" };
	public string accountServerURL = "http://203.0.113.10/webserver/";
	public string favoriteUploadURL = "http://captures.example/quiverchars/uploadcapture.php";

	[Header("Unlocks")]
	public bool allPagePacksUnlockedForTesting = false;
	public List<string> individualPagePacksUnlocked = new List<string>();

	[Header("Push Notifications")]
	public bool usePushNotifications = true;
	public string NotificationHubPath = "placeholder-hub";
	public string DefaultListenSharedAccessSignature = "";
	public string GCMSenderID = "";

	[Header("User Interface")]
	public bool playScreenAppUIVisible = true;
	public bool pageUIButtonsVisible = true;
	public bool hidePopupWindows = false;
	public bool enableLockPageButton = true;
	public bool newSaveMethod = true;
	public bool useThirdPartySoftwareScreen = true;
	public bool CardboardSupport = true;
	public bool launchDirectlyToAR = false;
	public bool UserAccountsEnabled = false;

	[Header("AR")]
	public float timeTillResetInactivePage = 5f;

	[Header("Defaults of the user's modes")]
	public DownloadMode defaultDownloadMode = DownloadMode.WWW;
	public ExtractionModes defaultExtractionMode = ExtractionModes.Homography;
	public ViewerModes defaultViewerMode = ViewerModes.Handheld;

	public string ApplicationName
	{
		get { return Application.productName; }
	}

	public bool IsAmazonBuild
	{
		// This is false whenever IAPManager has no instance. It is true only when the purchase
		// implementation is of the store-specific ColARInAppPurchaseAmazon type.
		get { return IAPManager.Instance != null && IAPManager.Instance.InAppPurchase is ColARInAppPurchaseAmazon; }
	}

	public DownloadMode downloadMode
	{
		// An unset key returns the inspector default. A stored integer is cast back without
		// checking that it names an enum member.
		get { return (DownloadMode)PlayerPrefs.GetInt(DownloadModeKey, (int)defaultDownloadMode); }
		// Every assignment is written and flushed immediately, even when the value is unchanged.
		set { SaveMode(DownloadModeKey, (int)value); }
	}

	public ExtractionModes ExtractionMode
	{
		get { return (ExtractionModes)PlayerPrefs.GetInt(ExtractionModeKey, (int)defaultExtractionMode); }
		set { SaveMode(ExtractionModeKey, (int)value); }
	}

	public ViewerModes ViewerMode
	{
		get { return (ViewerModes)PlayerPrefs.GetInt(ViewerModeKey, (int)defaultViewerMode); }
		set { SaveMode(ViewerModeKey, (int)value); }
	}

	/// <summary>
	/// Only the two shader modes count. Homography and both bilinear modes return false.
	/// </summary>
	public bool ExtractionUsesShader()
	{
		ExtractionModes mode = ExtractionMode;
		return mode == ExtractionModes.ShaderBased || mode == ExtractionModes.ShaderBasedRealtime;
	}

	// The development build talks to the development servers (DevelopmentServerLabel shows it).
	public List<string> GetCatalogURLs()
	{
		// The caller gets the list object itself, not a copy, so adding to it changes these
		// settings.
		return buildTarget == BuildTarget.Development ? developmentCatalogURLs : catalogURLs;
	}

	public List<string> GetBlobURLs()
	{
		return buildTarget == BuildTarget.Development ? developmentBlobURLs : blobURLs;
	}

	public List<string> GetCampaignURLs()
	{
		return buildTarget == BuildTarget.Development ? developmentCampaignURLs : campaignURLs;
	}

	/// <summary>
	/// PlayerPrefs.Save writes to disk at once, so a chosen mode survives a crash as well as a
	/// normal quit.
	/// </summary>
	private void SaveMode(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}
}
