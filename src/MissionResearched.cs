/*
 * Completes when research named researchName finishes, counts as already done if it was researched
 * earlier, and otherwise highlights highlightThis when shown.
 */
using UnityEngine;
 
public class MissionResearched : Mission
{
    public string researchName; 
    public Transform highlightThis;
 
    public override void OnResearched(Research r)
    {
        // Matched by the Research object's name.
        if (r.name == researchName)
        {
            MissionManager.instance.SetCompleted(this);
            GameGUIManager.instance.Highlight(null);
        }
    }
 
    public override bool IsAlreadyCompleted()
    {
        return ResearchResourceManager.instance.IsResearched(researchName);
    }
 
    public override void Show()
    {
        base.Show();
        if (highlightThis && !IsAlreadyCompleted())
        {
            GameGUIManager.instance.Highlight(highlightThis);
        }
    }
}
