/*
 * Deactivates its own game object when Start runs.
 */
using UnityEngine;

public class DisableOnStart : MonoBehaviour
{
	void Start ()
	{
		gameObject.SetActive(false);
	}
}
