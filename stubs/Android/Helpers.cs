// Stand-in for the app's Java helper plugin: storage folders, PNG saving from pixels or a texture id, gallery,
// PDF viewer, email, runtime permissions and extra SSL certificates.
using System;
using System.IO;
using System.Threading.Tasks;
using StbImageWriteSharp;
using UnityEngine;

namespace PhoneStandIn
{
	public class AndroidHelperFunctions
	{
		public static string GetPicturesPath() => Phone.Folder("Pictures");
		public static string GetDCIMPath() => Phone.Folder("DCIM");
		public static void AddToGallery(string filename) { lock (Phone.Gallery) Phone.Gallery.Add(filename); }
		public static void OpenGallery() { Phone.GalleryOpened++; }
		public static bool OpenPDF(string filename)
		{
			if (!File.Exists(filename)) return false;
			Phone.OpenedPDFs.Add(filename);
			Debug.Log("Phone: PDF viewer opened " + filename);
			return true;
		}
		public static bool SendEmail(string to, string title, string body) => Phone.Draft(new[] { to }, title, body, null);
		public static bool SendEmail(string to, string title, string body, string attachment) => Phone.Draft(new[] { to }, title, body, attachment);

		// Pixels as the app packs them: ARGB ints, rows top-down.
		static byte[] Rgba(int[] argb)
		{
			var b = new byte[argb.Length * 4];
			for (int i = 0; i < argb.Length; i++) { int c = argb[i]; b[i * 4] = (byte)(c >> 16); b[i * 4 + 1] = (byte)(c >> 8); b[i * 4 + 2] = (byte)c; b[i * 4 + 3] = (byte)(c >> 24); }
			return b;
		}
		// A texture read back as GL does, rows bottom-up; flipY turns them top-down for the file.
		static byte[] Rgba(int textureId, int w, int h, bool flipY)
		{
			var t = Texture.StandInFind(textureId) ?? throw new AndroidJavaException("java.lang.IllegalArgumentException: no texture " + textureId);
			Color32[] px = t.StandInPixels;
			var b = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int sy = flipY ? h - 1 - y : y;
					Color32 c = x < t.width && sy < t.height ? px[sy * t.width + x] : default;
					int o = (y * w + x) * 4;
					b[o] = c.r; b[o + 1] = c.g; b[o + 2] = c.b; b[o + 3] = c.a;
				}
			return b;
		}
		static bool Write(byte[] rgba, int w, int h, string filename)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
			using var f = File.Create(filename);
			new ImageWriter().WritePng(rgba, w, h, ColorComponents.RedGreenBlueAlpha, f);
			return true;
		}
		// The callback proxy's success/failure reach the app on its main thread, once the file is written.
		static void Async(Func<byte[]> read, int w, int h, string filename, AndroidJavaProxy callback)
		{
			byte[] rgba = read();
			Task.Run(() =>
			{
				string err = null;
				try { Write(rgba, w, h, filename); }
				catch (Exception e) { err = e.Message; }
				Phone.ToUnity(() => callback.Invoke(err == null ? "success" : "failure", new object[] { err ?? filename }));
			});
		}
		public static bool SaveAsPNG(int[] pixels, int w, int h, string filename) => Write(Rgba(pixels), w, h, filename);
		public static bool SaveTextureIDAsPNG(int textureId, int w, int h, string filename, bool flipY) => Write(Rgba(textureId, w, h, flipY), w, h, filename);
		public static void SaveAsPNGAsync(int[] pixels, int w, int h, string filename, AndroidJavaProxy callback) { Async(() => Rgba(pixels), w, h, filename, callback); }
		public static void SaveAsTextureIDPNGAsync(int textureId, int w, int h, string filename, bool flipY, AndroidJavaProxy callback)
		{
			Async(() => Rgba(textureId, w, h, flipY), w, h, filename, callback);
		}
	}

	// Runtime permissions: granted once asked, unless the host's Deny switch for it is set; the answer reaches the
	// app's callback object as "true" or "false" on the next frame.
	public class RequestPermission
	{
		static void Ask(string name, bool deny, string gameObject, string method)
		{
			lock (Phone.Permissions) Phone.Permissions.Add(name);
			if (deny) Phone.Granted.Remove(name); else Phone.Granted.Add(name);
			if (gameObject != null) Phone.UnitySendMessage(gameObject, method, deny ? "false" : "true");
		}
		static bool Has(string name, bool deny) => !deny && Phone.Granted.Contains(name);
		public static void RequestCameraPermission() { Ask("CAMERA", Phone.DenyCamera, null, null); }
		public static void RequestCameraPermissionWithCallback(string go, string method) { Ask("CAMERA", Phone.DenyCamera, go, method); }
		public static bool CheckCameraPermission() => Has("CAMERA", Phone.DenyCamera);
		public static void RequestExternalStoragePermission() { Ask("WRITE_EXTERNAL_STORAGE", Phone.DenyStorage, null, null); }
		public static void RequestExternalStoragePermissionWithCallback(string go, string method) { Ask("WRITE_EXTERNAL_STORAGE", Phone.DenyStorage, go, method); }
		public static bool CheckWriteExternalStoragePermission() => Has("WRITE_EXTERNAL_STORAGE", Phone.DenyStorage);
		public static void RequestMicrophonePermission() { Ask("RECORD_AUDIO", Phone.DenyMicrophone, null, null); }
		public static void RequestMicrophonePermissionWithCallback(string go, string method) { Ask("RECORD_AUDIO", Phone.DenyMicrophone, go, method); }
		public static bool CheckMicrophonePermission() => Has("RECORD_AUDIO", Phone.DenyMicrophone);
	}

	public class SSLCertificateManager
	{
		public static void addTrustedCertificate(byte[] der) { lock (Phone.TrustedCertificates) Phone.TrustedCertificates.Add(der); }
		public static void trustAdditionalCertificates(bool trust) { Phone.TrustAdditionalCertificates = trust; }
	}
}
