/*
 * Keeps the object pointed along the world-space direction held in vector, every frame.
 */
using UnityEngine;

public class FaceVector : MonoBehaviour
{
	public Vector3 vector;

	private void Update()
	{
		transform.LookAt(transform.position + vector);
	}
}
