// Stand-in for the app's content server data: builds the catalog, the pack files and the bundled pack from content/content.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using StbImageWriteSharp;

sealed class SampleContent
{
	public sealed class Manifest { public string countryCode = "US", bundledPack, bundleVersion = "1"; public List<AssetDef> assets = new(); public List<CampaignDef> campaigns = new(); public List<PackDef> packs = new(); }
	public sealed class AssetDef { public string platform; public int minAppVersion; }
	public sealed class CampaignDef { public string code, secretKey; public bool active = true; public int maxFileSize = 4 << 20; }
	public sealed class PackDef { public string code, revision = "1", name, description, company, iap; public int version = 1; public bool hidden; public List<PageDef> pages = new(); }
	public sealed class PageDef { public string code, name, description; public float[] size = { 210, 297 }, box; public bool pdf; }
	public sealed class Blob { public string Pack, Name, Hash; public Guid Guid; public byte[] Data; }

	public readonly Manifest M;
	public readonly Dictionary<Guid, Blob> Files = new();
	readonly Dictionary<string, XElement> packNodes = new();
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
	static readonly DateTime Stamp = new DateTime(2020, 1, 1);

	public SampleContent(string dir)
	{
		var opts = new JsonSerializerOptions { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		M = JsonSerializer.Deserialize<Manifest>(File.ReadAllText(Path.Combine(dir, "content.json")), opts);
		foreach (var p in M.packs)
			packNodes[p.code] = BuildPack(p);
	}

	public CampaignDef Campaign(string code) => M.campaigns.FirstOrDefault(c => c.code == code);

	public string IapCode(string code) => M.packs.FirstOrDefault(p => p.code == code)?.iap ?? code;

	public string CatalogXml(string ip) => new XElement("ColARMix",
		new XElement("Catalog", new XAttribute("guid", Id("catalog")), new XAttribute("format", 1), packNodes.Values.Select(e => new XElement(e))),
		new XElement("AccessParameters", new XElement("CountryCode", M.countryCode), new XElement("IPAddress", ip))).ToString();

	// The pack as the app saves it in DLC/<pack>/pagepack.xml (XmlSerializer's root for PagePackNode).
	public string PagePackXml(string code) => new XElement(packNodes[code]) { Name = "PagePackNode" }.ToString();

	static Guid Id(string key) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key)));

	XElement BuildPack(PackDef p)
	{
		XElement Res(string tag, string name, byte[] data)
		{
			var b = new Blob { Pack = p.code, Name = p.code + "/" + name, Guid = Id(p.code + "/" + p.revision + "/" + name), Data = data, Hash = Convert.ToHexString(SHA1.HashData(data)) };
			Files[b.Guid] = b;
			return new XElement(tag, new XAttribute("guid", b.Guid), new XAttribute("hash", b.Hash), new XAttribute("size", data.Length));
		}
		var pages = p.pages.Select(g => new XElement("Page", new XAttribute("code", g.code),
			new XElement("Name", g.name ?? g.code), new XElement("Description", g.description ?? g.name ?? g.code),
			Res("Thumbnail", g.code + "_thumb.png", Png(g.code, 64, 64)),
			Res("Preview", g.code + "_preview.png", Png(g.code, 128, Aspect(g, 128))),
			g.pdf ? Res("PrintablePage", g.code + ".pdf", Pdf(g)) : null));
		var bundle = Encoding.UTF8.GetBytes(string.Concat(p.pages.Select(g => $"{g.code}\n{g.code}_vr\n{g.code}_vrUI\n")));
		var assets = M.assets.Select(a => new XElement("Asset", new XAttribute("platform", a.platform), new XAttribute("minAppVersion", a.minAppVersion),
			Res("Bundle", $"bundle_{a.platform}_{a.minAppVersion}", bundle)));
		return new XElement("PagePack", new XAttribute("code", p.code), new XAttribute("version", p.version), new XAttribute("revision", p.revision),
			new XElement("Name", p.name ?? p.code), new XElement("Description", p.description ?? p.name ?? p.code),
			p.iap == null ? null : new XElement("InAppPurchaseCode", p.iap),
			new XElement("CompanyName", p.company ?? ""), new XElement("IsHidden", p.hidden ? "true" : "false"),
			Res("TrackingZip", "tracking.zip", Zip((p.code + ".xml", Encoding.UTF8.GetBytes(Dataset(p))), (p.code + ".dat", Encoding.UTF8.GetBytes("feature data placeholder: " + p.code)))),
			Res("Thumbnail", "thumb.png", Png(p.code, 64, 64)),
			new XElement("Pages", pages), new XElement("Assets", assets));
	}

	static int Aspect(PageDef g, int w) => g.box != null ? w : (int)(w * g.size[1] / g.size[0]);

	static string F(float v) => v.ToString("0.000000", Inv);

	// Vuforia device-database XML: an ImageTarget per page; a box is a MultiTarget of six ImageTarget parts.
	static string Dataset(PackDef p)
	{
		var t = new XElement("Tracking");
		foreach (var g in p.pages)
		{
			if (g.box == null)
			{
				t.Add(new XElement("ImageTarget", new XAttribute("name", g.code), new XAttribute("size", F(g.size[0]) + " " + F(g.size[1]))));
				continue;
			}
			float w = g.box[0], d = g.box[1], h = g.box[2];
			var sides = new (string Side, float W, float H, float X, float Y, float Z, string Rot)[]
			{
				("Top", w, d, 0, 0, h / 2, "1 0 0 0"), ("Bottom", w, d, 0, 0, -h / 2, "1 0 0 180"),
				("Front", w, h, 0, -d / 2, 0, "1 0 0 90"), ("Back", w, h, 0, d / 2, 0, "1 0 0 -90"),
				("Left", h, d, -w / 2, 0, 0, "0 1 0 -90"), ("Right", h, d, w / 2, 0, 0, "0 1 0 90"),
			};
			var multi = new XElement("MultiTarget", new XAttribute("name", g.code));
			foreach (var s in sides)
			{
				t.Add(new XElement("ImageTarget", new XAttribute("name", g.code + "." + s.Side), new XAttribute("size", F(s.W) + " " + F(s.H))));
				multi.Add(new XElement("Part", new XAttribute("name", g.code + "." + s.Side), new XAttribute("translation", $"{F(s.X)} {F(s.Y)} {F(s.Z)}"), new XAttribute("rotation", "AD: " + s.Rot)));
			}
			t.Add(multi);
		}
		XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
		return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + new XElement("QCARConfig", new XAttribute(XNamespace.Xmlns + "xsi", xsi), new XAttribute(xsi + "noNamespaceSchemaLocation", "qcar_config.xsd"), t);
	}

	// A plain picture: a colour from the code's hash inside a dark frame.
	static byte[] Png(string code, int w, int h)
	{
		var c = MD5.HashData(Encoding.UTF8.GetBytes(code));
		var px = new byte[w * h * 4];
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
			{
				bool frame = x < 3 || y < 3 || x >= w - 3 || y >= h - 3;
				int i = (y * w + x) * 4;
				px[i] = frame ? (byte)30 : (byte)(c[0] | 0x40); px[i + 1] = frame ? (byte)30 : (byte)(c[1] | 0x40); px[i + 2] = frame ? (byte)30 : (byte)(c[2] | 0x40); px[i + 3] = 255;
			}
		using var ms = new MemoryStream();
		new ImageWriter().WritePng(px, w, h, ColorComponents.RedGreenBlueAlpha, ms);
		return ms.ToArray();
	}

	// A one-page PDF of the page's size (mm) with its name printed at the top.
	static byte[] Pdf(PageDef g)
	{
		string W = F(g.size[0] * 72 / 25.4f), H = F(g.size[1] * 72 / 25.4f);
		string text = $"BT /F1 24 Tf 40 {F(g.size[1] * 72 / 25.4f - 60)} Td ({g.name ?? g.code}) Tj ET";
		var objs = new[]
		{
			"<< /Type /Catalog /Pages 2 0 R >>",
			"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
			$"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {W} {H}] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
			$"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
			"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
		};
		var sb = new StringBuilder("%PDF-1.4\n");
		var offsets = new List<int>();
		for (int i = 0; i < objs.Length; i++)
		{
			offsets.Add(sb.Length);
			sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
		}
		int xref = sb.Length;
		sb.Append($"xref\n0 {objs.Length + 1}\n0000000000 65535 f \n");
		foreach (var o in offsets)
			sb.Append($"{o:D10} 00000 n \n");
		sb.Append($"trailer\n<< /Size {objs.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
		return Encoding.ASCII.GetBytes(sb.ToString());
	}

	static byte[] Zip(params (string Name, byte[] Data)[] entries)
	{
		using var ms = new MemoryStream();
		using (var zip = new ZipOutputStream(ms) { IsStreamOwner = false })
			foreach (var (name, data) in entries)
			{
				zip.PutNextEntry(new ZipEntry(name) { DateTime = Stamp, Size = data.Length });
				zip.Write(data, 0, data.Length);
				zip.CloseEntry();
			}
		return ms.ToArray();
	}

	// The app folder: assets/colARMixBundleInfo.txt and assets/bundled_android.zip holding DLC/<pack>/ as the app lays it out.
	public void WriteAppFolder(string appFolder, string packCode, Action<string, string> savePackXml)
	{
		var dir = Path.Combine(appFolder, "assets");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "colARMixBundleInfo.txt"), M.bundleVersion);
		var tmp = Path.GetTempFileName();
		(savePackXml ?? File.WriteAllText)(tmp, PagePackXml(packCode));
		var entries = new List<(string, byte[])> { (packCode + "/pagepack.xml", File.ReadAllBytes(tmp)) };
		File.Delete(tmp);
		entries.AddRange(Files.Values.Where(b => b.Pack == packCode).Select(b => (packCode + "/" + b.Guid, b.Data)));
		File.WriteAllBytes(Path.Combine(dir, "bundled_android.zip"), Zip(entries.ToArray()));
	}
}
