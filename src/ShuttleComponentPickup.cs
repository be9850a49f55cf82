/*
 * When beamed up, applies each nonzero upgrade level it carries, whether repair, booster or
 * armour, through the Shop.
 */
using UnityEngine;

public class ShuttleComponentPickup : Item {

	public int repairArm = 0;
	public int armour = 0;
	public int booster = 0;
	
	public void OnBeamUp(){
		if(repairArm > 0){
			Shop.instance.CollectRepair(repairArm);
		}
		if(booster > 0){
			Shop.instance.CollectShuttleBooster(booster);
		}
		if(armour > 0){
			Shop.instance.CollectShuttleArmour(armour);
		}
	}

}
