using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Turret AI, built on the shared AI base class.
/// </summary>
public class TurretAI : AI {
    /// <summary>
    /// Name of research that unlocks this turret.
    /// </summary>
    public string researchName = string.Empty;
    /// <summary>
    /// Size index of the turret's weapon.
    /// </summary>
    public int weaponSize = 1;
    /// <summary>
    /// DoUpgrade copies this flag onto the turret that replaces this one, StatsOnSendNetworkState
    /// replays it to other clients through RPCNoSell, and AIOnRecycling resets it to false, which
    /// is why a prefab value does not survive reuse.
    /// </summary>
    [CommentAttribute("This instance cannot be sold (if upgraded, any upgrade can't be sold either). Does not persist on recycling, so no good for prefabs, only instances.")]
    public bool noSell = false;
    /// <summary>
    /// Cost to buy this from shop.
    /// </summary>
    public int cost = 100;
    /// <summary>
    /// The monstercontroller is a controller of walking monsters for this turret.
    /// </summary>
    internal MonsterController monsterController = null;
    /// <summary>
    /// Obsolete
    /// </summary>
    public Transform transportLookTarget = null;
    /// <summary>
    /// Shortcut references to various turret-like components that can be on a turret.
    /// Turret stores pointers to them here for easy access.
    /// </summary>
    internal Booster booster = null;
    /// <summary>
    /// Filled from sibling components in Wakeup and again in Startup if still missing; any of these
    /// may stay null, and every use below checks for that first.
    /// </summary>
    internal Portal portal = null;
    internal Spawner spawner = null;
    internal PickupCollectionPoint fruitCollectionPoint = null;
    /// <summary>
    /// When true the turret plays no voice lines, is skipped by the master-side reattachment search
    /// in AIAlwaysUpdate, and its upgrade is handed to the carrying player through
    /// UpgradeMiniTurret instead of a normal pickup. AIOnRecycling resets it to false.
    /// </summary>
    internal bool spiderMountTurret = false;
    /// <summary>
    /// The player currently carrying this turret, or null. While set, incoming damage is forwarded
    /// to that player, the weapon's minimum range is ignored in several range checks, and a dead
    /// carrier stops all attacking.
    /// </summary>
    internal Player playerMounted = null;

    /// <summary>
    /// Blocks click pickup in XOnMouseUp and keeps the turret out of the interactable list built in
    /// AIUpdateFrame.
    /// </summary>
    public bool cannotPickup = false;
    internal string strCostValue;
    internal string strUpgradeCost;

    /// <summary>
    /// The turret's mode. Used to adjust the turret's idle behavior.
    /// </summary>
    public Mode mode = Mode.IDLE;
    /// <summary>
    /// Only AIUpdate's switch reads this. CommandAttack, IAmBeingAttackedBy and the carried-turret
    /// search set TO_TURN; the next think moves TO_TURN to TURNING. IDLE then finds a target and
    /// also moves to TURNING, TURNING moves to TO_ATTACK once aimed, and AttackAction sets
    /// ATTACK_TARGET while it keeps firing. A lost target returns the machine to IDLE.
    /// </summary>
    public enum Mode
    {
        IDLE,
        ACQUIRING,
        TO_TURN,
        TURNING,
        TO_ATTACK,
        ATTACK_TARGET
    }
    /// <summary>
    /// Accumulated cost of the turrets this one was upgraded from.
    /// </summary>
    internal int parentCost = 0;
    /// <summary>
    /// Angle between gimbal and turret weapon longitude, on which gimbaling is allowed.
    /// </summary>
    public float fireAngleThreshold = 2f;
    /// <summary>
    /// Should the turret need line of sight to attack? False: just find the closest target.
    /// </summary>
    public bool needLineOfSight = true;
    /// <summary>
    /// Facing idle direction between incoming hits.
    /// </summary>
    public bool idleTargetting = true;

    /// <summary>
    /// Primary layers searched for targets. AIUpdate and the multi-attack spread fall back to
    /// lowPriority only when this search finds nothing, and AlertManyEnemies counts colliders on
    /// these layers.
    /// </summary>
    public LayerMask enemy;
    public LayerMask lowPriority;

    /// <summary>
    /// Every range and line-of-sight test in this class measures from here when set, and from the
    /// turret's own position otherwise.
    /// </summary>
    [CommentAttribute("The transform where Line of Sight is drawn from (uses base transform if not set)")]
    public Transform eyeTransform = null;

    /// <summary>
    /// Set false by Drop and RPCDrop. While true, AttackAction skips its periodic look for a closer
    /// target, DirectControl refuses, and AIUpdate returns early during ground attack.
    /// </summary>
    [HideInInspector]
    public bool playerControlled = false;

    /// <summary>
    /// Duration in seconds of the pickup arc; PickupTurret recomputes it for each move as a quarter
    /// of the arc height.
    /// </summary>
    float pickupSpeed = 0.5f;
    /// <summary>
    /// True while the turret flies along its pickup arc in StatsLateUpdate. AIUpdate, AIUpdateFrame
    /// and AIAlwaysUpdate all return early during the flight, so the turret neither thinks nor
    /// fires mid-air.
    /// </summary>
    internal bool pickingUp = false;
    Vector3 pickupStartPoint;
    Quaternion pickupStartRot;
    /// <summary>
    /// The transform the arc flies to. It is read live each frame, so a moving destination is
    /// followed; if it is destroyed mid-flight the move is abandoned.
    /// </summary>
    Transform pickupEndPoint;
    float pickupStartTime;
    /// <summary>
    /// Peak height of the arc above the straight line. It is at least 2 and grows with the square
    /// root of the travel distance.
    /// </summary>
    float pickupHeight = 2f;

    /// <summary>
    /// Cache key for GetStrSellValue: the string is rebuilt only when the integer sell value
    /// changes. -1 forces a build on the first call.
    /// </summary>
    int lastStrSellVal = -1;
    string strSellValue = string.Empty;

    public Vector3 scaffoldingScale = Vector3.one;
    /// <summary>
    /// Upgrade progress needed before DoUpgrade runs; upgradeTimer must exceed it. With the default
    /// 10 and progress of 1 per second, the upgrade completes just after 10 seconds.
    /// </summary>
    public float timeToUpgrade = 10f;

    TurretGimbal gimbal = null;

    /// <summary>
    /// Stamped on every TURNING think. AttackAction compares it and the weapon's last hit time
    /// against the current time to decide when to look for a closer target.
    /// </summary>
    internal float lastMoveTime = 0.0f;

    /// <summary>
    /// Created once on the first pickup and parented to the turret; later pickups reactivate and
    /// replay it, and the end of the arc deactivates it.
    /// </summary>
    GameObject pickup3dSound;

    /// <summary>
    /// When set, the end of the pickup arc recycles the turret instead of connecting it, DoUpgrade
    /// does nothing, AIUpdateFrame skips interaction and arms, AIAlwaysUpdate does not reattach it,
    /// and no health icon is drawn.
    /// </summary>
    internal bool selling = false;

    /// <summary>
    /// Player arm obtained in AIUpdateFrame while the turret is damaged and in reach; cleared there
    /// once its object is deactivated. While set on a carried turret, AlwaysGUIStuff still runs the
    /// base class GUI.
    /// </summary>
    private RepairArm repairArm = null;
    /// <summary>
    /// Time of the last idle glance or combat action. The idle gimbal picks a new random look point
    /// only when more than 2 seconds have passed since this time.
    /// </summary>
    private float lastIdleChange = 0f;
    private Vector3 menuAnchorOffset;
    public bool noTurretStand = false;
    internal bool inInteractionRange = false;
    internal bool inRepairRange = false;
    /// <summary>
    /// Prefab that DoUpgrade instantiates. Its cost is charged in StartUpgrade, and its
    /// researchName decides CanUpgrade.
    /// </summary>
    public TurretAI upgrade = null;
    public TurretAI upgradeAlternate = null;
    public Transform scaffoldingConnection = null;
    /// <summary>
    /// Accumulated upgrade progress. AIAlwaysUpdate and ContinueUpgrade add to it,
    /// StatsSerializeView streams it to clients, and AlwaysGUIStuff draws it as a fraction of
    /// timeToUpgrade.
    /// </summary>
    internal float upgradeTimer = 0f;
    internal bool upgrading = false;
    /// <summary>
    /// Chooses which upgrade icon AlwaysGUIStuff draws beside the progress bar.
    /// </summary>
    private bool upgradingAlternate = false;
    /// <summary>
    /// Scaffold object shown during an upgrade. It is handed the new turret in DoUpgrade or
    /// RPCDoUpgrade, and recycled if the turret is sold, revived or recycled first.
    /// </summary>
    private UpgradeScaffold scaffolding = null;
    private RepairArm upgradeArm = null;
    /// <summary>
    /// Latched true once upgrade progress starts or the arm has retracted, so the bar does not
    /// flicker off between arm cycles.
    /// </summary>
    private bool showUpgradeBar = false;
    public bool debugTurretTarget = false;
    public TurretBase turretBase = null;

    /// <summary>
    /// The icon used for this turret is the base class's health icon background, which
    /// AlwaysGUIStuff draws beside the upgrade bar.
    /// </summary>
    public Texture icon { get { return healthIconBackground; } }

    /// <summary>
    /// Sum of this turret's cost and what its upgrade ancestors cost, for example 100 + 200 = 300
    /// after one upgrade.
    /// </summary>
    internal int totalCost { get { return parentCost + cost; } }

    /// <summary>
    /// The collider that the player or AI wishes to target. If this is
    /// not in range, it is overridden by the next best target.
    /// </summary>
    internal Collider commandTarget = null;

    /// <summary>
    /// Caches sibling components once when woken. playOnAwake is turned off so the voice source
    /// only sounds when a pickup, placement, repair or alert clip is chosen below.
    /// </summary>
    public override void Wakeup()
    {
        base.Wakeup();
        gimbal = GetComponent<TurretGimbal>();
        booster = GetComponent<Booster>();
        portal = GetComponent<Portal>();
        spawner = GetComponent<Spawner>();
        monsterController = GetComponent<MonsterController>();
        fruitCollectionPoint = GetComponent<PickupCollectionPoint>();

        if (voiceAudio)
            voiceAudio.playOnAwake = false;
    }

    /// <summary>
    /// Fetches again any component reference still missing after Wakeup. CheckTurretBase is
    /// deferred 0.1 seconds so that base assignments made in the same frame have settled before the
    /// turret claims its base.
    /// </summary>
    public override void Startup()
    {
        base.Startup();
        if (!gimbal)
            gimbal = GetComponent<TurretGimbal>();
        if (!booster)
            booster = GetComponent<Booster>();
        if (!portal)
            portal = GetComponent<Portal>();
        if (!spawner)
            spawner = GetComponent<Spawner>();
        if (!monsterController)
            monsterController = GetComponent<MonsterController>();
        if (!fruitCollectionPoint)
            fruitCollectionPoint = GetComponent<PickupCollectionPoint>();
        Invoke("CheckTurretBase", 0.1f);

        // Enemy-side turrets are left out of the level's turret statistics.
        if(!isEnemy)
            Level.instance.LogTurretCreated(this);
    }
    /// <summary>
    /// Created on first use in ShowRange and parented to the turret, so it moves with it and is
    /// reused afterwards.
    /// </summary>
    RangeIndicator rangeIndicator = null;

    /// <summary>
    /// The radius shown comes from the first service present: booster range, then weapon attack
    /// range, then spawner tether range, else 0. A turret with both a booster and a weapon
    /// therefore shows the booster range.
    /// </summary>
    public void ShowRange()
    {
        if (rangeIndicator == null)
        {
            rangeIndicator = Instantiate(ObjectManager.instance.turretRangeIndicatorPrefab,
                    transform.position, Quaternion.identity) as RangeIndicator;
            rangeIndicator.transform.parent = transform;
        }
        rangeIndicator.Show(booster ? booster.range : weapon ? weapon.attackRange : spawner ? spawner.tetherRange : 0f);
    }
    /// <summary>
    /// Moves the turret to target. Any distance over 0.1 starts an animated flight that
    /// StatsLateUpdate plays out; anything closer snaps position and rotation at once. For a
    /// 16-unit move the height is max(2, sqrt 16) = 4 and the duration 4 / 4 = 1 second; for a
    /// 1-unit move the height is 2 and the duration 0.5 seconds.
    /// </summary>
    public void PickupTurret(Transform target)
    {
        if ((target.position - transform.position).magnitude > 0.1f)
        {
            pickingUp = true;
            if (!pickup3dSound)
            {
                pickup3dSound = Instantiate(ObjectManager.instance.pickup3dSound, transform.position, transform.rotation) as GameObject;
                pickup3dSound.transform.parent = transform;
            }
            else
            {
                pickup3dSound.SetActive(true);
                pickup3dSound.audio.Play();
            }
            pickupEndPoint = target;
            pickupStartPoint = transform.position;
            // Start values are captured here because StatsLateUpdate interpolates from these fixed
            // points and time, not from the turret's current position.
            pickupStartTime = NetworkManager.time;
            pickupStartRot = transform.rotation;
            pickupHeight = Mathf.Max(2f, Mathf.Sqrt((pickupEndPoint.position - pickupStartPoint).magnitude));
            pickupSpeed = pickupHeight / 4f;
        }
        else
        {
            transform.position = target.position;
            transform.rotation = target.rotation;
        }
    }
    public int GetSellValue()
    {
        return GetSellValue(false);
    }
    /// <summary>
    /// Works in whole gold units of 20 cost. For parentCost 0 and cost 100: 100 / 20 = 5, minus
    /// CeilToInt(0.5) = 1 gives 4, so the value is 80. For cost 250: 250 / 20 = 12, minus
    /// CeilToInt(1.2) = 2 gives 10, so 200. Integer division drops any remainder below 20.
    /// ignoreHealth is not read.
    /// </summary>
    public int GetSellValue(bool ignoreHealth)
    {
        int value = parentCost + cost;
        int nCost = (value / 20); // 20 units of cost == 1 unit of gold
        nCost = nCost - Mathf.CeilToInt(nCost * 0.1f); // 10% loss in value

        //20 cost is 1 gold, avoids most "2 gold" floating numbers
        value = nCost * 20;

        // During an upgrade the full upgrade price, already paid in StartUpgrade, is added back on
        // top of the reduced value.
        if (upgrading)
            value += upgrade.cost;
        return value;
    }
    /// <summary>
    /// Shows the sell value in gold units, so a value of 80 becomes "4". The string is cached to
    /// avoid building a new one on every GUI call.
    /// </summary>
    public string GetStrSellValue()
    {
        int normalVal = GetSellValue();
        if (lastStrSellVal != normalVal)
        {
            lastStrSellVal = normalVal;
            strSellValue = string.Empty + normalVal / 20;
        }
        return strSellValue;
    }
    /// <summary>
    /// Run by Startup's Invoke. The turret claims its assigned base only while the base reports no
    /// placedTransform. Turrets that control an agent start their idle animation here.
    /// </summary>
    public void CheckTurretBase()
    {
        if (turretBase != null && turretBase.placedTransform == null)
            turretBase.turret = this;

        if (controlAgent && animQueue)
            animQueue.Play("idle");
    }
    /// <summary>
    /// Boost effects are measured from the carrying player first, then the turret base, then the
    /// turret itself.
    /// </summary>
    public override Vector3 boostPosition
    {
        get
        {
            return playerMounted ? playerMounted.transform.position : turretBase ? turretBase.transform.position : transform.position;
        }
    }
    /// <summary>
    /// Resetting speakingTime together with stopping the clip keeps the base class from treating
    /// the turret as still talking.
    /// </summary>
    public void StopVoice()
    {
        speakingTime = 0f;
        voiceAudio.Stop();
    }
    /// <summary>
    /// This is how turret's warn Player when too many targets are around.
    /// </summary>
    void AlertManyEnemies()
    {
        if (voicePack == null)
            return;
        if (playerMounted)
            return;
        if (NetworkManager.timeScale < 0.1f)
            return;
        if (spiderMountTurret)
            return;
        if (voicePack.alertSounds.Length > 0 && voiceAudio)
        {
            // Rate limit: at most one alert per 300 seconds of network time. Counting nearby
            // colliders happens only after the time check, so the overlap search does not run on
            // every idle think.
            if (lastAlertSoundTime == 0f || NetworkManager.time > lastAlertSoundTime + minimumAlertDelay)
            {
                List<Collider> nearby = this.FindAllNearby(enemy, 15f);
                // Needs more than 10 enemy colliders within 15 units; exactly 10 stays silent.
                if (nearby.Count > 10)
                {
                    // Random pick: with 4 clips and Random.value 0.6, the index is FloorToInt(2.4)
                    // = 2.
                    voiceAudio.clip = voicePack.alertSounds[Mathf.FloorToInt(voicePack.alertSounds.Length * Random.value)];
                    voiceAudio.volume = defaultVoiceAudioVolume;
                    voiceAudio.minDistance = defaultVoiceAudioMinDistance;
                    voiceAudio.Play();
                    lastAlertSoundTime = NetworkManager.time;
                    // Speaking time is scaled by pitch, so a 2-second clip at pitch 0.5 counts as
                    // 4 seconds.
                    speakingTime = voiceAudio.clip.length / voiceAudio.pitch;
                }
            }
        }
    }
    /// <summary>
    /// Plays a repair voice line after the base class finishes the repair, at most once per 10
    /// seconds of network time.
    /// </summary>
    public override void FinishedRepair()
    {
        base.FinishedRepair();
        if (voicePack == null)
            return;
        if (NetworkManager.timeScale < 0.1f)
            return;
        if (spiderMountTurret)
            return;
        if (voicePack.repairSounds.Length > 0 && voiceAudio && voiceAudio.enabled && NetworkManager.time > lastRepairSoundTime + minimumRepairAlertDelay)
        {
            voiceAudio.clip = voicePack.repairSounds[Mathf.FloorToInt(voicePack.repairSounds.Length * Random.value)];
            voiceAudio.volume = defaultVoiceAudioVolume;
            voiceAudio.minDistance = defaultVoiceAudioMinDistance;
            voiceAudio.Play();
            speakingTime = voiceAudio.clip.length / voiceAudio.pitch;
            lastRepairSoundTime = NetworkManager.time;
        }
    }
    /// <summary>
    /// Last-played times start at -999 so the first sound of each kind passes its delay check at
    /// once. The delays are in seconds of NetworkManager.time.
    /// </summary>
    private float lastRepairSoundTime = -999f;
    private float lastAlertSoundTime = -999f;
    private float lastPickupSoundTime = -999f;
    private float lastPlaceSoundTime = -999f;
    private float minimumAlertDelay = 300f;
    private float minimumRepairAlertDelay = 10f;
    private float minimumPickupAlertDelay = 10f;
    /// <summary>
    /// Be sure to call this when a player picks up a turret.
    /// </summary>
    public void ReactToPickup()
    {
        if (playerDirectControl)
            playerDirectControl.ForceReleaseControl(this);
        if (health < 1f)
            SetHealth(1f);
        if (spiderMountTurret)
            return;
        if (NetworkManager.timeScale < 0.1f)
            return;

        if (voicePack == null)
            return;
        if (voicePack.pickupSounds.Length > 0 && voiceAudio && voiceAudio.enabled && NetworkManager.time > lastPickupSoundTime + minimumPickupAlertDelay)
        {
            voiceAudio.clip = voicePack.pickupSounds[Mathf.FloorToInt(voicePack.pickupSounds.Length * Random.value)];
            voiceAudio.Play();
            speakingTime = voiceAudio.clip.length / voiceAudio.pitch;
            lastPickupSoundTime = NetworkManager.time;
        }
    }
    /// <summary>
    /// The message reaches every component on this object that has an OnTurretPlaced method, before
    /// any voice checks. Placement lines share the 10-second pickup delay but keep their own
    /// last-played time.
    /// </summary>
    public void ReactToPlace()
    {
        SendMessage("OnTurretPlaced", SendMessageOptions.DontRequireReceiver);
        if (NetworkManager.timeScale < 0.1f)
            return;
        if (voicePack == null)
            return;
        if (voicePack.placementSounds.Length > 0 && voiceAudio && voiceAudio.enabled && NetworkManager.time > lastPlaceSoundTime + minimumPickupAlertDelay)
        {
            voiceAudio.clip = voicePack.placementSounds[Mathf.FloorToInt(voicePack.placementSounds.Length * Random.value)];
            voiceAudio.Play();
            speakingTime = voiceAudio.clip.length / voiceAudio.pitch;
            lastPlaceSoundTime = NetworkManager.time;
        }
    }
    /// <summary>
    /// Acts only if the weapon is attacking. The master also tells every other client to stop, and
    /// clients run the same method in RPCStopAttack without sending again, because their isMaster
    /// check fails.
    /// </summary>
    public void StopAttack()
    {
        if (weapon && weapon.isAttacking)
        {
            weapon.StopAttack();
            if (NetworkManager.connected && NetworkManager.isMaster)
                photonView.RPC("RPCStopAttack", PhotonTargets.Others);
        }
    }
    [RPC]
    private void RPCStopAttack()
    {
        if (weapon)
            StopAttack();
    }
    public Player playerDirectControl = null;

    /// <summary>
    /// Local player has tapped on this turret, it's parent region is in the player's faction, and it's not already being controlled.
    /// Locks the turret down in player mode, and starts intercepting player mouse input to point at target
    /// </summary>
    /// <returns>true if it can be controlled</returns>
    public bool DirectControl(Player p)
    {
        if (playerDirectControl == null &&!pickingUp && !isEnemy && !dead && weapon != null && !playerControlled && !playerMounted)
        {
            playerDirectControl = p;
            if (gimbal)
                gimbal.followMouse = true;
            if (NetworkManager.connected)
                photonView.RPC("RPCDirectControl", PhotonTargets.Others, p.photonView.viewID);

            Transform targetObject = transform;

            if (turretBase && turretBase.directControlPoint)
                targetObject = turretBase.directControlPoint;

            if (controlHighlight)
            {
                controlHighlight.Show(p);
                controlHighlight.transform.position = targetObject.position;
                controlHighlight.transform.parent = transform.parent;
            }
            else
            {
                controlHighlight = Instantiate(ObjectManager.instance.turretControlHighlight, targetObject.position, transform.rotation) as TurretControlHighlight;
                controlHighlight.transform.parent = transform.parent;
                controlHighlight.Show(p);
            }

            return true;
        }
        return false;
    }
    internal bool networkPlayerControlled = false;
    TurretControlHighlight controlHighlight = null;
    /// <summary>
    /// Remote mirror of DirectControl. It marks networkPlayerControlled, which makes AIUpdate stop
    /// thinking here and keeps StatsSerializeView from overwriting the gimbal. A highlight appears
    /// only if the turret base has a direct control point, and it is parented to that point.
    /// </summary>
    [RPC]
    public void RPCDirectControl(int viewID)
    {
        PhotonView v = PhotonView.Find(viewID);

        if (v == null)
            return;
        
        Player p = v.GetComponent<Player>();

        if (p != null)
        {
            playerDirectControl = p;
            networkPlayerControlled = true;

            if (turretBase && turretBase.directControlPoint)
            {
                Transform targetObject = turretBase.directControlPoint;

                if (controlHighlight)
                {
                    controlHighlight.Show(p);
                    controlHighlight.transform.position = targetObject.position;
                    controlHighlight.transform.parent = targetObject;
                }
                else
                {
                    controlHighlight = Instantiate(ObjectManager.instance.turretControlHighlight, targetObject.position, transform.rotation) as TurretControlHighlight;
                    controlHighlight.transform.position = targetObject.position;
                    controlHighlight.transform.parent = targetObject;
                    controlHighlight.Show(p);
                }
            }
        }
    }
    /// <summary>
    /// Set when this client sends an attack to the master. AIUpdateFrame clears it and sends
    /// NetworkClientRelease once the controlling player stops giving attack input.
    /// </summary>
    private bool networkClientLocked = false;
    /// <summary>
    /// Called on a turret when the player releases it. Tells the turret to go back to autonomous AI.
    /// </summary>
    public void ReleaseControl(Player p)
    {
        if (playerDirectControl == p)
        {
            playerDirectControl = null;

            if (commandTarget && commandTarget == target) // Command target is in range + line of sight, so switch back to it.
                Think(0);
            else
                Think(0.5f);

            if (weapon)
                weapon.AttackReleased();

            if (controlHighlight)
                controlHighlight.Hide();

            if (NetworkManager.connected)
                photonView.RPC("RPCReleaseControl", PhotonTargets.Others, p.photonView.viewID);
        }
    }
    /// <summary>
    /// Mirror of ReleaseControl on other clients. Nothing happens if the view id is unknown or
    /// names a different controller.
    /// </summary>
    [RPC]
    public void RPCReleaseControl(int viewID)
    {
        PhotonView v = PhotonView.Find(viewID);

        if (v == null)
            return;

        Player p = v.GetComponent<Player>();

        if (p != null)
        {
            if (p == playerDirectControl)
            {
                playerDirectControl = null;
                networkPlayerControlled = false;
                if (controlHighlight)
                    controlHighlight.Hide();
            }
        }
    }
    // Attack always, no matter what state we're in.
    public override void AIAlwaysUpdate()
    {
        // Reattachment, upgrade progress and carried-turret targeting all run only on the master;
        // clients learn the results through RPCs and the stats stream.
        if (!NetworkManager.isMaster)
        {
            return;
        }
        if (pickingUp)
            return;

        // Turrets don't attack if pickuped.
        if (!isEnemy && !spiderMountTurret)
        {
            if (turretBase && turretBase.turret == this)
            {
                // I AM ON A TURRET BASE
            }
            else if (playerMounted && playerMounted.currentTurret == this)
            {
                // I'M BEING CARRIED BY A PLAYER
            }
            else
            {
                // I'M NOT BEING CARRIED OR ON A BASE
                if (!selling && transform.parent)
                {
                    Transform cand = transform.parent;
                    TurretBase tCand = null;
                    Player pCand = null;
                    Shuttle sCand = null;
                    while (cand)
                    {
                        tCand = cand.GetComponent<TurretBase>();
                        if (tCand)
                            break;
                        pCand = cand.GetComponent<Player>();
                        if (pCand)
                            break;
                        sCand = cand.GetComponent<Shuttle>();
                        if (sCand)
                            break;
                        cand = cand.parent;
                    }
                    if (tCand)
                    {
                        if (tCand.turret != this && tCand.turret != null)
                        {
                            // TURRET BASE IS OCCUPIED
                        }
                        else
                            Drop(tCand);
                    }
                    else if (pCand && !spiderMountTurret)
                    {
                        if (pCand.currentTurret != this && pCand.currentTurret != null)
                        {
                            // PLAYER BASE IS OCCUPIED
                        }
                        else
                            pCand.Pickup(this);
                    }
                }
            }
        }

        // Continue
        base.AIAlwaysUpdate();

        // The bliss-boost marker set by ContinueUpgrade stays visible for 0.5 seconds after the
        // last boosted step.
        if (blissBoostedUpgrade)
        {
            boostUpgradeDisplayTime -= Time.deltaTime;
            if (boostUpgradeDisplayTime < 0f)
            {
                blissBoostedUpgrade = false;
                boostUpgradeDisplayTime = 0f;
            }
        }
        if (upgrading)
        {
            if (upgradeArm)
            {
                // Increment upgrade timer if arm successfully rewelded junction in place.
                if (!upgradeArm.retracted && NetworkManager.time > upgradeArm.extendedTime)
                    upgradeTimer += alwaysUpdateDelta * BlissManager.instance.GetBoostMultiplier(upgradeArm.transform.position, false);
                // Go to next level by creating the upgraded turret.
                if (upgradeTimer > timeToUpgrade)
                    DoUpgrade();
            }
        }

        if (upgrading)
        {
            // Stop all attacking while upgrading.
            if (weapon)
                weapon.StopAttack();
            // While upgrading, the rest of the update, including carried-turret targeting, is
            // skipped.
            return;
        }
        if (playerMounted && playerMounted.dead)
        {
            if (weapon)
                weapon.StopAttack();
            return;
        }
        // Master-side aiming for a carried turret whose aim is not coming from a remote player: a
        // command target in horizontal range wins; otherwise single-target weapons switch to the
        // closest enemy.
        if (playerMounted && weapon && !networkPlayerControlled)
        {
            if (playerMounted.dead)
            {
                StopAttack();
                return;
            }
            bool hitCommandTarget = false;
            if (commandTarget)
            {
                // COMMAND ATTACK i.e. Attack this target if in range, regardless of the player range's target closest-first priority.
                if (!commandTarget.gameObject.activeInHierarchy)
                    commandTarget = null;
                else
                {
                    // Height is dropped, so a target 3 up and 4 across measures 4, not 5.
                    Vector3 eye = (eyeTransform != null ? eyeTransform.position : transform.position);
                    Vector3 testPoint = commandTarget.bounds.center;
                    Vector3 fuckY = testPoint - eye;
                    fuckY.y = 0;
                    float dist = fuckY.magnitude;
                    if (dist <= weapon.attackRange)
                    {
                        if (playerMounted || dist >= weapon.minRange)
                        {
                            // SetTarget is only called when the collider changes, which avoids
                            // sending the same target RPC again each update.
                            if(targetCollider != commandTarget)
                                SetTarget(commandTarget);
                            if (gimbal)
                                gimbal.Target(commandTarget);
                            hitCommandTarget = true;
                        }
                    }
                }
            }

            if (!hitCommandTarget)
            {

                // Multi-attack weapons skip this search; they spread their shots in AIUpdate's
                // IDLE case.
                if (!weapon || !weapon.multiAttack)
                {
                    Collider potential;
                    if (needLineOfSight)
                        potential = FindClosestVisibleTarget(enemy, weapon.attackRange, 0f, eyeTransform == null ? transform.position : eyeTransform.position,
                            isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore);
                    else
                        potential = FindClosestTarget(enemy, weapon.attackRange, 0f);


                    if (potential)
                    {
                        // Targets are compared by rigidbody, so hitting a different collider on
                        // the same creature does not count as a new target.
                        Rigidbody rigidy = potential.rigidbody;
                        if (!rigidy)
                            rigidy = potential.attachedRigidbody;
                        if (rigidy.transform != target)
                        {
                            // Found new best target
                            if (debugThinking)
                                Debug.Log(name + " attacking closer target: " + potential + " of " + rigidy);
                            SetTarget(potential);
                            mode = Mode.TO_TURN;
                            if (gimbal)
                                gimbal.Target(potential);
                        }
                    }
                    else if (!target && !playerMounted.networkAttackingGround && playerMounted == Player.me && !Interaction.instance.attackGround)
                    {
                        // stop attacking when no target available.
                        StopAttack();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Syncs the upgrade state, the gimbal look target and the weapon state.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="info"></param>
    public override void StatsSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Generic stuff every player turret needs to send.
        if(stream.isWriting)
        {
            stream.SendNext(upgrading);
            stream.SendNext(upgradeTimer);
            if(gimbal)
                stream.SendNext(gimbal.lookTarget);
            else
                stream.SendNext(Vector3.zero);
        }
        else
        {
            bool upgrade = (bool)stream.ReceiveNext();
            // A client that asked for an upgrade keeps upgrading true whatever the master sends,
            // until RPCCancelUpgradeClient clears clientUpgrade.
            if (clientUpgrade)
            {
                upgrading = true;
            }
            else
            {
                upgrading = upgrade;
            }
            upgradeTimer = (float)stream.ReceiveNext();
            Vector3 look = (Vector3)stream.ReceiveNext();

            // The streamed look point is applied only when no player steers the gimbal, so mouse
            // aim is not pulled back each update.
            if (gimbal && !networkPlayerControlled && !playerMounted)
                gimbal.lookTarget = look;
        }

        if (weapon)
            weapon.WeaponSerializeView(stream, info);
    }
    private bool clientUpgrade = false;
    /// <summary>
    /// Only free-moving agents take network positions; turrets on a base, carried by a player, or
    /// immobile keep their local placement.
    /// </summary>
    public override void UpdatePositionFromNetwork()
    {
        if (agent && !immobile && !turretBase && !playerMounted)
            base.UpdatePositionFromNetwork();
    }
    // Move the turret along its pickup arc.
    public override void StatsLateUpdate()
    {
        // Plays the flight started by PickupTurret. Lerp clamps its fraction to 0..1, so the
        // turret rests on the end point once time passes. When selling, reaching the end or losing
        // the end point recycles the turret; otherwise a connect effect plays and a turret on a
        // base shows its range.
        if (pickingUp)
        {
            // fail case
            if (!pickupEndPoint)
            {
                pickingUp = false;
                if (pickup3dSound)
                    pickup3dSound.SetActive(false);
                if (selling)
                {
                    if (scaffolding)
                    {
                        RecycleManager.instance.Recycle(scaffolding.gameObject);
                        scaffolding = null;
                    }
                    RecycleManager.instance.Recycle(gameObject);
                }
                return;
            }

            // move turret to destination
            transform.position = Vector3.Lerp(pickupStartPoint, pickupEndPoint.position, (NetworkManager.time - pickupStartTime) / (pickupSpeed));
            transform.rotation = Quaternion.Lerp(pickupStartRot, pickupEndPoint.rotation, (NetworkManager.time - pickupStartTime) / (pickupSpeed));

            if (NetworkManager.time - pickupStartTime > (pickupSpeed))
            {
                pickingUp = false;
                if (pickup3dSound)
                    pickup3dSound.SetActive(false);
                if (selling)
                {
                    if (Shop.instance.purchaseSpawnEffect)
                        RecycleManager.instance.InstantiateGameObject(Shop.instance.purchaseSpawnEffect, transform.position, Quaternion.identity);
                    RecycleManager.instance.Recycle(gameObject, true);
                    if (scaffolding)
                    {
                        RecycleManager.instance.Recycle(scaffolding.gameObject);
                        scaffolding = null;
                    }
                }
                else
                {
                    if (turretBase != null)
                        ShowRange();
                    RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.turretConnectEffect, transform.position, Quaternion.identity);
                }
            }
            else
            {
                // A half sine over the flight lifts the turret off the line: with duration 0.5, at
                // 0.25 seconds sin(PI/2) = 1 gives the full height, and it falls back to 0 at the
                // end. The lift is added after the Lerp, so it does not build up across frames.
                float pickupEase = Mathf.Sin((NetworkManager.time - pickupStartTime) * Mathf.PI / (pickupSpeed));
                transform.position = transform.position + pickupHeight * Vector3.up * pickupEase;
            }
        }
    }
    // UPDATE, 12hz
    public override void AIUpdateFrame()
    {
        // Clears arms whose objects were switched off, updates range flags and the interactable
        // list for the local player, then handles firing when this client's player carries or
        // directly controls the turret.
        if(playerMounted && playerMounted.dead)
        {
            if (weapon)
                weapon.StopAttack();
            return;
        }
        // Release arms that have been deactivated.
        if (upgradeArm && !upgradeArm.gameObject.activeInHierarchy)
            upgradeArm = null;
        if (repairArm && !repairArm.gameObject.activeInHierarchy)
            repairArm = null;

        if (pickingUp)
            return;
        inInteractionRange = Interaction.instance && Interaction.instance.CanInteract(transform, false); // for faking mouse highlight
        if (!isEnemy && !selling)
        {
            // Distances are measured from the local player's arm, not the player's body.
            inRepairRange = Player.me.enabled && (Player.me.armPosition.position - transform.position).magnitude <= Interaction.instance.repairDistance;

            // Declares this instance to the Player for inclusion as a possible mouse target to interact with.
            if (!cannotPickup && !playerMounted)
            {
                // Hovering over either the turret or its base counts as hovering over the turret.
                bool bisMouse = Interaction.instance.mouseOverTarget == rigidbody ||
                    (turretBase && Interaction.instance.mouseOverTarget == turretBase.rigidbody);
                if (bisMouse)
                    CustomCursor.instance.Interact(inInteractionRange);

                // To Player
                Interaction.instance.AddInteractable(this);
            }

            bool canInteract = Player.me.enabled && (Player.me.armPosition.position - transform.position).magnitude <= Interaction.instance.UIInteractDistance;

            // Get arms to upgrade or repair.
            if (canInteract && upgrading && !upgradeArm)
            {
                upgradeArm = Player.me.Upgrading(this);
            }
            else if (canInteract && !repairArm && health < maxHealth)
            {
                repairArm = Player.me.Repairing(this);
            }
        }

        if (gimbal)
            gimbal.instantTurn = false;

        // Local control applies when the carrier or direct controller is this client's own player,
        // or when not connected.
        if (!upgrading && ((playerMounted && (!NetworkManager.connected || playerMounted.photonView.isMine)) || (playerDirectControl && (!NetworkManager.connected || playerDirectControl.photonView.isMine))))
        {
            // I am moved by player, control my turret.
            if (Interaction.instance.attackGround)
            {
                if (Interaction.instance.attackGroundDown)
                {
                    target = null;
                    targetCollider = null;
                    commandTarget = null;
                }

                mode = Mode.IDLE;
                Think(0.5f);

                if (gimbal)
                {
                    gimbal.instantTurn = true;
                }

                if (weapon)
                {
                    if (gimbal)
                        gimbal.Target(null);
                    if (gimbal)
                        gimbal.followMouse = true;

                    // Attack straight forward.
                    if (weapon.CanAttack(true))
                    {
                        if (NetworkManager.isMaster)
                        {
                            weapon.WeaponAttack(Interaction.instance.targetHit.point, Interaction.instance.targetCollider, true);
                            if (NetworkManager.connected)
                                DoNetworkMasterAttack(Interaction.instance.targetHit.point, Interaction.instance.targetCollider);
                        }
                        else
                        {
                            DoNetworkClientAttack(Interaction.instance.targetHit.point, Interaction.instance.targetCollider);
                        }
                        Highlight.instance.Attack(Interaction.instance.targetHit.point);
                    }
                    else if (Interaction.instance.attackGroundDown)
                        Highlight.instance.Action(Interaction.instance.targetHit.point);
                }
                // Monster controllers and spawners are sent to the clicked ground point instead,
                // unless the same press is a command attack.
                if (monsterController || spawner)
                {
                    // Redirect monsters.
                    if (Interaction.instance.attackGroundDown && !Interaction.instance.commandAttackDown)
                    {
                        Highlight.instance.Action(Interaction.instance.targetHit.point);
                        CommandAttack(null, Interaction.instance.targetHit.point);
                    }
                }
            }
            else if (commandTarget)
            {
                // With a command target and no ground attack, the turret fires straight at the
                // target's bounds center whenever the weapon allows it.
                if (gimbal)
                    gimbal.instantTurn = true;
                if (weapon && weapon.CanAttack(true))
                {
                    if (NetworkManager.isMaster)
                    {
                        weapon.WeaponAttack(commandTarget.bounds.center, commandTarget, true);
                        if (NetworkManager.connected)
                            DoNetworkMasterAttack(commandTarget.bounds.center, commandTarget);
                    }
                    else
                    {
                        DoNetworkClientAttack(commandTarget.bounds.center, commandTarget);
                    }
                }
            }
            else
            {
                // No attack input: the gimbal stops following the mouse, and a client that had
                // locked the turret tells the master it is released.
                if (gimbal && mode != Mode.IDLE)
                    gimbal.instantTurn = true;
                if (gimbal && gimbal.followMouse)
                    gimbal.followMouse = false;
                if (networkClientLocked)
                {
                    networkClientLocked = false;
                    NetworkClientRelease();
                    StopAttack();
                }
            }
        }
        else
        {
            // Control passed elsewhere: a non-master client that still had mouse-follow on also
            // releases the turret on the master and stops firing.
            if (gimbal && gimbal.followMouse)
            {
                gimbal.followMouse = false;
                if (!NetworkManager.isMaster && NetworkManager.connected)
                {
                    NetworkClientRelease();
                    StopAttack();
                }
            }
        }
    }
    /// <summary>
    /// The target travels as the owning PhotonView id plus the collider's index inside its Stats,
    /// so receivers can find the same collider. Without a target these are 0 and -1.
    /// </summary>
    public void DoNetworkMasterAttack(Vector3 pos, Collider c)
    {
        if (!weapon)
            return;
        PhotonView pv = null;
        int index = -1;
        if (c)
        {
            Rigidbody r = c.rigidbody;
            if (!r)
                r = c.attachedRigidbody;
            if (r)
            {
                pv = r.GetComponent<PhotonView>();
                Stats st = r.GetComponent<Stats>();
                if (st)
                    index = (st.GetColliderIndex(c));
            }
        }
        photonView.RPC("RPCWeaponAttack", PhotonTargets.Others, pos, pv ? pv.viewID : 0, index, weapon.fastFireModifier, false);
    }
    /// <summary>
    /// The client predicts the shot: it aims and snaps its own gimbal and fires locally, then locks
    /// the turret and asks the master to fire for real.
    /// </summary>
    public void DoNetworkClientAttack(Vector3 pos, Collider c)
    {
        if (!weapon)
            return;
        PhotonView pv = null;
        int index = -1;
        if (c)
        {
            Rigidbody r = c.rigidbody;
            if (!r)
                r = c.attachedRigidbody;
            if (r)
            {
                pv = r.GetComponent<PhotonView>();
                Stats st = r.GetComponent<Stats>();
                if (st)
                    index = (st.GetColliderIndex(c));
            }

            if (weapon.gimbal)
                weapon.gimbal.Target(c);
        }
        if (weapon.gimbal)
            weapon.gimbal.SnapTo(pos); // local snap
        weapon.NetworkClientWeaponAttack(pos, pv ? pv.viewID : 0, index);
        networkClientLocked = true;
        photonView.RPC("RPCNetworkWeaponAttack", PhotonTargets.MasterClient, pos, pv ? pv.viewID : 0, index);
    }
    public void NetworkClientRelease()
    {
        photonView.RPC("RPCNetworkClientRelease", PhotonTargets.MasterClient);
    }
    /// <summary>
    /// Lets the master's AI resume on this turret by clearing the flag set in
    /// RPCNetworkWeaponAttack.
    /// </summary>
    [RPC]
    public void RPCNetworkClientRelease()
    {
        networkPlayerControlled = false;
    }
    /// <summary>
    /// Runs on the master for a client's shot. It rebuilds the collider from view id and index,
    /// marks the turret as network-controlled so AIUpdate stops choosing targets, fires, and
    /// rebroadcasts with notOwner true.
    /// </summary>
    [RPC]
    public void RPCNetworkWeaponAttack(Vector3 pos, int id, int index)
    {
        Collider c = null;

        PhotonView pv = PhotonView.Find(id);
        if (pv && index != -1)
        {
            Stats s = pv.GetComponent<Stats>();
            if (s)
                c = s.GetCollider(index);
        }
        if (weapon.gimbal)
        {
            weapon.gimbal.NetworkLook(pos);
            if (c)
                weapon.gimbal.Target(c);
        }
        networkPlayerControlled = true;
        weapon.WeaponAttack(pos, c, true);
        photonView.RPC("RPCWeaponAttack", PhotonTargets.Others, pos, id, index, weapon.fastFireModifier, true);
    }
    [RPC]
    void RPCWeaponAttack(Vector3 pos, int viewID, int index, float fastFire, bool notOwner)
    {
        // With notOwner set, the carrier who already predicted this shot locally skips it so it is
        // not fired twice.
        if (notOwner && playerMounted && playerMounted.photonView.isMine)
            return;
        if (weapon)
        {
            if (weapon.gimbal)
                weapon.gimbal.NetworkLook(pos);
            weapon.NetworkWeaponAttack(pos, viewID, index, fastFire);
        }
    }
    /// <summary>
    /// Receives the spread of a multi-attack volley: matching arrays of hit points, view ids and
    /// collider indices, one entry per shot.
    /// </summary>
    [RPC]
    void RPCWeaponMultiAttack(Vector3[] positions, int[] ids, int[] colliderIndices)
    {
        if (weapon)
            weapon.NetworkWeaponMultiAttack(positions, ids, colliderIndices);
    }

    /// <summary>
    /// The attacker chosen when the turret is hit. It is kept until it leaves range, loses sight or
    /// its object is deactivated, and blocks later revenge choices while set.
    /// </summary>
    Collider revengeTarget = null;
    /// <summary>
    /// Does AI query if this is attacked. 
    /// </summary>
    /// <param name="_attacker"></param>
    /// <param name="amount"></param>
    public override void IAmBeingAttackedBy(Transform _attacker, float amount)
    {
        if (!revengeTarget)
        {
            if (!commandTarget || targetCollider != commandTarget)
            {
                if (debugThinking)
                    Debug.Log(name + " taking revenge on " + _attacker);
                // Turret is bored and desires to have something to attack right now.
                AttackTransform(_attacker);
                revengeTarget = targetCollider;
                if (gimbal)
                    gimbal.Target(targetCollider);
                if (!weapon || !weapon.multiAttack)
                    mode = Mode.TO_TURN;
                Think(0f);
            }
        }
    }
    /// <summary>
    /// Think 6hz.
    /// </summary>
    public override void AIUpdate()
    {
        if (pickingUp)
            return;
        if (upgrading)
            return;
        if (playerMounted && playerMounted.dead)
            return;

        // Continue.
        base.AIUpdate();
        if (debugThinking)
            Debug.Log(name + " AIUpdate " + mode);

        // Clear dead/inactive critter trash.
        if (revengeTarget && !revengeTarget.gameObject.activeInHierarchy) revengeTarget = null;
        if (commandTarget && !commandTarget.gameObject.activeInHierarchy) commandTarget = null;

        // Enable or disable turret services.
        if (booster)
        {
            // Carried boosters check from the player's position; others fall back to their own
            // default.
            if (playerMounted)
                booster.checkTransform = playerMounted.transform;
            else
                booster.checkTransform = null;
            booster.Enable();
        }
        if (targetCollider == null)
            target = null;

        if (!NetworkManager.isMaster)
            return;

        if (networkPlayerControlled)
            return;

        if (spawner) spawner.Enable();
        // A carried portal is turned off; a placed one is turned on.
        if (portal)
        {
            if (playerMounted != null)
                portal.Disable();
            else
                portal.Enable();
        }

        if (playerControlled || playerMounted || playerDirectControl)
        {
            if (Interaction.instance.attackGround)
                return;// Player controller override.
        }

        // Target my chosen command target if within range. This is combined AI + player commanded turret attacks.
        if (commandTarget && commandTarget != target && weapon)
        {
            Vector3 eye = (eyeTransform != null ? eyeTransform.position : transform.position);
            Vector3 testPoint = commandTarget.bounds.center;
            float dist = (testPoint - eye).magnitude;
            if (dist <= weapon.attackRange)
            {
                if (playerMounted || dist >= weapon.minRange)
                {
                    if (!needLineOfSight || HasLineOfSight(eye, testPoint - eye, commandTarget.attachedRigidbody, weapon.attackRange,
                        isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore))
                    {
                        SetTarget(commandTarget);
                        if (gimbal)
                            gimbal.Target(commandTarget);
                        if (debugThinking)
                            Debug.Log(name + " attacking command target");
                    }
                }
            }
        }

        // Not following mouse on these think frames, turn off gimbal.
        if (gimbal)
            gimbal.followMouse = false;

        // What to do on turn to target
        switch (mode)
        {
            case Mode.TO_TURN:
                // Turn to target
                mode = Mode.TURNING;
                break;
            case Mode.IDLE:
                // I'm idle, find a target if possible.
                StopAttack();

                if (weapon)
                {
                    AlertManyEnemies();

                    // Multi-attack weapons spread shots each ready cycle instead of tracking one
                    // target. They check the command target, then the revenge target; each one
                    // that is in range and in sight takes a full volley.
                    if (weapon.multiAttack)
                    {
                        if (weapon.TimeToNextAttack() <= 0f)
                        {
                            Think(0.5f);
                            bool hit = false;

                            foreach (Collider c in new Collider[] { commandTarget, revengeTarget })
                            {
                                if (c)
                                {
                                    Vector3 eye = (eyeTransform != null ? eyeTransform.position : transform.position);
                                    Vector3 testPoint = c.bounds.center;
                                    Vector3 fuckY = testPoint - eye;
                                    fuckY.y = 0;
                                    float dist = fuckY.magnitude;
                                    if (dist <= weapon.attackRange)
                                    {
                                        if (playerMounted || dist >= weapon.minRange)
                                        {
                                            if (needLineOfSight)
                                            {
                                                if (!HasLineOfSight(eye, testPoint - eye, c.attachedRigidbody, weapon.attackRange,
                                                    isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore))
                                                    continue;
                                            }
                                            // Trigger colliders are left out so shots land only on
                                            // solid parts.
                                            Collider[] cols = c.attachedRigidbody.GetComponentsInChildren<Collider>();
                                            List<Collider> truecolliders = new List<Collider>();

                                            for (int i = 0; i < cols.Length; i++)
                                                if (!cols[i].isTrigger)
                                                    truecolliders.Add(cols[i]);

                                            if (truecolliders.Count > 0)
                                            {
                                                Vector3[] positions = new Vector3[weapon.shotsPerAttack];
                                                Collider[] hits = new Collider[weapon.shotsPerAttack];
                                                int[] ids = new int[weapon.shotsPerAttack];
                                                int[] indices = new int[weapon.shotsPerAttack];
                                                Rigidbody rigidy = c.attachedRigidbody;
                                                Stats stats = null;
                                                if (rigidy)
                                                    stats = rigidy.GetComponent<Stats>();

                                                // Shots cycle through the solid colliders from a
                                                // random start: with 3 colliders, start 1 and 4
                                                // shots, the colliders used are 1, 2, 0, 1.
                                                int randIndex = Mathf.FloorToInt(Random.value * truecolliders.Count);

                                                for (int i = 0; i < weapon.shotsPerAttack; i++)
                                                {
                                                    hits[i] = truecolliders[(i + randIndex) % truecolliders.Count];
                                                    positions[i] = hits[i].bounds.center;

                                                    // View ids and indices are filled only when
                                                    // connected; otherwise the arrays stay 0 and are not
                                                    // sent.
                                                    if (NetworkManager.connected && stats != null && stats.photonView != null)
                                                    {
                                                        ids[i] = stats.photonView.viewID;
                                                        indices[i] = stats.GetColliderIndex(hits[i]);
                                                    }
                                                }
                                                weapon.WeaponMultiAttack(positions, hits);

                                                if (NetworkManager.connected)
                                                    photonView.RPC("RPCWeaponMultiAttack", PhotonTargets.Others, positions, ids, indices);

                                                hit = true;

                                                Think(weapon.TimeToNextAttack());
                                            }
                                        }
                                    }
                                }
                            }
                            // With no commanded or revenge volley, the shots spread over random
                            // nearby enemies, or over low-priority targets if none are near.
                            if (!hit)
                            {
                                List<Collider> targets = this.FindAllNearby(enemy, weapon.attackRange);

                                if (targets.Count == 0)
                                    targets = this.FindAllNearby(lowPriority, weapon.attackRange);

                                if (targets.Count > 0)
                                {
                                    Vector3[] positions = new Vector3[weapon.shotsPerAttack];
                                    Collider[] hits = new Collider[weapon.shotsPerAttack];
                                    int[] ids = new int[weapon.shotsPerAttack];
                                    int[] indices = new int[weapon.shotsPerAttack];
                                    // Each target is used once before any repeats: with 2 targets
                                    // and 4 shots, shots 0 and 1 take both, then shots 2 and 3
                                    // reuse hits[0] and hits[1].
                                    int lastGood = 0;

                                    for (int i = 0; i < weapon.shotsPerAttack; i++)
                                    {
                                        if (targets.Count > 0)
                                        {
                                            hits[i] = targets[Mathf.FloorToInt(targets.Count * Random.value)];
                                            targets.Remove(hits[i]);
                                            lastGood = i + 1;
                                        }
                                        else
                                            hits[i] = hits[i % lastGood];
                                        positions[i] = hits[i].bounds.center;
                                        if (NetworkManager.connected)
                                        {
                                            Rigidbody rigidy = hits[i].rigidbody;
                                            if (!rigidy)
                                                rigidy = hits[i].attachedRigidbody;
                                            if (rigidy)
                                            {
                                                Stats stats = rigidy.GetComponent<Stats>();
                                                if (stats && stats.photonView)
                                                {
                                                    ids[i] = stats.photonView.viewID;
                                                    indices[i] = stats.GetColliderIndex(hits[i]);
                                                }
                                            }
                                        }
                                    }
                                    weapon.WeaponMultiAttack(positions, hits);

                                    if (NetworkManager.connected)
                                        photonView.RPC("RPCWeaponMultiAttack", PhotonTargets.Others, positions, ids, indices);

                                    Think(weapon.TimeToNextAttack());
                                }
                            }
                        }
                        else
                            Think(Mathf.Min(1f, weapon.TimeToNextAttack()));
                        break;
                    }
                    // Single-target weapons: the command target is checked first. The revenge
                    // target is checked after it, so a valid revenge target replaces it, and a
                    // revenge target that fails range, minimum range or sight is forgotten.
                    if (!target)
                    {
                        // Command attack gets priority.
                        if (commandTarget)
                        {
                            Vector3 eye = (eyeTransform != null ? eyeTransform.position : transform.position);
                            Vector3 testPoint = commandTarget.bounds.center;
                            float dist = (testPoint - eye).magnitude;
                            if (dist <= weapon.attackRange)
                            {
                                if (playerMounted || dist >= weapon.minRange)
                                {
                                    if (!needLineOfSight || HasLineOfSight(eye, testPoint - eye, commandTarget.attachedRigidbody, weapon.attackRange,
                                        isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore))
                                    {
                                        SetTarget(commandTarget);
                                        if (debugThinking)
                                            Debug.Log(name + " attacking command target");
                                    }
                                }
                            }
                        }
                        if (revengeTarget)
                        {
                            Vector3 eye = (eyeTransform != null ? eyeTransform.position : transform.position);
                            Vector3 testPoint = revengeTarget.bounds.center;
                            float dist = (testPoint - eye).magnitude;
                            if (dist <= weapon.attackRange)
                            {
                                if (playerMounted || dist >= weapon.minRange)
                                {
                                    if (!needLineOfSight || HasLineOfSight(eye, testPoint - eye, revengeTarget.attachedRigidbody, weapon.attackRange,
                                        isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore))
                                    {
                                        SetTarget(revengeTarget);
                                        if (debugThinking)
                                            Debug.Log(name + " attacking revenge target");
                                    }
                                    else
                                        revengeTarget = null;
                                }
                                else
                                    revengeTarget = null;
                            }
                            else
                                revengeTarget = null;
                        }
                        // Closest-target search, with the minimum range dropped to 0 while
                        // carried. The low-priority layers are searched only if the enemy layers
                        // give nothing.
                        if (!target)
                        {
                            // Look around and find closest enemy
                            if (needLineOfSight)
                                SetTarget(FindClosestVisibleTarget(enemy, weapon.attackRange, playerMounted ? 0f : weapon.minRange,
                                    eyeTransform == null ? transform.position : eyeTransform.position,
                                    isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore));
                            else
                                SetTarget(FindClosestTarget(enemy, weapon.attackRange, playerMounted ? 0f : weapon.minRange));
                            if (!target)
                            {
                                if (needLineOfSight)
                                    SetTarget(FindClosestVisibleTarget(lowPriority, weapon.attackRange, playerMounted ? 0f : weapon.minRange,
                                        eyeTransform == null ? transform.position : eyeTransform.position,
                                        isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore));
                                else
                                    SetTarget(FindClosestTarget(lowPriority, weapon.attackRange, playerMounted ? 0f : weapon.minRange));
                            }
                            if (debugThinking)
                                Debug.Log(name + " looking for target, got: " + target);
                        }
                    }
                }
                // With no target the turret rethinks after 1 second. A carried turret, or one with
                // idle targeting off, disables its gimbal; otherwise the gimbal looks at a random
                // point 2 units around it, with up to 0.5 up or down, at most once per 2 seconds.
                if (!target)
                {
                    // Found nothing, wait a bit before looking again.
                    Think(1f);

                    if (gimbal)
                    {
                        if (playerMounted || !idleTargetting)
                        {
                            gimbal.enabled = false;
                        }
                        else if (NetworkManager.time - lastIdleChange > 2.0f)
                        {
                            if (debugThinking)
                                Debug.Log(name + " look around idly");
                            lastIdleChange = NetworkManager.time;
                            gimbal.instantTurn = false;
                            gimbal.Target(null);
                            gimbal.LookAt(transform.position + (2f * McTools.OnUnitCircle()) + (Vector3.up * (Random.value - 0.5f)));
                        }
                    }
                }
                else
                {
                    // Found something, look at target.
                    if (gimbal)
                        gimbal.Target(targetCollider);
                    if (debugThinking)
                        Debug.Log(name + " turning to target");
                    mode = Mode.TURNING;
                }
                break;
            // Checks the target each think: gone, beyond attack range or inside minimum range
            // returns to IDLE. Firing starts only when the gimbal's remaining pan is under the
            // smaller of the weapon's attack angle and fireAngleThreshold; with defaults that
            // means within 2 degrees.
            case Mode.TURNING:
                if (gimbal)
                    gimbal.instantTurn = playerMounted != null;
                lastMoveTime = NetworkManager.time;
                lastIdleChange = NetworkManager.time;
                // what if my target is no good?
                if (!target || !weapon)
                {
                    StopAttack();
                    mode = Mode.IDLE;
                }
                else if ((targetCollider.bounds.center - (eyeTransform != null ? eyeTransform.position : transform.position)).magnitude > weapon.attackRange)
                {
                    if (debugThinking)
                        Debug.Log(name + " out of range");
                    target = null;
                    mode = Mode.IDLE;
                    StopAttack();
                }
                else if ((targetCollider.bounds.center - (eyeTransform != null ? eyeTransform.position : transform.position)).magnitude < weapon.minRange && !playerMounted)
                {
                    if (debugThinking)
                        Debug.Log(name + " inside min range");
                    target = null;
                    mode = Mode.IDLE;
                    StopAttack();
                }
                else if (!gimbal || gimbal.panDistance < Mathf.Min(weapon.attackAngle, fireAngleThreshold))
                {
                    if (debugThinking)
                        Debug.Log(name + " in angle - attacking");
                    mode = Mode.TO_ATTACK;
                    lastIdleChange = NetworkManager.time;
                    AttackAction();
                }
                else
                {
                    if (debugThinking)
                        Debug.Log(name + " not in angle - stopping attack");
                    StopAttack();
                }
                break;
            // Firing continues through AttackAction, which switches the mode to ATTACK_TARGET; a
            // lost target returns the machine to IDLE.
            case Mode.TO_ATTACK:
                if (gimbal)
                    gimbal.instantTurn = playerMounted != null;
                lastIdleChange = NetworkManager.time;
                if (!target)
                {
                    mode = Mode.IDLE;
                }
                else
                {
                    AttackAction();
                }
                break;
            case Mode.ATTACK_TARGET:
                if (gimbal)
                    gimbal.instantTurn = playerMounted != null;
                lastIdleChange = NetworkManager.time;
                AttackAction();
                break;
        }
    }
    /// <summary>
    /// Clicking a friendly, uncarried, pickable turret within reach gives it to the local player
    /// and locks interaction so the same click is not handled again.
    /// </summary>
    public override void XOnMouseUp()
    {
        base.XOnMouseUp();

        if (Interaction.instance.CanInteract(transform, false) && !isEnemy && !playerMounted && !cannotPickup)
        {
            // Pick up the turret on click.
            Player.me.Pickup(this);
            Interaction.instance.interactLock = true;
        }
    }
    /// <summary>
    /// Send this command to have the Turret attack the collider/position while trying to attack.
    /// </summary>
    public void CommandAttack(Collider c, Vector3 pos)
    {
        if (upgrading)
            return;
        if (playerMounted && playerMounted.dead)
            return;
        if (c)
        {
            SetTarget(c);
            commandTarget = c;
            if (gimbal)
                gimbal.Target(c);
            if (spawner)
                spawner.Target(c.bounds.center, c);
            if (portal)
                portal.Target(c.bounds.center);
            if (monsterController)
                monsterController.Target(pos, c);
            if (!weapon || !weapon.multiAttack)
                mode = Mode.TO_TURN;
            if (playerMounted && weapon)
            {
                mode = Mode.ATTACK_TARGET;

                if (gimbal)
                    gimbal.instantTurn =playerMounted != null;
                lastIdleChange = NetworkManager.time;
                AttackAction(true);
            }
            else
                Think(0);
            lastCommandTime = NetworkManager.time;
        }
        else
        {
            commandTarget = null;
            if (spawner)
                spawner.Target(pos, c);
            if (portal)
                portal.Target(pos);
            if (monsterController)
                monsterController.Target(pos, c);
        }
    }
    /// <summary>
    /// Non-requested normal attack.
    /// </summary>
    /// <remarks>
    /// Basically an interior state to the AI in the middle of it's thinking.
    /// </remarks>
    void AttackAction()
    {
        AttackAction(false);
    }
    /// <summary>
    /// Attack the current target; forced attacks ignore cooldown and keep the target when out of range or sight.
    /// </summary>
    /// <param name="force"></param>
    void AttackAction(bool force)
    {
        if (target == null)
        {
            mode = Mode.IDLE;
            StopAttack();
        }
        else
        {
            // Current target instance is ded.
            Stats s = target.GetComponent<Stats>();
            if (s != null)
            {
                if (s.dead || (s.invulnerable && targetCollider != commandTarget))
                {
                    ExcludeTarget(target);
                    target = null;
                    mode = Mode.IDLE;
                    StopAttack();
                    return;
                }
            }
            // The limit is twice the attack delay but at least 3 seconds: with attackDelay 1, 3
            // seconds since the later of lastMoveTime and the weapon's last hit.
            if (mode == Mode.ATTACK_TARGET && !playerControlled && !force && NetworkManager.time - Mathf.Max(lastMoveTime, weapon.lastHitTime) > Mathf.Max(weapon.attackDelay * 2f, 3f))
            {
                // We've been shooting at this target for several seconds and have not had a chance to look around for nearer targets.
                ExcludeTarget(target);
                Collider potential;
                if (needLineOfSight)
                    potential = FindClosestVisibleTarget(enemy, weapon.attackRange, eyeTransform == null ? transform.position : eyeTransform.position,
                        isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore);
                else
                    potential = FindClosestTarget(enemy, weapon.attackRange);
                if (potential)
                {
                    if (debugThinking)
                        Debug.Log(name + " found a better target " + potential);
                    SetTarget(potential);
                    if (gimbal)
                        gimbal.Target(potential);
                    StopAttack();
                    mode = Mode.TURNING;
                        
                    return;
                }
            }

            mode = Mode.ATTACK_TARGET;

            // Cooldown and attack timing checks.
            float panDistance = 0f;
            if (gimbal)
                panDistance = gimbal.panDistance;


            // Find if the exterior point of the collider is in range and sight.
            Vector3 eye = (eyeTransform != null ? eyeTransform.position : transform.position);
            // Aiming at the point of the bounds nearest the eye, rather than the center, lets
            // large targets be hit at their near edge.
            Vector3 bulletEnd = targetCollider.ClosestPointOnBounds(eye);
            Vector3 testPoint = targetCollider.bounds.center;
            Vector3 fuckY = testPoint - eye;
            fuckY.y = 0;

            // The pan window is symmetric: with attackAngle 30, any pan between 30 and 330 degrees
            // drops the target, even when forced.
            if (panDistance > weapon.attackAngle && panDistance < 360f - weapon.attackAngle)
            {
                if (debugThinking)
                    Debug.Log(name + " cannot hit the target, angle");
                StopAttack();
                SetTarget(null);
                mode = Mode.IDLE;
                return;
            }
            else if (fuckY.magnitude > weapon.attackRange || (!playerMounted && fuckY.magnitude < weapon.minRange))
            {
                if (debugThinking)
                    Debug.Log(name + " cannot hit target, bad range");
                if (!force)
                {
                    StopAttack();
                    SetTarget(null);
                    mode = Mode.IDLE;
                }
                return;
            }
            else if (needLineOfSight &&
                (!HasLineOfSight(eye, bulletEnd - eye, target.rigidbody, weapon.attackRange, 
                    isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore, enemy) &&
                !HasLineOfSight(eye, testPoint - eye, target.rigidbody, weapon.attackRange, 
                    isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore, enemy)))
            {
                if (debugThinking)
                    Debug.Log(name + " cannot hit target, no LOS");
                if (!force)
                {
                    StopAttack();
                    SetTarget(null);
                    mode = Mode.IDLE;
                }
                return;
            }

            // Finally attack target.
            if (weapon.CanAttack(force))
            {
                if(debugThinking)
                    Debug.Log(name + " attacking");
                weapon.WeaponAttack(bulletEnd, targetCollider, force);
                if (NetworkManager.connected)
                {
                    // When the target has no PhotonView, zeros are sent, so receivers cannot name
                    // a specific collider.
                    int id = 0;
                    int index = 0;
                    if (s != null && s.photonView)
                    {
                        id = s.photonView.viewID;
                        index = s.GetColliderIndex(targetCollider);
                    }
                    photonView.RPC("RPCWeaponAttack", PhotonTargets.Others, bulletEnd, id, index, weapon.fastFireModifier, false);
                }
                // Either way the next think is timed to the moment the weapon can fire again.
                Think(weapon.TimeToNextAttack());
            }
            else
            {
                if (debugThinking)
                    Debug.Log(name + " waitiing for attack");
                Think(weapon.TimeToNextAttack());
            }
        }
    }
    public override void GUIStuff()
    {
        base.GUIStuff();
    }
    /// <summary>
    /// Can this be upgraded? Is it unlocked?
    /// </summary>
    public bool CanUpgrade()
    {
        if (upgrade != null)
        {
            if (ResearchResourceManager.instance.IsResearched(upgrade.researchName))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Can this be upgraded to it's alternate? Is it unlocked?
    /// </summary>
    public bool CanUpgradeAlternate()
    {
        if (upgradeAlternate != null)
        {
            if (ResearchResourceManager.instance.IsResearched(upgradeAlternate.researchName))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Start upgrading, no cost modifications.
    /// </summary>
    public void StartUpgrade()
    {
        StartUpgrade(1f);
    }
    /// <summary>
    /// Sets the target and, on the master client, sends it to the other clients.
    /// </summary>
    /// <param name="_col"></param>
    public override void SetTarget(Collider _col)
    {
        base.SetTarget(_col);
        if (NetworkManager.isMaster && NetworkManager.connected)
        {
            int viewID = 0;
            int index = -1;

            if (target)
            {
                Stats s = target.GetComponent<Stats>();
                if (s && s.photonView)
                {
                    viewID = s.photonView.viewID;
                    index = s.GetColliderIndex(_col);
                }
            }

            photonView.RPC("RPCSetTarget", PhotonTargets.Others, viewID, index);
        }
    }
    /// <summary>
    /// Receives the master client's target selection.
    /// </summary>
    /// <param name="viewID"></param>
    /// <param name="index"></param>
    [RPC]
    public void RPCSetTarget(int viewID, int index)
    {
        PhotonView pv = PhotonView.Find(viewID);
        if (pv)
        {
            Stats st = pv.GetComponent<Stats>();
            if (st)
            {
                Collider c = st.GetCollider(index);
                SetTarget(c);
                if (gimbal)
                    gimbal.Target(c);
                return;
            }
        }
        SetTarget(null);
        if (gimbal)
            gimbal.Target(null);
    }
    /// <summary>
    /// Starts upgrading this turret.
    /// </summary>
    /// <remarks>
    /// Clients ask the master client; the master client pays the gold and builds the scaffold.
    /// </remarks>
    public void StartUpgrade(float costModifier)
    {
        if (booster) booster.Disable();
        if (spawner) spawner.isSpawning = false;
        if (fruitCollectionPoint) fruitCollectionPoint.enabled = false;

        if (!NetworkManager.isMaster)
        {
            upgrading = true;
            upgradeTimer = 0;
            clientUpgrade = true;

            photonView.RPC("RPCStartUpgrade", PhotonTargets.MasterClient,costModifier);
        }
        else
        {
            StopAttack();

            GameObject scaffoldOb = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.upgradeScaffold.gameObject);
            scaffolding = scaffoldOb.GetComponent<UpgradeScaffold>();
            scaffolding.StartUpgrade(this);
            upgrading = true;
            upgradeTimer = 0;

            Level.instance.AddGold(-Mathf.FloorToInt(upgrade.cost * costModifier), transform.position);

            if (NetworkManager.connected)
                photonView.RPC("RPCStartUpgradeClient", PhotonTargets.Others);
        }

        // Client and server
        upgradeArm = Player.me.Upgrading(this);
    }
    /// <summary>
    /// Client tells master server the player wishes to upgrade this turret.
    /// </summary>
    [RPC]
    public void RPCStartUpgrade(float costModifier, PhotonMessageInfo info)
    {
        // ONLY MASTERCLIENT HAS THIS
        int upgradeCost = Mathf.FloorToInt(upgrade.cost * costModifier);
        if (upgradeCost >= 0 && Level.instance.gold >= upgradeCost)
        {
            photonView.RPC("RPCStartUpgradeClient", PhotonTargets.Others);
            scaffolding = Instantiate(ObjectManager.instance.upgradeScaffold) as UpgradeScaffold;
            scaffolding.StartUpgrade(this);
            upgrading = true;
            upgradeTimer = 0;
            Level.instance.gold -= upgradeCost;
        }
        else
        {
            photonView.RPC("RPCCancelUpgradeClient", info.sender);
        }
    }
    /// <summary>
    /// Undoes the optimistic start made in StartUpgrade on the client that asked.
    /// </summary>
    [RPC]
    public void RPCCancelUpgradeClient()
    {
        clientUpgrade = false;
        upgrading = false;
        upgradeTimer = 0;
    }
    /// <summary>
    /// Builds the scaffold on other clients. It does not set upgrading; that arrives through
    /// StatsSerializeView.
    /// </summary>
    [RPC]
    public void RPCStartUpgradeClient()
    {
        StopAttack();
        scaffolding = Instantiate(ObjectManager.instance.upgradeScaffold) as UpgradeScaffold;
        scaffolding.StartUpgrade(this);
    }
    /// <summary>
    /// Advances the upgrade timer.
    /// </summary>
    /// <param name="amount"></param>
    public void ContinueUpgrade(float amount)
    {
        ContinueUpgrade(amount, false);
    }
    bool blissBoostedUpgrade = false;
    float boostUpgradeDisplayTime = 0f;
    /// <summary>
    /// Boosted steps show the bliss-boost marker for 0.5 seconds. Progress is ignored unless an
    /// upgrade is running.
    /// </summary>
    public void ContinueUpgrade(float amount, bool boosted)
    {
        if (upgrading)
        {
            if (boosted)
            {
                blissBoostedUpgrade = true;
                boostUpgradeDisplayTime = .5f;
            }
            upgradeTimer += amount;
            if (upgradeTimer > timeToUpgrade)
            {
                DoUpgrade();
            }
        }
    }
    /// <summary>
    /// Drops the turret.
    /// </summary>
    /// <remarks>Uses the transform hierarchy for setting and leaving turret bases.</remarks>
    /// <param name="tbase">turret base hierarchy father</param>
    public void Drop(TurretBase tbase)
    {
        Collider[] cols = GetComponentsInChildren<Collider>(true);
        int player = LayerMask.NameToLayer("PLAYER");
        foreach (Collider cold in cols)
        {
            if (cold.gameObject.layer == player)
                cold.gameObject.layer = originalLayer;
        }
        gameObject.layer = originalLayer;

        playerMounted = null;
        if (booster)
            booster.checkTransform = null;
        playerControlled = false;
        StopAttack();
        if (tbase)
        {
            tbase.turret = this;
        }
        else
        {
            transform.parent = null;
        }

        if (weapon)
            weapon.ownerTransform = null;

        if (!rigidbody)
            gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;

        if (NetworkManager.connected)
        {
            int viewID = 0;
            if (tbase)
                viewID = tbase.photonView.viewID;

            photonView.RPC("RPCDrop", PhotonTargets.Others, viewID);
        }
    }
    /// <summary>
    /// Here's that hierarchy again.
    /// </summary>
    /// <param name="viewID"></param>
    [RPC]
    public void RPCDrop(int viewID)
    {
        PhotonView tBaseView = PhotonView.Find(viewID);
        if (tBaseView)
        {
            TurretBase tbase = tBaseView.gameObject.GetComponent<TurretBase>();
            if (tbase)
            {
                tbase.turret = this;
            }
        }
        playerMounted = null;
        playerControlled = false;
        Collider[] cols = GetComponentsInChildren<Collider>(true);
        int player = LayerMask.NameToLayer("PLAYER");
        foreach(Collider cold in cols)
        {
            if (cold.gameObject.layer == player)
                cold.gameObject.layer = originalLayer;
        }
        gameObject.layer = originalLayer;
        if (weapon)
            weapon.ownerTransform = null;
        if (!rigidbody)
            gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
    }
    /// <summary>
    /// Upgrade to another turret type.
    /// </summary>
    /// <remarks>
    /// Creates a new turret from scratch.
    /// </remarks>
    void DoUpgrade()
    {
        if (selling)
            return;

        upgrading = false;
        TurretAI upgradeAI;  

        // Create and configure the new turret.
        GameObject ob = RecycleManager.instance.InstantiateGameObject(upgrade.gameObject, transform.position, transform.rotation);
        upgradeAI = ob.GetComponent<TurretAI>();

        if (noSell)
            upgradeAI.noSell = true;

        if (NetworkManager.isMaster)
        {
            Analytics.instance.Event("buy", upgradeAI.baseName);
        }
        // The new object's view id goes to other clients so RPCDoUpgrade creates its copy under
        // the same id.
        if (NetworkManager.connected && NetworkManager.isMaster)
            photonView.RPC("RPCDoUpgrade", PhotonTargets.Others, upgradeAI.photonView.viewID);
        GameEventManager.instance.OnUpgrade(this, upgradeAI);

        upgradeAI.transform.parent = transform.parent;
        if (turretBase)
        {
            turretBase.turret = upgradeAI;
            turretBase = null;
        }
        else if (playerMounted)
        {
            if (spiderMountTurret)
                playerMounted.UpgradeMiniTurret(this, upgradeAI);
            else if (!NetworkManager.connected || playerMounted.photonView.isMine)
            {
                playerMounted.Pickup(upgradeAI);
                upgradeAI.StopVoice();
            }
            playerMounted = null;
        }
        // The new turret's ancestor cost is this turret's total: a 100-cost turret upgraded once
        // gives parentCost 100.
        upgradeAI.parentCost = parentCost + cost;
        if (spawner)
        {
            spawner.UpgradeSpawner(ob);
        }

        Level.instance.LogTurretCreated(upgradeAI);
        Level.instance.LogTurretSold(this);

        upgradeAI.SendMessage("OnUpgradeFrom", this, SendMessageOptions.DontRequireReceiver);

        if (scaffolding)
        {
            scaffolding.FinishUpgrade(upgradeAI);
            scaffolding = null;
        }
        RecycleManager.instance.Recycle(gameObject, true);
    }
    /// <summary>
    /// Create and configure the new turret
    /// </summary>
    /// <param name="viewID">Clients need to send a precreated viewID</param>
    [RPC]
    void RPCDoUpgrade(int viewID)
    {
        upgrading = false;
        TurretAI upgradeAI;

        GameObject ob = RecycleManager.instance.InstantiateGameObject(upgrade.gameObject, transform.position, transform.rotation, viewID);

        upgradeAI = ob.GetComponent<TurretAI>();

        GameEventManager.instance.OnUpgrade(this, upgradeAI);

        upgradeAI.transform.parent = transform.parent;
        if (noSell)
            upgradeAI.noSell = true;
        Player p = playerMounted;
        TurretBase tbase = turretBase;
        upgradeAI.parentCost += parentCost + cost;
        upgradeAI.SendMessage("OnUpgradeFrom", this, SendMessageOptions.DontRequireReceiver);
        if (scaffolding)
        {
            scaffolding.FinishUpgrade(upgradeAI);
            scaffolding = null;
        }

        if (spawner)
        {
            spawner.UpgradeSpawner(ob);
        }

        if (tbase)
        {
            tbase.turret = upgradeAI;
        }
        else if (p)
        {
            if (spiderMountTurret)
            {
                Debug.Log(name + " RPC UPGRADE spider mount: " + spiderMountTurret);
                p.UpgradeMiniTurret(this, upgradeAI);
            }
            else if (p.photonView.isMine)
            {
                p.Pickup(upgradeAI);
            }
        }

        RecycleManager.instance.Recycle(gameObject, true);
    }
    /// <summary>
    /// With the object GUI shown, this draws the upgrade progress bar while upgrading, or a pulsing
    /// upgrade-available icon when the upgrade is researched and affordable.
    /// </summary>
    public override void AlwaysGUIStuff()
    {
        GUI.skin = ObjectManager.instance.skin;
        // doing player select stuff
        if (!playerMounted || repairArm)
            base.AlwaysGUIStuff();

        if (GameGUIManager.instance && GameGUIManager.instance.HideObjectGUI())
            return;

        // Draw whatever stuff on the upgradeable turret
        if (upgrading)
        {
            // The bar stays hidden until progress starts or the arm retracts; it pulses between
            // alpha 0.3 and 0.7 once a second while the arm is not working.
            if (upgradeTimer > 0f || (upgradeArm && upgradeArm.retracted))
                showUpgradeBar = true;
            if (showUpgradeBar)
            {
                float alpha = 1f;
                Rect r = McTools.WorldToGUIRect(transform.position, (int)(100f * XGUI.gscale), (int)(32f * XGUI.gscale), AnchorPosition.Below);
                r.width = 32f * XGUI.gscale;
                r.height = 32f * XGUI.gscale;
                r.y -= 4f * XGUI.gscale;
                if(upgradeArm && !upgradeArm.retracted)
                    GUI.color = Color.white;
                else
                {
                    alpha = 0.5f + Mathf.Sin(NetworkManager.time * Mathf.PI * 2f) * 0.2f;
                    GUI.color = new Color(1f, 1f, 1f, alpha);
                }
                GUI.DrawTexture(r, upgradingAlternate ? upgradeAlternate.icon : upgrade.icon);
                r.y += 8f * XGUI.gscale;
                r.width = 64f * XGUI.gscale;
                r.height = 16f * XGUI.gscale;
                r.x += 36f * XGUI.gscale;
                // Fill width in unscaled pixels: timer 5 of 10 gives 32 of 64.
                int width = Mathf.FloorToInt(64f * upgradeTimer / timeToUpgrade);
                Rect r2 = r;
                r2.width += 4f;
                r2.x -= 2f;
                r2.height += 4f;
                r2.y -= 2f;
                if(blissBoostedUpgrade)
                {
                    Rect rectBoosted = XGUI.GScale(ObjectManager.instance.blissBoostRect);
                    // The boost marker is scaled to the bar's outline height plus 4 and placed
                    // just right of it.
                    float scaleup = (r2.height + 4f) / rectBoosted.height;
                    rectBoosted.height = rectBoosted.height * scaleup;
                    rectBoosted.width = rectBoosted.width * scaleup;
                    rectBoosted.x = r2.x + r2.width;
                    rectBoosted.y = r2.y - 2f;
                    Color c = ObjectManager.instance.blissBoostedColour;
                    c.a = alpha;
                    GUI.color = c;
                    GUI.DrawTexture(rectBoosted, ObjectManager.instance.blissBoosted);
                }
                GUI.color = new Color(0f, 0f, 0f, alpha);
                GUI.DrawTexture(r2, ObjectManager.instance.growBar);
                GUI.color = new Color(0f, 1f, 1f, alpha);
                r.width = width * XGUI.gscale;
                GUI.DrawTexture(r, ObjectManager.instance.growBar);
            }
        }
        if (!upgrading)
        {
            
            if (CanUpgrade() && (!playerMounted || playerMounted == Player.me))
            {
                // Only the main upgrade path is offered here, and only if the level's gold covers
                // its cost.
                float currentUpgrade = upgrade.cost;
                if (currentUpgrade <= Level.instance.gold)
                {
                    // The alpha loops over the curve's full length, using its last key's time as
                    // the period.
                    GUI.color = new Color(1f, 1f, 1f,
                        ObjectManager.instance.turretUpgradeAvailableAlphaCurve.Evaluate(
                        Mathf.Repeat(NetworkManager.time,
                        ObjectManager.instance.turretUpgradeAvailableAlphaCurve.keys[
                        ObjectManager.instance.turretUpgradeAvailableAlphaCurve.length - 1].time))
                        );
                    Rect r = McTools.WorldToGUIRect(transform.position, 32f * XGUI.gscale, 32f * XGUI.gscale, AnchorPosition.Above);
                    r.y -= r.height;
                    GUI.DrawTexture(r, ObjectManager.instance.upgrading);
                }
            }
        }
    }
    /// <summary>
    /// Handles the Level garbage account of turret deaths. 
    /// </summary>
    public override void OnExplodeFinish()
    {
        if (turretBase)
            GameEventManager.instance.OnUnmount(turretBase, this);

        if (playerMounted && playerMounted.currentTurret == this)
        {
            playerMounted.Drop(this, null);
            GameEventManager.instance.OnDrop(playerMounted, this);
        }


        Analytics.instance.Event("death", researchName);
        if (turretBase)
        {
            turretBase.turret = null;
            turretBase = null;
        }
        if (!isEnemy)
            Level.instance.LogTurretDestroyed(this);
    }
    public override void ModifyExplosionEffect(GameObject ob)
    {
        DeadTurretWarning dw = ob.GetComponent<DeadTurretWarning>();
        if (dw)
        {
            dw.turretTexture = healthIcon;
        }
    }
    /// <summary>
    /// Damage, to my current player.
    /// </summary>
    public override float Damage(Transform attacker, float amount, Vector3 location, Damageable.DamageType type, Collider colliderHit, Vector3? origin)
    {
        if (playerMounted)
            return playerMounted.Damage(attacker, amount, location, type, colliderHit, origin);
        return base.Damage(attacker, amount, location, type, colliderHit, origin);
    }
    /// <summary>
    /// Editor aid: a circle of monster size at ground level, and when a target exists, a
    /// line-of-sight test run with gizmo drawing turned on so the ray is visible.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.black;
        Vector3 center = transform.position;
        center.y = 0f;
        Gizmos.DrawWireSphere(center, monsterSize);
        if (needLineOfSight && targetCollider && target && weapon)
        {
            Vector3 eye = (eyeTransform != null ? eyeTransform.position : transform.position);
            Vector3 bulletEnd = targetCollider.bounds.center;
            float range = weapon.attackRange;
            drawingGizmos = true;
            HasLineOfSight(eye, bulletEnd - eye, target.rigidbody, range, 
                isEnemy ? ObjectManager.instance.enemyLOSIgnore : ObjectManager.instance.friendlyLOSIgnore, weapon.affect);
            drawingGizmos = false;
        }
    }
    public override void OnDestroyStats()
    {
        Debug.Log("DESTROYING " + name);
        base.OnDestroyStats();
        // The turret base is told it lost this turret, unless the event manager is already gone.
        if (turretBase && GameEventManager.instance) // The event manager may already be gone while the application quits.
            GameEventManager.instance.OnUnmount(turretBase, this);

    }
    /// <summary>
    /// For a late joiner: a running upgrade is replayed to that player only, while the noSell flag
    /// is sent to all other clients.
    /// </summary>
    public override void StatsOnSendNetworkState(PhotonPlayer player)
    {
        base.StatsOnSendNetworkState(player);

        if (upgrading)
            photonView.RPC("RPCStartUpgradeClient", player);

        if (noSell)
            photonView.RPC("RPCNoSell", PhotonTargets.Others);
        
    }
    [RPC]
    public void RPCNoSell() { noSell = true; }
    /// <summary>
    /// A revived turret drops any leftover scaffold and gets a kinematic rigidbody again.
    /// </summary>
    public override void AIOnReviveRecycled()
    {
        base.AIOnReviveRecycled();

        if (scaffolding)
        {
            RecycleManager.instance.Recycle(scaffolding.gameObject);
            scaffolding = null;
        }
        if (!rigidbody)
            gameObject.AddComponent<Rigidbody>();
        rigidbody.isKinematic = true;
    }
    /// <summary>
    /// Resets every flag, target, link and pickup state so a reused instance starts clean. It also
    /// deactivates the object.
    /// </summary>
    public override void AIOnRecycling()
    {
        base.AIOnRecycling();
        noSell = false;
        clientUpgrade = false;
        if (scaffolding)
        {
            RecycleManager.instance.Recycle(scaffolding.gameObject);
            scaffolding = null;
        }
        if (turretBase)
        {
            turretBase.turret = null;
            turretBase = null;
        }
        spiderMountTurret = false;

        if (fruitCollectionPoint)
            fruitCollectionPoint.enabled = true;

        upgrading = false;
        upgradeTimer = 0f;
        StopAttack();

        target = null;
        targetCollider = null;
        commandTarget = null;
        mode = Mode.IDLE;
        transform.parent = null;

        pickingUp = false;
        pickupEndPoint = null;
        gameObject.SetActive(false);

        playerMounted = null;
        selling = false;
    }
    /// <summary>
    /// Drops the current, command and mouse-set target together and returns to IDLE.
    /// </summary>
    public void ClearTarget()
    {
        Debug.Log("CLEAR TARGET");
        StopAttack();
        target = null;
        targetCollider = null;
        mode = Mode.IDLE;
        commandTarget = null;
    }

    /// <summary>
    /// If we're selling, don't draw our health icon.
    /// </summary>
    /// <param name="r"></param>
    /// <param name="iconScale"></param>
    /// <param name="s"></param>
    public override void _DrawHealthIcon(Rect r, float iconScale, float s)
    {
        if (selling)
            return;
        base._DrawHealthIcon(r, iconScale, s);
    }
}
