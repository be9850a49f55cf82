/*
 * Shows a star count in a label, and hides its animated object by playing the show clip in
 * reverse.
 */
using UnityEngine;

public class NNStars : NNPanel {
    public static NNStars instance;

    public UILabel stars;

    public GameObject storeButton;

    public Animation anim;
    public AnimationClip show;

    /// <summary>
    /// Starting at -1 makes the first SetResources call update the label for any amount other than
    /// -1.
    /// </summary>
    private int _amount = -1;

    void Awake() {
        instance = this;
        HideNow();
    }

    public override void Hide() {
		// The reverse clip is played only if the object is active. This leaves an already hidden
		// panel alone.
		if( anim.gameObject.activeSelf ) {
	        ActiveAnimation.Play(anim, show.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		}
    }

    public override void HideNow() {
        anim.gameObject.SetActive(false);
    }

    public override void Show() {
    }

    public void SetResources(int amount) {
        if (amount != _amount) {
            _amount = amount;
            stars.text = _amount.ToString();
        }
    }
}
