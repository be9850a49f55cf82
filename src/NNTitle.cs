/*
 * Drives the title menu: it shows and hides its root with animation clips and turns each button
 * click into an event. Each OnClick handler raises its event only when there is a subscriber.
 * ClearCallbacks removes all subscribers. Show also moves focus to the play button for keyboard
 * and gamepad navigation.
 */
using UnityEngine;

public class NNTitle : NNPanel {
    public static NNTitle instance;

    // resources/redeem button
    public NNRedeem titleRedeem;

    /// <summary>
    /// Declared but not assigned anywhere in this class.
    /// </summary>
    private GameObject[] children;

    public delegate void ClickCallback();
    public event ClickCallback playAction;
    public event ClickCallback coopAction;
    public event ClickCallback zooAction;
    public event ClickCallback settingsAction;
    public event ClickCallback loginAction;
    public event ClickCallback logoutAction;

    public GameObject root;

    public AnimationClip showClip, hideClip;

    public AudioClip show;
    public AudioClip hide;

    public GameObject playButton;

    void Awake() {
        instance = this;
        HideNow();
    }

    public override void HideNow() {
        root.SetActive(false);
    }

    /// <summary>
    /// Skips the hide animation if the root is already inactive. Otherwise the hide clip runs
    /// forward and disables the root when it ends.
    /// </summary>
    public override void Hide() {
        if (!root.activeSelf)
            return;
        ActiveAnimation.Play(root.animation, hideClip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward);
    }

    /// <summary>
    /// Callers can wait this long, the length of the hide clip, for the title to finish hiding.
    /// </summary>
    public float hideTime {
        get { return hideClip.length; }
    }

    public override void Show() {
        root.SetActive(true);
        ActiveAnimation.Play(root.animation, showClip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        ToggleLogin();

        UICamera.selectedObject = playButton;
    }

    public void OnLogin(string name) {
        ToggleLogin();
    }

    public void OnLogout() {
        ToggleLogin();
    }

    private void ToggleLogin() {
    }

    /// <summary>
    /// Removes the subscribers of all six events, so handlers left by a previous screen no longer
    /// fire.
    /// </summary>
    public void ClearCallbacks() {
        playAction = null;
        coopAction = null;
        zooAction = null;
        settingsAction = null;
        loginAction = null;
        logoutAction = null;
    }

    public void OnClickPlay() {
        if (playAction != null)
            playAction();
    }

    public void OnClickCoop() {
        if (coopAction != null)
            coopAction();
    }

    public void OnClickZoo() {
        if (zooAction != null)
            zooAction();
    }

    public void OnClickSettings() {
        if (settingsAction != null)
            settingsAction();
    }

    public void OnClickLogin() {
        if (loginAction != null)
            loginAction();
    }

    /// <summary>
    /// Updates the local login display through OnLogout before telling the logoutAction
    /// subscribers.
    /// </summary>
    public void OnClickLogout() {
        OnLogout();
        if (logoutAction != null)
            logoutAction();
    }

    public void TweenOut() {
    }
}
