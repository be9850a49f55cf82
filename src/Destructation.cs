/*
 * Destroys the whole rigidbody object of anything that enters this trigger.
 */
using UnityEngine;

public class Destructation : MonoBehaviour {
	void OnTriggerEnter(Collider c)
	{
		Destroy(c.attachedRigidbody.gameObject);
	}
}
