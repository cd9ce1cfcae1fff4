/*
 * Holds the app's language state in a lazily created singleton that survives scene loads. On first
 * access it finds or creates its holder object, seeds the Language pref and builds the language
 * table. That table comes from the loaded CSV's known languages and its CultureName and LocalName
 * rows. If configured, Start also downloads a fresh CSV, saves it to persistent storage and
 * rebuilds. Selecting a language sets the localization system's language, and GetLocalizedValue
 * picks a per-culture string from a dictionary keyed by culture name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class LocalizationManager : MonoBehaviour {
	
	public class LanguageInfo {
		public string cultureName;
		public string languageName;
		public string localName;
		public string spriteName;
	}
	
	public Dictionary<string, LanguageInfo> languages = new Dictionary<string, LanguageInfo>();
	
	private string localizationDataURL { get { return AppSettings.LocalizationCSVURL; } }
	
	#region Getters/setters
	
	public LanguageInfo CurrentLanguageInfo { get; private set; }
	
	private string LocalizationDataPath {
		get { return Path.Combine(Application.persistentDataPath, "localization.csv"); }
	}
	
	#endregion
	
	#region singleton pattern
	private static readonly string LocalizationHolderName = "Localization Manager";
	private static LocalizationManager instance = null;
	
	private static LocalizationManager GetOrCreateInstance() {
		if (instance != null) return instance;
		GameObject locMan = GameObject.Find(LocalizationHolderName);
		if (locMan == null) {
			locMan = new GameObject(LocalizationHolderName);
		}
		// An existing component on a found object is reused as is; only a newly added one seeds
		// the pref and runs setup, so setup is not repeated.
		instance = locMan.GetComponent<LocalizationManager>();
		if (instance == null) {
			instance = locMan.AddComponent<LocalizationManager>();
			// Writes back the stored language, or the system-derived default when none is stored,
			// so the pref exists before setup reads it.
			PlayerPrefs.SetString("Language", PlayerPrefs.GetString("Language", instance.GetDefaultLanguage()));
			instance.SetupLocalization();
		}
		return instance;
	}
	
	public static LocalizationManager Instance {
		get { return GetOrCreateInstance(); }
	}
	#endregion
	
	#region Unity methods
	void Start () {
		DontDestroyOnLoad(this.gameObject);
		if(AppSettings.DownloadLocalizationCSV) StartCoroutine(DownloadLocalizationData());
	}	
	#endregion
	
	/// <summary>
	/// Downloads the localization data from the server.
	/// </summary>
	/// <returns>The localization data.</returns>
	private IEnumerator DownloadLocalizationData() {
		// download localization data
	    WWW www = new WWW(localizationDataURL);
		yield return www;
		
	    if(www.error != null) {
	        Logger.LogError(this, "Error downloading localization data: " + www.error);
			yield break;
		}
		
		// store in public file to ensure it persists beyond app restarts
		byte[] localizationData = www.bytes;
		// The saved file persists across restarts, and SetupLocalization loads it in place of the
		// current data whenever the download setting is on.
		System.IO.File.WriteAllBytes(LocalizationDataPath, localizationData);
		FileUtils.ConfigureFileForNoBackup(LocalizationDataPath);
		Logger.Log(this, "Saved localization data to " + LocalizationDataPath);
		
		SetupLocalization();
	}
	
	public void SetupLocalization() {
		// load data from local file if it exists
		if(AppSettings.DownloadLocalizationCSV && System.IO.File.Exists(LocalizationDataPath)) {
			byte[] localizationData = System.IO.File.ReadAllBytes(LocalizationDataPath);
			Localization.LoadCSV(localizationData);
			Logger.Log(this, "Loaded localization data from local data file");
		}
		
		Logger.Log(this, "Setup localization. Current language: " + Localization.language);
		
		// refresh languages list from file
		languages.Clear();
		Dictionary<string, string[]> d = Localization.dictionary;
		int numLangsInCsv = Localization.knownLanguages.Length;
		for(int i = 0; i < numLangsInCsv; i++) {
			LanguageInfo li = new LanguageInfo();
			li.languageName = Localization.knownLanguages[i];
			// Each dictionary row is indexed by language column, so column i gives that language's
			// culture and local name; the flag sprite name is built from the culture.
			li.cultureName = d["CultureName"][i];
			li.localName = d["LocalName"][i];
			li.spriteName = "flag " + li.cultureName;
			languages.Add(li.languageName, li);
		}
		
		// set language automatically if possible
		string defaultLang = GetDefaultLanguage();
		string prefsLang = PlayerPrefs.GetString("Language", defaultLang);
		
		// keep the previous language if it's known
		if (languages.ContainsKey(prefsLang)) {
			// A stored language that is missing from the current CSV falls back to the system
			// default.
			SelectLanguage(languages[prefsLang]);
		} else {
			// switch to the default since we don't know them
			SelectLanguage(languages[defaultLang]);
		}
		
		// Broadcast so open language panels rebuild their options and localized widgets refresh
		// after the table changes.
		UIRoot.Broadcast("PopulateLanguageLists");
		UIRoot.Broadcast("OnLocalize");
		
	}
	
	public bool SelectLanguage(LanguageInfo li) {
		if (li == null) {
			Logger.LogError(this, "Cannot select null langauge");
			return false;
		}
		
		CurrentLanguageInfo = li;
		Logger.Log(this, "Selecting language: " + CurrentLanguageInfo.languageName);
		Localization.language = CurrentLanguageInfo.languageName;
		
		return true;
	}
	
	public bool SelectLanguageByName(string languageName) {
		if (!languages.ContainsKey(languageName)) {
			Logger.LogError(this, "Language " + languageName + " is not known");
			return false;
		}
		return SelectLanguage(languages[languageName]);
	}
	
	public string GetDefaultLanguage() {
		// Unlisted languages, such as Italian, map to US English; the returned names are only
		// found in languages if they match the CSV language columns.
		switch(Application.systemLanguage) {
		case SystemLanguage.English: return "US English";
		case SystemLanguage.Chinese: return "Chinese";
		
		case SystemLanguage.Korean: return "Korean";
		case SystemLanguage.Japanese: return "Japanese";
		
		case SystemLanguage.Spanish: return "Spanish";
		case SystemLanguage.French: return "French";
		case SystemLanguage.Portuguese: return "Portuguese";
		
		case SystemLanguage.Turkish: return "Turkish";
		case SystemLanguage.Dutch: return "Dutch";
		
		case SystemLanguage.German: return "German";
		default: return "US English";
		}
	}
	
	public string GetLocalizedValue(Dictionary<string, string> dict) {
		if (dict.Count == 0) return string.Empty;
		if (CurrentLanguageInfo != null && dict.ContainsKey(CurrentLanguageInfo.cultureName)) {
			return dict[CurrentLanguageInfo.cultureName];
		} else {
			// With no match for the current culture, the first entry in the dictionary's
			// enumeration order is returned.
			return dict.First().Value;
		}
	}
	
	
}
