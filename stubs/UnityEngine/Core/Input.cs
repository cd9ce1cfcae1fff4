// Stand-in for Unity's Input, Touch, Gyroscope and Screen, read from the state the host sets in HostInput.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }
	public enum KeyCode
	{
		None = 0, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		RightArrow = 275, LeftArrow = 276, LeftShift = 304, LeftCommand = 310
	}
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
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
				list.Add(new Touch { position = f.Value, deltaPosition = d, phase = !had ? TouchPhase.Began : d.sqrMagnitude > 0 ? TouchPhase.Moved : TouchPhase.Stationary });
			}
			foreach (var f in fingersPrev.OrderBy(p => p.Key))
				if (!HostInput.Fingers.ContainsKey(f.Key))
					list.Add(new Touch { position = f.Value, phase = TouchPhase.Ended });
			fingersPrev.Clear();
			foreach (var f in HostInput.Fingers) fingersPrev[f.Key] = f.Value;
			touchList = list.ToArray();
		}

		public static Vector3 mousePosition => mousePos;
		public static bool GetMouseButton(int b) => b >= 0 && b < 3 && mouseNow[b];
		public static bool GetMouseButtonDown(int b) => b >= 0 && b < 3 && mouseNow[b] && !mousePrev[b];
		public static bool GetMouseButtonUp(int b) => b >= 0 && b < 3 && !mouseNow[b] && mousePrev[b];
		public static bool GetKey(KeyCode k) => keysNow.Contains(k);
		public static bool GetKeyDown(KeyCode k) => keysNow.Contains(k) && !keysPrev.Contains(k);
		public static bool GetKeyUp(KeyCode k) => !keysNow.Contains(k) && keysPrev.Contains(k);
		public static float GetAxisRaw(string axis)
		{
			if (axis == "Mouse X") return (mousePos.x - mousePrevPos.x) * 0.1f;
			if (axis == "Mouse Y") return (mousePos.y - mousePrevPos.y) * 0.1f;
			// Every axis other than the two mouse axes reads 0 in this stub, unlike Unity, which
			// throws ArgumentException for an axis not set up in the input manager and reads keys
			// for axes such as "Horizontal".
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
		/// <summary>
		/// Always the full screen here; Unity gives the area clear of notches and rounded corners
		/// on devices that have them.
		/// </summary>
		public static Rect safeArea => new Rect(0, 0, width, height);
		/// <summary>
		/// This and lockCursor are only stored in this stub, with no effect on the device or cursor
		/// as in Unity.
		/// </summary>
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool lockCursor { get; set; }
		static bool Portrait(ScreenOrientation o) => o == ScreenOrientation.Portrait || o == ScreenOrientation.PortraitUpsideDown;
		public static ScreenOrientation orientation
		{
			get { return HostInput.Orientation; }
			set
			{
				if (value == ScreenOrientation.Unknown) return;
				bool tall = HostInput.ScreenHeight > HostInput.ScreenWidth;
				if (Portrait(value) != tall) { int w = HostInput.ScreenWidth; HostInput.ScreenWidth = HostInput.ScreenHeight; HostInput.ScreenHeight = w; }
				HostInput.Orientation = value;
			}
		}
	}
}
