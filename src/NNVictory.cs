/*
 * Victory panel. Show plays the panel's intro animation and waits for it plus a pause, then runs a
 * countdown from ten to zero with a sound and a tween on each tick, and finally sends
 * countDownCallbackFunction to countDownCallbackTarget. Hide cancels any pending countdown and
 * plays the animation backwards, disabling the object afterwards.
 */
using UnityEngine;
using System.Collections;

public class NNVictory : NNPanel {
	
	static public NNVictory instance;
	public GameObject childToHide;
	ActiveAnimation aa;
	
	public UITweener countDownTweener;
	public UILabel countDownLabel;
	
	public GameObject countDownCallbackTarget;
	public string countDownCallbackFunction;
	
	public float delayBeforeCountDown = 1.0f;


	new public bool visible {
		get {
			return gameObject.activeInHierarchy && childToHide.activeInHierarchy;
		}
	}
	
	void Awake () {
		countDownLabel.enabled = false;
		instance = this;
		HideNow ();
	}
	
	override public void Show () {
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}
		// Stopping the old coroutines lets Show be called again without two countdowns running at
		// once.
		StopAllCoroutines();
		countDownLabel.text = string.Empty;
		childToHide.SetActive (true);
		aa = ActiveAnimation.Play (animation, AnimationOrTween.Direction.Forward);
		StartCoroutine (DisplayPercentage ());
	}
	
	override public void HideNow () {
		childToHide.SetActive (false);
	}
	
	override public void Hide () {
		StopAllCoroutines ();
		ActiveAnimation.Play (animation, 
			animation.clip.name, 
			AnimationOrTween.Direction.Reverse, 
			AnimationOrTween.EnableCondition.DoNothing, 
			AnimationOrTween.DisableCondition.DisableAfterReverse);
	}
	
	IEnumerator DisplayPercentage () {
		yield return aa;
		// With a 2 s clip and the default delay of 1.0, the countdown starts about 3.5 s later.
		yield return new WaitForSeconds (animation.clip.length + 0.5f);
		yield return new WaitForSeconds (delayBeforeCountDown);
		
		TakeOff ();
		yield break;
	}
	
	void TakeOff () {
		StartCoroutine (StartCountDown (10));
	}
	
	public IEnumerator StartCountDown (int n) {
		AudioSource audio = GetComponent<AudioSource>();
		countDownLabel.enabled = true;
		int i = n;
		
		// i runs from n down to 0 inclusive, so n = 10 gives eleven one-second ticks before the
		// callback.
		while (i >= 0) {
			audio.Play ();
			countDownTweener.Reset();
			countDownTweener.Play (true);
			
			countDownLabel.text = i.ToString ();
			countDownTweener.Play (true);
			//redundant, but i want to be sure  

			yield return new WaitForSeconds (1);
			i--;
		}
		
		if (countDownCallbackTarget) {
			countDownCallbackTarget.SendMessage (countDownCallbackFunction);
		}
		yield break;
	}
	
}
