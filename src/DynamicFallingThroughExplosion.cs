using UnityEngine;

public class DynamicFallingThroughExplosion : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Turned off at start so this object collides with nothing from its first frame.
        collider.enabled = false;
    }
}
