/*
 * Pauses waves at Start and resumes them when the level-start script finishes. The remaining
 * overrides are empty, except OnLevelWin, which only calls the base version.
 */
using UnityEngine;

public class Stage4 : GameEventListener
{
	void Start()
	{
		WaveGenerator.instance.Pause();
	}
	
	public override void OnMount(TurretBase tbase, TurretAI turret)
	{
		
	}
	
	public override void OnUnmount(TurretBase tbase, TurretAI turret)
	{
		
	}
	
	public override void OnUpgrade(Item oldTurret, Item newTurret)
	{
	}
	
	public override void OnLevelWin()
	{
		base.OnLevelWin();
	}

	/// <summary>
	/// Stores an empty string under the given key with the "challenge-extra-" prefix, for example
	/// "challenge-extra-abc" for key "abc".
	/// </summary>
	public void OnSaveLevelProgress(string key)
	{
		XPlayerPrefs.SetString("challenge-extra-" + key, string.Empty);
	}

	public override void OnLevelStartScriptFinished()
	{
		WaveGenerator.instance.Resume();
	}
	
	public override void OnSpawn(Item item)
	{
	}
	
	public override void OnPlant(Field field, Plant plant)
	{
	}
	
	public override void OnPlantMutated(Field field, Plant oldPlant, Plant newPlant) {}
	
	public override void OnMutate(Item itemFrom, Item itemTo) {}
	
	public override void OnPickup(Player player, TurretAI turret) {}
	
	public override void OnDrop(Player player, TurretAI turret) {}
	
	public override void OnPlayerChange(Player player) {}

	public override void OnWaveStarted(int current, int total)
	{
	}
	
	public override void OnChestOpen(Item chest)
	{
	}
}
