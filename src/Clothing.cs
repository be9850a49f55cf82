/*
 * A wearable inventory item with a slot type and a list of percentage bonuses. GetBonus totals the
 * bonuses of one kind, and GetInformation adds one coloured line for each of speed, power and
 * armour.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Clothing : InventoryItem{

	public ClothingAttachment.Type clothingType;

	[Serializable]
	public class ClothingBonus{
		public CustomiseManager.BonusType type;
		public int percentageBonus;
	}
	public List<ClothingBonus> bonuses;

    /// <summary>
    /// Entries of the same type add up. For example, SPEED entries of 5 and 10 give 15; no match
    /// gives 0.
    /// </summary>
    public int GetBonus(CustomiseManager.BonusType type){
		int result = 0;
		for (int i=0; i<bonuses.Count; i++){
			if (bonuses[i].type == type){
				result += bonuses[i].percentageBonus;
			}
		}
		return result;
	}
    public override string GetInformation(){
		string result = base.GetInformation();

        // A type whose bonuses total zero adds no line to the text.
        int bonus = GetBonus(CustomiseManager.BonusType.SPEED);
        if (bonus != 0){
			result += "\n[ff1111]" + bonus + " movement";
		}

        bonus = GetBonus(CustomiseManager.BonusType.POWER);
        if (bonus != 0) {
            result += "\n[11ff11]" + bonus + " power";
        }

        bonus = GetBonus(CustomiseManager.BonusType.ARMOUR);
        if (bonus != 0) {
            result += "\n[1111ff]" + bonus + " armour";
        }

		return result;
	}
}
