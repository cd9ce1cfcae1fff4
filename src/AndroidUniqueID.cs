/*
 * Static helpers that reach Android Java APIs through Unity's JNI bridge, using the current Unity
 * activity as context. They read a device identifier with fallbacks, copy text to the clipboard,
 * and open an email chooser pre-filled with given text.
 */
using UnityEngine;
using System;

public class AndroidUniqueID
{

    /// <summary>
    /// Tries three sources in order: the secure settings ID, unless it is empty or equal to the one
    /// excluded value; then Build.SERIAL if it is not empty; otherwise the fixed string
    /// "Invalid_UDID", which callers receive like any other ID.
    /// </summary>
    public static string GetUniqueID()
    {
        // get Android ID and return if it is valid
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
        string androidID = secure.CallStatic<String>("getString", contentResolver, "android_id");
        if (!String.IsNullOrEmpty(androidID) && !androidID.Equals("9774d56d682e549c"))
        {
            return androidID;
        }

        // try get device serial
        AndroidJavaClass build = new AndroidJavaClass("android.os.Build");
        string serial = build.GetStatic<String>("SERIAL");
        if (!String.IsNullOrEmpty(serial))
        {
            return serial;
        }

        // return invalid UDID
        return "Invalid_UDID";
	}

    /// <summary>
    /// Chooses the clipboard API by comparing the device SDK level with HONEYCOMB. Below it, the
    /// old clipboard's setText is used; from HONEYCOMB on, a labelled plain-text ClipData is set as
    /// the primary clip. Both paths run on the UI thread through runOnUiThread.
    /// </summary>
    public static void CopyTextToClipboard(string text)
    {
        AndroidJavaClass ver = new AndroidJavaClass("android.os.Build$VERSION");
        int sdk_int = ver.GetStatic<int>("SDK_INT");

        AndroidJavaClass vercode = new AndroidJavaClass("android.os.Build$VERSION_CODES");
        int honeycomb = vercode.GetStatic<int>("HONEYCOMB");

        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject objCurrentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
        // The service name is read as a static field through the activity object and is then used
        // by both branches inside the runnables.
        String CLIPBOARD_SERVICE = objCurrentActivity.GetStatic<String>("CLIPBOARD_SERVICE");

        if (sdk_int < honeycomb)
        {
            objCurrentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject clipboard = objCurrentActivity.Call<AndroidJavaObject>("getSystemService", CLIPBOARD_SERVICE);
                clipboard.Call("setText", text);
            }));
        }
        else
        {
            objCurrentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AndroidJavaObject clipboard = objCurrentActivity.Call<AndroidJavaObject>("getSystemService", CLIPBOARD_SERVICE);
                AndroidJavaClass clipdata = new AndroidJavaClass("android.content.ClipData");
                AndroidJavaObject clip = clipdata.CallStatic<AndroidJavaObject>("newPlainText", "Android Unique ID", text);
                clipboard.Call("setPrimaryClip", clip);
            }));
        }
    }

    /// <summary>
    /// Builds an ACTION_SEND intent typed message/rfc822 with a fixed recipient and subject and the
    /// given text as the body, then wraps it in a chooser so the user picks the mail app each time.
    /// </summary>
    public static void EmailToQuiver(string text)
    {
        // declare classes and objects
        AndroidJavaClass IntentClass = new AndroidJavaClass("android.content.Intent");
        string ACTION_SEND = IntentClass.GetStatic<string>("ACTION_SEND");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", ACTION_SEND);
        intentObject.Call<AndroidJavaObject>("setType", "message/rfc822");

        // specify recipient, 
        string EXTRA_EMAIL = IntentClass.GetStatic<string>("EXTRA_EMAIL");
        intentObject.Call<AndroidJavaObject>("putExtra", EXTRA_EMAIL, new string[] { "support@app-support.example" });

        // add subject
        string EXTRA_SUBJECT = IntentClass.GetStatic<string>("EXTRA_SUBJECT");
        intentObject.Call<AndroidJavaObject>("putExtra", EXTRA_SUBJECT, "Quiver Licensing Device ID");

        // set content&type
        string EXTRA_TEXT = IntentClass.GetStatic<string>("EXTRA_TEXT");
        intentObject.Call<AndroidJavaObject>("putExtra", EXTRA_TEXT, text);

        // set activity to start, when the user selects email application to use		
        AndroidJavaClass UnityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = UnityClass.GetStatic<AndroidJavaObject>("currentActivity");

        // Force a chooser dialog show up everytime
        AndroidJavaObject jChooser = IntentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Send mail...");
        currentActivity.Call("startActivity", jChooser);
    }
}
