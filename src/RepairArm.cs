/*
 * Drives a repair arm that extends toward one target, heals or advances that target on a timer,
 * and retracts or recycles itself when it is done or out of range. Heal, Research, Upgrade or
 * Repair set the target transform and, on the networked owner, the target's view ID. LateUpdate
 * then checks range, stretches and aims the arm, and applies work each tick. Photon serialization
 * sends the view ID, shuttle connection index and range to remote copies, which only mirror the
 * visuals by looking up that view. Work is applied where the target is authoritative or forwarded
 * there by RPC.
 */
using UnityEngine;

public class RepairArm : MonoBehaviour {

    public UpgradeItem item;
    public ResearchItem research;
    public Stats stats;
    public TurretAI turret;
    
    /// <summary>
    /// Base amount per heal tick, before the boost and elapsed-time multipliers; RepairTurret
    /// overwrites it.
    /// </summary>
    internal int healing = 5;
    /// <summary>
    /// Minimum gap between heal ticks. Each tick scales by the real seconds since the last one, so
    /// the total rate per second does not depend on this value.
    /// </summary>
    private float healTime = 0.5f;
	private float lastHeal;
	
	public float rotationSpeed = 360*10;
	
	private float nextHeal;
	
	public bool retracted = true;
	
	private bool extended = false;

    /// <summary>
    /// Set by the owner (RepairTurret passes its own range plus 1) and serialized to remote copies.
    /// </summary>
    internal float repairRange = 0;
	
	/// <summary>
	/// Returned by IsInRange. It is cleared when there is nothing to do or the target is out of
	/// range.
	/// </summary>
	private bool inRange = true;

    public SoundController sound;
	
	internal PhotonView photonView;

    /// <summary>
    /// Captured in Awake so the arm can be stretched along z while x and y keep their authored
    /// values.
    /// </summary>
    private Vector3 baseScale;
	
	private void Awake() {
        baseScale = transform.localScale;
		photonView = GetComponent<PhotonView>();
        sound = GetComponent<SoundController>();
	}
	
	// Use this for initialization
	void Start () {
		// Plays, samples and stops the extend clip, posing the arm at the clip's start.
		// OnReviveRecycled runs this again.
		if (!extended) {
			retracted = true;
			extended = false;
			anim.Play("extend");
			anim.Sample();
			anim.Stop();
		}
	}

    public bool IsInRange()
    {
        return inRange;
    }
	
	/// <summary>
	/// Assigning the same transform again leaves the view ID and connection index alone. A new
	/// target clears the connection index so LateUpdate aims at the target itself. Only the
	/// networked owner records the view ID that gets serialized.
	/// </summary>
	public void Heal (Stats s) {
        stats = s;
        if (target != s.transform)
        {
            target = s.transform;

            shuttleColliderNumber = -1;

            if (NetworkManager.connected && photonView.isMine)
            {

                if (s.photonView != null)
                {
                    targetViewID = s.photonView.viewID;

                    
                }
            }
        }
	}

	/// <summary>
	/// Same pattern as Heal, but stores the research item that LateUpdate advances.
	/// </summary>
	public void Research (ResearchItem item) {
        this.research = item;
        if (target != item.transform)
        {
            target = item.transform;


            shuttleColliderNumber = -1;

            if(NetworkManager.connected && photonView.isMine)
            {
                if (item.photonView != null)
                {
                    targetViewID = item.photonView.viewID;
                }
            }
        }
	}

	/// <summary>
	/// Same pattern as Heal, but stores the upgrade item that LateUpdate advances.
	/// </summary>
	public void Upgrade (UpgradeItem item) {
        this.item = item;

        if (target != item.transform)
        {
            target = item.transform;

            shuttleColliderNumber = -1;

            if (NetworkManager.connected && photonView.isMine)
            {
                if (item.photonView != null)
                {
                    targetViewID = item.photonView.viewID;
                }

            }
        }
	}
	
	/// <summary>
	/// A non-negative point aims at that shuttle connection point, and the index is serialized so
	/// remote copies aim at the same point; -1 aims at the stats transform. Unlike Heal, the target
	/// is reassigned on every call.
	/// </summary>
	public void Repair (ShuttleStats s, int point) {
		stats = s;

        if (point >= 0)
        {
            target = Shuttle.instance.repairConnectionPoints[point];
        }
        else
        {
            target = stats.transform;
        }

        if (NetworkManager.connected && photonView.isMine && s.photonView != null)
        {
            targetViewID = s.photonView.viewID;
        }
       
        

        shuttleColliderNumber = point;
	}

    public void DestroyMe()
    {
        // Setting destroying first marks the arm even when it is inactive, which Remove alone does
        // not do.
        destroying = true;
        Remove();
    }

    

    public bool smoothRotation = false;

    internal Transform target;
    internal Transform networkTarget;

    /// <summary>
    /// An extended, active arm plays the retract clip and is kept until the longer of the clip and
    /// its sound has ended, after which LateUpdate recycles it. The owner tells other clients
    /// through RPCRemove and clears its serialized target. An already retracted arm is only marked,
    /// so it recycles once the stored removeTime has passed.
    /// </summary>
    public void Remove() {
        if (!retracted) {
            retracted = true;
            extended = false;

            if (gameObject.activeInHierarchy)
            {

                float length = anim["retract"].length;
                float s = sound.Play("retract");
                
                // Example: a 0.8 s clip with a 1.2 s sound keeps the arm for 1.2 s.
                length = Mathf.Max(length, s);

                anim.Play("retract");
                removeTime = NetworkManager.time + length;
                destroying = true;

                if(NetworkManager.connected && photonView.isMine)
                {
                    photonView.RPC("RPCRemove", PhotonTargets.Others);

                    targetViewID = -1;
                    shuttleColliderNumber = -1;
                }
            }

        }
        else
        {
            if (gameObject.activeInHierarchy)
            {
                destroying = true;
            }
        }
    }

    [RPC]
    public void RPCRemove()
    {
        // Clears the mirrored target before removing, so this copy holds no target until the
        // owner's next serialized data arrives.
        targetViewID = -1;
        shuttleColliderNumber = -1;

        Remove();
    }

	/// <summary>
	/// Like Remove but keeps the arm alive: it plays retract and its sound without scheduling
	/// recycling. The owner clears the serialized target, so remote copies see no target.
	/// </summary>
	void Retract () {
		if (!retracted) {
			retracted = true;
			extended = false;
            if (gameObject.activeInHierarchy)
            {
                anim.Play("retract");
                if ((bool)sound)
                {
                    sound.Play("retract");
                }
            }

            if(NetworkManager.connected && photonView.isMine)
            {
                targetViewID = -1;
                shuttleColliderNumber = -1;
            }
		}
	}

    /// <summary>
    /// While set, LateUpdate only eases the arm toward rest and recycles it after removeTime.
    /// Serialized data that names a target clears it again.
    /// </summary>
    private bool destroying = false;
    /// <summary>
    /// Chooses Remove over Retract when the owner's target leaves range.
    /// </summary>
    public bool destroyOnOutOfRange = false;
    /// <summary>
    /// Chooses Remove over Retract when nothing is left to do or the target is fully healed. Remote
    /// copies use it for every drop.
    /// </summary>
    public bool destroyOnFinishRepair = true;
    /// <summary>
    /// Ensures the repair loop starts only once per extension; Extend resets it.
    /// </summary>
    private bool repairSound = false;

	public UnityEngine.Animation anim;


    /// <summary>
    /// -1 means no target. Remote copies remove or retract when they receive a negative value.
    /// </summary>
    private int targetViewID = -1;
    /// <summary>
    /// Index into the shuttle's repair connection points, or -1 to aim at the target transform.
    /// </summary>
    private int shuttleColliderNumber = -1;

    private PhotonView targetView;

    /// <summary>
    /// Remote copies do nothing in LateUpdate past the easing until their first serialized update
    /// arrives.
    /// </summary>
    private bool receivedData = false;

    /// <summary>
    /// Set only by remote copies, so they keep facing the last target while retracted or removing.
    /// </summary>
    private Transform lastTarget;
    
    
    /// <summary>
    /// Writes and reads three values in a fixed order (view ID, connection index, range), and both
    /// sides must keep that order. A reader that receives a positive view ID while removing cancels
    /// the removal.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if(stream.isWriting)
        {
            stream.SendNext(targetViewID);
            stream.SendNext(shuttleColliderNumber);
            stream.SendNext(repairRange);
        }
        else
        {
            receivedData = true;

            targetViewID = (int)stream.ReceiveNext();
            shuttleColliderNumber = (int)stream.ReceiveNext();
            repairRange = (float)stream.ReceiveNext();


            //if network is saying this should be destroyed but our data says this should exist... remain alive

            
            if (destroying && targetViewID > 0)
            {
                destroying = false;
            }

        }
    }

    private float removeTime;
    internal float extendedTime;
	
	/// <summary>
	/// Runs in three stages. A removing arm only eases and recycles. A remote copy mirrors the
	/// owner's serialized target. The owner drops stale targets, picks one, and when in range
	/// stretches, aims and applies work each heal tick.
	/// </summary>
	void LateUpdate () {
        
        if (destroying)
        {
            if (lastTarget)
                transform.rotation = Quaternion.LookRotation(lastTarget.position - transform.position);

            // Eases localScale toward one, not toward baseScale, at a rate of 5 per second.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 5);

            if(NetworkManager.time > removeTime)
            {
                RecycleManager.instance.Recycle(gameObject, true);
            }

            return;
        }
        else if(retracted)
        {
            if (lastTarget)
                transform.rotation = Quaternion.LookRotation(lastTarget.position - transform.position);

            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 5);
        }


        // After the level ends no arm work runs, though the removal and easing above still do.
        if (Level.instance && Level.instance.Ended())
            return;

        if (NetworkManager.connected && !photonView.isMine)
        {
            if (!receivedData)
                return;
			
			
            if (targetViewID < 0)
            {//no target, and nothing to fix.. remove ourselves
                //destroy
                if (destroyOnFinishRepair)
                {
                    Remove();
                }
                else
                {
                    Retract();
                }
            }
            else
            {
                //find repair target, determine where to point visual laser

                if (targetView == null || targetView.viewID != targetViewID)
                {
                    targetView = PhotonView.Find(targetViewID);
                }

                if (targetView != null)
                {
                    lastTarget = targetView.transform;
                    // Remote copies allow 1.5 times repairRange, a wider margin than the owner's
                    // own range check.
                    if ((targetView.transform.position - transform.position).magnitude <= repairRange * 1.5f)
                    {
                        Extend();

                        Vector3 targetPos;
                        if (shuttleColliderNumber >= 0)
                        {
                            targetPos = Shuttle.instance.repairConnectionPoints[shuttleColliderNumber].position;
                        }
                        else
                        {
                            targetPos = targetView.transform.position;
                        }

                        // The z length is a third of the distance, floored at 0.1; for example, a
                        // target 6 units away gives a z scale of 2.
                        float s = (targetPos - transform.position).magnitude / 3;
                        if (s < 0.1F)
                        {
                            s = 0.1F;
                        }
                        transform.localScale = new Vector3(baseScale.x, baseScale.y, s);
                        
                        transform.rotation = Quaternion.LookRotation(targetPos - transform.position);

                    }
                    else
                    {

                        //destroy
                        if (destroyOnFinishRepair)
                        {
                            Remove();
                        }
                        else
                        {
                            Retract();
                        }
                    }
                }
                else
                {
                    //destroy
                    if (destroyOnFinishRepair)
                    {
                        Remove();
                    }
                    else
                    {
                        Retract();
                    }
                }
            }


            return;
        }




        // Drop each reference whose object is inactive, whose turret is no longer upgrading, or
        // whose research is done.
        if (turret) {
            if (!turret.upgrading || !turret.gameObject.activeInHierarchy) {
				turret=null;
            }
		}
		if (stats && !stats.gameObject.activeInHierarchy) {
			stats = null;
		}
		if (research) {
			if (!research.gameObject.activeInHierarchy || research.researchDone) {
				research = null;
			}
		}
		if (item && !item.gameObject.activeInHierarchy) {
			item = null;
		}

		// With nothing left, or a fully healed stats target (told through FinishedRepair), the arm
		// removes or retracts according to destroyOnFinishRepair.
		if (item == null && research==null && stats==null && turret==null) {
            if (destroyOnFinishRepair)
            {
                Remove();
            }
            else
            {
                Retract();
            }
            inRange = false;
        }
        else if (stats && stats.health == stats.maxHealth) {
			stats.FinishedRepair();
            if (destroyOnFinishRepair)
            {
                Remove();
            }
            else
            {
                Retract();
            }
            inRange = false;
        }
		else {
			
            // Later assignments overwrite earlier ones, so priority runs turret, stats, research,
            // item, then shuttle connection point.
            if (!target) {
                if (shuttleColliderNumber>=0 && stats is ShuttleStats) {
                    target = Shuttle.instance.repairConnectionPoints[shuttleColliderNumber];
                }
                if (item) {
                    target = item.transform;
                }
                if (research) {
                    target = research.transform;
                }
                if (stats) {
                    target = stats.transform;
                }
                if (turret) {
                    target = turret.transform;
                }
            }

			
		
			if (target) {
                
                if ((target.transform.position - transform.position).magnitude <= repairRange) {

                    // Same length rule as the remote path, but here the owner uses the exact
                    // repairRange.
                    float s = (target.transform.position - transform.position).magnitude / 3;
                    if (s < 0.1F) {
                        s = 0.1F;
                    }
                    transform.localScale = new Vector3(baseScale.x, baseScale.y, s);
                    inRange = true;
				    // On first extension a networked owner also records the target's view ID,
				    // which covers targets picked here rather than through Heal, Research, Upgrade
				    // or Repair.
				    if (!extended) {
					    Extend ();

                        if(NetworkManager.connected)
                        {
                            PhotonView pv = target.GetComponent<PhotonView>();

                            if(pv)
                            {
                                targetViewID = pv.viewID;
                            }
                        }

                        StopAllCoroutines();
                    }
				    // Work waits until the extend clip ends, because Extend sets extendedTime to
				    // that end.
				    if (NetworkManager.time >= extendedTime) {
					    if(!repairSound) {
						    sound.Loop("repair");
						    repairSound = true;
					    }
					
                        
					    // Each tick multiplies the boost by the seconds since the last tick. With
					    // boost 1, healTime 0.5 and healing 5, that is 2.5 health per tick and 5
					    // per second. A boost of 2 doubles both the amount and the repair clip's
					    // speed.
					    if (NetworkManager.time >= nextHeal) {
						    float healMul = BlissManager.instance.GetBoostMultiplier(transform.position, false);
                            bool boosted = false;
						    if (healMul>1) {
							    boosted = true;
						    }
						    anim["repair"].speed = healMul;
						    healMul *= NetworkManager.time - lastHeal;
						    lastHeal = NetworkManager.time;
						    nextHeal = 
							    NetworkManager.time + healTime;
						    // Only one kind of work is done per tick, in the order stats, turret,
						    // item, research. Stats are healed where they live: locally if owned
						    // here, on the master if unowned, otherwise by RPC to the owner or the
						    // master.
						    if (stats) {
							    if   (stats.isMyNetworkObject) {
								    stats.Heal(healMul * healing, boosted);
							    }
							    else if (stats.photonView.owner == null && NetworkManager.isMaster) {
                                    stats.Heal(healMul * healing, boosted);
							    }
							    else if(stats.photonView.owner != null) {
								    photonView.RPC("RPCHeal", stats.photonView.owner, stats.photonView.viewID, healMul*healing, boosted);
							    }
							    else {
								    photonView.RPC("RPCHeal", PhotonTargets.MasterClient, stats.photonView.viewID, healMul*healing, boosted);
							    }
						    }
						    else if (turret) {
							    // Turret and item progress is applied on the master; other clients
							    // forward only the multiplier by RPC.
							    if (NetworkManager.isMaster) {
                                    turret.ContinueUpgrade (healMul, boosted);
							    }
							    else {
								    photonView.RPC ("RPCUpgradeTurret", PhotonTargets.MasterClient, turret.photonView.viewID, healMul, boosted);
							    }
						    }
                            else if (item)
                            {
							    if (NetworkManager.isMaster) {
                                    item.ContinueUpgrade(healMul, boosted);
                                }
                                else
                                {
								    photonView.RPC ("RPCContinueUpgrade", PhotonTargets.MasterClient, item.photonView.viewID, healMul, boosted);
							    }
						    }
						    else if (research) {
							    // Research also runs locally when not connected.
							    if (!NetworkManager.connected || NetworkManager.isMaster) {
								    research.ContinueResearch(healMul);
							    }
							    else {
								    photonView.RPC ("RPCContinueResearch", PhotonTargets.MasterClient, research.photonView.viewID, healMul);
							    }
						    }
					    }
				    }
                    
                    transform.rotation = Quaternion.LookRotation(target.position - transform.position);
                    return;
                }
			
			}
				
			// Reached when there is no target or the target is out of range.
			inRange = false;
            if (destroyOnOutOfRange)
            {
                Remove();
            }
            else
            {
                Retract();
            }
		}
	}
	
	/// <summary>
	/// Puts the first heal tick and lastHeal at the clip's end, so time spent extending is not
	/// credited to the first tick. The repair clip is queued to play after extend.
	/// </summary>
	void Extend () {
		if (!extended) {
            retracted = false;
            extended = true;
            repairSound = false;

            anim.Play("extend");
            sound.Play("extend");
            extendedTime = NetworkManager.time + anim["extend"].length;
			nextHeal = extendedTime;
			lastHeal = extendedTime;
			anim.PlayQueued("repair");
		}
	}

    [RPC]
    void RPCHeal(int id, float amount, bool boosted)
    {
        if (id > 0)
        {
            PhotonView pv = PhotonView.Find(id);


            if (pv)
            {
                Stats s = pv.GetComponent<Stats>();

                s.Heal(amount, boosted);
            }
        }
    }

    [RPC]
    void RPCContinueUpgrade(int id, float mul, bool boosted)
    {
        if (id > 0)
        {
            PhotonView pv = PhotonView.Find(id);


            if (pv)
            {
                UpgradeItem item = pv.GetComponent<UpgradeItem>();

                if (item)
                {

                    item.ContinueUpgrade(mul, boosted);
                }
                
            }
        }
    }

    [RPC]
    void RPCContinueResearch(int id, float mul)
    {
        if (id > 0)
        {
            PhotonView pv = PhotonView.Find(id);


            if (pv)
            {
                ResearchItem item = pv.GetComponent<ResearchItem>();

                if (item)
                {

                    item.ContinueResearch(mul);
                }

            }
        }
    }

    [RPC]
    void RPCUpgradeTurret(int id, float amount, bool boosted)
    {
        if (id > 0)
        {
            PhotonView pv = PhotonView.Find(id);


            if (pv)
            {
                TurretAI turret = pv.GetComponent<TurretAI>();

                if (turret)
                {

                    turret.ContinueUpgrade(amount, boosted);
                }


            }
        }

    }

    /// <summary>
    /// Clears targets, network state and sound before deactivating, so a revived arm has no stale
    /// target. The retracted and extended flags are left as they are, and the Start call in
    /// OnReviveRecycled poses the arm only when extended is false.
    /// </summary>
    public void OnRecycling()
    {
        receivedData = false;
        destroying = false;

        stats = null;
        turret = null;
        research = null;
        item = null;
        target = null;

        repairSound = false;



        targetViewID = -1;
        shuttleColliderNumber = -1;
        if (sound)
        {
            sound.Stop();
        }
        gameObject.SetActive(false);
    }

    public void OnReviveRecycled()
    {
        gameObject.SetActive(true);
        Start();
    }
}
