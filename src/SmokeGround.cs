/*
 * Sets the particle emission rate from a curve of the distance to a tracked object, and stops
 * emission while that object is inactive.
 */
using UnityEngine;

public class SmokeGround : MonoBehaviour {
	
	public AnimationCurve emissionToDistance;
	public GameObject checkDistanceWithThis;
	
	void Update () {
		if(checkDistanceWithThis.activeInHierarchy){
			particleSystem.emissionRate = emissionToDistance.Evaluate(Vector3.Distance(checkDistanceWithThis.transform.position, transform.position));
		}else{
			particleSystem.emissionRate = 0;
		}
	}
}
