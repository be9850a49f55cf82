using UnityEngine;

/// <summary>
/// Types the text of the UILabel on this object out a character at a time, then removes itself,
/// so callers wait for it with while(typewriter). NGUI colour codes ([ff0000], [-]) are shown
/// whole, never half typed. Runs on real time, so it keeps typing while the game is slowed.
/// </summary>
public class NNTypewriterEffect : MonoBehaviour {

	public int charsPerSecond = 40;

	/// <summary>
	/// Holds the typing where it is until cleared.
	/// </summary>
	public bool paused;

	UILabel label;
	string fullText;
	string shownText;
	int offset;
	float nextChar;

	void OnEnable() {
		UpdateType();
	}

	/// <summary>
	/// Starts typing again from the first character. A text set on the label since the last call
	/// becomes the text to type.
	/// </summary>
	public void UpdateType() {
		if (!label) label = GetComponent<UILabel>();
		if (!label) return;
		if (fullText == null || label.text != shownText) {
			fullText = label.text ?? string.Empty;
		}
		offset = 0;
		nextChar = Time.realtimeSinceStartup;
		Show(string.Empty);
	}

	void Update() {
		if (!label || fullText == null) return;

		float now = Time.realtimeSinceStartup;
		if (paused) {
			nextChar = now;
			return;
		}

		if (charsPerSecond <= 0) {
			offset = fullText.Length;
		} else {
			float delay = 1f / charsPerSecond;
			while (offset < fullText.Length && nextChar <= now) {
				offset = SkipCodes(fullText, offset);
				if (offset < fullText.Length) offset++;
				offset = SkipCodes(fullText, offset);
				nextChar += delay;
			}
		}

		Show(fullText.Substring(0, offset));

		if (offset >= fullText.Length) {
			Destroy(this);
		}
	}

	/// <summary>
	/// Shows the whole text at once and ends the effect.
	/// </summary>
	public void Skip() {
		if (!label) label = GetComponent<UILabel>();
		if (label && fullText != null) {
			offset = fullText.Length;
			Show(fullText);
		}
		Destroy(this);
	}

	void Show(string s) {
		shownText = s;
		label.text = s;
	}

	// Steps over any colour codes starting at i: "[rrggbb]" or "[-]".
	static int SkipCodes(string s, int i) {
		while (i < s.Length && s[i] == '[') {
			int end = s.IndexOf(']', i);
			if (end < 0) break;
			int len = end - i - 1;
			if (len == 1 && s[i + 1] == '-') {
				i = end + 1;
			} else if (len == 6 && IsHex(s, i + 1, 6)) {
				i = end + 1;
			} else {
				break;
			}
		}
		return i;
	}

	static bool IsHex(string s, int start, int count) {
		for (int i = start; i < start + count; i++) {
			char c = s[i];
			bool hex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
			if (!hex) return false;
		}
		return true;
	}
}
