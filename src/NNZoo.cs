/*
 * Info panel showing a name and a description, animated in and out with anim. Its close, next and
 * previous buttons raise events that callers subscribe to, and ClearCallbacks drops every
 * subscriber at once.
 */
using UnityEngine;

public class NNZoo : NNPanel {
	
	public static NNZoo instance;
	
	public GameObject childToHide;
	
	public UILabel nameOfThing;
	public UILabel description;

	public bool test;
	bool _test;
	
	public Animation anim;


	new public bool visible {
		get {
			return gameObject.activeInHierarchy && instance.childToHide.activeInHierarchy;
		}
	}

	public delegate void ClickCallback ();
	
	public event ClickCallback closeAction;
	public event ClickCallback nextAction;
	public event ClickCallback previousAction;
	

	void Awake () {

		instance = this;
		HideNow ();
	}

	override public void Show () {
		childToHide.SetActive (true);
		ActiveAnimation.Play(anim, anim.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
	}
	
	override public void Hide () {  
		ActiveAnimation.Play(anim, anim.clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
	}
	
	override public void HideNow () {
		childToHide.SetActive (false);
	}
	
	public void SetDescription (string _name, string _description) {
		nameOfThing.text = _name;
		// SendMessage calls Reset on each component of the label's GameObject that has one, for
		// example restarting NNTypewriterRegen's typing, and Unity logs an error if no component
		// has it.
		nameOfThing.SendMessage ("Reset");
		description.text = _description;
		description.SendMessage ("Reset");
	}

	public void ClearCallbacks () {
		closeAction = null;
		nextAction = null;
		previousAction = null;
	}
	
	
	public void OnClickClose () {
		
		// The panel starts hiding before closeAction runs, so a handler that reopens it calls Show
		// after the reverse animation has begun.
		Hide ();
		
		if (closeAction != null) {
			closeAction ();	
		}
		
	}
	
	public void OnClickNext () {
		if (nextAction != null) {
			nextAction ();	
		}
	}
	
	public void OnClickPrevious () {
		if (previousAction != null) {
			previousAction ();	
		}
	}
	
}
