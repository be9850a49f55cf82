/*
 * Drives one player character in a Photon-networked game. It keeps static references to the local
 * player and all players, carries one picked-up turret at turretLocation plus mini turrets on
 * upgrade plugs, spawns repair, upgrade and research arms, and relays actions to other clients.
 * Local action methods such as Pickup, Drop, Repairing, Deploy, CommandAttack and UpgradeArmour
 * change local state first, then send an RPC whose handler repeats the visible part on the remote
 * copies of this player. StatsOnSendNetworkState replays deployables, carried pickups, seeds, mini
 * turrets, armour and arms to a newly joined client through those same RPCs. CalculateCommandRange
 * caches canCommand, commandEnemy and commandRange from the carried turret, mini turrets and
 * followers, and Pickup, Drop, AddFollower, RemoveFollower, AddMiniTurret and UpgradeMiniTurret
 * call it again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class Player : Stats {

	
	public const bool SHUTTLE_REVIVE_PLAYERS = true;
	/// <summary>
	/// Radius around the player that UpdateAttackGround and AttackGround search for turrets to take
	/// direct control of.
	/// </summary>
	public const float TURRET_CONTROL_DISTANCE = 5f;
	/// <summary>
	/// Max health added per armour level gained in UpgradeArmour; going from level 0 to level 2
	/// adds 200.
	/// </summary>
	internal const int ARMOUR_UPGRADE_AMOUNT = 100;
	
	/// <summary>
	/// Layer index looked up from the name "PLAYER" in Wakeup; it is static, so every instance
	/// writes the same value.
	/// </summary>
	public static int playerLayer;
	
	/// <summary>
	/// Local player: FindScenePlayer sets it to the player whose PhotonView is a scene view, and
	/// Wakeup sets it to the first player to wake while offline.
	/// </summary>
	public static Player me;
	/// <summary>
	/// Known players. FindScenePlayer puts me at index 0, and the owner's healing loop in
	/// StatsUpdate walks this list.
	/// </summary>
	public static List<Player> players = new List<Player>();
	public static List<Player> disconnectedPlayers = new List<Player>();
	
	internal string disconnectedPlayerName = string.Empty;

	public bool isLocal = true;
	
	public Transform cameraTarget;
	public DeployableCollector deployables;
	/// <summary>
	/// PickupCollector found in Wakeup; its fruitSockets are counted when state is replayed to a
	/// new client.
	/// </summary>
	public PickupCollector fruit;
	public bool onShuttle;
	public bool canPickup = true;
	public bool canPlace = true;

	public ThirdPersonControllerStrafe thirdPerson;

	/// <summary>
	/// True when a Shuttle existed at Wakeup; OnOutOfBounds uses the shuttle as a respawn point
	/// only if this is set.
	/// </summary>
	private bool haveShuttle;

	/// <summary>
	/// Owner's ground-attack flag as last received; a change from true to false stops the carried
	/// turret's attack on this copy.
	/// </summary>
	internal bool networkAttackingGround;
	/// <summary>
	/// Ground point sent with every serialize; UpdateAttackGround and AttackGround set it locally.
	/// </summary>
	public Vector3 networkTargetPoint;

	/// <summary>
	/// Clothing multipliers filled in by Startup. Speed scales movement in StatsUpdate, and armour
	/// scales incoming damage in Damage by (2 - multiplier), so 1.25 takes 0.75 of the damage.
	/// </summary>
	float specialisationPlayerSpeed = 1f;
	internal float specialisationDamageMultiplier = 1f;
	internal float specialisationArmourMultiplier = 1f;
	
	public bool lockedView;
	
	[HideInInspector]
	public Highlight highlight;
	public Highlight highlightPrefab;
	
	public LayerMask enemies;
	private float nextClip;
	public CharacterController controller;
	public Transform turretLocation;
	
	public float healDelay = 1f;
	
	public AudioSource damageWarningKlaxon;
	
	/// <summary>
	/// Cached by CalculateCommandRange: whether anything can take a command, the union of target
	/// layers, and the longest reach. StatsUpdate uses them for gamepad target locking.
	/// </summary>
	bool canCommand;
	LayerMask commandEnemy = 0;
	float commandRange;
	
	/// <summary>
	/// Single turret carried at turretLocation, null when empty-handed. Pickup and Drop maintain
	/// it, and remote copies update it through RPCPickup and RPCPlayerDrop.
	/// </summary>
	internal TurretAI currentTurret;
	/// <summary>
	/// Mini turrets indexed by plug slot. The array is empty until AddMiniTurret resizes it to
	/// upgradeTurretPlugs.Length, and slots may hold null.
	/// </summary>
	internal TurretAI[] multiTurrets = new TurretAI[0];
	
	internal Color skinColour;

	internal bool reconnected;
	/// <summary>
	/// Layer the carried turret had before it was moved onto the player's layer; child colliders
	/// sharing that layer are moved too.
	/// </summary>
	int lastLayer;
	/// <summary>
	/// Base the current turret was lifted from while empty-handed. Pickup drops the old turret back
	/// on it when the new turret has no base and the old base is still empty.
	/// </summary>
	private TurretBase lastTurretBase;
	/// <summary>
	/// NetworkManager.time of the last pickup, whether local or by RPC.
	/// </summary>
	internal float pickupTime;
	
	public Transform[] upgradeTurretPlugs;
	public Renderer multiTurretGeom;

	public Renderer[] targettingComputerGeom;

	/// <summary>
	/// Upgrade levels behind targettingComputer and multiTurret; 0 means not installed.
	/// </summary>
	int _targettingComputer;
	int _multiTurret;
	
	/// <summary>
	/// Repair arms, newest first; AddRepairArm drops entries that are destroyed, inactive or no
	/// longer parented to armPosition.
	/// </summary>
	List<RepairArm> repairArms = new List<RepairArm>();
	
	public Transform armPosition;
	public GameObject repairArmPrefab;
	public GameObject upgradeArmPrefab;
	public GameObject researchArmPrefab;
	
	public Transform restartTransform;
		
	/// <summary>
	/// One repair arm per injured nearby player, keyed by that player's PhotonView ID. StatsUpdate
	/// spawns a new arm only when the stored one is missing, destroyed or inactive.
	/// </summary>
	IDictionary<int, RepairArm> playerRepairArms = new Dictionary<int, RepairArm>();
	
	/// <summary>
	/// Upgrade and research arms, pruned the same way as repairArms.
	/// </summary>
	List<RepairArm> upgradeArms = new List<RepairArm>();
	
	
	internal float resourceGUIScale = 0.8f;
	
	public LayerMask turretMask;
	
	public Texture healthBar;
	public Texture healthBarBG;
	
	/// <summary>
	/// Whether the targetting animation is on; UpdateTargetting calls AnimateTargetting only when
	/// this changes.
	/// </summary>
	bool targetOn;
	
	/// <summary>
	/// Current armour level; UpgradeArmour only ever raises it.
	/// </summary>
	internal int armourLevel;
	public GameObject armourUpgradeEffect;
	public Renderer[] armourModels;
	public float armourEffectDelay = 0.8f;
	
	public Texture2D reticule;
	public Texture2D reticuleOutOfRange;
	internal float commandTime;
	
	/// <summary>
	/// Offset of the bag-full message from the health bar anchor, scaled by XGUI.gscale before use.
	/// </summary>
	Vector2 bagFullOffset = new Vector2(0f, -96f);
	/// <summary>
	/// Zero while the bag is not full, so DrawBagFullMessage restarts the fade curve each time the
	/// bag fills.
	/// </summary>
	float bagFullStart; // time at which indicator started

	/// <summary>
	/// Target of the last command attack that reached something. LateUpdate clears both once the
	/// target is inactive or dead, and AlwaysGUIStuff draws the reticle on the collider.
	/// </summary>
	internal Stats commandTarget;
	internal Collider commandCollider;
	
	public AnimationCurve targetReticleAnimationCurve;
	
	public SkinnedMeshRenderer colourMe;
	internal Texture2D skinDecal;

	internal Outfit outfit;
	
	internal List<Clothing> wornClothing;

	internal bool splitScreenPlayer2;
	MouseOrbitAndZoomCamera _zoomCamera;
	Interaction _interaction;

	/// <summary>
	/// Turrets this player is driving directly; UpdateAttackGround rebuilds the set and
	/// ReleaseTurrets empties it.
	/// </summary>
	HashSet<TurretAI> directControlTurrets = new HashSet<TurretAI>();
	
	internal bool triggerHeld;
	internal bool triggerDown;
	internal bool triggerUp;

	/// <summary>
	/// Pets keyed by researchName; AttachPet replaces any pet with the same name.
	/// </summary>
	internal IDictionary<string, PlayerPet> pets = new Dictionary<string, PlayerPet>();
	
	/// <summary>
	/// Rebuilds me from the loaded scene. Destroyed entries are dropped from players, me is
	/// cleared, and the first Player whose PhotonView is a scene view becomes me and goes to the
	/// front of players. When no such player exists, me stays null.
	/// </summary>
	public static void FindScenePlayer() {
		if (players == null) {
			players = new List<Player>();
		}
		// Unity's overloaded == makes destroyed players compare equal to null, so they are removed
		// as well.
		players.RemoveAll(i => i == null);

		Debug.Log("FIND SCENE PLAYER, NULLING");
		me = null;
		Object[] playersFound = FindObjectsOfType(typeof(Player));
		for(int i = 0; i < playersFound.Length; i++) {
			Player p = playersFound[i] as Player;
			if (p) {
				PhotonView view = p.GetComponent<PhotonView>();
				Debug.Log("p: " + p + " scene view: " + (view && view.isSceneView));
				if (view
					&& view.isSceneView) {
					me = p;
					break;
				}
			}
		}

		Debug.Log("FIND SCENE PLAYER: " + me);
		
		// Both branches leave me at index 0.
		if (me) {
			if (players.Count > 0) {
				players.Insert(0, me);
			} else {
				players.Add(me);
			}
		}
	}
	
	/// <summary>
	/// Linear search by PhotonView owner; returns null when no player matches.
	/// </summary>
	public static Player GetPlayerFor(PhotonPlayer p) {
		for(int i = 0; i < players.Count; i++) {
			if (players[i].photonView.owner == p) {
				return players[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// The multipliers reflect wornClothing at the time Startup runs; a later SetClothing call does
	/// not recompute them.
	/// </summary>
	public override void Startup () {
		specialisationPlayerSpeed = CustomiseManager.instance.GetCustomisationMultiplier(CustomiseManager.BonusType.SPEED, wornClothing);
		specialisationDamageMultiplier = CustomiseManager.instance.GetCustomisationMultiplier(CustomiseManager.BonusType.POWER, wornClothing);
		specialisationArmourMultiplier = CustomiseManager.instance.GetCustomisationMultiplier(CustomiseManager.BonusType.ARMOUR, wornClothing);
	}
	
	public override void Wakeup () {
		// Unity object to bool conversion: true only while a live Shuttle instance exists.
		haveShuttle = Shuttle.instance;

		// Offline, the first player to wake becomes the local player, and players is reset to hold
		// only it.
		if (!NetworkManager.connected
		    && !me) {
			me = this;
			players = new List<Player>();
			players.Add(me);
		}

		playerLayer = LayerMask.NameToLayer("PLAYER");

		fruit = GetComponent<PickupCollector>();
		
		controller = GetComponent<CharacterController>();
		thirdPerson = GetComponent<ThirdPersonControllerStrafe>();
		sound = GetComponent<SoundController>();

		// Start with no rail, armour or targetting geometry shown; each of these calls also raises
		// OnPlayerChange.
		DisableMultiTurret();
		DisableArmourModel();
		DisableTargettingComputer();
	}

	/// <summary>
	/// Reads must mirror writes in order: base stats, movement, horizontal velocity, gimbal look
	/// point, ground-attack flag, then target point. The velocity value is written only when the
	/// sender has thirdPerson and read only when the receiver has it.
	/// </summary>
	public override void StatsSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		base.StatsSerializeView(stream, info);
		if (thirdPerson) {
			thirdPerson.SerializeView(stream, info);
			if (stream.isReading) {
				networkVelocity = (Vector3) stream.ReceiveNext();
			} else {
				Vector3 v = thirdPerson.currentVelocity;
				// Vertical velocity is dropped, so only horizontal motion is sent.
				v.y = 0f;
				stream.SendNext(v);
			}
		}
		
		// Zero is sent when there is no gimbal, so the stream keeps the same number of values.
		Vector3 look = Vector3.zero;
		if (stream.isReading) {
			look = (Vector3) stream.ReceiveNext();
			
			// Remote copies aim the carried turret only when it is flagged as network player
			// controlled.
			if (currentTurret && currentTurret.weapon && currentTurret.weapon.gimbal && currentTurret.networkPlayerControlled) {
				currentTurret.weapon.gimbal.LookAt(look);
			}
			
			bool wasAttackingGround = networkAttackingGround;
			networkAttackingGround = (bool) stream.ReceiveNext();
			networkTargetPoint = (Vector3) stream.ReceiveNext();
			
			// Acts on the edge from attacking to not attacking, so the carried weapon is stopped
			// once instead of every frame.
			if (wasAttackingGround && !networkAttackingGround) {
				if (currentTurret && currentTurret.weapon) {
					currentTurret.weapon.StopAttack();
				}
			}
			
		} else {
			if (currentTurret && currentTurret.weapon && currentTurret.weapon.gimbal && currentTurret.weapon.gimbal) {
				look = currentTurret.weapon.gimbal.lookTarget;
			}
			stream.SendNext(look);
			// The flag comes from the shared Interaction instance, not from
			// networkAttackingGround.
			stream.SendNext(Interaction.instance.attackGround);
			stream.SendNext(networkTargetPoint);
		}
		
	}
		
	/// <summary>
	/// Death handling: stops movement and sound, and records the wave number from whichever wave
	/// generator exists. It starts the deafen effect only for the local player and destroys arms
	/// reaching to other players.
	/// </summary>
	void OnExploded () {
		thirdPerson.Die();
		sound.Stop();
		// save some stats
		if ( WaveGenerator.instance ) {
			Analytics.instance.Event("player death", WaveGenerator.instance.GetWaveNumber(), transform.position);
		} else if ( EndlessWaveGenerator.instance ) {
			Analytics.instance.Event("player death", EndlessWaveGenerator.instance.GetWaveNumber(), transform.position);
		}

		if (this == me && DeafenController.instance) {
			DeafenController.instance.StartEffect();
		}
		
		// Entries are left in the map; StatsUpdate treats destroyed arms as missing and replaces
		// them.
		if (playerRepairArms.Count > 0) {
			foreach (KeyValuePair<int, RepairArm> repairArm in playerRepairArms) {
				if (repairArm.Value) {
					repairArm.Value.DestroyMe();
				}
			}
		}
	}
	
	public override void StatsUpdate () {
		// The warning sound plays below half health, with volume rising linearly to 1 at zero
		// health: at 25 of 100 health the volume is 2 * (0.5 - 0.25) = 0.5. It stops on death, at
		// level end, on victory, or once health returns to half.
		if (thirdPerson != null) {
			if (!dead
			    && !Level.instance.Ended()
			    && !Level.instance.victoryAchieved
			    && health < (maxHealth / 2)
			    && healthAssigned) {
				damageWarningKlaxon.volume = (2f * ((0.5f) - (health / maxHealth)));
				if (!damageWarningKlaxon.isPlaying) {
					damageWarningKlaxon.Play();
				}
			} else {
				if (damageWarningKlaxon.isPlaying) {
					damageWarningKlaxon.Stop();
				}
			}
			if (!dead) {
				// slow
				if (HasEffect(Damageable.StatsEffect.SLOW)) {
					// Slow halves speed on top of the clothing multiplier, so a multiplier of 1.1
					// gives 0.55.
					thirdPerson.speedModifier = 0.5f * specialisationPlayerSpeed;
				} else {
					thirdPerson.speedModifier = 1f * specialisationPlayerSpeed;
				}
				
				UpdateTargetting();
				
				// Owner-only work; with no PhotonView the player is treated as local.
				if (!photonView
				    || photonView.isMine) {
					if (currentTurret
					    && !currentTurret.gameObject.activeInHierarchy) {
						// A carried turret whose object was deactivated is dropped with no base.
						Drop(currentTurret, null);
					}

					if (XInput.inputType == XInput.InputType.GAMEPAD
					    && canCommand) {
						// Gamepad players get the nearest enemy within commandRange and 60 degrees
						// offered as a lock target, using the mask and range cached by
						// CalculateCommandRange.
						Stats nearest = Controllable.FindClosestStatsInAngle(transform, commandEnemy, commandRange, 0f, 60f);
						if (nearest) {
							Interaction.instance.AddLockable(nearest);
						}
					}
					
					// other players heal each other
					
					for(int i = 0; i < players.Count; i++) {
						// Each other injured player within 4 units (squared distance under 16)
						// gets one repair arm from this player, keyed by their view ID.
						Player other = players[i];
						if ( other 
							&& other != this 
							&& other.healthAssigned
							&& other.health < other.maxHealth ) {
							// in range?
							
							if ((other.transform.position - transform.position).sqrMagnitude < (4 * 4)) {
								// heal prefab
								int otherID = other.photonView.viewID;
								if (!playerRepairArms.ContainsKey(otherID)
									|| !playerRepairArms[otherID]
									|| !playerRepairArms[otherID].gameObject.activeInHierarchy) {
									
									// Repairing also sends RPCRepairing when connected, so remote
									// copies show the arm.
									playerRepairArms[otherID] = Repairing(other);
								}
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Followers feed commandRange and commandEnemy, so adding or removing one recomputes both.
	/// </summary>
	public override void AddFollower(Stats s) {
		base.AddFollower(s);
		CalculateCommandRange();
	}
	
	public override void RemoveFollower(Stats s) {
		base.RemoveFollower(s);
		CalculateCommandRange();
	}

	// tap on an enemy that you are facing to command your AI to focus on that target
	private void CalculateCommandRange() {
		// touchscreen requres pressing and holding on buttons
		if (XInput.inputType != XInput.InputType.TOUCH) {
			// Only non-touch input recomputes; on touch the previous values stay. Values restart
			// from nothing and accumulate. Range is the longest reach among the carried turret,
			// mini turret weapons and armed follower soldiers, and the mask is the union of their
			// targets. A carried turret with range 10 and a follower with range 15 give
			// commandRange 15.
			canCommand = false;
			commandEnemy = 0;
			commandRange = 0f;
			int turretSize = 0;
			// calc range and targets from turret
			if (currentTurret) {
				// Size counts even for a carried turret without a weapon; the camera receives the
				// sum of carried and mini turret sizes.
				turretSize += currentTurret.weaponSize;
				if (currentTurret.weapon) {
					canCommand = true;
					// This is the first contributor after the reset to 0, so plain assignment
					// equals the maximum.
					commandRange = currentTurret.weapon.attackRange;
					commandEnemy |= currentTurret.weapon.affect;
				} else if (currentTurret.monsterController) {
					canCommand = true;
					for(int b = 0; b < currentTurret.monsterController.minions.Length; b++) {
						AISoldier tb = currentTurret.monsterController.minions[b];
						// A minion-driving turret reaches as far as a minion's tether plus its
						// weapon range, so tether 8 plus range 6 gives 14.
						commandRange = Mathf.Max(
							commandRange,
							tb.tetherRange + (tb.weapon ? tb.weapon.attackRange : 0f));
						commandEnemy |= tb.attackMe | tb.attackIfNothingElse | tb.priorityTarget;
					}
				}
			}

			if (multiTurret > 0) {
				for(int i = 0; i < multiTurrets.Length; i++) {
					if (multiTurrets[i]) {
						turretSize += multiTurrets[i].weaponSize;
						if (multiTurrets[i].weapon) {
							canCommand = true;
							commandRange = Mathf.Max(commandRange, multiTurrets[i].weapon.attackRange);
							commandEnemy |= multiTurrets[i].weapon.affect;
						}
					}
				}
			}
			
			// and range and targets from followers
			for(int i = 0; i < followers.Count; i++) {
				Stats follower = followers[i];
				if (follower is AISoldier) {
					AISoldier ai = follower as AISoldier;
					if (ai.weapon) {
						canCommand = true;
						commandRange = Mathf.Max(commandRange, ai.weapon.attackRange);
						commandEnemy |= ai.attackMe | ai.attackIfNothingElse | ai.priorityTarget;
					}
				}
			}
			
			if (MouseOrbitAndZoomCamera.instance) {
				MouseOrbitAndZoomCamera.instance.SetTotalTurretSize(turretSize);
			}
		}
	}
	
	/// <summary>
	/// Remote copies interpolate toward the received position. The command target is dropped once
	/// it is inactive or dead. The health bar anchor sits 1.5 units up while the player carries a
	/// turret, and 1 unit up otherwise.
	/// </summary>
	public void LateUpdate() {

		if (NetworkManager.connected
			&& photonView
			&& photonView.enabled
			&& !photonView.isMine) {
			UpdatePositionFromNetwork();
		}
		
		if (commandTarget 
			&& commandTarget.gameObject) {
			if (!commandTarget.gameObject.activeInHierarchy) {
				commandTarget = null;
			} else if (commandTarget.dead) {
				commandTarget = null;
			}
		}
		
		// Collider and target are cleared together, so the reticle in AlwaysGUIStuff and the
		// command that Pickup re-issues do not use the collider after its target is gone.
		if (!commandTarget) {
			commandCollider = null;
		}
		
		if (healthBarAnchor) {
			if (currentTurret) {
				healthBarAnchor.position = transform.position + Vector3.up * 1.5f;
			} else {
				healthBarAnchor.position = transform.position + Vector3.up * 1f;
			}
		}
		
	}
	
	/// <summary>
	/// Places the turret on tbase, or sets it down with a null base. It clears currentTurret if
	/// that was the one dropped, tells remote copies, raises OnDrop and recomputes command reach.
	/// </summary>
	public void Drop(TurretAI turret, TurretBase tbase) {
		RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.turretDisconnectEffect, turret.transform.position, Quaternion.identity);
		turret.Drop(tbase);
		if (turret == currentTurret) {
			currentTurret = null;
		}
		if (NetworkManager.connected) {
			// Receivers only clear their currentTurret and raise the event; turret.Drop is not
			// called there.
			photonView.RPC("RPCPlayerDrop", PhotonTargets.Others);
		}
		GameEventManager.instance.OnDrop(this, turret);
		
		CalculateCommandRange();
	}
	
	/// <summary>
	/// Remote side of Drop: raises OnDrop for the turret this copy was carrying, then clears it.
	/// </summary>
	[RPC]
	void RPCPlayerDrop() {
		GameEventManager.instance.OnDrop(this, currentTurret);
		currentTurret = null;
	}

	
	
	/// <summary>
	/// Swaps the carried turret. The old one is dropped onto the base the new one came from, or
	/// onto lastTurretBase when the new one was loose and that base is still empty. When
	/// empty-handed, the new turret's base is remembered and cleared. Example: carrying A and
	/// lifting B from base X puts A on X.
	/// </summary>
	public void Pickup(TurretAI turret) {
		if (currentTurret == turret) {
			return;
		}

		TurretAI dropTurret = currentTurret;
		TurretBase tbase = null;
		if (turret != null) {
			tbase = turret.turretBase;
		}
		if (tbase) {
			RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.turretDisconnectEffect, turret.transform.position, Quaternion.identity);
		}
		if (dropTurret) {
			dropTurret.ClearTarget();
			
			// lastTurretBase is consumed here, so it is reused at most once.
			if (!tbase
				&& lastTurretBase
				&& !lastTurretBase.turret) {
				tbase = lastTurretBase;
				lastTurretBase = null;
			}
				
			Drop(dropTurret, tbase);
		} else if (tbase) {
			lastTurretBase = tbase;
			tbase.Clear();
		}

		// Mounts the turret at turretLocation and detaches it from any base.
		turret.transform.parent = turretLocation;
		turret.PickupTurret(turretLocation);
		turret.turretBase = null;
		if (turret.weapon) {
			turret.weapon.ownerTransform = transform;
			// Re-issues the player's current command, so the new turret keeps attacking the same
			// target.
			if (commandTarget && commandCollider) {
				turret.CommandAttack(commandCollider, commandCollider.bounds.center);
			}
		}
		
		turret.playerMounted = this;

		// Disable physics on the turret
		lastLayer = turret.gameObject.layer;
		turret.gameObject.layer = gameObject.layer;
		// Destroying the rigidbody stops physics from moving the mounted turret.
		Destroy(turret.rigidbody);
		Collider[] cols = turret.GetComponentsInChildren<Collider>(true);
		foreach(Collider c in cols) {
			if (c.gameObject.layer == lastLayer) {
				c.gameObject.layer = gameObject.layer;
			}
		}
		
		currentTurret = turret;
		currentTurret.StopAttack();
		turret.ReactToPickup();
		
		GameEventManager.instance.OnPickup(this, turret);
		
		CalculateCommandRange();
		
		pickupTime = NetworkManager.time;
		// Only the owner broadcasts, sending the turret's view ID for RPCPickup.
		if (NetworkManager.connected
			&& photonView.isMine) {
			PhotonView view = turret.photonView;
			photonView.RPC("RPCPickup", PhotonTargets.Others, view.viewID);
		}
		
	}
	
	/// <summary>
	/// Remote side of Pickup: finds the turret by view ID and mounts it the same way. An ID of 0 or
	/// an unknown view is logged and ignored. The old turret is not dropped here; only its target
	/// is cleared, and only when a command is active.
	/// </summary>
	[RPC]
	public void RPCPickup(int targetID) {

		if (targetID == 0) {
			Debug.LogError("Failed pickup, id was 0: " + targetID);
			
			
			return;
		}
		
		TurretAI dropTurret = currentTurret;
		PhotonView turretView = PhotonView.Find(targetID);
		if (!turretView) {
			Debug.LogError("Failed pickup, Could not find view for id: " + targetID);
			return;
		}
		TurretAI turret = turretView.GetComponent<TurretAI>();
		if (currentTurret == turret) {
			return;
		}
		
		Debug.Log(name + " picked up " + turret + " (RPC) was on " + turret.turretBase);
		
		turret.transform.parent = turretLocation;
		turret.PickupTurret(turretLocation);
		turret.turretBase = null;
		if (turret.weapon) {
			turret.weapon.ownerTransform = transform;
			if (commandTarget && commandCollider) {
				turret.CommandAttack(commandCollider, commandCollider.bounds.center);
				if (dropTurret) {
					dropTurret.ClearTarget();
				}
			}
		}
		
		turret.playerMounted = this;

		// Disable physics on the turret
		lastLayer = turret.gameObject.layer;
		turret.gameObject.layer = gameObject.layer;
		Destroy(turret.rigidbody);
		Collider[] cols = turret.GetComponentsInChildren<Collider>(true);
		foreach(Collider c in cols) {
			if (c.gameObject.layer == lastLayer) {
				c.gameObject.layer = gameObject.layer;
			}
		}
		
		currentTurret = turret;
		currentTurret.StopAttack();
		turret.ReactToPickup();
		GameEventManager.instance.OnPickup(this, turret);
		
		CalculateCommandRange();
		
		pickupTime = NetworkManager.time;
	}

	/// <summary>
	/// Lerps a fraction of the remaining gap each frame. At 60 fps that is about 1/60 while moving
	/// and 1/6 while stopping, so the copy settles faster as it halts.
	/// </summary>
	public override void UpdatePositionFromNetwork() {
		if (networkHaveData) {
			transform.position = Vector3.Lerp(transform.position, networkPosition, Time.deltaTime * (thirdPerson.stopping ? 10 : 1));
		}
	}
	
	public int targettingComputer {
		get {
			return _targettingComputer;
		}
	}

	public int multiTurret {
		get {
			return _multiTurret;
		}
	}
	
	/// <summary>
	/// Rebuilds the list with the new arm first and keeps only existing arms that are live, active
	/// and still under armPosition, so finished arms drop out.
	/// </summary>
	void AddRepairArm(RepairArm addMe) {
		List<RepairArm> tempArms = new List<RepairArm>();
		tempArms.Add(addMe);
		foreach(RepairArm arm in repairArms) {
			if (arm
				&& arm.gameObject.activeInHierarchy
				&& arm.transform.parent == armPosition) {
				tempArms.Add(arm);
			}
		}
		repairArms = tempArms;
	}
	
	/// <summary>
	/// Same pruning as AddRepairArm, applied to upgradeArms.
	/// </summary>
	void AddUpgradeArm(RepairArm addMe) {
		List<RepairArm> tempArms = new List<RepairArm>();
		tempArms.Add(addMe);
		foreach(RepairArm arm in upgradeArms) {
			if (arm
				&& arm.gameObject.activeInHierarchy
				&& arm.transform.parent == armPosition) {
				tempArms.Add(arm);
			}
		}
		upgradeArms = tempArms;
	}
	
	
	/// <summary>
	/// Spawns an upgrade arm for a turret with a reach of UIInteractDistance plus 0.5, and sends
	/// its view ID so remote copies create a matching arm.
	/// </summary>
	public RepairArm Upgrading(TurretAI turret) {
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(upgradeArmPrefab , armPosition.position, armPosition.rotation);
		armObject.transform.parent = armPosition;
		
		RepairArm addMe = armObject.GetComponent<RepairArm>();
		addMe.repairRange = Interaction.instance.UIInteractDistance + 0.5f;
		addMe.turret = turret;
		
		if (NetworkManager.connected) {
			photonView.RPC("RPCUpgrading", PhotonTargets.Others, addMe.photonView.viewID);
		}
			
		AddUpgradeArm(addMe);
			
		return addMe;
	}
	/// <summary>
	/// Repairs the shuttle at a given connection point; reach is repairDistance plus 0.5.
	/// </summary>
	public RepairArm Repairing(Shuttle shuttle, int connectionPoint) {
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(repairArmPrefab, armPosition.position, armPosition.rotation);
		armObject.transform.parent = armPosition;

		RepairArm addMe = armObject.GetComponent<RepairArm>();
		addMe.repairRange = Interaction.instance.repairDistance + 0.5f;
		addMe.Repair(shuttle.stats as ShuttleStats, connectionPoint);

		if (NetworkManager.connected) {
			photonView.RPC("RPCRepairing", PhotonTargets.Others, addMe.photonView.viewID);
		}

		AddRepairArm(addMe);

		return addMe;
	}

	/// <summary>
	/// Repairs any Stats; StatsUpdate uses this for other players.
	/// </summary>
	public RepairArm Repairing(Stats item) {
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(repairArmPrefab, armPosition.position, armPosition.rotation);
		armObject.transform.parent = armPosition;
		
		RepairArm addMe = armObject.GetComponent<RepairArm>();
		addMe.repairRange = Interaction.instance.repairDistance + 0.5f;
		addMe.stats = item;
		
		if (NetworkManager.connected) {
			photonView.RPC("RPCRepairing", PhotonTargets.Others, addMe.photonView.viewID);
		}
		
		AddRepairArm(addMe);
		
		return addMe;
	}
	
	/// <summary>
	/// isRepairUpgrade picks the prefab, reach, RPC name and list together, so remote copies and
	/// late joiners see the same kind of arm.
	/// </summary>
	public RepairArm Repairing(UpgradeItem item) {
		GameObject prefab = upgradeArmPrefab;
		if (item.isRepairUpgrade) {
			prefab = repairArmPrefab;
		} 
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(prefab, armPosition.position, armPosition.rotation);
  		armObject.transform.parent = armPosition;
  		
  		RepairArm addMe = armObject.GetComponent<RepairArm>();
		if (item.isRepairUpgrade) {
  			addMe.repairRange = Interaction.instance.repairDistance + 0.5f;
		} else {
			addMe.repairRange = Interaction.instance.UIInteractDistance + 0.5f;
		}
  		addMe.Upgrade(item);
  		
		if (NetworkManager.connected) {
			photonView.RPC(item.isRepairUpgrade ? "RPCRepairing" : "RPCUpgrading", PhotonTargets.Others, addMe.photonView.viewID);
		}

		if (item.isRepairUpgrade) {
			AddRepairArm(addMe);
		} else {
			AddUpgradeArm(addMe);
		}

		return addMe;
  	}
	
	/// <summary>
	/// Remote copies spawn only the visual arm with the sender's view ID; no target is set, and the
	/// arm is not added to repairArms.
	/// </summary>
	[RPC]
	public void RPCRepairing(int viewID) {
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(repairArmPrefab, armPosition.position, armPosition.rotation, viewID);
		armObject.transform.parent = armPosition;
	}

	[RPC]
	public void RPCUpgrading(int viewID) {
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(upgradeArmPrefab, armPosition.position, armPosition.rotation, viewID);
		armObject.transform.parent = armPosition;
	}
	
	/// <summary>
	/// Research arms go into upgradeArms, so a late joiner receives them through RPCUpgrading.
	/// </summary>
	public RepairArm Researching(ResearchItem item) {
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(researchArmPrefab, armPosition.position, armPosition.rotation);
		armObject.transform.parent = armPosition;
		
		RepairArm addMe = armObject.GetComponent<RepairArm>();
		addMe.repairRange = Interaction.instance.UIInteractDistance + 0.5f;
		addMe.Research(item);
		
		if (NetworkManager.connected) {
			photonView.RPC("RPCResearching", PhotonTargets.Others, addMe.photonView.viewID);
		}
		
		AddUpgradeArm(addMe);
		
		return addMe;
	}

	[RPC]
	public void RPCResearching(int viewID) {
		GameObject armObject = RecycleManager.instance.InstantiateGameObject(researchArmPrefab, armPosition.position, armPosition.rotation, viewID);
		armObject.transform.parent = armPosition;
	}
	
	/// <summary>
	/// Respawn order: the RestartPoint on restartTransform, else 20 units above restartTransform,
	/// else 20 units above the shuttle. With none of these, only movement is reset.
	/// </summary>
	public override void OnOutOfBounds() {
		// we need to restart
		thirdPerson.ResetMovement();
		if (restartTransform) {
			RestartPoint rp = restartTransform.GetComponent<RestartPoint>();
			if (rp) {
				rp.Restart(this);
			} else {
				transform.position = restartTransform.position + (Vector3.up * 20f);
			}
		} else if (haveShuttle && Shuttle.instance) {
			transform.position = Shuttle.instance.transform.position + (Vector3.up * 20f);
		}
	}
	
	/// <summary>
	/// True when nothing is queued. A queued deployable needs manualDeploy. When it has a block
	/// mask, no collider on that mask may lie within deployBlockRadius of the deploy point.
	/// </summary>
	public bool CanDeploy() {
		
		Deployable d = deployables.nextDeployable;
		if (d != null) {
			if (!d.manualDeploy) {
				return false;
			}
			
			
			if (d.deployBlockMask != 0) {
				
				Collider[] overlaps = Physics.OverlapSphere(deployables.deployPoint.position, d.deployBlockRadius, d.deployBlockMask);
				
				if ( overlaps.Length > 0 ) {
					return false;
				}
			}
		}
		
		return true;
	}
	
	// returns true if successfully built the deployable
	public bool Deploy() {

		// The master deploys and tells others to resync geometry. A connected client deploys at
		// once and asks the master to deploy at the same position and yaw. A client that is
		// neither master nor connected deploys nothing but still returns true.
		if (CanDeploy()) {
			// networked deployable, the master client does validation after applying
			// client sends message to master who will deploy it then, masterClient does rest
			if (NetworkManager.isMaster) {
				deployables.Deploy(this);
				if (NetworkManager.connected) {
					photonView.RPC("RPCDeploy", PhotonTargets.Others);
				}
			} else {
				if (NetworkManager.connected) {
					// optimistic deployment
					deployables.Deploy(this);
					photonView.RPC("RPCDeployMaster", PhotonTargets.MasterClient, deployables.deployPoint.position, deployables.deployPoint.rotation.eulerAngles.y);
				}
			}
			
			return true;
		}
		return false;
	}
	
	// master client has accepted this as valid from elsewhere
	// needs to sync the geometry trackers
	[RPC]
	void RPCDeploy() {
		// Sent to all others, including the client that deployed optimistically.
		deployables.CheckGeometry();
	}
	
	// master client recieves a request for a deploy
	[RPC]
	void RPCDeployMaster(Vector3 pos, float yEuler) {
		// The master deploys at the requested position and yaw, then broadcasts RPCDeploy.
		deployables.Deploy(this, pos, yEuler);
		if (NetworkManager.connected) {
			photonView.RPC("RPCDeploy", PhotonTargets.Others);
		}
	}
	
	public override void StatsOnSendNetworkState(PhotonPlayer otherPlayer) {
		// send deployable state to a new joiner
		base.StatsOnSendNetworkState(otherPlayer);
		// Each live deployable is sent by base name and view ID, so the joiner recreates it with
		// the same network identity.
		List<Deployable> deps = deployables.GetAllDeployables();
		int[] persistIDs = new int[deps.Count];
		for(int i = 0; i < deps.Count; i++) {
			if (deps[i]) {
				PhotonView view = deps[i].GetComponent<PhotonView>();
				photonView.RPC("RPCAddDeployable", otherPlayer, deps[i].baseName, view.viewID);
			}
		}
		

		// Carried pickups are counted per GFX base name, so one RPC carries a count: three
		// strawberries in sockets become one call with 3.
		IDictionary<string, int> fruits = new Dictionary<string, int>();
		for(int i = 0; i < fruit.fruitSockets.Length; i++) {
			Transform fruitSocket = fruit.fruitSockets[i];
			if (fruitSocket.childCount > 0) {
				Transform fruit = fruitSocket.GetChild(0);
				if (fruit) {
					PickupGFX gfx = fruit.GetComponent<PickupGFX>();
					if (gfx) {
						if (!fruits.ContainsKey(gfx.baseName)) {
							fruits[gfx.baseName] = 0;
						}
						fruits[gfx.baseName]++;
					}
				}
			}
		}
		foreach(KeyValuePair<string, int> fruitData in fruits) {
			photonView.RPC("RPCAddPickupGFX", otherPlayer, fruitData.Key, fruitData.Value);
		}
		
		if (seeds.seedStored > 0) {
			photonView.RPC("RPCAddSeeds", otherPlayer, seeds.seedStored);
		}

		// Slot order is kept, and empty slots send a null name so RPCUpgradeRail skips them.
		if (multiTurret > 0) {
			string[] names = new string[multiTurrets.Length];
			persistIDs = new int[multiTurrets.Length];
			for(int i = 0; i < multiTurrets.Length;i++) {
				if (multiTurrets[i]) {
					names[i] = multiTurrets[i].researchName;
					persistIDs[i] = multiTurrets[i].photonView.viewID;
				}
			}
			Debug.Log("UPGRRADE RAIL: " + multiTurret);
			photonView.RPC("RPCUpgradeRail", otherPlayer, multiTurret, names, persistIDs);
		}

		if (armourLevel > 0) {
			photonView.RPC("RPCUpgradeArmour", otherPlayer, armourLevel);
		}

		// Only live, active arms are replayed, with their view IDs.
		foreach (RepairArm arm in repairArms) {
			if (arm
				&& arm.gameObject.activeInHierarchy) {
				photonView.RPC("RPCRepairing", otherPlayer, arm.photonView.viewID);
			}
		}
		foreach (RepairArm arm in upgradeArms) {
			if (arm
				&& arm.gameObject.activeInHierarchy) {
				photonView.RPC("RPCUpgrading", otherPlayer, arm.photonView.viewID);
			}
		}

		SendPetInfo(otherPlayer);
		
	}
	
	[RPC]
	public void RPCUpgradeRail(int level, string[] names, int[] ids) {
		Debug.Log("UPGRADE RAIL RPC");
		EnableMultiTurret(level);
		for(int i = 0; i < names.Length; i++) {
			if (names[i] != null) {
				if (i >= multiTurrets.Length || !multiTurrets[i]) {
					TurretAI turret = LevelPersistence.instance.CreateTurret(names[i], ids[i]);
					if (turret) {
						// hide setup nonsense				
						turret.voiceAudio.enabled = false;
						AddMiniTurret(turret, i);
						// restore
						turret.voiceAudio.enabled = true;
					}
				}
			}
		}
	}
	
	[RPC]
	public void RPCAddDeployable(string name, int viewID) {
		deployables.AddDeployable(LevelPersistence.instance.CreateDeployable(name, viewID));
	}
	
	[RPC]
	public void RPCAddSeeds(int amount) {
		// Adds one seed object per stored seed.
		for(int i = 0; i < amount; i++) {
			seeds.AddSeed(ObjectManager.instance.seedObject);
		}
	}
	
	[RPC]
	public void RPCAddPickupGFX(string name, int amount) {
		Pickup pickup = null;
		// Only the two listed GFX names map to a prefab; AddFruit is called once per counted item.
		switch(name) {
			case "Strawberry GFX":
				pickup = ObjectManager.instance.fruitPrefab;
				break;
			case "Diamond GFX":
				pickup = ObjectManager.instance.resourcePickup;
				break;
		}
		
		for(int i = 0; i < amount; i++) {
			fruit.AddFruit(pickup);
		}
	}
	
	/// <summary>
	/// Online, the PhotonView owner's name; offline, the social local user's name. Returns an empty
	/// string, not null, when neither is available.
	/// </summary>
	public string playerName {
		get {
			if (PhotonNetwork.connected) {
				if (photonView && photonView.owner != null) {
					return (photonView.owner.name);
				}
				return (string.Empty);
			}
			if (WebSocial.instance != null && WebSocial.instance.localUser != null) {
				string name = WebSocial.instance.localUser.userName;
				if (name == null) {
					return (string.Empty);
				}
				return (name);
				
				
			} 
			return (string.Empty);
			
		}
	}
		
	public void WeaponKickBack(Vector3 kick) {
		
		// Divided by maxHealth so sturdier players are pushed less: a kick of 200 with maxHealth
		// 100 becomes 2.
		thirdPerson.KickBack(kick / maxHealth);
		
	}

	public void KickBack(Vector3 kick) {
		
		thirdPerson.KickBack(kick);
		
	}
	
	public override float Damage (Transform attacker, float amount, Vector3 location, Damageable.DamageType type, Collider colliderHit, Vector3? origin) {
		// An armour multiplier of 1.2 turns 50 damage into 50 * 0.8 = 40 before the base class
		// applies it.
		amount *= (2f - specialisationArmourMultiplier);
		float result = base.Damage(attacker, amount, location, type, colliderHit, origin);
		GameEventManager.instance.OnPlayerChange(this);

		animQueue.Play("hit");
		
		// work out direction of force
		float relativeDamage = result/maxHealth;
		float kickStrength = ObjectManager.instance.playerKickbackMultiplier * relativeDamage;
		Vector3 kickDirection = (location - origin.Value).normalized;
		KickBack(kickDirection * kickStrength);
		
		
		return result;
	}
	
	public override void Heal(float amount, bool boosted) {
		// not in coop, or mine
		if (!NetworkManager.connected
			|| !photonView
			|| photonView.isMine) {
			// Offline or on the owner, the heal applies here. On other copies only the master
			// forwards it to the owner through RPCHeal; other clients do nothing with it.
			base.Heal(amount, boosted);
			GameEventManager.instance.OnPlayerChange(this);
		} else {
			// send the heal to the owner
			if (NetworkManager.isMaster) {
				photonView.RPC("RPCHeal", photonView.owner, amount, boosted);
			}
		}
	}
	
	/// <summary>
	/// Owner side of a forwarded heal: boosted heals start the bliss display, then Heal applies
	/// locally because this copy is the owner.
	/// </summary>
	[RPC]
	public void RPCHeal(float amount, bool boosted) {
		if (boosted) {
			boostHealingDisplayTime = 0.5f;
			blissBoostedHealing = true;
		}
		Heal(amount, boosted);
	}

	public override void StatsRevive () {
		thirdPerson.Revive();			

		if (!NetworkManager.connected
			|| photonView.isMine) {
			if (DeafenController.instance) {
				DeafenController.instance.RemoveEffect();
			}
		}
		
		// Set opposite to what UpdateTargetting wants, so its next call animates again after the
		// revive unless the turret is mid-pickup.
		targetOn = currentTurret == null;
	}
	
	/// <summary>
	/// Targetting is on while a turret is carried and not mid-pickup, and off otherwise.
	/// </summary>
	public void UpdateTargetting() {
		if (!targetOn
			&& currentTurret
			&& !currentTurret.pickingUp) {
			targetOn = true;
			thirdPerson.AnimateTargetting(targetOn);
		}
		if (targetOn
			&& (!currentTurret || currentTurret.pickingUp)) {
			targetOn = false;
			thirdPerson.AnimateTargetting(targetOn);
		}
	}
	
	public void EnableTargettingComputer(int level) {
		_targettingComputer = level;
		CheckTargettingComputer();
		GameEventManager.instance.OnPlayerChange(this);
	}
	
	public void DisableTargettingComputer() {
		_targettingComputer = 0;
		CheckTargettingComputer();
		GameEventManager.instance.OnPlayerChange(this);
	}
	
	/// <summary>
	/// Level N shows geometry index N - 1 and hides the rest; level 0 hides all. Level 2 clears
	/// playerControlled on the carried and mini turrets, and any other level sets it.
	/// </summary>
	void CheckTargettingComputer() {
		
		for (int i = 0; i < targettingComputerGeom.Length; i++) {
			if (i != _targettingComputer - 1) {
				targettingComputerGeom[i].enabled = false;
			} else if (i == _targettingComputer - 1 && !targettingComputerGeom[i].gameObject.activeInHierarchy) {
				// turn it on
				targettingComputerGeom[i].enabled = true;
			}
		}
		
		if (_targettingComputer == 2) {
			// disable multiturret manual control on axis
			if (multiTurrets != null) {
				for(int i = 0; i < multiTurrets.Length; i++) {
					if (multiTurrets[i]) {
						multiTurrets[i].playerControlled = false;
					}
				}
			}
			if (currentTurret) {
				currentTurret.playerControlled = false;
			}
		} else {
			for(int i = 0; i < multiTurrets.Length; i++) { 
				if (multiTurrets[i]) {
					multiTurrets[i].playerControlled = true;
				}
			}
			if (currentTurret) {
				currentTurret.playerControlled = true;
			}
		}
	}
	
	public void SellMiniTurret(TurretAI turret) {
		// Only slots within miniTurretLimit are checked.
		for(int j = 0; j < multiTurrets.Length && j < miniTurretLimit; j++) {
			if (multiTurrets[j] == turret) {
				multiTurrets[j] = null;
			}
		}
	}
	
	/// <summary>
	/// Mounts the replacement in the old turret's slot with the same setup as AddMiniTurret; a
	/// targetting computer level above 1 leaves it without player control.
	/// </summary>
	public void UpgradeMiniTurret(TurretAI oldTurret, TurretAI turret) {
		for(int j = 0; j < multiTurrets.Length && j < miniTurretLimit; j++) {
			if (multiTurrets[j] == oldTurret) {

				multiTurrets[j] = turret;
				turret.playerMounted = this;
				turret.spiderMountTurret = true;

				if (turret.weapon) {
					turret.weapon.ownerTransform = transform;
				}
				turret.transform.parent = upgradeTurretPlugs[j];
				turret.PickupTurret(upgradeTurretPlugs[j]);
				turret.playerControlled = true;
				Destroy(turret.rigidbody);
				
				Vector3 com = rigidbody.centerOfMass;
				rigidbody.centerOfMass = com;

				if (_targettingComputer > 1) {
					turret.playerControlled = false;
				}
				
				Collider[] cols = turret.GetComponentsInChildren<Collider>(true);
				int oldLayer = turret.gameObject.layer;
				turret.gameObject.layer = gameObject.layer;
				for(int k = 0; k < cols.Length; k++) {
					if (cols[k].gameObject.layer == oldLayer) {
						cols[k].gameObject.layer = gameObject.layer;
					}
				}
				turret.passOnDamage = this;
				turret.ReactToPickup();
				CalculateCommandRange();
			}
		}
	}

	/// <summary>
	/// Fails when there is no rail, the slot is out of range or the slot is occupied. The first
	/// time, the array grows from empty to one entry per upgrade plug. Mounted turrets pass their
	/// damage on to this player.
	/// </summary>
	public bool AddMiniTurret(TurretAI turret, int i) {
		if (_multiTurret == 0) {
			return false;
		}
		if (multiTurrets.Length < upgradeTurretPlugs.Length) {
			multiTurrets = new TurretAI[upgradeTurretPlugs.Length];
		}
		
		if (i > multiTurrets.Length - 1) {
			Debug.Log(name + " add mini turret to slot: " + i + " - out of range");
			return false;
		}
		
		if (!multiTurrets[i]) {
			multiTurrets[i] = turret;
			turret.playerMounted = this;
			turret.spiderMountTurret = true;
			if (turret.weapon) {
				turret.weapon.ownerTransform = transform;
			}
			turret.transform.parent = upgradeTurretPlugs[i];
			turret.PickupTurret(upgradeTurretPlugs[i]);
			turret.playerControlled = true;
			Destroy(turret.rigidbody);
			if (_targettingComputer > 1) {
				turret.playerControlled = false;
			}
			
			Collider[] cols = turret.GetComponentsInChildren<Collider>(true);
			int oldLayer = turret.gameObject.layer;
			turret.gameObject.layer = gameObject.layer;
			for(int k = 0; k < cols.Length; k++) {
				if (cols[k].gameObject.layer == oldLayer) {
					cols[k].gameObject.layer = gameObject.layer;
				}
			}
			turret.passOnDamage = this;
			turret.ReactToPickup();
			CalculateCommandRange();
			
			return true;
		}
		Debug.Log("ALREADY GOT A TURRET IN SLOT " + i + ": " + multiTurrets[i]);
		return false;
	}
	
	/// <summary>
	/// Any rail level allows two mini turrets.
	/// </summary>
	public int miniTurretLimit {
		get {
			if (_multiTurret > 0) {
				return 2;
			}
			return 0;
		}
	}
	
	/// <summary>
	/// Counts free slots: with a rail and one slot filled, this returns 1.
	/// </summary>
	public int MiniTurretSlots() {
		int count = 0;
		for (int i = 0; i < multiTurrets.Length && i < miniTurretLimit; i++) {
			if (multiTurrets[i]) {
				count++;
			}
		}
		return miniTurretLimit - count;
	}
	
	void CheckMultiTurret() {
		if (multiTurretGeom) {
			if (_multiTurret > 0) {
				multiTurretGeom.enabled = true;
			} else {
				multiTurretGeom.enabled = false;
			}
		}
	}
	
	public void EnableMultiTurret(int level) {
		_multiTurret = level;
		CheckMultiTurret();
		GameEventManager.instance.OnPlayerChange(this);
	}
	
	public void DisableMultiTurret() {
		_multiTurret = 0;
		CheckMultiTurret();
		GameEventManager.instance.OnPlayerChange(this);
	}
	
	/// <summary>
	/// Only raises the level. Max health grows by 100 per level gained, and the same amount is
	/// healed, or health is set to full when none was assigned yet; going from level 1 to 3 adds
	/// 200. The model swaps after armourEffectDelay, and only the master broadcasts.
	/// </summary>
	public void UpgradeArmour(int level) {
		if (level > armourLevel) {
			if (armourUpgradeEffect) {
				GameObject effectInstance = RecycleManager.instance.InstantiateGameObject(armourUpgradeEffect, transform.position, transform.rotation);
				effectInstance.transform.parent = transform;
			}
			int healthBoost = ARMOUR_UPGRADE_AMOUNT * (level - armourLevel);
			armourLevel = level;
			maxHealth += healthBoost;
			if (healthAssigned) {
				Heal(healthBoost);
			} else {
				SetHealth(maxHealth);
				healthAssigned = true;
			}
			Invoke("CheckArmourModel", armourEffectDelay);
			GameEventManager.instance.OnPlayerChange(this);
			
			if (NetworkManager.isMaster && NetworkManager.connected) {
				// Receivers call UpgradeArmour with the same level, so a repeated or lower level
				// does nothing there.
				photonView.RPC("RPCUpgradeArmour", PhotonTargets.Others, level);
			}
		}
	}
	
	[RPC]
	public void RPCUpgradeArmour(int level) {
		UpgradeArmour(level);
	}
	
	void CheckArmourModel() {
		// Model index level - 1 is shown; levels beyond the array show none.
		for(int i = 0; i < armourModels.Length; i++) {
			if (armourLevel == i + 1) {
				armourModels[i].enabled = true;
			} else {
				armourModels[i].enabled = false;
			}
		}
	}
	
	void DisableArmourModel() {
		for(int i = 0; i < armourModels.Length; i++) {
			armourModels[i].enabled = false;
		}
	}
	
	void OnDrawGizmos() {
		Gizmos.color = Color.red;
		if (turretLocation) {
			Gizmos.DrawRay(turretLocation.position, turretLocation.up);
		}
	}
	
	public void NavigateTo(Vector3 point) {
		NavigateTo (point, false);
	}

	/// <summary>
	/// Switches the controller to click-to-move toward point. A fresh click creates the highlight
	/// once, moves it and updates movement at once; a held drag only repositions the highlight.
	/// </summary>
	public void NavigateTo(Vector3 point, bool held) {
		if (dead) {
			return;
		}
		if (!thirdPerson) {
			return;
		}
		thirdPerson.clickRun = true;
		thirdPerson.clickToMove = true;
		thirdPerson.stopping = false;
		thirdPerson.keyMove = false;
		thirdPerson.clickTargetPosition = point;
		if (!held) {
			// work out where to show the highlight
			if (highlight == null) {
				highlight = ( Instantiate (highlightPrefab, 
			                          point,
			                          Quaternion.identity) as Highlight );
			}
			highlight.Move(point);
			thirdPerson.Update();
		} else {
			if (highlight) {
				highlight.transform.position = point;
			}
		}
	}
	
	public void StopMoving() {
		if (thirdPerson) {
			thirdPerson.StopMoving();
		}
		if (highlight) {
			highlight.Hide();
		}
	}

	/// <summary>
	/// Releases every directly controlled turret and forgets them.
	/// </summary>
	public void ReleaseTurrets() {
		foreach(TurretAI t in directControlTurrets) {
			t.ReleaseControl(this);
		}
		directControlTurrets.Clear();
	}
	
	public void StopAttacking() {
		if (currentTurret
			&& currentTurret.weapon) {
			currentTurret.weapon.StopAttack();
		}
		ReleaseTurrets();
	}
 	
 	/// <summary>
 	/// Forwards the release to the carried turret and every mini turret weapon.
 	/// </summary>
 	public void AttackReleased() {
		if (currentTurret
			&& currentTurret.weapon) {
			currentTurret.weapon.AttackReleased();
		}
		for(int i = 0; i < multiTurrets.Length; i++) {
			if (multiTurrets[i]
				&& multiTurrets[i].weapon) {
				multiTurrets[i].weapon.AttackReleased();
			}
		}
	}
	
	public void Immobilise() {
		if (thirdPerson) {
			thirdPerson.Immobilise();
		}
	}
	
	public void Mobilise() {
		if (thirdPerson) {
			thirdPerson.Mobilise();
		}
	}
	

	/// <summary>
	/// While the bag is full, the message fades along bagFullAlphaCurve from the moment it filled.
	/// Negative curve values switch to the return prompt and use the absolute value as alpha, so
	/// -0.4 shows it at 0.4.
	/// </summary>
	public void DrawBagFullMessage() {
		if (fruit.isFruitStoreFull) {
			if (bagFullStart == 0f) {
				bagFullStart = NetworkManager.time;
			}
			Rect bagGUI = McTools.WorldToGUIRectAnchored(healthBarAnchor.position, XGUI.gscale * 256f, XGUI.gscale * 64f, AnchorPosition.Center);
			bagGUI.y += (bagFullOffset.y * XGUI.gscale);
			
			float curveTime = (ObjectManager.instance.bagFullAlphaCurve.Evaluate(NetworkManager.time - bagFullStart));
			// if the curve is negative, show the RETURN TO SHUTTLE
			
			string message = Localization.instance.Get("BAG FULL");
			if (curveTime < 0) {
				curveTime = -curveTime;
				message = Localization.instance.Get("RETURN TO SHUTTLE");
			}
			
			Color col = Color.white;
			col.a = curveTime;
			GUI.color = col;
			GUI.Label(bagGUI, message, GUI.skin.GetStyle("bag full message"));
			GUI.color = Color.white;
		} else {
			// Resets the start time, so the curve starts over the next time the bag fills.
			bagFullStart = 0f;
		}
		
	}
	
	public override void AlwaysGUIStuff () {
		base.AlwaysGUIStuff ();
		
		DrawBagFullMessage();
		
		bool haveLine = false;
		Vector3 myPos = Vector3.zero;
		Vector3 theirPos = Vector3.zero;
		Vector3 turretPos = Vector3.zero;
		
		GUI.skin = ObjectManager.instance.skin;
		
		if (NetworkManager.connected) {
			if (photonView && photonView.owner != null) {
				// draw nametags for networked players
				Vector3 abovePlayer = (healthBarAnchor ? healthBarAnchor.position : transform.position + new Vector3(0, 1f, 0));
				
				// The name tag sits above the anchor, with height scaled by monsterSize clamped to
				// 0.5..2. It is drawn twice with a 2 pixel black shadow, and the host gets an icon
				// on top.
				Rect hGUI = McTools.WorldToGUIRectAnchored(abovePlayer, XGUI.gscale * 128f, XGUI.gscale * 64f * Mathf.Clamp(monsterSize, 0.5f, 2f), AnchorPosition.Above);
				hGUI.y += 16f * XGUI.gscale;
				GUIStyle style;
				if (photonView.isMine) {
					style = GUI.skin.GetStyle("my robot name");
				} else {
					style = GUI.skin.GetStyle("robot name");
				}
				GUI.color = Color.black;
				Rect shadow = hGUI;
				shadow.x += 2f;
				shadow.y += 2f; 
				GUI.Label( shadow, photonView.owner.name, style);
				GUI.color = Color.white;
				GUI.Label( hGUI, photonView.owner.name, style); 	
				
				if (photonView.owner.isMasterClient) {
					Rect iconRect = XGUI.GScale(new Rect (0f, 0f, 64f, 64f));
					iconRect.y = hGUI.y;
					iconRect.x = hGUI.x + hGUI.width/2f - (iconRect.width/2f);
					GUI.Label(iconRect, ObjectManager.instance.hostIcon);
				}
			} 
			// only this player if mine
			if (!photonView.isMine) {
				// Copies this client does not own stop after the name tag, so the reticle is only
				// drawn for the owner.
				return;
			} 
		} 
		
		// Range stays 0 when nothing supplies one, so any distance shows the out-of-range reticle.
		float range = 0f;
		
		if (commandTarget) {
			haveLine = true;
			myPos = commandCollider.transform.position;
			theirPos = commandCollider.bounds.center;
		} 
		if (currentTurret != null
			&& (currentTurret.weapon || currentTurret.monsterController || currentTurret.spawner)) {
			// A minion or spawner turret without a weapon measures from its own position with a
			// fixed range of 20.
			turretPos = currentTurret.weapon ? currentTurret.weapon.endOfBarrel.transform.position : currentTurret.transform.position;
			range = currentTurret.weapon ? currentTurret.weapon.attackRange : 20f;
		} else {
			// Otherwise the first mini turret with a command target, or failing that the first
			// follower soldier with one, supplies position and range.
			if (multiTurret > 0) {
				for(int i = 0; i < multiTurrets.Length; i++) {
					if (multiTurrets[i] 
						&& multiTurrets[i].commandTarget
						&& multiTurrets[i].weapon) {
						turretPos = multiTurrets[i].weapon.endOfBarrel.transform.position;
						if (multiTurrets[i].weapon.attackRange > range) {
							range = multiTurrets[i].weapon.attackRange;
						}
						break;
					}
				}
			} else {
				if (followers.Count > 0) {
					for(int i = 0; i < followers.Count; i++) {
						if (followers[i] 
							&& followers[i] is AISoldier) {
							AISoldier ai = followers[i] as AISoldier;
							if (ai.commandTarget && ai.targetCollider) {
								range = 0;
								
								if (ai.weapon) {
									range = ai.weapon.attackRange;
								}

								// Tethered soldiers measure from the player with tether range
								// added, so weapon 6 plus tether 8 gives 14.
								if (ai.tethered) {
									turretPos = transform.position;
									range += ai.tetherRange;
								} else {
									turretPos = ai.weapon ? ai.weapon.endOfBarrel.position : ai.transform.position;
								}
								break;
							}
						}
					}
				}
			}
		}
		
		// The reticle scales by the animation curve since the command and spins one full turn per
		// second.
		if (haveLine) {
			Rect rect = McTools.WorldToGUIRect(myPos, 64f, 64f, AnchorPosition.Center);
			
			float animStop = targetReticleAnimationCurve.Evaluate(NetworkManager.time - commandTime);
			
			float dist = (theirPos - turretPos).magnitude;
			Texture2D tex = reticule;
			if (dist > range) {
				tex = reticuleOutOfRange;
			}
			GUI.color = Color.white;
			Matrix4x4 backGUI = GUI.matrix;
		
			GUIUtility.ScaleAroundPivot(new Vector2(animStop, animStop), rect.center );
			GUIUtility.RotateAroundPivot(360f * (NetworkManager.time - commandTime), rect.center);
			
			GUI.DrawTexture (rect, tex);
			GUI.matrix = backGUI;
		} 
		
	}
	
	/// <summary>
	/// Tests the target's layer bit against the carried weapon's mask: layer 9 checks bit 512.
	/// </summary>
	public bool CanAttack(Transform t) {
		return (currentTurret != null
			&& currentTurret.weapon != null
			&& ((1<<t.gameObject.layer) & currentTurret.weapon.affect) != 0);
	}
	public bool CommandAttack(Collider col, Vector3 pos, Stats stats = null) {
		// Non-master clients forward the order to the master. They send the view ID and collider
		// index when the target has a PhotonView, or only a ground point otherwise. The order also
		// runs locally.
		if (NetworkManager.connected 
			&& !NetworkManager.isMaster
			&& photonView) {
			int index = -1;
			PhotonView netView = null;
			if (stats) {
				index = stats.GetColliderIndex(col);
				netView = stats.photonView;
			}
			if (netView) {
				photonView.RPC("RPCCommandAttack", PhotonTargets.MasterClient, pos, netView.viewID, index);
			} else {
				photonView.RPC("RPCCommandAttack", PhotonTargets.MasterClient, pos);
			}
		}	
		return DoCommandAttack(col, pos, stats);
	}
	
	/// <summary>
	/// Rebuilds the directly controlled set from turrets within TURRET_CONTROL_DISTANCE. Turrets
	/// already controlled are kept without asking again, and new ones join if DirectControl
	/// accepts. Any left behind out of range are released.
	/// </summary>
	public void UpdateAttackGround(Vector3 pos) {
		networkTargetPoint = pos;
		List<Collider> targetTurrets = Controllable.FindAllNearby(transform, turretMask, TURRET_CONTROL_DISTANCE);
		
		networkTargetPoint = pos;
		
		HashSet<TurretAI> newTurrets = new HashSet<TurretAI>();
		for(int i = 0; i < targetTurrets.Count; i++) {
			// find nearby turrets
			Rigidbody body = targetTurrets[i].rigidbody;
			if (!body) {
				body = targetTurrets[i].attachedRigidbody;
			}
			if (body) {
				TurretAI tai = body.GetComponent<TurretAI>();
				if (tai && tai.enabled) {
					// toggle control of this turret
					if (directControlTurrets.Contains(tai)) {
						directControlTurrets.Remove(tai);
						newTurrets.Add(tai);
					} else {
						if (tai.DirectControl(this)) {
							newTurrets.Add(tai);
						}
					}
				}
			}
		}
		
		// remove the ones that were not found
		foreach(TurretAI t in directControlTurrets) {
			t.ReleaseControl(this);
		}
		directControlTurrets = newTurrets;
			
	}
	
	/// <summary>
	/// Removes one turret from direct control and releases it.
	/// </summary>
	public void ForceReleaseControl(TurretAI ai) {
		directControlTurrets.Remove(ai);
		ai.ReleaseControl(this);
	}
	
	/// <summary>
	/// Adds nearby turrets to direct control without releasing any already held.
	/// </summary>
	public void AttackGround(Vector3 pos) {
		List<Collider> targetTurrets = Controllable.FindAllNearby(transform, turretMask, TURRET_CONTROL_DISTANCE);
		networkTargetPoint = pos;
		for(int i = 0; i < targetTurrets.Count; i++) {
			// find nearby turrets
			Rigidbody body = targetTurrets[i].rigidbody;
			if (!body) {
				body = targetTurrets[i].attachedRigidbody;
			}
			if (body) {
				TurretAI tai = body.GetComponent<TurretAI>();
				if (tai && tai.enabled) {
					// posess them
					if (tai.DirectControl(this)) {
						directControlTurrets.Add(tai);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The master resolves the target by view ID and collider index; an unknown view becomes a
	/// ground order with no target.
	/// </summary>
	[RPC]
	public void RPCCommandAttack(Vector3 pos, int id, int index) {
		PhotonView view = PhotonView.Find(id);
		Stats stats = null;
		Collider col = null;
		if (view) {
			stats = view.GetComponent<Stats>();
			if (stats) {
				col = stats.GetCollider(index);
			}
		}
		DoCommandAttack(col, pos, stats);
	}
	
	[RPC]
	public void RPCCommandAttack(Vector3 pos) {
		DoCommandAttack(null, pos, null);
	}
	
	/// <summary>
	/// Sends the order to the carried turret, mini turrets, follower soldiers and nearby friendly
	/// units, and returns whether any of them received it. Thieves only take ground orders, moving
	/// to pos.
	/// </summary>
	bool DoCommandAttack(Collider col, Vector3 pos, Stats stats) {
		// the player mechspider can attack the same unit
		// and I want us to be able to target anything we've got a turret in range of
		// so ask each turret individually whether the order should work
		bool attacking = false;
		if (currentTurret) {
			currentTurret.CommandAttack(col, pos);
			attacking = true;
		}
		for(int i = 0; i < multiTurrets.Length; i++) {
			if (multiTurrets[i]) {
				multiTurrets[i].CommandAttack(col, pos);
				attacking = true;
			}
		}
		// followers
		for(int i = 0; i < followers.Count; i++) {
			Stats s = followers[i];
			if (s is AISoldier) {
				AISoldier ag = s as AISoldier;
				ag.CommandAttack(col, pos);
				attacking = true;
			}
		}
		
		// all turrets nearby are worth checking
		List<Collider> turrets = Controllable.FindAllNearby(transform, turretMask, Interaction.instance.UIInteractDistance);
		
		// Sets keep a unit found through several colliders from being ordered twice.
		HashSet<TurretAI> nearbyTurrets = new HashSet<TurretAI>();
		HashSet<AISoldier> nearbySoldiers = new HashSet<AISoldier>();
		HashSet<AIThief> nearbyThieves = new HashSet<AIThief>();
		for(int i = 0; i < turrets.Count; i++) {
			Rigidbody body = turrets[i].rigidbody;
			if (!body) {
				body = turrets[i].attachedRigidbody;
			}
			if (body) {
				TurretAI other = body.GetComponent<TurretAI>();
				if (other 
					&& !other.isEnemy
					&& !other.dead) {
					// player is not directly driving it
					if (!other.playerDirectControl
						|| other.playerDirectControl == this) {
						nearbyTurrets.Add(other);
					}
				}
				AISoldier ai = body.GetComponent<AISoldier>();
				if (ai 
					&& !ai.isEnemy
					&& !ai.dead) {
					nearbySoldiers.Add(ai);
				}
				if (!col) {
					AIThief th = body.GetComponent<AIThief>();
					if (th
						&& !th.isEnemy
						&& !th.dead) {
						nearbyThieves.Add(th);
					}
				}
			}
		}
		
		foreach(TurretAI pair in nearbyTurrets) {
			pair.CommandAttack(col, pos);
			attacking = true;
		}
		foreach(AISoldier pair in nearbySoldiers) {
			pair.CommandAttack(col, pos);
			attacking = true;
		}
		if (!col) {
			foreach(AIThief pair in nearbyThieves) {
				pair.CommandGoto(pos);
				attacking = true;
			}
		}
		
		// The reticle start time resets only for a new target, so repeated orders do not restart
		// its animation.
		if (attacking) {
			if (commandCollider != col
				|| commandTarget != stats) {
				commandTarget = stats;
				commandCollider = col;
				commandTime = NetworkManager.time;
			}

		}

		return attacking;
	}


	/// <summary>
	/// The colour goes to the shuttle's display spider and to this model, and is kept for the
	/// health icon.
	/// </summary>
	public void SetSpiderColour(Color col) {
		if (Shuttle.instance 
			&& Shuttle.instance.dummySpiderGeo) {
			Shuttle.instance.dummySpiderGeo.material.SetColor("_Color", col);
		}
		if (colourMe 
			&& colourMe.material) {
			colourMe.material.SetColor("_Color", col);
		}
		skinColour = col;
		iconColour = col;
	}
		
	public void SetSpiderDecal(Texture2D tex) {
		if (Shuttle.instance 
			&& Shuttle.instance.dummySpiderGeo) {
			Shuttle.instance.dummySpiderGeo.material.SetTexture("_DecalTex", tex);
		}
		if (colourMe 
			&& colourMe.material) {
			colourMe.material.SetTexture("_DecalTex", tex);
		}
		skinDecal = tex;
	}
	
	/// <summary>
	/// The worn list is stored only when an Outfit component exists.
	/// </summary>
	public void SetClothing(List<Clothing> list) {
		if (outfit == null) {
			outfit = GetComponent<Outfit>();
		}
		if (outfit) {
			outfit.Clear();
			wornClothing = list;
			for(int i = 0; i < list.Count; i++) {
				outfit.AddClothing(list[i]);
			}
		}
	}
	
	/// <summary>
	/// The local player draws no icon. The icon scales with a curve over the time since last
	/// damage, tints by skin colour and fills the missing share from the top.
	/// </summary>
	public override void _DrawHealthIcon(Rect r, float iconScale, float s) {
		if (this == me) {
			return;
		}
		if (iconScale > 0
			&& s > 0) {
			Matrix4x4 old = GUI.matrix;	// shuttle stamina will override the icon default size
			float h = health;
			float mh = maxHealth;
			Rect unit = r;
			float weighting = GameGUIManager.instance.healthIconDamageScale.Evaluate(NetworkManager.time - lastDamageTime);
			GUIUtility.ScaleAroundPivot(new Vector2(iconScale * s * weighting, iconScale * s * weighting), unit.center);
			Color col = Color.white;
			
			col = skinColour;
			
			// Below a third of max health the bad colour is used, below two thirds the medium
			// colour, otherwise the good colour.
			Color gcol = h < mh * 0.33f ? GameGUIManager.instance.healthBadColour : h < mh * 0.66f ? GameGUIManager.instance.healthMediumColour : GameGUIManager.instance.healthGoodColour;
			
			unit.height = unit.width * GameGUIManager.instance.playerHealthIconBG.height / GameGUIManager.instance.playerHealthIconBG.width;
			GUI.color = Color.white;
			GUI.DrawTexture(unit, GameGUIManager.instance.playerHealthIconBG);
			GUI.color = col;

			GUI.DrawTexture(unit, GameGUIManager.instance.playerHealthIcon);
			GUI.color = Color.white;
			// Graphics.DrawTexture runs only during Repaint events, where immediate-mode drawing
			// is valid.
			if (Event.current.type == EventType.Repaint) {
				Graphics.DrawTexture(unit, GameGUIManager.instance.playerHealthIconHighlight, GameGUIManager.instance.additiveMaterial);
			}
			
			if (h < mh) {
				Color fillColour = gcol;
				if (health < maxHealth / 2.2f) { // ~ 0.45
					// multiply alpha by pulse
					float pulseStrength = (fillColour.a * (Mathf.Sin((NetworkManager.time - lastDamageTime) * 8f) + 3) / 4f);
					// Alpha oscillates between half and all of its base value, since (sin + 3) / 4
					// spans 0.5 to 1.
					fillColour.a = pulseStrength;
				}
				
				if (!Application.isPlaying) {
					h = mh;
				}
				
				GUI.color = fillColour;
				// Missing health is shown from the top: at 60 of 100 health the solid texture
				// covers 40 percent of the height, sampled from v 0.6 to 1.
				unit.height = unit.height * (1f - h / mh);
				Rect brect = new Rect(0f, h/mh, 1f, 1f - h/mh);
				
				GUI.DrawTextureWithTexCoords(unit, GameGUIManager.instance.playerHealthIconSolid, brect, true);
				
				// For damageChunkDuration after the last hit or heal, the changed chunk is
				// overlaid; negative chunk amounts are heals and use the heal colour.
				float drawFrom = Mathf.Max(lastHealTime, lastDamageTime);
				if (NetworkManager.time - drawFrom < damageChunkDuration) {
					
					float f = (1f - (NetworkManager.time - drawFrom - damageChunkDuration)) / damageChunkDuration;
					Color dmgColour;
					if (isEnemy) {
						dmgColour = GameGUIManager.instance.enemyHealthBarDamageColour;
						if (damageChunkAmount < 0f) {
							dmgColour = GameGUIManager.instance.enemyHealthBarHealColour;
						}
					} else {
						dmgColour = GameGUIManager.instance.friendlyHealthBarDamageColour;
						if (damageChunkAmount < 0f) {
							dmgColour = GameGUIManager.instance.friendlyHealthBarHealColour;
						}
					}
					dmgColour.a = f;
					GUI.color = dmgColour;
					Rect wtf = r;
					wtf.height = (damageChunkAmount/mh) * r.height;
					if (damageChunkAmount < 0f) {
						wtf.height = -wtf.height;
						wtf.y = wtf.y + unit.height;
						brect = new Rect(0f, h/mh - damageChunkAmount/mh, 1f, damageChunkAmount/mh);
					} else {
						wtf.y = wtf.y + unit.height - wtf.height;
						brect = new Rect(0f, h/mh, 1f, damageChunkAmount/mh);
					}
					GUI.DrawTextureWithTexCoords(wtf, GameGUIManager.instance.playerHealthIconSolid, brect, true);
					GUI.color = Color.white;
				}
			}
			
			// Restores the matrix changed by ScaleAroundPivot.
			GUI.matrix = old;
		}
	}
	

	
	public void AttachPet(PlayerPet pet) {
		Debug.Log("Attaching pet: " + pet);
		pets[pet.researchName] = pet;
	}
	
	// map the pets onto upgrade plugs etc
	public void CreatePets() {
		// no pets
	}
	
	public void SendPetInfo(PhotonPlayer other) {
	}
	
	
	/// <summary>
	/// Falls back to the shared camera or Interaction singleton when none has been assigned.
	/// </summary>
	public MouseOrbitAndZoomCamera zoomCamera {
		get {
			return _zoomCamera ? _zoomCamera : MouseOrbitAndZoomCamera.instance;
		} set {
			_zoomCamera = value;
		}
	}
	
	public Interaction interaction {
		get {
			return _interaction ? _interaction : Interaction.instance;
		} set {
			_interaction = value;
		}
	}
	
	internal Vector3 mousePosition {
		get {
			// return fixed (centered) position if zoomCamera is not null
			
			if (_zoomCamera) {
				// Only an explicitly assigned camera gives a fixed aim point, centred horizontally
				// with y = Screen.height * (1 - reticleOffset), so a height of 1080 and an offset
				// of 0.25 give 810.
				return new Vector3(Screen.width / 2f,  Screen.height * (1f - _zoomCamera.reticleOffset), 0f);
			} 
			
			// default behavior
			return XInput.mousePosition;  		
		}
	}
	
}
