using System;
using UnityEngine;

/// <summary>
/// Registers for push notifications and shows received notifications as toast messages.
/// </summary>
public class PushNotificationReceiver : MonoBehaviour 
{
	// unique instance of PushNotificationReceiver (singleton implementation)
	private static PushNotificationReceiver _instance = null;
	private AzureNotificationServices AzureNotificationService;
	private string currentLanguage = string.Empty;
	
	/// <summary>
	/// runs when the class is initialized
	/// </summary>
	private void Start()
	{
		if (!AppSettings.Instance.usePushNotifications || Application.isEditor)
		{
			return;
		}
		AzureNotificationService = gameObject.AddComponent<AzureNotificationServices>();
		AzureNotificationService.RegisterForNotifications(AppSettings.Instance.NotificationHubPath, AppSettings.Instance.DefaultListenSharedAccessSignature, AppSettings.Instance.GCMSenderID);
		Logger.Log (this, "Registering for Push Notifications with No Tag");
		_instance = this;
	}

	void NotificationReceived(string msg)
	{
		Logger.Log (this, "Notification Received: " + msg);
		Toast.Instance.AddMessage(msg);
		
		#if UNITY_IOS || UNITY_ANDROID
		Handheld.Vibrate ();
		#endif

		AnalyticsManager.Instance.RecordGoogleAnalyticsEvent(AnalyticsManager.GA_ENGAGEMENT, AnalyticsManager.GA_EV_PUSHRECEIVED, null, 0);
	}

	/// <summary>runs every frame</summary>
	private void Update()
	{
		if (AppSettings.Instance != null) {
			if (!AppSettings.Instance.usePushNotifications)
			{
				return;
			}
			if (AzureNotificationService != null)
			{
				for (int i = 0; i < AzureNotificationService.NotificationCount; ++i)
				{
					NotificationReceived (AzureNotificationService.GetNotification (i));	
				}
				AzureNotificationService.ClearNotifications();

				if (LocalizationManager.Instance != null && currentLanguage != LocalizationManager.Instance.CurrentLanguageInfo.cultureName)
				{
					currentLanguage = LocalizationManager.Instance.CurrentLanguageInfo.cultureName;
					
					string strShortCurrentLanguage = "lang_" + currentLanguage;
					string strLongCurrentLanguage = "lang_" + ((currentLanguage.Contains ("-")) ? currentLanguage.Substring(0, currentLanguage.IndexOf("-")) : currentLanguage);

					string version = "version_" + AppSettings.Instance.ApplicationVersion;
					
					string platform = "platform_" + Application.platform.ToString ();
					
					string[] tags = new string[] { strShortCurrentLanguage, strLongCurrentLanguage, version, platform };
					
					UpdatePushNotificationTags(tags);
				}
			}
		}
		
	}

	void UpdatePushNotificationTags(string[] tags)
	{
		if (!AppSettings.Instance.usePushNotifications || Application.isEditor)
		{
			return;
		}
		
		AzureNotificationService.RegisterForNotificationsWithTags(AppSettings.Instance.NotificationHubPath, AppSettings.Instance.DefaultListenSharedAccessSignature, AppSettings.Instance.GCMSenderID, tags);
		string strTags = string.Empty;
		for (int c = 0; c < tags.Length; c++)
		{
			strTags += tags[c] + ",";
		}
		Logger.Log (this, "Registering for Push Notifications with Tags: " + strTags);
	}
}
