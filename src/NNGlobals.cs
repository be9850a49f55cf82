/*
 * Holds scene-wide colors; instance finds an NNGlobals in the scene on first access and caches it,
 * returning null if none exists.
 */
using UnityEngine;

public class NNGlobals : MonoBehaviour
{
    private static NNGlobals _instance;

    public static NNGlobals instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(NNGlobals)) as NNGlobals;
            }
            return _instance;
        }
    }

    public Color color0;
    public Color color99;

    public Color colorGoalReached;
}
