/*
 * Sets BlissManager's baseline bliss and rebuilds the grid, once per enable.
 */
using UnityEngine;

public class BlissGlobalModifier : MonoBehaviour
{
    public int amount;

    void OnEnable()
    {
        BlissManager.instance.baseBliss = amount;
        BlissManager.instance.RecalculateBoost();
        enabled = false;
    }
}
