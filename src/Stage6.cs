/*
 * Stage script that reacts to game events with shuttle voice lines and helper robots; most event
 * overrides are empty. HangOnHelpComing, WaveHelp and OutOfBreath each play a line or start one,
 * and none of them is called from within this class.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Stage6 : GameEventListener {

	public AudioClip intro;

	public AudioClip hangOnHelpComing;
	public AudioClip hereSomeHelp;
	public AISoldier helperRobot;
	public int numberOfHelpers = 3;
	public Transform helpSpawnPoint;

	public AudioClip outOfBreath;
	
	public AudioClip missionAccomplished;
	
	public AudioClip uhOhHereComesTheBigWave;
	
	bool wavesFinished;
	
	void Update () {
		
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
	
	void HangOnHelpComing ()
	{
		Shuttle.instance.SaySomething(hangOnHelpComing);
	}
	
	void WaveHelp ()
	{
		StartCoroutine(Helping());
	}
	
	IEnumerator Helping ()
	{
		Shuttle.instance.SaySomething(hereSomeHelp);
		yield return new WaitForSeconds(hereSomeHelp.length);
		// Speaks hereSomeHelp, waits for its clip length, then spawns numberOfHelpers robots at
		// helpSpawnPoint two seconds apart. With 3 helpers and a 4 s clip, the robots appear at 4,
		// 6 and 8 s.
		for (int i =0; i < numberOfHelpers; i++) {
			RecycleManager.instance.InstantiateGameObject(helperRobot.gameObject, helpSpawnPoint.position, Quaternion.identity);
			yield return new WaitForSeconds(2);
		}
	}
	
	void OutOfBreath ()
	{
		Shuttle.instance.SaySomething(outOfBreath);
	}
	
	public override void OnWaveCompleted (int current, int total)
	{
		// Fires when current equals total - 1, e.g. when wave 4 of 5 completes.
		if (current == total - 1) {
			Shuttle.instance.SaySomething(uhOhHereComesTheBigWave);
		}
	}

	public override void OnChestOpen(Item chest){
	}
}
