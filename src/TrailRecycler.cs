/*
 * When recycled, waits the trail's lifetime so it fades before deactivating; reviving cancels that
 * pending deactivation.
 */
using UnityEngine;
using System.Collections;

public class TrailRecycler : MonoBehaviour 
{
	TrailRenderer trail;
	
	void Start () 
	{
		trail = GetComponent<TrailRenderer>();
	}
	
	void OnRecycling()
	{
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(DisableTrail());
		}
	}
	
	void OnReviveRecycled()
	{
		StopAllCoroutines();
	}
	
	IEnumerator DisableTrail()
	{
		yield return new WaitForSeconds(trail.time);
		gameObject.SetActive(false);
	}
}
