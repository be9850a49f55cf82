/*
 * Sends a pooled legacy particle effect back to the RecycleManager once it has finished. Awake
 * takes over animator autodestruct and records each affected emitter's minimum energy as its wait
 * time. Update waits until every such emitter has passed that time and has no particles left, then
 * recycles. Recycling silences emitters and sounds, while revival clears particles, restarts
 * emission and sounds, and resets the timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class LegacyParticleRecycler : MonoBehaviour {
	ParticleAnimator autoDestructor;
	ParticleEmitter emitter;
	float startTime;
	ParticleEmitter[] emitters;
	AudioSource[] sounds;
	bool activated;
	IDictionary<ParticleEmitter, float> autoDestructors = new Dictionary<ParticleEmitter, float> ();

	void Awake () {
		emitters = GetComponentsInChildren<ParticleEmitter>();
		sounds = GetComponentsInChildren<AudioSource>();
		startTime = NetworkManager.time;
		activated = true;

		ParticleAnimator[] animators = GetComponentsInChildren<ParticleAnimator> ();
		foreach (ParticleAnimator animator in animators) {
			if (animator.autodestruct) {
				// Keyed by emitter, so several animators sharing one emitter produce a single
				// entry.
				autoDestructors[animator.particleEmitter] = animator.particleEmitter.minEnergy;
				// Turned off so Unity does not destroy the object itself, which leaves reuse to
				// the pool.
				animator.autodestruct = false;
			}
		}
	}
	
	void Update () {
		// Effects without an autodestructing animator are never recycled by this component.
		if (activated && autoDestructors.Count > 0) {
			bool done = true;
			foreach (KeyValuePair<ParticleEmitter, float> kv in autoDestructors) {
				float length = kv.Value;
				ParticleEmitter localAutoDestructor = kv.Key;

				if (NetworkManager.time - startTime > length) {
					// An emitter that has already stopped counts as done. With minEnergy 2, an
					// emitter finishes once more than 2 seconds have passed and its particle count
					// is zero.
					if (localAutoDestructor.emit) {
						if (localAutoDestructor.particleCount == 0) {
							localAutoDestructor.emit = false;
						} else {
							done = false;
						}
					}
				} else {
					done = false;
				}
			}

			if (done) {
				// Cleared before recycling, so Update cannot recycle again until revival sets it.
				activated = false;
				Recycle ();
			}
		}
	}
	
	void OnRecycling () {
		foreach (ParticleEmitter emitter in emitters) {
			emitter.emit = false;
		}

		foreach (AudioSource sound in sounds) {
			if (sound) {
				sound.Stop();
				sound.enabled = false;
			}
		}
	}
	
	void OnReviveRecycled () {
		foreach (ParticleEmitter emitter in emitters) {
			emitter.ClearParticles();
			emitter.emit = true;
		}

		startTime = NetworkManager.time;
		activated = true;

		foreach (AudioSource sound in sounds) {
			if (sound) {
				sound.enabled = true;
				if (sound.playOnAwake) {
					sound.Play();
				}
			}
		}
	}
	
	void Recycle () {
		RecycleManager.instance.Recycle (gameObject);
	}
}
