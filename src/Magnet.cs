/*
 * While activated, moves each frame the rigidbodies of colliders on the affect layers within
 * radius, toward the magnet or away from it when push is set. Movement is on the horizontal plane
 * only, and bodies with TurretAI are skipped. A magenta wire sphere shows the radius in the
 * editor.
 */
using UnityEngine;
using System.Collections.Generic;

public class Magnet : MonoBehaviour {

    public LayerMask affect;
    public bool push;
    public float radius = 2;
    public bool activated = true;
    public float strength = 1;

    void Start()
    {
    }

    void Update()
    {
        if (activated)
        {
            Collider[] cs = Physics.OverlapSphere(transform.position, radius, affect);

            // Aggregate into a set of rigidbodies.
            HashSet<Rigidbody> hs = new HashSet<Rigidbody>();
            // The set stops a body with several overlapping colliders from being moved more than
            // once per frame.
            foreach (Collider c in cs)
            {
                Rigidbody rb = c.rigidbody;
                if (!rb)
                {
                    rb = c.attachedRigidbody;
                }
                if (rb)
                {
                    hs.Add(rb);
                }
            }
            // Move the rigidbodies towards (or away from) the magnet on the horizontal plane.
            foreach (Rigidbody b in hs)
            {
                TurretAI ai = b.GetComponent<TurretAI>();
                if (ai)
                {
                    // don't move turrets
                    continue;
                }
                Vector3 vectorBetween = transform.position - b.transform.position;
                vectorBetween = vectorBetween.normalized;
				// y is zeroed after normalising, so the step is shorter when the body is above or
				// below the magnet. For example, direction (0.6, 0.8, 0) moves 0.6 times strength
				// per second.
				vectorBetween.y = 0;
                if (push)
                {
                    vectorBetween = -vectorBetween;
                }
                Debug.Log("PULLING: "+b+" by "+vectorBetween * strength * Time.deltaTime);
                
                b.transform.position += vectorBetween * strength * Time.deltaTime;
            }
        }
    }
    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
