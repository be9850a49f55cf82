// Stand-in for NGUI's TweenAlpha (NGUI 2.x): tweens the alpha of the object's widget, or else of its renderer's material.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate (float factor, bool isFinished)
	{
		float a = Mathf.Lerp(from, to, factor);
		UIWidget w = GetComponent<UIWidget>();
		if (w != null)
		{
			Color c = w.color;
			c.a = a;
			w.color = c;
		}
		else if (renderer != null && renderer.material != null)
		{
			Color c = renderer.material.color;
			c.a = a;
			renderer.material.color = c;
		}
	}
}
