/*
 * Plays the "explode" sound from a SoundController on the same object on first start and again
 * each time the object is revived from recycling.
 */
using UnityEngine;

public class ExplosionSound : MonoBehaviour
{
	private SoundController sound;

	private void Start()
	{
		sound = GetComponent<SoundController>();
		Explode();
	}

	private void OnReviveRecycled()
	{
		Explode();
	}

	private void Explode()
	{
		if ((bool)sound)
		{
			sound.Play("explode");
		}
	}
}
