/*
 * Sets the named trigger on the Animator in this object's hierarchy.
 */
using UnityEngine;

public class AnimatorTriggered : MonoBehaviour {

	void Trigger(string message)
	{
		Animator anim = GetComponentInChildren<Animator>();
		anim.SetTrigger(message);
	}
}
