/*
 * Holds an integer health and destroys its GameObject when a set value drops to zero or below.
 */
using UnityEngine;

public class Health : MonoBehaviour {
	public int _health;
	public int health {
		get {
			return _health;
		}
		
		set {
			_health = value;
			if (_health <= 0) {
				Explode();
			}
		}
	}
	
	void Explode () {
		Destroy(gameObject);
	}
}
