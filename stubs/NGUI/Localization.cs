// Stand-in for NGUI's Localization: the CSV of keys by language (Resources "Localization" unless the app loads its own), the chosen language and lookups.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static string[] mLanguages;
	static string mLanguage;
	static int mLanguageIndex = -1;
	static bool loaded;

	public static Dictionary<string, string[]> dictionary { get { Load(); return mDictionary; } }
	public static string[] knownLanguages { get { Load(); return mLanguages ?? new string[0]; } }

	// Setting a known language selects its column, saves it in PlayerPrefs "Language" and sends OnLocalize to the UI.
	public static string language
	{
		get
		{
			Load();
			return mLanguage;
		}
		set
		{
			Load();
			if (mLanguage != value) Select(value);
		}
	}

	static void Load()
	{
		if (loaded) return;
		loaded = true;
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset != null) LoadCSV(asset.bytes);
	}

	// The first row names the languages after its "KEY" cell; every further row is a key and its text in each language.
	public static bool LoadCSV(byte[] bytes)
	{
		if (bytes == null) return false;
		List<List<string>> rows = ReadCSV(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
		if (rows.Count == 0 || rows[0].Count < 2) return false;
		loaded = true;
		mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		mDictionary.Clear();
		for (int r = 1; r < rows.Count; ++r)
		{
			List<string> row = rows[r];
			if (string.IsNullOrEmpty(row[0])) continue;
			string[] vals = new string[mLanguages.Length];
			for (int i = 0; i < vals.Length; ++i) vals[i] = i + 1 < row.Count ? row[i + 1] : "";
			if (!mDictionary.TryAdd(row[0], vals)) Debug.LogError("Unable to add '" + row[0] + "' to the Localization dictionary: the key is there already.");
		}
		string lang = mLanguage ?? PlayerPrefs.GetString("Language", mLanguages[0]);
		Select(System.Array.IndexOf(mLanguages, lang) >= 0 ? lang : mLanguages[0]);
		return true;
	}

	static void Select(string lang)
	{
		int i = mLanguages != null ? System.Array.IndexOf(mLanguages, lang) : -1;
		if (i < 0) return;
		mLanguage = lang;
		mLanguageIndex = i;
		PlayerPrefs.SetString("Language", lang);
		UIRoot.Broadcast("OnLocalize");
	}

	// The text for key in the current language (the first language's when that cell is empty); a missing key comes back as itself.
	public static string Get(string key, bool warnIfMissing = true)
	{
		if (string.IsNullOrEmpty(key)) return null;
		Load();
		if (mDictionary.TryGetValue(key, out string[] vals))
		{
			string s = mLanguageIndex >= 0 && mLanguageIndex < vals.Length ? vals[mLanguageIndex] : null;
			return string.IsNullOrEmpty(s) ? vals[0] : s;
		}
		if (warnIfMissing) Debug.LogWarning("Localization key not found: '" + key + "' for language " + mLanguage);
		return key;
	}

	// Comma-separated fields; a quoted field may hold commas, line breaks and doubled quotes; a written \n becomes a line break.
	static List<List<string>> ReadCSV(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false, any = false;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); ++i; }
				else quoted = false;
			}
			else if (c == '"') { quoted = true; any = true; }
			else if (c == ',') { row.Add(field.ToString().Replace("\\n", "\n")); field.Clear(); any = true; }
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
				if (any || field.Length > 0) { row.Add(field.ToString().Replace("\\n", "\n")); rows.Add(row); }
				row = new List<string>();
				field.Clear();
				any = false;
			}
			else field.Append(c);
		}
		if (any || field.Length > 0) { row.Add(field.ToString().Replace("\\n", "\n")); rows.Add(row); }
		return rows;
	}
}
