// The app shell, driven through the host as a user would; then the rules they rest on (parental gate,
// screen stack and Back, language choice), checked in one app started in this process through the host's own code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ScreenID = UIController.UIScreenID;

namespace Tests
{
	public class ShellTests
	{
		const string Home = "wait 8; tap FirstDownloadNoButton; ";

		static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

		// The screens' reports in order.
		static string[] Shows(HostRun run) => run.Output.Split("scene: ").Skip(1).ToArray();

		// The loader unpacks the bundled pack once per bundled version and loads the main scene.
		[Fact]
		public void BootUnpacksTheBundledPackOnceAndLoadsTheMainScene()
		{
			HostRun run = HostRun.Start("wait 5; show");
			Assert.True(File.Exists(Path.Combine(run.DataFolder, "DLC", "space", "pagepack.xml")), run.Log);
			Assert.Contains("UnpackedBundledContentsVersion\ts\t3.21", run.PlayerPrefs);
			Assert.Contains("IsFirstRun\ti\t0", run.PlayerPrefs);
			Assert.Contains("Vuforia initialization complete", run.Log);
			Assert.StartsWith("Main", Shows(run)[0]);
			HostRun again = HostRun.Start("wait 5; show", run.DataFolder);
			Assert.DoesNotContain("Unpacking new content", again.Log);
			Assert.StartsWith("Main", Shows(again)[0]);
		}

		// Camera denied: asked again every 2 s, the loader stays with its instructions.
		[Fact]
		public void DeniedCameraIsAskedAgainEveryTwoSeconds()
		{
			HostRun run = HostRun.Start("wait 5; show", null, "--deny-camera");
			Assert.Equal(3, Count(run.Log, "Access=Denied"));
			Assert.StartsWith("LoaderScene", Shows(run)[0]);
			Assert.Contains("label CameraInstructions:", run.Output);
			Assert.False(Directory.Exists(Path.Combine(run.DataFolder, "DLC")));
		}

		// The main scene loads local packs, fetches the catalog and goes to Home, offering the first download.
		[Fact]
		public void MainSceneStartsOnHome()
		{
			HostRun run = HostRun.Start("wait 8; show");
			Assert.Contains("Loading local pack", run.Log);
			Assert.Matches("Starting download for: http://127.0.0.1:\\d+/catalog.xml", run.Log);
			Assert.Contains("screen: Home", run.Output);
			Assert.Contains("button PlayButton", run.Output);
			Assert.Contains("label FirstDownloadMessage:", run.Output);
			Assert.DoesNotContain("button BackButton", run.Output);
		}

		// The home and header buttons reach each screen, Back returns Home, Escape twice on Home quits.
		[Fact]
		public void ButtonsReachEachScreenAndEscapeTwiceQuits()
		{
			HostRun run = HostRun.Start(Home + "tap PacksButton; show; tap 0 Page Pack: Farm; show; tap HeaderPlayButton; wait 1; show; tap PlayBackButton; tap SettingsButton; show; tap BackButton; show; key Escape; key Escape; show");
			string[] shows = Shows(run);
			Assert.Equal(new[] { "Packs", "Pages", "Play", "Settings", "Home" }, shows.Select(s => Regex.Match(s, @"screen: (\w+)").Groups[1].Value));
			Assert.Contains("label PackName: Farm", shows[1]);
			Assert.Contains("application quit", run.Output);
		}

		// Picking French in the language panel re-localizes the labels, the host-built panels' too, and saves the choice.
		[Fact]
		public void LanguagePanelSwitchesToFrench()
		{
			HostRun run = HostRun.Start("wait 8; tap LanguageButton; tap Français; wait 1; show");
			Assert.Contains("label PlayButtonLabel: Jouer", run.Output);
			Assert.Contains("label FirstDownloadNoButtonLabel: Pas maintenant", run.Output);
			Assert.Contains("label SettingsButtonLabel: Réglages", run.Output);
			Assert.Contains("button LanguageButton (flag fr-FR)", run.Output);
			Assert.DoesNotContain("LanguageOption", run.Output);
			Assert.Contains("Language\ts\tFrench", run.PlayerPrefs);
		}

		// The language in the loader (camera denied, so it stays): the pick reaches the loader, whose flag changes; its labels'
		// keys are all in the CSV.
		[Fact]
		public void LanguagePickedInTheLoaderChangesItsFlag()
		{
			HostRun run = HostRun.Start("tap LanguageButton; tap Français; wait 1; show", null, "--deny-camera");
			Assert.Contains("button LanguageButton (flag fr-FR)", run.Output);
			Assert.DoesNotContain("key not found", run.Log);
		}

		// The toggles save their modes; clearing the cache behind the gate empties DLC and fetches the catalog again.
		[Fact]
		public void SettingsTogglesAndClearCache()
		{
			HostRun run = HostRun.Start(Home + "tap SettingsButton; tap WebClientToggle; tap ShaderCaptureToggle; tap CardboardToggle; show; tap ClearCacheButton; hold {gate} 2.2; wait 2");
			Assert.Contains("DownloadMode\ti\t1", run.PlayerPrefs);
			Assert.Contains("ExtractionMode\ti\t3", run.PlayerPrefs);
			Assert.Contains("ViewerMode\ti\t1", run.PlayerPrefs);
			Assert.Matches("label CacheSizeLabel: [\\d.]+ KB", run.Output);
			string cleared = run.Log.Substring(run.Log.IndexOf("Clearing DLC cache"));
			int empty = cleared.IndexOf("Total Cache Size: 0 B");
			Assert.True(empty > 0 && cleared.IndexOf("catalog.xml", empty) > 0, cleared);
		}

		// The gate refuses a wrong picture, an early release and a tap beside it; the restore runs after a full hold.
		[Fact]
		public void GateRefusesThenLetsRestoreRun()
		{
			HostRun run = HostRun.Start(Home + "tap PacksButton; tap RestoreButton; hold {other} 2.2; tap RestoreButton; hold {gate} 1; wait 0.5; tap RestoreButton; tap ParentalGateBackground; wait 0.5; tap RestoreButton; hold {gate} 2.2; wait 1");
			Assert.Equal(new[] { "False", "False", "False", "True" }, Regex.Matches(run.Log, @"Success:(\w+)").Select(m => m.Groups[1].Value));
			Assert.Equal(1, Count(run.Log, "PurchaseRestored"));
			Assert.True(run.Log.IndexOf("PurchaseRestored") > run.Log.IndexOf("Success:True"));
		}

		// The guide's website link, through the gate, opens the localized "Website.URL".
		[Fact]
		public void WebsiteLinkOpensTheSiteThroughTheGate()
		{
			HostRun run = HostRun.Start(Home + "tap GuideButton; tap GuideWebsiteLink; hold {gate} 2.2; wait 1");
			Assert.Contains("OpenURL: https://www.example.com/\n", run.Output.Replace("\r", ""));
		}

		// Settings' contact support, through the gate, writes info.txt, zips the logs and drafts the email with the zip.
		[Fact]
		public void SupportEmailDraftCarriesTheZippedLogs()
		{
			HostRun run = HostRun.Start(Home + "tap SettingsButton; tap ContactSupportButton; hold {gate} 2.2; wait 1");
			Assert.Contains("App Language: US English", File.ReadAllText(Path.Combine(run.DataFolder, "Logs", "info.txt")));
			string draft = Directory.GetDirectories(Path.Combine(run.DataFolder, "Drafts")).Single();
			string email = File.ReadAllText(Path.Combine(draft, "email.txt"));
			Assert.Contains("To: support@", email);
			Assert.Contains("Attachment: LoggingData.zip", email);
			using ZipArchive zip = ZipFile.OpenRead(Path.Combine(draft, "LoggingData.zip"));
			Assert.Equal(new[] { "info.txt", "log.txt" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
		}

		// A catalog failure shows the error panel once per code, its support email carries the code; toasts time out.
		[Fact]
		public void CatalogFailureShowsTheErrorPanelOnceAndToastsTimeOut()
		{
			HostRun run = HostRun.Start("wait 8; show; tap ErrorSupportButton; hold {gate} 2.2; tap ErrorOKButton; tap SettingsButton; tap ClearCacheButton; hold {gate} 2.2; wait 3; tap BackButton; key Escape; show; wait 2.5; show", null, "--server", "http://127.0.0.1:9/");
			string[] shows = Shows(run).Where(s => !s.Contains("ParentalGateChallenge")).ToArray();
			Assert.Contains("label ErrorMessage: Could not get the list of page packs.", shows[0]);
			Assert.Contains("Error Code: WWW Error: Cannot connect", File.ReadAllText(Path.Combine(run.DataFolder, "Logs", "info.txt")));
			Assert.Equal(2, Count(run.Log, "Error downloading catalog"));
			Assert.DoesNotContain("ErrorMessage", shows[1]);
			Assert.Contains("label ToastLabel: Tap back again to quit", shows[1]);
			Assert.DoesNotContain("ToastLabel", shows[2]);
		}

		// Tutorial popup, guide, help overlay and third-party screen are shown and dismissed.
		[Fact]
		public void TutorialGuideHelpAndThirdPartyShowAndClose()
		{
			HostRun run = HostRun.Start(Home + "tap TutorialPrintButton; show; tap TutorialCloseButton; wait 0.5; show; tap GuideButton; show; tap BackButton; tap PlayButton; wait 1; tap HelpButton; show; tap HelpCloseButton; show; tap PlayBackButton; tap SettingsButton; tap ThirdPartySoftwareButton; show; tap BackButton; show");
			string[] shows = Shows(run);
			Assert.Contains("button TutorialCloseButton", shows[0]);
			Assert.DoesNotContain("TutorialCloseButton", shows[1]);
			Assert.Contains("screen: Guide", shows[2]);
			Assert.Contains("button HelpCloseButton", shows[3]);
			Assert.DoesNotContain("HelpCloseButton", shows[4]);
			Assert.Contains("screen: ThirdPartySoftware", shows[5]);
			Assert.Contains("screen: Settings", shows[6]);
		}

		// The app started in this process once for the rule tests, on Home.
		public sealed class App : InProcessApp
		{
			public App() : base(boot: Home) { }
		}

		[CollectionDefinition("App in process", DisableParallelization = true)]
		public class AppCollection : ICollectionFixture<App> { }

		[Collection("App in process")]
		public class Rules
		{
			readonly App app;
			readonly UIController ui = UIController.Instance;
			public Rules(App app) { this.app = app; }

			ParentalGatePanel Gate => ui.parentalGatePanel;
			GateTarget[] Pictures => Gate.GetComponentsInChildren<GateTarget>(true);
			GateTarget Named => Pictures.Single(t => Localization.Get(t.localizeKey) == Gate.challengeMessageLabel.text);

			List<bool> OpenGate(List<bool> results = null)
			{
				results ??= new List<bool>();
				ui.ShowParentalGate(ParentalGatePanel.GatedAccessType.ExternalSite, results.Add);
				return results;
			}

			// Each challenge puts the three pictures on the three slots, each reset and pressable, and names one of them;
			// the order and the named picture change between challenges.
			[Fact]
			public void GateShufflesThePicturesOntoDistinctSlotsAndNamesOneOfThem()
			{
				HashSet<string> orders = new HashSet<string>(), named = new HashSet<string>();
				for (int i = 0; i < 10; i++)
				{
					OpenGate();
					Assert.Equal(new[] { -120f, 0f, 120f }, Pictures.Select(p => p.transform.localPosition.x).OrderBy(x => x));
					Assert.All(Pictures, p => Assert.True(p.gameObject.activeSelf && p.GetComponent<Collider>().enabled && p.GetComponent<UITexture>().color == Color.white));
					orders.Add(string.Join(",", Pictures.Select(p => p.transform.localPosition.x)));
					named.Add(Named.targetName);
					app.Do("tap ParentalGateBackground; wait 0.2");
				}
				Assert.True(orders.Count > 1 && named.Count > 1);
			}

			// Sliding off the held picture fails at once; a full hold of the named one passes once, marks it green and
			// makes the pictures unpressable until the next challenge.
			[Fact]
			public void GateFailsWhenTheFingerSlidesOffAndPassesOnceOnAFullHold()
			{
				List<bool> results = OpenGate();
				Vector2 at = UICamera.StandInScreenPosition(Named.gameObject);
				app.Do(FormattableString.Invariant($"drag {at.x} {at.y} {at.x} {at.y - 400} 2.5"));
				OpenGate(results);
				GateTarget named = Named;
				app.Do("hold " + named.name + " 2.5; wait 1");
				Assert.Equal(new[] { false, true }, results);
				Assert.Equal(Color.green, named.GetComponent<UITexture>().color);
				Assert.All(Pictures, p => Assert.False(p.GetComponent<Collider>().enabled));
				Assert.False(Gate.panelContentsGO.activeSelf);
			}

			// Back: Guide returns to the screen it was opened from, Pages to Packs, Third-party to Settings, the rest (and
			// Escape off Home) to Home; Back and Settings buttons show only where they apply.
			[Fact]
			public void BackFollowsTheScreenStack()
			{
				ui.GoToHomeScreen(null);
				Assert.Null(UICamera.StandInFind("BackButton"));
				app.Do("tap PacksButton; tap GuideButton");
				Assert.Null(UICamera.StandInFind("GuideButton"));
				app.Do("tap BackButton");
				Assert.Equal(ScreenID.Packs, ui.GetCurrentScreen());
				app.Do("tap 0 Page Pack: Farm; tap BackButton");
				Assert.Equal(ScreenID.Packs, ui.GetCurrentScreen());
				Assert.Null(UICamera.StandInFind("SettingsButton"));
				app.Do("key Escape; tap SettingsButton; tap ThirdPartySoftwareButton; key Escape");
				Assert.Equal(ScreenID.Settings, ui.GetCurrentScreen());
				ui.GoToAccountScreen(null);
				app.Do("tap BackButton");
				Assert.Equal(ScreenID.Home, ui.GetCurrentScreen());
				app.Do("tap PlayButton; wait 1");
				Assert.Null(UICamera.StandInFind("BackButton"));
				app.Do("key Escape");
				Assert.Equal(ScreenID.Home, ui.GetCurrentScreen());
			}

			// Escape on Home: with the language panel open it only closes the panel and restarts the count; a second Escape
			// more than 2 s after the first asks again; within 2 s it quits.
			[Fact]
			public void EscapeOnHomeClosesTheLanguagePanelAndQuitsOnlyWithinTwoSeconds()
			{
				ui.GoToHomeScreen(null);
				app.Do("key Escape; tap LanguageButton; key Escape");
				Assert.False(ui.languageSelectionPanel.GetPanelVisible());
				app.Do("key Escape; wait 2.5; key Escape");
				Assert.Contains("label ToastLabel: Tap back again to quit", ScreenReport.Build());
				Assert.DoesNotContain("application quit", app.Output.ToString());
				app.Do("key Escape");
				Assert.Contains("application quit", app.Output.ToString());
			}

			// A saved language the CSV knows is kept, an unknown one gives the phone's language; an unknown or missing pick
			// changes nothing; a localized value is the current culture's, else the first, else empty.
			[Fact]
			public void LanguageChoiceFollowsTheSavedThenThePhoneLanguage()
			{
				LocalizationManager lm = LocalizationManager.Instance;
				UISprite flag = ui.languageButtonGO.GetComponent<UISprite>();
				try
				{
					PlayerPrefs.SetString("Language", "French");
					lm.SetupLocalization();
					Assert.Equal("French", lm.CurrentLanguageInfo.languageName);
					PlayerPrefs.SetString("Language", "Klingon");
					HostInput.Language = SystemLanguage.French;
					lm.SetupLocalization();
					Assert.Equal("fr-FR", lm.CurrentLanguageInfo.cultureName);
					PlayerPrefs.SetString("Language", "Klingon");
					HostInput.Language = SystemLanguage.English;
					lm.SetupLocalization();
					Assert.Equal("US English", Localization.language);
					ui.UserSelectLanguage("Klingon");
					Assert.False(lm.SelectLanguage(null));
					Assert.Equal("US English", lm.CurrentLanguageInfo.languageName);
					Assert.Equal("flag en-US", flag.spriteName);
					Assert.Equal("en", lm.GetLocalizedValue(new Dictionary<string, string> { { "fr-FR", "fr" }, { "en-US", "en" } }));
					Assert.Equal("fr", lm.GetLocalizedValue(new Dictionary<string, string> { { "fr-FR", "fr" } }));
					Assert.Equal("", lm.GetLocalizedValue(new Dictionary<string, string>()));
				}
				finally
				{
					HostInput.Language = SystemLanguage.English;
					ui.UserSelectLanguage("US English");
				}
			}

			// Home animations: the explanation plays once and leaves the character view; the printed page slides in while
			// the print popup is open.
			[Fact]
			public void HomeExplanationPlaysOnceAndThePrintedPageSlides()
			{
				ui.GoToHomeScreen(null);
				app.Do("wait 8; tap TutorialPrintButton");
				Assert.Null(GameObject.Find("DrawingHands"));
				Assert.True(GameObject.Find("CharacterView").activeSelf);
				Transform page = GameObject.Find("PrintedPage").transform;
				float top = page.localPosition.y;
				app.Do("wait 2");
				Assert.True(page.localPosition.y < top - 50, page.localPosition.y.ToString(CultureInfo.InvariantCulture));
				app.Do("tap TutorialCloseButton");
			}
		}
	}
}
