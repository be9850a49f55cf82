/*
 * Logs how much game time a WaitForSeconds of delay seconds actually took.
 */
using UnityEngine;
using System.Collections;

public class TestCoroutineBug : MonoBehaviour 
{
	public float delay = 5;
	
	void Start () 
	{
		StartCoroutine(SomeCoroutine());
	}
	
	IEnumerator SomeCoroutine()
	{	
		float timer = Time.time;
		yield return new WaitForSeconds(delay);
		Debug.Log("delay : " + delay +" yield : "+(Time.time - timer));
	}
}
