/*
 * At start, sets the particle start size to the parent Booster's range, when both the parent
 * Booster and the particle system exist.
 */
using UnityEngine;

public class BlissGlowSetupper : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        if (transform.parent && particleSystem)
        {

            Booster booster = transform.parent.GetComponent<Booster>();

            if (booster) {
                particleSystem.startSize = booster.range;
            }
        }
    }
}
