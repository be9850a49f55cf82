/*
 * Completes on a kill once every listed in-scene item is gone and no instances of the listed types
 * remain. While targets remain, the arrow follows the first entry of toDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class MissionDestroy : Mission
{
    [Comment("in-scene object")]
    public List<Item> toDestroy;
    [Comment("all objects of same types (works for instanced objects)")]
    public List<Item> toDestroyAllOfType;
    [Comment("Only works with the first on the To Destroy list")]
    public bool showArrow;
 
    public override void OnKill(Item item)
    {
        base.OnKill(item);
        if (!completed)
        {
            Debug.Log("JUST KILLED: " + item);
            if (toDestroy.Contains(item))
            {
                // Killed items are removed, so toDestroy.Count reaches zero once all of them have
                // died.
                toDestroy.Remove(item);
            }
 
            bool intype = false;
            if (toDestroyAllOfType.Count > 0)
            {
                foreach (Item i in toDestroyAllOfType)
                {
                    Debug.Log(i);
                    // Any listed type for which Counter.instance.HowMany returns more than zero
                    // keeps the mission open.
                    if (Counter.instance.HowMany(i) > 0)
                    {
                        intype = true;
                        break;
                    }
                }
            }
            if (!intype && toDestroy.Count == 0)
            {
                MissionManager.instance.SetCompleted(this);
                if (showArrow)
                {
                    GameGUIManager.instance.Highlight(null);
                }
            }
            else if (toDestroy.Count > 0 && toDestroy[0] != null && showArrow)
            {
                GameGUIManager.instance.Highlight(toDestroy[0].transform);
            }
        }
    }
 
    public override void Show()
    {
        base.Show();
        if (showArrow && !won && toDestroy.Count > 0 && toDestroy[0] != null)
        {
            GameGUIManager.instance.Highlight(toDestroy[0].transform);
        }
    }
}
