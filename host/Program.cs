// The start: plays Unity's part. Starts the server stand-in on 127.0.0.1, writes the app folder, builds scene 0,
// runs the frame loop (30 frames a simulated second) and plays the phone from typed commands.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace Host
{
	/// <summary>
	/// Command-line settings for the host; any field not set by an argument keeps its default, null
	/// or false.
	/// </summary>
	public sealed class HostOptions
	{
		public string DataFolder = Path.GetFullPath("data");
		public string ServerUrl;
		public bool DenyCamera;
		public bool VuforiaError;
		public bool Studio;
		public bool Accounts;
		public bool PlainCatalog;
		public string Mirror;
		public string ScriptFile;

		/// <summary>
		/// Reads the arguments left to right, and an option that needs a value takes the next
		/// argument, so a missing value throws and Main reports it with exit code 2.
		/// </summary>
		public static HostOptions Parse(string[] args)
		{
			HostOptions o = new HostOptions();
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--data": o.DataFolder = Path.GetFullPath(args[++i]); break;
					case "--server": o.ServerUrl = args[++i]; break;
					case "--deny-camera": o.DenyCamera = true; break;
					case "--vuforia-error": o.VuforiaError = true; break;
					case "--studio": o.Studio = true; break;
					case "--accounts": o.Accounts = true; break;
					case "--plain-catalog": o.PlainCatalog = true; break;
					case "--mirror": o.Mirror = args[++i]; break;
					default:
						// Any other argument not starting with "--" becomes the script file; when
						// several appear, the last one wins.
						if (args[i].StartsWith("--")) throw new ArgumentException("Unknown option " + args[i]);
						o.ScriptFile = args[i];
						break;
				}
			}
			return o;
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			HostOptions options;
			try
			{
				options = HostOptions.Parse(args);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 2;
			}
			using (HostApp app = new HostApp(options, Console.Out))
			{
				// Commands come from the script file when one was given, otherwise from the
				// console, and the app is disposed once Run returns its exit code.
				TextReader input = options.ScriptFile != null ? new StreamReader(options.ScriptFile) : Console.In;
				return app.Run(input);
			}
		}
	}
}
