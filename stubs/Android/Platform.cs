// Stand-in for the Android framework classes the app reaches: Log, Build, Settings.Secure, Intent, clipboard, UnityPlayer's activity.
using System.Collections.Generic;
using UnityEngine;

namespace PhoneStandIn
{
	public class Log
	{
		static int Write(string level, string tag, string msg)
		{
			lock (Phone.Logcat) { if (Phone.Logcat.Count >= 1000) Phone.Logcat.RemoveAt(0); Phone.Logcat.Add(level + "/" + tag + ": " + msg); }
			return (tag + msg).Length;
		}
		public static int i(string tag, string msg) => Write("I", tag, msg);
		public static int e(string tag, string msg) => Write("E", tag, msg);
	}

	public class Build
	{
		public static string MODEL => Phone.Model;
		public static string SERIAL => Phone.Serial;
		public class VERSION { public static int SDK_INT => Phone.SdkInt; }
		public class VERSION_CODES { public const int HONEYCOMB = 11; }
	}

	public class ContentResolver { }

	public class Secure
	{
		/// <summary>
		/// Any name but android_id gives null here, unlike Android, which returns that setting.
		/// </summary>
		public static string getString(ContentResolver resolver, string name) => name == "android_id" ? Phone.AndroidId : null;
	}

	public class ClipData
	{
		public string text;
		public static ClipData newPlainText(string label, string text) => new ClipData { text = text };
	}

	public class ClipboardManager
	{
		public void setText(string text) { Phone.Clipboard = text; }
		public void setPrimaryClip(ClipData clip) { Phone.Clipboard = clip.text; }
	}

	public class Intent
	{
		public const string ACTION_SEND = "android.intent.action.SEND", EXTRA_EMAIL = "android.intent.extra.EMAIL", EXTRA_SUBJECT = "android.intent.extra.SUBJECT", EXTRA_TEXT = "android.intent.extra.TEXT";
		public readonly string action;
		public readonly Dictionary<string, object> extras = new Dictionary<string, object>();
		public string type;
		public Intent target;
		public Intent(string action) { this.action = action; }
		public Intent setType(string t) { type = t; return this; }
		public Intent putExtra(string name, string value) { extras[name] = value; return this; }
		public Intent putExtra(string name, string[] value) { extras[name] = value; return this; }
		/// <summary>
		/// The title is dropped here; Android keeps it as the chooser's EXTRA_TITLE.
		/// </summary>
		public static Intent createChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER") { target = target };
	}

	public class Activity
	{
		public const string CLIPBOARD_SERVICE = "clipboard";
		readonly ContentResolver resolver = new ContentResolver();
		readonly ClipboardManager clipboard = new ClipboardManager();
		public ContentResolver getContentResolver() => resolver;
		public object getSystemService(string name) => name == CLIPBOARD_SERVICE ? clipboard : null;
		/// <summary>
		/// Runs the runnable at the next Unity frame, unlike Android, which runs it on the UI
		/// thread, at once when already there.
		/// </summary>
		public void runOnUiThread(AndroidJavaRunnable r) { Phone.ToUnity(() => r()); }
		// A send intent (directly or through a chooser) becomes an email draft; the mail app is the user's choice.
		public void startActivity(Intent i)
		{
			var send = i.target ?? i;
			if (send.action != Intent.ACTION_SEND) throw new AndroidJavaException("android.content.ActivityNotFoundException: " + send.action);
			string S(string k) => send.extras.TryGetValue(k, out var v) ? v as string : "";
			Phone.Draft(send.extras.TryGetValue(Intent.EXTRA_EMAIL, out var to) ? (string[])to : new string[0], S(Intent.EXTRA_SUBJECT), S(Intent.EXTRA_TEXT), null);
		}
	}

	public class UnityPlayer
	{
		public static readonly Activity currentActivity = new Activity();
	}
}
