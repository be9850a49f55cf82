/*
 * At startup, sets the sibling Animator's playback speed to the configured speed.
 */
using UnityEngine;

public class SetAnimationSpeed : MonoBehaviour {

	public float speed = 0.5f;
	void Start () {
		GetComponent<Animator>().speed = speed;
	}
	
}
