/*
 * Gives this level a listener in which every listed game event is overridden with an empty body.
 * None of these events does anything here, and the base versions are not called, not even for the
 * level-start notification.
 */
using UnityEngine;

public class Stage01 : GameEventListener
{
	public override void OnLevelStartScriptFinished() {}
	
	public override void OnMount(TurretBase tbase, TurretAI turret) {}
	
	public override void OnUnmount(TurretBase tbase, TurretAI turret) {}
	
	public override void OnUpgrade(Item oldTurret, Item newTurret) {}

	public override void OnSpawn(Item item) {}
	
	public override void OnPlant(Field field, Plant plant) {}
	
	public override void OnPlantMutated(Field field, Plant oldPlant, Plant newPlant) {}
	
	public override void OnMutate(Item itemFrom, Item itemTo) {}
	
	public override void OnPickup(Player player, TurretAI turret) {}
	
	public override void OnDrop(Player player, TurretAI turret) {}
	
	public override void OnPlayerChange(Player player) {}
	
	public override void OnWaveStarted(int current, int total) {}

	public override void OnChestOpen(Item chest) {}
}
