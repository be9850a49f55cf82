/*
 * Back-button panel that animates in and out with its root's clip and forwards clicks to
 * backAction. Clicks are dropped while it is hiding and, under gamepad input, while a dialogue is
 * visible.
 */
using UnityEngine;

public class NNBack : NNPanel {
	
	public static NNBack instance;
	
	public GameObject root;

    public delegate void ClickCallback();

    public event ClickCallback backAction;
	
	// Use this for initialization
	void Awake () {
		instance = this;
		HideNow();
	}

    public bool visible
    {
        get { return root.activeInHierarchy; }
    }
	
	public override void Show()
	{
        hiding = false;
		// Plays only when root is inactive, so repeated Show calls don't restart the clip.
		if (!root.activeSelf)
		{
			ActiveAnimation.Play(root.animation, root.animation.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		}
	}
	
    private bool hiding = false;
	public override void Hide()
	{
        // Stays true until the next Show, which blocks clicks during the reverse clip and after
        // it.
        hiding = true;
		if (root.activeSelf)
		{
            ActiveAnimation.Play(root.animation, root.animation.clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		}
	}
	
	public override void HideNow()
	{
		root.SetActive(false);
	}

    public void OnClickBack()
    {
        if (XInput.inputType == XInput.InputType.GAMEPAD && NNDialogue.instance.isVisible)
        {
            return;
        }
        if (!hiding && backAction != null)
        {
            backAction();
        }

    }

    public void ClearCallbacks()
    {
        backAction = null;
    }
}
