/*
 * Shows a photo texture with a white flash and a sound, and later flashes again and hides it.
 * TakePhoto opens the photo, and Transition closes it after duration seconds. Both use Flashing,
 * which fades the overlay to opaque white and back, taking two flashDuration steps. havePhoto lets
 * Show bring the photo back only while one is pending.
 */
using UnityEngine;
using System.Collections;

public class NNSnapshot : NNPanel {
    public static NNSnapshot instance;

    internal float duration = 1.0f;
    public UITexture photo;
    public UISprite overlay;
    public GameObject root;

    private bool havePhoto = false;

    private Quaternion photoStartRotation;
    private Vector3 photoStartPosition;

    public Transform afterGame;

    private Transform targetTransform;

    private float flashDuration = 0.1f;

    void Awake() {
        instance = this;
        root.SetActive(false);
    }

    public void TakePhoto(Texture laPhoto) {
        havePhoto = true;

        root.SetActive(true);
        StartCoroutine(TakingPhoto(laPhoto));
    }

    private IEnumerator TakingPhoto(Texture laPhoto) {
        photo.mainTexture = laPhoto;

        yield return StartCoroutine(Flashing());

        // The sound plays only after the flash has finished, and the overlay is turned off so the
        // photo shows through.
        audio.Play();

        overlay.gameObject.SetActive(false);

        yield return new WaitForSeconds(1f);
    }

    public void Transition(Transform target) {
        StartCoroutine(DoTransition(target));
    }

    private IEnumerator DoTransition(Transform target) {
        yield return new WaitForSeconds(duration);

        // Yielding the flash through StartCoroutine makes Unity run it nested before continuing.
        yield return StartCoroutine(Flashing());

        root.SetActive(false);

        havePhoto = false;
    }

    /// <summary>
    /// With a flashDuration of 0.1, the overlay reaches full white after 0.1 seconds and is clear
    /// again after 0.2 seconds.
    /// </summary>
    private IEnumerator Flashing() {
        overlay.gameObject.SetActive(true);

        TweenColor.Begin(overlay.gameObject, flashDuration, new Color(1f, 1f, 1f, 1.0f));

        yield return new WaitForSeconds(flashDuration);

        TweenColor.Begin(overlay.gameObject, flashDuration, new Color(1f, 1f, 1f, 0f));

        yield return new WaitForSeconds(flashDuration);
    }

    /// <summary>
    /// Stops any flash or transition still running before hiding, so it cannot reactivate parts of
    /// the panel afterwards.
    /// </summary>
    public override void Hide() {
        if (root.activeInHierarchy) {
            StopAllCoroutines();
            
            root.SetActive(false);
        }
    }

    public override void Show() {
        if (havePhoto) {
            root.SetActive(true);
        }
    }

    public override void HideNow() {
        root.SetActive(false);
    }
}
