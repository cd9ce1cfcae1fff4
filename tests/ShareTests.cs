// Capture and share, driven through the host: screenshot, video, the sharing page's card, STL, email, campaign
// and style-transfer buttons, the campaign upload of the Dot Day page, favourite upload, push and analytics, and the
// actions page; then the rules they rest on (video size, campaign submission steps and mirrors, history, STL writing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
	public class ShareTests
	{
		const string ToPlay = "wait 8; tap PlayButton; wait 2; ";
		const string ToPage = "wait 8; tap FirstDownloadYesButton; wait 12; tap PlayButton; wait 2; camera page.png ";

		// A data folder holding page.png, a picture of w x h pixels for the camera to see or the gallery to hold: one colour
		// (tone, tone + 90, tone + 180) between white bands along its top and bottom fifths.
		static string Data(int w = 90, int h = 160, int tone = 40)
		{
			string data = HostRun.NewDataFolder();
			using FileStream f = File.Create(Path.Combine(data, "page.png"));
			new ImageWriter().WritePng(Enumerable.Range(0, w * h * 3).Select(i => (byte)(Math.Abs(i / 3 / w * 5 / h - 2) == 2 ? 255 : i % 3 * 90 + tone)).ToArray(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, f);
			return data;
		}

		static string[] Files(HostRun run, string folder, string pattern) =>
			Directory.Exists(Path.Combine(run.DataFolder, folder)) ? Directory.GetFiles(Path.Combine(run.DataFolder, folder), pattern, SearchOption.AllDirectories) : new string[0];

		static ImageResult Image(string file) => ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.RedGreenBlue);

		// The screenshot is previewed, saved as a PNG of the screen under DCIM with a toast.
		[Fact]
		public void ScreenshotIsPreviewedThenSavedUnderDCIM()
		{
			HostRun run = HostRun.Start(ToPlay + "tap ScreenshotButton; wait 1; show; tap SaveScreenshotButton; wait 1; show");
			Assert.Contains("image ScreenshotPreview: 720x1280", run.Output);
			Assert.Contains("label ToastLabel: Photo saved", run.Output.Split("scene: ")[2]);
			ImageResult png = Image(Assert.Single(Files(run, "DCIM", "*.png")));
			Assert.Equal((720, 1280), (png.Width, png.Height));
		}

		// The video button offers the four audio sources; a recording with scene and microphone sound is muxed with
		// its audio, previewed for the 2 s recorded and saved at the screen's size (the Amazon build keeps it); a second one,
		// without sound, is discarded from the preview and deleted.
		[Fact]
		public void VideoIsRecordedMuxedPreviewedThenSavedOrDiscarded()
		{
			HostRun run = HostRun.Start(ToPlay + "tap VideoButton; show; tap SceneAndMicAudioButton; wait 2; tap VideoButton; wait 5; show; tap PlayVideoButton; wait 1; show; " +
				"wait 2; show; tap SaveVideoButton; wait 1; tap CloseVideoButton; tap VideoButton; tap NoAudioButton; wait 1; tap VideoButton; wait 1; tap CloseVideoButton; wait 1");
			Assert.Contains("button MicAudioButton", run.Output);
			Assert.Contains("button NoAudioButton", run.Output);
			string[] shows = run.Output.Split("scene: ");
			Assert.Contains("button PlayVideoButton", shows[2]);
			Assert.DoesNotContain("button PlayVideoButton", shows[3]);
			Assert.Contains("button PlayVideoButton", shows[4]);
			byte[] video = File.ReadAllBytes(Assert.Single(Files(run, "DCIM", "*.mp4")));
			Assert.Equal("RIFF", Encoding.ASCII.GetString(video, 0, 4));
			Assert.Equal((720, 1280), (BitConverter.ToInt32(video, 64), BitConverter.ToInt32(video, 68)));
			int audio = Encoding.ASCII.GetString(video).IndexOf("01wb");
			Assert.InRange(BitConverter.ToInt32(video, audio + 4), 44100 * 4 * 3 / 2, 44100 * 4 * 3);
			Assert.Empty(Files(run, "RecordedVideos", "*"));
		}

		// The sharing page's buttons save the 1024x1024 card of a screenshot to the pictures (the screen's middle
		// square, without the picture's bands, inside the frame's white border; another picture, another card), write its
		// block as ASCII and binary STL with the mesh's 12 triangles, and hand an email with the STL to the phone.
		[Fact]
		public void ShareableCardStlAndEmailFromTheSharingPage()
		{
			Task<HostRun> other = Task.Run(() => HostRun.Start(ToPage + "sharing; wait 3; tap ShareImageButton; wait 1", Data(tone: 10)));
			HostRun run = HostRun.Start(ToPage + "sharing; wait 3; tap ShareImageButton; wait 1; tap STLButton; tap EmailButton; wait 1; show", Data());
			ImageResult card = Image(Assert.Single(Files(run, "Pictures", "sharing_card.png"))), card2 = Image(Assert.Single(Files(other.Result, "Pictures", "sharing_card.png")));
			Assert.Equal((1024, 1024), (card.Width, card.Height));
			byte[] Pixel(ImageResult i, int x, int y) => i.Data.Skip((y * i.Width + x) * 3).Take(3).ToArray();
			Assert.Equal(new byte[] { 40, 130, 220, 40, 130, 220, 255, 255, 255, 10, 100, 190 }, Pixel(card, 512, 512).Concat(Pixel(card, 512, 30)).Concat(Pixel(card, 512, 10)).Concat(Pixel(card2, 512, 512)));
			Assert.Contains("label ToastLabel: Photo saved", run.Output);
			string stl = Path.Combine(run.DataFolder, "STL", "sharing.stl");
			Assert.Equal(12, Regex.Matches(File.ReadAllText(stl), "facet normal").Count);
			Assert.Equal(12, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(run.DataFolder, "STL", "sharing_binary.stl")), 80));
			string draft = Path.GetDirectoryName(Assert.Single(Files(run, "Drafts", "email.txt")));
			Assert.Contains("Attachment: sharing.stl", File.ReadAllText(Path.Combine(draft, "email.txt")));
			Assert.Equal(File.ReadAllBytes(stl), File.ReadAllBytes(Path.Combine(draft, "sharing.stl")));
		}

		// On the Dot Day page, upload stays off until both name and caption are given; the campaign server stores
		// the submission, the history file and list show it, and its online view opens past the gate.
		[Fact]
		public void DotDayUploadIsStoredListedAndViewedOnline()
		{
			HostRun run = HostRun.Start(ToPage + "dotday; wait 3; tap SubmitButton; wait 1; type NameInput Ana; type CaptionInput  ; tap UploadButton; " +
				"type CaptionInput Dots everywhere; tap UploadButton; wait 3; show; tap ThanksButton; tap HistoryTab; wait 1; tap ViewOnlineButton; hold {gate} 2.5; wait 1", Data());
			Assert.Contains("error: nothing to tap named UploadButton", run.Output);
			string stored = Path.GetDirectoryName(Assert.Single(Files(run, "server/submissions/dotday", "submission.xml")));
			string code = Path.GetFileName(stored);
			Assert.Contains("<EndUserName>Ana</EndUserName>", File.ReadAllText(Path.Combine(stored, "submission.xml")));
			Assert.Contains("label SuccessLabel:", run.Output);
			Assert.Equal("SUBMISSION\nAna\nDots everywhere\n" + code + "\n", File.ReadAllText(Path.Combine(run.DataFolder, "DotDay", "history.txt")));
			Assert.True(File.Exists(Path.Combine(run.DataFolder, "DotDay", code + ".jpg")));
			Assert.Contains("label SubmissionCode: " + code, run.Output);
			Assert.Contains("OpenURL: http://www.colorbook.example/dotday/" + code, run.Output);
		}

		// The campaign action and the favourite upload: the sharing page's button submits the colouring from its FSM through
		// its own Campaign; the play screen's favourite button uploads it to the capture server.
		[Fact]
		public void CampaignActionAndFavouriteUploadReachTheServer()
		{
			HostRun run = HostRun.Start(ToPage + "sharing; wait 3; tap CampaignButton; wait 2; tap FavoriteButton; wait 2", Data());
			Assert.Contains("sharing: campaign submission stored", run.Log);
			Assert.Contains("<EndUserDescription>My barn</EndUserDescription>", File.ReadAllText(Assert.Single(Files(run, "server/submissions/dotday", "submission.xml"))));
			ImageResult favourite = Image(Assert.Single(Files(run, "server/uploads", "sharing_*.png")));
			Assert.Equal(256, favourite.Width);
		}

		// A push message becomes a toast and an analytics event, beside the screens and screenshot recorded.
		[Fact]
		public void PushBecomesAToastAndAnalyticsAreRecorded()
		{
			HostRun run = HostRun.Start(ToPlay + "push Colour the new pumpkin page!; wait 0.5; show; tap ScreenshotButton; wait 1; tap SaveScreenshotButton; wait 1; analytics");
			Assert.Contains("label ToastLabel: Colour the new pumpkin page!", run.Output);
			Assert.Contains("analytics: event Engagement:PushReceived::0", run.Output);
			Assert.Contains("analytics: screen Play", run.Output);
			Assert.Contains("analytics: event UI:ScreenshotTaken:NONE:0", run.Output);
		}

		// The style transfer paints the colouring in three octaves, each delivered to the FSM; a picture picked from
		// the gallery is delivered too, and backing out of the gallery takes the other event.
		[Fact]
		public void StyleTransferAndGalleryPictureReachTheFsm()
		{
			HostRun run = HostRun.Start(ToPage + "sharing; wait 3; tap StyleButton; wait 4; gallery page.png; tap GalleryButton; wait 1; gallery none; tap GalleryButton; wait 1", Data());
			Assert.Equal(new[] { "64x64", "128x128", "256x256" }, Regex.Matches(run.Log, @"sharing: painting (\d+x\d+) of 256x256").Select(m => m.Groups[1].Value));
			Assert.Contains("sharing: picture from the gallery 90x160", run.Log);
			Assert.Contains("sharing: no picture picked", run.Log);
		}

		// The actions box's scene reports its captured side; the actions page's FSMs run the app's other PlayMaker
		// actions as its scene begins, then keep the scene on the page out of view and turn to the front camera.
		[Fact]
		public void ActionsPageRunsThePlayMakerActions()
		{
			HostRun run = HostRun.Start(ToPage + "actionsbox.Left; wait 3; camera page.png actions; wait 3; tap KeepButton; camera none; wait 7; show; camera page.png actions; tap FrontCameraButton; wait 3", Data());
			string[] expected =
			{
				"colouring 256x256 passed on as 256x256, cloned 256x256", "last colouring 256x256 exists True, page data in " + Path.Combine(run.DataFolder, "DLC", "games"),
				"after destroying, clone none, last colouring none", "render texture 64x32 made, 64x32 found", "render texture released",
				"ray from the centre hit True Model at (0, 0.5, 0), from the corner hit False", "gravity on the page (0, -9.8, 0), page OnGround, lying down True, gyro True",
				"star layer 9, page materials _Blend 0.5, model's own material _Mode 3", "pinned True, then False; the prefab copy pinned with a colouring of 256x256",
				"box left side generated True, top False", "box left side is generated", "downloaded, file exists True, missing file exists False",
				"17 mod 5 is 2, hash of Jump " + Animator.StringToHash("Jump") + ", nearest mark 2, sparkles emitting False, manager ColARManager, canvas camera ARCamera",
				"music played for 1.5", "kept on the page", "front camera False", "front camera True",
			};
			Assert.All(expected, e => Assert.Contains("actions: " + e, run.Log));
			float[] drag = Regex.Match(run.Log, @"drag 100 px right ([\d.]+), 50 px down ([\d.]+)").Groups.Values.Skip(1).Select(g => float.Parse(g.Value)).ToArray();
			Assert.True(drag[0] > 0 && Math.Abs(drag[1] * 2 - drag[0]) < 1, run.Log);
			Assert.Contains("Extended Tracking Enabled by Playmaker for page: actions", run.Log);
			Assert.Contains("label PageTitle: Actions", run.Output);
			Assert.Contains("<ColARMix", File.ReadAllText(Path.Combine(run.DataFolder, "Downloads", "catalog.xml")));
		}

		// The history file: blocks of SUBMISSION, name, caption and code; lines outside a block are skipped and a block cut
		// short at the end of the file still lists its name.
		[Fact]
		public void HistorySkipsStrayLinesAndListsACutShortBlock()
		{
			string data = Data();
			Directory.CreateDirectory(Path.Combine(data, "DotDay"));
			File.WriteAllText(Path.Combine(data, "DotDay", "history.txt"), "notes\nSUBMISSION\nBea\nBlue dots\nAAAA1111\nSUBMISSION\nCal\n");
			HostRun run = HostRun.Start(ToPage + "dotday; wait 3; tap HistoryTab; wait 1; show", data);
			string shown = run.Output.Split("scene: ").Last();
			Assert.Equal(new[] { "SubmissionName: Bea", "SubmissionCaption: Blue dots", "SubmissionCode: AAAA1111", "SubmissionName: Cal" },
				Regex.Matches(shown, @"label (Submission\w+: .*)").Select(m => m.Groups[1].Value.Trim()));
			Assert.DoesNotContain("NothingUploadedLabel", shown);
		}
	}

	[CollectionDefinition("Share in process", DisableParallelization = true)]
	public class ShareInProcess { }

	// The rules, on the app's classes in this process's engine.
	[Collection("Share in process")]
	public sealed class ShareRuleTests : IDisposable
	{
		public ShareRuleTests()
		{
			Engine.Reset();
			Engine.DataFolder = HostRun.NewDataFolder();
		}

		public void Dispose() => Engine.Reset();

		// Runs frames until the condition holds or 10 s have passed.
		static void RunUntil(Func<bool> done)
		{
			for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(2)) Engine.Step();
		}

		sealed class SizeProbe : VideoRecorderNull
		{
			public (int, int) Size => (vidWidth, vidHeight);
		}

		// Off the Amazon store the larger side is cut to 720 and the other keeps the screen's shape, rounded to even;
		// a screen within 720 keeps its size.
		[Fact]
		public void VideoSizeCapsTheLargerSideAt720KeepingTheShape()
		{
			new GameObject("AppSettings").AddComponent<AppSettings>();
			(int, int) Size(int w, int h)
			{
				(HostInput.ScreenWidth, HostInput.ScreenHeight) = (w, h);
				SizeProbe p = new GameObject("Recorder").AddComponent<SizeProbe>();
				Engine.Step();
				return p.Size;
			}
			Assert.Equal((720, 404), Size(1920, 1080));
			Assert.Equal((408, 720), Size(1000, 1764));
			Assert.Equal((480, 640), Size(480, 640));
		}

		// A campaign mirror that answers the info call as the server does and fails every other call.
		sealed class HalfMirror : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string Url;
			public int Failed;

			public HalfMirror(string server)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				listener.Prefixes.Add(Url);
				listener.Start();
				Url += "api/";
				Task.Run(async () =>
				{
					using HttpClient http = new HttpClient();
					while (listener.IsListening)
					{
						HttpListenerContext c = await listener.GetContextAsync();
						string path = c.Request.Url.AbsolutePath;
						byte[] info = path.Contains("/info/") ? await http.GetByteArrayAsync(server + path.TrimStart('/')) : null;
						if (info == null) Interlocked.Increment(ref Failed);
						c.Response.StatusCode = info == null ? 500 : 200;
						if (info != null) c.Response.OutputStream.Write(info);
						c.Response.Close();
					}
				});
			}

			public void Dispose() => listener.Stop();
		}

		// Submits a picture under the name through a Campaign of the code, the app's settings listing these mirrors; returns
		// the steps its callback reported: a second submission asked for while one runs is turned away.
		static List<Campaign.SubmissionStep> Submit(string code, string name, params string[] mirrors)
		{
			new GameObject("AppSettings").AddComponent<AppSettings>().campaignURLs = mirrors.ToList();
			Campaign campaign = new GameObject("Campaign").AddComponent<Campaign>();
			(campaign.campaignCode, campaign.campaignSecretKey) = (code, code + "-secret");
			RunUntil(() => campaign.submissionStep == Campaign.SubmissionStep.GetInfoComplete || campaign.submissionStep == Campaign.SubmissionStep.GetInfoError);
			List<Campaign.SubmissionStep> steps = new List<Campaign.SubmissionStep>();
			Texture2D picture = new Texture2D(32, 32);
			campaign.DoSubmission(name, "A caption", picture, steps.Add);
			campaign.DoSubmission(name, "Again", picture, steps.Add);
			RunUntil(() => steps.Count > 0 || !campaign.doingSubmission);
			return steps;
		}

		static string[] Stored(ContentServer server) =>
			Directory.Exists(server.SubmissionFolder) ? Directory.GetFiles(server.SubmissionFolder, "submission.xml", SearchOption.AllDirectories) : new string[0];

		// A step failing on a mirror is retried once from the start on the next one, which stores the submission.
		[Fact]
		public void CampaignRetriesAFailedStepOnTheNextMirror()
		{
			using ContentServer server = ContentServer.Start();
			using HalfMirror mirror = new HalfMirror(server.BaseUrl);
			Assert.Equal(new[] { Campaign.SubmissionStep.CompleteSubmissionComplete }, Submit("dotday", "Ana", mirror.Url, server.BaseUrl + "api/"));
			Assert.Equal(1, mirror.Failed);
			Assert.Contains("<EndUserName>Ana</EndUserName>", File.ReadAllText(Assert.Single(Stored(server))));
		}

		// A failure on the last mirror ends the submission; the server refusing it (no name) is not retried elsewhere; an
		// unknown campaign takes no submission at all.
		[Fact]
		public void CampaignEndsOnTheLastMirrorOnARefusalAndWithoutACampaign()
		{
			using ContentServer server = ContentServer.Start();
			using HalfMirror mirror = new HalfMirror(server.BaseUrl);
			Assert.Equal(new[] { Campaign.SubmissionStep.BeginSubmissionError }, Submit("dotday", "Ana", mirror.Url));
			Engine.Reset();
			Assert.Equal(new[] { Campaign.SubmissionStep.BeginSubmissionError }, Submit("dotday", " ", server.BaseUrl + "api/", mirror.Url));
			Assert.Equal(1, mirror.Failed);
			Engine.Reset();
			Assert.Empty(Submit("nocampaign", "Ana", server.BaseUrl + "api/"));
			Assert.Empty(Stored(server));
		}

		static GameObject Triangle()
		{
			GameObject root = new GameObject("Part"), child = new GameObject("Triangle");
			child.transform.SetParent(root.transform, false);
			child.transform.localPosition = new Vector3(1, 0, 0);
			child.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward }, triangles = new[] { 0, 1, 2 } };
			return root;
		}

		// The meshes under the object, placed as under it and then moved by the transform, are written z-up and rewound
		// (the job's test counts triangles only).
		[Fact]
		public void StlWritesTheTransformedMeshZUpAndRewound()
		{
			string ascii = Path.Combine(Engine.DataFolder, "part.stl");
			Assert.True(STL.Export(Triangle(), ascii, Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * 2), true));
			Assert.Equal("solid Part\nfacet normal 0.000000e+000 0.000000e+000 -1.000000e+000\n outer loop\n  vertex 2.000000e+000 0.000000e+000 0.000000e+000\n" +
				"  vertex 2.000000e+000 2.000000e+000 0.000000e+000\n  vertex 4.000000e+000 0.000000e+000 0.000000e+000\n endloop\nendfacet\nendsolid Part\n", File.ReadAllText(ascii));
		}
	}
}
