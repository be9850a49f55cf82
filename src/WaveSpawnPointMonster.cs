/*
 * Animates a spawn point through its life. It stays hidden at rest and emerges once. It opens and
 * closes with each wave, plays spawns and vanishes after the last wave. Its optional booster stays
 * off until the emerge animation nears its end or a range is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class WaveSpawnPointMonster : MonoBehaviour
{
	internal bool emerged;
	internal Booster booster;	
	internal AnimationQueue animQueue;
	ParticleSystem[] particles;
	internal SoundController sound;
	float startTime;
	
	public void Awake()
	{
		sound = GetComponent<SoundController>();
		animQueue = GetComponent<AnimationQueue>();
		booster = GetComponent<Booster>();
		
		if (booster)
			booster.Disable();
		
		// Posing on the first emerge frame and then stopping holds the hidden pose until Emerge
		// runs.
		animQueue.SampleFirstFrame("emerge");
		animQueue.Stop();
		
		particles = GetComponentsInChildren<ParticleSystem>();
		
		foreach (ParticleSystem p in particles)
			p.enableEmission = false;
	}
	
	public void Emerge()
	{
		if (!emerged)
		{
           	sound.Play("emerge");
			animQueue.Play("emerge", 1f, false);
			emerged = true;
			
			// The booster turns on half a second before the emerge animation ends.
			Invoke ("EnableBooster", animQueue.GetLength("emerge")-0.5f);
		}
	}
	
	public void SetBoosterRange(int range)
	{
		if (booster)
			booster.range = range;
		EnableBooster();
	}
	
	public void EnableBooster()
	{
		if (booster)
			booster.Enable();
	}
	
	public void StartOfWave(int creepRange)
	{
		// Stops a close still pending from the previous wave's EndOfWave.
		StopAllCoroutines();
		
		if (booster)
			booster.range = creepRange;

		sound.Play("open");
		animQueue.Play("open", 1f, false);
		startTime = NetworkManager.time;
		
		foreach (ParticleSystem p in particles)
			p.enableEmission = true;
	}
	
	public void EndOfWave()
	{
		float length = animQueue.GetLength("open");
		
		// Close waits for the open animation to finish, plus one second: with a 3-second open and
		// 1 second elapsed it waits 3 seconds.
		if (NetworkManager.time - startTime < length)
			StartCoroutine(EndOfWaveCoroutine(length - (NetworkManager.time - startTime)+1));
		else
			StartCoroutine(EndOfWaveCoroutine(1));
		
		foreach (ParticleSystem p in particles)
			p.enableEmission = false;
	}
	
	System.Collections.IEnumerator EndOfWaveCoroutine(float time)
	{
		yield return new WaitForSeconds(time);
		
		sound.Play("close");
		animQueue.Play("close", 1f, false);
	}
	
	public void Spawning()
	{
		sound.Play("spawn");
		animQueue.Play("spawn", 1f, false);
	}
	
	public void EndOfAllWaves()
	{
		sound.Play("vanish");
		animQueue.Play("vanish", 1f, false);
		
		// The object is destroyed once the vanish animation has had time to play.
		Destroy(gameObject, animQueue.GetLength("vanish"));
	}
}
