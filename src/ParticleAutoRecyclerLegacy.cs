/*
 * Returns legacy particle effects to the RecycleManager pool once their emitters are finished.
 * Start takes over each animator's auto-destruct: it records the emitter's minEnergy as a minimum
 * lifetime and turns auto-destruct off. Update recycles the object once every recorded emitter is
 * spent. Recycle, explode and revive messages stop emitters and audio or restart them, and reset
 * the timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Legacy/old unity3d runtime animated particle system
/// </summary>
public class ParticleAutoRecyclerLegacy : MonoBehaviour
{
	ParticleAnimator autoDestructor;
	ParticleEmitter emitter;
	float startTime;

	/// <summary>
	/// Keyed by emitter, with the minimum lifetime in seconds measured from startTime.
	/// </summary>
	private IDictionary<ParticleEmitter,float> autoDestructors = new Dictionary<ParticleEmitter,float>();
	
	private ParticleEmitter[] emitters;
	private AudioSource[] sounds;

	private bool activated = false;
	
	void Start () {
		emitters = GetComponentsInChildren<ParticleEmitter>();
		sounds = GetComponentsInChildren<AudioSource>();
		
		startTime = NetworkManager.time;
		
		activated = true;
		
		ParticleAnimator[] animators = GetComponentsInChildren<ParticleAnimator>();
		foreach (ParticleAnimator animator in animators)
		{
			
			if (animator.autodestruct)
			{
				autoDestructors [animator.particleEmitter] = animator.particleEmitter.minEnergy;
				// Turned off so the animator does not destroy the object, leaving the pool to
				// reuse it.
				animator.autodestruct = false;
			}
			
		}
	}
	
	void Update() {
		// With no auto-destruct animators the dictionary is empty and the object never recycles
		// itself.
		if (activated && autoDestructors.Count > 0)
		{
			bool recycle = true;
			
			foreach (KeyValuePair<ParticleEmitter,float> kvp in autoDestructors)
			{
				float minLifetime = kvp.Value;
				ParticleEmitter particleEmitter = kvp.Key;
				
				// An emitter blocks recycling until its minimum lifetime has passed and, if still
				// emitting, until it has no particles. With minEnergy 2 and 2.5 seconds gone, a
				// zero count turns emission off.
				if( NetworkManager.time - startTime > minLifetime ) {
					if( particleEmitter.emit ) {
						if( particleEmitter.particleCount == 0 ) {
							particleEmitter.emit = false;
						} else {
							recycle = false;
						}
					}
				} else {
					recycle = false;
				}
			}
			
			if (recycle)
			{
				// Cleared first so later frames do not recycle the object again.
				activated = false;
				Recycle();
			}
		}
	}
	
	
	void OnExploding() {
		foreach (ParticleEmitter emitter in emitters)
		{
			emitter.transform.parent = null;
			emitter.emit = false;
		}

		if( audio ) {
			audio.Stop();
		}

		// Emitters are detached to finish on their own, and the object is parked far below the
		// scene.
		transform.position = Vector3.up * -1000;
	}
	
	void OnRecycling() {
		foreach (ParticleEmitter emitter in emitters)
		{
			emitter.emit = false;
		}
		if( audio ) {
			audio.Stop();
			audio.enabled = false;
		}
	}
	
	void OnReviveRecycled() {
		foreach (ParticleEmitter emitter in emitters)
		{
			emitter.ClearParticles();
			emitter.emit = true;
		}
		
		// Restarting the timer and the flag lets Update track this new use.
		startTime = NetworkManager.time;
		activated = true;
		
		foreach( AudioSource sound in sounds ) {
			if( sound ) {
				sound.enabled = true;
				// Only sounds set to play on awake are restarted.
				if (sound.playOnAwake) {
					sound.Play();
				}
			}
		}
	}
	
	void Recycle ()
	{
		RecycleManager.instance.Recycle(gameObject);
	}
	
	
}
