/*
 * Recycles its object once the longest-running particle system, or a SpewResources on the same
 * object, should be done. Awake computes the lifetime, Start and each revive schedule Recycle
 * after it, and OnRecycling parks and deactivates the systems until OnReviveRecycled restarts
 * them.
 */
using UnityEngine;

public class ParticleCleanup : MonoBehaviour {

	ParticleSystem[] systems;
	SpewResources spewer;

	float lifeTime = 0;

	void Awake() {
		spewer = GetComponent<SpewResources>();

		systems = GetComponentsInChildren<ParticleSystem>();
		foreach( ParticleSystem system in systems ) {
			// A system with duration 2, startLifetime 1.5 and startDelay 0.5 needs 4 seconds.
			float l = system.duration + system.startLifetime + system.startDelay;
			if( l > lifeTime ) {
				lifeTime = l;
			}
		}

		if (spewer) {
			float l = spewer.GetDuration();
			// A negative duration means the spewer repeats; Unity does not call Start on a
			// disabled component, so no recycle is scheduled.
			if( l < 0 ) {
				Debug.LogError( name + " Has a particle cleanup but also a spew resources that repeats..." );
				enabled = false;
			}
			if (l > lifeTime) {
				lifeTime = l;
			}
		}
	}

	void Start () {
		// A lifetime of zero schedules the recycle almost at once.
		Invoke( "Recycle", lifeTime );
	}

	void Recycle() {
		RecycleManager.instance.Recycle( gameObject );
	}

	// Always called by RecycleManager - Use this for hiding objects
	void OnRecycling() {
		transform.parent = null;
		// Moved far below the scene while pooled.
		transform.position = Vector3.up * -1000f;
		foreach( ParticleSystem system in systems ) {
			system.enableEmission = false;
			system.gameObject.SetActive( false );
		}
	}

	// Called ONLY if the object is revived - Use this for starting the object again 
	void OnReviveRecycled() {
		Invoke( "Recycle", lifeTime );
		
		foreach( ParticleSystem system in systems ) {
			system.enableEmission = true;
			system.gameObject.SetActive( true );
			// Clear removes leftover particles before the systems play again.
			system.Clear();
			system.Play();
		}
	}
}
