/*
 * Completes when the player opens one specific research chest. It counts as already done once that
 * chest's research is known. When shown, it waits two seconds and then points the arrow at the
 * chest.
 */
using System.Collections;
using UnityEngine;
 
public class MissionBluePrint : Mission
{
    public ResearchItem chest;
    public bool showArrow;
    
    public override void Awake()
    {
        base.Awake();
        internalName = "research-" + chest.researchThing;
        friendlyName = "Grab " + ResearchResourceManager.instance.GetResearch(chest.researchThing).friendlyName + " blueprints";
    }
 
    public override void Complete()
    {
        // Stops a pending Show_C so the arrow cannot appear on the chest after completion.
        StopAllCoroutines();
 
        base.Complete();
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(null);
        }
    }
 
    public override bool IsAlreadyCompleted()
    {
        return ResearchResourceManager.instance.IsResearched(chest.researchThing);
    }
 
    public override void OnChestOpen(Item _chest)
    {
        base.OnChestOpen(_chest);
        if (_chest == chest)
        {
            MissionManager.instance.SetCompleted(this);
        }
    }
 
    public override void Show()
    {
        base.Show();
        StartCoroutine(Show_C());
    }
 
    IEnumerator Show_C()
    {
        yield return new WaitForSeconds(2.0f);
        // All conditions are checked again after the wait, since the mission may have been
        // completed or won meanwhile.
        if (!completed && !IsAlreadyCompleted() && showArrow && !won)
        {
            GameGUIManager.instance.Highlight(chest.transform);
        }
    }
}
