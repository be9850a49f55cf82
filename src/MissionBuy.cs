/*
 * Completes the mission when a shop purchase matches the configured item or base name, optionally
 * only as a rail MINITURRET. Purchases are ignored while the GameObject is inactive, when null,
 * before the mission starts and after it completes.
 */
using UnityEngine;
 
 
public class MissionBuy : Mission
{
    [Comment("if item and baseName are empty then this mission is completed on any purchase")]
    public Item item;
    public string baseName;
    public bool onRail = false;
 
    public override void OnPurchase(Shop.Purchaseable p)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        base.OnPurchase(p);
        if (p == null)
        {
            return;
        }
        if (!completed && started)
        {
            if (item)
            {
                if (p.turret && p.turret.baseName == item.baseName || (p.consumable && p.consumable.baseName == item.baseName) && (!onRail || p.purchaseType == Shop.PurchaseType.MINITURRET))
                {
                    MissionManager.instance.SetCompleted(this);
                    return;
                }
            }
            // Falls back to the purchase's own name; with onRail it must also be a MINITURRET, and
            // an empty baseName accepts any purchase of type OTHER.
            if ((onRail && p.purchaseType == Shop.PurchaseType.MINITURRET && p.name == baseName) || (!onRail && p.name == baseName) || (p.purchaseType == Shop.PurchaseType.OTHER && baseName == string.Empty))
            {
                MissionManager.instance.SetCompleted(this);
                return;
            }
        }
    }
}
