/*
 * Stage won by collecting a hidden pickup and delivering it to the shuttle. The pickup starts
 * inactive, and OnKill reveals it once every wave is complete and no wave enemy is left. A player
 * collecting it highlights the shuttle. The shuttle collecting it speaks the success line and
 * reports the win condition to Level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Stage7 : GameEventListener {

	public AudioClip intro;
	
	string nyanBaseName;
	
	public AudioClip missionAccomplished;
	
	public AudioClip uhOhHereComesTheBigWave;
	
	public Pickup nyanCat;
	
	public AudioClip nyancataccessible;
	
	bool allWavesComplete = false;
	
	IEnumerator Start () {
		// The base name is cached so collected items can be matched against the pickup.
		nyanBaseName = nyanCat.baseName;
		nyanCat.gameObject.SetActive(false);
		// The intro line plays 8 s after the scene starts.
		yield return new WaitForSeconds(8);
		Shuttle.instance.SaySomething(intro);
	}
	
	void Update () {
	}
	
	public override void OnPlayerCollect (Item collected, Transform collector)
	{
		if (collected.baseName == nyanBaseName)
		{
			GameGUIManager.instance.Highlight(Shuttle.instance.transform);
		}
	}
	public override void OnShuttleCollect (Item collected, Transform collector)
	{
		if (collected.baseName== nyanBaseName)
		{
			Shuttle.instance.SaySomething(missionAccomplished);
			Level.instance.WinConditionAchieved();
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
		// The activeInHierarchy check makes the reveal happen once; later kills leave the pickup
		// alone.
		if (!nyanCat.gameObject.activeInHierarchy && allWavesComplete && Level.instance.GetWaveEnemyCount() == 0)
		{
			Debug.Log("WOO NYAN CAT");
			nyanCat.gameObject.SetActive(true);
			GameGUIManager.instance.Highlight(nyanCat.transform);
			Shuttle.instance.SaySomething(nyancataccessible);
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
		// Announces the big wave when current equals total - 1, e.g. wave 4 of 5.
		if (current == total - 1) {
			Shuttle.instance.SaySomething(uhOhHereComesTheBigWave);
		}
	}
	public override void OnWaveCompleted (int current, int total)
	{
		// Set only when current equals total, e.g. 5 of 5.
		if (current == total)
		{
			allWavesComplete = true;
		}
	}

	public override void OnChestOpen(Item chest){
	}
}
