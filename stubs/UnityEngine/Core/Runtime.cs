// Stand-in for Unity's Time, Debug, Application, SystemInfo and Handheld, driven by the host's simulated frames.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Portuguese = 28, Spanish = 34, Turkish = 37 }

	public static class Time
	{
		static double now, unscaledNow, fixedNow, levelLoad;
		static bool inFixed;
		/// <summary>
		/// The fixed step starts at 1/30 s here, while Unity's default Time.fixedDeltaTime is 0.02
		/// s, and Reset restores the 1/30 s value.
		/// </summary>
		static float scale = 1f, fixedDt = 1f / 30f;
		public static int frameCount { get; private set; }
		public static float time => inFixed ? (float)fixedNow : (float)now;
		internal static double timeAsDouble => now;
		internal static double fixedTimeAsDouble => fixedNow;
		public static float deltaTime => inFixed ? fixedDt : Engine.FrameTime * scale;
		public static float unscaledDeltaTime => Engine.FrameTime;
		public static float unscaledTime => (float)unscaledNow;
		/// <summary>
		/// In Unity realtimeSinceStartup is wall-clock time, but here it is the simulated unscaled
		/// frame time, so it advances exactly 1/30 s per Step.
		/// </summary>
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
		static void Write(string prefix, object message) { Console.Error.WriteLine(prefix + (message?.ToString() ?? "Null")); }
		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogException(Exception e) { Write("Exception: ", e); }
		/// <summary>
		/// Both DrawLine overloads and Break do nothing here; in Unity they draw in the Scene view
		/// or pause the editor.
		/// </summary>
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
