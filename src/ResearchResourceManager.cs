/*
 * Tracks the player's research currency and which research items are unlocked, and groups the
 * configured research into category trees for display. Unlocks live in two places: persisted
 * "research-unlock-" keys in XPlayerPrefs, and the in-memory tempResearch set that IsResearched
 * reads. Initialise copies the persisted keys into tempResearch, and SaveResearch writes the set
 * back. DoResearch spends currency, persists the unlock and then rebuilds the trees with
 * ConfigureResearchTrees. Changing the resource property also starts a short ticker that Update
 * uses to animate the displayed count in resourceStr.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResearchResourceManager : MonoBehaviour {
    /// <summary>
    /// ConfigureResearchTrees clears and refills trees and newStuff on every call, so values set on
    /// them elsewhere do not survive a rebuild.
    /// </summary>
    [Serializable]
    public class ResearchCategory {
        public string name;
        public Research.Category category;
        public Texture2D icon;
        internal List<ResearchTree> trees;
        internal bool newStuff;
    }

    [Serializable]
    public class ResearchTree {
        public string name = string.Empty;
        public bool newStuff;
        public bool noBlueprint = true;

        public List<Research> research = new List<Research>();
    }


    /// <summary>
    /// Cached singleton; set in Awake or found lazily by the instance getter.
    /// </summary>
    private static ResearchResourceManager _instance;



    /// <summary>
    /// True when at least one available, unresearched item costs no more than the current resource.
    /// </summary>
    internal bool anythingToResearch;

    /// <summary>
    /// Stays null until ConfigureResearchTrees first runs; CheckResearchCosts relies on that to
    /// build it lazily.
    /// </summary>
    private List<Research> availableResearch;
    public ResearchCategory[] categories;

    private ResearchCategory selectedCategory;


    private ResearchTree selectedTree;


    public Pickup resourcePickupPrefab;


    /// <summary>
    /// Built on the first GetResearch call from researchable; later changes to researchable are not
    /// picked up.
    /// </summary>
    private IDictionary<string, Research> researchLookup;

    /// <summary>
    /// Seconds left in the count animation; Update lerps the displayed value from tickerStart
    /// toward tickerEnd while it is positive.
    /// </summary>
    private float resourceTicker;
    private int tickerStart;
    private int tickerEnd;
    private int _resource;
    public Research[] researchable;
    public Texture2D resourceIcon;

    private bool isDemo;
    public int collected;

    internal bool unlockAllForDemo;
    private object selected;

    private List<Research> blueprints = new List<Research>();


    /// <summary>
    /// Length of one count animation; because Update uses the remaining time directly as the lerp
    /// factor, the display starts halfway between old and new values.
    /// </summary>
    private float resourceTickerMax = 0.5f;
    internal string resourceStr = "0";

    public float researchIconSize = 48;
    public float consumableIconSize = 48;
    public float researchLinkSize = 48;


    // hide research that should not be shown in the demo
    private IDictionary<string, bool> notInDemo = new Dictionary<string, bool>();


    /// <summary>
    /// Starts well below zero so code comparing against recent collection does not treat the first
    /// moments as a collection.
    /// </summary>
    internal float lastCollectedTime = -10f;

    /// <summary>
    /// Falls back to a scene search when Awake has not yet run or the cached object was destroyed;
    /// may still return null if none exists.
    /// </summary>
    public static ResearchResourceManager instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(ResearchResourceManager)) as ResearchResourceManager;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Rebuilds category trees and the availableResearch list from researchable, and recomputes
    /// anythingToResearch and the newStuff flags.
    /// </summary>
    public void ConfigureResearchTrees() {
        int researched = 0;

        availableResearch = new List<Research>();
        IDictionary<Research.Category, ResearchCategory> categoryLookup = new Dictionary<Research.Category, ResearchCategory>();
        // Each configured category gets fresh tree lists; a research item whose category is not
        // configured here makes the later lookup throw.
        for (int i = 0; i < categories.Length; i++) {
            var cat = categories[i];
            cat.trees = new List<ResearchTree>();
            cat.newStuff = false;
            categoryLookup[cat.category] = cat;
        }

        anythingToResearch = false;
        IDictionary<string, ResearchTree> treeLookup = new Dictionary<string, ResearchTree>();
        // Children are attached through treeLookup, so a parent must appear earlier in
        // researchable than any item that names it.
        for (int i = 0; i < instance.researchable.Length; i++) {
            var r = instance.researchable[i];
            if (r.disabled)
                continue;
            var cat = categoryLookup[r.category];
            ResearchTree tree = null;
            if (r.parent != null && r.parent != string.Empty) {
                // part of another tree
                if (!treeLookup.ContainsKey(r.parent)) {
                    Debug.LogError("Could not find :" + r.parent + " in tree - referenced from :" + r.name);
                }
                // Every item is mapped to its root's tree, so a grandchild that names a child
                // still lands in the root tree.
                tree = treeLookup[r.parent];
                if (blueprints.Contains(r))
                    tree.newStuff = true;
                tree.research.Add(r);
                treeLookup[r.name] = tree;
                // A tree counts as having its blueprint once any child's prerequisites are met.
                if (instance.HavePrerequisites(r))
                    tree.noBlueprint = false;
            } else {
                // create a new root tree
                tree = new ResearchTree();
                // A new root tree counts as having its blueprint only when its root item is
                // already researched.
                tree.noBlueprint = true;
                tree.name = r.treeName;
                cat.trees.Add(tree);
                tree.research.Add(r);
                if (blueprints.Contains(r))
                    tree.newStuff = true;
                treeLookup[r.name] = tree;
                if (instance.IsResearched(r.name)) {
                    tree.noBlueprint = false;
                    researched++;
                }
            }

            // is this a potential for research
            if (!r.notInDemo || !WebSocialConfig.instance || !WebSocialConfig.instance.isDemo) {
                // Reached only for items allowed in the current mode: anything outside the demo,
                // or items not flagged notInDemo.
                if (!instance.IsResearched(r.name)) {
                    if (instance.HavePrerequisites(r)) {
                        availableResearch.Add(r);
                        // New available items only flag the tree and category when the tree's
                        // blueprint is owned.
                        if (tree != null && !tree.noBlueprint) {
                            tree.newStuff = true;
                            if (cat != null) cat.newStuff = true;
                        }
                        // Affordability only sets the flag here; CheckResearchCosts can refresh it
                        // later without rebuilding.
                        if (r.cost <= instance.resource) {
                            anythingToResearch = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cheaper than a full rebuild: rechecks affordability against the cached availableResearch
    /// list, building it first if needed.
    /// </summary>
    public void CheckResearchCosts() {
        anythingToResearch = false;
        if (availableResearch == null) {
            ConfigureResearchTrees();
        }

        for (int i = 0; i < availableResearch.Count; i++) {
            if (availableResearch[i].cost <= instance.resource) {
                anythingToResearch = true;
                break;
            }
        }
    }

    public void CheckResearch() {
        ConfigureResearchTrees();
    }


    // Update is called once per frame
    public void Update() {
        if (NNResearch.instance) {
            NNResearch.instance.SetDiamond(resource);
        }

        // Animates resourceStr over the ticker's lifetime, then settles on tickerEnd once it runs
        // out.
        if (resourceTicker > 0) {
            resourceTicker -= Time.deltaTime;

            int amount = tickerEnd;
            if (resourceTicker > 0) {
                // Example: tickerStart 100, tickerEnd 150, 0.2 seconds left gives Lerp(150, 100,
                // 0.2) = 140.
                amount = Mathf.RoundToInt(Mathf.Lerp(tickerEnd, tickerStart, resourceTicker));
            }
            if (amount > 0) {
                resourceStr = string.Empty + amount;
            } else {
                resourceStr = "0";
            }
        }
    }

    /// <summary>
    /// Returns null for unknown names; with duplicate names in researchable, the later entry wins.
    /// </summary>
    public Research GetResearch(string name) {
        if (researchLookup == null) {
            researchLookup = new Dictionary<string, Research>();
            for (int i = 0; i < researchable.Length; i++) {
                researchLookup[researchable[i].name] = researchable[i];
            }
        }

        if (researchLookup.ContainsKey(name)) {
            return researchLookup[name];
        }
        return null;
    }

    #region // resource handling



    public int resource {
        get {
            return _resource;
        }
        // If a count animation is still running past its first part, only the target moves so the
        // display keeps counting from where it is; otherwise a new animation starts from the old
        // value.
        set {
            if (value != _resource) {
                if (resourceTicker <= 0.1f) {
                    resourceTicker = resourceTickerMax;
                    tickerStart = _resource;
                    tickerEnd = value;
                } else {
                    tickerEnd = value;
                }
            }

            _resource = value;
        }
    }
    #endregion // resource handling

    #region // startup stuff

    /// <summary>
    /// Keeps only one manager across scenes; a second copy destroys its whole GameObject.
    /// </summary>
    void Awake() {
        if (_instance && _instance != this) {
            Destroy(this.gameObject);
            return;
        } else {
            _instance = this;
            // Unparenting first because DontDestroyOnLoad only applies to root GameObjects.
            this.transform.parent = null;
            DontDestroyOnLoad(this.gameObject);
        }
    }

    void Start() {
        Initialise();
    }

    #endregion // startup stuff

    /// <summary>
    /// Must run before IsResearched gives meaningful answers, since it refills tempResearch from
    /// storage.
    /// </summary>
    public void Initialise() {
        LoadResources();
        tempResearch.Clear();
        collected = 0;

        // Free starting research is persisted first so the next loop copies it into tempResearch
        // too.
        for (int i = 0; i < researchable.Length; i++) {
            if (researchable[i].freeResearchGivenAtStart && !IsResearchedCampaign(researchable[i].name)) {
                SetResearchedCampaign(researchable[i].name);
            }
        }

        for (int i = 0; i < researchable.Length; i++) {
            if (IsResearchedCampaign(researchable[i].name)) {
                tempResearch[researchable[i].name] = UNLOCKED;
            }
        }

        // Demo mode hides notInDemo items: IsResearched reports them as not researched and
        // ConfigureResearchTrees skips them as available.
        if (WebSocialConfig.instance && WebSocialConfig.instance.isDemo) {
            isDemo = true;
            for (int i = 0; i < researchable.Length; i++) {
                if(researchable[i].notInDemo) {
                    notInDemo[researchable[i].name] = true;
                }
            }
        }
    }


    #region // get researchable stuff

    /// <summary>
    /// Root items only (no parent) that are persisted as researched, including disabled ones.
    /// </summary>
    public List<Research> GetBlueprintsFound() {
        List<Research> list = new List<Research>();
        for (int i = 0; i < researchable.Length; i++) {
            Research r = researchable[i];
            if (string.IsNullOrEmpty(r.parent)) {
                if (IsResearchedCampaign(r.name)) {
                    // found
                    list.Add(r);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Every enabled root item, whether researched or not.
    /// </summary>
    public List<Research> GetAllBlueprints() {
        List<Research> list = new List<Research>();
        for (int i = 0; i < researchable.Length; i++) {
            Research r = researchable[i];
            if (r.disabled) continue;

            if (string.IsNullOrEmpty(r.parent)) {
                // available
                list.Add(r);
            }
        }

        return list;
    }

    /// <summary>
    /// Reads persisted unlocks, not tempResearch, so it ignores research done only this session.
    /// </summary>
    public List<Research> GetResearchDone() {
        List<Research> list = new List<Research>();
        for (int i = 0; i < researchable.Length; i++) {
            Research r = researchable[i];
            if (IsResearchedCampaign(r.name)) {
                // available
                list.Add(r);
            }
        }

        return list;
    }

    public Research[] GetAllResearch() {
        return researchable;
    }

    public Pickup GetResourcePickup() {
        return resourcePickupPrefab;
    }

    public Texture2D GetResourceIcon() {
        return resourceIcon;
    }


    /// <summary>
    /// Stops at the first match; with ignoreCost it only asks whether anything has its
    /// prerequisites met.
    /// </summary>
    public bool ResearchAvailable(bool ignoreCost = false) {
        for (int i = 0; i < researchable.Length; i++) {
            Research r = researchable[i];
            if (r.disabled) continue;
            if (!IsResearched(r.name)) {
                if (HavePrerequisites(r)) {
                    if (ignoreCost || r.cost <= resource) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public List<Research> ResearchesAvailable() {
        List<Research> list = new List<Research>();
        for (int i = 0; i < researchable.Length; i++) {
            Research r = researchable[i];
            if (r.disabled) continue;
            if (!IsResearched(r.name)) {
                if (HavePrerequisites(r)) {
                    if (r.cost <= resource) {
                        list.Add(r);
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Unlike the overload above, this one ignores cost.
    /// </summary>
    public List<Research> ResearchesAvailable(Research.Category category) {
        List<Research> list = new List<Research>();
        for (int i = 0; i < researchable.Length; i++) {
            Research r = researchable[i];
            if (r.category != category) continue;
            if (r.disabled) continue;
            if (!IsResearched(r.name)) {
                if (HavePrerequisites(r)) {
                    list.Add(r);
                }
            }
        }
        return list;
    }

    #endregion // get researchable stuff

    #region // resource related stuff
    // --- RESOURCE SAVING LOADING STUFF
    public void LoadResources() {
        resource = XPlayerPrefs.GetInt("resources-forest", 0);
    }
    /// <summary>
    /// Collected resources are logged once and reset, so repeated saves do not log the same amount
    /// twice.
    /// </summary>
    public void SaveResources() {
        XPlayerPrefs.SetInt("resources-forest", resource);
        if (collected > 0) {
            WebSocial.instance.LogResourceChange(collected, "collected from " + Application.loadedLevelName);
        }
        collected = 0;
    }

    /// <summary>
    /// Forces the storage write immediately instead of waiting for a later Save.
    /// </summary>
    public void AddResourceCampaign(int amount) {
        resource += amount;
        SaveResources();
        XPlayerPrefs.Save();
    }

    /// <summary>
    /// In-level collection: spending (negative amounts) is not counted in collected, and nothing is
    /// written to storage until SaveResources runs.
    /// </summary>
    public void AddResource(int amount) {
        resource += amount;
        if (amount > 0) {
            collected += amount;
        }
        this.lastCollectedTime = NetworkManager.time;

        CheckResearchCosts();

        // Only the master forwards positive amounts, so other clients do not re-send the same
        // pickup.
        if (NetworkManager.connected && NetworkManager.isMaster && amount > 0) {
            NetworkManager.instance.RemoteAddResource(amount);
        }
        GameEventManager.instance.OnPlayerChange(Player.me);
    }

    public Texture2D GetTexture() {
        return resourceIcon;
    }

    /// <summary>
    /// Deletes unlock keys for every item and for every name listed as an additional requirement,
    /// then zeroes and saves the resource.
    /// </summary>
    public void ClearResearch() {
        foreach (Research x in researchable) {
            for (int i = 0; i < x.additionalRequirements.Length; i++) {
                if (XPlayerPrefs.HasKey("research-unlock-" + x.additionalRequirements[i])) {
                    XPlayerPrefs.DeleteKey("research-unlock-" + x.additionalRequirements[i]);
                }
            }
            if (XPlayerPrefs.HasKey("research-unlock-" + x.name)) {
                XPlayerPrefs.DeleteKey("research-unlock-" + x.name);
            }
        }
        resource = 0;
        SaveResources();
        tempResearch = new Dictionary<string, int>();
        XPlayerPrefs.Save();
    }

    public void ClearTempResearch() {
        tempResearch.Clear();
    }

    /// <summary>
    /// Includes everything in tempResearch, which after Initialise also holds persisted unlocks;
    /// unknown names add null entries.
    /// </summary>
    public List<Research> GetResearchedThisLevel() {
        List<Research> found = new List<Research>();
        foreach (KeyValuePair<string, int> x in tempResearch) {
            found.Add(GetResearch(x.Key));
        }
        return found;
    }

    public void SaveResearch() {
        foreach (KeyValuePair<string, int> x in tempResearch) {
            SetResearchedCampaign(x.Key);
        }
    }

    /// <summary>
    /// Marks every enabled item not yet persisted as researched for this session only.
    /// </summary>
    public void ResearchAllTemp() {
        foreach (Research x in researchable) {
            if (x.disabled) continue;
            if (!XPlayerPrefs.HasKey("research-unlock-" + x.name)) {
                tempResearch[x.name] = UNLOCKED;
            }
        }
    }

    public void SetResearched(string name) {
        tempResearch[name] = UNLOCKED;
    }

    /// <summary>
    /// Logging and analytics fire only the first time a name is persisted.
    /// </summary>
    public void SetResearchedCampaign(string name) {
        if (!XPlayerPrefs.HasKey("research-unlock-" + name)) {
            XPlayerPrefs.SetInt("research-unlock-" + name, UNLOCKED);
            WebSocial.instance.LogResearch(name);
            Analytics.instance.Event("researched", name);
        }
    }

    /// <summary>
    /// Stored value for unlock keys; checks look only at whether the key exists.
    /// </summary>
    const int UNLOCKED = 1;

    /// <summary>
    /// Answers from the session set, not storage, so it reflects this session's research as well as
    /// persisted unlocks loaded by Initialise.
    /// </summary>
    public bool IsResearched(string name) {
        // used to unlock all for testing demo content
        if (isDemo && unlockAllForDemo) {
            return true;
        }

        bool researched = false;
        // An empty name means no requirement, so it counts as researched.
        if (name == string.Empty) {
            researched = true;
        } else if (isDemo && notInDemo.ContainsKey(name)) {
            researched = false;
        } else {
            researched = tempResearch.ContainsKey(name);
        }
        return researched;
    }

    ///
    /// used for checking if research can be done
    ///
    public bool IsResearchedCampaign(string name) {
        // Same empty-name rule as IsResearched, but reads persisted keys directly.
        if (name == string.Empty) {
            return true;
        }
        return XPlayerPrefs.HasKey("research-unlock-" + name);
    }


    public int GetPlayerLevel() {
        return 1;
    }

    /// <summary>
    /// Names researched in this session, including persisted unlocks copied in by Initialise;
    /// values are always UNLOCKED.
    /// </summary>
    private IDictionary<string, int> tempResearch = new Dictionary<string, int>();


    /// <summary>
    /// True only when the item has a parent, that parent is researched, and every additional
    /// requirement is researched; root items always return false.
    /// </summary>
    public bool HavePrerequisites(Research r) {
        Research parent = r.GetParent();

        if (parent == null) {
            return false;
        }

        if (parent != null) {
            if (!IsResearched(parent.name)) return false;
        }
        for (int i = 0; i < r.additionalRequirements.Length; i++) {
            if (!IsResearched(r.additionalRequirements[i])) return false;
        }

        return true;
    }

    /// <summary>
    /// Walks up through unresearched ancestors; succeeds if the additional requirements along the
    /// way are met up to the nearest researched ancestor or the root.
    /// </summary>
    public bool HaveBlueprints(Research r) {
        for (int i = 0; i < r.additionalRequirements.Length; i++) {
            if (!IsResearched(r.additionalRequirements[i])) return false;
        }
        Research parent = r.GetParent();
        if (parent != null) {
            if (!IsResearched(parent.name)) return HaveBlueprints(parent);
        }

        return true;
    }

    /// <summary>
    /// Returns false and changes nothing unless prerequisites are met, the cost is affordable and
    /// the item is not yet researched.
    /// </summary>
    public bool DoResearch(Research r) {
        if (HavePrerequisites(r) && resource >= r.cost && !IsResearched(r.name)) {
            Debug.Log("RESEARCHED SOMETHING");

            // The new balance is saved before the unlock is persisted, and both are flushed
            // together by the Save call below.
            resource -= r.cost;
            WebSocial.instance.LogResourceChange(-r.cost, "Researching " + r.name);
            SaveResources();
            SetResearchedCampaign(r.name);
            SetResearched(r.name);

            XPlayerPrefs.Save();
            GameEventManager.instance.OnResearched(r);

            // Rebuilt last so availability and newStuff reflect the new unlock and the lowered
            // balance.
            ConfigureResearchTrees();

            return true;
        }

        return false;
    }
    #endregion // resource related stuff
    /// <summary>
    /// Logs the whole balance as a negative change before zeroing it and flushing storage.
    /// </summary>
    public void ClearResources() {
        int last = resource;
        WebSocial.instance.LogResourceChange(-last, "CLEARING RESOURCES");
        resource = 0;
        SaveResources();
        XPlayerPrefs.Save();
    }

    public static int GetSavedResources() {
        return XPlayerPrefs.GetInt("resources-forest", 0);
    }

    /// <summary>
    /// Writes storage directly and also updates the live balance, which starts a count animation.
    /// </summary>
    public static void SetStaticResources(int forest) {
        XPlayerPrefs.SetInt("resources-forest", forest);
        instance.resource = forest;
    }

    /// <summary>
    /// Entries that are not strings are skipped; unlocks go to storage only, so tempResearch picks
    /// them up on the next Initialise.
    /// </summary>
    public static void SetStaticResearch(List<object> research) {
        for (int i = 0; i < research.Count; i++) {
            // something to be researched
            var r = research[i] as string;
            if (r != null) {
                XPlayerPrefs.SetInt("research-unlock-" + r, UNLOCKED);
            }
        }
    }

    public static void SetStaticConsumables(IDictionary<string, object> consumableData) {
        foreach (KeyValuePair<string, object> x in consumableData) {
            // set some consumables
            var value = x.Value as string;
            // Each value must be a numeric string; anything else makes int.Parse throw.
            var amount = int.Parse(value);
            AddStaticConsumable(x.Key, amount);
        }
    }

    public static void AddStaticResearch(string research) {
        XPlayerPrefs.SetInt("research-unlock-" + research, UNLOCKED);
    }

    /// <summary>
    /// Adds to the stored count instead of replacing it.
    /// </summary>
    public static void AddStaticConsumable(string consumable, int amount) {
        int prvAmount = XPlayerPrefs.GetInt("consumables-" + consumable, 0);
        XPlayerPrefs.SetInt("consumables-" + consumable, prvAmount + amount);
    }

    /// <summary>
    /// Adds to both stored and live balances; the live one is updated only when a manager exists.
    /// </summary>
    public static void AddStaticResources(int forest) {
        XPlayerPrefs.SetInt("resources-forest", forest + XPlayerPrefs.GetInt("resources-forest", 0));
        if (instance) {
            instance.resource += forest;
        }
    }
}
