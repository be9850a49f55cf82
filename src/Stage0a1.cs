/*
 * Pauses the wave generator in Start and resumes it when the level-start script finishes.
 * OnUnmount removes a base from basesWithTurret, which nothing in this class adds to. All other
 * overridden events have empty bodies.
 */
using UnityEngine;

public class Stage0a1 : GameEventListener
{
	public AudioSource monsterGrawlSource;
	public float timeBeforeIntro = 10f;
	public Transform corruptionInfo;

	bool startedIntro;
	bool doneIntro;

	bool startedCountdown;
	bool doneCountdown;
	System.Collections.Generic.Dictionary<TurretBase, bool> basesWithTurret = new System.Collections.Generic.Dictionary<TurretBase, bool>();

	bool firstGrowlDetected;
	bool reactedToFirstGrowlDetected;
	public Transform laserChest;
	public Transform firstMount;
	public Transform firstField;
	public Transform seed;
	bool additionalTurretPlanted;

	bool won;

    void Start()
    {
		WaveGenerator.instance.Pause();
	}
	
	public override void OnLevelStartScriptFinished()
	{
		WaveGenerator.instance.Resume();
	}

	public override void OnMount(TurretBase tbase, TurretAI turret)
	{
	}
	
	public override void OnUnmount(TurretBase tbase, TurretAI turret)
	{
		basesWithTurret.Remove(tbase);
	}
	
	public override void OnUpgrade(Item oldTurret, Item newTurret) {}

	public override void OnKill(Item item)
    {
	}
	
	public override void OnSpawn(Item item)
	{
	}
	
	public override void OnPlant(Field field, Plant plant)
	{
	}
	
	public override void OnWaveStarted(int current, int total)
	{
	}
}
