// Stand-in for the app's servers (content, account, campaign, capture upload): one small HTTP server on 127.0.0.1.
// Paths below BaseUrl (http://127.0.0.1:PORT/):
//   GET  catalog.xml                          the catalog XML (<ColARMix>), from content/content.json      -> catalog URL
//   GET  blobs/<guid>                         a pack file by guid                                         -> blob base URL: BaseUrl + "blobs/"
//   POST webserver/login.php, createaccount.php, logout.php, addiap.php (JSON in; UTF-8 BOM + JSON out)  -> account base URL: BaseUrl + "webserver/"
//   GET  api/info/<code>; POST api/beginsubmission, api/upload/<id>/capture (the returned UploadUrl),
//        api/completesubmission/<id>                                                                   -> campaign base URL: BaseUrl + "api/"
//   POST quiverchars/uploadcapture.php        capture upload, multipart field "file"                      -> upload URL
//   GET  any other path                       a static file from content/www/<path>, e.g. pub/localization_quiver.csv (localization CSV URL)
// The paths are those of AppSettings' default URLs: pointing the app here means replacing their scheme and host by BaseUrl.
// What it receives is stored under StateDir: accounts.json (addiap's codes under each account's "posted"; login's packsbought lists
// only what GivePacks gave), uploads/<file>, submissions/<campaign>/<displayCode>/{submission.xml,capture.jpg}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

public sealed class ContentServer : IDisposable
{
	const int MaxDevices = 5;
	sealed class Account { public string accountname, email, passwordhash; public List<string> posted = new(), devices = new(); }
	sealed class Submission { public string Campaign, DisplayCode; public int DataSize; public XElement Info; public byte[] Image; }

	static readonly JsonSerializerOptions Json = new() { IncludeFields = true };
	readonly HttpListener listener = new();
	readonly SampleContent content;
	readonly object gate = new();
	readonly List<string> requests = new();
	readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
	readonly Dictionary<string, HashSet<string>> given = new(StringComparer.OrdinalIgnoreCase);
	readonly Dictionary<string, string> sharedKeys = new();
	readonly Dictionary<string, Submission> pending = new();
	readonly Dictionary<string, int> corrupt = new();

	public string BaseUrl { get; }
	public string ContentDir { get; }
	public string StateDir { get; }
	public string UploadFolder => Path.Combine(StateDir, "uploads");
	public string SubmissionFolder => Path.Combine(StateDir, "submissions");
	public IReadOnlyList<string> Requests { get { lock (gate) return requests.ToArray(); } }

	public static string DefaultContentDir => Path.Combine(Path.GetDirectoryName(typeof(ContentServer).Assembly.Location), "content");

	public static ContentServer Start(string contentDir = null, string stateDir = null, int port = 0) =>
		new ContentServer(contentDir ?? DefaultContentDir, stateDir ?? Path.Combine(Path.GetTempPath(), "server-state-" + Guid.NewGuid().ToString("N")), port);

	// Writes assets/colARMixBundleInfo.txt and assets/bundled_android.zip; savePackXml(path, xml) writes pagepack.xml as the app
	// saves it (CryptUtils.SaveEncryptedString when encryptCatalog is on; plain text when null).
	public static void WriteAppFolder(string appFolder, string contentDir = null, string packCode = null, Action<string, string> savePackXml = null)
	{
		var c = new SampleContent(contentDir ?? DefaultContentDir);
		c.WriteAppFolder(appFolder, packCode ?? c.M.bundledPack, savePackXml);
	}

	ContentServer(string contentDir, string stateDir, int port)
	{
		ContentDir = contentDir;
		StateDir = stateDir;
		content = new SampleContent(contentDir);
		Directory.CreateDirectory(stateDir);
		var file = Path.Combine(stateDir, "accounts.json");
		if (File.Exists(file))
			foreach (var a in JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(file), Json))
				accounts[a.email] = a;
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		BaseUrl = $"http://127.0.0.1:{port}/";
		listener.Prefixes.Add(BaseUrl);
		listener.Start();
		Task.Run(Loop);
	}

	// The test's own call: the account lists these packs (pack codes or purchase codes) as bought.
	public void GivePacks(string user, params string[] packCodes)
	{
		lock (gate)
		{
			if (!given.TryGetValue(user, out var set))
				given[user] = set = new HashSet<string>();
			foreach (var c in packCodes)
				set.Add(content.IapCode(c));
		}
	}

	// Test hook: the file named "<pack>/<name>" (e.g. "farm/farm01_thumb.png") is served with one byte changed, the next `times` times.
	public void Corrupt(string fileName, int times = int.MaxValue)
	{
		lock (gate) corrupt[fileName] = times;
	}

	public void Stop()
	{
		if (listener.IsListening)
			listener.Stop();
		listener.Close();
	}

	public void Dispose() => Stop();

	async Task Loop()
	{
		while (true)
		{
			HttpListenerContext ctx;
			try { ctx = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Serve(ctx));
		}
	}

	void Serve(HttpListenerContext ctx)
	{
		var rq = ctx.Request;
		var ms = new MemoryStream();
		rq.InputStream.CopyTo(ms);
		var body = ms.ToArray();
		var path = rq.Url.AbsolutePath;
		lock (gate) requests.Add(rq.HttpMethod + " " + path + Summary(rq.ContentType, body));
		(int Status, string Type, byte[] Data) r;
		try { r = Route(rq, path, body); }
		catch (Exception e) { r = Text(500, e.Message); }
		try
		{
			ctx.Response.StatusCode = r.Status;
			ctx.Response.ContentType = r.Type;
			ctx.Response.ContentLength64 = r.Data.Length;
			ctx.Response.OutputStream.Write(r.Data);
			ctx.Response.Close();
		}
		catch (Exception) { }
	}

	static string Summary(string type, byte[] body)
	{
		if (body.Length == 0)
			return "";
		if ((type == null || type.Contains("json") || type.Contains("xml") || type.StartsWith("text")) && !body.Contains((byte)0))
		{
			var s = Regex.Replace(Encoding.UTF8.GetString(body), @"\s*\n\s*", " ");
			return " " + (s.Length > 400 ? s[..400] + "..." : s);
		}
		return $" [{body.Length} bytes {type}]";
	}

	static (int, string, byte[]) Text(int status, string s) => (status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(s));
	static (int, string, byte[]) Xml(XElement x) => (200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(x.ToString()));

	(int, string, byte[]) Route(HttpListenerRequest rq, string path, byte[] body)
	{
		var seg = path.Trim('/').Split('/');
		bool post = rq.HttpMethod == "POST";
		if (path == "/catalog.xml")
			return (200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(content.CatalogXml(rq.RemoteEndPoint.Address.ToString())));
		if (seg[0] == "blobs" && seg.Length == 2 && Guid.TryParse(seg[1], out var g) && content.Files.TryGetValue(g, out var f))
		{
			var data = f.Data;
			lock (gate)
				if (corrupt.TryGetValue(f.Name, out int n) && n > 0)
				{
					corrupt[f.Name] = n - 1;
					(data = (byte[])data.Clone())[0] ^= 0xFF;
				}
			return (200, "application/octet-stream", data);
		}
		if (seg[0] == "webserver" && seg.Length == 2 && post)
			return AccountCall(seg[1], body);
		if (seg[0] == "api" && seg.Length >= 2)
			return CampaignCall(seg, body, BaseUrl + "api/");
		if (path == "/quiverchars/uploadcapture.php" && post)
			return UploadCapture(rq.ContentType, body);
		var www = Path.GetFullPath(Path.Combine(ContentDir, "www"));
		var file = Path.GetFullPath(Path.Combine(www, Uri.UnescapeDataString(path.TrimStart('/'))));
		if (file.StartsWith(www + Path.DirectorySeparatorChar) && File.Exists(file))
			return (200, "application/octet-stream", File.ReadAllBytes(file));
		return Text(404, "Not found: " + path);
	}

	(int, string, byte[]) AccountCall(string op, byte[] body)
	{
		var j = JsonDocument.Parse(body).RootElement;
		string S(string n) => j.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
		string email = S("email"), hash = S("passwordhash"), device = S("deviceID");
		object Fail(string info) => new { result = false, info };
		object r;
		lock (gate)
		{
			accounts.TryGetValue(email, out var a);
			if (op == "createaccount.php")
			{
				if (email == "" || hash == "")
					r = Fail("Email and password are required");
				else if (a != null)
					r = Fail("An account with this email already exists");
				else
				{
					accounts[email] = new Account { accountname = S("accountname"), email = email, passwordhash = hash };
					r = new { result = true, info = "Account created" };
				}
			}
			else if (op != "login.php" && op != "logout.php" && op != "addiap.php")
				return Text(404, "Unknown account call " + op);
			else if (a == null)
				r = Fail("No account with this email");
			else if (op == "logout.php")
			{
				a.devices.Remove(device);
				r = new { result = true, info = "Logged out" };
			}
			else if (a.passwordhash != hash)
				r = Fail("Wrong password");
			else if (op == "addiap.php")
			{
				foreach (var c in S("iapcodes").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
					if (!a.posted.Contains(c))
						a.posted.Add(c);
				r = new { result = true, info = "Purchases saved" };
			}
			else if (!a.devices.Contains(device) && a.devices.Count >= MaxDevices)
				r = Fail("This account is already used on " + MaxDevices + " devices");
			else
			{
				if (!a.devices.Contains(device))
					a.devices.Add(device);
				var packs = given.TryGetValue(email, out var set) ? set : new HashSet<string>();
				r = new { result = true, info = "Logged in", accountname = a.accountname, emailaddress = a.email, packsbought = string.Join("\n", packs), maxdevicecount = MaxDevices, currdevicecount = a.devices.Count };
			}
			File.WriteAllText(Path.Combine(StateDir, "accounts.json"), JsonSerializer.Serialize(accounts.Values.ToList(), Json));
		}
		return (200, "application/json; charset=utf-8", Encoding.UTF8.GetPreamble().Concat(JsonSerializer.SerializeToUtf8Bytes(r)).ToArray());
	}

	static XElement Reply(string error, params object[] content) =>
		new XElement("Response", new XAttribute("success", error == null ? "true" : "false"), error == null ? null : new XElement("Error", error), content);

	static string Token(string secret, string shared, string id) =>
		Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes($"#{secret}${shared}%{id}^")));

	(int, string, byte[]) CampaignCall(string[] seg, byte[] body, string campaignBase)
	{
		lock (gate)
		{
			switch (seg[1])
			{
			case "info" when seg.Length == 3:
			{
				var c = content.Campaign(seg[2]);
				if (c == null)
					return Xml(Reply("Unknown campaign " + seg[2]));
				if (!sharedKeys.TryGetValue(c.code, out var key))
					sharedKeys[c.code] = key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(12));
				return Xml(Reply(null, new XElement("Campaign", new XAttribute("code", c.code), new XAttribute("isActive", c.active ? "true" : "false"),
					new XElement("Attachment", new XAttribute("code", "capture"), new XAttribute("isRequired", "true"),
						new XElement("ContentType", "image/jpeg"), new XElement("MaxFileSize", c.maxFileSize))),
					new XElement("SharedKey", key)));
			}
			case "beginsubmission":
			{
				var rq = XElement.Parse(Encoding.UTF8.GetString(body));
				var sub = rq.Element("Submission");
				string id = (string)sub?.Attribute("id"), code = (string)sub?.Attribute("campaignCode"), shared = (string)rq.Element("SharedKey");
				var att = sub?.Elements("Attachment").FirstOrDefault(a => (string)a.Attribute("code") == "capture");
				var c = content.Campaign(code ?? "");
				string error = c == null || !c.active ? "Campaign not active"
					: string.IsNullOrEmpty(id) ? "Submission id missing"
					: !sharedKeys.TryGetValue(c.code, out var key) || key != shared ? "Wrong shared key"
					: (string)rq.Element("Token") != Token(c.secretKey, shared, id) ? "Wrong token"
					: string.IsNullOrWhiteSpace((string)sub.Element("EndUserName")) ? "Name is required"
					: pending.ContainsKey(id) || Directory.Exists(Path.Combine(SubmissionFolder, c.code, Display(id))) ? "Submission already exists"
					: att == null || (string)att.Element("ContentType") != "image/jpeg" ? "A JPEG capture is required"
					: (int)att.Element("DataSize") > c.maxFileSize ? "Capture too large" : null;
				if (error != null)
					return Xml(Reply(error));
				pending[id] = new Submission { Campaign = c.code, DisplayCode = Display(id), DataSize = (int)att.Element("DataSize"), Info = sub };
				return Xml(Reply(null, new XElement("Submission", sub.Attributes(), sub.Element("EndUserName"), sub.Element("EndUserDescription"),
					new XElement("DisplayCode", Display(id)),
					new XElement("Attachment", new XAttribute("code", "capture"), att.Element("ContentType"), att.Element("Width"), att.Element("Height"), att.Element("DataSize"),
						new XElement("UploadUrl", campaignBase + "upload/" + id + "/capture")))));
			}
			case "upload" when seg.Length == 4 && seg[3] == "capture":
				if (!pending.TryGetValue(seg[2], out var s))
					return Text(404, "No such submission");
				if (body.Length != s.DataSize || body.Length < 2 || body[0] != 0xFF || body[1] != 0xD8)
					return Text(400, "Expected a JPEG of " + s.DataSize + " bytes");
				s.Image = body;
				return Text(200, "OK");
			case "completesubmission" when seg.Length == 3:
			{
				if (!pending.TryGetValue(seg[2], out var p))
					return Xml(Reply("No such submission"));
				if (p.Image == null)
					return Xml(Reply("Capture not uploaded"));
				var dir = Path.Combine(SubmissionFolder, p.Campaign, p.DisplayCode);
				Directory.CreateDirectory(dir);
				File.WriteAllBytes(Path.Combine(dir, "capture.jpg"), p.Image);
				new XElement("Submission", p.Info.Attributes(), p.Info.Elements(), new XElement("DisplayCode", p.DisplayCode)).Save(Path.Combine(dir, "submission.xml"));
				pending.Remove(seg[2]);
				return Xml(Reply(null));
			}
			}
		}
		return Text(404, "Unknown campaign call");
	}

	static string Display(string id) => new string(id.Where(char.IsLetterOrDigit).Take(8).ToArray()).ToUpperInvariant();

	(int, string, byte[]) UploadCapture(string type, byte[] body)
	{
		var boundary = Regex.Match(type ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
		if (boundary == "")
			return Text(400, "multipart/form-data expected");
		var text = Encoding.Latin1.GetString(body);
		foreach (var part in text.Split("--" + boundary))
		{
			int h = part.IndexOf("\r\n\r\n");
			if (h < 0 || !Regex.IsMatch(part[..h], "name=\"?file\"?(;|\\s|$)"))
				continue;
			var name = Path.GetFileName(Regex.Match(part[..h], "filename=\"([^\"]*)\"").Groups[1].Value);
			var data = part[(h + 4)..];
			if (data.EndsWith("\r\n"))
				data = data[..^2];
			Directory.CreateDirectory(UploadFolder);
			File.WriteAllBytes(Path.Combine(UploadFolder, name == "" ? Guid.NewGuid() + ".bin" : name), Encoding.Latin1.GetBytes(data));
			return Text(200, "OK");
		}
		return Text(400, "No file field");
	}
}
