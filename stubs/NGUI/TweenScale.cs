// Stand-in for NGUI's TweenScale (NGUI 2.x): tweens the transform's local scale.
using UnityEngine;

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate (float factor, bool isFinished)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}

	/// <summary>
	/// Tweens the object from its current local scale to `scale`; zero duration sets it at once.
	/// </summary>
	static public TweenScale Begin (GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
		comp.from = go.transform.localScale;
		comp.to = scale;
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
