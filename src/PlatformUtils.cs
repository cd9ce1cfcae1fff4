/*
 * Static helpers that call Android Java classes through Unity's AndroidJavaClass bridge: logging
 * to android.util.Log under a fixed tag, reading the device model, opening a PDF, naming the
 * running platform, and asking for an app review. The device model is fetched once and then served
 * from a static cache.
 */
using System;
using UnityEngine;

public class PlatformUtils {
	/// <summary>
	/// Null means the model has not been read yet; AndroidGetBuildModel fills it on first call.
	/// </summary>
	static string buildModel = null;
	public static void AndroidLogInfo(string msg)
	{
		AndroidJavaClass logger = new AndroidJavaClass ("android.util.Log");
		logger.CallStatic<int> ("i", "Quiver", msg);
	}

	public static void AndroidLogError(string msg)
	{
		AndroidJavaClass logger = new AndroidJavaClass ("android.util.Log");
		logger.CallStatic<int> ("e", "Quiver", msg);
	}

	public static string AndroidGetBuildModel()
	{
		if (buildModel == null) {
			var build = new AndroidJavaClass ("android.os.Build");
			buildModel = build.GetStatic<string> ("MODEL");
		}
		return buildModel;
	}

	public static void OpenPDF(String path)
  {
    QuiverHelperFunctions.OpenPDF(path);
  }

	public static string PlatformDisplayName 
	{
		get {
			switch(Application.platform)
			{
			case RuntimePlatform.IPhonePlayer:
				return "iOS";
			case RuntimePlatform.Android:
				return "Android";
			default:
				return "Unknown";
			}
		}
	}

	public static void AskForReview (bool force = false)
	{
		// Nothing is shown in the editor, so the review prompt runs only on device.
		if (Application.isEditor)
			return;
		string title = "Review";
		string message = "Please review Quiver";

		// Forcing resets the stored prompt state first so askForReviewNow can show the dialog
		// again.
		if(force)
			EtceteraAndroid.resetAskForReview ();
		// no "never" button
		EtceteraAndroid.askForReviewNow( title, message, false );
	}
}
