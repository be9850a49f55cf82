/*
 * Plays an intro ten seconds after Start. The level is won on the first kill after the final wave
 * completes, provided no wave enemies are left at that moment.
 */
using UnityEngine;

public class Stage101 : GameEventListener
{
	public AudioClip intro;

	bool won;
	bool allWavesComplete;

	System.Collections.IEnumerator Start()
	{
		yield return new WaitForSeconds(10f);
		Shuttle.instance.SaySomething(intro);
	}

	void Update()
	{
	}

	public override void OnMount(TurretBase tbase, TurretAI turret) {}
	public override void OnUnmount(TurretBase tbase, TurretAI turret) {}
	public override void OnUpgrade(Item oldTurret, Item newTurret) {}

	public override void OnKill(Item item)
	{
		// Checked on every kill. The won flag keeps WinConditionAchieved from being called again.
		if (!won && allWavesComplete && Level.instance.GetWaveEnemyCount() == 0)
		{
			Level.instance.WinConditionAchieved();
			won = true;
		}
	}

	public override void OnSpawn(Item item) {}
	public override void OnPlant(Field field, Plant plant) {}
	public override void OnPlantMutated(Field field, Plant oldPlant, Plant newPlant) {}
	public override void OnMutate(Item itemFrom, Item itemTo) {}
	public override void OnPickup(Player player, TurretAI turret) {}
	public override void OnDrop(Player player, TurretAI turret) {}
	public override void OnPlayerChange(Player player) {}

	public override void OnWaveStarted(int current, int total)
	{
	}
	
	public override void OnWaveCompleted(int current, int total)
	{
		// The final wave is taken to be the one where current equals total.
		if (current == total)
		{
			allWavesComplete = true;
		}
	}
	
	public override void OnChestOpen(Item chest)
	{
	}
}
