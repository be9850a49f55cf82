/*
 * Records the boost sign (1, -1 or 0) under its position every frame.
 */
using UnityEngine;

public class BlissSampler : MonoBehaviour
{
    public int bliss;
    void Update()
    {
        bliss = BlissManager.instance.GetBoost(transform.position);
    }
}
