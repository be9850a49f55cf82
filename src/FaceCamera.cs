/*
 * Turns the object toward the main camera every late update, but only while its renderer is
 * visible, or always when it has no renderer.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	private Camera cam;

	private bool vis;

	private void Awake()
	{
		if (!renderer)
		{
			vis = true;
		}

		cam = Camera.main;
	}

	private void LateUpdate()
	{
		if (vis || renderer.isVisible)
		{
			// Camera.main is fetched again while missing, for example when no main camera existed
			// at Awake.
			if (!cam)
			{
				cam = Camera.main;
			}

			if ((bool)cam)
			{
				transform.LookAt(cam.transform);
			}
		}
	}
}
