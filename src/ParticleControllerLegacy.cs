using UnityEngine;

/// <summary>
/// Legacy/old unity3d runtime animated particle system
/// </summary>
public class ParticleControllerLegacy : MonoBehaviour
{
	void OnExploding() {
		foreach (var emitter in GetComponentsInChildren<ParticleEmitter>())
		{
			// Emitters are detached, so their remaining particles can finish after the parent
			// goes.
			emitter.transform.parent = null;
			emitter.emit = false;
		}
	}

	void OnRecycling() {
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
