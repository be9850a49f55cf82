/*
 * Counts pickups the shuttle collects, resources and/or fruit as configured, and completes when
 * the count reaches amountToGather. Strawberry missions are never treated as already completed.
 */
using UnityEngine;
 
public class MissionGather : Mission
{
    public int amountToGather;
    public bool countDiamonds;
    public bool countStrawberries;
    int gathered;
 
    public Transform highlightThis;
 
    public override void OnShuttleCollect(Item collected, Transform collector)
    {
        if (collected is PickupGFX)
        {
            PickupGFX pickup = collected as PickupGFX;
            if (countDiamonds)
            {
                if (pickup.isResource)
                {
                    // A pickup that is both a resource and a fruit counts twice when both options
                    // are on.
                    gathered++;
                }
            }
            if (countStrawberries)
            {
                if (pickup.isFruit)
                {
                    gathered++;
                }
            }
            // With amountToGather at 0, the first PickupGFX collected completes the mission.
            if (gathered >= amountToGather)
            {
                if (!completed)
                {                
                    MissionManager.instance.SetCompleted(this);
                }
            }
        }
    }
 
    public override void Complete()
    {
        base.Complete();
        GameGUIManager.instance.Highlight(null);
    }
 
    public override bool IsAlreadyCompleted()
    {
        bool ret = false;
        // Strawberry missions always report false; the others defer to the base rule.
        if (!countStrawberries)
        {
            ret = base.IsAlreadyCompleted();
        }
 
        return ret;
    }
 
    public override void Show()
    {
        base.Show();
        // The master highlights when highlightThis is set and the mission is not already done, or
        // whenever onAlreadyCompletedActivate is off; in that second case a null highlightThis is
        // passed.
        if ((highlightThis && !IsAlreadyCompleted())
            || (!onAlreadyCompletedActivate))
        {
            if (NetworkManager.isMaster)
            {
                GameGUIManager.instance.Highlight(highlightThis);
            }
        }
    }
}
