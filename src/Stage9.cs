/*
 * Stage where waves stay paused until a player picks up the golem's chain; the level is then won
 * by clearing every wave while the golem survives. The intro line waits for the start script to
 * finish. Kills update an enemies-remaining countdown, and killing the golem ends the game with
 * GOLEM_DEAD.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Stage9 : GameEventListener {

	bool startSceneFinished;
	public override void OnLevelStartScriptFinished ()
	{
		startSceneFinished = true;
	}
	
	public override void AwakeListener ()
	{
		// Waves are paused and the release object hidden before play; both change on the first
		// chain pickup.
		WaveGenerator.instance.Pause();
		shitHittingTheFanOnGolemRelease.SetActive(false);
	}
	
	public AudioClip intro;
	
	public GameObject shitHittingTheFanOnGolemRelease;
	
	bool gettingOutOfHere;
	
	public Item golem;
	public TurretAI golemChain;
	
	IEnumerator Start () {
		// Polls once per frame until OnLevelStartScriptFinished sets the flag.
		while (!startSceneFinished)
		{
			yield return null;
		}
		
		Shuttle.instance.SaySomething(intro);
	}
	
	void Update () {
	}
	
	public override void OnPlayerCollect (Item collected, Transform collector)
	{
	}
	public override void OnShuttleCollect (Item collected, Transform collector)
	{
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
		// The win branch sets gettingOutOfHere, which stops later kills from redrawing the
		// countdown.
		if (allWavesComplete && Level.instance.GetWaveEnemyCount() == 0)
		{
			Level.instance.WinConditionAchieved();
			
			gettingOutOfHere = true;
			
			GameGUIManager.instance.HideCountdown();
		}
		else if (!gettingOutOfHere && !allWavesComplete )
		{
			GameGUIManager.instance.SetCountdown("Enemies remaining: " + Level.instance.GetWaveEnemyCount());
		}
		
		// Checked on every kill, independently of the win branch above.
		if (item == golem)
		{
			Level.instance.TriggerGameOver(Level.LossReason.GOLEM_DEAD);
		}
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
	
	bool fecalMatterFanCollision;
	
	public override void OnPickup (Player player, TurretAI turret)
	{
		// The flag makes this run once, so later chain pickups do not resume or kickstart waves
		// again.
		if (!fecalMatterFanCollision && turret == golemChain)
		{
			fecalMatterFanCollision = true;
			WaveGenerator.instance.Resume();
			
			WaveGenerator.instance.KickstartWave();
			
			shitHittingTheFanOnGolemRelease.SetActive(true);
		}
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
	bool allWavesComplete = false;
	public override void OnWaveCompleted (int current, int total)
	{
		if (current == total)
		{
			allWavesComplete = true;
		}
	}

	public override void OnChestOpen(Item chest){
	}
}
