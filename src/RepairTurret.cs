/*
 * Turns a turret into an automatic healer. On the master, at each check it finds the closest
 * target needing healing, trying the first layer mask before the second, aims the gimbal, and
 * hands the target to its RepairArm. Non-master clients disable the arm until the master replies
 * with the arm's scene view ID, so both sides share one PhotonView for it.
 */
using UnityEngine;

public class RepairTurret : MonoBehaviour {
	public RepairArm repairArm;
	public LayerMask healMeFirst, healMeNext;
	private TurretAI turret;
	private TurretGimbal gimbal;
	public int healPerSecond = 5;
	public float repairRange = 8;
	private float checkDelay = 2;
	private float lastRepairCheck;
    private float lastIdleChange;

    public LayerMask player;
	
	// Use this for initialization
	void Start () {
		repairArm.healing = healPerSecond;
		// One extra unit lets the arm reach a target found right at the search range.
		repairArm.repairRange = repairRange+1f;
		turret = GetComponent<TurretAI>();
		gimbal = GetComponent<TurretGimbal>();
		if (gimbal) {
			gimbal.TargetTransform(null);
		}

        if (NetworkManager.connected)
        {
            if (!NetworkManager.isMaster)
            {
                repairArm.enabled = false;

                //request ID to use
                turret.photonView.RPC("RPCRepairRequestID", PhotonTargets.MasterClient);
            }
            else
            {
                // The master allocates the arm's view ID and hands it out through
                // RPCRepairRequestID.
                repairArm.photonView.viewID = PhotonNetwork.AllocateSceneViewIDs(1)[0];
            }
        }
	}

    [RPC]
    public void RPCRepairRequestID(PhotonMessageInfo info)
    {
        turret.photonView.RPC("RPCSendRepairID", info.sender, repairArm.photonView.viewID);
    }

    [RPC]
    public void RPCSendRepairID(int id)
    {
        repairArm.enabled = true;
        repairArm.photonView.viewID = id;
    }

    public void SetHealing(int hps)
    {
        healPerSecond =hps;
        repairArm.healing= hps;
    }
	
	// Update is called once per frame
	void Update () {
        if (NetworkManager.isMaster) { 
		    if (NetworkManager.time > lastRepairCheck) {
                if (turret.playerMounted) {
                    // Players are removed from the first mask while a player is mounted on this
                    // turret, and added back otherwise.
                    healMeFirst &= ~player;
                }
                else {
                    healMeFirst |= player;
                }
                Stats s = turret.FindClosestTargetWhoNeedsHealing(healMeFirst, repairRange);
			    if (!s) {
				    s = turret.FindClosestTargetWhoNeedsHealing(healMeNext, repairRange);
			    }
                if (s) {
				    if (gimbal) {
					    gimbal.TargetTransform(s.transform);
				    }
				    // With a target, the next check comes after checkDelay (2 s). With none, it
				    // comes after 0.5 s and the arm's stats reference is cleared.
				    lastRepairCheck=NetworkManager.time+checkDelay;
                    if (s is ShuttleStats)
                    {
                        // Shuttles go through Repair with -1, which aims at the shuttle transform.
                        repairArm.Repair(s as ShuttleStats, -1);
                    }
                    else
                    {
                        repairArm.Heal(s);
                    }
			    }
			    else {
				    lastRepairCheck=NetworkManager.time+0.5f;
				    repairArm.stats=null;
			    }
		    }
            else if (repairArm.retracted) {
			    // Between checks, an idle turret with a retracted arm resets its gimbal target at
			    // most once every 2 seconds.
			    if (gimbal && NetworkManager.time-lastIdleChange > 2) {
                    lastIdleChange = NetworkManager.time;
				    gimbal.instantTurn = false;
				    gimbal.Target(null);
			    }
		    }
        }
	}
}
