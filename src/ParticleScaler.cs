/*
 * Scales a particle system's start size, and optionally its transform, from the values captured in
 * Awake, so repeated SetScale calls don't compound.
 */
using UnityEngine;

public class ParticleScaler : MonoBehaviour {
	float startSize;
	internal ParticleSystem system;
	internal float scale = 1;
	public bool alsoScaleTransform = true;
	
	Vector3 baseScale;
	
	void Awake() {
		system = GetComponent<ParticleSystem>();
		startSize = system.startSize;
		
		baseScale = transform.localScale;
	}
	
	public void SetScale(float f) {
		scale = f;
		system.startSize = startSize * f;
		if (alsoScaleTransform) {
			transform.localScale = baseScale * f;
		}
	}
}
