/*
 * Sets Player.me.onShuttle while any of the local player's colliders are inside this trigger.
 * Entries are tracked in a list, and the flag clears when the list empties or the player moves
 * more than four units away.
 */
using UnityEngine;
using System.Collections.Generic;

public class OnShuttleTrigger : MonoBehaviour {
    int playerLayer;

    List<Collider> colliders = new List<Collider>();

    void Awake() {
        playerLayer = LayerMask.NameToLayer( "PLAYER" );
    }

    void OnTriggerEnter( Collider col ) {
        if (!Player.me)
        {
            return;
        }

        if( col.gameObject.layer == playerLayer ) {
            // A collider on a child object has no rigidbody of its own, so the attached one is
            // used instead.
            Rigidbody rb = col.rigidbody;
            if( !rb ) {
                rb = col.attachedRigidbody;
            }

            // Only colliders that belong to the local player's own rigidbody are counted.
            if( rb && rb.transform == Player.me.transform ) {
                colliders.Add( col );
                Player.me.onShuttle = true;
            }
        }
    }

    void Update() {
        if (Player.me && Player.me.onShuttle) {
            // Clears both the list and the flag without waiting for exit events.
            if ((Player.me.transform.position - transform.position).magnitude > 4) {
                colliders = new List<Collider>();
                Player.me.onShuttle = false;
            }
        }
    }

    void OnTriggerExit( Collider col ) {
        if (!Player.me)
        {
            return;
        }

        // Removing a collider that was never added changes nothing, but any exit while the list is
        // empty still clears the flag.
        colliders.Remove( col );
        if( colliders.Count == 0 ) {
            Player.me.onShuttle = false;
        }
    }
}
