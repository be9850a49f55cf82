/*
 * Serializable definition of one research node: its names, cost, icons, stat values, category,
 * sockets and parent in the research tree. GetGUIPosition sums this node's offset with each
 * ancestor's, looking parents up by name through ResearchResourceManager, and uses a static
 * visited set to stop cycles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Research {

    public string name;
	public string friendlyName = string.Empty;
	
    public bool disabled = false;
	public bool notInDemo = true;

	public AudioClip descriptionAudio;

    public string parent;
    public string treeName = string.Empty;

    public string[] additionalRequirements;

	public int rangeVal = -1;
	public int powerVal = -1;
	public int goldVal = -1;
	public int diamondVal = -1;
	public int armourVal = -1;

    public int cost;
    public Vector2 guiPosition;

    public Texture2D icon;
    public Texture2D actionIcon;
    public Texture2D blueprint;

    public enum Category
    {
        TURRET,
        SPIDER,
        SHUTTLE,
        DEPLOYABLE
    };

    private static IDictionary<string, bool> posRecurse;

    public bool freeResearchGivenAtStart = false;
    public UpgradeModuleSocket[] sockets;
    public Category category;

    public Vector2 GetGUIPosition() {
        // Starts a fresh visited set; the bool overload reuses whatever set is already there.
        posRecurse = new Dictionary<string, bool>();
        return GetGUIPosition(true);
    }

    public Research GetParent() {
        // A null or empty parent marks a root node.
        if (parent != string.Empty && parent != null) {
            return ResearchResourceManager.instance.GetResearch(parent);
        }
        return null;
    }

    public Vector2 GetGUIPosition(bool recurse) {
        // A node already visited returns zero. For example, if A's parent is B and B's parent is
        // A, A's position is A's offset plus B's.
        if (posRecurse.ContainsKey(name)) {
            return Vector2.zero;
        }
        posRecurse[name] = true;
        Research parent = GetParent();
        if (parent != null) {
            return parent.GetGUIPosition(true)+this.guiPosition;
        }
        else {
            return this.guiPosition;
        }

    }
    
}
