using System.Text;
using UnityEngine;

/// <summary>
/// A TextMesh does not wrap; SetText breaks the text into lines of at most lineLength characters
/// at spaces, keeping the newlines already in it.
/// </summary>
public class MultilineToTextMesh : MonoBehaviour {

	public TextMesh textMesh;
	public int lineLength = 30;

	void Awake() {
		if (!textMesh) textMesh = GetComponent<TextMesh>();
	}

	public void SetText(string text) {
		if (!textMesh) textMesh = GetComponent<TextMesh>();
		textMesh.text = Wrap(text, lineLength);
	}

	/// <summary>
	/// A word longer than a line gets a line of its own.
	/// </summary>
	public static string Wrap(string text, int length) {
		if (string.IsNullOrEmpty(text) || length <= 0) return text ?? string.Empty;
		StringBuilder sb = new StringBuilder();
		string[] paragraphs = text.Split('\n');
		for (int p = 0; p < paragraphs.Length; p++) {
			if (p > 0) sb.Append('\n');
			int lineStart = sb.Length;
			string[] words = paragraphs[p].Split(' ');
			for (int w = 0; w < words.Length; w++) {
				if (words[w].Length == 0) continue;
				int lineLen = sb.Length - lineStart;
				if (lineLen > 0 && lineLen + 1 + words[w].Length > length) {
					sb.Append('\n');
					lineStart = sb.Length;
				} else if (lineLen > 0) {
					sb.Append(' ');
				}
				sb.Append(words[w]);
			}
		}
		return sb.ToString();
	}
}
