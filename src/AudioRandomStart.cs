/*
 * Starts the attached audio clip at a random sample offset, then raises its volume linearly from
 * zero back to its configured level over fadeInTime seconds.
 */
using UnityEngine;
using System.Collections;

public class AudioRandomStart : MonoBehaviour {

	public float fadeInTime = 2;
	
	IEnumerator Start () {

		audio.timeSamples = (int)(Random.value * audio.clip.samples);

		float timer = Time.time+fadeInTime;
		float initialVolume = audio.volume;
		
		while(Time.time<timer)
		{
			audio.volume = Mathf.Lerp(0,initialVolume,1f-(timer - Time.time)/fadeInTime);
			yield return null;
		}
		
		audio.volume = initialVolume;	
	}
}
