/*
 * Completes when a deployable with the configured base name is deployed while the mission is
 * showing. A match that arrives before the mission starts is remembered in didDeploy, and Update
 * completes the mission once it starts.
 */
using UnityEngine;
 
public class MissionDeploy : Mission
{
    bool didDeploy;
    public Deployable deployable;
 
    public override void OnDeploy(Player player, Deployable d)
    {
        base.OnDeploy(player, d);
        if (!showing)
        {
            return;
        }
        Debug.Log("PLAYER: " + player + " DEPLOYED: " + d.baseName + " deployable: " + deployable.baseName);
 
 
        if (d.baseName == deployable.baseName)
        {
            if (!completed && started)
            {
                MissionManager.instance.SetCompleted(this);
            }
            else
            {
                // Also reached after completion, where Update's completed check prevents a repeat.
                didDeploy = true;
            }
        }
    }
 
    public void Update()
    {
        if (didDeploy)
        {
            if (started && !completed)
            {
                MissionManager.instance.SetCompleted(this);
            }
        }
    }
}
