// Stand-in for the app's servers: runs ContentServer as a program and prints its base URL (or writes the app folder and exits).
using System;
using System.Threading;

static class Program
{
	static void Main(string[] args)
	{
		string content = null, state = null, appFolder = null;
		var corrupt = new System.Collections.Generic.List<string>();
		int port = 0;
		for (int i = 0; i + 1 < args.Length; i += 2)
			switch (args[i])
			{
			case "--content": content = args[i + 1]; break;
			case "--state": state = args[i + 1]; break;
			case "--port": port = int.Parse(args[i + 1]); break;
			case "--app-folder": appFolder = args[i + 1]; break;
			case "--corrupt": corrupt.Add(args[i + 1]); break;
			default: Console.Error.WriteLine("usage: [--content DIR] [--state DIR] [--port N] [--app-folder DIR] [--corrupt PACK/FILE (served wrong once)]"); return;
			}
		if (appFolder != null)
		{
			ContentServer.WriteAppFolder(appFolder, content);
			return;
		}
		using var server = ContentServer.Start(content, state, port);
		corrupt.ForEach(f => server.Corrupt(f, 1));
		Console.WriteLine(server.BaseUrl);
		var done = new ManualResetEventSlim();
		Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
		done.Wait();
	}
}
