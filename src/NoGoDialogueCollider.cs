/*
 * Counts entries of PLAYER-layer colliders into a trigger copy of this object's box collider and
 * notifies the DialogueManager from the sixth entry onward.
 */
using UnityEngine;

public class NoGoDialogueCollider : MonoBehaviour {
    int playerLayer;
    int triggerTimes = 0;

    void Start() {
        playerLayer = LayerMask.NameToLayer( "PLAYER" );

        BoxCollider col = gameObject.GetComponent<BoxCollider>();
        // The added box uses the same center and size as a trigger, so the original collider keeps
        // its own settings.
        BoxCollider added = gameObject.AddComponent<BoxCollider>();
        added.center = col.center;
        added.size = col.size;
        added.isTrigger = true;
    }

    public void OnTriggerEnter( Collider c ) {
        if( c.gameObject.layer == playerLayer ) {
            triggerTimes++;
            // The count never resets, so the sixth entry and every later entry each call
            // NoGoCollision.
            if( triggerTimes > 5 ) {
                DialogueManager.instance.NoGoCollision();
            }
        }
    }
}
