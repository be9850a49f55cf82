/*
 * Shows its root one second after Show is called. Show starts the PlayAnimation coroutine by name,
 * which waits, activates root and plays its clip forward. Hide cancels any pending show and plays
 * the clip in reverse, deactivating root when it ends.
 */
using UnityEngine;
using System.Collections;

public class NNSelnevan : NNPanel {

	public static NNSelnevan instance;
    public bool test = false;
    private bool _test = false;
	
    public GameObject root;
	
	private ActiveAnimation aa;
	
	public TweenAlpha tweenFade;

	void Awake()
	{
		instance = this;
		// Starts hidden.
		HideNow();
	}

    public override void Show()
    {
        // Started by name so that StopCoroutine("PlayAnimation") in Hide can cancel it during the
        // delay.
        StartCoroutine("PlayAnimation", true);
    }

    private IEnumerator PlayAnimation(bool b)
    {
        if (b)
        {
            yield return new WaitForSeconds(1f);

            root.SetActive(true);
            ActiveAnimation.Play(root.animation, root.animation.clip.name,
                AnimationOrTween.Direction.Forward,
                AnimationOrTween.EnableCondition.EnableThenPlay,
                AnimationOrTween.DisableCondition.DoNotDisable);
        }
        else
        {
            ActiveAnimation.Play(root.animation, root.animation.clip.name,
                AnimationOrTween.Direction.Reverse,
                AnimationOrTween.EnableCondition.DoNothing,
                AnimationOrTween.DisableCondition.DisableAfterReverse);
        }
        yield return null;
    }
    public override void Hide()
    {
        // Without this stop, a Hide within the first second would be followed by the delayed show.
        StopCoroutine("PlayAnimation");
        StartCoroutine(PlayAnimation(false));
    }
    public override void HideNow()
    {
        root.SetActive(false);
    }
}
