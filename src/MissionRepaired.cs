/*
 * Polls the target's Stats each frame after the start and completes once health reaches maxHealth,
 * pointing the arrow at it while shown.
 */
using UnityEngine;
 
public class MissionRepaired : Mission
{
    public Stats stats;
    public bool showArrow;
 
    public void Update()
    {
        if (started)
        {
            if (!won)
            {
                if (stats.health >= stats.maxHealth)
                {
                    // won is set first, so completion runs only once.
                    won = true;
                    if (showArrow)
                    {
                        GameGUIManager.instance.Highlight(null);
                    }
                    MissionManager.instance.SetCompleted(this);
                }
            }
        }
    }
 
    public override void Show()
    {
        base.Show();
        if (showArrow && !won)
        {
            GameGUIManager.instance.Highlight(stats.transform);
        }
    }
}
