using UnityEngine;

/// <summary>
/// Sample script showing how you can use the Localization class to localize an object's text.
/// </summary>

[RequireComponent(typeof(TextMesh))]
public class TextmeshLocalize : MonoBehaviour
{
	string mLanguage;
	string mKey;
	bool mStarted = false;

	/// <summary>
	/// Relocalizes only when the language actually changed.
	/// </summary>
	void OnLocalize (Localization loc) { if (mLanguage != loc.currentLanguage) Localize(); }
	/// <summary>
	/// Skips the first enable, before Start has run.
	/// </summary>
	void OnEnable ()  { if (mStarted && Localization.instance != null) Localize();  }
	void Start () { mStarted = true; if (Localization.instance != null) Localize(); }

	/// <summary>
	/// Localize the text on the label using the key which is already in it.
	/// </summary>

	public void Localize ()
	{
		Localization localization = Localization.instance;

		TextMesh lbl = GetComponent<TextMesh>();
		// The text the label starts with is the key; later calls look up the same key.
		if (mKey == null) mKey = lbl.text;
		lbl.text = localization.Get(mKey);
		mLanguage = localization.currentLanguage;
	}
}
