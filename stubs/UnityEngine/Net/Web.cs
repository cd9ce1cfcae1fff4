// Stand-in for Unity's WWW, WWWForm, UnityWebRequest and its download handlers, over the transfer thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine.Networking;
using UnityEngine.StandIn;

namespace UnityEngine
{
	// A multipart form, as the app builds it: file fields only.
	public class WWWForm
	{
		readonly List<(string name, byte[] value, string file, string type)> fields = new List<(string, byte[], string, string)>();
		readonly string boundary = "----standin" + Guid.NewGuid().ToString("N");
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { fields.Add((fieldName, contents, fileName, mimeType)); }
		public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "multipart/form-data; boundary=\"" + boundary + "\"" };
		public byte[] data
		{
			get
			{
				var ms = new MemoryStream();
				void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				foreach (var f in fields)
				{
					W("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.file + "\"\r\nContent-Type: " + f.type + "\r\n\r\n");
					ms.Write(f.value, 0, f.value.Length);
					W("\r\n");
				}
				W("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}

	// A coroutine can yield a WWW: it waits while keepWaiting, i.e. until the transfer is done.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Transfer t;
		public ThreadPriority threadPriority;
		public WWW(string url) { t = new Transfer(url, "GET", null, null, false); }
		public WWW(string url, WWWForm form) { t = new Transfer(url, "POST", form.data, form.headers, false); }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) { t = new Transfer(url, postData == null ? "GET" : "POST", postData, headers, false); }

		public bool isDone => t.Done;
		public override bool keepWaiting => !t.Done;
		public float progress => t.Progress;
		public int bytesDownloaded => (int)t.Received;
		public string error => t.Done ? t.Error : null;
		public byte[] bytes => t.Done ? t.Bytes() : new byte[0];
		public string text => t.Done ? Encoding.UTF8.GetString(t.Bytes()) : "";
		public Texture2D texture { get { var x = new Texture2D(2, 2); x.LoadImage(bytes); return x; } }
		/// <summary>
		/// Returns a readable texture, just as texture does. Unity's textureNonReadable returns one
		/// whose pixels scripts cannot read back.
		/// </summary>
		public Texture2D textureNonReadable => texture;
		AssetBundle bundle;
		// The bundle is keyed by its file, as AssetBundle.LoadFromFile keys it.
		public AssetBundle assetBundle => bundle ??= AssetBundle.FromBytes(t.Url.StartsWith("file://") ? Path.GetFullPath(Uri.UnescapeDataString(t.Url.Substring(7))) : t.Url, bytes);
		public void Dispose() { t.Abort(); }
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		protected virtual byte[] GetData() { return null; }
		protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }
		protected virtual void ReceiveContentLength(int contentLength) { }
		protected virtual void CompleteContent() { }
		/// <summary>
		/// The value ReceiveData returns is ignored, so returning false does not stop the download
		/// as it does in Unity.
		/// </summary>
		internal void Feed(byte[] d) { ReceiveData(d, d.Length); }
		internal void Length(int n) { ReceiveContentLength(n); }
		internal void Complete() { CompleteContent(); }
		public void Dispose() { }
	}

	public class DownloadHandlerScript : DownloadHandler
	{
		public DownloadHandlerScript() { }
		/// <summary>
		/// The buffer is ignored: each chunk arrives in an array of its own. Unity instead copies
		/// the data into the preallocated buffer and passes that to ReceiveData.
		/// </summary>
		public DownloadHandlerScript(byte[] preallocatedBuffer) { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequest request;
		public override bool isDone => request.isDone;
	}

	// The handler is fed on the main thread: once a frame, and whenever the caller polls isDone.
	public class UnityWebRequest : IDisposable
	{
		static readonly List<UnityWebRequest> running = new List<UnityWebRequest>();
		Transfer t;
		bool lengthSent, completed, aborted;
		readonly string url;
		public DownloadHandler downloadHandler;

		public UnityWebRequest(string url) { this.url = url; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			t = new Transfer(url, "GET", null, null, true);
			lock (running) running.Add(this);
			return new UnityWebRequestAsyncOperation { request = this };
		}

		void Pump()
		{
			if (t == null || completed) return;
			var d = downloadHandler;
			if (!lengthSent && t.Status != 0)
			{
				lengthSent = true;
				if (t.Total >= 0) d?.Length((int)t.Total);
			}
			while (t.Chunks.TryDequeue(out var c)) d?.Feed(c);
			if (!t.Done || !t.Chunks.IsEmpty) return;
			completed = true;
			lock (running) running.Remove(this);
			d?.Complete();
		}
		[ModuleInitializer]
		internal static void Subscribe()
		{
			Engine.FrameStarted += () =>
			{
				UnityWebRequest[] rs;
				lock (running) rs = running.ToArray();
				foreach (var r in rs) r.Pump();
			};
		}

		public bool isDone { get { Pump(); return completed; } }
		public bool isNetworkError => isDone && (aborted || t.NetworkError);
		public string error => isDone ? (aborted ? "Request aborted" : t.Error) : null;
		public long responseCode => t == null ? -1 : t.Status;
		public void Abort() { aborted = true; t?.Abort(); }
		public void Dispose()
		{
			if (t != null && !t.Done) Abort();
			lock (running) running.Remove(this);
			downloadHandler?.Dispose();
		}
	}
}

namespace UnityEngine
{
	public enum ThreadPriority { High = 4 }
}
