/*
 * Moves a single marker to a point and shows its move, attack or action renderer with that
 * animation, hiding all three once the clip's length has passed. The renderers start hidden in
 * Awake, and each show call replaces whichever marker was showing.
 */
using UnityEngine;
using System.Collections;

public class Highlight : MonoBehaviour {
	public Renderer move;
	public Renderer attack;
	public Renderer action;
	
	private static Highlight _instance;
	public static Highlight instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(Highlight)) as Highlight;
			}
			
			return _instance;
		}
	}
	
	public void Awake () {
		_instance = this;

		move.enabled = false;
		attack.enabled = false;
		action.enabled = false;
	}
	
	public void Move (Vector3 point) {
		// Cancels the previous call's pending DoHide; otherwise an older timer could hide the new
		// marker before its clip finishes.
		StopAllCoroutines();
		transform.position = point;
		move.enabled = true;
		move.animation.Play();
		attack.enabled = false;
		action.enabled = false;
		
		StartCoroutine(DoHide(move.animation.clip.length));
	}
	
	public void Attack (Vector3 point) {
		StopAllCoroutines();
		transform.position = point;
		attack.enabled = true;
		attack.animation.Play();
		move.enabled = false;
		action.enabled = false;
		
		StartCoroutine(DoHide(attack.animation.clip.length));
	}
	
	public void Action (Vector3 point) {
		StopAllCoroutines();
		transform.position = point;
		action.enabled = true;
		action.animation.Play();
		attack.enabled = false;
		move.enabled = false;
		
		StartCoroutine(DoHide(action.animation.clip.length));
	}
	
	public IEnumerator DoHide (float length) {
		yield return new WaitForSeconds(length);
		
		Hide();
	}
	
	public void Hide () {
		action.enabled = false;
		attack.enabled = false;
		move.enabled = false;
	}
}
