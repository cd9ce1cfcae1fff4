using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The app's log: every line goes to log.txt in LoggingPath (persistentDataPath/Logs), which the
/// support email zips, and is echoed to the Unity console. A plain singleton, so it works before
/// any scene object exists and from any thread.
/// </summary>
public class Logger
{
	private static readonly object instanceLock = new object();
	private static Logger instance;

	private readonly object writeLock = new object();
	private StreamWriter writer;
	private string openedPath;   // the folder the log was last opened in
	private bool closed;

	public static Logger Instance
	{
		get
		{
			lock (instanceLock)
			{
				if (instance == null)
				{
					instance = new Logger();
				}
				return instance;
			}
		}
	}

	public string LoggingPath
	{
		get { return Path.Combine(Application.persistentDataPath, "Logs"); }
	}

	/// <summary>
	/// Closes the log file so it can be read (zipped); lines logged until ReopenLog only reach the
	/// console.
	/// </summary>
	public void CloseLog()
	{
		lock (writeLock)
		{
			closed = true;
			Close();
		}
	}

	/// <summary>
	/// Starts a fresh, empty log file; the previous lines are dropped.
	/// </summary>
	public void ReopenLog()
	{
		lock (writeLock)
		{
			closed = false;
			Open();
		}
	}

	public static void Log(object context, string message)
	{
		Debug.Log(Instance.Write("INFO", context, message));
	}

	public static void LogWarning(object context, string message)
	{
		Debug.LogWarning(Instance.Write("WARNING", context, message));
	}

	public static void LogError(object context, string message)
	{
		Debug.LogError(Instance.Write("ERROR", context, message));
	}

	private void Close()
	{
		if (writer != null)
		{
			writer.Dispose();
			writer = null;
		}
		openedPath = null;
	}

	/// <summary>
	/// A failed open is not retried until the data folder changes; the console still gets the lines.
	/// </summary>
	private void Open()
	{
		Close();
		try
		{
			openedPath = LoggingPath;
			Directory.CreateDirectory(openedPath);
			writer = new StreamWriter(Path.Combine(openedPath, "log.txt"), false);
			writer.AutoFlush = true;
		}
		catch (Exception e)
		{
			writer = null;
			Debug.LogWarning("Logger: cannot open a log file in " + openedPath + ": " + e.Message);
		}
	}

	/// <summary>
	/// The context is named by its text when it is a string, otherwise by its class. The file is
	/// opened on the first line, and again when the data folder has changed.
	/// </summary>
	private string Write(string level, object context, string message)
	{
		string name = context == null ? "-" : (context as string ?? context.GetType().Name);
		string line = "[" + name + "] " + message;
		lock (writeLock)
		{
			if (!closed && openedPath != LoggingPath)
			{
				Open();
			}
			if (writer != null)
			{
				try
				{
					writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + line);
				}
				catch (IOException)
				{
					// A full or vanished disk must not stop the app.
				}
			}
		}
		return line;
	}
}
