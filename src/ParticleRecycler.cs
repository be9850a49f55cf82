/*
 * Winds down particle effects on recycling: OnRecycling stops emission, then a coroutine
 * deactivates the particle objects after cleanupTime seconds so live particles can finish;
 * OnReviveRecycled cancels that coroutine and restores them.
 */
using UnityEngine;
using System.Collections;

public class ParticleRecycler : MonoBehaviour {
	public float cleanupTime = 3f;

	public void OnRecycling() {
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in particles) {
			p.enableEmission = false;
		}

		if (gameObject.activeInHierarchy) {
			StartCoroutine(CleanUp());
		}
	}
	
	IEnumerator CleanUp() {
		yield return new WaitForSeconds(cleanupTime);
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in particles) {
			p.gameObject.SetActive(false);
		}
	}
	
	void OnReviveRecycled() {
		StopAllCoroutines();

		// The true argument includes inactive children, which CleanUp switched off.
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>(true);
		foreach (ParticleSystem p in particles) {
			p.enableEmission = true;
			p.Clear();
			p.gameObject.SetActive(true);
		}
	}
}
