// Stand-in for Unity's SceneManager: scenes are built by the host's builders, loaded at the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Unity's LoadSceneMode also has Additive, but this stub has only Single, so every load here
	/// replaces all roots not marked dontDestroy.
	/// </summary>
	public enum LoadSceneMode { Single = 0 }

	public struct Scene
	{
		readonly int index;
		internal Scene(int index) { this.index = index; }
		public string name => Engine.SceneNames.TryGetValue(index, out string n) ? n : "";
		public bool isLoaded => SceneManager.loaded.Contains(index);
	}

	public static class SceneManager
	{
		internal static readonly List<int> loaded = new List<int>();
		static readonly List<(int index, AsyncOperation op)> pending = new List<(int, AsyncOperation)>();
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetSceneByName(string name)
		{
			foreach (int i in loaded) if (new Scene(i).name == name) return new Scene(i);
			return new Scene(-1);
		}

		public static void LoadScene(int index) { LoadSceneAsync(index); }
		public static AsyncOperation LoadSceneAsync(int index)
		{
			if (!Engine.SceneBuilders.ContainsKey(index))
			{
				Debug.LogError($"Scene with build index: {index} couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			AsyncOperation op = new AsyncOperation { prog = 0.9f };
			pending.Add((index, op));
			return op;
		}

		internal static void ProcessLoads()
		{
			foreach (var p in pending.ToList())
			{
				pending.Remove(p);
				foreach (GameObject g in Engine.Roots().ToList())
					if (!g.dontDestroy) Engine.DestroyNow(g);
				loaded.Clear();
				loaded.Add(p.index);
				Time.LevelLoaded();
				Engine.Build(Engine.SceneBuilders[p.index]);
				p.op.Finish();
				sceneLoaded?.Invoke(new Scene(p.index), LoadSceneMode.Single);
			}
		}

		internal static void Reset() { loaded.Clear(); pending.Clear(); }
	}
}
