/*
 * Each frame, sets light range to particle start speed times ratio.
 */
using UnityEngine;

public class ShurikenToLight : MonoBehaviour
{
	public ParticleSystem system;
	public float ratio = 1;
	
	void Update()
	{
		light.range = system.startSpeed * ratio;
	}
}
