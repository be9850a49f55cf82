/*
 * Disables each listed behaviour on Awake and enables them again delay seconds after the
 * OnGateOpen coroutine starts.
 */
using UnityEngine;
using System.Collections;

public class Delayer : MonoBehaviour 
{
	public MonoBehaviour[] monosToDelay;

	public float delay = 3f;

	// Use this for initialization
	void Awake () 
	{
		foreach(MonoBehaviour i in monosToDelay)
		{
			i.enabled = false;
		}
	}
	
	IEnumerator OnGateOpen()
	{
		yield return new WaitForSeconds(delay);
		
		foreach(MonoBehaviour i in monosToDelay)
		{
			i.enabled = true;
		}
	}
}
