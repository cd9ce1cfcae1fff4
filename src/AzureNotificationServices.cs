using UnityEngine;

public class AzureNotificationServices : MonoBehaviour {

	#if UNITY_ANDROID
	
	private const string MESSAGE_QUEUE_PROP_NAME = "Message_Queue";
	
	#endif

	#if UNITY_IPHONE

		// Native call stubs
		void _RegisterForNotifications (string ConnectionString, string NotificationHubPath) {} // added for testing on pc
		void _RegisterForNotificationsWithTags (string ConnectionString, string NotificationHubPath, string tags) {} // added for testing on pc
	
		int _NotificationCount () { return 0; } // added for testing on pc
		string _GetNotification(int index) { return string.Empty; } // added for testing on pc
		void _ClearNotifications () {} // added for testing on pc
		
	#endif

	public void RegisterForNotifications(string notificationHubPath, string defaultListenSharedAccessSignature, string GCMSenderID)
	{
		#if UNITY_IPHONE
		_RegisterForNotifications(defaultListenSharedAccessSignature, notificationHubPath);
		#endif
	}

	public void RegisterForNotificationsWithTags(string notificationHubPath, string defaultListenSharedAccessSignature, string GCMSenderID, string[] tags)
	{
		#if UNITY_IPHONE
		_RegisterForNotificationsWithTags(defaultListenSharedAccessSignature, notificationHubPath, string.Join(",", tags));
		#endif
	}
	
	public int NotificationCount
	{
		get {

	#if UNITY_ANDROID

			return PlayerPrefs.HasKey(MESSAGE_QUEUE_PROP_NAME)?int.Parse(PlayerPrefs.GetString(MESSAGE_QUEUE_PROP_NAME)):0;

	#elif UNITY_IPHONE

			return _NotificationCount();

	#else 

			return 0;

	#endif
	
		}
	}
	
	public string GetNotification(int index)
	{
		
	#if UNITY_ANDROID

		string data = PlayerPrefs.HasKey(MESSAGE_QUEUE_PROP_NAME + index)? 

		                 PlayerPrefs.GetString(MESSAGE_QUEUE_PROP_NAME + index):string.Empty;

		return data;

	#elif UNITY_IPHONE

		return _GetNotification(index);

	#else 

		return string.Empty;

	#endif
	
	}
	
	public void ClearNotifications()
	{
		if (NotificationCount > 0) {
	#if UNITY_ANDROID

			for(int x=NotificationCount-1;x>=0;x--)

				PlayerPrefs.DeleteKey(MESSAGE_QUEUE_PROP_NAME + x);

			PlayerPrefs.SetString(MESSAGE_QUEUE_PROP_NAME,"0");

	#elif UNITY_IPHONE

		_ClearNotifications();

	#endif
		}
	}
}
