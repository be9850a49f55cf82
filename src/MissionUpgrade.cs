/*
 * Completes when an upgrade yields a turret whose researchName matches. If that research is not
 * known, the already-completed check makes the mission optional and hides it.
 */
using UnityEngine;
 
public class MissionUpgrade : Mission
{
    public string researchName;
 
    public override void OnUpgrade(Item it, Item it2)
    {
        // Only the second item is checked, and only if it is a TurretAI.
        TurretAI t = it2 as TurretAI;
        if (t)
        {
            if (!completed && t.researchName == researchName)
            {
                MissionManager.instance.SetCompleted(this);
            }
        }
    }
 
    public override bool IsAlreadyCompleted()
    {
        if (base.IsAlreadyCompleted())
        {
            return true;
        }
        else
        {
            if (!ResearchResourceManager.instance.IsResearched(researchName))
            {
                mustComplete = false;
                MissionManager.instance.SetHidden(this);
            }
        }
 
        return false;
    }
}
