/*
 * Panel shown and hidden by activating its own object; it deactivates itself at Start, so it
 * begins hidden.
 */
using UnityEngine;

public class NNBlood : NNPanel
{

    void Start()
    {
        gameObject.SetActive(false);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }

    public override void Show()
    {
        gameObject.SetActive(true);
    }

    public override void HideNow()
    {
        gameObject.SetActive(false);
    }

}
