// Stand-in for NGUI's Localization (NGUI 2.x, with the game's LanguageFile list): looks keys up in the current language's `key = value` text file.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	/// <summary>
	/// One language the game offers: its name, whether it is offered, its flag and its dialogue file.
	/// </summary>
	[System.Serializable]
	public class LanguageFile
	{
		public string name;
		public bool activated = true;
		public Texture2D flag;
		public TextAsset dialogueFile;
	}

	static Localization mInstance;

	/// <summary>
	/// The scene's Localization; one is made (and kept across levels) when there is none.
	/// </summary>
	static public Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = Object.FindObjectOfType(typeof(Localization)) as Localization;
				if (mInstance == null)
				{
					GameObject go = new GameObject("_Localization");
					DontDestroyOnLoad(go);
					mInstance = go.AddComponent<Localization>();
				}
			}
			return mInstance;
		}
	}

	public LanguageFile[] languages = new LanguageFile[0];

	string mLanguage;
	Dictionary<string, string> mDictionary = new Dictionary<string, string>();

	void Awake ()
	{
		if (mInstance == null || mInstance == this)
		{
			mInstance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy ()
	{
		if (mInstance == this) mInstance = null;
	}

	/// <summary>
	/// The language in use: the one saved in PlayerPrefs "Language", else the first of `languages`.
	/// Setting it loads that language's text file (Resources, by the language's name), saves the
	/// choice and sends OnLocalize(this) to every object.
	/// </summary>
	public string currentLanguage
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage))
			{
				string saved = PlayerPrefs.GetString("Language", "");
				if (!string.IsNullOrEmpty(saved)) Load(saved);
				else if (languages != null && languages.Length > 0 && languages[0] != null) Load(languages[0].name);
			}
			return mLanguage ?? "";
		}
		set
		{
			if (string.IsNullOrEmpty(value) || value == mLanguage) return;
			Load(value);
			PlayerPrefs.SetString("Language", value);
			HashSet<GameObject> sent = new HashSet<GameObject>();
			foreach (Object o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
			{
				MonoBehaviour mb = o as MonoBehaviour;
				if (mb != null && sent.Add(mb.gameObject))
					mb.gameObject.SendMessage("OnLocalize", this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	// Reads `key = value` lines ("//" comments and lines without '=' are skipped, "\n" in a value is a line break).
	void Load (string language)
	{
		mLanguage = language;
		mDictionary = new Dictionary<string, string>();
		TextAsset asset = Resources.Load(language) as TextAsset;
		if (asset == null || asset.text == null) return;
		foreach (string raw in asset.text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq <= 0) continue;
			string key = line.Substring(0, eq).Trim();
			string val = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
			mDictionary[key] = val;
		}
	}

	/// <summary>
	/// The text for key in the current language, or the key itself when it has none.
	/// </summary>
	public string Get (string key)
	{
		if (key == null) return null;
		if (mLanguage == null) { string unused = currentLanguage; }
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}

	/// <summary>
	/// Get on the current instance.
	/// </summary>
	static public string Localize (string key)
	{
		return instance.Get(key);
	}
}
