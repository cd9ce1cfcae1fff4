// Stand-in for the phone itself: its settings and records for the host, messages back to Unity, and the Java class registry.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.StandIn;

namespace PhoneStandIn
{
	public static class Phone
	{
		// Host switches: a denied permission is refused whenever the app asks for it.
		public static bool DenyCamera, DenyMicrophone, DenyStorage;
		public static string Model = "StandIn Phone", Serial = "STANDIN0001", AndroidId = "5a17e3c09b4d2f61";
		public static int SdkInt = 28;
		// What the app handed to the phone, for the host and tests to read.
		public static readonly List<string> Gallery = new List<string>(), OpenedPDFs = new List<string>(), Drafts = new List<string>(), Permissions = new List<string>(), Logcat = new List<string>();
		// Permissions the user has granted ("CAMERA", "WRITE_EXTERNAL_STORAGE", "RECORD_AUDIO").
		public static readonly HashSet<string> Granted = new HashSet<string>();
		public static readonly List<byte[]> TrustedCertificates = new List<byte[]>();
		public static bool TrustAdditionalCertificates;
		public static string Clipboard;
		public static int GalleryOpened;
		static readonly ConcurrentQueue<Action> toUnity = new ConcurrentQueue<Action>();

		// Forget everything the phone was told and set, for a new run in the same process.
		public static void Reset()
		{
			DenyCamera = DenyMicrophone = DenyStorage = TrustAdditionalCertificates = false;
			foreach (var l in new[] { Gallery, OpenedPDFs, Drafts, Permissions, Logcat }) l.Clear();
			Granted.Clear(); TrustedCertificates.Clear();
			Clipboard = null; GalleryOpened = 0;
			toUnity.Clear();
		}

		public static string Folder(string name)
		{
			string p = Path.Combine(Engine.DataFolder, name);
			Directory.CreateDirectory(p);
			return p;
		}

		// UnityPlayer.UnitySendMessage: delivered on Unity's main thread at the start of the next frame.
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			ToUnity(() =>
			{
				var go = GameObject.Find(gameObjectName);
				if (go == null) Debug.LogError("UnitySendMessage: object " + gameObjectName + " not found");
				else go.SendMessage(methodName, message);
			});
		}
		internal static void ToUnity(Action a) { toUnity.Enqueue(a); }

		// An email handed to the mail app: a folder under Drafts/ holding email.txt and a copy of the attachment.
		internal static bool Draft(string[] to, string subject, string body, string attachment)
		{
			if (attachment != null && !File.Exists(attachment)) return false;
			string dir = Path.Combine(Folder("Drafts"), DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Drafts.Count);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "email.txt"), "To: " + string.Join(", ", to) + "\nSubject: " + subject + "\nAttachment: " + (attachment == null ? "" : Path.GetFileName(attachment)) + "\n\n" + body);
			if (attachment != null) File.Copy(attachment, Path.Combine(dir, Path.GetFileName(attachment)));
			lock (Drafts) Drafts.Add(dir);
			return true;
		}

		[ModuleInitializer]
		internal static void Install()
		{
			Engine.FrameStarted += () => { while (toUnity.TryDequeue(out var a)) a(); };
			void R(string n, Type t) => JavaClasses.Register(n, t);
			R("android.util.Log", typeof(Log));
			R("android.os.Build", typeof(Build));
			R("android.os.Build$VERSION", typeof(Build.VERSION));
			R("android.os.Build$VERSION_CODES", typeof(Build.VERSION_CODES));
			R("android.provider.Settings$Secure", typeof(Secure));
			R("android.content.Intent", typeof(Intent));
			R("android.content.ClipData", typeof(ClipData));
			R("android.content.ClipboardManager", typeof(ClipboardManager));
			R("android.content.ContentResolver", typeof(ContentResolver));
			R("android.app.Activity", typeof(Activity));
			R("com.unity3d.player.UnityPlayer", typeof(UnityPlayer));
			// The app's own Java plugin classes, by class name in whatever package the app ships them.
			R("AndroidHelperFunctions", typeof(AndroidHelperFunctions));
			R("RequestPermission", typeof(RequestPermission));
			R("SSLCertificateManager", typeof(SSLCertificateManager));
			R("AndroidVideoCapture", typeof(AndroidVideoCapture));
		}
	}
}
