/*
 * Each time the object is enabled it can reset and replay its children, and one second later it
 * deactivates itself.
 */
using UnityEngine;

public class OnEnableDo : MonoBehaviour {

    public bool play;

    void OnEnable () {
        if( play ) {
            // Reset goes before Play so the replay starts from the initial state; receivers are
            // optional.
            BroadcastMessage( "Reset", SendMessageOptions.DontRequireReceiver );
            BroadcastMessage( "Play", true, SendMessageOptions.DontRequireReceiver );
        }

        // Runs on every enable, whether or not play is set.
        Invoke( "Hide", 1f );
    }
    
    void Hide() {
        gameObject.SetActive( false );
    }
}
