// Stand-in for Unity's player loop: the host-facing control surface (Engine, HostInput) and the object lifecycle.
// Host API: set Engine.AppFolder/DataFolder, SceneNames and SceneBuilders[i], then SceneManager.LoadScene(0) and
// Engine.Step()/RunSeconds(s) (1/30 s frames). A scene builder runs inside Engine.Build(action): Awake/OnEnable wait
// until it returns, so it can set fields first. Prefabs and bundle assets are built inside Engine.BuildAsset(() => ...):
// they stay out of the scene (no Awake/Update, not found by Find) until Instantiated. Registries: Engine.Resources
// (Resources.Load path -> Object), Engine.BundleAssets (asset name -> factory; a bundle file lists asset names one a
// line). Outputs: Engine.OpenedURLs, Vibrations, OnQuit (Application.Quit), PlayerPrefsFile. Engine.Broadcast(msg, arg)
// messages every active object; Engine.Shutdown() sends OnApplicationQuit and saves PlayerPrefs; Engine.Reset() clears
// all (raises Resetting). Frame hooks: FrameStarted, BeforeFixedUpdate, AfterFixedUpdate, BeforeUpdate, AfterLateUpdate,
// EndOfFrame. HostInput is what the phone reports (keys and mouse buttons held, mouse position, Fingers id -> position,
// gyro, orientations, screen size, reachability, language); Down/Up and touch phases come from frame-to-frame changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class HostInput
	{
		public static Vector3 MousePosition;
		public static readonly bool[] MouseButtons = new bool[3];
		public static readonly Dictionary<int, Vector2> Fingers = new Dictionary<int, Vector2>();
		public static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();
		public static Quaternion GyroAttitude = Quaternion.identity;
		public static DeviceOrientation DeviceOrientation = DeviceOrientation.Portrait;
		public static int ScreenWidth = 720, ScreenHeight = 1280;
		public static ScreenOrientation Orientation = ScreenOrientation.Portrait;
		public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage Language = SystemLanguage.English;

		internal static void Reset()
		{
			MousePosition = Vector3.zero; Array.Clear(MouseButtons, 0, 3); Fingers.Clear(); Keys.Clear();
			GyroAttitude = Quaternion.identity; DeviceOrientation = DeviceOrientation.Portrait;
			ScreenWidth = 720; ScreenHeight = 1280; Orientation = ScreenOrientation.Portrait;
			Reachability = NetworkReachability.ReachableViaLocalAreaNetwork; Language = SystemLanguage.English;
		}
	}

	public static class Engine
	{
		public static string AppFolder = System.IO.Path.GetFullPath("app");
		public static string DataFolder = System.IO.Path.GetFullPath("data");
		public static readonly Dictionary<int, Action> SceneBuilders = new Dictionary<int, Action>();
		public static readonly Dictionary<int, string> SceneNames = new Dictionary<int, string>();
		public static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>();
		public static readonly Dictionary<string, Func<Object>> BundleAssets = new Dictionary<string, Func<Object>>();
		public static readonly List<string> OpenedURLs = new List<string>();
		public static Action OnQuit;
		public static int Vibrations;
		public static string PlayerPrefsFile => System.IO.Path.Combine(DataFolder, "playerprefs.txt");
		public static event Action Resetting, FrameStarted, BeforeFixedUpdate, AfterFixedUpdate, BeforeUpdate, AfterLateUpdate, EndOfFrame;
		/// <summary>
		/// Every Step advances time by exactly this constant, while in Unity deltaTime follows the
		/// real time each frame took.
		/// </summary>
		public const float FrameTime = 1f / 30f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> pendingStart = new List<Component>();
		static readonly List<(Object obj, double at)> pendingDestroy = new List<(Object, double)>();
		static int assetDepth, deferDepth;
		internal static bool BuildingAsset => assetDepth > 0;

		public static GameObject BuildAsset(Func<GameObject> build)
		{
			assetDepth++;
			try { return build(); }
			finally { assetDepth--; }
		}
		public static void Build(Action build)
		{
			deferDepth++;
			try { build(); }
			finally
			{
				if (--deferDepth == 0)
					foreach (GameObject g in LiveObjects())
						foreach (Component c in g.components.ToArray())
							if (g.activeInHierarchy && !(c is Transform)) Awaken(c);
			}
		}

		public static IEnumerable<GameObject> Roots() => LiveObjects().Where(g => g.transform.parent == null && !g.isAsset).ToList();

		public static void RunSeconds(double s)
		{
			int n = (int)Math.Round(s / FrameTime);
			for (int i = 0; i < n; i++) Step();
		}

		public static void Step()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			Raise(FrameStarted);
			SceneManager.ProcessLoads();
			AsyncOperation.Tick();
			FlushStarts();
			// Fixed steps run until fixed time catches up with scaled time, with no limit per
			// frame; Unity caps that catch-up with Time.maximumDeltaTime.
			while (Time.fixedTimeAsDouble + Time.fixedDeltaTime <= Time.timeAsDouble + 1e-6)
			{
				Time.BeginFixed();
				Raise(BeforeFixedUpdate);
				CallAll("FixedUpdate");
				Raise(AfterFixedUpdate);
				Coroutines.RunFixed();
				Time.EndFixed();
				FlushStarts();
			}
			Raise(BeforeUpdate);
			FlushStarts();
			CallAll("Update");
			Coroutines.RunUpdate();
			FlushStarts();
			CallAll("LateUpdate");
			ProcessDestroys();
			Raise(AfterLateUpdate);
			Coroutines.RunEndOfFrame();
			Raise(EndOfFrame);
			ProcessDestroys();
		}

		static void Raise(Action a)
		{
			if (a == null) return;
			foreach (Action h in a.GetInvocationList())
			{
				try { h(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal static void Register(GameObject g) { objects.Add(g); }
		public static IEnumerable<GameObject> LiveObjects()
		{
			objects.RemoveAll(g => g.destroyed);
			return objects.ToArray();
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (type == typeof(GameObject)) return LiveObjects().Where(g => g.activeInHierarchy);
			return LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Components(type));
		}

		static readonly Dictionary<(Type, string), MethodInfo> lifecycle = new Dictionary<(Type, string), MethodInfo>();
		internal static object Call(object target, string name)
		{
			Type t = target.GetType();
			if (!lifecycle.TryGetValue((t, name), out MethodInfo m))
			{
				for (Type b = t; b != null && m == null; b = b.BaseType)
					m = b.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				lifecycle[(t, name)] = m;
			}
			if (m == null) return null;
			try
			{
				object r = m.Invoke(target, null);
				// Any lifecycle method reached through Call that returns an IEnumerator is started
				// as a coroutine, including Update. Unity accepts a coroutine for Start but not
				// for Update.
				if (r is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
				return r;
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		static bool Enabled(Component c) => !(c is Behaviour b) || b.enabledFlag;

		static void Awaken(Component c)
		{
			if (c.destroyed || !c.go.activeInHierarchy) return;
			if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
			if (c.destroyed || !c.go.activeInHierarchy) return;
			if (Enabled(c) && !c.enabledCalled)
			{
				c.enabledCalled = true;
				Call(c, "OnEnable");
				if (!c.started) pendingStart.Add(c);
			}
		}

		static void Disable(Component c)
		{
			if (!c.enabledCalled) return;
			c.enabledCalled = false;
			Call(c, "OnDisable");
		}

		internal static void ComponentAdded(Component c)
		{
			if (!(c is Transform) && deferDepth == 0 && c.go.activeInHierarchy) Awaken(c);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.destroyed || !b.go.activeInHierarchy) return;
			if (b.enabledFlag) { if (deferDepth == 0) Awaken(b); }
			else Disable(b);
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go.transform.children.ToArray())
				if (c.gameObject.activeSelfFlag)
					foreach (GameObject g in Subtree(c.gameObject)) yield return g;
		}

		internal static void ActivationChanged(GameObject go, bool now)
		{
			if (now && deferDepth > 0) return;
			foreach (GameObject g in Subtree(go).ToList())
			{
				if (now) { foreach (Component c in g.components.ToArray()) if (g.activeInHierarchy) Awaken(c); }
				else
				{
					foreach (Component c in g.components.ToArray()) Disable(c);
					Coroutines.StopAll(g);
				}
			}
		}

		static void FlushStarts()
		{
			while (pendingStart.Count > 0)
			{
				Component[] batch = pendingStart.ToArray();
				pendingStart.Clear();
				foreach (Component c in batch)
				{
					if (c.destroyed || c.started || !c.enabledCalled || !c.go.activeInHierarchy) continue;
					c.started = true;
					Call(c, "Start");
				}
			}
		}

		static void CallAll(string method)
		{
			foreach (GameObject g in LiveObjects())
			{
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToArray())
					if (c.started && c.enabledCalled && !c.destroyed && g.activeInHierarchy) Call(c, method);
			}
		}

		internal static void DestroyLater(Object o, double at) { pendingDestroy.Add((o, at)); }

		static void ProcessDestroys()
		{
			var due = pendingDestroy.Where(p => p.at <= Time.timeAsDouble + 1e-6).ToList();
			foreach (var p in due) pendingDestroy.Remove(p);
			foreach (var p in due) if (p.obj) DestroyNow(p.obj);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			switch (o)
			{
				case GameObject go:
					List<GameObject> tree = new List<GameObject>();
					void Collect(GameObject g) { tree.Add(g); foreach (Transform c in g.transform.children) Collect(c.gameObject); }
					Collect(go);
					foreach (GameObject g in tree) foreach (Component c in g.components.ToArray()) Disable(c);
					foreach (GameObject g in tree)
						foreach (Component c in g.components.ToArray())
							if (c.awoken) { c.awoken = false; Call(c, "OnDestroy"); }
					go.transform.parentT?.children.Remove(go.transform);
					go.transform.parentT = null;
					foreach (GameObject g in tree)
					{
						Coroutines.StopAll(g);
						foreach (Component c in g.components) c.destroyed = true;
						g.destroyed = true;
					}
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					Disable(c);
					if (c.awoken) Call(c, "OnDestroy");
					if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
					c.go.components.Remove(c);
					c.destroyed = true;
					break;
				default:
					if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
					o.destroyed = true;
					break;
			}
		}

		public static void Broadcast(string message, object arg = null)
		{
			foreach (GameObject g in LiveObjects())
				if (g.activeInHierarchy) Messages.Send(g, message, arg);
		}

		public static void Shutdown()
		{
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		public static void Reset()
		{
			foreach (GameObject g in LiveObjects()) if (g.transform.parent == null) DestroyNow(g);
			objects.Clear(); pendingStart.Clear(); pendingDestroy.Clear();
			Coroutines.Clear(); AsyncOperation.Clear(); AssetBundle.Reset();
			Time.Reset();
			SceneManager.Reset();
			PlayerPrefs.Reset();
			OpenedURLs.Clear(); Vibrations = 0;
			HostInput.Reset();
			Input.BeginFrame(); Input.BeginFrame();
			Raise(Resetting);
		}
	}
}
