/*
 * Each LateUpdate, turns this object toward a point that follows the target through SmoothDamp,
 * with dampen as the smoothing time. Outside play mode, it draws a gizmo line to the target.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookAt : MonoBehaviour {
	public Transform target;
	public float dampen;
	
	private Vector3 currentLookPosition;
	private Vector3 currentVelocity;
	
	void LateUpdate () {
		if(target)
		{
			Vector3 targetPosition = Vector3.SmoothDamp(currentLookPosition, target.position,  ref currentVelocity, dampen );
			transform.LookAt( targetPosition );
			currentLookPosition = targetPosition;
		}
	}
	
	void OnDrawGizmos()
	{
		if(target && !Application.isPlaying)
		{
			Gizmos.DrawLine(transform.position, target.position);
		}
	}
}
