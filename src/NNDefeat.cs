/*
 * Shows and hides a defeat screen by playing the animation on root forward or in reverse, and
 * hides it at once on Awake. The static instance refers to the most recently woken one.
 */
using UnityEngine;

public class NNDefeat : MonoBehaviour 
{
	public static NNDefeat instance;

	public bool test;
	
	public GameObject 		root;
	public GameObject		spider;
	public GameObject		shuttle;

	//------------------------------------------------------------------------------------
	void Awake()
	{
		instance = this;
		HideNow();
	}

	//------------------------------------------------------------------------------------
	public void Setup(bool spiderExploded)
	{
		
	}

	//------------------------------------------------------------------------------------
	public void Show()
	{
		// EnableThenPlay activates root before the clip starts, so Show still works after HideNow.
		ActiveAnimation.Play(root.animation, root.animation.clip.name, AnimationOrTween.Direction.Forward, 
				AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
	}
	
	//------------------------------------------------------------------------------------
	public void Hide()
	{
		// Stops this component's coroutines, and then the reverse clip deactivates root when it
		// finishes.
		StopAllCoroutines();
		ActiveAnimation.Play(root.animation, root.animation.clip.name, AnimationOrTween.Direction.Reverse, 
				AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
	}

	//------------------------------------------------------------------------------------
	public void HideNow()
	{
		// Deactivates root immediately, without animation.
		root.SetActive(false);
	}
}
