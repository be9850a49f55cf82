// Stand-in for NGUI's TweenColor (NGUI 2.x): tweens the colour of the object's widget.
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate (float factor, bool isFinished)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, factor);
	}

	/// <summary>
	/// Tweens the object's widget from its current colour to `color`; zero duration sets it at once.
	/// </summary>
	static public TweenColor Begin (GameObject go, float duration, Color color)
	{
		TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
		UIWidget w = go.GetComponent<UIWidget>();
		comp.from = (w != null) ? w.color : color;
		comp.to = color;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
