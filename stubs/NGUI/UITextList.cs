// Stand-in for NGUI's UITextList (NGUI 2.x): keeps the last maxEntries lines added and shows them, one a line, on its label.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int maxEntries = 50;

	List<string> mLines = new List<string>();

	void Awake ()
	{
		if (textLabel == null) textLabel = GetComponent<UILabel>();
	}

	/// <summary>
	/// Adds a line; the oldest lines drop out past maxEntries.
	/// </summary>
	public void Add (string text)
	{
		mLines.Add(text ?? "");
		while (maxEntries > 0 && mLines.Count > maxEntries) mLines.RemoveAt(0);
		if (textLabel == null) textLabel = GetComponent<UILabel>();
		if (textLabel != null) textLabel.text = string.Join("\n", mLines.ToArray());
	}
}
