// Stand-in for NGUI's UITweener (NGUI 2.x): base of the tweens; moves a factor 0..1 over `duration` seconds of real time and calls back at the end.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseInOut,
	}

	public delegate void OnFinished (UITweener tween);

	public Method method = Method.Linear;
	public float duration = 1f;

	/// <summary>
	/// Called once the tween reaches its end (either direction).
	/// </summary>
	public OnFinished onFinished;

	/// <summary>
	/// Receives the message named callWhenFinished, with the tween, once the tween reaches its end.
	/// </summary>
	public GameObject eventReceiver;
	public string callWhenFinished;

	float mFactor = 0f;
	bool mForward = true;
	float mLastTime = -1f;

	/// <summary>
	/// Where the tween is, 0 (start) to 1 (end).
	/// </summary>
	public float tweenFactor { get { return mFactor; } }

	// UI tweens run on real time, so they also play while the game is paused (timeScale 0).
	float RealDelta ()
	{
		float now = Time.realtimeSinceStartup;
		float delta = (mLastTime < 0f) ? 0f : now - mLastTime;
		mLastTime = now;
		return delta > 0f ? delta : 0f;
	}

	protected void OnEnable ()
	{
		mLastTime = Time.realtimeSinceStartup;
	}

	protected void Update ()
	{
		float delta = RealDelta();
		float step = (duration > 0f) ? delta / duration : 1f;
		mFactor += mForward ? step : -step;

		if (mForward ? mFactor >= 1f : mFactor <= 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			// Switched off before the callbacks, so a callback may play the tween again.
			enabled = false;
			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	/// <summary>
	/// Applies the tween at the given factor (0..1), shaped by `method`.
	/// </summary>
	public void Sample (float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		if (method == Method.EaseInOut) val = val * val * (3f - 2f * val);
		OnUpdate(val, isFinished);
	}

	/// <summary>
	/// Plays toward the end (forward) or back toward the start, from where the tween is now.
	/// </summary>
	public void Play (bool forward)
	{
		mForward = forward;
		if (!enabled) mLastTime = Time.realtimeSinceStartup;
		enabled = true;
	}

	/// <summary>
	/// Rewinds to the start of the current direction and shows that state.
	/// </summary>
	public void Reset ()
	{
		mFactor = mForward ? 0f : 1f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate (float factor, bool isFinished);

	/// <summary>
	/// Adds (or reuses) a tween of type T on the object and starts it from the beginning, with no callbacks.
	/// </summary>
	static public T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mForward = true;
		comp.onFinished = null;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.mLastTime = Time.realtimeSinceStartup;
		comp.enabled = true;
		return comp;
	}
}
