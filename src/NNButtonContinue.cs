/*
 * Singleton continue button that takes its color and text at Start, animates in and out, and
 * raises continueAction on click. Show makes it the selected NGUI object.
 */
using UnityEngine;
using System;

public class NNButtonContinue : MonoBehaviour {


    public static NNButtonContinue instance;

    public GameObject childToHide;
    public UISprite buttonBG;
    public Color color;
    public ButtonEventCallBack button;
    public UILabel label;
    public string text;

    public bool test = false;
    private bool _test = false;

    public Animation anim;

    public delegate void ClickCallback();
    public event ClickCallback continueAction;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        buttonBG.color = color;
        label.text = text;
        HideNow();
    }

    public void Show()
    {
        // Activates the button itself if needed before its child, so the clip can play.
        if (gameObject.activeInHierarchy == false)
        {
            NGUITools.SetActive(gameObject, true);
        }
        childToHide.SetActive(true);
        ActiveAnimation.Play(
                    anim,
                    anim.clip.name,
                    AnimationOrTween.Direction.Forward,
                    AnimationOrTween.EnableCondition.EnableThenPlay,
                    AnimationOrTween.DisableCondition.DoNotDisable);
        UICamera.selectedObject = gameObject;
    }

    public void Hide()
    {
        // The reverse clip disables the animated object once it finishes.
        ActiveAnimation.Play(
                    anim,
                    anim.clip.name,
                    AnimationOrTween.Direction.Reverse,
                    AnimationOrTween.EnableCondition.DoNothing,
                    AnimationOrTween.DisableCondition.DisableAfterReverse);
    }

    void HideNow()
    {
        childToHide.SetActive(false);
    }

    public void OnClickContinue()
    {
        // The callback runs before the hide clip starts.
        if (continueAction != null)
        {
            continueAction();
        }
        Hide();
    }
}
