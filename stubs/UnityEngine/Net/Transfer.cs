// Stand-in for the engine's transfer thread behind WWW and UnityWebRequest: HTTP to 127.0.0.1, file:// and jar:file://A!/B.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	class Transfer
	{
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly MemoryStream all = new MemoryStream();
		public readonly ConcurrentQueue<byte[]> Chunks = new ConcurrentQueue<byte[]>();
		public readonly string Url;
		readonly bool streamed;
		volatile bool done;
		long received, total = -1, status;
		public string Error { get; private set; }
		public bool NetworkError { get; private set; }
		public bool Done => done;
		public long Received => Interlocked.Read(ref received);
		public long Total => Interlocked.Read(ref total);
		public long Status => Interlocked.Read(ref status);
		public float Progress { get { long t = Total; return done ? 1 : t > 0 ? (float)Received / t : 0; } }

		// A streamed transfer hands its data over in Chunks; otherwise it is kept whole for Bytes().
		public Transfer(string url, string method, byte[] body, IDictionary<string, string> headers, bool streamed)
		{
			Interlocked.Increment(ref inFlight);
			Url = url;
			this.streamed = streamed;
			var hs = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
			Task.Run(() => Run(method, body, hs));
		}

		public byte[] Bytes() { lock (all) return all.ToArray(); }
		public void Abort() { if (!done) cancel.Cancel(); }

		void Run(string method, byte[] body, Dictionary<string, string> headers)
		{
			try
			{
				if (Url.StartsWith("jar:file://", StringComparison.OrdinalIgnoreCase)) Jar(Url.Substring(11));
				else if (Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) File(Uri.UnescapeDataString(Url.Substring(7)));
				else if (Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) Http(method, body, headers);
				else Fail("<url> malformed", true);
			}
			catch (OperationCanceledException) { Fail("Request aborted", true); }
			catch (Exception e) { Fail(e is HttpRequestException ? "Cannot connect to destination host" : e.Message, true); }
			finally { done = true; Interlocked.Decrement(ref inFlight); }
		}

		// Simulated time runs faster than the wall clock: each frame gives transfers in flight a bounded real time to
		// move, as a phone's network would between two frames, so a busy machine does not make downloads look stalled.
		static int inFlight;
		static Transfer() { UnityEngine.StandIn.Engine.FrameStarted += () => SpinWait.SpinUntil(() => Volatile.Read(ref inFlight) == 0, 100); }

		void Fail(string error, bool network) { Error = error; NetworkError = network; }

		void Take(Stream s)
		{
			var buf = new byte[16384];
			int n;
			while ((n = s.Read(buf, 0, buf.Length)) > 0)
			{
				cancel.Token.ThrowIfCancellationRequested();
				if (streamed) Chunks.Enqueue(buf[..n]);
				else lock (all) all.Write(buf, 0, n);
				Interlocked.Add(ref received, n);
			}
		}

		void File(string path)
		{
			if (!System.IO.File.Exists(path)) { Fail("Couldn't open file " + path, true); return; }
			Interlocked.Exchange(ref total, new FileInfo(path).Length);
			Interlocked.Exchange(ref status, 200);
			using (var s = System.IO.File.OpenRead(path)) Take(s);
		}

		// jar:file://A!/B: entry B of the archive A, or the file B under A when A is the unpacked app folder.
		void Jar(string rest)
		{
			int bang = rest.IndexOf("!/", StringComparison.Ordinal);
			if (bang < 0) { File(rest); return; }
			string archive = rest.Substring(0, bang), entry = rest.Substring(bang + 2);
			if (Directory.Exists(archive)) { File(Path.Combine(archive, entry)); return; }
			if (!System.IO.File.Exists(archive)) { Fail("Couldn't open file " + archive, true); return; }
			using var zip = ZipFile.OpenRead(archive);
			var e = zip.GetEntry(entry);
			if (e == null) { Fail("Couldn't open file " + entry, true); return; }
			Interlocked.Exchange(ref total, e.Length);
			Interlocked.Exchange(ref status, 200);
			using (var s = e.Open()) Take(s);
		}

		void Http(string method, byte[] body, Dictionary<string, string> headers)
		{
			var uri = new Uri(Url);
			// Only loopback hosts are contacted here. Any other host fails as unresolvable, where
			// Unity would connect to it.
			if (!uri.IsLoopback) { Fail("Cannot resolve destination host", true); return; }
			var req = new HttpRequestMessage(new HttpMethod(method), uri);
			if (body != null) req.Content = new ByteArrayContent(body);
			foreach (var h in headers)
			{
				if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
				if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
				{
					req.Content ??= new ByteArrayContent(new byte[0]);
					req.Content.Headers.Remove(h.Key);
					req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			using var resp = http.Send(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
			Interlocked.Exchange(ref total, resp.Content.Headers.ContentLength ?? -1);
			int code = (int)resp.StatusCode;
			Interlocked.Exchange(ref status, code);
			using (var s = resp.Content.ReadAsStream(cancel.Token)) Take(s);
			if (code >= 400) Fail(code + " " + resp.ReasonPhrase, false);
		}
	}
}
