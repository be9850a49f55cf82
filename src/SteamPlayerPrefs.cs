using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Keeps the prefs in memory and stores them as one file in the Steam cloud, so progress follows
/// the Steam account. The cloud file is read once Steam is up; until then, and whenever there is no
/// cloud at all, the prefs held in memory keep working: values set are read back, Save keeps them.
/// </summary>
public class SteamPlayerPrefs : IPlayerPrefsProvider {

	/// <summary>
	/// Set while Save writes the cloud file; SteamManager waits for it before shutting Steam down.
	/// </summary>
	public static bool locked;

	public const string FILENAME = "playerprefs.json";

	// Each value is stored with its type, as PlayerPrefs keeps ints, floats and strings apart.
	// In the file a value is written "i:12", "f:0.5" or "s:text".
	Dictionary<string, object> prefs = new Dictionary<string, object>();

	bool loadedFromCloud;

	public SteamPlayerPrefs() {
		LoadFromCloud();
	}

	/// <summary>
	/// Reads the cloud file the first time Steam is available. Values already set in this session
	/// are newer than the file's, so they are kept over it.
	/// </summary>
	void LoadFromCloud() {
		if(loadedFromCloud || SteamManager.SteamInterface == null) return;
		loadedFromCloud = true;

		string data = SteamManager.LoadCloudData(FILENAME);
		if(string.IsNullOrEmpty(data)) return;

		foreach(KeyValuePair<string, object> kv in JSON.ParseJSON(data)) {
			if(prefs.ContainsKey(kv.Key)) continue;
			object val = Decode(kv.Value as string);
			if(val != null) prefs[kv.Key] = val;
		}
	}

	static object Decode(string s) {
		if(s == null || s.Length < 2 || s[1] != ':') return null;
		string v = s.Substring(2);
		switch(s[0]) {
			case 'i': {
				int i;
				if(int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
				return null;
			}
			case 'f': {
				float f;
				if(float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
				return null;
			}
			case 's':
				return v;
		}
		return null;
	}

	static string Encode(object val) {
		if(val is int) return "i:" + ((int)val).ToString(CultureInfo.InvariantCulture);
		if(val is float) return "f:" + ((float)val).ToString("R", CultureInfo.InvariantCulture);
		return "s:" + val;
	}

	public void DeleteAll () {
		LoadFromCloud();
		prefs.Clear();
	}

	public void DeleteKey (string name) {
		LoadFromCloud();
		prefs.Remove(name);
	}

	public void SetFloat (string name, float f) {
		LoadFromCloud();
		prefs[name] = f;
	}

	/// <summary>
	/// As with PlayerPrefs, a key holding another type reads as the default.
	/// </summary>
	public float GetFloat (string name, float defaultVal) {
		LoadFromCloud();
		object val;
		if(prefs.TryGetValue(name, out val) && val is float) return (float)val;
		return defaultVal;
	}

	public void SetInt (string name, int i) {
		LoadFromCloud();
		prefs[name] = i;
	}

	public int GetInt (string name, int defaultVal) {
		LoadFromCloud();
		object val;
		if(prefs.TryGetValue(name, out val) && val is int) return (int)val;
		return defaultVal;
	}

	public void SetString (string name, string val) {
		LoadFromCloud();
		prefs[name] = val ?? string.Empty;
	}

	public string GetString (string name, string defaultVal) {
		LoadFromCloud();
		object val;
		if(prefs.TryGetValue(name, out val) && val is string) return (string)val;
		return defaultVal;
	}

	public bool HasKey (string name) {
		LoadFromCloud();
		return prefs.ContainsKey(name);
	}

	/// <summary>
	/// Writes every pref to the cloud file. With no Steam there is no cloud to write to; the prefs
	/// stay in memory.
	/// </summary>
	public void Save () {
		LoadFromCloud();
		if(SteamManager.SteamInterface == null) return;

		locked = true;
		try {
			Dictionary<string, string> file = new Dictionary<string, string>();
			foreach(KeyValuePair<string, object> kv in prefs) {
				file[kv.Key] = Encode(kv.Value);
			}
			SteamManager.SaveCloudData(FILENAME, JSON.Encode(file));
		} finally {
			locked = false;
		}
	}
}
