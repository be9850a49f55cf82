/*
 * Handles child legacy particle emitters across explosion, recycling and revival. An explosion
 * detaches the emitters and stops emission so existing particles linger in place. Recycling
 * reattaches and silences them, and revival turns emission back on.
 */
using UnityEngine;

public class LegacyParticleController : MonoBehaviour {
	ParticleEmitter[] detached = new ParticleEmitter[0];

	void OnExploding () {
		ParticleEmitter[] emitters = GetComponentsInChildren<ParticleEmitter>();
		// Stored so that OnRecycling can reattach these emitters after they have left the
		// hierarchy.
		detached = emitters;
		foreach (ParticleEmitter emitter in emitters) {
			emitter.transform.parent = null;
			emitter.emit = false;
		}
	}
	
	void OnRecycling () {
		// The detached emitters come back under this object, so recycling and reviving reach them.
		foreach (ParticleEmitter emitter in detached) {
			emitter.transform.parent = transform;
		}
		ParticleEmitter[] emitters = GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter emitter in emitters) {
			emitter.emit = false;
		}
	}
	
	void OnReviveRecycled () {
		ParticleEmitter[] emitters = GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter emitter in emitters) {
			emitter.emit = true;
		}
	}
}
