using UnityEngine;

/// <summary>
/// Legacy/old unity3d runtime animated particle system
/// </summary>
public class ParticleControllerLegacy : MonoBehaviour
{
	ParticleEmitter[] detached = new ParticleEmitter[0];

	void OnExploding() {
		detached = GetComponentsInChildren<ParticleEmitter>();
		foreach (var emitter in detached)
		{
			// Emitters are detached, so their remaining particles can finish after the parent
			// goes.
			emitter.transform.parent = null;
			emitter.emit = false;
		}
	}

	void OnRecycling() {
		// The detached emitters come back under this object, so recycling and reviving reach them.
		foreach (var emitter in detached) {
			emitter.transform.parent = transform;
		}
		foreach( var emitter in GetComponentsInChildren<ParticleEmitter>( ) ) {
			emitter.emit = false;
		}
	}

	void OnReviveRecycled() {
		foreach (var emitter in GetComponentsInChildren<ParticleEmitter>())
		{
			emitter.emit = true;
		}
	}
}
