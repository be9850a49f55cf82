/*
 * Gives an icon's GUI position relative to its parent research when parent names one, otherwise as
 * an absolute position.
 */
using UnityEngine;

[System.Serializable]
public class ResearchLink
{
    public string name;
    public Texture2D icon;
    public Vector2 guiPosition;
    public string parent;

    public Vector2 GetGUIPosition()
    {
        Research r = GetParent();
        if(r != null)
        {
            return r.GetGUIPosition() + guiPosition;
        }

        return guiPosition;
    }

    public Research GetParent()
    {
        if(parent != string.Empty && parent != null)
        {
            return ResearchResourceManager.instance.GetResearch(parent);
        }

        return null;
    }
}
