// Stand-in for Unity's PlayerPrefs: typed key/values kept in a file under the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static readonly object sync = new object();
		static string FilePath => Engine.PlayerPrefsFile;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split('\t');
						if (p.Length != 3) continue;
						string key = Unescape(p[0]), v = Unescape(p[2]);
						values[key] = p[1] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				return values;
			}
		}
		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
				char c = s[++i];
				b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return b.ToString();
		}
		static T Get<T>(string key, T def) { lock (sync) return Values.TryGetValue(key, out object v) && v is T t ? t : def; }
		static void Set(string key, object v) { lock (sync) Values[key] = v; }

		public static int GetInt(string key) => Get(key, 0);
		public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
		public static string GetString(string key) => Get(key, "");
		public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static bool HasKey(string key) { lock (sync) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (sync) Values.Remove(key); }
		/// <summary>
		/// The whole map goes to one text file, a line per key holding the escaped key, "i" or "s"
		/// and the escaped value split by tabs; Unity uses platform storage such as the registry on
		/// Windows.
		/// </summary>
		public static void Save()
		{
			lock (sync)
			{
				StringBuilder b = new StringBuilder();
				foreach (var kv in Values)
				{
					string t = kv.Value is int ? "i" : "s";
					string v = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
					b.Append(Escape(kv.Key)).Append('\t').Append(t).Append('\t').Append(Escape(v)).Append('\n');
				}
				Directory.CreateDirectory(Engine.DataFolder);
				File.WriteAllText(FilePath, b.ToString());
			}
		}
		internal static void Reset() { lock (sync) values = null; }
	}
}
