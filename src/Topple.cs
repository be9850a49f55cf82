/*
 * Gives the rigidbody a random horizontal push of five at topplePoint on start and when revived.
 */
using UnityEngine;

public class Topple : MonoBehaviour 
{
	public Transform topplePoint;
	
	void Start () 
	{
		if(!topplePoint)
		{
			topplePoint = transform;
		}
		FallOver();
	}

	void FallOver()
	{
		Vector3 push = Random.onUnitSphere;
		push.y = 0;				
		push = push.normalized * 5;
		
		rigidbody.AddForceAtPosition(push, topplePoint.position);
	}
	
	void OnReviveRecycled()
	{
		FallOver();
	}
}
