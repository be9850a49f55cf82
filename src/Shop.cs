/*
 * Runs the in-game shop as a MonoBehaviour singleton: it holds the product categories, decides
 * whether each product is researched, locked out, purchased or affordable, draws the shortcut bar
 * with Unity's immediate-mode GUI, and reads keyboard and gamepad shop input. A purchase starts in
 * DrawShortcuts or LateUpdate and enters BuyProduct. A non-master client pays its diamonds locally
 * and asks the master by RPC; the master's three-argument BuyProduct then spawns or applies the
 * item, charges gold and broadcasts the purchased key. The purchased dictionary is keyed by the
 * lowercased product name, or by name plus player name, and the lockout, upgrade-visibility and
 * cheapest-item checks all read it. LateUpdate clears the selling flag, moves the gamepad
 * selection indices and computes the bar's slide offset, which DrawShortcuts then reads. The
 * component also pools arc beams drawn to a collection point and keeps static global and
 * per-player deployable counts that raise consumable diamond prices.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class Shop : MonoBehaviour {
    /// <summary>
    /// One pooled arc drawn from a source transform to the collection point. enabled marks the pool
    /// slot as in use, separately from the renderer's own enabled flag. beamTime is the
    /// NetworkManager.time at which the arc expires.
    /// </summary>
    public class ArcBeam {
        public LineRenderer renderer;
        public Transform start;
        public Transform end;
        public float beamTime;
        public bool enabled;
    }
    private static Shop _instance;
    /// <summary>
    /// Resolves lazily with FindObjectOfType and caches the result. When no Shop exists, the
    /// warning is logged and the field stays null, so every later access repeats the scene search
    /// until a Shop appears.
    /// </summary>
    public static Shop instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(Shop)) as Shop;
                if (_instance == null) {
                    Debug.LogWarning("Expensive find object");
                }
            }
    
            return _instance;
        }
    }

    /// <summary>
    /// Main beam, drawn from beamTransform straight up while beaming is set. UpdateBeam switches it
    /// off once NetworkManager.time passes beamTime.
    /// </summary>
    public LineRenderer beam;
    public LineRenderer arcBeamPrefab;
    /// <summary>
    /// Seconds the main beam lasts after each CollectionBeam call. Arc beams are timed to 0.9 of
    /// this, so they finish before the main beam does.
    /// </summary>
    public float beamDuration = 1.0f;
    float beamTime;
    bool beaming;
    Transform beamTransform;
    /// <summary>
    /// Pool of arc beams, grown lazily up to maxBeams entries. activeBeams maps each source
    /// transform to the pool entry currently drawing its arc, so one source never holds two arcs.
    /// </summary>
    List<ArcBeam> arcBeams = new List<ArcBeam>();
    int maxBeams = 5;
    IDictionary<Transform, ArcBeam> activeBeams = new Dictionary<Transform, ArcBeam>();
    public Texture2D shopBlankScreenTexture;

    public List<ProductCategory> categories = new List<ProductCategory>();

    /// <summary>
    /// Category name to product name to product. GetPurchaseable builds it on its first call, so
    /// categories changed after that call are not seen by lookups.
    /// </summary>
    IDictionary<string, IDictionary<string, Purchaseable>> purchaseLookup;
    /// <summary>
    /// Keys are lowercased product names for shared purchases, or "name-playername" for per-player
    /// upgrades. BuyProduct, the Collect methods and RPCs fill it; IsPurchased, IsLockedOut and
    /// IsUnavailableUpgrade read it.
    /// </summary>
    IDictionary<string, bool> purchased = new Dictionary<string, bool>();
    /// <summary>
    /// Lowest gold cost among researched products that are still buyable, or -1 when nothing is
    /// researched. CanPurchaseSomething compares it against the level's gold.
    /// </summary>
    int cheapestItem;

    /// <summary>
    /// One shop entry configured in the inspector. Gold prices are stored in cost units that the UI
    /// divides by 20. Diamond prices grow with how many of the consumable are already deployed. The
    /// internal string fields cache lowercased lookup keys for the purchased dictionary.
    /// </summary>
    [System.Serializable]
    public class Purchaseable
    {
        public Texture2D icon;
        public PurchaseType purchaseType;
        public string[] purchaseRequirements;
        [Comment("Required research - this should match a piece of research in the research manager. Not required for turrets (will use the turret's research requirements)")]
        public string researchName = string.Empty;
        /// <summary>
        /// Filled lazily by IsLockedOut, in parallel with purchaseRequirements: lowercased shared
        /// keys and lowercased player-specific keys. This avoids building strings every GUI frame.
        /// </summary>
        internal string[] purchaseRequirementsStr;
        internal string[] purchaseRequirementsPlayerStr;
        [Comment("Gold cost - strawberries*20")]
        public int cost;
        /// <summary>
        /// Built once by GetStrCost. Nothing clears it, so a later change to cost does not change
        /// the label.
        /// </summary>
        private string strCost;
        int lastDiamondCost = 0;
        [Comment("Diamond cost")]
        public int diamonds;  //aka strawberries
        private string strDiamondCost = string.Empty;
        [Comment("The turret to buy, if it's a turret, null otherwise")]
        public TurretAI turret;
        [Comment("Number of deployables in a crate when bought - e.g. 4 for mines, 1 for a pet")]
        public int count = 1;
        [Comment("Deployable to buy, if a consumable, null otherwise")]
        public Deployable consumable;
        [Comment("Should the price for this consumable only go up for my purchases or globally (i.e. is it a pet - if so, true)")]
        public bool personalConsumable;
            
        [Comment("Max number deployed, 0 for no limit")]
        public int deployLimit;
        [Comment("If last upgrade in a chain - e.g. top level armour, tick this.")]
        public bool isFinalUpgrade;
        public string name = string.Empty;
        /// <summary>
        /// Filled on first use by IsPurchased from Player.me's name. Afterwards they keep that
        /// value even if the local player's name changes.
        /// </summary>
        internal string playerKey = string.Empty;
        internal string purchaseKey = string.Empty;
        [Comment("Play this voice clip when purchased, if not set will play the default purchase sound")]
        public AudioClip purchaseSound;
        public string shortcut = string.Empty;
        public string gameplayFunction = "gameplay function here";
        public string description = "a description here";

        /// <summary>
        /// A cost left at zero falls back to the turret's cost and is written back into the field,
        /// so the lookup happens once. A zero cost with no turret stays zero, which DrawShortcut
        /// treats as having no gold price.
        /// </summary>
        public int GetCost() {
            if(cost == 0 && turret != null) {
                cost = turret.cost;
                return cost;
            }
            return cost;
        }
  
        /// <summary>
        /// Integer division by 20 turns stored cost into the displayed price. For example, a cost
        /// of 450 shows as "22". The string is cached on the first call.
        /// </summary>
        public string GetStrCost() {
            if(strCost == null) {
                strCost = string.Empty + (GetCost() / 20);
            }
            return strCost;
        }


        /// <summary>
        /// Price grows by a factor of 1.5 for every full or partial crate already deployed. For
        /// example, diamonds 10, count 4 and 5 deployed gives ceil(5/4) = 2 crates, so floor(10 ×
        /// 1.5²) = floor(22.5) = 22. With nothing deployed, or no consumable, the base diamonds are
        /// returned.
        /// </summary>
        public int GetDiamondCost() {
            int deployed = 0;
            if(consumable) {
                // Personal consumables count only the local player's deployed copies through the
                // "playername-basename" key. Others pass a null player and read the global count
                // for the base name.
                if(personalConsumable) {
                    deployed = Mathf.CeilToInt((Shop.GetDeployableCount(Player.me, consumable.baseName) / (1.0f*count)));
                } else {
                    deployed = Mathf.CeilToInt((Shop.GetDeployableCount(null, consumable.baseName) / (1.0f*count)));
                }
            }
            
            if(deployed > 0) {
                return Mathf.FloorToInt(diamonds * Mathf.Pow(1.5f, deployed));
            }
            return diamonds;
        }
  
        /// <summary>
        /// Rebuilds the label when the current cost differs from lastDiamondCost. A zero cost gives
        /// an empty label, so free items show no diamond price.
        /// </summary>
        public string GetStrDiamondCost() {
            int curCost = GetDiamondCost();
            if(curCost != lastDiamondCost) {
                if(curCost == 0) {
                    strDiamondCost = string.Empty;   
                } else {
                    strDiamondCost = string.Empty + curCost;
                }
            }
            
            return strDiamondCost;
        }
    };

    /// <summary>
    /// Picks the buying path in BuyProduct and the drawing and input branch for a category. TURRET
    /// is the single carried turret, MINITURRET fills mounted slots, CONSUMABLE stores deployables,
    /// and OTHER is a one-off upgrade tracked in the purchased dictionary.
    /// </summary>
    public enum PurchaseType
    {
        TURRET,
        MINITURRET,
        OTHER,
        CONSUMABLE
    }

    /// <summary>
    /// A group of products shown as one shortcut button. hideMe hides the button while the bar is
    /// sliding away. isGrid is rewritten each GUI frame by DrawShortcuts when the product list
    /// wraps into a second column.
    /// </summary>
    [System.Serializable]
    public class ProductCategory {
        public string name = string.Empty;
        public string description = string.Empty;
        public Purchaseable[] products;
        public Texture2D icon;
        internal bool hideMe = false;
        internal bool isGrid = false;
        public PurchaseType categoryType;
    }

    /// <summary>
    /// Closing the category returns the bar to showing only its category buttons.
    /// </summary>
    public void ClearCategory() {
        selectedCategory = null;
    }
    
    /// <summary>
    /// Each call moves the main beam's expiry to now plus beamDuration, so repeated collections
    /// keep it alive.
    /// </summary>
    public void CollectionBeam(Transform t) {
        beamTransform = t;
        beaming = true;
        beam.enabled = true;
        beamTime = NetworkManager.time + beamDuration;
    }

    /// <summary>
    /// Also draws an arc from source to t. A source that already has an arc only has its timer
    /// refreshed. Otherwise a free pool slot is used or created; when all maxBeams are busy, the
    /// arc that ends soonest is reassigned.
    /// </summary>
    public void CollectionBeam(Transform source, Transform t) {
        CollectionBeam(t);
        if (activeBeams.ContainsKey(source)) {
            // update the active beam
            activeBeams[source].beamTime = NetworkManager.time + 0.9f * beamDuration;
        } else {
            // see if a new one is available
            int beamCount = arcBeams.Count;
            ArcBeam oldestBeam = null;
            float oldestBeamTime = -1;


            bool found = false;
            // Indices past the current pool size create new entries, so the pool grows one entry
            // per call that needs it. Enabled entries are skipped, but the one with the smallest
            // beamTime is remembered.
            for (int i = 0; i < maxBeams; ++i) {
                ArcBeam arcb;
                // if we haven't created the full poll yet, try to create a new one
                if (i >= beamCount) {
                    // The renderer is instantiated from arcBeamPrefab, and the entry is added to
                    // the pool before being configured below.
                    arcb = new ArcBeam();
                    arcb.renderer = Instantiate(arcBeamPrefab) as LineRenderer;
                    arcBeams.Add(arcb);
                    found = true;
                } else {
                    if (arcBeams[i].enabled) {
                        // keep track of the one finishing the soonest
                        if (oldestBeamTime == -1 || oldestBeamTime > arcBeams[i].beamTime) {
                            oldestBeam = arcBeams[i];
                            oldestBeamTime = arcBeams[i].beamTime;
                        }
                        continue;
                    }
                    
                    // found an empty one to use
                    arcb = arcBeams[i];
                }

                // Claims the slot: it is marked in use, mapped to its source and pointed at the
                // new endpoints. Its arc expires at 0.9 × beamDuration from now.
                arcb.enabled = true;
                activeBeams[source] = arcb;
                arcb.renderer.enabled = true;
                arcb.start = source;
                arcb.end = t;
                arcb.beamTime = NetworkManager.time + 0.9f * beamDuration;
                found = true;
                break;
            }

            // Reaching here means every pool entry was busy, so the loop recorded the one with the
            // earliest beamTime. That entry's old source mapping is removed before the entry is
            // reassigned, so the dictionary never keeps two sources pointing at one beam.
            if (!found) {
                // we didn't find an empty one, take the one finishing soon
                activeBeams.Remove(oldestBeam.start);
                oldestBeam.enabled = true;
                activeBeams[source] = oldestBeam;
                oldestBeam.renderer.enabled = true;
                oldestBeam.start = source;
                oldestBeam.end = t;
                oldestBeam.beamTime = NetworkManager.time + 0.9f * beamDuration;
            }
        }
        // Lays out the geometry immediately, so the new beam appears on the same frame instead of
        // waiting for LateUpdate.
        UpdateBeam();
    }

    /// <summary>
    /// Runs from CollectionBeam and, while beaming, from LateUpdate. It either shuts everything off
    /// once the main beam has expired, or redraws every live arc and drops finished ones.
    /// </summary>
    void UpdateBeam() {
        if (NetworkManager.time > beamTime) {
            beam.enabled = false;
            beaming = false;

            // turn off all the lingering beams
            foreach (KeyValuePair<Transform, ArcBeam> kvp in activeBeams) {
                ArcBeam arcBeam = kvp.Value;
                arcBeam.enabled = false;
                arcBeam.renderer.enabled = false;
            }
            // Replaced with a fresh dictionary instead of cleared, after every pooled beam has
            // been disabled so the pool entries can be reused.
            activeBeams = new Dictionary<Transform, ArcBeam>();
            return;
        }
        
        // draw an arc from the creep to the credit collector
        List<Transform> clear = new List<Transform>();
        // Expired keys are collected into clear and removed after the loop, because removing from
        // a Dictionary while enumerating it throws.
        foreach (KeyValuePair<Transform, ArcBeam> kvp in activeBeams) {
            Transform key = kvp.Key; 
            ArcBeam arcBeam = kvp.Value; 
            if (arcBeam.enabled) {
                // An arc also ends when either endpoint transform has been destroyed, which avoids
                // reading the position of a missing object.
                if (NetworkManager.time > arcBeam.beamTime || arcBeam.end == null || arcBeam.start == null) {
                    // mark as finished
                    arcBeam.enabled = false;
                    arcBeam.renderer.enabled = false;
                    clear.Add(key);
                } else {
                    int pointCount = 8;
                    arcBeam.renderer.SetVertexCount(pointCount);
                    Vector3 delta = arcBeam.end.position - arcBeam.start.position;
                    float baseHeight = 2.5f;
                    float arc = 10;
                    for (int i = 0; i < pointCount; ++i) {
                        float frac = 1.0f * i / (pointCount - 1);
                        // parabolic curve
                        // http://gamedev.stackexchange.com/questions/28608/using-a-parabola-equation-in-a-projectile
                        float height = arc * Mathf.Pow(frac - 0.5f, 2);
                        // Height along the arc is 2.5 − 10 × (frac − 0.5)². At frac 0 and frac 1
                        // it is 2.5 − 2.5 = 0, so the arc touches both endpoints. At frac 0.5 it
                        // peaks at 2.5 units above the straight line. Eight points give seven
                        // segments.
                        height = (baseHeight - height);
                        // Each point moves linearly from start toward end and is then lifted
                        // straight up by the parabola height.
                        arcBeam.renderer.SetPosition(i, arcBeam.start.position + (delta * frac) + (height * Vector3.up));
                    }
                }
            } else {
                arcBeam.renderer.enabled = false;
                clear.Add(key);
            }
        }

        // remove the dead beams
        for (int i = 0; i < clear.Count; ++i) {
            activeBeams.Remove(clear[i]);
        }

        // keep drawing the main beam
        beam.SetVertexCount(2);
        // The main beam is a two-point vertical line from beamTransform to 50 units above it. It
        // needs beamTransform set, which CollectionBeam guarantees.
        beam.SetPosition(0, beamTransform.position);
        beam.SetPosition(1, beamTransform.position + (Vector3.up * 50));
    }

    /// <summary>
    /// Static counts of deployables keyed by base name (all players) and by "playername-basename"
    /// (one player). GetDiamondCost and the deploy limits read these counts.
    /// </summary>
    static IDictionary<string, int> deployableCount = new Dictionary<string, int>();

    /// <summary>
    /// Skipped outside play mode, so edit-time instances leave the static counts and components
    /// untouched.
    /// </summary>
    void Awake() {
        if(!Application.isPlaying) {
            return;
        }
        
        // Static fields outlive scene loads, so the counts are reset here so that a new Shop does
        // not inherit counts from an earlier one.
        deployableCount = new Dictionary<string, int>();
        beam.enabled = false;
        photonView = GetComponent<PhotonView>();
        selectedCategory = null;
    }
    
    /// <summary>
    /// Skipped outside play mode, like Awake.
    /// </summary>
    void Start() {
        if(!Application.isPlaying) {
            return;
        }
        
        // Scheduled by method name after 0.1 seconds. Renaming CalculateCheapestItem silently
        // stops this call.
        Invoke("CalculateCheapestItem", 0.1f);
        shopAvailableChangeTime = NetworkManager.time;
        // Uses the time of the curve's last key as the ramp length for the turret and deployable
        // scale factors. The curve needs at least one key, or the index is −1.
        scaleActiveTurretDuration = scaleActiveTurretUpgradeCurve.keys[scaleActiveTurretUpgradeCurve.length-1].time;
    }

    /// <summary>
    /// Returns on the first researched product. An empty products array yields false, which keeps
    /// the category locked.
    /// </summary>
    public bool IsAnythingResearched(ProductCategory cat) {
        for(int i=0; i<cat.products.Length; i++) {
            if(IsResearched(cat.products[i])) {
                return true;
            }
        }
        return false;
    }

    public bool shopOpen = true;

    /// <summary>
    /// Unlike CanAffordAnything, this ignores price and uses the full IsLockedOut rules. It then
    /// skips turrets while one is carried (unless a sale happened this frame), mini turrets without
    /// a rail, and consumables while any deployable is stored.
    /// </summary>
    public bool CanPurchaseAnything(ProductCategory cat) {
        for(int i=0; i<cat.products.Length; i++) {
            if(IsResearched(cat.products[i]) && !IsLockedOut(cat.products[i])) {
                // The selling flag lets a turret be bought in the same frame its predecessor was
                // sold, until the next LateUpdate clears the flag.
                if(cat.products[i].purchaseType == PurchaseType.TURRET && (Player.me.currentTurret && !selling)) {
                    continue;
                }
                if(cat.products[i].purchaseType == PurchaseType.MINITURRET && Player.me.multiTurret <= 0){
                    continue;
                }
                if(cat.products[i].purchaseType == PurchaseType.CONSUMABLE && Player.me.deployables.deployablesStored != 0) {
                    continue;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks research, one-off purchase state, the same type blocks as CanPurchaseAnything, gold,
    /// and diamonds. The diamond check runs only for products with a non-zero base diamond price.
    /// </summary>
    public bool CanAffordAnything(ProductCategory cat) {
        for(int i=0; i<cat.products.Length; i++) {
            Purchaseable p = cat.products[i];
            if(IsResearched(p) && !IsPurchased(p)) {
                if(p.purchaseType == PurchaseType.TURRET && (Player.me.currentTurret && !selling)) {
                    continue;
                }
                if(p.purchaseType == PurchaseType.MINITURRET && Player.me.multiTurret <= 0) {
                    continue;
                }
                if(p.purchaseType == PurchaseType.CONSUMABLE && Player.me.deployables.deployablesStored != 0) {
                    continue;
                }
                if(p.GetCost() > Level.instance.gold) {
                    continue;
                }
                if(p.diamonds > 0 && p.GetDiamondCost() > ResearchResourceManager.instance.resource) {
                    continue;
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Looks only in the category literally named "Consumables", so a consumable placed in another
    /// category cannot be resolved this way.
    /// </summary>
    public Deployable GetDeployable(string name) {
        Purchaseable p = GetPurchaseable("Consumables", name);
        if(p != null) {
            return p.consumable;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Returns null when either the category or the product name is unknown.
    /// </summary>
    public Purchaseable GetPurchaseable(string category, string name) {
        if(purchaseLookup == null) {
            purchaseLookup = new Dictionary<string, IDictionary<string, Purchaseable>>();
            for(int i=0; i<categories.Count; i++) {
                for(int j=0; j<categories[i].products.Length; j++) {
                    if(!purchaseLookup.ContainsKey(categories[i].name)) {
                        purchaseLookup[categories[i].name] = new Dictionary<string, Purchaseable>();
                    }
                    // Within a category a later product with the same name overwrites the earlier
                    // one. A category with no products gets no entry at all.
                    purchaseLookup[categories[i].name][categories[i].products[j].name] = categories[i].products[j];
                }
            }
        }
        if(purchaseLookup.ContainsKey(category) && purchaseLookup[category].ContainsKey(name)) {
            return purchaseLookup[category][name];
        }
        return null;
    }

    void GCCollect() {
        System.GC.Collect();
    }

    /// <summary>
    /// Compares gold only, so a product that also needs diamonds can make this true while CanAfford
    /// is false.
    /// </summary>
    public bool CanPurchaseSomething() {
        if(!Player.me) {
            return false;
        }
        if(cheapestItem >= 0) {
            if(Level.instance.gold >= cheapestItem) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Scans every researched product and keeps the lowest GetCost. One-off OTHER products already
    /// in the purchased dictionary are ignored. For example, researched costs 300, 120 and 800 give
    /// 120. With nothing researched the result is −1.
    /// </summary>
    void CalculateCheapestItem() {
        cheapestItem = -1;
        for(int i=0; i<categories.Count; i++) {
            for(int j=0; j<categories[i].products.Length; j++) {
                Purchaseable p = categories[i].products[j];
                if(IsResearched(p)) {
                    if(p.purchaseType == PurchaseType.OTHER && purchased.ContainsKey(p.name)) {
                        continue;
                    }
                    int cost = p.GetCost();
                    if(cost < cheapestItem || cheapestItem < 0) {
                        cheapestItem = cost;
                    } 
                }
            }
        }
    }

    /// <summary>
    /// Turret and mini turret products with a turret assigned are judged by the turret's
    /// researchName. All other products are judged by their own researchName.
    /// </summary>
    public bool IsResearched(Purchaseable p) {
        if(p.purchaseType == PurchaseType.TURRET || p.purchaseType == PurchaseType.MINITURRET) {
            if(p.turret) {
                return ResearchResourceManager.instance.IsResearched(p.turret.researchName);
            }
        }
        return ResearchResourceManager.instance.IsResearched(p.researchName);
    }

    /// <summary>
    /// Decides whether a product is left out of the list entirely. It is left out when any
    /// requirement is missing from the purchased keys, both shared and this player's, or when it is
    /// a bought non-final tier. A bought final tier stays visible so the GUI can label it FULL.
    /// </summary>
    public bool IsUnavailableUpgrade(Shop.Purchaseable p) {
        bool shouldRemove = false;
        for(int i=0; i<p.purchaseRequirements.Length; i++) {
            if(!purchased.ContainsKey(p.purchaseRequirements[i].ToLower()) && !purchased.ContainsKey(p.purchaseRequirements[i].ToLower() + "-" + Player.me.playerName.ToLower())) {
                shouldRemove = true;
                break;
            }
        }
        if(IsPurchased(p) && !p.isFinalUpgrade) {
            shouldRemove = true;
        }
        return shouldRemove;
    }

    /// <summary>
    /// The checks run in order of cost. The first three return true for a mini turret without a
    /// rail or free slot, a turret while one is carried and not selling, and a consumable while one
    /// is stored or its deploy limit is reached. A purchased one-off product is locked, and so is
    /// any product with an unmet requirement.
    /// </summary>
    public bool IsLockedOut(Purchaseable p) {
        if(p.purchaseType == PurchaseType.MINITURRET) {
            if(Player.me.multiTurret < 1) {
                return true;
            } else if(Player.me.MiniTurretSlots() < 1) {
                return true;
            }
        }

        if(p.purchaseType == PurchaseType.TURRET && Player.me.currentTurret != null && !selling) {
            return true;
        }
        if(p.purchaseType == PurchaseType.CONSUMABLE) {
            // A deployLimit of zero means no limit. Otherwise the local player's deployed count
            // for this base name must stay below the limit.
            if(Player.me.deployables.deployablesStored > 0 || (p.deployLimit > 0 && GetDeployableCount(Player.me, p.consumable.baseName) >= p.deployLimit)) {
                return true;
            }
        }

        if(IsPurchased(p)) {
            return true;
        }

        // Both cache arrays are sized together on the first call. They assume purchaseRequirements
        // never changes length afterwards.
        if(p.purchaseRequirementsStr == null){
            p.purchaseRequirementsStr = new string[p.purchaseRequirements.Length];
            p.purchaseRequirementsPlayerStr = new string[p.purchaseRequirements.Length];
        }
        
        for(int i = 0; i < p.purchaseRequirements.Length; i++) {
            if(p.purchaseRequirementsStr[i] == null) {
                p.purchaseRequirementsStr[i] = (p.purchaseRequirements[i].ToLower());
            }
            if(p.purchaseRequirementsPlayerStr[i] == null) {
                // The player-specific key is built with the local player's name at the time of the
                // first call and then reused.
                p.purchaseRequirementsPlayerStr[i] = (p.purchaseRequirements[i] + "-" + Player.me.playerName.ToLower()).ToLower();
            }

            if(!purchased.ContainsKey(p.purchaseRequirementsStr[i]) && !purchased.ContainsKey(p.purchaseRequirementsPlayerStr[i])) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only OTHER products count as purchased. Turrets, mini turrets and consumables can be bought
    /// repeatedly, so their entries in the dictionary do not lock them.
    /// </summary>
    public bool IsPurchased(Purchaseable p) {
        if(p.playerKey == null || p.playerKey == string.Empty) {
            p.playerKey = (p.name + "-" + Player.me.playerName).ToLower();
        }
        if(p.purchaseKey == null || p.purchaseKey == string.Empty) {
            p.purchaseKey = p.name.ToLower();
        }

        if(p.purchaseType == PurchaseType.OTHER) {
            if(purchased.ContainsKey(p.purchaseKey) || purchased.ContainsKey(p.playerKey)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Gold is checked first. Diamonds are checked only when the current, deploy-scaled diamond
    /// cost is above zero.
    /// </summary>
    public bool CanAfford(Purchaseable p) {
        int realCost = p.GetCost();
        if(Level.instance.gold >= realCost) {
            int realDiamondCost = p.GetDiamondCost();
            if(realDiamondCost > 0) {
                return ResearchResourceManager.instance.resource >= realDiamondCost;
            }

            return true;
        } 
        return false;
    }

    /// <summary>
    /// Builds a "category-position" label from one-based category and visible-product positions.
    /// For example, the second visible product in the third category returns "3-2". The first part
    /// equals i+1 for every index. An empty string means p is hidden or not listed.
    /// </summary>
    public string GetShortcut(Purchaseable p) {
        for(int i=0; i<categories.Count; i++) {
            int availIndex = 0;
            for(int j=0; j<categories[i].products.Length; j++) {
                if(!IsUnavailableUpgrade(categories[i].products[j])) {
                    if(categories[i].products[j] == p) {
                        return (i>0?(i+1):1) + "-" + (availIndex+1);
                    }
                    availIndex++;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Repeats DrawShortcuts' layout for the first button. The scaled button is centred on a
    /// five-button-wide strip and pushed by shopShortcutShowOffset button heights, so callers can
    /// hit-test the bar.
    /// </summary>
    public Rect ShopShortcutRect() {
        Rect buttonRect = XGUI.GScale(shortCutButton);
        buttonRect = XGUI.FlipY(buttonRect);
        float xOffset = buttonRect.width * 5.0f;
        buttonRect.x += Screen.width/2 - xOffset/2.0f;
        buttonRect.y += buttonRect.height*shopShortcutShowOffset;
        return buttonRect;
    }

    /// <summary>
    /// Cached from GUI.skin on the first DrawShortcuts call that finds scButtonStyle null. They
    /// must be read inside a GUI pass.
    /// </summary>
    GUIStyle scButtonStyle;
    GUIStyle scAccessStyle;
    GUIStyle scUpgradeStyle;
    GUIStyle scDeployStyle;
    GUIStyle scVerticalButtonStyle;
    GUIStyle scTextStyle;
    GUIStyle scTinyTextStyle;
    public Rect shortCutButton;
    public Rect verticalButtonRect;

    public Texture2D openShopButton;

    public Color shortcutExpensiveColor;
    public Color shortcutUpgradeUnavailableColor;
    public Color shortcutUnavailableColor;
    public Color shortcutFullColor;
    public Color shortcutSectionColor;
    public Color shortcutDeployColor;
    public Color shortcutHiddenColor;
    public Color shortcutExpensiveTextColor = Color.red;
    public AnimationCurve shopShortcutShowCurve;

    public Rect shortCutTextRect;
    public Rect shortCutGamepadIconRect;
    public Rect shortCutSellCostRect;
    public Rect shortCutUpgradeCostRect;
    public Rect shortCutDiamondRect;
    public Rect shortCutFullRect;

    public Rect shortCutInfoBGRect;
    public Rect shortCutInfoNameRect;
    public Rect shortCutInfoTextRect;
    public Rect shortCutInfoPowerRect;
    public Rect shortCutInfoRangeRect;
    public Rect shortCutInfoArmourRect;
    public Rect shortCutInfoCostRect;
    public Rect shortCutInfoCostIconRect;
    public Rect upgradedHoverIconRect;

    public AnimationCurve upgradeUnlockScaleCurve;
    public AnimationCurve upgradeUnlockAlphaCurve;
    public AnimationCurve sellUnlockAlphaCurve;
    public AnimationCurve shortcutUnlockScaleCurve;
    public AnimationCurve gamepadScaleCurve;
    public AnimationCurve shortcutLockScaleCurve;

    public AnimationCurve scaleActiveTurretUpgradeCurve;
    float scaleActiveTurretDuration;

    public Texture2D closeCategory;
    public Texture2D shortcutBarShadowTex;

    /// <summary>
    /// Each category's unlock and lock times are the NetworkManager.time at which it last entered
    /// that state. The scale curves are evaluated from those moments, and the upgrade time drives
    /// the bounce of the upgrade badge.
    /// </summary>
    IDictionary<ProductCategory, float> purchaseCategoryUnlockTime = new Dictionary<ProductCategory, float>();
    IDictionary<ProductCategory, float> purchaseCategoryLockTime = new Dictionary<ProductCategory, float>();
    IDictionary<ProductCategory, float> purchaseCategoryUpgradeTime = new Dictionary<ProductCategory, float>();

    public Color categoryTitleColour = Color.black;
    public Color categoryEmptyColour = Color.white;
    public Color expensiveTextColour = Color.red;
    public Color expensiveBuyButtonColour = Color.white;

    ////////////////////////////////    
    //  Shortcuts

    void CacheShortcutStyles() {
        // Each style is looked up by name in the active GUI skin. A missing name makes GetStyle
        // return a fallback style, not throw.
        scButtonStyle = GUI.skin.GetStyle("shop shortcut button");
        scDeployStyle = GUI.skin.GetStyle("shop shortcut button deploy");
        scVerticalButtonStyle = GUI.skin.GetStyle("shop shortcut button vertical");
        scTextStyle = GUI.skin.GetStyle("shop shortcut text");
        scTinyTextStyle = GUI.skin.GetStyle("shop shortcut text tiny");
        scAccessStyle = GUI.skin.GetStyle("shop shortcut button access");
        scUpgradeStyle = GUI.skin.GetStyle("shop shortcut button upgragde");
    }

    public Texture2D upgradingOverlay;
    public AnimationCurve selectCategorySlide;

    /// <summary>
    /// shopOpen feeds LateUpdate's slide animation. Hiding makes the bar slide out rather than
    /// vanish.
    /// </summary>
    public void Hide() {
        shopOpen = false;
    }

    public void Show() {
        shopOpen = true;
    }

    /// <summary>
    /// Distance the bar is currently pushed by its slide, in scaled pixels, for callers laying out
    /// around it.
    /// </summary>
    public float GetShopBarOffset() {
        return XGUI.GScale(shortCutButton).height * shopShortcutShowOffset;
    }

    /// <summary>
    /// Seconds that ramp up while the player holds a turret or a manually deployed item and ramp
    /// down otherwise. Both are clamped to [0, scaleActiveTurretDuration] and evaluated through
    /// scaleActiveTurretUpgradeCurve to scale those buttons.
    /// </summary>
    float turretScaleFactor;
    float deployableScaleFactor;

    void Update() {
        if(Player.me && !Player.me.dead) {
            if(Player.me.currentTurret) {
                // With a curve lasting 0.3 seconds, the turret button reaches full scale 0.3
                // seconds after pickup and shrinks back over the same time after dropping.
                turretScaleFactor += Time.deltaTime;
                if(turretScaleFactor > scaleActiveTurretDuration) {
                    turretScaleFactor = scaleActiveTurretDuration;
                }
            } else {
                turretScaleFactor -= Time.deltaTime;
                if(turretScaleFactor < 0) {
                    turretScaleFactor = 0;
                }
            }

            if(Player.me.deployables && Player.me.deployables.nextDeployable && Player.me.deployables.nextDeployable.manualDeploy) {
                deployableScaleFactor += Time.deltaTime;
                if(deployableScaleFactor > scaleActiveTurretDuration) {
                    deployableScaleFactor = scaleActiveTurretDuration;
                }
            } else {
                deployableScaleFactor -= Time.deltaTime;
                if(deployableScaleFactor < 0) {
                    deployableScaleFactor = 0;
                }
            }
        } else {
            // With no local player, or a dead one, both factors snap to zero instead of easing
            // down.
            turretScaleFactor = 0.0f;
            deployableScaleFactor = 0.0f;
        }

    }
    
    /// <summary>
    /// Draws the whole shop bar. It shows the deploy button, then one button per category. The
    /// selected category expands into upgrade and sell buttons, mini turret slot columns, or a
    /// product list that wraps at seven rows. It handles mouse and gamepad labels and decides
    /// whether the gamepad shop icon pulses. Purchases triggered here go through BuyProduct,
    /// DrawUpgradeButton or DrawSellButton.
    /// </summary>
    public void DrawShortcuts() {
        if(!Player.me) {
            return;
        }

        if(Player.me.dead) {
            return;
        }

        // Scale values come from Update's ramps, so the turret and deploy buttons grow while they
        // matter.
        float extraScale = scaleActiveTurretUpgradeCurve.Evaluate(turretScaleFactor);
        float deployableScale = scaleActiveTurretUpgradeCurve.Evaluate(deployableScaleFactor);

	    if(scButtonStyle == null) {
	        CacheShortcutStyles();
	    }


	    Rect buttonRect = XGUI.GScale(shortCutButton);
        buttonRect = XGUI.FlipY(buttonRect);
        GUI.color = Color.white;

        Rect shadowRect = new Rect(0.0f, 0.0f, Screen.width, buttonRect.height);
        shadowRect = XGUI.FlipY(shadowRect);

        // The bar is five buttons wide. Subtracting half of that from the screen centre centres
        // the strip.
        float xOffset = buttonRect.width * 5.0f;

        buttonRect.x += Screen.width/2 - xOffset/2.0f;
        // The slide offset is in button heights, so an offset of 1 moves the bar a full button
        // height.
        buttonRect.y += buttonRect.height*shopShortcutShowOffset;

        // Keeps the un-slid first-button position for the gamepad shop icon drawn at the end.
        Rect oldSectionRect = buttonRect;

	    GUI.DrawTexture(shadowRect, shortcutBarShadowTex);

	    /////////////
	    // Deployables

	    bool anythingPurchasable = false;
	    // The deploy button sits one width right of the first button, then three more when
	    // something is stored, which puts it four widths in.
	    Rect deployRect = buttonRect;
	    deployRect.x += deployRect.width;

	    if(Player.me.deployables.deployablesStored > 0) {
            deployRect.x += deployRect.width * 3;
            if(Player.me.deployables.nextDeployable.manualDeploy) {
                Matrix4x4 backupMatrix = GUI.matrix;
                // ScaleAroundPivot pivots at the button's bottom edge, so growing pushes the
                // button upward. The matrix is restored after the block.
                GUIUtility.ScaleAroundPivot(new Vector2(deployableScale, deployableScale), deployRect.center + new Vector2(0.0f, deployRect.height/2.0f));
                GUI.color = shortcutDeployColor;
                if(!canDeploy) {
                    GUI.color = shortcutExpensiveColor;
                }
                if(XGUI.Button(deployRect, Player.me.deployables.GetIcon(), scDeployStyle)) {
                    if(Player.me.Deploy()) {
                        GameGUIManager.instance.ClickSound();
                    } else {
                        PlayGUISound(failSound);   
                    }
                    // Cleared after a click, so no second deploy happens until LateUpdate polls
                    // CanDeploy again.
                    canDeploy = false;
                }

                if(XInput.inputType == XInput.InputType.MOUSE && selectedCategory == null) {
                    Rect bgRect = XGUI.GScale(shortCutTextRect);
                    bgRect.x += deployRect.x;
                    bgRect.y += deployRect.y;
                    // The "5" matches LateUpdate's Alpha5 deploy key and is shown only with the
                    // mouse when no category is open.
                    GUI.Label(bgRect, "5", scTextStyle);
                } else if(selectedCategory != null && selectedCategory.categoryType == Shop.PurchaseType.CONSUMABLE && XInput.inputType == XInput.InputType.GAMEPAD) {
                    Rect bgRect = XGUI.GScale(shortCutTextRect);
                    bgRect.x += deployRect.x;
                    bgRect.y += deployRect.y;
                    Debug.Log("GAMEPAD SELECTED DEPLOY");
                    GUI.DrawTexture(bgRect, gamepadPurchaseButtonIcon);
                } else if(XInput.inputType == XInput.InputType.GAMEPAD) {
                    Rect bgRect = XGUI.GScale(shortCutGamepadIconRect);
                    bgRect.x += deployRect.x;
                    bgRect.y += deployRect.y;
                    GUI.DrawTexture(bgRect, gamepadDeployButtonIcon);
                }
                GUI.matrix = backupMatrix;
            }
        }
        
		// Non-deploy buttons are pushed by the slide offset a second time, so they travel twice as
		// far as the deploy button. The mini turret category undoes one step below.
		float extraOffset = buttonRect.height * shopShortcutShowOffset;
        buttonRect.y += extraOffset;

        // The bar counts as shown while the slide offset is below 1. This gates buying and selling
        // in the mini turret columns.
        bool hasPurehasedUpgrade = shopShortcutShowOffset < 1.0f;

  	    bool hasTurretUpgrade = false;
	    // An upgrade is offered only when the carried turret is not already upgrading, can
	    // upgrade, and its upgrade cost fits in the current gold.
	    if(Player.me.currentTurret && !Player.me.currentTurret.upgrading && Player.me.currentTurret.CanUpgrade() && Player.me.currentTurret.upgrade.cost <= Level.instance.gold) {
    	    hasTurretUpgrade = true;   
    	}

        // Any mounted slot with an affordable upgrade sets the badge flag and the pulse flag.
        // Slots past the multiTurrets array length count as empty.
        bool hasMinitUpgrade = false;
        if(Player.me.multiTurret > 0) {
            for(int i=0; i<Player.me.miniTurretLimit; i++) {
                TurretAI turret = null;
                if(Player.me.multiTurrets.Length > i) {
                    turret = Player.me.multiTurrets[i];
                }
                if(turret && !turret.upgrading && turret.CanUpgrade() && turret.upgrade.cost <= Level.instance.gold) {
                    hasMinitUpgrade = true;
                    anythingPurchasable = true;           
                }
            }
        }
    	// Set when a turret upgrade is clicked inside the open turret menu. The selection is
    	// cleared after the loop so the menu closes once drawing has finished.
    	bool gamepadNewSelected = false;
    	for(int i=0; i<categories.Count; i++) {
    	    // One-based index used for the number label, which matches LateUpdate's Alpha1+i
    	    // category keys.
    	    int currentOffset = i + 1;
    	    ProductCategory cat = categories[i];
    	    if(cat.categoryType == PurchaseType.MINITURRET && Player.me.multiTurret > 0 && Player.me.multiTurrets.Length > 0) {
    	        if(Player.me.multiTurrets[0] || Player.me.multiTurrets[1]) {
                    buttonRect.y -= extraOffset;
                }
    	    }

    	    if(cat != selectedCategory) {
        	    // A category is hidden when flagged and the bar is sliding, when the bar is fully
        	    // hidden (except the mini turret category once a rail exists), or when it is the
        	    // consumables category while a deployable is stored.
        	    bool shouldHide = cat.hideMe && shopShortcutShowOffset > 0;
                if(!hasPurehasedUpgrade) {
                    if(cat.categoryType != PurchaseType.MINITURRET || Player.me.multiTurret < 1) {
                        shouldHide = true;   
                    }
        	    }
        	    if(cat.categoryType == PurchaseType.CONSUMABLE && Player.me.deployables.deployablesStored > 0) {
                    shouldHide = true;
                }

        	    if(!shouldHide) {


            	    bool isActive = true;
            	    bool isCurrentTurretSection = false;

            		Matrix4x4 backupMatrix = GUI.matrix;
            	    Texture bgIcon = cat.icon;
            	    GUIStyle bg = scButtonStyle;
            	    bool hasUpgrade = false;

                	// Turret and consumable categories take the active-item scale first. The
                	// state-specific unlock and lock scale below is applied on top.
                	if(cat.categoryType == PurchaseType.TURRET) {
                		GUIUtility.ScaleAroundPivot(new Vector2(extraScale, extraScale), buttonRect.center + new Vector2(0.0f, buttonRect.height/2.0f));
                    
                	} else if(cat.categoryType == PurchaseType.CONSUMABLE) {
                		GUIUtility.ScaleAroundPivot(new Vector2(deployableScale, deployableScale), buttonRect.center + new Vector2(0.0f, buttonRect.height/2.0f));
                	}

            	    // Four visual states follow: carried turret, locked, affordable, and too
            	    // expensive. Each moves the category between the unlock and lock dictionaries
            	    // the first frame it enters that state, so the scale curves restart from that
            	    // moment.
            	    if(cat.categoryType == PurchaseType.TURRET && Player.me.currentTurret) {
            	        GUI.color = shortcutSectionColor;
            	        isCurrentTurretSection = true;
            	        bgIcon = Player.me.currentTurret.icon;
    					// Inside this branch the category is TURRET, so this equals
    					// hasTurretUpgrade.
    					hasUpgrade = cat.categoryType == PurchaseType.MINITURRET && hasMinitUpgrade || cat.categoryType == PurchaseType.TURRET && hasTurretUpgrade;
   						if(hasUpgrade) {
   							if(!purchaseCategoryUnlockTime.ContainsKey(cat)) {
   								purchaseCategoryUnlockTime[cat] = NetworkManager.time;
   							}
   							if(purchaseCategoryLockTime.ContainsKey(cat)) {
   								purchaseCategoryLockTime.Remove(cat);
   							}
   						} else {
   							if(purchaseCategoryUnlockTime.ContainsKey(cat)) {
   								purchaseCategoryUnlockTime.Remove(cat);
   							}
   							if(!purchaseCategoryLockTime.ContainsKey(cat)) {
   								purchaseCategoryLockTime[cat] = NetworkManager.time;
   							}
   						}

            	        // A carried turret whose own research is missing, and which cannot upgrade
            	        // or is upgrading, is drawn greyed out and unclickable.
            	        if(!ResearchResourceManager.instance.IsResearched(Player.me.currentTurret.researchName)) {
            	            if(!Player.me.currentTurret.CanUpgrade() || Player.me.currentTurret.upgrading) {
            	    	        isActive = false;
            	                GUI.color = shortcutHiddenColor;
            	            }
            	    	}
            	    	float scale = 1.0f;
						if(hasUpgrade) {
							scale = shortcutUnlockScaleCurve.Evaluate(NetworkManager.time - purchaseCategoryUnlockTime[cat]);
						}
                		GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), buttonRect.center + new Vector2(0.0f, buttonRect.height/2.0f));
            	    } else if(!IsAnythingResearched(cat) || (cat.categoryType == PurchaseType.MINITURRET && Player.me.multiTurret < 1 && !IsResearched(cat.products[0]))) {
   							if(purchaseCategoryUnlockTime.ContainsKey(cat)) {
   								purchaseCategoryUnlockTime.Remove(cat);
   							}
   							if(!purchaseCategoryLockTime.ContainsKey(cat)) {
   								purchaseCategoryLockTime[cat] = NetworkManager.time;
   							}

        	            GUI.color = shortcutHiddenColor;

						float scale = shortcutLockScaleCurve.Evaluate(NetworkManager.time - purchaseCategoryLockTime[cat]);
                		GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), buttonRect.center + new Vector2(0.0f, buttonRect.height/2.0f));

        	            isActive = false;
                	} else if(CanAffordAnything(cat) || (cat.categoryType == PurchaseType.MINITURRET && Player.me.MiniTurretSlots() < Player.me.miniTurretLimit)) {

        	            GUI.color = shortcutSectionColor;
        	            isCurrentTurretSection = true;

   							if(!purchaseCategoryUnlockTime.ContainsKey(cat)) {
   								purchaseCategoryUnlockTime[cat] = NetworkManager.time;
   							}
   							if(purchaseCategoryLockTime.ContainsKey(cat)) {
   								purchaseCategoryLockTime.Remove(cat);
   							}

   							anythingPurchasable = true;
            	        // Only OTHER categories get the upgrade badge for simply being affordable.
            	        // Mini turrets get it below from their mounted turrets' upgrades.
            	        hasUpgrade = cat.categoryType != PurchaseType.MINITURRET && cat.categoryType != PurchaseType.TURRET && cat.categoryType != PurchaseType.CONSUMABLE;
            	        if(cat.categoryType == PurchaseType.MINITURRET && Player.me.multiTurret > 0) {
            	            hasUpgrade = false;
        	                if(Player.me.multiTurrets.Length > 0 && Player.me.multiTurrets[0] && Player.me.multiTurrets[0].CanUpgrade() && !Player.me.multiTurrets[0].upgrading && Player.me.multiTurrets[0].upgrade.cost <= Level.instance.gold) {
        	                    hasUpgrade = true;
        	                }
        	                
	                        // The second slot is checked only when the first did not already set
	                        // the badge.
	                        if(!hasUpgrade && Player.me.multiTurrets.Length > 1 && Player.me.multiTurrets[1] && Player.me.multiTurrets[1].CanUpgrade() && Player.me.multiTurrets[1].upgrade.cost <= Level.instance.gold) {
        	                    hasUpgrade = true;
        	                }
        	            }

						float scale = shortcutUnlockScaleCurve.Evaluate(NetworkManager.time - purchaseCategoryUnlockTime[cat]);
                		GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), buttonRect.center + new Vector2(0.0f, buttonRect.height/2.0f));

                	} else {
                        // cant afford anything
						if(purchaseCategoryUnlockTime.ContainsKey(cat)) {
							purchaseCategoryUnlockTime.Remove(cat);
						}
						if(!purchaseCategoryLockTime.ContainsKey(cat)) {
							purchaseCategoryLockTime[cat] = NetworkManager.time;
						}
                 	    GUI.color = shortcutExpensiveColor;

						// Scale is evaluated from the lock time, so the lock animation plays once
						// each time the category becomes unaffordable.
						float scale = shortcutLockScaleCurve.Evaluate(NetworkManager.time - purchaseCategoryLockTime[cat]);
                		GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), buttonRect.center + new Vector2(0.0f, buttonRect.height/2.0f));
                	}

                	// Inactive categories are drawn as labels, which show the icon but cannot be
                	// clicked.
                	if(isActive) {
                		GUIContent gc = null;
                		if(bgIcon) {
                		    gc = new GUIContent(bgIcon);
                		} else {
                		    gc = new GUIContent(string.Empty);
                		}
	                    if(XGUI.Button(buttonRect, gc, bg)) {
	                        GameGUIManager.instance.ClickSound();
	                        SelectCategory(cat);
	                    } 
                	} else {
                		GUI.Label(buttonRect, cat.icon, bg);
                	}

					if(hasUpgrade) {
						if(!purchaseCategoryUpgradeTime.ContainsKey(cat)) {
							purchaseCategoryUpgradeTime[cat] = NetworkManager.time;
						}
						anythingPurchasable = true;
						Rect upRect = XGUI.GScale(upgradedHoverIconRect);
						upRect.x += buttonRect.x;
						upRect.y += buttonRect.y;
						float deltaY = GameGUIManager.instance.bounceForAttention.Evaluate(NetworkManager.time - purchaseCategoryUpgradeTime[cat]);
						// The bounce curve value is in badge heights. For example, a value of 0.5
						// lifts the badge by half its own height.
						upRect.y -= deltaY*upRect.height;

	                	GUI.Label(upRect, string.Empty, scUpgradeStyle);
					} else {
						if(purchaseCategoryUpgradeTime.ContainsKey(cat)) {
							purchaseCategoryUpgradeTime.Remove(cat);
						}
					}

                	// Number labels appear only with the mouse, only while no category is open,
                	// and only for active sections, matching the keys LateUpdate accepts.
                	if((selectedCategory == null || selectedCategory.products == null) && isCurrentTurretSection && XInput.inputType == XInput.InputType.MOUSE) {
                	    Rect labelRect = XGUI.GScale(shortCutTextRect);
                	    labelRect.x += buttonRect.x;
                	    labelRect.y += buttonRect.y;
                	    GUI.Label(labelRect, int2String[currentOffset], scTextStyle);
                	} else if(cat == selectedCategory && selectedCategory != null && XInput.inputType == XInput.InputType.GAMEPAD) {
		                Rect bgRect = XGUI.GScale(shortCutTextRect);
		                bgRect.x += buttonRect.x;
		                bgRect.y += buttonRect.y;
		                GUI.DrawTexture(bgRect, gamepadPurchaseButtonIcon);
                	}

                	GUI.matrix = backupMatrix;
            	}


    	    } else {
    	        // The open consumables category is skipped while a deployable is stored, since the
    	        // deploy button takes its place.
    	        if(cat.categoryType == PurchaseType.CONSUMABLE && Player.me.deployables.deployablesStored > 0) {
                    continue;
                }
     	        bool hasVertButton = false;



	            Rect selectRect = buttonRect;
         	    GUI.color = shortcutSectionColor;

                Matrix4x4 backupMatrix2 = GUI.matrix;
            	// The close button for an open turret category shares the carried-turret scale so
            	// it lines up with the upgrade and sell buttons above it.
            	if(selectedCategory.categoryType == PurchaseType.TURRET && Player.me.currentTurret) {
            		GUIUtility.ScaleAroundPivot(new Vector2(extraScale, extraScale), selectRect.center + new Vector2(0.0f, selectRect.height/2.0f));
            	}
	            // The break stops the loop, so later categories are not drawn for the rest of this
	            // frame.
	            if(XGUI.Button(selectRect, closeCategory, scVerticalButtonStyle)) {
	                GameGUIManager.instance.ClickSound();
                    selectedCategory = null;
	                break;
	            } 
                GUI.matrix = backupMatrix2;

                // Shows TAB with the mouse, matching LateUpdate's Tab close key, and the cancel
                // icon with a gamepad.
                Rect deselectRect = XGUI.GScale(shortCutTextRect);
                deselectRect.x += buttonRect.x;
                deselectRect.y += buttonRect.y;

                if(XInput.inputType == XInput.InputType.MOUSE) {
                    GUI.Label(deselectRect, "TAB", scTinyTextStyle);
                } else {
                    GUI.DrawTexture(deselectRect, gamepadCancelButtonIcon);
                }

     	        if(selectedCategory.categoryType == PurchaseType.TURRET && Player.me.currentTurret) {
         	        // Buttons stack upward: upgrade one scaled height above, then sell another
         	        // height above. They use gamepad indices 0 and 1, matching LateUpdate.
         	        selectRect.y -= selectRect.height*extraScale;
            		GUIUtility.ScaleAroundPivot(new Vector2(extraScale, extraScale), selectRect.center + new Vector2(0.0f, selectRect.height/2.0f));
					if(DrawUpgradeButton(selectRect, 0, Player.me.currentTurret, gamepadProductIndex == 0)) {
						gamepadNewSelected = true;
					}
	                GUI.matrix = backupMatrix2;

         	        selectRect.y -= selectRect.height*extraScale;
            		GUIUtility.ScaleAroundPivot(new Vector2(extraScale, extraScale), selectRect.center + new Vector2(0.0f, selectRect.height/2.0f));
					// A completed sale changes the player's turret, so drawing stops for this
					// frame.
					if(DrawSellButton(selectRect, 0, Player.me.currentTurret, gamepadProductIndex == 1)) {
						break;
					}
	                GUI.matrix = backupMatrix2;

     	        } else if(selectedCategory.categoryType == PurchaseType.MINITURRET && Player.me.multiTurret > 0) {

                    // The first product's icon is shown as a header above the slot columns. It is
                    // highlighted for gamepad index 0.
                    selectRect.y -= selectRect.height;
                    if(XInput.inputType == XInput.InputType.GAMEPAD && gamepadProductIndex == 0) {
                        GUI.Label(selectRect, cat.products[0].icon, GUI.skin.GetStyle("shop shortcut button vertical highlighted"));  
                    } else {
                        GUI.Label(selectRect, cat.products[0].icon, GUI.skin.GetStyle("shop shortcut button vertical"));  
                    }
                    selectRect.y -= selectRect.height;

                    // Shifts left by half the total width of the extra columns, with a 5-unit gap
                    // scaled by gscale. With a limit of 2 and gscale 1, the first column starts
                    // half a button left of the category button.
                    selectRect.x -= (selectRect.width + 5.0f * XGUI.gscale) * (Player.me.miniTurretLimit-1) / 2.0f;
                    selectRect.x += (2.5f * XGUI.gscale);

                    Rect startRect = selectRect;
                    int fullRefNo = 0;
                    int numCloseable = 0;
                    for(int k=0; k<Player.me.miniTurretLimit; k++) {
                        TurretAI turret = null;
                        if(Player.me.multiTurrets.Length > k) {
                            turret = Player.me.multiTurrets[k];
                        }
                        selectRect = startRect;
                        selectRect.x += (5.0f*XGUI.gscale + selectRect.width) * k;
                        if(turret) {
							// Each mounted slot uses a block of six gamepad indices: upgrade at
							// fullRefNo+1 and sell at fullRefNo+2. Keyboard labels come from
							// fullRefNo, so slot 0 shows 1/2 and slot 1 shows 7/8.
							DrawUpgradeButton(selectRect, fullRefNo, Player.me.multiTurrets[k], gamepadProductIndex == fullRefNo + 1);
                            selectRect.y -= selectRect.height;
                            if(hasPurehasedUpgrade) {
                                if(DrawSellButton(selectRect, fullRefNo, Player.me.multiTurrets[k], gamepadProductIndex == fullRefNo + 2)) {
                                    break;
                                }
                            }

							selectRect.y -= selectRect.height*2;

							// A fixed stride of six per mounted turret keeps the indices of the
							// next slot stable. LateUpdate uses the same stride.
							fullRefNo += 6;
							numCloseable += 6;
                        } else if (hasPurehasedUpgrade) {
                            for(int j=0; selectedCategory != null && j<selectedCategory.products.Length; j++) {
                                Purchaseable purchase = selectedCategory.products[j];
                                if(IsUnavailableUpgrade(purchase)) {
                                    continue;
                                }
                          	    fullRefNo++;
                                if(!IsResearched(purchase)) {
                                    continue;
                                }
                          	    numCloseable++;
                          	    // The first column opens its info panel to the left and the others
                          	    // to the right, which keeps panels off the neighbouring column.
                          	    bool hasShortcut = DrawShortcut(selectRect, purchase, numCloseable, k, gamepadProductIndex == fullRefNo, k == 0 ? -1 : 1);
                                anythingPurchasable = anythingPurchasable || hasShortcut;

                                selectRect.y -= selectRect.height;
                            }
                        }
                    }
     	        } else {

                    selectRect.y -= selectRect.height;
	                int fullRefNo = 0;
     	            bool expanded = false;
                    int numCloseable = 0;
    	            bool grid = selectedCategory != null && selectedCategory.isGrid;
                    for(int k=0; cat != null && k<cat.products.Length; k++) {
                        Purchaseable p = cat.products[k];
                        if(IsUnavailableUpgrade(p)) {
                            continue;
                        }
                  	    fullRefNo++;
                        // Unresearched products with no requirements are skipped from view but
                        // still counted in fullRefNo, so the indices stay aligned with LateUpdate.
                        if(!IsResearched(p) && p.purchaseRequirements.Length == 0) {
                            continue;
                        }
                  	    numCloseable++;
                        if(IsResearched(p)) {
              	            // List indices are zero-based in a single column and one-based once
              	            // the list has wrapped into a grid. LateUpdate uses the same shift.
              	            bool hasShortcut = DrawShortcut(selectRect, p, numCloseable, 0, gamepadProductIndex == (grid ? fullRefNo : fullRefNo-1));
                            anythingPurchasable = anythingPurchasable || hasShortcut;
                        } else {
               	            // Unresearched products that have purchase requirements are shown
               	            // dimmed with a research notice instead of being hidden.
               	            Color oldCol = GUI.color;
                    	    GUI.color = shortcutUpgradeUnavailableColor;
                            if(gamepadProductIndex == (grid ? fullRefNo + 1 : fullRefNo)) {
                                GUI.Label(selectRect, p.icon, GUI.skin.GetStyle("shop shortcut button vertical highlighted"));
                            } else {
                                GUI.Label(selectRect, p.icon, GUI.skin.GetStyle("shop shortcut button vertical"));
                            }
                            GUI.Label(selectRect, "NEED\nRESEARCH", GUI.skin.GetStyle("shop shortcut button upgrade overlay"));
                    	    GUI.color = oldCol;
                        }

                        selectRect.y -= selectRect.height;

                        // Every seventh counted entry starts a new column. y returns seven rows
                        // down and x moves one button right. For example, entry 8 sits at the
                        // bottom of column two.
                        if(fullRefNo > 0 && fullRefNo % 7 == 0) {
                            selectRect.y += selectRect.height*7;
                            selectRect.x += selectRect.width;
                            expanded = true;
                        }
                    }
                    // isGrid is rewritten every frame from this layout. LateUpdate reads it to
                    // pick grid or list navigation.
                    if(selectedCategory != null) {
                        selectedCategory.isGrid = expanded;
                    }
                    // After a wrap, a gamepad index past the last entry is pulled back to the last
                    // one.
                    if(expanded && XInput.inputType == XInput.InputType.GAMEPAD && gamepadProductIndex > fullRefNo) {
                        gamepadProductIndex = fullRefNo;
                    }
     	        }


            	GUI.matrix = backupMatrix2;
            	anythingPurchasable = anythingPurchasable || hasVertButton;
    	    }


    	    buttonRect.x += buttonRect.width;
    	    // Reverses the lift applied to the mini turret category before the next button is
    	    // placed.
    	    if(cat.categoryType == PurchaseType.MINITURRET && Player.me.multiTurret > 0 && Player.me.multiTurrets.Length > 0) {
    	        if(Player.me.multiTurrets[0] || Player.me.multiTurrets[1]) {
                    buttonRect.y += extraOffset;
                }
    	    }
    	}


        // With the bar fully hidden, an open category is closed. The exception is the mini turret
        // menu while a rail and a mounted turret exist.
        if(!hasPurehasedUpgrade && selectedCategory != null) {
            if(selectedCategory.categoryType != PurchaseType.MINITURRET || Player.me.multiTurret < 1 || (!Player.me.multiTurrets[0] && !Player.me.multiTurrets[1])) {
                selectedCategory = null;
            }
        }

        if(gamepadNewSelected) {
            selectedCategory = null;
        }

        GUI.color = Color.white;

        // The gamepad shop icon sits left of the un-slid first button. It pulses from the first
        // frame something becomes purchasable and resets to −1 when nothing is.
        if(XInput.inputType == XInput.InputType.GAMEPAD && selectedCategory == null) {
            Rect gamepadRect = new Rect(0.0f, 0.0f, 80 * XGUI.gscale, 80 * XGUI.gscale);
            gamepadRect.center = oldSectionRect.center;
            gamepadRect.x -= gamepadRect.width * 1.5f;
            gamepadRect.y -= gamepadRect.height * 0.25f;

            Matrix4x4 backupMatrix = GUI.matrix;
            if(anythingPurchasable) {
                if(gamepadPulseStart < 0.0f) {
                    gamepadPulseStart = NetworkManager.time;
                }
                float scale = gamepadScaleCurve.Evaluate(NetworkManager.time - gamepadPulseStart);
                GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), gamepadRect.center + new Vector2(0.0f, gamepadRect.height/2.0f));

            } else {
                gamepadPulseStart = -1.0f;
            }
            GUI.DrawTexture(gamepadRect, gamepadShopControlIcon);
            GUI.matrix = backupMatrix;
        }
    }

    float gamepadPulseStart;

    /// <summary>
    /// Draws one sell button and returns true only when a sale actually ran, so callers stop
    /// drawing this frame. A turret whose research is missing, or that is marked noSell, plays the
    /// fail sound instead.
    /// </summary>
    bool DrawSellButton(Rect vr, int num, TurretAI turret, bool active) {
    	GUIStyle textStyle = GUI.skin.GetStyle("shop shortcut text");
    	GUIStyle sellCostStyle = GUI.skin.GetStyle("shop shortcut upgrade cost");
        GUIStyle sellStyle = GUI.skin.GetStyle("shop shortcut button sell");
        if(active) {
	        sellStyle = GUI.skin.GetStyle("shop shortcut button sell highlighted");
	    }
        bool allowPurchase = true;
        GUI.color = Color.white;
        if(!ResearchResourceManager.instance.IsResearched(turret.researchName)) {
            allowPurchase = false;
            GUI.color = shortcutExpensiveColor;
        }
        if(turret.noSell) {
			allowPurchase = false;
		}
        if(XGUI.Button(vr, string.Empty, sellStyle)) {
            if(allowPurchase) {
				// Turrets mounted on the spider are sold as mini turrets. Any other turret is the
				// carried one, sold through SellTurret.
				if(turret.spiderMountTurret) {
					SellMiniTurret(turret);
				} else {
					SellTurret();
				}
				// The mini turret menu stays open after a sale so another slot can be used. Other
				// categories close.
				if(selectedCategory.categoryType != PurchaseType.MINITURRET) {
					selectedCategory = null;
				}
				return true;
            } else {
                PlayGUISound(failSound);   
            }
        }

		if(XInput.inputType == XInput.InputType.MOUSE) {
	        Rect shortCutRect = XGUI.GScale(shortCutTextRect);
	        shortCutRect.x += vr.x;
	        shortCutRect.y += vr.y;
	        // The label is num+2, so slot 0 shows "2" and slot 1 (num 6) shows "8", matching
	        // LateUpdate's Alpha1+fullRefNo+1 sell key.
	        GUI.Label(shortCutRect, int2String[num+2], textStyle);
	    }
        if(XInput.inputType == XInput.InputType.GAMEPAD && active) {
            Rect shortCutRect = XGUI.GScale(shortCutTextRect);
            shortCutRect.x += vr.x;
            shortCutRect.y += vr.y;
            GUI.DrawTexture(shortCutRect, gamepadPurchaseButtonIcon);
        }

       	if(turret) {
	        Rect sellRect = XGUI.GScale(shortCutUpgradeCostRect);
	        sellRect.x += vr.x;
	        sellRect.y += vr.y;
	        GUI.Label(sellRect, turret.GetStrSellValue(), sellCostStyle);
      	}
  		return false;
    }

	/// <summary>
	/// Draws one upgrade button and returns true when an upgrade was started. It also draws the
	/// progress bar while upgrading, and a stats panel when the button is focused by the gamepad or
	/// hovered.
	/// </summary>
	bool DrawUpgradeButton(Rect vr, int num, TurretAI turret, bool active) {

    	GUIStyle textStyle = GUI.skin.GetStyle("shop shortcut text");
    	GUIStyle upgradeCostStyle = GUI.skin.GetStyle("shop shortcut upgrade cost");

   	    GUIStyle upgradeStyle = GUI.skin.GetStyle("shop shortcut button upgrade");
	    GUIStyle upgradeAvailableStyle = GUI.skin.GetStyle("shop shortcut button upgrade unavailable");
	    if(active) {
	    	upgradeStyle = GUI.skin.GetStyle("shop shortcut button upgrade highlighted");
	    	upgradeAvailableStyle = GUI.skin.GetStyle("shop shortcut button upgrade unavailable highlighted");
	    }


        Rect upgradeRect = vr;

      	if(turret.CanUpgrade()) {
      	    GUIStyle st = upgradeStyle;
	        bool allowPurchase = true;
      	    float cost = turret.upgrade.cost;

      	    // The cost string is cached on the turret as cost/20. For example, a cost of 600 shows
      	    // "30".
      	    if(turret.strUpgradeCost == null) {
				turret.strUpgradeCost = string.Empty + (cost/20);
	        }
	        string strCost = turret.strUpgradeCost;
      	    Color upgradeColor = Color.white;
      	    bool showCost = true;

    	        if(turret.upgrading) {
    	            upgradeColor.a = 0.5f;
    	    	    allowPurchase = false;
    	    	    showCost = false;
    	    	} else if(cost > Level.instance.gold) {
    	            upgradeColor = shortcutExpensiveColor;
    	    	    allowPurchase = false;
      	    	}

                // Alpha is the state alpha times the unlock curve since pickup, doubled. For
                // example, while upgrading with the curve at 1, alpha is 0.5 × 1 × 2 = 1.
                upgradeColor.a = upgradeColor.a * upgradeUnlockAlphaCurve.Evaluate(NetworkManager.time - Player.me.pickupTime);
                upgradeColor.a = upgradeColor.a * 2.0f; 
    	    	GUI.color = upgradeColor;

                if(allowPurchase) {
	                if(XGUI.Button(vr, turret.upgrade.icon, st)) {
	                    PlayGUISound(upgradeSound);
	                    turret.StartUpgrade();
						return true;
	               	}
	            } else {
	                GUI.Label(upgradeRect, turret.upgrade.icon, st);
	            }

                if(allowPurchase && XInput.inputType == XInput.InputType.MOUSE) {
	                Rect shortCutRect = XGUI.GScale(shortCutTextRect);
	                shortCutRect.x += upgradeRect.x;
	                shortCutRect.y += upgradeRect.y;
	                // Label num+1 matches LateUpdate's Alpha1+fullRefNo upgrade key: "1" for the
	                // carried turret or slot 0, "7" for slot 1.
	                GUI.Label(shortCutRect, int2String[num + 1], textStyle);

	            } else if(allowPurchase && XInput.inputType == XInput.InputType.GAMEPAD && active) {
	                Rect shortCutRect = XGUI.GScale(shortCutTextRect);
	                shortCutRect.x += upgradeRect.x;
	                shortCutRect.y += upgradeRect.y;
	                GUI.DrawTexture(shortCutRect, gamepadPurchaseButtonIcon);
	            }

	            if(showCost) {
	                Rect upgradeCostRect = XGUI.GScale(shortCutUpgradeCostRect);
	                upgradeCostRect.x += upgradeRect.x;
	                upgradeCostRect.y += upgradeRect.y;
	                GUI.Label(upgradeCostRect, strCost, upgradeCostStyle);
	            } 

	            // The progress bar is half the button wide, 8 scaled pixels tall, centred two
	            // bar-heights above the bottom edge, and drawn over a black outline 2 pixels
	            // larger on each side.
	            if(turret.upgrading) {
	                GUI.color = Color.black;
	                GUI.Label(upgradeRect, upgradingOverlay, GUI.skin.GetStyle("shop shortcut button upgrade overlay"));
	                Rect growBackR = upgradeRect;

	                growBackR.height = 8.0f*XGUI.gscale;
	                growBackR.width = growBackR.width / 2.0f;
	                growBackR.y = (upgradeRect.y + upgradeRect.height) - growBackR.height*2.0f;
	                growBackR.x = upgradeRect.x + upgradeRect.width/2.0f - growBackR.width/2.0f;
	                Rect backOutline = growBackR;
	                backOutline.width += 4;
	                backOutline.x -= 2;
	                backOutline.height += 4;
	                backOutline.y -= 2;
	                GUI.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
	                GUI.DrawTexture(backOutline, ObjectManager.instance.growBar);
	                GUI.color = new Color(0.0f, 1.0f, 1.0f, 1.0f);
	                // Fill width is half the button width times the elapsed fraction. For example,
	                // 3 of 6 seconds on a 64-pixel button fills 16 pixels.
	                growBackR.width = growBackR.width * turret.upgradeTimer / turret.timeToUpgrade;
	                GUI.DrawTexture(growBackR, ObjectManager.instance.growBar);
	            } else if(active || (XInput.inputType == XInput.InputType.MOUSE && upgradeRect.Contains(Event.current.mousePosition))) {
	                Research r = ResearchResourceManager.instance.GetResearch(turret.upgrade.researchName);
	                if(r != null) {
	                    Rect infoBg = XGUI.GScale(shortCutInfoBGRect);
	                    infoBg.x += upgradeRect.x;
	                    infoBg.y += upgradeRect.y;
	                    // A panel that would run off the right edge of the screen is moved to the
	                    // left of the button.
	                    if(infoBg.x + infoBg.width > Screen.width) {
	                        infoBg.x = upgradeRect.x - infoBg.width;
	                    }
	                    GUI.Label(infoBg, string.Empty, GUI.skin.GetStyle("shop shortcut info bg"));

	                    Rect infoName = XGUI.GScale(shortCutInfoNameRect);
	                    infoName.x += infoBg.x;
	                    infoName.y += infoBg.y;
	                    GUI.Label(infoName, Localization.instance.Get(r.name), GUI.skin.GetStyle("shop shortcut info name"));

	                    Rect infoText = XGUI.GScale(shortCutInfoTextRect);
	                    infoText.x += infoBg.x;
	                    infoText.y += infoBg.y;
	                    // The description uses the localization key formed by prefixing "G" to the
	                    // research name, the same scheme DrawShortcut uses.
	                    GUI.Label(infoText, Localization.instance.Get(("G" + r.name)), GUI.skin.GetStyle("shop shortcut info text"));

                        if(r!=null) {
                            if(turret.maxHealth > 0) {
                                Rect infoArmour = XGUI.GScale(shortCutInfoArmourRect);
                                infoArmour.x += infoBg.x;
                                infoArmour.y += infoBg.y;
                                GUI.Label(infoArmour, turret.maxHealth.ToString(), GUI.skin.GetStyle("shop shortcut info armour"));
                            }
                            if(r.powerVal > 0) {
                                Rect infoPower = XGUI.GScale(shortCutInfoPowerRect);
                                infoPower.x += infoBg.x;
                                infoPower.y += infoBg.y;
                                GUI.Label(infoPower, r.powerVal.ToString(), GUI.skin.GetStyle("shop shortcut info power"));
                            }
                            if(r.rangeVal > 0) {
                                Rect infoRange = XGUI.GScale(shortCutInfoRangeRect);
                                infoRange.x += infoBg.x;
                                infoRange.y += infoBg.y;
                                GUI.Label(infoRange, r.rangeVal.ToString(), GUI.skin.GetStyle("shop shortcut info range"));
                            }
                        }

	                    Rect infoCost = XGUI.GScale(shortCutInfoCostRect);
	                    infoCost.x += infoBg.x;
	                    infoCost.y += infoBg.y;

	                    Rect infoCostIcon = XGUI.GScale(shortCutInfoCostIconRect);
	                    infoCostIcon.x += infoBg.x;
	                    infoCostIcon.y += infoBg.y;

                        if(cost > 0) {
    	                    GUI.Label(infoCostIcon, string.Empty, GUI.skin.GetStyle("shop shortcut info cost icon"));
                            if(cost <= Level.instance.gold) {
	                            GUI.Label(infoCost, strCost, GUI.skin.GetStyle("shop shortcut info cost"));
                            } else {
                                GUI.Label(infoCost, strCost, GUI.skin.GetStyle("shop shortcut info cost expensive"));
                            }
                        }
	                }
	            }

      	} else {
            // CanUpgrade is false here. With an upgrade assigned, the button shows the research
            // notice; with none, it shows MAX.
            if(turret.upgrade) {
                GUI.color = shortcutUpgradeUnavailableColor;
                GUI.Label(upgradeRect, turret.upgrade.icon, upgradeAvailableStyle);
                GUI.Label(upgradeRect, "NEED\nRESEARCH", GUI.skin.GetStyle("shop shortcut button upgrade overlay"));
            } else {
                GUI.color = shortcutUpgradeUnavailableColor;
                GUI.Label(upgradeRect, "MAX", upgradeAvailableStyle);
            }
        }
        return false;
    }

    /// <summary>
    /// Draws one product button. It colours the button by state, buys on click when affordable, and
    /// draws price labels, the number or gamepad hint, and a hover or focus info panel. It returns
    /// true only when the product is researched, which callers use to decide whether anything is
    /// purchasable.
    /// </summary>
    bool DrawShortcut(Rect r, Purchaseable product, int keyNum, int slot, bool active, int direction = 1) {
        GUIStyle vertButtonStyle = GUI.skin.GetStyle("shop shortcut button vertical");
    	GUIStyle textStyle = GUI.skin.GetStyle("shop shortcut text");
        GUIStyle buyStyle = GUI.skin.GetStyle("shop shortcut upgrade full");

		GUIStyle upgradeCostStyle = GUI.skin.GetStyle("shop shortcut upgrade cost");
        GUIStyle upgradeIconCostStyle = GUI.skin.GetStyle("shop shortcut info cost icon");

        GUIStyle diamondCostStyle = GUI.skin.GetStyle("shop shortcut diamond cost");
        GUIStyle diamondIconCostStyle = GUI.skin.GetStyle("shop shortcut info cost diamond icon");

		GUIStyle upgradeExpensiveCostStyle = GUI.skin.GetStyle("shop shortcut upgrade cost expensive");
        GUIStyle diamondExpensiveCostStyle = GUI.skin.GetStyle("shop shortcut diamond cost expensive");
        if(active) {
	        vertButtonStyle = GUI.skin.GetStyle("shop shortcut button vertical highlighted");
	    }

	    bool canAfford = false;

	    // Colour order: affordable white, unaffordable expensive colour, purchased full colour,
	    // and otherwise (locked for another reason) the unavailable colour.
	    if(IsResearched(product)) {
            if(!IsLockedOut(product)) {
	            if(CanAfford(product)) {
	                GUI.color = Color.white;
	                canAfford = true;
		        } else {
	                GUI.color = shortcutExpensiveColor;
				}
			} else if(IsPurchased(product)) {
                GUI.color = shortcutFullColor;
			} else {
                GUI.color = shortcutUnavailableColor;
		    }
            if(XGUI.Button(r, product.icon, vertButtonStyle)) {
		        if(canAfford) {
					BuyProduct(product, slot);
                } else {
                    // Clicking something that cannot be bought closes the category instead of
                    // buying.
                    selectedCategory = null;
                }
            }

	        // A purchased one-off that is locked out shows FULL in place of any price.
	        if(IsPurchased(product) && IsLockedOut(product)) {
	            // full
	            GUI.color = Color.white;
		        Rect fullRect = XGUI.GScale(shortCutFullRect);
		        fullRect.x += r.x;
		        fullRect.y += r.y;

		        GUI.Label(fullRect, "FULL", buyStyle);
            } else {
	            GUI.color = Color.white;

                int realDiamondCost = product.GetDiamondCost();
                if(realDiamondCost > 0) {
                    Rect diamondCostRect = XGUI.GScale(shortCutDiamondRect);
					diamondCostRect.x += r.x;
			 		diamondCostRect.y += r.y;
			 		GUI.Label(diamondCostRect, product.GetStrDiamondCost(), canAfford ? diamondCostStyle : diamondExpensiveCostStyle);
			 		diamondCostRect.x += diamondCostRect.width;
			 		// The currency icon is a 16-pixel square scaled by gscale, placed just right
			 		// of the price text.
			 		float size = XGUI.gscale * 16;
		    		diamondCostRect.width = size;
		    		diamondCostRect.height = size;
			 		if(!canAfford) {
			             GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.7f);
			        }
			 		GUI.Label(diamondCostRect, string.Empty, diamondIconCostStyle);
                    GUI.color = Color.white;
                }
                
                if(product.GetCost() > 0) {
                    Rect upgradeCostRect = XGUI.GScale(shortCutDiamondRect);
					upgradeCostRect.x += r.x;
			 		upgradeCostRect.y += r.y;
			 		GUI.Label(upgradeCostRect, product.GetStrCost(), canAfford ? upgradeCostStyle : upgradeExpensiveCostStyle);
			 		upgradeCostRect.x += upgradeCostRect.width;

			 		float size = XGUI.gscale * 16;
		    		upgradeCostRect.width = size;
		    		upgradeCostRect.height = size;
			 		if(!canAfford) {
			             GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.7f);
			        }
			 		GUI.Label(upgradeCostRect, string.Empty, upgradeIconCostStyle);
                    GUI.color = Color.white;
                }

                // Mouse number hints run from 1 to 9, then 0 for the tenth product. keyNum 10 is
                // mapped to 0 before indexing. Products past the tenth get no hint.
                if(keyNum < 11 && canAfford && XInput.inputType == XInput.InputType.MOUSE) {
                    Rect shortCutRect = XGUI.GScale(shortCutTextRect);
                    shortCutRect.x += r.x;
                    shortCutRect.y += r.y;
                    if(keyNum == 10) {
                        keyNum = 0;
                    }
                    GUI.Label(shortCutRect, int2String[keyNum], textStyle);
            	} else if(canAfford && active && XInput.inputType == XInput.InputType.GAMEPAD) {
	                Rect shortCutRect = XGUI.GScale(shortCutTextRect);
	                shortCutRect.x += r.x;
	                shortCutRect.y += r.y;
	                GUI.DrawTexture(shortCutRect, gamepadPurchaseButtonIcon);
	            }
            }

	    	if(active || (XInput.inputType == XInput.InputType.MOUSE && r.Contains(Event.current.mousePosition))) {
		        Rect infoBg = XGUI.GScale(shortCutInfoBGRect);
		        // A negative direction puts the panel left of the button, clamped at the screen's
		        // left edge. Otherwise it sits to the right and flips left if it would run off the
		        // right edge.
		        if(direction < 0) {
		            infoBg.x = r.x - infoBg.width;
		            infoBg.y = r.y + infoBg.y;
		            if(infoBg.x < 0) {
		                infoBg.x = 0;
		            }
		        } else {
	                infoBg.x += r.x;
	                infoBg.y += r.y;
	                if(infoBg.x + infoBg.width > Screen.width) {
	                    infoBg.x = r.x - infoBg.width;
	                }
	            }

	            GUI.Label(infoBg, string.Empty, GUI.skin.GetStyle("shop shortcut info bg"));
	            string name = product.name;
	            string desc = product.gameplayFunction;
	            Research r2 = null;
	            // Name and description come from localized research data when a research entry
	            // exists. Otherwise the product's own name and gameplayFunction text are shown.
	            if(product.turret) {
	                r2 = ResearchResourceManager.instance.GetResearch(product.turret.researchName);
	            } else if(!string.IsNullOrEmpty(product.researchName)) {
                    r2 = ResearchResourceManager.instance.GetResearch(product.researchName);
                }

                if(r2 != null) {
                    name = Localization.instance.Get(r2.name);
                    desc = Localization.instance.Get(("G" + r2.name));
                }

                Rect infoName = XGUI.GScale(shortCutInfoNameRect);
                infoName.x += infoBg.x;
                infoName.y += infoBg.y;
                GUI.Label(infoName, name, GUI.skin.GetStyle("shop shortcut info name"));

                Rect infoText = XGUI.GScale(shortCutInfoTextRect);
                infoText.x += infoBg.x;
                infoText.y += infoBg.y;
                GUI.Label(infoText, desc, GUI.skin.GetStyle("shop shortcut info text"));

                if(r2!=null) {
                    // Armour prefers the research's armour value and falls back to the turret's
                    // maxHealth.
                    if(r2.armourVal > 0) {
                        Rect infoArmour = XGUI.GScale(shortCutInfoArmourRect);
                        infoArmour.x += infoBg.x;
                        infoArmour.y += infoBg.y;
                        GUI.Label(infoArmour, r2.armourVal.ToString(), GUI.skin.GetStyle("shop shortcut info armour"));
                    } else if(product.turret) {
                        Rect infoArmour = XGUI.GScale(shortCutInfoArmourRect);
                        infoArmour.x += infoBg.x;
                        infoArmour.y += infoBg.y;
                        GUI.Label(infoArmour, product.turret.maxHealth.ToString(), GUI.skin.GetStyle("shop shortcut info armour"));
                    }
                    if(r2.powerVal > 0) {
                        Rect infoPower = XGUI.GScale(shortCutInfoPowerRect);
                        infoPower.x += infoBg.x;
                        infoPower.y += infoBg.y;
                        GUI.Label(infoPower, r2.powerVal.ToString(), GUI.skin.GetStyle("shop shortcut info power"));
                    }
                    if(r2.rangeVal > 0) {
                        Rect infoRange = XGUI.GScale(shortCutInfoRangeRect);
                        infoRange.x += infoBg.x;
                        infoRange.y += infoBg.y;
                        GUI.Label(infoRange, r2.rangeVal.ToString(), GUI.skin.GetStyle("shop shortcut info range"));
                    }
                }

                Rect infoCost = XGUI.GScale(shortCutInfoCostRect);
                infoCost.x += infoBg.x;
                infoCost.y += infoBg.y;

                Rect infoCostIcon = XGUI.GScale(shortCutInfoCostIconRect);
                infoCostIcon.x += infoBg.x;
                infoCostIcon.y += infoBg.y;

                int realDiamondCost = product.GetDiamondCost();
                if(realDiamondCost > 0) {
	                GUI.Label(infoCostIcon, string.Empty, GUI.skin.GetStyle("shop shortcut info cost diamond icon"));
                    if(canAfford) {
    		            GUI.Label(infoCost, product.GetStrDiamondCost(), GUI.skin.GetStyle("shop shortcut info cost"));
                    } else {
		                GUI.Label(infoCost, product.GetStrDiamondCost(), GUI.skin.GetStyle("shop shortcut info cost expensive"));
                    }
                }
                
                if(product.GetCost() > 0) {
	                GUI.Label(infoCostIcon, string.Empty, GUI.skin.GetStyle("shop shortcut info cost icon"));
                    if(canAfford) {
    		            GUI.Label(infoCost, product.GetStrCost(), GUI.skin.GetStyle("shop shortcut info cost"));
                    } else {
		                GUI.Label(infoCost, product.GetStrCost(), GUI.skin.GetStyle("shop shortcut info cost expensive"));
                    }
                }
            } 
            // Unresearched products draw nothing here and report false.
            return true;
	    }
        return false;
    }
    /// <summary>
    /// Digit labels by index, with index 10 wrapping to "0" for the tenth key. Callers index up to
    /// num+2, with num up to 6 in the mini turret menu.
    /// </summary>
    string[] int2String = new string[] {"0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "0"};
 
    void SelectCategory(ProductCategory cat) {
        selectedCategory = cat;
    }

    /// <summary>
    /// Category 0 has no offset, and category i above 0 is shifted (i+1) scaled button widths. For
    /// example, category 1 sits two widths right of category 0.
    /// </summary>
    public void DrawCategoryButton(ProductCategory category, float offset) {
        float offsetX = 0.0f;
        for(int i=0; i<categories.Count; i++) {
            if(categories[i] == category) {
                if(i >0) {
                    offsetX = (i+1) * shortCutButton.width * XGUI.gscale;
                }
                break;
            }
        }
        
        Rect r = XGUI.FlipY(XGUI.GScale(shortCutButton));
        r.x += Screen.width/2 - r.width*3 + offsetX;
        r.y += offset*r.height;

        GUI.Button(r, category.icon, GUI.skin.GetStyle("shop shortcut button"));
    }

    /// <summary>
    /// Linear search by reference. It returns null for a product not listed in any category.
    /// </summary>
    public ProductCategory GetCategory(Purchaseable p) {
        for(int i=0; i<categories.Count; i++) {
            for(int j=0; j<categories[i].products.Length; j++) {
                if(categories[i].products[j] == p) {
                    return categories[i];
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Returns the centre of a button-sized rect, offset per category the same way as
    /// DrawCategoryButton, but from 2.5 widths left of the screen centre.
    /// </summary>
    public Vector2 GetCategoryPosition(ProductCategory c) {
        float offsetX = 0.0f;
        for(int i=0; i<categories.Count; i++) {
            if(categories[i] == c) {
                if(i >0) {
                    offsetX = (i+1) * shortCutButton.width * XGUI.gscale;
                }
                break;
            }
        }
        Rect r = XGUI.FlipY(XGUI.GScale(shortCutButton));
        r.x += Screen.width/2 - r.width*2.5f + offsetX;

        return r.center;
    }

    /// <summary>
    /// Returns the first exact, case-sensitive name match across all categories, or null. The buy
    /// and sell RPCs rely on this to resolve names sent over the network.
    /// </summary>
    public Purchaseable FindProduct(string name) {
        for(int i=0; i<categories.Count; i++) {
            ProductCategory cat = categories[i];
            for(int j=0; j<cat.products.Length; j++) {
                Purchaseable other = cat.products[j];
                if(other.name == name) {
                    return other;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Turret products with a turret assigned match only on the turret's research name. The
    /// continue skips their own researchName field.
    /// </summary>
    public Purchaseable FindProduct(Research r) {
        for(int i=0; i<categories.Count; i++) {
            ProductCategory cat = categories[i];
            for(int j=0; j<cat.products.Length; j++) {
                Purchaseable p = cat.products[j];
                if(p.purchaseType == PurchaseType.TURRET || p.purchaseType == PurchaseType.MINITURRET) {
                    if(p.turret) {
                        if(p.turret.researchName == r.name) {
                            return p;
                        }
                        continue;
                    }
                }
                if(p.researchName == r.name) {
                    return p;
                }
            }
        }    
        return null;
    }

    /// <summary>
    /// Null means only the category buttons show. Otherwise it is the open category, whose type
    /// picks the drawing and input branch.
    /// </summary>
    internal ProductCategory selectedCategory;
    
    public Rect closeButtonRect;
    public Texture2D closeButton;

    public Rect tabRect;
    public Vector2 tabsPosition;
    public Vector2 tabSpacing;

    public Rect titleBarRect;
    public Vector2 titleOffset;
    public Texture2D titleBar;
    public Rect productBackgroundRect;
    public Texture2D productBG;
    
    public Rect productRect;
    public Vector2 productsPosition;
    public Vector2 productSpacing;


    public Rect productCoinRect;
    public Rect productTextRect;
    public Rect categoryMessageRect;

    public Texture2D coinTexture;

    public Rect productDescriptionRect;
    public Texture2D productDescriptionBG;
    public Rect productDescriptionTextRect;
    public Rect productDescriptionGoldRect;
    public Rect productDescriptionCostRect;

    public Rect productBuyButtonRect;
    public Texture2D productBuyButton;
    
    public Rect sellTurretIconRect;
    public Rect sellTurretTextRect;
    public Rect sellTurretCoinRect;
    public Rect sellTurretButtonRect;

    /// <summary>
    /// Plays the clip through SoundManager at the main camera's position.
    /// </summary>
    public void PlayGUISound(AudioClip clip) {
        SoundManager.instance.PlayClipAtPoint(clip, Camera.main.transform.position, 5);
    }

    PhotonView photonView;

    Purchaseable playSoundFor;
	public GameObject purchaseSpawnEffect;
    public AudioClip purchaseSound;
    public AudioClip upgradeSound;
    public AudioClip failSound;
    /// <summary>
    /// Set when a turret is sold. LateUpdate clears it at the start of each frame, so it lasts only
    /// until then.
    /// </summary>
    bool selling = false;
  
    public void BuyProduct(Purchaseable p) {
        BuyProduct(p, 0);
    }

    /// <summary>
    /// Entry point from the UI. A non-master client checks and pays its diamonds locally, plays the
    /// sounds, and asks the master by RPC. The master checks diamonds and applies the purchase for
    /// Player.me directly. Either way, non-mini-turret categories close.
    /// </summary>
    public void BuyProduct(Purchaseable p, int slot) {
        if(!NetworkManager.isMaster) {
            int diamondCost = p.GetDiamondCost();
            if(diamondCost > 0) {
                if(ResearchResourceManager.instance.resource < diamondCost) {
                    Debug.Log("Client, trying to buy " + p + " which costs " + diamondCost + " but only have " + ResearchResourceManager.instance.resource);
                    return;
                }
                // Diamonds are deducted on the client before the RPC. The master's BuyProduct
                // therefore does not charge them again for a player it does not own.
                Level.instance.AddResource(-diamondCost, Player.me.transform.position);
                ResearchResourceManager.instance.lastCollectedTime = NetworkManager.time;
            }
            if(p.purchaseSound) {
                PlayGUISound(p.purchaseSound);   
            }

	    	PlayGUISound(purchaseSound);   
	    	// The product is sent by name, so the master resolves it with FindProduct. Names must
	    	// be unique across categories.
	    	photonView.RPC("RPCClientBuyProduct", PhotonTargets.MasterClient, PhotonNetwork.player, p.name, slot);
	    } else {
            int diamondCost = p.GetDiamondCost();
            if(ResearchResourceManager.instance.resource < diamondCost) {
                Debug.Log("Trying to buy " + p + " which costs " + diamondCost + " but only have " + ResearchResourceManager.instance.resource);
                return;
            }
	    	BuyProduct(p, slot, Player.me);
	    }

        if(selectedCategory != null && selectedCategory.categoryType != Shop.PurchaseType.MINITURRET) {
    		selectedCategory = null;
     	}
    }

    [RPC]
    public void RPCClientBuyProduct(PhotonPlayer photonPlayer, string name, int slot) {
        Player p = Player.GetPlayerFor(photonPlayer);
        if(!p) {
            Debug.LogError("RPC BUY: Unable to find player: " + (photonPlayer == null ? "null" : "" + photonPlayer.ID) + " buying '" + name + "' in slot '" + slot + "'");
            return;
        }

        Purchaseable pu = FindProduct(name);
        if(pu == null) {
            // cancel
            Debug.LogError("RPC BUY: Unable to find purchaseable: '" + name + "'");
            return;
        }

        if(pu.GetCost() > Level.instance.gold) {
            Debug.LogWarning("RPC BUY: Client bought product but not enough gold - cost: " + pu.GetCost() + " gold: " +  Level.instance.gold);
            return;
        }
        BuyProduct(pu, slot, p);
    }

    /// <summary>
    /// Sums the stored cost of non-consumable, non-turret products whose researchName equals one of
    /// the fixed names below, each gated by the armour level or the rail flag. For example, armour
    /// 1 with rail true adds the "spider armour mk1" and "multi turret" product costs.
    /// </summary>
    public int GetUpgradeValue(int armour, bool rail) {
        int rtn = 0;
        for(int j=0; j < categories.Count; j++) {
            ProductCategory cat = categories[j];
            if(cat.categoryType == PurchaseType.CONSUMABLE) {
                continue;
            }
            if(cat.categoryType == PurchaseType.TURRET) {
                continue;
            }
            for(int i=0; i < cat.products.Length; i++) {
                Purchaseable p = cat.products[i];
                if(p.researchName == "spider armour mk1" && armour > 0) {
                    rtn += (p.cost);
                }
                if(p.researchName == "spider armour mk2" && armour > 1) {
                    rtn += (p.cost);
                }
                if(p.researchName == "spider armour mk2" && armour > 2) {
                    rtn += (p.cost);
                }
                if(p.researchName == "multi turret" && rail) {
                    rtn += (p.cost);
                } 
            }
        }
        return rtn;
    }

    /// <summary>
    /// Applies a purchase for a given player. The type-specific step runs first, and if it returns
    /// false the method returns before any gold or diamonds are charged. After that it charges,
    /// marks the purchased key and broadcasts it.
    /// </summary>
    public void BuyProduct(Purchaseable p, int slot, Player player) {
    	bool anyUpgrade = false;
	    
        Analytics.instance.Event("buy", p.name);
        
        // Prices are captured before the purchase runs. Buying a consumable raises the deployed
        // count, which would raise GetDiamondCost.
        int cost = p.GetCost();
        int diamondCost = p.GetDiamondCost();

        switch(p.purchaseType) {
            case PurchaseType.TURRET: {
                if(!BuyTurret(p, player)) {
                    return;
                }
                break;
            }
            case PurchaseType.CONSUMABLE: {
                if(!BuyConsumable(p, p.count, player)) {
                    return;
                }
                break;
            }
            case PurchaseType.MINITURRET: {
                if(!BuyMiniTurret(p, slot, player)) {
                    return;
                }
                break;
            }
            case PurchaseType.OTHER: {
                // One-off upgrades are dispatched by lowercased product name. A name with no
                // matching case applies no effect but is still charged and marked purchased below.
                switch(p.name.ToLower()) {
                    case "shuttle repair arm mk1": {
                        if(!BuyRepair(1)) {
                            return;
                        }
                        break;
                    }
                    case "shuttle repair arm mk2": {
                        if(!BuyRepair(2)) {
                            return;
                        }
                        break;
                    }
                    case "shuttle repair arm mk3": {
                        if(!BuyRepair(3)) {
                            return;
                        }
                        break;
                    }
                    case "multi-turret rail": {
                        if(!BuyRail(3, player)) {
                            return;
                        }
                        // Rail and spider armour belong to one player, so anyUpgrade makes their
                        // purchased key include the player's name.
                        anyUpgrade = true;
                        break;
                    }
                    case "shuttle armour mk1": {
                        if(!BuyShuttleArmour(1)) {
                            return;
                        }
                        break;
                    }
                    case "shuttle armour mk2": {
                        if(!BuyShuttleArmour(2)) {
                            return;
                        }
                        break;
                    }
                    case "shuttle armour mk3": {
                        if(!BuyShuttleArmour(3)) {
                            return;
                        }
                        break;
                    }
                    case "shuttle armour mk4": {
                        if(!BuyShuttleArmour(4)) {
                            return;
                        }
                        break;
                    }
                    case "spider robot armour mk1": {
                        if(!BuySpiderArmour(1, player)) {
                            return;
                        }
                        anyUpgrade = true;
                        break;
                    }
                    case "spider robot armour mk2": {
                        if(!BuySpiderArmour(2, player)) {
                            return;
                        }
                        anyUpgrade = true;
                        break;
                    }
                    case "spider robot armour mk3": {
                        if(!BuySpiderArmour(3, player)) {
                            return;
                        }
                        anyUpgrade = true;
                        break;
                    }
                    case "shuttle bliss mk1": {
                        if(!BuyShuttleBooster(1)) {
                            return;
                        }
                        break;
                    }
                    case "shuttle bliss mk2": {
                        if(!BuyShuttleBooster(2)) {
                            return;
                        }
                        break;
                    }
                    case "shuttle bliss mk3": {
                        if(!BuyShuttleBooster(3)) {
                            return;
                        }
                        break;
                    }
                }
                break;
            }
        }

        if(p.turret) {
            Level.instance.OnTurretPurchased(p.turret);
        }

        GameEventManager.instance.OnPurchase(p);

        // Gold is charged for every buyer. Diamonds and sounds apply only offline or for a locally
        // owned player, because a remote client already paid diamonds in its own BuyProduct.
        Level.instance.AddGold(-cost, player.transform.position);
        if(!NetworkManager.connected || player.photonView.isMine) {
            if(diamondCost > 0) {
                Level.instance.AddResource(-diamondCost, player.transform.position);
            }
            
        	if(p.purchaseSound) {
            	PlayGUISound(p.purchaseSound);    
            }
	    	PlayGUISound(purchaseSound);
	    }

	    // The key is the lowercased name, or "name-playername" for per-player upgrades. For
	    // example, "spider robot armour mk1-alex" is written for a player named Alex.
	    string purchaseString = p.name;
	    bool specific = anyUpgrade;
	    if(specific) {
   		    purchaseString = p.name + "-" + player.playerName;
	    }

        purchaseString = purchaseString.ToLower();
	    purchased[purchaseString] = true;
	    // Other peers record the same key through RPCSetPurchased, so their lockout checks agree.
	    if(NetworkManager.connected) {
	        photonView.RPC("RPCSetPurchased", PhotonTargets.Others, purchaseString);
	    }



        // Recomputed because a newly purchased one-off no longer counts toward the cheapest item.
        CalculateCheapestItem();
    }

    [RPC]
    public void RPCSetPurchased(string name) {
        purchased[name] = true;
        CalculateCheapestItem();
    }

	public void SendShopStatus(PhotonPlayer otherPlayer) {
	}

    public void CollectShuttleArmour(int level) {
        CollectShuttleArmour(level, false);
    }

    /// <summary>
    /// Marks every tier up to level as purchased without charging. For example, level 3 marks mk1
    /// to mk3, so requirements chained on lower tiers are met. The shuttle is then upgraded.
    /// </summary>
    public void CollectShuttleArmour(int level, bool skipAnim) {
        if(level >= 1) {
            purchased["shuttle armour mk1"] = true;
        }
        if(level >= 2) {
            purchased["shuttle armour mk2"] = true;
        }
        if(level >= 3) {
            purchased["shuttle armour mk3"] = true;
        }
        if(level >= 4) {
            purchased["shuttle armour mk4"] = true;
        }
        Shuttle.instance.UpgradeArmour(level, skipAnim);
    }

    /// <summary>
    /// Only raises the armour level. A level at or below the current one returns false, so
    /// BuyProduct charges nothing.
    /// </summary>
    bool BuyShuttleArmour(int level) {
        if(Shuttle.instance.armourLevel < level) {
            Shuttle.instance.UpgradeArmour(level);
            return true;
        }
        return false;
    }

    public void CollectSpiderArmour(int level) {
        CollectSpiderArmour(level, Player.me);
    }

    /// <summary>
    /// Like the shuttle version, but the keys carry the player's lowercased name, because spider
    /// armour is tracked per player.
    /// </summary>
    public void CollectSpiderArmour(int level, Player player) {
        if(level >= 1) {
            purchased["spider robot armour mk1-" + player.playerName.ToLower()] = true;
        }
        if(level >= 2) {
            purchased["spider robot armour mk2-" + player.playerName.ToLower()] = true;
        }
        if(level >= 3) {
            purchased["spider robot armour mk3-" + player.playerName.ToLower()] = true;
        }
        player.UpgradeArmour(level);
    }

    /// <summary>
    /// Only raises the player's armour level. Otherwise it returns false and nothing is charged.
    /// </summary>
    bool BuySpiderArmour(int level, Player player) {
        if(player.armourLevel < level) {
            player.UpgradeArmour(level);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Marks booster tiers up to level as purchased, then upgrades the shuttle booster, without
    /// charging.
    /// </summary>
    public void CollectShuttleBooster(int level) {
        if(level >= 1) {
            purchased["shuttle bliss mk1"] = true;
        }
        if(level >= 2) {
            purchased["shuttle bliss mk2"] = true;
        }
        if(level >= 3) {
            purchased["shuttle bliss mk3"] = true;
        }
        Shuttle.instance.UpgradeBooster(level);
    }

    /// <summary>
    /// Only raises the booster level. Otherwise it returns false and nothing is charged.
    /// </summary>
    bool BuyShuttleBooster(int level) {
        if(Shuttle.instance.boosterLevel < level) {
            Shuttle.instance.UpgradeBooster(level);
            return true;
        }
        return false;
    }


    /// <summary>
    /// Fails while the player already carries a turret. Otherwise it spawns the turret, and the
    /// optional effect, at the shop point nearest the player, and hands the turret to the player.
    /// </summary>
    bool BuyTurret(Purchaseable p, Player player) {
        if(player.currentTurret) {
            return false;
        }

        TurretAI toBuy = p.turret;
        Vector3 shopPos = GetShopPosition(player.transform.position);

        GameObject ourTurret = RecycleManager.instance.InstantiateGameObject(toBuy.gameObject, shopPos, Quaternion.identity);
        if(purchaseSpawnEffect) {
            RecycleManager.instance.InstantiateGameObject(purchaseSpawnEffect, shopPos, Quaternion.identity);
        }
        TurretAI ourTurretAI = ourTurret.GetComponent<TurretAI>();
        
        if(NetworkManager.connected) {
		    // Sends the new turret's view ID so peers instantiate their copy with the same ID.
		    // Peers then refer to the same networked object.
		    photonView.RPC("RPCBuyTurret", PhotonTargets.Others, p.name, player.photonView.viewID, ourTurretAI.photonView.viewID, shopPos);
		    if(player.photonView.isMine) {
	            player.Pickup(ourTurretAI);
	            ourTurretAI.StopVoice();
		    }
		    player.Pickup(ourTurretAI);
        } else {
            player.Pickup(ourTurretAI);
            ourTurretAI.StopVoice();
        }
        return true;
    }

    [RPC]
    void RPCBuyTurret(string name, int playerID, int turretID, Vector3 pos) {
        Purchaseable p = FindProduct(name);
        TurretAI toBuy = p.turret;
        GameObject ourTurret = RecycleManager.instance.InstantiateGameObject(toBuy.gameObject, pos, Quaternion.identity, turretID);
        if(purchaseSpawnEffect) {
            RecycleManager.instance.InstantiateGameObject(purchaseSpawnEffect, pos, Quaternion.identity);
        }
        PhotonView p2 = PhotonView.Find(playerID);
        if(p2 && p2.isMine) {
            Player p3 = p2.GetComponent<Player>();
            TurretAI tur = ourTurret.GetComponent<TurretAI>();
            p3.Pickup(tur);
            tur.StopVoice();
        }
        GameEventManager.instance.OnPurchase(p);
    }

    /// <summary>
    /// Increments both the global count for the base name and, when a player is given, that
    /// player's "playername-basename" count. For example, a player named Sam deploying a mine
    /// raises "mine" and "Sam-mine".
    /// </summary>
    public static void AddDeployableCount(Player player, string name) {
        if(deployableCount == null) {
            deployableCount = new Dictionary<string, int>();
        }
        if(!deployableCount.ContainsKey(name)) {
            deployableCount[name] = 0;
        }
        deployableCount[name]+=1;
        if(player) {
            name = player.playerName + "-" + name;
            if(!deployableCount.ContainsKey(name)) {
                deployableCount[name] = 0;
            }
            deployableCount[name]+=1;
        }
    }
    
    /// <summary>
    /// Decrements the same two keys. Keys that do not exist yet are left alone rather than created.
    /// </summary>
    public static void ReduceDeployableCount(Player player, string name) {
        if(deployableCount == null) {
            deployableCount = new Dictionary<string, int>();
        }
        if(deployableCount.ContainsKey(name)) {
            deployableCount[name]-=1;
        }
        if(player) {
            name = player.playerName + "-" + name;
            if(deployableCount.ContainsKey(name)) {
                deployableCount[name]-=1;
            }
        }
    }

    /// <summary>
    /// A null player reads the global count, and a player reads their own prefixed key. Unknown
    /// keys read as 0.
    /// </summary>
    public static int GetDeployableCount(Player player, string name) {
        if(deployableCount == null) {
            return 0;
        }
        if(player) {
            name = player.playerName + "-" + name;
        }
        if(deployableCount.ContainsKey(name)) {
            return deployableCount[name];
        }
        return 0;
    }

    /// <summary>
    /// Points registered by other objects as places where purchases spawn and sales return to.
    /// </summary>
    HashSet<Transform> shopConnectionPoints = new HashSet<Transform>();

    public void RegisterConnectionPoint(Transform t) {
        shopConnectionPoints.Add(t);
    }

    /// <summary>
    /// Returns the nearest registered point that still exists and is active, compared by squared
    /// distance to avoid a square root. It falls back to the shuttle when none are registered or
    /// none qualify.
    /// </summary>
    public Transform GetShopTransform(Vector3 pos) {
        if(shopConnectionPoints.Count < 1) {
            return Shuttle.instance.transform;
        }
        float closestDistance = -1.0f;
        Transform closest = null;
        foreach(Transform point in shopConnectionPoints) {
            if(point && point.gameObject.activeInHierarchy) {
                float distance = (point.position - pos).sqrMagnitude;
                if(distance < closestDistance || closestDistance < 0) {
                    closestDistance = distance;
                    closest = point;
                }
            }
        }
        if(closest == null) {
            return Shuttle.instance.transform;
        }
        return closest;
    }

    public Vector3 GetShopPosition(Vector3 pos) {
        return GetShopTransform(pos).position;
    }
 
    /// <summary>
    /// Gives a single deployable for free, without the crate count or gold. The source transform
    /// becomes lastShopTransform, and a player-change event follows.
    /// </summary>
    public void CollectDeployable(string name, Transform t, Player player) {
        Purchaseable p = GetPurchaseable("Consumables", name);
            
        BuyConsumable(p, 1, player, t);
        GameEventManager.instance.OnPlayerChange(player);
    }
    
    bool BuyConsumable(Purchaseable p, int count, Player player) {
        return BuyConsumable(p, count, player, null);
    }

    /// <summary>
    /// Buys only while the player has nothing stored. It spawns count deployables at the player,
    /// colours them with the player's skin, adds them to the player, and counts each one. Their
    /// view IDs are collected for the RPC.
    /// </summary>
    bool BuyConsumable(Purchaseable p, int count, Player player, Transform source) {
        Deployable toBuy = p.consumable;

        if(player.deployables.deployablesStored == 0) {
            int[] ids = new int[count];
            
            // A positive deployLimit refuses the purchase when the player's count of this base
            // name is above the limit.
            if(p.deployLimit > 0 && GetDeployableCount(player, p.consumable.baseName) > p.deployLimit) {
                return false;
            }

            // Records where the crate came from: the given source, or else the shop point nearest
            // the player.
            if(source) {
                lastShopTransform = source;
            } else {
                lastShopTransform = GetShopTransform(player.transform.position);
            }
	        for(int i=0; i<count; i++) {
	            GameObject newDeploy = RecycleManager.instance.InstantiateGameObject(toBuy.gameObject, player.transform.position, player.transform.rotation);
	            Deployable d = newDeploy.GetComponent<Deployable>();

                d.SetModelColour(player.skinColour);
                d.SetModelDecal(player.skinDecal);

	            AddDeployableCount(player, d.baseName);

	            player.deployables.AddDeployable(d);
	            PhotonView p2 = d.GetComponent<PhotonView>();
	            ids[i] = p2.viewID;
	        }
	        if(NetworkManager.connected) {
		        // Peers recreate the same deployables with matching view IDs through
		        // RPCBuyConsumable.
		        photonView.RPC("RPCBuyConsumable", PhotonTargets.Others, player.photonView.viewID, p.name, count, ids);
	        }
	        return true;
	    }
	    return false;
    }
    /// <summary>
    /// Origin of the most recent consumable purchase, written by BuyConsumable.
    /// </summary>
    internal Transform lastShopTransform;

    [RPC]
    void RPCBuyConsumable(int playerID, string name, int count, int[] ids) {
       	Purchaseable p = FindProduct(name);
        if(p != null) {
            PhotonView pvPlayer = PhotonView.Find(playerID);
            if(pvPlayer) {
                Player playPlayer = pvPlayer.GetComponent<Player>();
                if(playPlayer) {
                    if(playPlayer == Player.me) {
                        selectedCategory = null;
                    }
                    for(int i=0; i<count; i++) {
                        GameObject go = RecycleManager.instance.InstantiateGameObject(p.consumable.gameObject, playPlayer.transform.position, playPlayer.transform.rotation, ids[i]);
                        Deployable d = go.GetComponent<Deployable>();
                        playPlayer.deployables.AddDeployable(d);
                        AddDeployableCount(playPlayer, d.baseName);
                    }
                }
            }
            GameEventManager.instance.OnPurchase(p);
        } else {
            Debug.Log("Could not find purchaseable for: " + name);
            return;
        }
    }


    /// <summary>
    /// Spawns the mini turret at the nearest shop point with its voice audio off, then tries to
    /// mount it in the requested slot. When mounting fails, the spawned turret is consumed and
    /// false is returned, so no gold is charged.
    /// </summary>
    bool BuyMiniTurret(Purchaseable p, int slot, Player player) {
        TurretAI toBuy = p.turret;
        Vector3 shopPos = GetShopPosition(player.transform.position);

        GameObject ourTurret = RecycleManager.instance.InstantiateGameObject(toBuy.gameObject, shopPos, Quaternion.identity);
        if(purchaseSpawnEffect) {
            RecycleManager.instance.InstantiateGameObject(purchaseSpawnEffect, shopPos, Quaternion.identity);
        }
        TurretAI ourTurretAI = ourTurret.GetComponent<TurretAI>();

        ourTurretAI.voiceAudio.enabled = false;

      	if(!player.AddMiniTurret(ourTurretAI, slot)) {
      	    // no slots left
	        ourTurretAI.Consume();
      	    return false;
      	}
        if(NetworkManager.connected) {
		    photonView.RPC("RPCBuyMiniTurret", PhotonTargets.Others, p.name, slot, player.photonView.viewID, ourTurretAI.photonView.viewID, shopPos);
        }
        return true;
    }

    [RPC]
    void RPCBuyMiniTurret(string name, int slot, int playerID, int turretID, Vector3 pos) {
        Purchaseable p = FindProduct(name);
        TurretAI toBuy = p.turret;
        GameObject ourTurret = RecycleManager.instance.InstantiateGameObject(toBuy.gameObject, pos, Quaternion.identity, turretID);
        if(purchaseSpawnEffect) {
            RecycleManager.instance.InstantiateGameObject(purchaseSpawnEffect, pos, Quaternion.identity);
        }
        TurretAI ourTurretAI = ourTurret.GetComponent<TurretAI>();
        ourTurretAI.voiceAudio.enabled = false;
        PhotonView p2 = PhotonView.Find(playerID);
        if(p2) {
            Player p3 = p2.GetComponent<Player>();
            p3.AddMiniTurret(ourTurretAI, slot);
        }
        GameEventManager.instance.OnPurchase(p);
    }

    /// <summary>
    /// Marks rail tiers up to level for that player, tells peers through RPCBuyRail, and enables
    /// the multi-turret rail without charging.
    /// </summary>
    public void CollectRail(int level, Player p) {
        if(level >= 1) {
            purchased["multi-turret rail-" + p.playerName.ToLower()] = true;
        }
        if(level >= 2) {
            purchased["multi-turret rail mk 2-" + p.playerName.ToLower()] = true;
        }
        if(level >= 3) {
            purchased["multi-turret rail mk 3-" + p.playerName.ToLower()] = true;
        }
        if(NetworkManager.connected) {
            photonView.RPC("RPCBuyRail", PhotonTargets.Others, level, p.photonView.viewID);
        }
        p.EnableMultiTurret(level);
    }

    /// <summary>
    /// Only raises the player's rail level. Otherwise it returns false and nothing is charged.
    /// Peers are told so they enable the same level.
    /// </summary>
    bool BuyRail(int level, Player player) {
        if(player.multiTurret < level) {
            player.EnableMultiTurret(level);
            if(NetworkManager.connected) {
                photonView.RPC("RPCBuyRail", PhotonTargets.Others, level, player.photonView.viewID);
            }
            return true;
        }
        return false;
    }

    [RPC]
    void RPCBuyRail(int level, int id) {
        PhotonView p = PhotonView.Find(id);
        if(p) {
            Player plyr = p.GetComponent<Player>();
            if(plyr) {
                plyr.EnableMultiTurret(level);
                if(level >= 1) {
                    purchased["multi-turret rail-" + plyr.playerName.ToLower()] = true;
                }
                if(level >= 2) {
                    purchased["multi-turret rail mk 2-" + plyr.playerName.ToLower()] = true;
                }
                if(level >= 3) {
                    purchased["multi-turret rail mk 3-" + plyr.playerName.ToLower()] = true;
                }
            }
        }
    }


    /// <summary>
    /// Sells the local player's carried turret. The turret is dropped first. The master sells
    /// directly; a client asks the master, so gold is credited in one place.
    /// </summary>
    void SellTurret() {
        TurretAI sell = Player.me.currentTurret;
		if(sell.spiderMountTurret) {
			Debug.LogError("SOMEHOW CURRENT TURRET IS A SPIDER MOUNT!!!!");
		}
        Player.me.Drop(sell, null);

        if(NetworkManager.isMaster) {
            SellTurret(sell);
        } else {
            photonView.RPC("RPCSellTurret", PhotonTargets.MasterClient, sell.photonView.viewID);
        }
	    PlayGUISound(purchaseSound);
    }

    /// <summary>
    /// Master-side sale. It flags the turret, sends it back to the nearest shop point, tells peers
    /// to do the same, credits the floor of its sell value, and sets selling for this frame.
    /// </summary>
    void SellTurret(TurretAI turret) {
        if(turret) {
            Analytics.instance.Event("sell", turret.researchName);

            turret.selling = true;
            turret.PickupTurret(GetShopTransform(turret.transform.position));
            if(NetworkManager.connected) {
                photonView.RPC("RPCSellTurretClient", PhotonTargets.Others, turret.photonView.viewID);
            }

            Level.instance.AddGold(Mathf.FloorToInt(turret.GetSellValue()), turret.transform.position);
            Level.instance.OnTurretSold(turret);
            selling = true;
        }
    }
    
    [RPC]
    void RPCSellTurretClient(int viewID) {
        PhotonView p = PhotonView.Find(viewID);
        TurretAI turret = p.GetComponent<TurretAI>();
        turret.selling = true;
        turret.PickupTurret(GetShopTransform(turret.transform.position));
    }
    
    [RPC]
    void RPCSellTurret(int viewID) {
        PhotonView p = PhotonView.Find(viewID);
        SellTurret(p.GetComponent<TurretAI>());
    }

    /// <summary>
    /// Each peer runs DoSellMiniTurret locally. That method credits gold only on the master, so the
    /// sale is paid once.
    /// </summary>
    void SellMiniTurret(TurretAI turret) {
        Analytics.instance.Event("sell", turret.researchName);

        DoSellMiniTurret(turret);

        if(NetworkManager.connected) {
            photonView.RPC("RPCSellMiniTurret", PhotonTargets.Others, turret.photonView.viewID);
        }
        
	    PlayGUISound(purchaseSound);
   	    selling = true;
    }
    
    /// <summary>
    /// Unmounts the turret from its player, credits gold on the master, detaches it from its parent
    /// so it can travel freely, then sends it back to the nearest shop point.
    /// </summary>
    void DoSellMiniTurret(TurretAI turret) {
        if(turret.playerMounted) {
	        turret.playerMounted.SellMiniTurret(turret);
        }
        if(NetworkManager.isMaster) {
            Level.instance.AddGold(Mathf.FloorToInt(turret.GetSellValue()), turret.transform.position);
        }
        turret.transform.parent = null;

        turret.selling = true;
        turret.PickupTurret(GetShopTransform(turret.transform.position));
    }

    [RPC]
    void RPCSellMiniTurret(int viewID) {
        PhotonView p = PhotonView.Find(viewID);
        DoSellMiniTurret(p.GetComponent<TurretAI>());
    }


    /// <summary>
    /// Marks repair tiers up to level as purchased. Only the master applies the repair upgrade to
    /// the shuttle.
    /// </summary>
    public void CollectRepair(int level) {
        if(NetworkManager.isMaster) {
            Shuttle.instance.BuyRepair(level);
        }
        if(level >= 1) {
            purchased["shuttle repair arm mk1"] = true;
        }
        if(level >= 2) {
            purchased["shuttle repair arm mk2"] = true;
        }
        if(level >= 3) {
            purchased["shuttle repair arm mk3"] = true;
        }
    }

    /// <summary>
    /// Only raises the repair level. The upgrade is applied only on the master, which is where
    /// BuyProduct's three-argument path runs for one-off purchases.
    /// </summary>
    bool BuyRepair(int level) {
        if(Shuttle.instance.repairLevel < level) {
            if(NetworkManager.isMaster) {
                Shuttle.instance.BuyRepair(level);
            } else {
                Debug.LogError("SHOULD BE MASTER IN HERE!");
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// While one stick axis is held past its threshold, the other axis is ignored, so a diagonal
    /// push moves only one way.
    /// </summary>
    bool horizontalLock = false;
    bool verticalLock = false;
    float lastAxisX = 0.0f;
    float lastAxisY = 0.0f;
    
    /// <summary>
    /// True for the frame in which a purchase, upgrade or sale came from the gamepad purchase
    /// button.
    /// </summary>
    internal bool controllerPurchase = false;

    public AudioClip shopOpenSound;
    public AudioClip shopCloseSound;

    public AudioClip shopCategoryMoveSound;
    public AudioClip shopProductMoveSound;

    /// <summary>
    /// Length of the bar's slide animation, read from the last key of shopShortcutShowCurve on
    /// first use.
    /// </summary>
    float changeTime = -1.0f;
    /// <summary>
    /// Position of the gamepad selection within the open category, −1 when none. DrawShortcuts and
    /// this method share the same numbering per category type.
    /// </summary>
    int gamepadProductIndex = -1;

    /// <summary>
    /// Reads gamepad and keyboard shop input. It moves the category and product selection, buys,
    /// upgrades, sells or deploys, polls deploy availability, animates the bar's slide, and keeps
    /// the collection beam updated. It stops early while the GUI is hidden, the shuttle is moving
    /// or the game is paused.
    /// </summary>
    void LateUpdate() {
        // Cleared before any early return, so a sale's selling flag never lasts past the frame
        // after it.
        selling = false;

	    if(!Application.isPlaying) {
	        return;
	    }

        bool downButton = false;
        bool upButton = false;
        bool purchaseButton = false;

        if(GameGUIManager.instance.hideGUI) {
            return;
        }
        if(Shuttle.instance && Shuttle.instance.moving) {
            return;
        }
        if(GameGUIManager.instance.paused) {
            return;
        }

        if(XInput.inputType == XInput.InputType.GAMEPAD) {
            float gamepadVertical = XInput.GetAxis("Shop Vertical");

            if(!horizontalLock) {
                // A press fires when the axis passes 0.5 after having been under 0.4 on the
                // previous frame. The gap stops a stick resting near 0.5 from firing repeatedly.
                if(gamepadVertical > 0.5f && lastAxisY < 0.4f) {
                    upButton = true;
                    verticalLock = true;
                } else if(gamepadVertical < -0.5f && lastAxisY > -0.4f) {
                    downButton = true;
                    verticalLock = true;
                }
                lastAxisY = gamepadVertical;
            }

            // The lock releases only once the stick returns inside ±0.4.
            if(verticalLock && !upButton && !downButton && gamepadVertical < 0.4f && gamepadVertical > -0.4f) {
                verticalLock = false;
            }

            float gamepadHorizontal = XInput.GetAxis("Shop Horizontal");
            bool leftButton = false;
            bool rightButton = false;
            if(!verticalLock) {
                if(gamepadHorizontal > 0.5f && lastAxisX < 0.4f) {
                    horizontalLock = true;
                    rightButton = true;
                } else if(gamepadHorizontal < -0.5f && lastAxisX > -0.4f) {
                    horizontalLock = true;
                    leftButton = true;
                }
                lastAxisX = gamepadHorizontal;
            }

            if(horizontalLock && !leftButton && !rightButton && gamepadHorizontal < 0.4f && gamepadHorizontal > -0.4f) {
                horizontalLock = false;
            }

            ////////////////
            // cat info
            if(rightButton || leftButton) {
                // With nothing open, right opens the first category and left opens the last.
                if(selectedCategory == null) {
                    GameGUIManager.instance.PlayGUISound(shopOpenSound, 1.0f);
                    if(leftButton) {
                        gamepadCategoryIndex = categories.Count - 1;
                    } else {
                        gamepadCategoryIndex = 0;
                    }
                    selectedCategory = categories[gamepadCategoryIndex];
                    gamepadProductIndex = 0;

                } else if(selectedCategory.categoryType == Shop.PurchaseType.MINITURRET && Player.me.multiTurret > 0 && (gamepadProductIndex > 0)) {
                    GameGUIManager.instance.PlayGUISound(shopProductMoveSound, 1.0f);
                    if(gamepadProductIndex >= 7) {
                        gamepadProductIndex -= 6;
                    } else {
                        gamepadProductIndex += 6;
                    }

                } else if(selectedCategory.isGrid && gamepadProductIndex != 0) {
                    if(leftButton) {
                        if(gamepadProductIndex > 7) {
                            gamepadProductIndex-=7;
                            GameGUIManager.instance.PlayGUISound(shopProductMoveSound, 1.0f);
                        }
                    } else {
                        gamepadProductIndex+=7;
                        GameGUIManager.instance.PlayGUISound(shopProductMoveSound, 1.0f);
                    }
                } else {
                    GameGUIManager.instance.PlayGUISound(shopCategoryMoveSound, 1.0f);

                    // Steps through categories, skipping those with nothing researched or a locked
                    // mini turret category. Wrapping past either end stops at the first or last
                    // category even if that one is locked.
                    while(true) {
                        if(leftButton) {
                            gamepadCategoryIndex = gamepadCategoryIndex - 1;
                            if(gamepadCategoryIndex < 0) {
                                gamepadCategoryIndex = categories.Count - 1;   
                                break;
                            }
                        } else {
                            gamepadCategoryIndex = gamepadCategoryIndex + 1;
                            if(gamepadCategoryIndex >= categories.Count) {
                                gamepadCategoryIndex = 0;
                                break;
                            }
                        }
                        ProductCategory pc = categories[gamepadCategoryIndex];
                        if(IsAnythingResearched(pc) && (pc.categoryType != PurchaseType.MINITURRET || Player.me.multiTurret >= 1 || IsResearched(pc.products[0]))) {
                            break;
                        }
                    }
                    selectedCategory = categories[gamepadCategoryIndex];
                    gamepadProductIndex = 0;
                }
            }

            ////////////
            // product info
            if(selectedCategory == null) {
                if(upButton || downButton) {
                    if(upButton) {
                        upButton = false;
                        selectedCategory = categories[0];
                        gamepadProductIndex = 0;
                    } else {
                        downButton = false;
                        selectedCategory = categories[0];
                        gamepadProductIndex = 0;
                    }
                }
            }

            controllerPurchase = false;
            if(XInput.GetButtonDown("Shop Purchase")) {
                purchaseButton = true;
            } else if(XInput.GetButtonDown("Shop Close")) {
                if(selectedCategory != null) {
                    selectedCategory = null;
                    GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                }
                gamepadProductIndex = -1;
            }
            // With nothing open and nothing stored, the gamepad Deploy button opens the last
            // category. That category is presumably the consumables one; its purchase press is
            // cancelled for this frame.
            if(selectedCategory == null) {
                if(!Player.me.deployables || Player.me.deployables.deployablesStored == 0) {
                    if(XInput.GetButtonDown("Deploy")) {
                        selectedCategory = categories[categories.Count-1];
                        gamepadProductIndex = 0;
                        
                        Debug.Log("zeroing product index");
                        purchaseButton = false;
                    }
                }
            }
        }


        // reset draw sel
        int setSel = -1;

   		//////////////
		// deployables
		if(NetworkManager.timeScale > 0.0f) {
          if(!Player.me || !Player.me.dead) {
            if(Player.me && Player.me.deployables.deployablesStored > 0) {
                // CanDeploy is polled at most every 0.1 seconds. Between polls, canDeploy keeps
                // its last value unless a deploy clears it.
                if(NetworkManager.time - lastDeployCheck > 0.1f) {
					lastDeployCheck = NetworkManager.time;
		       		canDeploy = Player.me.CanDeploy();
		        }
            } else {
                canDeploy = false;
            }

            bool hitButton = false;
            if(XInput.inputType != XInput.InputType.TOUCH && !CampaignMap.instance.chatOpen && shopOpen) {
                // Tab closes the open category with the close sound, matching the TAB label drawn
                // in DrawShortcuts.
                if(XInput.GetKeyDown(KeyCode.Tab) && !hitButton) {
                	hitButton = true;
                    selectedCategory = null;
                    GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                }
                if(canDeploy) {
                    // Key 5 deploys only while no category is open, so it does not clash with
                    // product key 5. The gamepad Deploy button works either way.
                    if((XInput.GetKeyDown(KeyCode.Alpha5) && !hitButton && selectedCategory == null) || XInput.GetButtonDown("Deploy")) {
                        GameGUIManager.instance.ClickSound();
                        hitButton = true;
                        Player.me.Deploy();
                        canDeploy = false;
                    }
                }

                // Inside the consumables category, index 0 is the deploy entry. The category
                // closes once the last stored deployable is used.
                if(selectedCategory != null && selectedCategory.categoryType == Shop.PurchaseType.CONSUMABLE && canDeploy && gamepadProductIndex == 0 && purchaseButton) {
            	    GameGUIManager.instance.ClickSound();
                    hitButton = true;
                    Player.me.Deploy();
                    canDeploy = false;
                    if(Player.me.deployables.deployablesStored == 0) {
                        selectedCategory = null;
       				}
                }


                if(selectedCategory != null && selectedCategory.categoryType == Shop.PurchaseType.TURRET && Player.me.currentTurret) {
                    TurretAI turret = Player.me.currentTurret;

                    // Key 1 or gamepad index 0 with purchase starts the carried turret's upgrade
                    // when it is idle, upgradable and affordable, then closes the menu.
                    bool hasKeyboardUpgrade = XInput.GetKeyDown(KeyCode.Alpha1) || gamepadProductIndex == 0 && purchaseButton;

      	    	    if(hasKeyboardUpgrade && !hitButton && !turret.upgrading && turret.CanUpgrade() && turret.upgrade.cost <= Level.instance.gold) {
    	    	        hitButton = true;
                        PlayGUISound(upgradeSound);
                        turret.StartUpgrade();
                        selectedCategory = null;
                        controllerPurchase = purchaseButton;
                    }
                }

                if(selectedCategory != null && selectedCategory.categoryType == Shop.PurchaseType.TURRET && Player.me.currentTurret) {
                    // Selling needs the turret's research and a positive totalCost. Key 2 or
                    // gamepad index 1 sells, and up from index 0 moves to the sell button.
                    if(ResearchResourceManager.instance.IsResearched(Player.me.currentTurret.researchName) && Player.me.currentTurret.totalCost > 0) {
                        if(gamepadProductIndex < 1 && upButton) {
                            setSel = 1;
                        }

      		            bool sellButton = XInput.GetKeyDown(KeyCode.Alpha2) || gamepadProductIndex == 1 && purchaseButton;

                        if(sellButton && !hitButton) {
                 	    	hitButton = true;
                            SellTurret();
                            selectedCategory = null;
                            controllerPurchase = purchaseButton;
                        }
                    }

                    if(gamepadProductIndex > 0 && downButton) {
                        setSel = 0;
                    }
                } else if(!selling && selectedCategory != null) {
                    int fullRefNo = 0;
                    
                    int numCloseable = 0;

                    if(selectedCategory.categoryType == PurchaseType.MINITURRET && Player.me.multiTurret > 0) {

		                // Down from the first entry of either slot block (index 1 or 7) returns to
		                // the header at index 0.
		                if(gamepadProductIndex == 1 || gamepadProductIndex == 7) {
		                    if(downButton) {
		                        gamepadProductIndex = 0;
		                    }
		                }

                        for(int i=0; i<Player.me.miniTurretLimit; i++) {
                            TurretAI turret = null;
                            if(Player.me.multiTurrets.Length > i) {
                                turret = Player.me.multiTurrets[i];
                            }

                            if(turret) {
                                // testSel is the position inside this slot's block of six. Up
                                // moves to the next position, and down from the upgrade entry
                                // clears the selection target.
                                int testSel = gamepadProductIndex - fullRefNo;
                                if(testSel >= 0 && testSel <= 2) {
                                    if(upButton) {
                                        testSel++;
                                        setSel = fullRefNo + testSel;
                                    }
                                    if(downButton) {
                                        if(testSel > 1) {
                                            testSel--;
                                            setSel = fullRefNo + testSel;
                                        } else {
                                            setSel = -1;
                                        }
                                    }
                                }

                                // Key Alpha1+fullRefNo upgrades slot 0 with key 1 and slot 1 with
                                // key 7, matching DrawUpgradeButton's labels. A press that cannot
                                // upgrade closes the menu instead.
                                if(XInput.GetKeyDown(KeyCode.Alpha1 + fullRefNo) && !hitButton || (purchaseButton && gamepadProductIndex == fullRefNo+1)) {
									if(!turret.upgrading && turret.CanUpgrade() && turret.upgrade.cost <= Level.instance.gold) {
    	    						    hitButton = true;
    	    						    controllerPurchase = purchaseButton;
                                        PlayGUISound(upgradeSound);
                                        turret.StartUpgrade();
                                        break;
                                    } 
  			            		    hitButton = true;
                                    selectedCategory = null;
                                    GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                                    break;
                     	        }
                                // Selling requires the shop to be reachable. Key
                                // Alpha1+fullRefNo+1 gives keys 2 and 8.
                                if(shopAvailable) {
                                    if(XInput.GetKeyDown(KeyCode.Alpha1 + fullRefNo + 1) && !hitButton || (purchaseButton && gamepadProductIndex == fullRefNo+2)) {
                    	    		    hitButton = true;
        	    				    controllerPurchase = purchaseButton;
                                        SellMiniTurret(turret);
                                        break;
                                    }
                                }
                                // Advances by a fixed six per mounted slot, the same stride
                                // DrawShortcuts uses.
                                fullRefNo += 6;
                                numCloseable += 6;
                            } else if(shopAvailable && selectedCategory != null) {
                                for(int j=0; j<selectedCategory.products.Length; j++) {
                                    Purchaseable purchase = selectedCategory.products[j];
                                    if(IsUnavailableUpgrade(purchase)) {
                                        continue;
                                    }
                              	    fullRefNo++;
                                    if(!IsResearched(purchase)) {
                                        continue;
                                    }
                                    numCloseable++;
                                    bool buy = false;
                                    // The tenth visible product maps to key 0 and the first nine
                                    // to keys 1–9.
                                    if(numCloseable == 10) {
                                        buy = XInput.GetKeyDown(KeyCode.Alpha0);
                                    } else {
                                        buy = XInput.GetKeyDown(KeyCode.Alpha1 + numCloseable-1);
                                    }

                                    // Up and down navigation stays within the same block of the
                                    // seven-index split, so the selection does not jump between
                                    // slot columns.
                                    if((fullRefNo < 7 && gamepadProductIndex < 7) || (fullRefNo >= 7 && gamepadProductIndex >= 7)) {
                                        if(upButton && fullRefNo > gamepadProductIndex && setSel == -1) {
                                            setSel = fullRefNo;
                                        }
                                        if(downButton && fullRefNo < gamepadProductIndex) {
                                            if(setSel == -1 || fullRefNo > setSel) {
                                                setSel = fullRefNo;
                                            }
                                        }
                                    }
                                    if(purchaseButton && gamepadProductIndex == fullRefNo) {
                                        buy = true;
                                    }
                                    if(buy && !hitButton) {
                                        if(purchase!=null && IsResearched(purchase) && !IsLockedOut(purchase)) {
							                if(CanAfford(purchase)) {
								                // The empty slot's loop index is passed as the slot,
								                // so the mini turret mounts in the column the
								                // product was listed under.
								                BuyProduct(purchase, i);
    	    				                    controllerPurchase = purchaseButton;
                                                hitButton = true;
                                                break;
                                            } else {
                                                GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                                                selectedCategory = null;
        			            		        hitButton = true;
                                                break;
                                            }
                                        } else {
                                            GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                                            selectedCategory = null;
				            		        hitButton = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    } else if(shopAvailable) {
                        for(int i=0; i < selectedCategory.products.Length; i++) {
                            Purchaseable purchase = selectedCategory.products[i];
                            if(IsUnavailableUpgrade(purchase)) {
                                continue;
                            }
                            // Counts products that are researched or that have requirements,
                            // matching which entries DrawShortcut draws with a number hint.
                            if(IsResearched(purchase) || purchase.purchaseRequirements.Length > 0) {
                          	    numCloseable++;
                                bool buy = false;
                                if(numCloseable == 10) {
                                    buy = XInput.GetKeyDown(KeyCode.Alpha0);
                                } else {
                                    buy = XInput.GetKeyDown(KeyCode.Alpha1 + numCloseable-1);
                                }


                                // In a grid, indices are one-based, so navigation compares against
                                // fullRefNo+1. Up picks the first entry after the current one, and
                                // down picks the last entry before it.
                                if(selectedCategory.isGrid) {
                                    if(upButton && fullRefNo + 1 > gamepadProductIndex && setSel == -1) {
                                        setSel = fullRefNo+1;
                                    }
                                    if(downButton && fullRefNo + 1 < gamepadProductIndex) {
                                        if(setSel == -1 || fullRefNo + 1 > setSel) {
                                            setSel = fullRefNo+1;
                                        }
                                    }
                                } else {
                                    if(upButton && fullRefNo > gamepadProductIndex && setSel == -1) {
                                        setSel = fullRefNo;
                                    }
                                    if(downButton && fullRefNo < gamepadProductIndex) {
                                        if(setSel == -1 || fullRefNo > setSel) {
                                            setSel = fullRefNo;
                                        }
                                    }
                                }

                                if(purchaseButton) {
                                    if(gamepadProductIndex == (selectedCategory.isGrid ? fullRefNo + 1 : fullRefNo)) {
                                       buy = true;
                                   }
                                }
                                if(buy && !hitButton) {
                                    if(purchase!=null && IsResearched(purchase) && !IsLockedOut(purchase)) {
			                            if(CanAfford(purchase)) {
				                            BuyProduct(purchase);
                                    
    	    			                    controllerPurchase = purchaseButton;
									        if(selectedCategory != null && selectedCategory.categoryType != Shop.PurchaseType.MINITURRET) {
    										    selectedCategory = null;
    									    }
                                            hitButton = true;
                                            break;
                                        } else {
                                            GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                                            selectedCategory = null;
			            		            hitButton = true;
                                            break;
                                        }
                                    } else {
                                        GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                                        selectedCategory = null;
			            		        hitButton = true;
                                        break;
                                    }
                                }
                            }
                      	    // Counts every visible entry, including skipped unresearched ones,
                      	    // keeping the indices aligned with the drawing pass.
                      	    fullRefNo++;
                        }
                    }

                    if(!hitButton) {
                        // Pressing a number key beyond the visible products closes the category.
                        // The key is treated as a miss rather than ignored.
                        for(int i=numCloseable; i<9; i++) {
 		     	            if(XInput.GetKeyDown(KeyCode.Alpha1 + i) && !hitButton) {
                                GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                                selectedCategory = null;
				                hitButton = true;
                                break;
  		     	            }
                        }
                    }
                    if(fullRefNo < 9 && !hitButton) {
                        if(XInput.GetKeyDown(KeyCode.Alpha0)) {
                            GameGUIManager.instance.PlayGUISound(shopCloseSound, 1.0f);
                            selectedCategory = null;
				            hitButton = true;
                        }
                    }
                } else {
                    // With nothing open, key Alpha1+i opens category i when the shop is reachable
                    // and something in it is researched. The mini turret category can also open
                    // away from the shop once a rail exists.
                    for(int i=0; i < instance.categories.Count; i++) {
                        KeyCode currentButton = KeyCode.Alpha1 + i;
                        if(XInput.GetKeyDown(currentButton) && !hitButton) {
                            if(shopAvailable || (instance.categories[i].categoryType == PurchaseType.MINITURRET && Player.me.multiTurret > 0)) {
                                if(IsAnythingResearched(instance.categories[i])) {
                                	SelectCategory(instance.categories[i]);
                               		GameGUIManager.instance.PlayGUISound(shopOpenSound, 1.0f);
                                	hitButton = true;
                              	}
                            }
                        }
                    }   
                }
            }

            // In a grid with no other target, down goes back to index 0.
            if(selectedCategory != null && selectedCategory.isGrid && setSel == -1 && downButton) {
                setSel = 0;
            }
            // Any chosen target is applied once, with the move sound, after all branches have
            // voted.
            if(setSel != -1) {
                gamepadProductIndex = setSel;
                
                GameGUIManager.instance.PlayGUISound(shopProductMoveSound, 1.0f);
            }

            if(changeTime < 0.0f) {
                changeTime = shopShortcutShowCurve.keys[shopShortcutShowCurve.length-1].time;
            }
            if(shopAvailable == null) {
                shopAvailable = Shuttle.instance.transform;
            }

            // Reversal keeps the animation continuous. For example, with changeTime 0.5, if the
            // bar opened 0.2 seconds ago and now closes, the start time is set to now − 0.3. The
            // closing branch then evaluates the curve at 0.5 − 0.3 = 0.2, the point it had
            // reached.
            bool currentShop = shopAvailable != null && shopOpen;
            if(lastShop != currentShop) {
                float prevElapsed = NetworkManager.time - shopAvailableChangeTime;
                if(prevElapsed < changeTime) {
                    shopAvailableChangeTime = NetworkManager.time - (changeTime - prevElapsed);
                } else {
                    shopAvailableChangeTime = NetworkManager.time;
                }
                lastShop = currentShop;
            }

            float elapsedTime = NetworkManager.time - shopAvailableChangeTime;
			// Closing plays the curve backwards from its end. Opening plays it forwards from its
			// start.
			if(!currentShop) {
				elapsedTime = changeTime - elapsedTime;
			}
            shopShortcutShowOffset = shopShortcutShowCurve.Evaluate(elapsedTime);
          }

          // Keeps the main beam and its arcs drawn each frame while a collection beam is active,
          // and shuts them off when it expires.
          if(beaming && beamTransform) {
              UpdateBeam();
          }
        }

		// Escape closes the open category for mouse users unless chat is open.
		if(XInput.inputType == XInput.InputType.MOUSE && Input.GetKeyDown(KeyCode.Escape) && !CampaignMap.instance.chatOpen) {
			selectedCategory = null;
		}
    }

    /// <summary>
    /// Transform that marks the shop as reachable. LateUpdate fills it with the shuttle's transform
    /// whenever it reads as null.
    /// </summary>
    internal Transform shopAvailable;
    internal bool lastShop;
    float shopAvailableChangeTime;
    /// <summary>
    /// Slide position of the bar evaluated from shopShortcutShowCurve. Values below 1 count as
    /// shown, and it is multiplied by button height to move the bar.
    /// </summary>
    internal float shopShortcutShowOffset = 0.0f;
    /// <summary>
    /// Cached result of Player.me.CanDeploy, polled every 0.1 seconds and cleared after each
    /// deploy.
    /// </summary>
    bool canDeploy = false;
	float lastDeployCheck;

    /// <summary>
    /// Index of the category opened with the gamepad. Sideways navigation starts from it.
    /// </summary>
    int gamepadCategoryIndex = 0;

    public Texture2D gamepadShopControlIcon;
    public Texture2D gamepadPurchaseButtonIcon;
    public Texture2D gamepadDeployButtonIcon;
    public Texture2D gamepadCancelButtonIcon;
}
