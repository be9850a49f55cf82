/*
 * Meteor alert reached through a static instance: Show activates this object, plays its audio and
 * plays the root's default clip forward, which disables the root when finished; Hide and Awake
 * deactivate the root at once.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class NNMeteor : MonoBehaviour {
	
	public static NNMeteor instance;
	
	private bool _test;
	public bool test;
		

	public GameObject root;

	public AudioSource audio;
	
	void Awake() {
		instance = this;
		HideNow();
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
