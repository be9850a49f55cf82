/*
 * Destroys its own GameObject as soon as it starts.
 */
using UnityEngine;

public class NNTestCamera : MonoBehaviour {
	void Start () {
        Destroy(gameObject);
	}
}
