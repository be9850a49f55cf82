/*
 * Static facade for preference storage: every call goes to a provider that is chosen lazily on
 * first use in play mode and kept for the rest of the session. That provider is a SteamPlayerPrefs
 * when Steam is enabled and a StandardPlayerPrefs otherwise.
 */
using UnityEngine;

public class XPlayerPrefs : MonoBehaviour {

	static IPlayerPrefsProvider _provider;

	public static IPlayerPrefsProvider provider{
		get
		{
			if(Application.isPlaying){
				if(_provider == null){
					if(SteamManager.STEAM_ENABLED){
						_provider = new SteamPlayerPrefs();
					}else{
						_provider = new StandardPlayerPrefs();
					}
				}
			}else{
				// Outside play mode the cached provider is dropped and null is returned, so each
				// play session picks its provider anew.
				_provider = null;
			}
			return _provider;
		}
	}

	public static void DeleteAll () {
			provider.DeleteAll();
	}

	public static void DeleteKey (string name) {
		provider.DeleteKey(name);
	}
	
	public static void SetFloat (string name, float f) {
			provider.SetFloat(name,f);
	}
	
	public static float GetFloat (string name, float defaultVal = 0f) {
			return provider.GetFloat(name,defaultVal);
	}

	public static void SetInt (string name, int i) {
			provider.SetInt(name,i);
	}
	
	public static int GetInt (string name, int defaultVal = 0) {
			return provider.GetInt(name,defaultVal);
	}
	
	public static void SetString (string name, string val) {
			provider.SetString(name,val);
	}
	
	public static string GetString (string name, string defaultVal = "") {
			return provider.GetString(name,defaultVal);
	}

	public static bool HasKey (string name) {
			return provider.HasKey(name);
	}
	
	public static void Save () {
			provider.Save();
	}
}
