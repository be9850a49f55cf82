// Stand-in for NGUI's UIButtonColor (NGUI 2.x): tweens the widget's colour to `pressed` on press and back to defaultColor on release.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public Color pressed = new Color(0.7f, 0.7f, 0.7f, 1f);
	public float duration = 0.2f;

	Color mColor = Color.white;
	bool mStarted = false;

	/// <summary>
	/// The colour to return to on release; the widget's own colour until set.
	/// </summary>
	public Color defaultColor
	{
		get
		{
			Init();
			return mColor;
		}
		set
		{
			mStarted = true;
			mColor = value;
		}
	}

	void Init ()
	{
		if (mStarted) return;
		mStarted = true;
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) mColor = w.color;
	}

	void Start ()
	{
		Init();
	}

	public void OnPress (bool isPressed)
	{
		if (!enabled) return;
		TweenColor.Begin(gameObject, duration, isPressed ? pressed : defaultColor);
	}
}
