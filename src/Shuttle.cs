/*
 * Runs the player's shuttle: a cached singleton, priority-based voice lines, three upgrade tracks
 * (repair arms, armour, booster) and the take-off sequence. Each upgrade raises a level field,
 * brings the visible models in line with it and notifies GameEventManager. When this client is the
 * connected master, the change is also mirrored to other clients by RPC, and SendNetworkState
 * replays the same RPCs for a joining player. TakeOff swaps in the animated model, throws off
 * armour, boosters and repair arms as physics objects, then fires the jets. Update reports the
 * shuttle's death to Analytics and Level at most once on the master, and starts the local player's
 * repair when they stand near a damaged, stationary shuttle.
 */
using UnityEngine;

public class Shuttle : MonoBehaviour {

	private static Shuttle _instance;
	
	/// <summary>
	/// Returns the instance stored by Awake and falls back to a scene search only while that is
	/// null; the warning is logged when the search also finds nothing.
	/// </summary>
	public static Shuttle instance{
		get{
			if(_instance == null){  
				_instance = FindObjectOfType(typeof(Shuttle)) as Shuttle;
				if(_instance==null){
					Debug.LogWarning("Expensive find object");
				}
			}
			return _instance;
		}
	}
	
	public Transform extractionPoint;
	public bool moving = false;
	/// <summary>
	/// NetworkManager.time at which the current voice line plus its trailing gap ends; SaySomething
	/// and IsTalking compare against it.
	/// </summary>
	private float audioFinishTime;
	
	/// <summary>
	/// Priority of the line last started; lower numbers win when lines overlap.
	/// </summary>
	private int lastSpeechPriority = 10;
	
	public SoundController rocketSounds;
	
	public FlamethrowerAttack jetFlamethrower;
	
	public bool spiderOnBoard = true;
	
	public Renderer shopModuleRenderer;
	
	public int repairArmHealPerSecond = 3;
	public int repairableRange = 7;
	
	/// <summary>
	/// Max health, and immediate healing, added for each armour level gained.
	/// </summary>
	public static int ARMOUR_UPGRADE_AMOUNT = 200;
	
	
	public bool boosterRocket = true;
	
	public Transform boosterRocketLocation;
	public GameObject rocketParticles;
	
	/// <summary>
	/// One slot per repair connection point, allocated on first purchase by BuyRepair or
	/// RPCBuyShuttleRepair; a null slot is an arm not yet bought.
	/// </summary>
	internal GameObject[] repairArms;
	public Transform[] repairConnectionPoints;
	public GameObject repairArmPrefab;
	internal int repairLevel = 0;
	
	internal int armourLevel = 0;
	
	
	public Renderer[] animatedRenderers;
	public GameObject staticShuttle;
	public GameObject animatedPlacidDrive;
	
	
	public GameObject[] armourModels;
	
	
	/// <summary>
	/// 0 means no booster; levels 1 to 4 each pick one booster model and one booster range.
	/// </summary>
	internal int boosterLevel = 0;
	public GameObject[] boosterModels;
	
	
	public PickupCollectionPoint fruitCollectionPoint;
	

	/// <summary>
	/// The short overloads both use priority 1, so they can interrupt any line of priority 1 or
	/// higher.
	/// </summary>
	public void SaySomething(AudioClip clip, float gap){
		SaySomething(clip, 1, gap);
	}
	
	public void SaySomething(AudioClip clip){
		SaySomething(clip, 1, 0);
	}
	
	/// <summary>
	/// While a line is still running, a new clip replaces it only if its priority number is less
	/// than or equal to the current one; e.g. a priority-1 clip cuts off a priority-3 line, but a
	/// priority-5 clip is dropped while a priority-1 line plays.
	/// </summary>
	public void SaySomething(AudioClip clip, int priority, float gap){
		if(NetworkManager.time < audioFinishTime){
			// currently talking
			if(lastSpeechPriority >= priority){
				// stop it
				stats.voiceAudio.Stop();
			}else{
				return;
			}
		}
		
		lastSpeechPriority = priority;
		
		// talking
		stats.voiceAudio.clip = clip;
		stats.voiceAudio.Play();
		
		// The gap lengthens the blocking window past the clip's end; a 2 s clip with gap 1 keeps
		// higher-numbered lines out for 3 s.
		audioFinishTime = NetworkManager.time + clip.length + gap;
	}
	
	public bool IsTalking(){
		return (NetworkManager.time < audioFinishTime);
	}
	
	/// <summary>
	/// Armour and boosters are jettisoned only while their models are active, so they must still be
	/// showing when this runs; the jets and the "close" animation follow.
	/// </summary>
	public void TakeOff(){
		ShowAnimatedShuttle();
		JettisonArmour();
		FireJets();
		
		anim.Play("close");
	}
	
	
	public Animation anim;
	
	public GameObject dummySpider;
	public SkinnedMeshRenderer dummySpiderGeo;
	
	public Stats stats;
	public Booster booster;

	/// <summary>
	/// After resetting the spider's pulse shader values, the armour and booster models that Awake
	/// hid are re-shown to match the current levels.
	/// </summary>
	public void Start()
	{
		
		
		// start setting the material paramters to something sane
		if(dummySpiderGeo){
			dummySpiderGeo.material.SetFloat("_CommandPulseVal", 0);
			dummySpiderGeo.material.SetFloat("_DamagePulseVal", 0);
			dummySpiderGeo.material.SetFloat("_HealPulseVal", 0);
		}
		
		CheckArmourModel();
		CheckBoosterModel();
	}
	
	public void FireJets(){
		if(jetFlamethrower){
			jetFlamethrower.WeaponAttack(Vector3.zero, null);
		}
	}
	
	public void StopJets(){
		if(jetFlamethrower){
			jetFlamethrower.StopAttack();
		}
	}
	
	
	/// <summary>
	/// The shop module is visible only while the shop is open.
	/// </summary>
	public void UpdateShopModule(){
		shopModuleRenderer.enabled = Shop.instance.shopOpen;
		GameEventManager.instance.OnShuttleChange(this);
	}
	
	
	/// <summary>
	/// Asking for more arms than there are connection points is clamped with a log, e.g. level 5
	/// with 3 points becomes 3; a level at or below repairLevel does nothing.
	/// </summary>
	public void BuyRepair(int level) 
	{
		
		if(level > repairConnectionPoints.Length) { 
			Debug.Log("tried to upgrade to shuttle repair: " + level + " but only "+ repairConnectionPoints.Length + " repair connection points set in the prefab.");
			level = repairConnectionPoints.Length;
		}
		
		if(level > repairLevel)
		{
			
			if(repairArms == null){
				repairArms = new GameObject[repairConnectionPoints.Length];
			}
			
			RepairTurret t;
			
			// add arms
			for(int i = 0; i < level; i ++) 
			{
				// Arms that already exist are kept, so going from level 1 to 3 creates only slots
				// 1 and 2.
				if(repairArms[i] == null){
					repairArms[i] = RecycleManager.instance.InstantiateGameObject(repairArmPrefab, repairConnectionPoints[i].position, Quaternion.identity);
					repairArms[i].transform.parent = repairConnectionPoints[i];
					
					t = repairArms[i].GetComponent<RepairTurret>();
					// Each new arm gets a freshly allocated scene view ID on its repair component
					// so clients can bind their copy to the same network object.
					int newViewID = PhotonNetwork.AllocateSceneViewIDs(1)[0];
					t.repairArm.photonView.viewID = newViewID;
					t.repairArm.photonView.runtimeSceneView = true;
					
					t.SetHealing(repairArmHealPerSecond);
				}
			}
			
			repairLevel = level;
			GameEventManager.instance.OnShuttleChange(this);
			
			// Slots without an arm stay 0 in both arrays, which RPCBuyShuttleRepair reads as
			// nothing to create.
			if(NetworkManager.isMaster && NetworkManager.connected){
				// tell other
				int[] armIDs = new int[3];
				int[] viewIDs = new int[3];
				for(int i =0; i < repairArms.Length; i ++){
					if(repairArms[i]){
						PhotonView p = repairArms[i].GetComponent<PhotonView>();
						if(p){
							// viewIDs carries each arm object's own PhotonView, armIDs the view of
							// its repairArm; the receiver needs both.
							viewIDs[i] = p.viewID;
						}
						
						t = repairArms[i].GetComponent<RepairTurret>();
						if(t && t.repairArm && t.repairArm.photonView){
							armIDs[i] = t.repairArm.photonView.viewID;
						}
						
					}
				}
				stats.photonView.RPC("RPCBuyShuttleRepair", PhotonTargets.Others, viewIDs, armIDs, level);
			}
			
			
		}
	}
	
	[RPC]
	private void RPCBuyShuttleRepair(int[] viewIDs, int[] armIDs, int level){
		
		if(repairArms == null){
			repairArms = new GameObject[repairConnectionPoints.Length];
		}
		
		// add arms
		for(int i = 0; i < level; i ++) 
		{
			// A zero arm ID marks a slot where the master had no arm.
			if(repairArms[i] == null && armIDs[i] > 0){
				repairArms[i] = RecycleManager.instance.InstantiateGameObject(repairArmPrefab, repairConnectionPoints[i].position, Quaternion.identity, viewIDs[i]);
				repairArms[i].transform.parent = repairConnectionPoints[i];
				
				RepairTurret t = repairArms[i].GetComponent<RepairTurret>();
				t.repairArm.photonView.viewID = armIDs[i];
				
				t.healPerSecond = repairArmHealPerSecond;
			}
		}
		
		repairLevel = level;
		Shop.instance.CollectRepair(level);
		GameEventManager.instance.OnShuttleChange(this);
	}
	
	
	public void UpgradeArmour(int level){
		UpgradeArmour(level, false);
	}
	
	/// <summary>
	/// Only a higher level has any effect; max health and current health both grow by
	/// ARMOUR_UPGRADE_AMOUNT per level gained, e.g. 0 to 3 adds 600 to each.
	/// </summary>
	public void UpgradeArmour(int level, bool skipAnim){
		if(level > armourLevel){
			
			// do the effect at any level
			int upgradeAmount = ARMOUR_UPGRADE_AMOUNT * (level - armourLevel);
			
			armourLevel = level;
			
			stats.maxHealth += upgradeAmount;
			stats.Heal(upgradeAmount);
			
			CheckArmourModel(skipAnim);
			GameEventManager.instance.OnShuttleChange(this);
			
			// Other clients receive the level through the Shop rather than by calling this method
			// directly.
			if(NetworkManager.isMaster && NetworkManager.connected){
				// tell other
				stats.photonView.RPC("RPCUpgradeArmour", PhotonTargets.Others, level, skipAnim);
			}
			
		}
		
	}
	
	
	/// <summary>
	/// Replays the current upgrade levels to a newly joined player; armour is sent with skipAnim
	/// true so its upgrade animations are not replayed.
	/// </summary>
	public void SendNetworkState(PhotonPlayer otherPlayer){
		
		if(armourLevel > 0){
			stats.photonView.RPC("RPCUpgradeArmour", otherPlayer, armourLevel, true);
		}
		
		// A repairLevel above zero means BuyRepair or the RPC has already allocated repairArms.
		if(repairLevel > 0){
			// tell other
			int[] armIDs = new int[3];
			int[] viewIDs = new int[3];
			for(int i =0; i < repairArms.Length; i ++){
				if(repairArms[i]){
					PhotonView p = repairArms[i].GetComponent<PhotonView>();
					if(p){
						viewIDs[i] = p.viewID;
					}
					
					RepairTurret t = repairArms[i].GetComponent<RepairTurret>();
					if(t && t.repairArm && t.repairArm.photonView){
						armIDs[i] = t.repairArm.photonView.viewID;
					}
					
				}
			}
			stats.photonView.RPC("RPCBuyShuttleRepair", otherPlayer, viewIDs, armIDs, repairLevel);
		}
		
		if(boosterLevel > 0){
			stats.photonView.RPC("RPCUpgradeBooster", PhotonTargets.Others, boosterLevel);
		}
		
	}
	
	[RPC]
	private void RPCUpgradeArmour(int level, bool skipAnim){
		Shop.instance.CollectShuttleArmour(level, skipAnim);
	}
	
	/// <summary>
	/// Swaps in the static model, hides the animated renderers and samples the first frame of
	/// "close" before stopping, so the animated rig rests in that pose.
	/// </summary>
	public void ShowStaticShuttle(){
		animatedPlacidDrive.SetActive(false);
		staticShuttle.SetActive(true);
		
		for(int i = 0; i < animatedRenderers.Length; i ++){
			if(animatedRenderers[i]){
				animatedRenderers[i].enabled = false;
			}
		}
		
		anim.Play("close");
		anim["close"].time = 0;
		anim.Sample();
		anim.Stop();
	}

	/// <summary>
	/// The placid drive is shown only at booster level 4 or above.
	/// </summary>
	public void ShowAnimatedShuttle(){
		staticShuttle.SetActive(false);
		if(boosterLevel < 4){
			animatedPlacidDrive.SetActive(false);
		}else{
			animatedPlacidDrive.SetActive(true);
		}
		
		for(int i = 0; i < animatedRenderers.Length; i ++){
			if(animatedRenderers[i]){
				animatedRenderers[i].enabled = true;
			}
		}
	}
	
	public void ShowPlacidDrive(){
		animatedPlacidDrive.SetActive(true);
	}
	
	public void HidePlacidDrive(){
		animatedPlacidDrive.SetActive(false);
	}
	
	private void CheckArmourModel(){
		CheckArmourModel(false);
	}
	
	/// <summary>
	/// Model i is shown while armourLevel is greater than i, so level 2 shows models 0 and 1;
	/// colliders stay off while a model is attached, and "armour 1", "armour 2" and so on are
	/// queued in order for each model newly shown.
	/// </summary>
	private void CheckArmourModel(bool skipAnim){
		for(int i = 0; i < armourModels.Length; i ++){
			if(armourLevel > i){
				if(armourModels[i].activeInHierarchy == false){
					// activate
					
					armourModels[i].SetActive(true);
					// set colliders false
					Collider[] cols = armourModels[i].GetComponentsInChildren<Collider>();
					for(int j = 0; j < cols.Length; j ++){
						cols[j].enabled = false;
					}
					
					if(!skipAnim){
						anim.PlayQueued("armour " + (i+1));
					}
					
				}
			}else{
				if(armourModels[i].activeInHierarchy == true){
					// deactivate
					armourModels[i].SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Hides every armour model without changing armourLevel.
	/// </summary>
	public void DisableArmourModel(){
		// called when weve already launched and we dont want armour stil on (cos we showanimated shuttle which puts it back on lol)
		for(int i = 0; i < armourModels.Length; i ++){
			armourModels[i].SetActive(false);
		}
	}
	
	/// <summary>
	/// Each active armour model gets its colliders back, becomes a gravity-driven rigidbody and is
	/// unparented so it no longer follows the shuttle; its impulse is its offset from the shuttle
	/// plus 2 up, so a plate 3 units to the side receives (3, 2, 0).
	/// </summary>
	private void JettisonArmour(){
		
		// activate colliders
		// add velocity away from offset
		
		for(int i = 0; i < armourModels.Length; i ++){
			if(armourModels[i].activeInHierarchy){
				
				Collider[] cols = armourModels[i].GetComponentsInChildren<Collider>();
				for(int j = 0; j < cols.Length; j ++){
					cols[j].enabled = true;
				}
				
				Vector3 jettisonForce = armourModels[i].transform.position - transform.position + Vector3.up * 2;
				
				armourModels[i].rigidbody.useGravity = true;
				armourModels[i].rigidbody.isKinematic = false;
				
				armourModels[i].rigidbody.AddForce(jettisonForce, ForceMode.Impulse);
				
				// parent remove
				armourModels[i].transform.parent = null;
				
			}
		}
		
		// only armour 4 can lift
		for(int i = 0; i < boosterModels.Length; i ++){
			if(boosterModels[i].activeInHierarchy){
				// Booster models for levels 1 to 3 are broken into their child rigidbodies and
				// thrown off the same way; the level-4 model is simply deactivated.
				if(i < 3){
					
					
					Rigidbody[] rigs = boosterModels[i].GetComponentsInChildren<Rigidbody>();
					for(int b = 0; b < rigs.Length; b ++){
						
						Vector3 jettisonForce = rigs[b].transform.position - transform.position + Vector3.up * 2;
						rigs[b].rigidbody.useGravity = true;
						rigs[b].rigidbody.isKinematic = false;
						
						rigs[b].rigidbody.AddForce(jettisonForce, ForceMode.Impulse);
						
						// parent remove
						rigs[b].transform.parent = null;
						
					}
					
					
					
				}else{
					Debug.Log("SETTING: " + boosterModels[i] + " inactive");
					boosterModels[i].SetActive(false);
				}
				
				
			}
		}
		
		// Repair arms keep their parent but are switched to physics so they fall.
		if(repairArms != null){
			for(int i = 0; i < repairArms.Length; i ++){
				if(repairArms[i]){
					repairArms[i].collider.enabled = true;
					repairArms[i].rigidbody.isKinematic = false;
					repairArms[i].rigidbody.useGravity = true;
			
				}
			}	
		}
		
		
		
	}
	
	
	/// <summary>
	/// The level is taken as given, so it can also go down; levels 1 to 4 give ranges 6, 10, 14 and
	/// 22 with boost 1, and any other value, including 0, sets range and boost to 0.
	/// </summary>
	public void UpgradeBooster(int level)
	{
		boosterLevel = level;
		
		booster.boostAmount = 1;
		// set range here
		switch(level) {
			case 1:
				booster.range = 6;
				break;
			case 2:
				booster.range = 10;
				break;
			case 3:
				booster.range = 14;
				break;
			case 4:
				booster.range = 22;
				break;
			default:
				booster.boostAmount = 0;
				booster.range = 0;
				break;
		}
		
		CheckBoosterModel();
		
		Debug.Log("Booster upgrade: " + booster.range);
		
		// A range of zero is what turns the booster off.
		if(booster.range > 0){
			booster.Enable();
		}else{
			booster.Disable();
		}
		
		if(NetworkManager.isMaster && NetworkManager.connected){
			// tell other
			stats.photonView.RPC("RPCUpgradeBooster", PhotonTargets.Others, level);
		}
		GameEventManager.instance.OnShuttleChange(this);
	}
	
	[RPC]
	public void RPCUpgradeBooster(int level){
		// also calls the CheckBoosterModel
		Shop.instance.CollectShuttleBooster(level);
	}
	
	/// <summary>
	/// Exactly one model is active, the one at index boosterLevel - 1; e.g. level 3 shows only
	/// boosterModels[2], and level 0 shows none, unlike armour which stacks.
	/// </summary>
	public void CheckBoosterModel(){
		
		for(int i = 0; i < boosterModels.Length; i ++){
			if(boosterLevel == (i + 1)){
				// could be
				if(boosterModels[i].activeInHierarchy == false){
					// wasnt active so now is
					boosterModels[i].SetActive(true);
				}
			}else{
				// shouldnt be
				if(boosterModels[i].activeInHierarchy == true){
					// actibe but shouldnt be so make it not lol
					boosterModels[i].SetActive(false);
				}
			
			}
		}
	
	}
	
	public void DisableBoosterModel(){
		for(int i = 0; i < boosterModels.Length; i ++){
			boosterModels[i].SetActive(false);
		}
		
	}
	
	private void OnExploded() {
	}

	public void HideDummySpider()
	{
		dummySpider.SetActive(false);
	}
	
	public void ShowDummySpider()
	{
		dummySpider.SetActive(true);
	}
	
	
	
	/// <summary>
	/// Arm returned by Player.me.Repairing; Update clears it once its object is deactivated, so a
	/// new repair can start.
	/// </summary>
	private RepairArm spiderRepairingMe;
	
	/// <summary>
	/// Keeps the death from being reported again on later frames.
	/// </summary>
	private bool alreadyDead = false;
	
	/// <summary>
	/// Sets the singleton before any other script can reach the instance getter, then stops the
	/// jets and hides all models; Start re-shows the ones the current levels call for.
	/// </summary>
	void Awake(){
		_instance = this;
		
		stats = GetComponent<Stats>();
		booster = GetComponent<Booster>();
		
		StopJets();
		DisableBoosterModel();
		DisableArmourModel();
	}
	
	// Update is called once per frame
	void Update () {
		if(spiderRepairingMe && !spiderRepairingMe.gameObject.activeInHierarchy){
			spiderRepairingMe = null;
		}
		
		if(NetworkManager.isMaster && !alreadyDead && stats && stats.dead){
			// indicate that shuttle is dead and end level here cause it gets screwed up by quick hands....use stats
			if(WaveGenerator.instance){
				Analytics.instance.Event("shuttle death", WaveGenerator.instance.GetWaveNumber());
			}else if(EndlessWaveGenerator.instance){
				Analytics.instance.Event("shuttle death", EndlessWaveGenerator.instance.GetWaveNumber());
			}
			Level.instance.ShuttleDead();
			alreadyDead = true;
		}
		
		// A repair starts only if the shuttle is stationary, alive, damaged and has its health
		// assigned, no arm is active and the player is not aboard; the shuttle centre is checked
		// first with index -1, otherwise the first connection point within range passes its index.
		if(!moving && !stats.dead && stats.healthAssigned && stats.health < stats.maxHealth && !spiderRepairingMe && !Player.me.onShuttle){
			
			// pass shuttle as parent
			if((Player.me.transform.position - transform.position).magnitude < repairableRange){
				spiderRepairingMe = Player.me.Repairing(this, -1);
			}else{
				for(int i = 0; i < repairConnectionPoints.Length; i ++){
					if((Player.me.transform.position - repairConnectionPoints[i].position).magnitude < repairableRange){
						
						spiderRepairingMe = Player.me.Repairing(this, i);
						
						break;
						
					}
				}
			}
			
		}
		
	}
}
