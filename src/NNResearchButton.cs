/*
 * Shows and hides an animated research button, and Show only opens it when NNManager reports that
 * research is available. Hiding plays the show clip in reverse and then disables the button.
 * newResearch toggles a blinking marker.
 */
using UnityEngine;

public class NNResearchButton : NNPanel {
    public static NNResearchButton instance;

    public bool test = false;
    private bool _test;

    public Animation anim;
    public AnimationClip buttonShow;
    public GameObject childToHide;
    public GameObject blinker;

    void Awake() {
        instance = this;
        HideNow();
    }

    /// <summary>
    /// True only while the object is active and the show clip is still playing.
    /// </summary>
    public bool visible {
        get { return gameObject.activeInHierarchy && anim.IsPlaying(buttonShow.name); }
    }

    public override void Hide() {
        ActiveAnimation.Play(anim, buttonShow.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
    }

    public override void HideNow() {
        childToHide.SetActive(false);
    }

    public override void Show() {
        if (NNManager.instance.researchAvailable) {
            childToHide.SetActive(true);
            ActiveAnimation.Play(anim, buttonShow.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        }
    }

    /// <summary>
    /// Write-only: setting this shows or hides the blinker object.
    /// </summary>
    public bool newResearch {
        set {
            blinker.SetActive(value);
        }
    }
}
