/*
 * Tutorial helper for this stage. On a first play it hides the gold display, and the resources
 * display too while no research resource is held. After the start script finishes it records the
 * player's position, waits showControlsDelay and shows the move hint if the player has not moved
 * far enough. Update hides the hint once they do. The remaining event overrides are empty.
 */
using UnityEngine;
using System.Collections;

public class Stage00a : GameEventListener
{	
	bool completedBefore;
	Vector3 originalPosition;

	public float showControlsDelay;
	public float minDistanceToNotShowControls = 3;
	float timerShowControls;

	bool showControls;

	GameGUIManager.InfoButton repairInfo;
	
	public Transform brokenLaser;
	public Transform mutantBurrowInfo;
	
	bool infoBrokenTurretAlreadyPressed;
	bool infoBurrowAlreadyPressed;
	
	bool addedInfoTurret;
	
	public TurretBase emptyMount;
	
	void Start ()
	{
		useGUILayout = false;
		
		// A completed level skips all the hiding below.
		if (LevelManager.IsLevelCompleted(Application.loadedLevelName)) {
			completedBefore = true;
		}
		
		if (!completedBefore) {
			GameGUIManager.instance.hideGold = true;
			if (ResearchResourceManager.instance.resource < 1) {
				GameGUIManager.instance.hideResources = true;
			}
		}
	}
	
	public override void OnLevelStartScriptFinished ()
	{
		base.OnLevelStartScriptFinished ();
		
		// The baseline position that MovingEnough measures from.
		originalPosition = Player.me.transform.position;

		StartCoroutine (ShowControls ());
	}

	IEnumerator ShowControls() {
		yield return new WaitForSeconds(showControlsDelay);

		if (!MovingEnough()) {
			showControls = true;
			GameGUIManager.instance.showMoveHint = true;
		}

		// Keeps the coroutine alive until Update clears showControls.
		while(showControls) {
			yield return null;
		}
	}

	bool MovingEnough() {
		float dist = Vector3.Distance(Player.me.transform.position, originalPosition);
		// The distance must strictly exceed the threshold, so moving exactly 3 units still counts
		// as not moving.
		if (dist > minDistanceToNotShowControls) {
			return true;
		}

		return false;
	}

	void Update() {
		// Runs each frame while the hint is up and hides it once the player passes the distance.
		if (showControls && MovingEnough()) {
			showControls = false;
			GameGUIManager.instance.showMoveHint = false;
		}
	}

	/// <summary>
	/// These overrides are empty and do not call their base, so the base handlers do not run for
	/// this listener.
	/// </summary>
	public override void OnMount (TurretBase tbase, TurretAI turret)
	{
	}
	
	public override void OnUnmount (TurretBase tbase, TurretAI turret)
	{
	}
	
	public override void OnPickup (Player player, TurretAI turret)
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
	}

	public override void OnChestOpen (Item chest)
	{
		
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
	
	public override void OnSpawnResource (Pickup p)
	{
	}
}
