// The host's session: sets the engine up as the phone and Unity would, then obeys the typed commands.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace Host
{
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
			Directory.CreateDirectory(options.DataFolder);
			Engine.DataFolder = options.DataFolder;
			Engine.AppFolder = Path.Combine(options.DataFolder, "app");
			string serverUrl = options.ServerUrl;
			if (serverUrl == null)
			{
				server = ContentServer.Start(stateDir: Path.Combine(options.DataFolder, "server"));
				serverUrl = server.BaseUrl;
			}
			ServerUrl = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
			output.WriteLine("server: " + ServerUrl);
			ContentServer.WriteAppFolder(Engine.AppFolder, savePackXml: CryptUtils.SaveEncryptedString);
			Engine.OnQuit = () => { quit = true; output.WriteLine("application quit"); };
			Scenes.Register(this);
			Scenes.BuildLoaderScene();
			Engine.Step();
		}

		public string ServerUrl { get; }
		public HostOptions Options => options;

		public int Run(TextReader input)
		{
			string line;
			while (!quit && (line = input.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				try
				{
					Execute(line);
				}
				catch (Exception e)
				{
					output.WriteLine("error: " + e.Message);
				}
				output.Flush();
			}
			return 0;
		}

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
					Tap(Rest(line, 1), 0);
					break;
				case "hold":
					Tap(string.Join(" ", a, 1, a.Length - 2), F(a[a.Length - 1]));
					break;
				case "touch":
					UICamera.StandInTouch(new Vector2(F(a[1]), F(a[2])));
					Settle();
					break;
				case "drag":
					UICamera.StandInDrag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), F(a[5]));
					Settle();
					break;
				default:
					throw new ArgumentException("unknown command " + a[0]);
			}
		}

		static string Rest(string line, int words)
		{
			string[] a = line.Split(' ', words + 1, StringSplitOptions.RemoveEmptyEntries);
			return a.Length > words ? a[words] : "";
		}

		void Tap(string name, float seconds)
		{
			GameObject go = UICamera.StandInFind(name);
			if (go == null) throw new ArgumentException("nothing to tap named " + name);
			if (seconds > 0) UICamera.StandInHold(go, seconds);
			else UICamera.StandInTap(go);
			Settle();
		}

		// Runs frames until queued gestures have played out, then one more so their effects show.
		static void Settle()
		{
			do Engine.Step(); while (UICamera.StandInBusy);
			Engine.Step();
		}

		public void Dispose()
		{
			PlayerPrefs.Save();
			server?.Stop();
		}
	}
}
