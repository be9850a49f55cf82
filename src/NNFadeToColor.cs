/*
 * Uses a UIButtonColor's press transition as a two-color fade: defaultColor holds the start color,
 * pressed the end color, and OnPress(true) or OnPress(false) tweens toward one of them. After the
 * duration the fade object is hidden if the color it reached is fully transparent, otherwise it
 * stays shown.
 */
using UnityEngine;

public class NNFadeToColor : MonoBehaviour
{
    public static NNFadeToColor instance;

    public UIButtonColor tweener;

    public Color fromColor;
    public Color toColor;
    public float duration = 3;

    public bool test = false;
    private bool _test = false;

    void Awake()
    {
        instance = this;
        Hide();
    }

    void Start()
    {
    }

    /// <summary>
    /// Only stores the values; they reach the tweener the next time FadeIn or FadeOut runs.
    /// </summary>
    public void SetupFade(Color _fromColor, Color _toColor, float _duration)
    {
        fromColor = _fromColor;
        toColor = _toColor;
        duration = _duration;
    }

    void SetupFade()
    {
        tweener.defaultColor = fromColor;
        tweener.pressed = toColor;
        tweener.duration = duration;
    }

    void Show()
    {
        tweener.gameObject.SetActive(true);
    }
    void Hide()
    {
        tweener.gameObject.SetActive(false);
    }

    public void FadeIn()
    {
        // Drops a pending Show or Hide from an earlier fade so it cannot cut this one short.
        CancelInvoke();
        Show();
        SetupFade();
        tweener.OnPress(true);
        // Example: a toColor alpha of 0 and a duration of 3 hide the object 3 s after the fade
        // starts.
        if (toColor.a == 0)
            Invoke("Hide", duration);
        else
            Invoke("Show", duration);
    }

    public void FadeOut()
    {
        CancelInvoke();
        Show();
        SetupFade();
        tweener.OnPress(false);
        if (fromColor.a == 0)
            Invoke("Hide", duration);
        else
            Invoke("Show", duration);
    }
}
