/*
 * Stops the NavMeshAgent on this object from moving or rotating its transform.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour {
    void Start() {
        GetComponent<NavMeshAgent>().updatePosition =
        GetComponent<NavMeshAgent>().updateRotation = false;
    }
}
