/*
 * Implements IPlayerPrefsProvider by passing every call, with its arguments unchanged, straight to
 * Unity's PlayerPrefs, so values live in the platform's standard local preference storage.
 */
using UnityEngine;

public class StandardPlayerPrefs : IPlayerPrefsProvider {

	public void DeleteAll () {
		PlayerPrefs.DeleteAll();
	}
	
	public void DeleteKey (string name) {
		PlayerPrefs.DeleteKey(name);
	}
	
	public void SetFloat (string name, float f) {
		PlayerPrefs.SetFloat(name,f);
	}
	
	/// <summary>
	/// Unity returns defaultVal when no entry exists under name.
	/// </summary>
	public float GetFloat (string name, float defaultVal) {
		return PlayerPrefs.GetFloat(name,defaultVal);
	}
	
	public void SetInt (string name, int i) {
		PlayerPrefs.SetInt(name,i);
	}
	
	public int GetInt (string name, int defaultVal) {
		return PlayerPrefs.GetInt(name,defaultVal);
	}
	
	public void SetString (string name, string val) {
		PlayerPrefs.SetString(name,val);
	}
	
	public string GetString (string name, string defaultVal) {
		return PlayerPrefs.GetString(name,defaultVal);
	}
	
	public bool HasKey (string name) {
		return PlayerPrefs.HasKey(name);
	}

	/// <summary>
	/// Writes pending changes to storage now, instead of waiting for application quit.
	/// </summary>
	public void Save () {
		PlayerPrefs.Save();
	}

}
