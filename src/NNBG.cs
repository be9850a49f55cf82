using UnityEngine;
using System.Collections.Generic;

public class NNBG : MonoBehaviour {

    public static NNBG instance;

    private List<MonoBehaviour> states = new List<MonoBehaviour>() ;

    public List<MonoBehaviour> fx = new List<MonoBehaviour>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Every registered user disables the listed effects.
    /// </summary>
    public void Enable(MonoBehaviour m)
    {
        states.Add(m);
        fx.ForEach((MonoBehaviour f) =>{if(f != null){ f.enabled = false;}});
    }

    /// <summary>
    /// Effects are restored here once no user remains; removing an absent entry
    /// is harmless.
    /// </summary>
    public void Disable(MonoBehaviour m)
    {
        try
        {
            states.Remove(m);
        }
        catch { }
        if (states.Count == 0)
        {
            fx.ForEach((MonoBehaviour f) => { if (f != null) { f.enabled = true; } });
        }
    }
}
