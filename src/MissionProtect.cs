/*
 * Fails as soon as a listed item is killed. Succeeds on a kill after the final wave has completed,
 * when no wave enemies remain.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class MissionProtect : Mission
{
    [Comment("in-scene object")]
    public List<Item> toProtect;
    [Comment("Only works with the first on the To Protect list")]
    public bool showArrow;
    bool allWavesComplete;
 
    public override void OnKill(Item item)
    {
        base.OnKill(item);
        if (!completed)
        {
            if (toProtect.Contains(item))
            {
                YouLose();
            }
        }
 
        // The win is checked only here, when something is killed, not every frame.
        if (!won)
        {
            if (allWavesComplete)
            {
                if (Level.instance.GetWaveEnemyCount() == 0)
                {
                    MissionManager.instance.SetCompleted(this);
                    won = true;
                }
            }
        }
    }
 
    void YouLose()
    {
        MissionManager.instance.SetFailed(this);
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(null);
        }
    }
 
    public override void Show()
    {
        base.Show();
        if (showArrow && !won && toProtect.Count > 0 && toProtect[0] != null)
        {
            GameGUIManager.instance.Highlight(toProtect[0].transform);
        }
    }
 
    public override void OnWaveCompleted(int current, int total)
    {
        // current equal to total marks the final wave, for example wave 5 of 5.
        if (current == total)
        {
            allWavesComplete = true;
        }
    }
}
