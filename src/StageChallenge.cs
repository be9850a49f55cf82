/*
 * Base listener for challenge-style stages. Waves are paused in Start, then resumed when the start
 * script finishes, with the endless generator initialised at the same time. Each generator is
 * null-checked, so a scene may have either or both. Most event overrides are empty so subclasses
 * can extend them.
 */
using UnityEngine;

public class StageChallenge : GameEventListener {
	
	bool won = false;
	bool allWavesComplete = false;
	
	void Start () {
		if (WaveGenerator.instance)
		{ 
			WaveGenerator.instance.Pause();
		}
	}
	public override void OnLevelStartScriptFinished ()
	{
		if (WaveGenerator.instance)
		{ 
			WaveGenerator.instance.Resume();
		}
		if (EndlessWaveGenerator.instance)
		{
			EndlessWaveGenerator.instance.Initialise();
		}
	}
	public override void OnMount (TurretBase tbase, TurretAI turret)
	{
	}
	public override void OnUnmount (TurretBase tbase, TurretAI turret)
	{
	}
	public override void OnUpgrade (Item oldTurret, Item newTurret)
	{	
	}
	public override void OnKill (Item item)
	{	
	}
	public override void OnSpawn (Item item)
	{	
	}
	public override void OnPlant (Field field, Plant plant)
	{	
	}
	public override void OnPlantMutated (Field field, Plant oldPlant, Plant newPlant)
	{	
	}
	public override void OnMutate (Item itemFrom, Item itemTo)
	{	
	}
	public override void OnPickup (Player player, TurretAI turret)
	{	
	}
	public override void OnDrop (Player player, TurretAI turret)
	{	
	}
	public override void OnPlayerChange (Player player)
	{	
	}
	public override void OnWaveStarted (int current, int total)
	{	
	}
	public override void OnWaveCompleted (int current, int total)
	{
		// total > 0 keeps a level with no waves from counting as complete at 0 of 0.
		if (current == total && total > 0)
		{
			allWavesComplete = true;
		}
	}

	public override void OnChestOpen(Item chest){
	}
	public override void OnPlayerCollect (Item collected, Transform collector)
	{
	}
	public override void OnShuttleCollect (Item collected, Transform collector)
	{
	}
	public override void OnShuttleChange (Shuttle shuttle)
	{
	}
	
	
	
	public override void OnSpawnFruit (Item item)
	{
	}
	
	/// <summary>
	/// Named to match the OnLoadLevelProgress and OnSaveLevelProgress messages that LevelSpecifics
	/// sends to its GameObject; here they do nothing.
	/// </summary>
	public void OnLoadLevelProgress(string key)
	{
	}
	
	public void OnSaveLevelProgress(string key)
	{
	}
}
