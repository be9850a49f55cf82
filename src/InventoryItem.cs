/*
 * Adds a diamond cost, icon and description to Item, formatted as colour-tagged information text.
 */
using UnityEngine;

public class InventoryItem : Item
{
	public int diamondCost;
	public Texture2D icon;
	public string description = string.Empty;

	public virtual string GetInformation()
	{
		return "[ffee11]" + name + "\n[cccccc]" + description + "\n";
	}
}
