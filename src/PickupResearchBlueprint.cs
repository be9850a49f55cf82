/*
 * Stores a research name on a pickup and shows that research's icon on a renderer. When a pickup
 * graphic is created, the name is copied to that graphic's own component so it shows the same
 * icon.
 */
using UnityEngine;

public class PickupResearchBlueprint : MonoBehaviour {
    public string researchName;
    public Renderer iconRenderer;

    public void SetResearch(string name)
    {
        researchName = name;

        Research r = ResearchResourceManager.instance.GetResearch(name);

        // An unknown name leaves the current texture unchanged.
        if(r != null)
        {
            Texture2D icon = r.icon;

            iconRenderer.material.mainTexture = icon;
        }
    }

    public void OnPickupGFXCreated(PickupGFX gfx)
    {
        PickupResearchBlueprint p = gfx.GetComponent<PickupResearchBlueprint>();

        if (p)
        {
            p.SetResearch(researchName);
        }
    }
}
