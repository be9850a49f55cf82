using UnityEngine;

/// <summary>
/// Shuriken runtime particle system (3.5.3+)
/// distinct from Legacy particle system (3.25)
/// </summary>
public class ParticleControllerShuriken : MonoBehaviour
{
	public Transform collisionPlane;
	
	public float destroyIn = 3.0f;
	
	void Start () {
		if (destroyIn > 0) {
			Invoke("Recycle", destroyIn);
		}
		
		// Legacy particle code
		RaycastHit hit;
		if (collisionPlane && Physics.Raycast(transform.position, -Vector3.up, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("GROUND"))) {
			collisionPlane.position = hit.point;
		}
	}
	
	void OnExploding() {
		transform.parent = null;
		Invoke( "Recycle", Mathf.Max( 0, destroyIn ) );
	}
	
	public void OnRecycling() {
		transform.parent = null;
		foreach( ParticleSystem system in GetComponentsInChildren<ParticleSystem>() ) {
			system.enableEmission = false;
			system.gameObject.SetActive( false );
		}
		
		transform.position = Vector3.up * -1000;
	}
	
	void OnReviveRecycled() {
		// Inactive children are included here, so systems that recycling deactivated are
		// turned back on.
		foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true)) {
			system.enableEmission = true;
			system.gameObject.SetActive(true);
		}
		
		// Legacy particle code
		RaycastHit hit;
		if (collisionPlane && Physics.Raycast(transform.position, -Vector3.up, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("GROUND"))) {
			collisionPlane.position = hit.point;
		}
		
		if (destroyIn > 0) {
			Invoke("Recycle", destroyIn);
		}
	}
	
	void Recycle() {
		RecycleManager.instance.Recycle(gameObject);
	}
	
}
