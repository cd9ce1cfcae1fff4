// The host's session: sets the engine up as the phone and Unity would, then obeys the typed commands.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
	/// <summary>
	/// One session: holds the content server it started itself, if any, and stops it on Dispose.
	/// Commands run one line at a time against the shared engine.
	/// </summary>
	public sealed class HostApp : IDisposable
	{
		readonly HostOptions options;
		readonly TextWriter output;
		ContentServer server;
		bool quit;

		public HostApp(HostOptions options, TextWriter output)
		{
			this.options = options;
			this.output = output;
			// The folder is created before the engine is pointed at it; the app folder lives
			// inside it.
			Directory.CreateDirectory(options.DataFolder);
			Engine.DataFolder = options.DataFolder;
			Engine.AppFolder = Path.Combine(options.DataFolder, "app");
			string serverUrl = options.ServerUrl;
			// With no server URL given, a content server is started here, keeping its state under
			// the data folder's "server" folder.
			if (serverUrl == null)
			{
				server = ContentServer.Start(stateDir: Path.Combine(options.DataFolder, "server"));
				serverUrl = server.BaseUrl;
			}
			ServerUrl = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
			output.WriteLine("server: " + ServerUrl);
			// Null is passed when a plain catalog is asked for. This choice must match
			// encryptCatalog, which PointAtServer sets from the same PlainCatalog option.
			ContentServer.WriteAppFolder(Engine.AppFolder, savePackXml: options.PlainCatalog ? null : CryptUtils.SaveEncryptedString);
			PhoneStandIn.Phone.DenyCamera = options.DenyCamera;
			if (options.VuforiaError) Vuforia.StandIn.CameraFeed.InitError = Vuforia.VuforiaUnity.InitError.INIT_DEVICE_NOT_SUPPORTED;
			// Quitting from inside the app sets the flag Run checks, so no further commands are
			// read.
			Engine.OnQuit = () => { quit = true; output.WriteLine("application quit"); };
			Scenes.Register(this);
			if (options.Studio) Scenes.BuildStudioScene();
			else UnityEngine.SceneManagement.SceneManager.LoadScene(0);
			// One step runs before Run reads any command.
			Engine.Step();
		}

		public string ServerUrl { get; }
		public HostOptions Options => options;

		public int Run(TextReader input)
		{
			string line;
			// The loop ends on quit or end of input. It returns 0 either way.
			while (!quit && (line = input.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with "#" are skipped, so Execute never gets an
				// empty line from here.
				if (line.Length == 0 || line.StartsWith("#")) continue;
				try
				{
					Execute(line);
				}
				catch (Exception e)
				{
					// A failing command reports its message, and the session goes on with the next
					// line.
					output.WriteLine("error: " + e.Message);
				}
				output.Flush();
			}
			return 0;
		}

		/// <summary>
		/// Invariant culture, so "0.5" parses the same whatever the machine's locale.
		/// </summary>
		static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		public void Execute(string line)
		{
			string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (a[0])
			{
				case "wait":
					Engine.RunSeconds(F(a[1]));
					break;
				case "show":
					output.Write(ScreenReport.Build());
					break;
				case "quit":
					quit = true;
					break;
				case "tap":
					// The name is the rest of the line, so it may contain spaces.
					Tap(Rest(line, 1), 0);
					break;
				case "hold":
					// The last word is the hold time and the words between form the name. "hold
					// Save Button 1.5" holds "Save Button" for 1.5 s.
					Tap(string.Join(" ", a, 1, a.Length - 2), F(a[a.Length - 1]));
					break;
				case "type":
					if (!UIInput.StandInType(UICamera.StandInFind(a[1]), Rest(line, 2))) throw new ArgumentException("nothing to type into named " + a[1]);
					Engine.Step();
					break;
				case "touch":
					UICamera.StandInTouch(new Vector2(F(a[1]), F(a[2])));
					Settle();
					break;
				case "drag":
					UICamera.StandInDrag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), F(a[5]));
					Settle();
					break;
				case "pinch":
					UICamera.StandInPinch(new Vector2(F(a[1]), F(a[2])), F(a[3]), F(a[4]), F(a[5]));
					Settle();
					break;
				case "key":
					// The key is down for one frame and released the next, so both the press and
					// the release are stepped. Names are matched case-insensitively.
					KeyCode key = Enum.Parse<KeyCode>(a[1], true);
					HostInput.Keys.Add(key);
					Engine.Step();
					HostInput.Keys.Remove(key);
					Engine.Step();
					break;
				case "camera":
					// "none" clears the feed. Otherwise a third argument is optional and defaults
					// to 0.8.
					if (a[1] == "none") Vuforia.StandIn.CameraFeed.None();
					else Vuforia.StandIn.CameraFeed.Show(Path.GetFullPath(a[1]), a[2], a.Length > 3 ? F(a[3]) : 0.8f);
					Engine.Step();
					break;
				case "gyro":
					HostInput.GyroAttitude = new Quaternion(F(a[1]), F(a[2]), F(a[3]), F(a[4]));
					Engine.Step();
					break;
				case "orient":
					// "landscape" is shorthand for LandscapeLeft. Any other value must be a
					// DeviceOrientation name, matched case-insensitively.
					HostInput.DeviceOrientation = a[1] == "landscape" ? DeviceOrientation.LandscapeLeft : Enum.Parse<DeviceOrientation>(a[1], true);
					Engine.Step();
					break;
				case "push":
					Push(Rest(line, 1));
					break;
				case "gallery":
					// "none" clears the picked file. Any other value is made an absolute path.
					NativeGallery.StandInPickedFile = a[1] == "none" ? null : Path.GetFullPath(a[1]);
					break;
				case "analytics":
					foreach (string hit in GoogleAnalyticsV4.Hits) output.WriteLine("analytics: " + hit);
					break;
				default:
					throw new ArgumentException("unknown command " + a[0]);
			}
		}

		static string Rest(string line, int words)
		{
			// At most words + 1 parts are split off, so the last part keeps its inner spaces.
			// Rest("type Name hello world", 2) gives "hello world". With no text left it gives "".
			string[] a = line.Split(' ', words + 1, StringSplitOptions.RemoveEmptyEntries);
			return a.Length > words ? a[words] : "";
		}

		void Tap(string name, float seconds)
		{
			// An object's own name is tried before a label's text.
			GameObject go = UICamera.StandInFind(name) ?? ByLabel(name);
			if (go == null) throw new ArgumentException("nothing to tap named " + name);
			// "tap" passes 0, so only "hold" with a positive time holds.
			if (seconds > 0) UICamera.StandInHold(go, seconds);
			else UICamera.StandInTap(go);
			Settle();
		}

		// A button that carries no name of its own, such as a list's copies of one item, is tapped by the text it shows:
		// the innermost tappable object holding a label with that text.
		static GameObject ByLabel(string text)
		{
			// The first active match in LiveObjects order wins. The search starts at the label
			// itself, so a tappable label is returned as is.
			foreach (GameObject go in Engine.LiveObjects())
				if (go.activeInHierarchy && go.GetComponent<UILabel>() is UILabel l && l.text == text)
					for (Transform t = go.transform; t != null; t = t.parent)
						if (UICamera.StandInCanTap(t.gameObject)) return t.gameObject;
			return null;
		}

		// A push message reaches the phone: its notification receiver queues it where the app's push plug-in reads it.
		static void Push(string message)
		{
			// The counter key holds the queue length; each message goes under the key plus its
			// index. With a count of 2 the message is stored as "Message_Queue2" and the count
			// becomes 3.
			int n = int.Parse(PlayerPrefs.GetString("Message_Queue", "0"));
			PlayerPrefs.SetString("Message_Queue" + n, message);
			PlayerPrefs.SetString("Message_Queue", (n + 1).ToString());
			Engine.Step();
		}

		// Runs frames until queued gestures have played out, then one more so their effects show.
		static void Settle()
		{
			// At least one step runs even when nothing is queued.
			do Engine.Step(); while (UICamera.StandInBusy);
			Engine.Step();
		}

		public void Dispose()
		{
			Engine.Shutdown();
			// server is null when an external URL was given.
			server?.Stop();
		}
	}
}
