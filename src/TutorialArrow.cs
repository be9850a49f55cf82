/*
 * Guides the local player toward target. A pulsing arrow sits 2 units from the player in the
 * target's direction and is dropped onto the surface beneath it, and it is hidden within 5 units.
 * A circle marks the target and pulses in size with the arrow's alpha.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{

	private static TutorialArrow _instance;

	/// <summary>
	/// Finds the scene instance the first time it is needed and caches it.
	/// </summary>
	public static TutorialArrow instance
	{
		get
		{
			if (!_instance)
			{
				_instance = FindObjectOfType(typeof(TutorialArrow)) as TutorialArrow;
			}
			return _instance;
		}
	}

	public Renderer geometry;
	public Transform targetCircle;
	public Transform target;
	public Transform arrow;

	float displayDistance = 2;
	float minDistance = 5;

	public void Enable()
	{
		gameObject.SetActive(true);
	}

	public void Disable()
	{
		gameObject.SetActive(false);
	}

	void LateUpdate()
	{
		if (target)
		{
			Vector3 pos = target.position - Player.me.transform.position;
			Color c = geometry.material.GetColor("_TintColor");
			// Alpha swings between 0.2 and 0.6 with a 2-second period, for example 0.6 at time
			// 0.5.
			c.a = 0.4f + 0.2f * Mathf.Sin(NetworkManager.time * Mathf.PI);
			if (pos.magnitude > minDistance)
			{
				Vector3 arrowpos = Player.me.transform.position + pos.normalized * displayDistance;
				arrowpos.y = target.position.y + 0.1f;
				arrow.position = arrowpos;
				RaycastHit hit;
				// Casts straight down from 10 units above the arrow and lifts the arrow 0.8 above
				// the first hit.
				if (Physics.Raycast(arrow.position + Vector3.up * 10, Vector3.up * -10, out hit))
				{
					arrow.position = hit.point + Vector3.up * 0.8f;
				}
				Vector3 lookat = target.position;
				arrow.LookAt(lookat);
				geometry.enabled = true;
				geometry.material.SetColor("_TintColor", c);
			}
			else
			{
				geometry.enabled = false;
			}
			targetCircle.transform.position = target.position + Vector3.up * 0.1f;
			// The circle's scale follows the alpha: 8 × (0.5 + a) ranges from 5.6 to 8.8.
			float scale = 8 * (0.5f + c.a);
			targetCircle.transform.localScale = scale * Vector3.one;
		}
	}
}
