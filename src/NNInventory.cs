using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The grid of inventory items the player owns. AddItem puts a button for an item in the grid
/// (once per item); Reposition lays the grid out again after additions.
/// </summary>
public class NNInventory : MonoBehaviour {

	public static NNInventory instance;

	public NNDraggableButton buttonPrefab;
	public UIGrid gridParent;

	public List<InventoryItem> items = new List<InventoryItem>();

	void Awake() {
		instance = this;
	}

	public void AddItem(InventoryItem item) {
		if (!item || items.Contains(item)) return;
		items.Add(item);
		if (!buttonPrefab || !gridParent) return;
		GameObject go = NGUITools.AddChild(gridParent.gameObject, buttonPrefab.gameObject);
		go.name = item.baseName;
		NNDraggableButton button = go.GetComponent<NNDraggableButton>();
		if (button) {
			button.SetDecal(item.icon);
			button.SetName(item.baseName);
		}
	}

	public void Reposition() {
		if (gridParent) gridParent.Reposition();
	}
}
