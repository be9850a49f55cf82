/*
 * Keeps each listed transform resting on the GROUND layer below it, casting a ray down and tilting
 * it to the surface normal in each frame the owner's transform reports a change.
 */
using UnityEngine;

public class MoveToGround : MonoBehaviour 
{
    public Transform[] transforms;
    
    LayerMask layerGround;
    Vector3[] initialLocalPositions;
    Vector3 lastPosition;

    public float offset = 0.25f;


	// Use this for initialization
	void Awake () 
    {
        // Original local positions are kept so that each cast starts from the unsnapped spot and
        // not from last frame's result.
        initialLocalPositions = new Vector3[transforms.Length];

        for (int i = 0; i < transforms.Length; i++)
        {
            if (transforms[i])
                initialLocalPositions[i] = transforms[i].localPosition;
        }
        
        // Converts the layer index into a single-bit mask for the raycast.
        layerGround = 1 << LayerMask.NameToLayer("GROUND");
	}

    void LateUpdate()
    {
        if (transforms.Length == 0)
            return;

        if (!transform.hasChanged)
            return;
        
        for (int i = 0; i < transforms.Length; i++)
        {
            if (transforms[i])
            {
                transforms[i].localPosition = initialLocalPositions[i];
                // The ray starts 1 unit up and reaches 10, so ground up to 9 units below the
                // original point is found; on a miss the transform stays at its original local
                // position.
                Ray r = new Ray(transforms[i].position + Vector3.up, -Vector3.up);
                RaycastHit h = new RaycastHit();

                if (Physics.Raycast(r, out h, 10, layerGround))
                {
                    transforms[i].position = h.point + Vector3.up * offset;
                    // Right crossed with the normal gives a forward direction along the slope; on
                    // flat ground the normal (0,1,0) yields (0,0,1), which is world forward.
                    transforms[i].rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.right, h.normal));
                }
            }
        }
        
    }

    
}
