/*
 * Completes when the configured UpgradeItem is the old item in an upgrade after the start,
 * pointing the arrow at it while shown.
 */
using UnityEngine;
 
public class MissionUpgraded : Mission
{
    public UpgradeItem upgradeItem;
    public bool showArrow;
 
    public override void OnUpgrade(Item oldTurret, Item newTurret)
    {
        base.OnUpgrade(oldTurret, newTurret);
        if (started && oldTurret == upgradeItem)
        {
            won = true;
            if (showArrow)
            {
                GameGUIManager.instance.Highlight(null);
            }
            MissionManager.instance.SetCompleted(this);
        }
    }
 
    public override void Show()
    {
        base.Show();
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(upgradeItem.transform);
        }
    }
}
