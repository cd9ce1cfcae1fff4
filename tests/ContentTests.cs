// Content: catalog, pack downloads, offline start, tracking data, browsing, printing, purchase and accounts,
// driven through the host against the server stand-in (run here when a test needs its hooks); then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using com.amazon.device.iap.cpt;
using Host;
using PhoneStandIn;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
	public class ContentTests
	{
		const string Home = "wait 8; tap FirstDownloadNoButton; ";

		static string[] Shows(HostRun run) => run.Output.Split("scene: ").Skip(1).ToArray();

		static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

		// An address where nothing answers.
		static string ClosedPort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return "http://127.0.0.1:" + port + "/";
		}

		// A server of the sample content with its packs changed first.
		static ContentServer Server(Action<JsonArray> change)
		{
			string dir = HostRun.NewDataFolder();
			JsonNode content = JsonNode.Parse(File.ReadAllText(Path.Combine(ContentServer.DefaultContentDir, "content.json")), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			change(content["packs"].AsArray());
			File.WriteAllText(Path.Combine(dir, "content.json"), content.ToJsonString());
			return ContentServer.Start(dir);
		}

		static JsonNode Find(JsonArray packs, string code) => packs.Single(p => (string)p["code"] == code);

		// The games pack without its boxes: a box's page loads its pack's bundle as soon as it registers, so the pack would
		// not wait for a download.
		static void GamesWithoutBoxes(JsonArray packs)
		{
			JsonArray pages = Find(packs, "games")["pages"].AsArray();
			foreach (JsonNode box in pages.Where(p => p["box"] != null).ToList()) pages.Remove(box);
		}

		// A picture of w x h grey pixels, for the camera to see or as a saved colouring.
		static string Png(string file, int w = 90, int h = 160)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using FileStream f = File.Create(file);
			new ImageWriter().WritePng(Enumerable.Repeat((byte)128, w * h * 3).ToArray(), w, h, ColorComponents.RedGreenBlue, f);
			return file;
		}

		// In each download mode the catalog is fetched from the second mirror when the first fails, and its packs show.
		[Theory]
		[InlineData(0, "DownloadWWW")]
		[InlineData(1, "DownloadWebClient")]
		[InlineData(2, "DownloadUnityWebRequest")]
		public void CatalogComesFromTheSecondMirrorInEachDownloadMode(int mode, string downloader)
		{
			using ContentServer server = ContentServer.Start();
			string data = HostRun.NewDataFolder();
			File.WriteAllText(Path.Combine(data, "playerprefs.txt"), "DownloadMode\ti\t" + mode + "\n");
			HostRun run = HostRun.Start(Home + "tap PacksButton; wait 1; show", data, "--server", server.BaseUrl, "--mirror", server.BaseUrl + "down/");
			List<string> requests = server.Requests.ToList();
			Assert.InRange(requests.IndexOf("GET /down/catalog.xml"), 0, requests.IndexOf("GET /catalog.xml") - 1);
			Assert.Contains("[" + downloader + "] Wrote Catalog downloaded file", run.Log);
			foreach (string pack in new[] { "Farm", "Games", "Space" }) Assert.Contains("label PackTileName: " + pack, run.Output);
		}

		// After the next fetch a pack added on the server shows, a removed one is gone from the list and the disk,
		// and a changed one offers its update; Download on the Packs screen (the download-all) installs the new revision.
		[Fact]
		public void PackAddedChangedAndRemovedOnTheServerShowAfterTheNextFetch()
		{
			HostRun before;
			using (ContentServer a = ContentServer.Start())
				before = HostRun.Start("wait 8", null, "--server", a.BaseUrl);
			using ContentServer b = Server(packs =>
			{
				packs.Remove(Find(packs, "games"));
				Find(packs, "farm")["revision"] = "2";
				Find(packs, "farm")["name"] = "Farm and Fields";
				packs.Add(JsonNode.Parse("{ \"code\": \"ocean\", \"name\": \"Ocean\", \"pages\": [ { \"code\": \"fish\", \"name\": \"Fish\" } ] }"));
			});
			HostRun after = HostRun.Start("wait 8; tap PacksButton; wait 1; show; tap 0 Page Pack: Farm; wait 1; show; tap BackButton; tap DownloadAllButton; wait 5; show",
				before.DataFolder, "--server", b.BaseUrl);
			string[] shows = Shows(after);
			Assert.Contains("label PackTileName: Ocean", shows[0]);
			Assert.DoesNotContain("Games", shows[0]);
			Assert.False(Directory.Exists(Path.Combine(after.DataFolder, "DLC", "games")));
			Assert.Contains("label PackName: Farm\n", shows[1]);
			Assert.Contains("button UpdateButton", shows[1]);
			Assert.Contains("label PackTileName: Farm and Fields", shows[2]);
			Assert.Equal(2, Count(after.Log, "Installing page pack: farm"));
		}

		// A page of a pack not yet downloaded brings the update panel; its download shows progress; a bundle served with
		// a wrong hash is refused (the panel offers the download again) and fetched again, then the pack is complete.
		[Fact]
		public void UpdatePanelDownloadRefusesAWrongHashAndFetchesAgain()
		{
			using ContentServer server = Server(GamesWithoutBoxes);
			server.Corrupt("games/bundle_Android_1", 1);
			string data = HostRun.NewDataFolder();
			Png(Path.Combine(data, "page.png"));
			HostRun run = HostRun.Start(Home + "tap PlayButton; wait 2; camera page.png train; wait 2; show; tap DownloadButton; show; wait 3; show; tap DownloadButton; wait 3; show", data, "--server", server.BaseUrl);
			string[] shows = Shows(run);
			Assert.Contains("label UpdateMessage: Tap to download this page", shows[0]);
			Assert.Contains("label UpdateProgressPercent:", shows[1]);
			Assert.Contains("button DownloadButton", shows[2]);
			Assert.DoesNotContain("UpdatePanelArea", shows[3]);
			Assert.Equal(2, Count(run.Log, "Pack games Asset Bundle Download complete"));
			Assert.Equal(1, Count(run.Log, "Page pack just become complete [games]"));
		}

		// The first run offers to download the free pages; declined, a pack's own download shows its progress on the
		// pack and completes it, its resource hashes saved in resources.xml.
		[Fact]
		public void FirstDownloadPanelThenAPacksDownloadShowsProgressAndCompletes()
		{
			using ContentServer server = Server(GamesWithoutBoxes);
			HostRun run = HostRun.Start("wait 8; show; tap FirstDownloadNoButton; tap PacksButton; wait 1; tap 1 Page Pack: Games; wait 1; show; tap UpdateButton; show; wait 5; show", null, "--server", server.BaseUrl);
			string[] shows = Shows(run);
			Assert.Contains("label FirstDownloadMessage: Download all free pages now?", shows[0]);
			Assert.Contains("label UpdateStatus: Download size:", shows[1]);
			Assert.Contains("label PackDownloadPercent:", shows[2]);
			Assert.DoesNotContain("UpdateButton", shows[3]);
			Assert.Contains("Page pack just become complete [games]", run.Log);
			Assert.Contains("IsFirstRun\ti\t0", run.PlayerPrefs);
			Assert.True(File.Exists(Path.Combine(run.DataFolder, "DLC", "resources.xml")));
		}

		// Started again with the server gone, the installed packs load from DLC and show, with the pack files saved
		// encrypted or plain as encryptCatalog says.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void InstalledPacksShowWithTheServerStopped(bool plain)
		{
			string[] mode = plain ? new[] { "--plain-catalog" } : new string[0];
			HostRun online = HostRun.Start("wait 8; tap FirstDownloadYesButton; wait 8", null, mode);
			HostRun offline = HostRun.Start("wait 8; tap PacksButton; wait 1; show; tap 0 Page Pack: Farm; wait 1; show", online.DataFolder, mode.Concat(new[] { "--server", ClosedPort() }).ToArray());
			Assert.Contains("Error downloading catalog", offline.Log);
			Assert.Contains("Page pack: Games Loaded from Catalog. Status is: Complete", offline.Log);
			foreach (string pack in new[] { "Farm", "Games", "Space" }) Assert.Contains("label PackTileName: " + pack, offline.Output);
			Assert.Contains("button 2 Button for box01", Shows(offline)[1]);
			Assert.Equal(plain, File.ReadAllText(Path.Combine(online.DataFolder, "DLC", "farm", "pagepack.xml")).StartsWith("<?xml"));
		}

		// The tracking zip is unzipped beside it and every target of the data set registers its page, the box too.
		[Fact]
		public void TrackingZipIsUnzippedAndEachTargetRegistersItsPage()
		{
			HostRun run = HostRun.Start(Home + "wait 4");
			string unzipped = Directory.GetDirectories(Path.Combine(run.DataFolder, "DLC", "farm"), "*_unzipped").Single();
			Assert.True(File.Exists(Path.Combine(unzipped, "farm.xml")) && File.Exists(Path.Combine(unzipped, "farm.dat")));
			foreach (string page in new[] { "farm01", "farm02", "box01", "space01", "train" }) Assert.Contains("Registered page: " + page + ".", run.Log);
		}

		// The pack grid shows names and thumbnails; a tile tapped by its name opens the pack's page list with its
		// thumbnails; a page's preview shows its picture, name and description with the page's last colouring beside it.
		[Fact]
		public void PackGridAndPageListShowNamesThumbnailsPreviewAndLastColouring()
		{
			string data = HostRun.NewDataFolder();
			Png(Path.Combine(data, "pages", "farm01", "farm01_last.png"), 37, 53);
			HostRun run = HostRun.Start(Home + "tap PacksButton; wait 1; show; tap Farm; wait 1; show; tap 0 Button for farm01; wait 2; show", data);
			string[] shows = Shows(run);
			Assert.Equal(3, Count(shows[0], "image PackTileThumbnail: 64x64"));
			Assert.Contains("label PackTileName: Farm", shows[0]);
			Assert.Contains("label PackName: Farm\n", shows[1]);
			Assert.Contains("image 1 Button for farm02: 64x64", shows[1]);
			Assert.Contains("label PagePreviewName: Barn", shows[2]);
			Assert.Contains("label PagePreviewDescription: A barn with its animals", shows[2]);
			Assert.Contains("image PagePreviewPage: 128x181", shows[2]);
			Assert.Contains("image PagePreviewColoring: 37x53", shows[2]);
		}

		// Accounts are created and logged into, a wrong password refused, logged out; a login unlocks only the packs
		// the server was told the account bought, and purchases are posted back with addiap.
		[Fact]
		public void AccountsUnlockOnlyThePacksTheAccountWasGiven()
		{
			using ContentServer server = ContentServer.Start();
			server.GivePacks("ann@example.com", "space");
			string Create(string name) => $"type AccountNameInput {name}; type EmailInput {name}@example.com; type PasswordInput pw; tap CreateAccountButton; wait 2; show; tap LogoutButton; wait 1; ";
			HostRun run = HostRun.Start("wait 8; show; " + Create("bob") + Create("ann") + "type EmailInput ann@example.com; type PasswordInput nope; tap LoginButton; wait 2; show; type PasswordInput pw; tap LoginButton; wait 2; show",
				null, "--server", server.BaseUrl, "--accounts");
			string[] shows = Shows(run);
			Assert.Contains("button CreateAccountButton", shows[0]);
			Assert.Contains("label AccountStatusLabel: Create Account Successful!", shows[1]);
			Assert.Contains("button LogoutButton", shows[2]);
			Assert.Contains("label AccountStatusLabel: Wrong password", shows[3]);
			Assert.Contains("label AccountStatusLabel: Login Successful!", shows[4]);
			Assert.Contains("pack.space\ti\t1", run.PlayerPrefs);
			string[] posted = server.Requests.Where(r => r.StartsWith("POST /webserver/addiap.php")).ToArray();
			Assert.Contains(posted, r => r.Contains("ann@example.com") && r.Contains("pack.space"));
			Assert.DoesNotContain(posted, r => r.Contains("bob@example.com") && r.Contains("pack.space"));
		}

		// The host's own session in this process, for what only this process sees or does: the phone's records and the
		// store's test switch. The gate's picture is read off the screen as the adult reads it.
		sealed class Session : InProcessApp
		{

			public void PassGate()
			{
				string named = Regex.Match(Do("show"), "ParentalGateChallenge: Hold the (\\w+)").Groups[1].Value;
				Do("hold " + CultureInfo.InvariantCulture.TextInfo.ToTitleCase(named) + " 2.5; wait 1");
			}
		}

		[CollectionDefinition("Content in process", DisableParallelization = true)]
		public class InProcessCollection { }

		[Collection("Content in process")]
		public class InProcess
		{
			// The PDF button, past the gate, downloads the page's PDF, copies it to PDF/<code>.pdf and opens it.
			[Fact]
			public void PrintOpensThePagePdfAfterTheGate()
			{
				using Session s = new Session();
				s.Do(Home + "tap PacksButton; wait 1; tap 0 Page Pack: Farm; wait 1; tap 0 Button for farm01; wait 2; tap PDFButton");
				Assert.Empty(Phone.OpenedPDFs);
				s.PassGate();
				s.Do("wait 2");
				string pdf = Path.Combine(s.Data, "PDF", "farm01.pdf");
				Assert.Equal(new[] { pdf }, Phone.OpenedPDFs);
				Assert.StartsWith("%PDF", File.ReadAllText(pdf));
			}

			// Buying the paid pack past the gate, the store answers unpaid and the panel stays; restore says it is not
			// bought; once the store answers paid, buying unlocks it.
			[Fact]
			public void PaidPackStaysLockedUntilTheStoreAnswersPaid()
			{
				using Session s = new Session();
				string page = Png(Path.Combine(s.Data, "page.png"));
				s.Do(Home + "tap PlayButton; wait 2; camera " + page + " space01; wait 2; tap PurchaseButton");
				s.PassGate();
				Assert.Contains("label PurchaseMessage: Tap to unlock this page", s.Do("wait 1; show"));
				Assert.Equal(0, PlayerPrefs.GetInt("pack.space"));
				Assert.Contains("label RestorePurchaseButtonLabel: This pack has not been purchased yet", s.Do("tap RestorePurchaseButton; wait 1; show"));
				AmazonIapV2Impl.StandInAnswerPaid("pack.space");
				try
				{
					s.Do("tap PurchaseButton");
					s.PassGate();
				}
				finally
				{
					AmazonIapV2Impl.StandInAnswerPaid("pack.space", false);
				}
				Assert.DoesNotContain("PurchaseButton", s.Do("wait 1; show"));
				Assert.Equal(1, PlayerPrefs.GetInt("pack.space"));
				Assert.True(PagePackManager.Instance.GetPagePack("space").Unlocked);
			}

			static readonly string Hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("tracking"))).ToLowerInvariant();

			static string G(int i) => new Guid(i, 0, 0, new byte[8]).ToString();

			static string Pack(string code = "p", string revision = "1", string extra = "", int minApp = 1) =>
				$"<PagePack code='{code}' version='1' revision='{revision}'><Name>Pack</Name><Name xml:lang='fr'>Album</Name><Description>D</Description>{extra}" +
				$"<TrackingZip guid='{G(1)}' hash='{Hash}' size='10'/><Thumbnail guid='{G(2)}' hash='AB' size='20'/>" +
				$"<Pages><Page code='p1'><Name>Page</Name><Description>d</Description><Thumbnail guid='{G(3)}' hash='AB' size='30'/><Preview guid='{G(4)}' hash='AB' size='40'/></Page></Pages>" +
				$"<Assets><Asset platform='Android' minAppVersion='{minApp}'><Bundle guid='{G(5)}' hash='AB' size='50'/></Asset></Assets></PagePack>";

			static string CatalogXml(string packs) => $"<ColARMix><Catalog guid='{G(9)}' format='1'>{packs}</Catalog><AccessParameters><CountryCode>NZ</CountryCode></AccessParameters></ColARMix>";

			static PagePack Load(string pack) => PagePack.FromCatalogNode(Catalog.LoadFromString(CatalogXml(pack)).Root.Catalog.PagePacks[0], false);

			// A bare main scene for the rules: settings (files from a port where nothing answers), the store and the pack
			// manager, on a fresh data folder.
			static PagePackManager Managers()
			{
				Engine.Reset();
				Engine.DataFolder = HostRun.NewDataFolder();
				GameObject go = new GameObject("Managers");
				go.AddComponent<AppSettings>().blobURLs = new List<string> { ClosedPort() + "blobs/" };
				go.AddComponent<IAPManager>();
				return go.AddComponent<PagePackManager>();
			}

			// The catalog: packs with their names by language, resources and access parameters; a document that is not XML, has
			// another root or a badly formed guid gives a catalog marked as failed; a pack file that is not one gives none.
			[Fact]
			public void CatalogParsesPacksAndMarksBrokenDocumentsAsFailed()
			{
				Catalog c = Catalog.LoadFromString(CatalogXml(Pack() + Pack("q")));
				Assert.False(c.errorLoading);
				Assert.Equal(new[] { "p", "q" }, c.Root.Catalog.PagePacks.Select(p => p.PagePackCode));
				Assert.Equal(new[] { null, "fr" }, c.Root.Catalog.PagePacks[0].Names.Select(n => n.Lang));
				Assert.Equal(50, c.Root.Catalog.PagePacks[0].Assets[0].Bundle.Size);
				Assert.Equal("NZ", c.Root.AccessParameters.CountryCode);
				foreach (string broken in new[] { "<ColARMix><Catalog", "<Other/>", CatalogXml(Pack().Replace(G(1), "nope")) })
					Assert.True(Catalog.LoadFromString(broken).errorLoading, broken);
				Assert.Null(Catalog.LoadPagePackNodeFromString("<Other/>"));
			}

			// The update strategy: essentials missing asks to download, everything valid needs nothing, a newer revision asks to
			// update, and a bundle only for a later app version asks for the app update.
			[Fact]
			public void UpdateStrategyFollowsStatusNewerRevisionAndAppVersion()
			{
				Managers();
				PagePack pack = Load(Pack());
				Assert.Equal(PagePack.Status.MissingEssentials, pack.status);
				Assert.Equal(PagePack.UpdateStrategy.DownloadCurrent, pack.currentUpdateStrategy);
				foreach (Resource r in pack.resources) r.status = Resource.Status.Valid;
				Assert.Equal(PagePack.Status.Complete, pack.status);
				Assert.Equal(PagePack.UpdateStrategy.NotRequired, pack.currentUpdateStrategy);
				pack.LatestPagePack = Load(Pack(revision: "2"));
				Assert.Equal(PagePack.UpdateStrategy.UpdateToLatest, pack.currentUpdateStrategy);
				PagePack later = Load(Pack("q", minApp: 2));
				Assert.Null(later.asset.bundle);
				Assert.Equal(PagePack.UpdateStrategy.RequireAppUpdate, later.currentUpdateStrategy);
			}

			// A resource is missing without a local copy or while that copy is held open elsewhere, valid when the copy's SHA1
			// matches the catalog's (in either case) and invalid once the copy is changed.
			[Fact]
			public void ResourceStatusFollowsTheLocalCopysHash()
			{
				Managers();
				Resource zip = Load(Pack()).trackingZip;
				Assert.Equal(Resource.Status.Missing, zip.status);
				File.WriteAllText(zip.LocalPath, "tracking");
				zip.Check();
				Assert.Equal(Resource.Status.Valid, zip.status);
				File.WriteAllText(zip.LocalPath, "tampered");
				File.SetLastWriteTimeUtc(zip.LocalPath, DateTime.UtcNow.AddMinutes(1));
				zip.Check();
				Assert.Equal(Resource.Status.Invalid, zip.status);
				using (File.Open(zip.LocalPath, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					zip.Check();
					Assert.Equal(Resource.Status.Missing, zip.status);
				}
			}

			// Downloads wait in the queue until the local packs have loaded; then five run at once, the highest priority first,
			// and the rest wait in priority order.
			[Fact]
			public void DownloadsWaitForLocalPacksThenRunFiveAtOnceByPriority()
			{
				PagePackManager ppm = Managers();
				for (int i = 0; i < 7; i++)
				{
					Resource r = new PagePackManager.CatalogResource(Path.Combine(Engine.DataFolder, "file" + i));
					r.downloadPriority = i;
					ppm.DownloadResource(r);
				}
				Assert.Equal(0, ppm.CurrentDownloadCount);
				Assert.Equal(7, ppm.PendingDownloadCount);
				ppm.StartCoroutine(ppm.LoadLocalPagePacks());
				while (!ppm.HasLoadedAllLocalPagePacks()) Engine.Step();
				Assert.Equal(5, ppm.CurrentDownloadCount);
				Assert.Equal(new[] { 1, 0 }, ppm.pendingDownloads.Select(r => r.downloadPriority));
			}

			// Unlocked: a free pack always; a paid one only once its product is bought, or when the settings list it.
			[Fact]
			public void UnlockedForFreeBoughtOrListedPacksOnly()
			{
				Managers();
				PagePack free = Load(Pack()), paid = Load(Pack("q", extra: "<InAppPurchaseCode>pack.q</InAppPurchaseCode>"));
				Assert.True(free.Unlocked);
				Assert.False(paid.Unlocked);
				paid.iapProduct.purchased = true;
				Assert.True(paid.Unlocked);
				paid.iapProduct.purchased = false;
				AppSettings.Instance.individualPagePacksUnlocked.Add("q");
				Assert.True(paid.Unlocked);
			}
		}
	}
}
