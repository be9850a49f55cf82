/*
 * Completes when a player picks up the target turret. That is the exact in-scene turret if one is
 * set at Show, otherwise any turret sharing prefabTurret's base name.
 */
using UnityEngine;
 
public class MissionPickupTurret : Mission
{
    public TurretAI prefabTurret;
    public TurretAI turret;
    public bool showArrow;
 
    bool isInTheScene;
 
    public override void OnPickup(Player player, TurretAI _turret)
    {
        base.OnPickup(player, turret);
        if (started && !won)
        {
            if (isInTheScene ? _turret == turret : (_turret.baseName == prefabTurret.baseName))
            {
                won = true;
                if (showArrow)
                {
                    GameGUIManager.instance.Highlight(null);
                }
                MissionManager.instance.SetCompleted(this);
            }
        }
    }
 
    public override void Show()
    {
        base.Show();
        // Decided at Show, so a pickup before Show is compared against prefabTurret.
        isInTheScene = (turret != null);
        if (showArrow && isInTheScene)
        {
            GameGUIManager.instance.Highlight(turret.transform);
        }
    }
}
