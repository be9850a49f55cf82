/*
 * Points the object along its rigidbody's velocity each frame and leaves the rotation unchanged
 * while it is at rest.
 */
using UnityEngine;

public class FaceDirection : MonoBehaviour
{
	private void Update()
	{
		if ((bool)rigidbody)
		{
			if (rigidbody.velocity.magnitude > 0f)
			{
				transform.LookAt(transform.position + rigidbody.velocity);
			}
		}
	}
}
