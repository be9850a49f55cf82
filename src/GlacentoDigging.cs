/*
 * Moves this particle emitter toward target at moveSpeed units per second, emitting while
 * travelling and stopping emission once within one frame's step, so it never overshoots.
 */
using UnityEngine;

public class GlacentoDigging : MonoBehaviour {
    public Transform target;
    public float moveSpeed = 1f;
    ParticleSystem system;

    void Awake() {
        system = GetComponent<ParticleSystem>();
    }

    void Update () {
        var dir = target.position - transform.position;
        if (dir.magnitude < Time.deltaTime * moveSpeed) {
            system.enableEmission = false;
        } else {
            system.enableEmission = true;
            transform.position += moveSpeed * dir.normalized * Time.deltaTime;
        }
    }
}
