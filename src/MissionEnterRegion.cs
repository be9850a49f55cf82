/*
 * Completes when a collider on one of the triggerMe layers enters this object's trigger, and
 * points the arrow at the region while the mission is shown.
 */
using UnityEngine;
 
public class MissionEnterRegion : Mission
{
    public LayerMask triggerMe;
    [Comment("If ticked, show an arrow towards the area to enter.")]
    public bool showArrow = true;
 
    public override void Show()
    {
        base.Show();
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(transform);
        }
    }
 
    public override void Complete()
    {
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(null);
        }
 
        base.Complete();
    }
 
    public override void AwakeListener()
    {
        base.AwakeListener();
        // This only logs an error; without a trigger collider, OnTriggerEnter never fires here.
        if (!collider || !collider.isTrigger)
        {
            Debug.LogError("Mission region does not have a trigger attached: " + name);
        }
    }
 
    public void OnTriggerEnter(Collider col)
    {
        if (!completed)
        {
            // Shifts 1 by the layer number to get its mask bit; for example, layer 8 gives 256,
            // which must also be set in triggerMe.
            if ((1 << col.gameObject.layer & triggerMe) != 0)
            {
                MissionManager.instance.SetCompleted(this);
            }
        }
    }
}
