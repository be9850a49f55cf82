/*
 * Completes when, after a mount, enough bases hold a turret of the wanted type, or of any type if
 * turret is unset. With anyBase, the bases are every TurretBase found at Awake.
 */
using UnityEngine;
 
public class MissionMount : Mission
{
    public TurretAI turret;
    public TurretBase[] bases;
    public int howMany = 1;
    public bool anyBase = true;
 
    public override void Awake()
    {
        base.Awake();
        if (anyBase)
        {
            bases = FindObjectsOfType(typeof(TurretBase)) as TurretBase[];
        }
    }
 
    public override void OnMount(TurretBase tbase, TurretAI t)
    {
        base.OnMount(tbase, t);
        if (!completed && started)
        {
            if (turret == null || (t.baseName == turret.baseName))
            {
                int count = 0;
                // Recounts every base on each mount, so turrets mounted earlier still count; for
                // example, howMany 2 with one matching turret already mounted completes on the
                // next matching mount.
                foreach (TurretBase other in bases)
                {
                    if (other.turret)
                    {
                        if ((turret == null) || (other.turret.baseName == turret.baseName))
                        {
                            count++;
                        }
                    }
                }
                if (count >= howMany)
                {
                    MissionManager.instance.SetCompleted(this);
                }
            }
        }
    }
}
