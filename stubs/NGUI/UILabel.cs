// Stand-in for NGUI's UILabel (NGUI 2.x): a text widget; holds its text and measures it (half a unit a character, one unit a line).
using UnityEngine;

public class UILabel : UIWidget
{
	string mText = "";
	Vector2 mSize = Vector2.zero;

	public string text
	{
		get { return mText; }
		set
		{
			string s = value ?? "";
			if (s != mText)
			{
				mText = s;
				MarkAsChanged();
			}
		}
	}

	public override Vector2 relativeSize
	{
		get
		{
			if (mChanged) Update();
			return mSize;
		}
	}

	/// <summary>
	/// Re-measures the text when it changed.
	/// </summary>
	public override void Update ()
	{
		if (!mChanged) return;
		string[] lines = mText.Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			int n = line.TrimEnd('\r').Length;
			if (n > longest) longest = n;
		}
		mSize = new Vector2(longest * 0.5f, mText.Length == 0 ? 0f : lines.Length);
		mChanged = false;
	}
}
