// Stand-in for NGUI's ActiveAnimation (NGUI 2.x): plays one clip of a UnityEngine.Animation forward or in reverse on real time, then calls back and applies its DisableCondition.
using AnimationOrTween;
using UnityEngine;

public class ActiveAnimation : MonoBehaviour
{
	public delegate void OnFinished (ActiveAnimation anim);

	/// <summary>
	/// Called once the clip has run to its end in the played direction.
	/// </summary>
	public OnFinished onFinished;

	/// <summary>
	/// Receives the message named callWhenFinished, with this component, once the clip has run.
	/// </summary>
	public GameObject eventReceiver;
	public string callWhenFinished;

	Animation mAnim;
	string mClip;
	float mLength = 0f;
	float mTime = 0f;
	float mSpeed = 1f;
	Direction mDirection = Direction.Forward;
	DisableCondition mDisable = DisableCondition.DoNotDisable;
	bool mRunning = false;
	float mLastTime = -1f;

	void OnEnable ()
	{
		mLastTime = Time.realtimeSinceStartup;
	}

	void Update ()
	{
		if (!mRunning)
		{
			enabled = false;
			return;
		}

		float now = Time.realtimeSinceStartup;
		float delta = (mLastTime < 0f) ? 0f : Mathf.Max(0f, now - mLastTime);
		mLastTime = now;

		delta *= mSpeed;
		mTime += (mDirection == Direction.Forward) ? delta : -delta;
		bool done = (mDirection == Direction.Forward) ? mTime >= mLength : mTime <= 0f;
		mTime = Mathf.Clamp(mTime, 0f, mLength);
		Apply();
		if (!done) return;

		mRunning = false;
		enabled = false;
		if (mAnim != null && !string.IsNullOrEmpty(mClip))
		{
			AnimationState state = mAnim[mClip];
			if (state != null) state.speed = mSpeed;
		}
		if (onFinished != null) onFinished(this);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);

		if ((mDisable == DisableCondition.DisableAfterForward && mDirection == Direction.Forward) ||
			(mDisable == DisableCondition.DisableAfterReverse && mDirection == Direction.Reverse))
			NGUITools.SetActive(gameObject, false);
	}

	// Puts the clip's state at the current time and samples it.
	void Apply ()
	{
		if (mAnim == null || string.IsNullOrEmpty(mClip)) return;
		AnimationState state = mAnim[mClip];
		if (state == null) return;
		state.time = mTime;
		mAnim.Sample();
	}

	void Play (string clipName, Direction dir)
	{
		if (string.IsNullOrEmpty(clipName)) clipName = (mAnim.clip != null) ? mAnim.clip.name : null;

		AnimationState state = string.IsNullOrEmpty(clipName) ? null : mAnim[clipName];
		float length = (state != null) ? state.length : 0f;

		// The same clip still running turns around where it is; anything else starts from the
		// beginning of the played direction.
		if (!mRunning || clipName != mClip)
			mTime = (dir == Direction.Forward) ? 0f : length;

		mClip = clipName;
		mLength = length;
		mDirection = dir;
		mRunning = true;
		if (state != null)
		{
			// The clip's own state runs the same way (speed negative in reverse), from the same time.
			mSpeed = Mathf.Abs(state.speed);
			if (mSpeed == 0f) mSpeed = 1f;
			state.speed = (dir == Direction.Forward) ? mSpeed : -mSpeed;
			state.time = mTime;
			mAnim.Play(clipName);
		}
		Apply();
		mLastTime = Time.realtimeSinceStartup;
		enabled = true;
	}

	/// <summary>
	/// Rewinds the clip to the start of the played direction and keeps it playing.
	/// </summary>
	public void Reset ()
	{
		mTime = (mDirection == Direction.Forward) ? 0f : mLength;
		Apply();
	}

	/// <summary>
	/// Plays the animation's default clip in the given direction.
	/// </summary>
	static public ActiveAnimation Play (Animation anim, Direction playDirection)
	{
		return Play(anim, null, playDirection, EnableCondition.DoNothing, DisableCondition.DoNotDisable);
	}

	/// <summary>
	/// Plays the named clip (the default clip when null) in the given direction. An inactive object
	/// is switched on first with EnableThenPlay, otherwise nothing plays and null is returned.
	/// </summary>
	static public ActiveAnimation Play (Animation anim, string clipName, Direction playDirection,
		EnableCondition enableBeforePlay, DisableCondition disableCondition)
	{
		if (anim == null) return null;
		if (!anim.gameObject.activeInHierarchy)
		{
			if (enableBeforePlay != EnableCondition.EnableThenPlay) return null;
			NGUITools.SetActive(anim.gameObject, true);
		}

		ActiveAnimation aa = anim.GetComponent<ActiveAnimation>();
		if (aa == null) aa = anim.gameObject.AddComponent<ActiveAnimation>();
		aa.mAnim = anim;
		aa.mDisable = disableCondition;
		aa.onFinished = null;
		aa.eventReceiver = null;
		aa.callWhenFinished = null;
		aa.Play(clipName, playDirection);
		return aa;
	}
}
