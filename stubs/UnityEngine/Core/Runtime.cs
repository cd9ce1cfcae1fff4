// Stand-in for Unity's Time, Debug, Application, SystemInfo and Handheld, driven by the host's simulated frames.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
		Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
		Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}
	enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Time
	{
		static double now, unscaledNow, fixedNow, levelLoad;
		static bool inFixed;
		static float scale = 1f, fixedDt = 1f / 30f;
		public static int frameCount { get; private set; }
		public static float time => inFixed ? (float)fixedNow : (float)now;
		internal static double timeAsDouble => now;
		internal static double fixedTimeAsDouble => fixedNow;
		public static float deltaTime => inFixed ? fixedDt : Engine.FrameTime * scale;
		public static float unscaledDeltaTime => Engine.FrameTime;
		public static float unscaledTime => (float)unscaledNow;
		public static float realtimeSinceStartup => (float)unscaledNow;
		public static float timeSinceLevelLoad => (float)(now - levelLoad);
		public static float fixedDeltaTime { get { return fixedDt; } set { fixedDt = Math.Max(0.0001f, value); } }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }

		internal static void BeginFrame()
		{
			frameCount++;
			now += Engine.FrameTime * scale;
			unscaledNow += Engine.FrameTime;
		}
		internal static void BeginFixed() { fixedNow += fixedDt; inFixed = true; }
		internal static void EndFixed() { inFixed = false; }
		internal static void LevelLoaded() { levelLoad = now; }
		internal static void Reset() { now = unscaledNow = fixedNow = levelLoad = 0; frameCount = 0; scale = 1; fixedDt = 1f / 30f; inFixed = false; }
	}

	public static class Debug
	{
		static void Write(LogType type, object message)
		{
			string text = message?.ToString() ?? "Null";
			Console.Error.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception e) { Write(LogType.Exception, e); }
		public static void LogException(Exception e, Object context) { Write(LogType.Exception, e); }
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void Break() { }
	}

	public static class Application
	{

		public static string persistentDataPath => Engine.DataFolder;
		public static string dataPath => Engine.AppFolder;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool genuineCheckAvailable => false;
		public static bool genuine => true;
		public static string productName { get; set; } = "App";
		public static string unityVersion => "2018.4.0f1";
		public static NetworkReachability internetReachability => HostInput.Reachability;
		public static SystemLanguage systemLanguage => HostInput.Language;
		public static void OpenURL(string url)
		{
			Engine.OpenedURLs.Add(url);
			Console.WriteLine("OpenURL: " + url);
		}
		public static void Quit() { Engine.OnQuit?.Invoke(); }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => "0123456789abcdef";
		public static string deviceModel => "StandIn Phone";
		public static string operatingSystem => "Android OS 9 / API-28";
		public static string processorType => "ARM64 FP ASIMD AES";
		public static int systemMemorySize => 3800;
		public static int graphicsMemorySize => 1024;
		public static string graphicsDeviceName => "StandIn GPU";
		public static int graphicsShaderLevel => 50;
		public static bool supportsGyroscope => true;
	}

	public static class Handheld
	{
		public static void Vibrate() { Engine.Vibrations++; }
	}
}
