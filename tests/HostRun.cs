// Runs the host as a user would: the start program with its options, typed commands on standard input.
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
	public sealed class HostRun
	{
		public string Output;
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
			{
				p.ErrorDataReceived += (s, e) => { };
				p.BeginErrorReadLine();
				p.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
				p.StandardInput.Close();
				run.Output = p.StandardOutput.ReadToEnd();
				if (!p.WaitForExit(180000)) p.Kill(true);
			}
			return run;
		}

		public string PlayerPrefs => File.ReadAllText(Path.Combine(DataFolder, "playerprefs.txt"));
	}
}
