// Stand-in for Unity's Resources, AssetBundle and AsyncOperation: assets come from the host's registries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class UnityException : Exception
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		static readonly List<(AsyncOperation op, int frame, Action work)> pending = new List<(AsyncOperation, int, Action)>();
		internal bool done;
		internal float prog;
		public virtual bool isDone => done;
		public virtual float progress => done ? 1f : prog;

		internal void Finish()
		{
			if (done) return;
			prog = 1f;
			done = true;
		}
		internal static void Schedule(AsyncOperation op, Action work, int frames = 1) { pending.Add((op, Time.frameCount + frames, work)); }
		internal static void Tick()
		{
			foreach (var p in pending.Where(p => Time.frameCount >= p.frame).ToList())
			{
				pending.Remove(p);
				p.work?.Invoke();
				p.op.Finish();
			}
		}
		internal static void Clear() { pending.Clear(); }
	}

	public static class Resources
	{
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type type) => Engine.Resources.TryGetValue(path, out Object o) && o && type.IsInstanceOfType(o) ? o : null;
		/// <summary>
		/// Unity frees assets that nothing references any more; this stub frees nothing and only
		/// reports done once AsyncOperation.Tick runs a frame later.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			AsyncOperation.Schedule(op, null);
			return op;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object result;
		public Object asset => result;
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle bundle;
		public AssetBundle assetBundle => bundle;
	}

	public sealed class AssetBundle : Object
	{
		static readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();
		readonly string key;
		readonly string[] names;
		readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		AssetBundle(string key, string text)
		{
			this.key = key;
			name = Path.GetFileName(key);
			names = text.Split('\n').Select(l => l.Trim().TrimStart('\uFEFF')).Where(l => l.Length > 0).ToArray();
		}

		internal static AssetBundle FromText(string key, string text)
		{
			if (loaded.ContainsKey(key))
			{
				Debug.LogError($"The AssetBundle '{key}' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			AssetBundle b = new AssetBundle(key, text);
			loaded[key] = b;
			return b;
		}
		internal static AssetBundle FromBytes(string key, byte[] data) => FromText(key, System.Text.Encoding.UTF8.GetString(data ?? new byte[0]));

		/// <summary>
		/// Unity opens a binary archive, but here the file is read as text: each non-blank line
		/// names an asset, and LoadAsset builds that asset from Engine.BundleAssets.
		/// </summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
			return FromText(Path.GetFullPath(path), File.ReadAllText(path));
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			AsyncOperation.Schedule(r, () => r.bundle = LoadFromFile(path));
			return r;
		}

		string Match(string assetName)
		{
			if (assetName == null) return null;
			foreach (string n in names)
				if (string.Equals(n, assetName, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(n), assetName, StringComparison.OrdinalIgnoreCase))
					return n;
			return null;
		}

		public bool Contains(string assetName) => Match(assetName) != null;

		public Object LoadAsset(string assetName, Type type)
		{
			if (destroyed) throw new NullReferenceException("The AssetBundle has been unloaded.");
			string n = Match(assetName);
			if (n == null) return null;
			if (!cache.TryGetValue(n, out Object o) || !o)
			{
				Func<Object> make = Engine.BundleAssets.TryGetValue(n, out var f) ? f : Engine.BundleAssets.TryGetValue(Path.GetFileNameWithoutExtension(n), out f) ? f : null;
				o = make?.Invoke();
				if (o == null) return null;
				cache[n] = o;
			}
			return type.IsInstanceOfType(o) ? o : null;
		}
		public AssetBundleRequest LoadAssetAsync(string assetName) => LoadAssetAsync(assetName, typeof(Object));
		public AssetBundleRequest LoadAssetAsync(string assetName, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			AsyncOperation.Schedule(r, () => r.result = LoadAsset(assetName, type));
			return r;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in cache.Values) if (o) Engine.DestroyNow(o);
			cache.Clear();
			loaded.Remove(key);
			Engine.DestroyNow(this);
		}
		internal static void Reset() { loaded.Clear(); }
	}
}
