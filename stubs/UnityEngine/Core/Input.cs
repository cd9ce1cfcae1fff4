// Stand-in for Unity's Input, Touch, Gyroscope and Screen, read from the state the host sets in HostInput.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		RightCommand = 309, LeftCommand = 310, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2
	}
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		internal Gyroscope() { }
		public bool enabled { get; set; }
		public Quaternion attitude => enabled ? HostInput.GyroAttitude : Quaternion.identity;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> keysPrev = new HashSet<KeyCode>(), keysNow = new HashSet<KeyCode>();
		static readonly bool[] mousePrev = new bool[3], mouseNow = new bool[3];
		static readonly Dictionary<int, Vector2> fingersPrev = new Dictionary<int, Vector2>();
		static Touch[] touchList = new Touch[0];
		static Vector3 mousePrevPos, mousePos;
		static readonly Gyroscope gyroscope = new Gyroscope();

		internal static void BeginFrame()
		{
			keysPrev.Clear(); keysPrev.UnionWith(keysNow);
			keysNow.Clear(); keysNow.UnionWith(HostInput.Keys);
			for (int i = 0; i < 3; i++) { mousePrev[i] = mouseNow[i]; mouseNow[i] = HostInput.MouseButtons[i]; }
			mousePrevPos = mousePos;
			mousePos = HostInput.MousePosition;
			List<Touch> list = new List<Touch>();
			foreach (var f in HostInput.Fingers.OrderBy(p => p.Key))
			{
				bool had = fingersPrev.TryGetValue(f.Key, out Vector2 prev);
				Vector2 d = had ? f.Value - prev : Vector2.zero;
				list.Add(new Touch { fingerId = f.Key, position = f.Value, deltaPosition = d, deltaTime = Time.unscaledDeltaTime,
					phase = !had ? TouchPhase.Began : d.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary });
			}
			foreach (var f in fingersPrev.OrderBy(p => p.Key))
				if (!HostInput.Fingers.ContainsKey(f.Key))
					list.Add(new Touch { fingerId = f.Key, position = f.Value, deltaTime = Time.unscaledDeltaTime, phase = TouchPhase.Ended });
			fingersPrev.Clear();
			foreach (var f in HostInput.Fingers) fingersPrev[f.Key] = f.Value;
			touchList = list.ToArray();
		}

		public static Vector3 mousePosition => mousePos;
		public static bool GetMouseButton(int b) => b >= 0 && b < 3 && mouseNow[b];
		public static bool GetMouseButtonDown(int b) => b >= 0 && b < 3 && mouseNow[b] && !mousePrev[b];
		public static bool GetMouseButtonUp(int b) => b >= 0 && b < 3 && !mouseNow[b] && mousePrev[b];
		static bool Held(HashSet<KeyCode> s, KeyCode k) => k >= KeyCode.Mouse0 && k <= KeyCode.Mouse2 ? (s == keysNow ? mouseNow : mousePrev)[k - KeyCode.Mouse0] : s.Contains(k);
		public static bool GetKey(KeyCode k) => Held(keysNow, k);
		public static bool GetKeyDown(KeyCode k) => Held(keysNow, k) && !Held(keysPrev, k);
		public static bool GetKeyUp(KeyCode k) => !Held(keysNow, k) && Held(keysPrev, k);
		public static bool GetKey(string name) => GetKey(ParseKey(name));
		public static bool GetKeyDown(string name) => GetKeyDown(ParseKey(name));
		public static bool GetKeyUp(string name) => GetKeyUp(ParseKey(name));
		static KeyCode ParseKey(string name) => name == "escape" ? KeyCode.Escape : Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
		public static float GetAxisRaw(string axis)
		{
			if (axis == "Mouse X") return (mousePos.x - mousePrevPos.x) * 0.1f;
			if (axis == "Mouse Y") return (mousePos.y - mousePrevPos.y) * 0.1f;
			return 0;
		}

		public static int touchCount => touchList.Length;
		public static Touch GetTouch(int i) => touchList[i];
		public static Gyroscope gyro => gyroscope;
		public static DeviceOrientation deviceOrientation => HostInput.DeviceOrientation;
	}

	public static class Screen
	{
		public static int width => HostInput.ScreenWidth;
		public static int height => HostInput.ScreenHeight;
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool lockCursor { get; set; }
		static bool Portrait(ScreenOrientation o) => o == ScreenOrientation.Portrait || o == ScreenOrientation.PortraitUpsideDown;
		public static ScreenOrientation orientation
		{
			get { return HostInput.Orientation; }
			set
			{
				if (value == ScreenOrientation.AutoRotation || value == ScreenOrientation.Unknown) return;
				bool tall = HostInput.ScreenHeight > HostInput.ScreenWidth;
				if (Portrait(value) != tall) { int w = HostInput.ScreenWidth; HostInput.ScreenWidth = HostInput.ScreenHeight; HostInput.ScreenHeight = w; }
				HostInput.Orientation = value;
			}
		}
	}
}
