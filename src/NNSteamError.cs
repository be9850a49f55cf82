/*
 * Turns this object on or off as a simple error panel, which starts hidden.
 */
using UnityEngine;

public class NNSteamError : NNPanel {
    void Awake() {
        HideNow();
    }

    public override void Show() {
        gameObject.SetActive(true);
    }

    public override void Hide() {
        gameObject.SetActive(false);
    }

    public override void HideNow() {
        gameObject.SetActive(false);
    }
}
