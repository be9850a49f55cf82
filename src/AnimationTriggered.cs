/*
 * Restarts the named clip on the Animation in this object's hierarchy.
 */
using UnityEngine;

public class AnimationTriggered : MonoBehaviour {

	void Trigger(string message)
	{
		Animation anim = GetComponentInChildren<Animation>();
		anim.Stop();
		anim.Play(message);
	}

}
