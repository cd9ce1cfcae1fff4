/*
 * Wraps a GoogleAnalyticsV4 component on the same GameObject. Awake fetches it and starts a
 * session, and each Record method logs the call through Logger before forwarding it as an event, a
 * screen view, or an item plus a transaction. In the Editor every Record method only logs a "Would
 * log" line and returns, so nothing is sent while testing. Callers reach the component through the
 * lazily found Instance and can pass the shared strings declared at the top.
 */
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
	/// <summary>
	/// These are declared static readonly rather than const, so other assemblies read the values at
	/// run time instead of copying them in at compile time.
	/// </summary>
	public static readonly string GA_PAGES = "Pages";
	public static readonly string GA_PACK = "Pack";
	public static readonly string GA_PURCHASE = "Purchase";
	public static readonly string GA_UI = "UI";
	public static readonly string GA_GENERIC = "Generic";
	public static readonly string GA_CLIENT = "Client";
	public static readonly string GA_RnD = "RnD";
	public static readonly string GA_ENGAGEMENT = "Engagement";

	public static readonly string GA_EV_POPUP = "Popup";
	public static readonly string GA_EV_PREVIEWED = "PagePreviewed";
	public static readonly string GA_EV_LOCKEDVIEW = "LockedPageViewed";
	public static readonly string GA_EV_PAGETRIGGERPACKUPDATE = "PageTriggeredPackUpdate";
	public static readonly string GA_EV_PAGETRIGGERPACKDOWNLOAD = "PageTriggeredPackDownload";
	public static readonly string GA_EV_PACKDL = "PagePackDownloaded";
	public static readonly string GA_EV_PACKUP = "PagePackUpdated";
	public static readonly string GA_EV_LOCKPUR = "LockedPagePurchased";
	public static readonly string GA_EV_PACKPUR = "PagePackPurchased";
	public static readonly string GA_EV_PURRESTORED = "PurchaseRestored";
	public static readonly string GA_EV_SSTAKEN = "ScreenshotTaken";
	public static readonly string GA_EV_PAUSE = "PauseButtonPressed";
	public static readonly string GA_EV_SCALE = "SceneScaleChanged";
	public static readonly string GA_EV_SCREEN = "UIScreenChanged";
	public static readonly string GA_EV_LANGUAGE = "LanguageSelected";
	public static readonly string GA_EV_URLVISITED = "URLVisited";
	public static readonly string GA_EV_PARENTALGATE = "ParentalGate";
	public static readonly string GA_EV_SUPPORTEMAIL = "ComposedSupportEmail";
    public static readonly string GA_ERROR_LOGGED = "ErrorLogged";
	public static readonly string GA_EV_EXTRACTIONMODE = "ExtractionModeSelected";

	public static readonly string GA_EV_PUSHRECEIVED = "PushReceived";

	private static AnalyticsManager instance;
	/// <summary>
	/// Searches the scene with FindObjectOfType only while the cached reference is null. Unity's
	/// overloaded equality also reports null after the object is destroyed, which triggers a new
	/// search. Returns null if no active AnalyticsManager exists.
	/// </summary>
	public static AnalyticsManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = FindObjectOfType<AnalyticsManager>();
			}
			return instance;
		}
	}

	public string CountryCode { get; set; }
	
	GoogleAnalyticsV4 googleAnalytics;

	/// <summary>
	/// Awake runs before any Start, so the session is open before other components' Start methods
	/// can record events. It needs a GoogleAnalyticsV4 on the same GameObject.
	/// </summary>
	void Awake()
	{
		googleAnalytics = GetComponent<GoogleAnalyticsV4>();
		googleAnalytics.StartSession();
	}

	void Start()
	{
		
	}

	public void RecordGoogleAnalyticsEvent(string category, string action, string label, long value = 0)
	{
		if(Application.isEditor)
		{
			Logger.Log(this, "Would log Google Analytics event if not in Editor: " + category + ":" + action + ":" + label + ":" + value);
			return;
		}

		Logger.Log(this, "Logging Google Analytics event: " + category + ":" + action + ":" + label + ":" + value);

		// If the component is null, for example destroyed after Awake, the call only logs instead
		// of throwing.
		if(googleAnalytics != null)
		{
			googleAnalytics.LogEvent(category, action, label, value);
		}
	}

	public void RecordGoogleAnalyticsEvent(EventHitBuilder ehb)
	{
		if(Application.isEditor)
		{
			Logger.Log(this, "Would log Google Analytics event if not in Editor: " + ehb.GetEventCategory() + ":" + ehb.GetEventAction() + ":" + ehb.GetEventLabel() + ":" + ehb.GetEventValue());
			return;
		}

		Logger.Log(this, "Logging Google Analytics event: " + ehb.GetEventCategory() + ":" + ehb.GetEventAction() + ":" + ehb.GetEventLabel() + ":" + ehb.GetEventValue());
		
		if(googleAnalytics != null)
		{
			googleAnalytics.LogEvent(ehb);
		}
	}

	/// <summary>
	/// Sends one item line, quantity 1 in the PagePacks category, then the transaction itself. Both
	/// share transactionID, which ties the item to the sale. The float price is widened to double
	/// for both, and the last two transaction amounts are zero.
	/// </summary>
	public void RecordGoogleAnalyticsTransaction(string storeName, string transactionID, string packCode, string packIAP, float price, string currencyCode)
	{
		if(Application.isEditor)
		{
			Logger.Log(this, "Would log Google Analytics transaction if not in Editor");
			return;
		}

		Logger.Log(this, "Logging Google Analytics transaction: " + packCode + " for " + price + " " + currencyCode);

		if(googleAnalytics != null)
		{
			googleAnalytics.LogItem(transactionID, packCode, packIAP, "PagePacks", (double)price, 1, currencyCode);
			googleAnalytics.LogTransaction(transactionID, storeName, (double)price, 0, 0);
		}
	}

	public void RecordGoogleAnalyticsScreen(string screenName)
	{
		if(Application.isEditor)
		{
			Logger.Log(this, "Would log Google Analytics screen change if not in Editor: " + screenName);
			return;
		}

		Logger.Log(this, "Logging Google Analytics screen change: " + screenName);

		if(googleAnalytics != null)
		{
			googleAnalytics.LogScreen(screenName);
		}
	}
}
