/*
 * Points the arrow at this object once, on the first frame after the level starts; this class
 * never calls SetCompleted itself.
 */
using UnityEngine;
 
public class MissionResearchItem : Mission
{
    public bool showArrow;
    private bool arrowDone;
    public void Update()
    {
        if (!Level.instance.Started() || Level.instance.Ended())
        {
            return;
        }
 
        if (showArrow && !arrowDone)
        {
            GameGUIManager.instance.Highlight(transform);
            arrowDone = true;
        }
    }
}
