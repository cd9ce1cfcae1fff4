// Runs the host as a user would: the start program with its options, typed commands on standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
	public sealed class HostRun
	{
		public string Output;
		public string Log;
		public string DataFolder;

		public static string NewDataFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "host-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Starts the host on a data folder (a fresh one unless given), types the commands, waits for it to quit.
		public static HostRun Start(string commands, string dataFolder = null, params string[] options)
		{
			HostRun run = new HostRun { DataFolder = dataFolder ?? NewDataFolder() };
			ProcessStartInfo psi = new ProcessStartInfo("dotnet")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				WorkingDirectory = run.DataFolder,
			};
			psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "host.dll"));
			psi.ArgumentList.Add("--data");
			psi.ArgumentList.Add(run.DataFolder);
			foreach (string o in options) psi.ArgumentList.Add(o);
			using (Process p = Process.Start(psi))
			using (new System.Threading.Timer(_ => { try { p.Kill(true); } catch (InvalidOperationException) { } }, null, 300000, System.Threading.Timeout.Infinite))
			{
				System.Text.StringBuilder log = new System.Text.StringBuilder();
				p.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
				p.BeginErrorReadLine();
				StringBuilder seen = new StringBuilder();
				foreach (string line in (commands + "; quit").Split("; "))
					p.StandardInput.WriteLine(line.Contains("{gate}") || line.Contains("{other}") ? GatePicture(p, line, seen) : line);
				p.StandardInput.Close();
				run.Output = seen + p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				lock (log) run.Log = log.ToString();
			}
			return run;
		}

		static readonly string[] GatePictures = { "Apple", "Car", "Dog" };

		// In a command "{gate}" stands for the picture the parental gate's challenge names and "{other}" for another: as the
		// adult reads the challenge, the screen is shown first (a failing tap marks the end of what it printed).
		static string GatePicture(Process p, string line, StringBuilder seen)
		{
			p.StandardInput.Write("show\ntap {end}\n");
			p.StandardInput.Flush();
			string s, named = null;
			while ((s = p.StandardOutput.ReadLine()) != null && s != "error: nothing to tap named {end}")
			{
				seen.AppendLine(s);
				if (s.StartsWith("label ParentalGateChallenge: ")) named = GatePictures.FirstOrDefault(n => s.Contains(n.ToLowerInvariant()));
			}
			return line.Replace("{gate}", named).Replace("{other}", GatePictures.First(n => n != named));
		}

		public string PlayerPrefs => File.ReadAllText(Path.Combine(DataFolder, "playerprefs.txt"));
	}
}

namespace Tests
{
	// The host's own session in this process, for what only this process sees or sets: the scene's objects, the phone's
	// records, the store's test switch. Its collection must not run beside another, as the engine's state is shared.
	public class InProcessApp : IDisposable
	{
		public readonly StringWriter Output = new StringWriter();
		public readonly string Data;
		readonly Host.HostApp app;

		public InProcessApp(string data = null, string boot = null, bool studio = false)
		{
			Data = data ?? HostRun.NewDataFolder();
			UnityEngine.StandIn.Engine.Reset();
			PhoneStandIn.Phone.Reset();
			Vuforia.StandIn.CameraFeed.Reset();
			app = new Host.HostApp(new Host.HostOptions { DataFolder = Data, Studio = studio }, Output);
			if (boot != null) Do(boot);
		}

		// Types the commands; returns what they printed.
		public string Do(string commands)
		{
			int start = Output.GetStringBuilder().Length;
			foreach (string c in commands.Split("; ", StringSplitOptions.RemoveEmptyEntries)) app.Execute(c);
			return Output.ToString().Substring(start);
		}

		public void Dispose()
		{
			app.Dispose();
			UnityEngine.StandIn.Engine.Reset();
		}
	}
}
