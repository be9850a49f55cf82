/*
 * Builds and drives a three-level research browser of categories, trees and items, all held as
 * RThing nodes. Setup creates one button per node, links each node to its parent, and wires
 * gamepad navigation between neighbours and levels. Selection cascades downward: SelectCategory
 * calls SelectTree for the category's remembered child, and SelectTree calls SelectItem for the
 * tree's remembered child. Each level stores its last pick in selectedChild, so returning to it
 * restores the earlier choice. The diamond total, lock, new and researched flags are pushed in
 * from outside through the public Update and Set methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class NNResearch : NNPanel {
    /// <summary>
    /// One node of the research hierarchy, used for all three levels. things holds the children,
    /// parentThing points back up, and ui and uibutton are filled in by BuildRSwatch.
    /// </summary>
    public class RThing {
        public string internalName;
        public string friendlyName;
        public RThing selectedChild;
        public Texture image;
        public GameObject ui;
        public NNHierarchicalButton uibutton;
        public RThing parentThing;
        public List<RThing> things;
        [Multiline]
        public string description;
        public int range;
        public int damage;
        public int armor;
        public int price;
        public bool locked;
        public bool thisIsNew;
        public bool seen;
        public bool researched;
        public bool earlyAccess;
        public string counter = string.Empty;
		public UIButtonKeys keys;

        /// <summary>
        /// Shows or hides this node's button and, recursively, every descendant's button.
        /// </summary>
        public void Enable(bool b) {
            ui.SetActive(b);
            if (things != null)
                things.ForEach(delegate(RThing t) { t.Enable(b); });
        }

        /// <summary>
        /// Selecting a node marks it seen and clears its new badge, so the later UpdateNew* calls
        /// no longer show that badge for it.
        /// </summary>
        public void Select(bool b) {
            if (b) {
                seen = true;
                uibutton.AllNew(false);
            }

            uibutton.SelectThis(b);
        }
    }

    public static NNResearch instance;

    public List<RThing> categories;

    public UIButtonKeys researchButtonKeys;

    public bool test = false;
    private bool _test;

    public GameObject blurer;

    public UILabel categoryTree;
    public UILabel itemName;
    public UILabel itemDescription;
    public UILabel rangeLabel;
    public UILabel damageLabel;
    public UILabel armorLabel;

    public GameObject range;
    public GameObject damage;
    public GameObject armor;

    public UITable categoriesTable;
    public UITable treesTable;
    public UITable itemsTable;

    public NNHierarchicalButton categoryButtonPrefab;
    public NNHierarchicalButton treeButtonPrefab;
    public NNHierarchicalButton itemButtonPrefab;

    public UILabel diamondTotalLabel;

    private bool initialized = false;

    [SerializeField]
    private int diamonds;

    private List<RThing> trees = new List<RThing>();
    private List<RThing> items = new List<RThing>();

    public RThing selectedCategory, selectedTree;

    public GameObject gameLogicResearch;
    public string functionResearch;

    public RThing selectedItem;

    public GameObject buttonResearchable;
    public GameObject buttonResearchTooMuch;
    public GameObject buttonLocked;

    public string functionClose;

    public Animation anim;
    public AnimationClip fromTop;
    public AnimationClip fromTopReverse;
    public AnimationClip fromBottom;
    public AnimationClip fromBottomReverse;
    public GameObject childToHide;

	public bool attachedToTop;
    public UIAnchor topAnchor;
    public UIAnchor bottomAnchor;

    void Awake() {
        instance = this;
        HideNow();
    }

    /// <summary>
    /// While the panel is open with gamepad input, focus is moved back to the first category button
    /// whenever nothing active is selected. This keeps the gamepad from losing its place in the
    /// menu.
    /// </summary>
    void Update() {
        if (childToHide.activeSelf && XInput.inputType == XInput.InputType.GAMEPAD) {
            if (UICamera.selectedObject == null || !UICamera.selectedObject.activeInHierarchy) {
                Debug.Log("SELECTED: " + UICamera.selectedObject);
                UICamera.selectedObject = categories[0].keys.gameObject;
            }
        }
    }

    /// <summary>
    /// Instantiates _prefab under _parentToTable and ties the new button to _thing: the node's
    /// keys, ui, uibutton and parentThing are assigned here. The button's visual state is also set
    /// from the node's locked, researched, earlyAccess and thisIsNew flags.
    /// </summary>
    private void BuildRSwatch(RThing _thing, GameObject _prefabTable, GameObject _parentToTable, string _functionName, string _selectFunctionName, int i, NNHierarchicalButton _prefab, string _label, RThing _parentThing) {
        GameObject go = NGUITools.AddChild(_parentToTable, _prefab.gameObject);
        _thing.ui = go;

		UICheckbox checkbox = GetComponent<UICheckbox>();
		if( checkbox ) {
			checkbox.radioButtonRoot = _parentToTable.transform;
		}

        NNHierarchicalButton button = go.GetComponent<NNHierarchicalButton>();
		_thing.keys = button.keys;

        button.Setup(_thing.image, _thing.internalName, _thing.friendlyName, i, _label, base.gameObject, _functionName, _selectFunctionName);

        _thing.parentThing = _parentThing;

        button.Locked(_thing.locked);
        if (_thing.researched) button.Researched();

        button.EarlyAccess(_thing.earlyAccess);

        _thing.uibutton = button;

        button.AllNew(_thing.thisIsNew);
    }

    /// <summary>
    /// Must run before any selection call, because it fills the trees and items lists and each
    /// node's ui, keys and parentThing that the Select methods read. The first pass builds the
    /// buttons; the second links keyboard and gamepad navigation once every node's keys exist.
    /// </summary>
    public void Setup(List<RThing> _categories) {
        categories = new List<RThing>(_categories);

        // build categories
        for (int i = 0; i < _categories.Count; i++) {
            RThing category = categories[i];
            BuildRSwatch(category, treesTable.gameObject, categoriesTable.gameObject, "SelectCategory", "SelectCategory", i, categoryButtonPrefab, string.Empty, null);

            // build trees
            for (int j = 0; j < category.things.Count; j++) {
                RThing tree = category.things[j];
                BuildRSwatch(tree, itemsTable.gameObject, treesTable.gameObject, "SelectTree", "SelectTree", j, treeButtonPrefab, string.Empty, category);

                trees.Add(tree);

                // build items
                for (int k = 0; k < tree.things.Count; k++) {
                    RThing item = tree.things[k];

                    // Produces a position label such as "2/5" for the second of five items, which
                    // SelectItem shows next to the item's name.
                    item.counter = (k + 1) + "/" + tree.things.Count;

                    // if this is the first item in the tree and it's not researched, set it to early access
                    if (k == 0 && !item.researched)
                        item.earlyAccess = true;

                    BuildRSwatch(item, null, itemsTable.gameObject, "ClickItem", "SelectItem", j, itemButtonPrefab, item.price.ToString(), tree);

                    items.Add(item);
                }

                // Each tree and category needs at least one child, because the first child becomes
                // the default selection here and again in InitializeSelection.
                tree.selectedChild = tree.things[0];
            }

            category.selectedChild = category.things[0];
        }

        categoriesTable.Reposition();

        // Left and right move between siblings, down enters the first child, and up returns to the
        // parent. For example, with three categories the middle one links left to index 0 and
        // right to index 2, while the ends get null on their outer side.
        for (int i = 0; i < _categories.Count; i++) {
            // hook up hierarchical select behavior
            RThing category = _categories[i];
            UIButtonKeys categoryKeys = category.keys;

            if (i > 0) categoryKeys.selectOnLeft = _categories[i - 1].keys;
            else categoryKeys.selectOnLeft = null;
            if (i < _categories.Count - 1) categoryKeys.selectOnRight = _categories[i + 1].keys;
            else categoryKeys.selectOnRight = null;
            if (category.things.Count > 0) categoryKeys.selectOnDown = _categories[i].things[0].keys;
            else categoryKeys.selectOnDown = null;

            for (int j = 0; j < category.things.Count; j++) {
                RThing tree = category.things[j];

                if (j > 0) tree.keys.selectOnLeft = category.things[j - 1].keys;
                else tree.keys.selectOnLeft = null;
                if (j < category.things.Count - 1) tree.keys.selectOnRight = category.things[j + 1].keys;
                else tree.keys.selectOnRight = null;
                if (tree.things.Count > 0) tree.keys.selectOnDown = tree.things[0].keys;
                else tree.keys.selectOnDown = null;
                tree.keys.selectOnUp = category.keys;

                for (int k = 0; k < tree.things.Count; k++) {
                    RThing item = tree.things[k];

                    if (k > 0) item.keys.selectOnLeft = tree.things[k - 1].keys;
                    else item.keys.selectOnLeft = null;
                    if (k < tree.things.Count - 1) item.keys.selectOnRight = tree.things[k + 1].keys;
                    else item.keys.selectOnRight = null;
                    // Pressing down from any item always moves to the research button.
                    item.keys.selectOnDown = researchButtonKeys;
                    item.keys.selectOnUp = tree.keys;
                }
            }
        }

        // The first selection is delayed by 0.1 seconds and scheduled only on the first Setup
        // call. Later calls rebuild the buttons without resetting the selection.
        if (!initialized)
            Invoke("InitializeSelection", 0.1f);

        initialized = true;
    }

    /// <summary>
    /// Picks the first category, its first tree and that tree's first item, in that order. Each
    /// step relies on selectedCategory or selectedTree having been set by the step before.
    /// </summary>
    private void InitializeSelection() {
        SelectCategory(categories[0].ui);
        SelectTree(selectedCategory.things[0].ui);
        SelectItem(selectedTree.things[0].ui);
    }

    /// <summary>
    /// Matches on friendlyName, not internalName. It climbs parentThing twice to reach the
    /// category, then selects top-down so that each level's lookup has its parent already selected.
    /// </summary>
    public void SelectResearch(string name) {
        RThing select = items.Find((a) => a.friendlyName == name);
        if (select != null) {
            SelectCategory(select.parentThing.parentThing.ui);
            SelectTree(select.parentThing.ui);
            SelectItem(select.ui);

            researchButtonKeys.selectOnUp = select.keys;
        }
    }

    /// <summary>
    /// When the total changes, the selected item is shown again so its research, too-much and
    /// locked buttons reflect the new balance. Every item's too-much marker is refreshed too. The
    /// label is updated even when the value is unchanged.
    /// </summary>
    public void SetDiamond(int d) {
        if (d != diamonds) {
            diamonds = d;

            if (selectedItem != null && selectedItem.ui != null)
                SelectItem(selectedItem.ui);
            items.ForEach((i) => i.ui.GetComponent<NNHierarchicalButton>().TooMuch(i.price > diamonds));
        }

        diamondTotalLabel.text = d.ToString();
    }

    public void UpdateTooMuch() {
        items.ForEach((i) => i.ui.GetComponent<NNHierarchicalButton>().TooMuch(i.price > diamonds));
    }

    public void UpdateLockCategory(string internalName, bool l) {
        RThing it = categories.Find((i) => i.internalName == internalName);
        if (it != null) {
            it.locked = l;
            it.uibutton.Locked(l);
        }
    }

    public void UpdateLockTree(string internalName, bool l) {
        RThing t = trees.Find((i) => i.internalName == internalName);
        t.locked = l;
        t.uibutton.Locked(l);
    }

    public void UpdateLockItem(string internalName, bool l) {
        RThing i = items.Find((_i) => _i.internalName == internalName);
        i.locked = l;
        i.uibutton.Locked(l);
    }

    /// <summary>
    /// The new badge appears only if the flag is set and the item has not yet been selected,
    /// because Select(true) sets seen.
    /// </summary>
    public void UpdateNewItem(string internalName, bool l) {
        RThing i = items.Find((_i) => _i.internalName == internalName);
        i.thisIsNew = l;
        i.uibutton.AllNew(l && !i.seen);
    }

    public void UpdateNewTree(string internalName, bool l) {
        RThing t = trees.Find((i) => i.internalName == internalName);
        t.thisIsNew = l;
        t.uibutton.AllNew(l && !t.seen);
    }

    public void UpdateNewCategory(string internalName, bool l) {
        RThing t = categories.Find((i) => i.internalName == internalName);
        t.thisIsNew = l;
        t.uibutton.AllNew(l && !t.seen);
    }

    /// <summary>
    /// Clearing earlyAccess matters because SelectTree reveals items only up to and including the
    /// first earlyAccess item. For example, with three items where only the first is flagged, just
    /// that item is visible; once it is researched and the flag is cleared, the reveal continues to
    /// the next flagged item, or to all three.
    /// </summary>
    public void UpdateResearchedItem(string internalName, bool l) {
        RThing t = items.Find((i) => i.internalName == internalName);
        t.researched = l;
        if (l) {
            if (t.earlyAccess) {
                t.earlyAccess = false;
                t.uibutton.EarlyAccess(false);
            }

            // SelectTree returns early when the tree is already selected, so selectedTree is
            // cleared first to let this reveal happen.
            if (selectedItem == t) {
                GameObject treeUi = selectedTree.ui;
                selectedTree = null;
                SelectTree(treeUi);
            }
        }

        if (l) t.uibutton.Researched();
    }

    /// <summary>
    /// Does nothing if the category is already selected. Otherwise it enables the chosen category's
    /// tree buttons and disables every other category's trees; disabling also hides their items
    /// through RThing.Enable. It then restores the remembered tree.
    /// </summary>
    private void SelectCategory(GameObject go) {
        if (selectedCategory != null && selectedCategory.ui == go) {
            return;
        }

        for (int i = 0; i < categories.Count; i++) {
            RThing category = categories[i];
            if (category.ui == go) {
                selectedCategory = category;
                
                for (int j = 0; j < category.things.Count; j++) {
                    category.things[j].Enable(true);
                }

                category.Select(true);
            }
            else {
                // disable trees
                category.things.ForEach((t) => { t.Enable(false); });
                category.Select(false);
            }
        }

        if (selectedCategory != null && selectedCategory.selectedChild != null)
            SelectTree(selectedCategory.selectedChild.ui);

        treesTable.Reposition();
    }

    /// <summary>
    /// Needs selectedCategory to be set. All items of the chosen tree are hidden first, then shown
    /// in order, stopping after the first earlyAccess item. This way unreached items stay hidden.
    /// The header reads "Category - Tree", and the tree's remembered item is then selected.
    /// </summary>
    private void SelectTree(GameObject go) {
        if (selectedTree != null && selectedTree.ui == go)
            return;

        for (int i = 0; i < selectedCategory.things.Count; i++) {
            RThing tree = selectedCategory.things[i];
            if (tree.ui == go) {
                tree.things.ForEach((t) => { t.Enable(false); });
                for (int j = 0; j < tree.things.Count; j++) {
                    tree.things[j].Enable(true);
                    if (tree.things[j].earlyAccess)
                        break;
                }

                selectedTree = tree;
                selectedCategory.selectedChild = selectedTree;

                categoryTree.text = selectedCategory.friendlyName + " - " + selectedTree.friendlyName;

                tree.Select(true);
            }
            else {
                tree.things.ForEach((t) => { t.Enable(false); });
                tree.Select(false);
            }
        }

        if (selectedTree.selectedChild != null)
            SelectItem(selectedTree.selectedChild.ui);

        itemsTable.Reposition();
    }

    public void Reselect() {
        if (selectedCategory != null && selectedCategory.ui) {
            SelectCategory(selectedCategory.ui);
        }
    }

    /// <summary>
    /// With a gamepad, clicking the item that is already selected also starts its research. The
    /// research request is sent before SelectItem runs.
    /// </summary>
    private void ClickItem(GameObject go) {
        Debug.Log("CLICK ITEM");

        if (!go)
            return;

        if (selectedItem != null && selectedItem.ui == go && XInput.inputType == XInput.InputType.GAMEPAD) {
            OnClickResearch();
        }
        
        SelectItem(go);
    }

    /// <summary>
    /// Searches only the current tree's items, so go must belong to selectedTree. A stat row is
    /// shown only when its value is above zero. At most one action button is shown. For example,
    /// with price 30, 20 diamonds, unlocked and not researched, only the too-much button shows;
    /// once the item is researched, none of the three buttons shows.
    /// </summary>
    private void SelectItem(GameObject go) {
        if (!go)
            return;

        selectedItem = selectedTree.things.Find((i) => i.ui == go);
        selectedTree.selectedChild = selectedItem;

        itemName.text = selectedItem.friendlyName + " [" + selectedItem.counter + "]";
        itemDescription.text = selectedItem.description;
        itemDescription.enabled = !string.IsNullOrEmpty(selectedItem.description);
        rangeLabel.text = selectedItem.range.ToString();
        damageLabel.text = selectedItem.damage.ToString();
        armorLabel.text = selectedItem.armor.ToString();

        range.SetActive(selectedItem.range > 0);
        damage.SetActive(selectedItem.damage > 0);
        armor.SetActive(selectedItem.armor > 0);

        buttonResearchable.SetActive(selectedItem.price <= diamonds && !selectedItem.researched && !selectedItem.locked);
        buttonResearchTooMuch.SetActive(selectedItem.price > diamonds && !selectedItem.researched && !selectedItem.locked);
        buttonLocked.SetActive(selectedItem.locked && !selectedItem.researched);

        selectedItem.parentThing.things.ForEach((t) => {
            t.Select(t == selectedItem);
        });
    }

    /// <summary>
    /// Sends the selected item's internalName to the game-logic object through SendMessage, using
    /// the configured method name.
    /// </summary>
    private void OnClickResearch() {
        string researchHexName = selectedItem.internalName;
        gameLogicResearch.SendMessage(functionResearch, researchHexName);
    }

    public RThing GetRItem(string internalName) {
        return items.Find((i) => i.internalName == internalName);
    }


    /// <summary>
    /// Starts the closing animation and then tells the game-logic object that the panel was closed.
    /// </summary>
    private void Cancel() {
        Hide();
        gameLogicResearch.SendMessage(functionClose);
    }

    /// <summary>
    /// attachedToTop decides both which anchor is active and whether the panel slides in from the
    /// top or the bottom.
    /// </summary>
    public override void Show() {
        blurer.SetActive(true);
        NNBG.instance.Enable(this);
        if (!gameObject.activeInHierarchy)
            NGUITools.SetActive(gameObject, true);

        childToHide.SetActive(true);

        topAnchor.enabled = attachedToTop;
        bottomAnchor.enabled = !attachedToTop;

        string name = attachedToTop ? fromTop.name : fromBottom.name;
        ActiveAnimation.Play(anim, name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
    }

    /// <summary>
    /// Plays the matching reverse clip forward and disables the panel when the clip ends, whereas
    /// HideNow hides it at once.
    /// </summary>
    public override void Hide() {
        Debug.Log("HIDING RESEARCH");
        blurer.SetActive(false);
        NNBG.instance.Disable(this);

        string name = attachedToTop ? fromTopReverse.name : fromBottomReverse.name;
        ActiveAnimation.Play(anim, name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterForward);
    }

    public override void HideNow() {
        blurer.SetActive(false);
        NNBG.instance.Disable(this);
        childToHide.SetActive(false);
    }
}
