// Stand-in for NGUI's UIButtonTween (NGUI 2.x): plays the tweens on tweenTarget (its own object when null) forward on a click, or as Play says.
using UnityEngine;

public class UIButtonTween : MonoBehaviour
{
	public GameObject tweenTarget;

	void OnClick ()
	{
		if (enabled) Play(true);
	}

	/// <summary>
	/// Plays every tween on the target toward its end (forward) or back to its start.
	/// </summary>
	public void Play (bool forward)
	{
		GameObject go = (tweenTarget != null) ? tweenTarget : gameObject;
		foreach (UITweener tw in go.transform.GetComponents<UITweener>()) tw.Play(forward);
	}
}
