// Stand-in for NGUI's SpringPosition (NGUI 2.x): eases the local position toward a target each frame until it is there.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update ()
	{
		Vector3 pos = Vector3.Lerp(transform.localPosition, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		if ((pos - target).sqrMagnitude < 0.0001f)
		{
			pos = target;
			enabled = false;
		}
		transform.localPosition = pos;
	}

	/// <summary>
	/// Springs the object's local position to pos; a higher strength gets there sooner.
	/// </summary>
	static public SpringPosition Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
