using UnityEngine;

/// <summary>
/// Sample script showing how you can use the Localization class to localize an object's text.
/// </summary>

[RequireComponent(typeof(TextMesh))]
public class TextmeshLocalize : MonoBehaviour
{
	string mLanguage;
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
		// The current text is used as the key and replaced, so a second call looks up the
		// translated text as a key.
		lbl.text = localization.Get(lbl.text);
		mLanguage = localization.currentLanguage;
	}
}
