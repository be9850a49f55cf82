// The storage behind XPlayerPrefs: StandardPlayerPrefs (Unity PlayerPrefs) or SteamPlayerPrefs
// (kept in memory and saved to the Steam cloud).
public interface IPlayerPrefsProvider {

	void DeleteAll ();

	void DeleteKey (string name);

	void SetFloat (string name, float f);

	float GetFloat (string name, float defaultVal);

	void SetInt (string name, int i);

	int GetInt (string name, int defaultVal);

	void SetString (string name, string val);

	string GetString (string name, string defaultVal);

	bool HasKey (string name);

	void Save ();
}
