/*
 * Shows and hides an animated settings button, playing its root's default animation clip forward
 * to show it and in reverse to hide it. A click raises settingsAction for whatever subscribers are
 * attached.
 */
using UnityEngine;

public class NNSettingsButton : NNPanel {
    public static NNSettingsButton instance;

    public GameObject root;

    public delegate void ClickCallback();
    public event ClickCallback settingsAction;

    /// <summary>
    /// Tracks the shown state so that Show does not restart the opening animation while the button
    /// is already visible.
    /// </summary>
    private bool visible;

    void Awake() {
        instance = this;
        HideNow();
    }

    public override void HideNow() {
        visible = false;
        root.SetActive(false);
    }

    public override void Hide() {
        visible = false;
        ActiveAnimation.Play(root.animation, root.animation.clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
    }

    public override void Show() {
        if (!visible) {
            visible = true;
            root.SetActive(true);
            ActiveAnimation.Play(root.animation, root.animation.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        }
    }

    /// <summary>
    /// Removes every subscriber at once, so an old screen's handlers cannot fire after a new screen
    /// takes over.
    /// </summary>
    public void ClearCallbacks() {
        settingsAction = null;
    }

    public void OnClickSettings() {
        if (settingsAction != null)
            settingsAction();
    }
}
