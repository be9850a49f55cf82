/*
 * Announces a new species through a static instance: SetSpecies fills the name and picture, and
 * Show activates this object, plays its audio and plays the root's default clip forward, which
 * disables the root when done; Hide and Awake deactivate the root at once.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class NNNewSpecies : MonoBehaviour {

	public static NNNewSpecies instance;

	private bool _test;
	public bool test;
	
	public UITexture creatureImage;

	public UILabel label;

	public GameObject root;

	public AudioSource audio;

	void Awake() {
		instance = this;
		HideNow();
	}
	
	public void SetSpecies(string name, Texture image) {
		label.text = name;
		creatureImage.mainTexture = image;
	}


	public void Show() {
		gameObject.SetActive(true);
		audio.Play();
		root.SetActive(true);
		ActiveAnimation.Play(root.animation, root.animation.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterForward);
	}

	public void Hide() {
		HideNow();
	}

	private void HideNow() {
		root.SetActive(false);
	}
}
