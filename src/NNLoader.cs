/*
 * Loading overlay reached through a static instance: Awake hides its child at once, Show enables
 * it and plays the up clip forward, Hide plays the down clip and disables it afterwards, and
 * DisplayProgress sets the bar's fill.
 */
using UnityEngine;

public class NNLoader : MonoBehaviour {
	
	public static NNLoader instance;

	public bool test;

	public Animation anim;

	public AnimationClip up;
	public AnimationClip down;

	public GameObject childToHide;
	
	public UISprite blissProgressBar;

	void Awake() {
		instance = this;
		HideNow();
	}
	
	public void Show() {
		childToHide.SetActive(true);
		ActiveAnimation.Play(anim, up.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable).Reset();
	}
	
	public void DisplayProgress(float f) {
		blissProgressBar.fillAmount = f;
	}
	
	public void Hide() {
		// Does nothing when the child is already inactive or no default clip is set.
		if (childToHide.activeInHierarchy && anim && anim.clip) {
			ActiveAnimation a = ActiveAnimation.Play(anim, down.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward);
			if (a) {
				a.Reset();
			}
		}
	}

	public float hideTime {
		get {
			return down.length;
		}
	}

	public void HideNow() {
		childToHide.SetActive(false);
	}
}
