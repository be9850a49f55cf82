/*
 * Reference-counts requesters of the effect components in fx: each Enable call records its caller
 * and switches every effect on, and the effects switch off only once each recorded caller has
 * called Disable.
 */
using UnityEngine;
using System.Collections.Generic;

public class NNFG : MonoBehaviour {
    public static NNFG instance;

    public List<MonoBehaviour> fx = new List<MonoBehaviour>();
    
    private List<MonoBehaviour> states = new List<MonoBehaviour>();
    
    void Awake()
    {
        instance = this;
    }

    public void Enable(MonoBehaviour m)
    {
        // Duplicates are kept, so a caller that enables twice must disable twice.
        states.Add(m);
        fx.ForEach(delegate(MonoBehaviour f)
        {
            f.enabled = true;
        });
    }

    public void Disable(MonoBehaviour m)
    {
        try
        {
            states.Remove(m);
        }
        catch
        {
        }
        // An unknown caller still reaches this check, so Disable on an empty list switches the
        // effects off.
        if (states.Count == 0)
        {
            fx.ForEach(delegate(MonoBehaviour f)
            {
                f.enabled = false;
            });
        }
    }
}
