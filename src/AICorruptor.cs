/*
 * Enemy AI that walks to the nearest uncorrupted seed plant, plays a "corrupt" clip and replaces
 * the plant with a corrupted prefab. The master runs a three-mode loop in AIUpdate: IDLE finds and
 * locks a target or wanders, GET_IN_RANGE approaches until within corruptRange and facing within
 * one degree, and CORRUPTING completes the swap after the clip-length think pause. Clients mirror
 * the start and the swap through RPCStartCorruption and RPCCompleteCorruption. Being attacked
 * rallies nearby AIs at most every three seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class AICorruptor : AI {

	[System.Serializable]
	public class Corrupted {
		public Pickup.PickupType type;
		public GameObject corruptedPrefab;
		public GameObject effects;
	}

	private enum Mode {
		IDLE,
		GET_IN_RANGE,
		CORRUPTING
	}
	
	public List<Corrupted> corruptions;

	/// <summary>
	/// Layers passed to FindClosestUncorruptedPlant when searching for a target.
	/// </summary>
	public LayerMask corruptable;

	public LayerMask helpers;

	[SerializeField] Mode mode;

	PlantSeedMaker targetPlant;

	int corruption;

	public GameObject corruptionEffect;

	/// <summary>
	/// The running corruption effect instance, recycled when a corruption completes or this AI is
	/// recycled.
	/// </summary>
	GameObject activeCorruptionEffect;

	/// <summary>
	/// Counts completed corruptions in this life; the fourth and later mark the new plant as
	/// noScoreThisTime.
	/// </summary>
	int corruptedThisTime;
	
	/// <summary>
	/// NetworkManager.time of the last help call, used to throttle IAmBeingAttackedBy.
	/// </summary>
	float lastHelpCall;

	public float callForHelpRange = 15.0f;

	public float corruptRange = 2.0f;

	public float corruptionEffectDelay = 0.5f;

	/// <summary>
	/// A corruptor more than 20 units from the shuttle heads back to it. Otherwise it steps to a
	/// random horizontal offset up to 10 units away, since insideUnitSphere is scaled by 10 with y
	/// zeroed.
	/// </summary>
	void Wander() {
		if (Shuttle.instance) {
			if ((transform.position - Shuttle.instance.transform.position).magnitude > 20.0f) {
				MoveTo(Shuttle.instance.transform.position);
				Think(1.0f+Random.value);
				mode = Mode.IDLE;
				return;
			}
		}
		Vector3 dir = 10 * Random.insideUnitSphere; dir.y = 0;
		MoveTo(transform.position + dir);
		Think(3.0f);
		mode = Mode.IDLE;
	}

	/// <summary>
	/// No target is taken while fields are frozen. A found plant is locked to this corruptor and
	/// stays locked until Unlock on recycling or destroy.
	/// </summary>
	void FindTarget() {
		if (!Level.instance.fieldsFrozen) {
			targetPlant = FindClosestUncorruptedPlant(corruptable);
			if (targetPlant != null) {
				target = targetPlant.transform;
				targetPlant.Lock(transform);
				mode = Mode.GET_IN_RANGE;
				sound.Play("found corruptible");
				return;
			}
		}
		targetPlant = null; target = null;
	}

	/// <summary>
	/// Stops the agent and plays the clip, with Think set to the clip length so CORRUPTING
	/// completes after it. The effect appears corruptionEffectDelay seconds later.
	/// </summary>
	void StartCorruption() {
		StopMovement();
		
		sound.Play("corrupting");
		
		if (!dead) {
			if (target) {
				Invoke("ActivateCorruptionEffect", corruptionEffectDelay);

				animQueue.Play("corrupt");
				Think(animQueue.GetLength("corrupt"));
				mode = Mode.CORRUPTING;

				if( NetworkManager.connected )
				{
					Field field = targetPlant.field;
					// Clients get the field's viewID and find the plant through that field.
					photonView.RPC( "RPCStartCorruption", PhotonTargets.Others, field.photonView.viewID );
				}
			} else {
				mode = Mode.IDLE;
			}
		}
	}

	/// <summary>
	/// Client side: resolves field to plant and plays the same effect and clip, without changing
	/// mode.
	/// </summary>
	[RPC]
	void RPCStartCorruption( int fieldID )
	{
		PhotonView view = PhotonView.Find( fieldID );
		if( view )
		{
			Field field = view.GetComponent<Field>();
			if( field )
			{
				targetPlant = field.plant as PlantSeedMaker;
				if( targetPlant )
				{
					target = targetPlant.transform;

					Invoke("ActivateCorruptionEffect", corruptionEffectDelay);
					
					animQueue.Play("corrupt");
				}
			}
		}
	}

	/// <summary>
	/// Spawns the effect at the target's position.
	/// </summary>
	private void ActivateCorruptionEffect()
	{
		if( gameObject )
		{
			activeCorruptionEffect = RecycleManager.instance.InstantiateGameObject(corruptionEffect, target.position, Quaternion.identity ) as GameObject;
		}
	}

	/// <summary>
	/// Swaps the locked plant for corrupted prefab 0, spawned at the corruptor's own position, sets
	/// it as the field's plant and recycles the old one. The mode returns to IDLE whether or not
	/// the swap happened.
	/// </summary>
	void CompleteCorruption() {
		if (!dead && target && targetPlant) {
			Corrupted info = corruptions[0];
			RecycleManager.instance.InstantiateGameObject(info.effects, target.position, target.rotation);
			GameObject newPlantOb = RecycleManager.instance.InstantiateGameObject(info.corruptedPrefab, transform.position, transform.rotation) as GameObject;
			bool noScore = false;
			corruptedThisTime++;
			// Example: with noScoreThisTime false, corruptions 1 to 3 score and the fourth sets
			// noScore.
			if( noScoreThisTime || corruptedThisTime > 3 )
			{
				noScore	=	true;
				Stats newPlantObStats = newPlantOb.GetComponent<Stats>();
				if( newPlantObStats )
				{
					newPlantObStats.noScoreThisTime = true;
				}
			}
            if (activeCorruptionEffect)
            {
                RecycleManager.instance.Recycle(activeCorruptionEffect);
                activeCorruptionEffect = null;
            }
            if (targetPlant.field) {
                Field targetField = targetPlant.field;
                Plant newPlant = newPlantOb.GetComponent<Plant>();
                targetField.plant = newPlant;
                GameEventManager.instance.OnPlantMutated(targetField, targetPlant, newPlant);

                if (NetworkManager.connected)
                {
                    if( !photonView )
                    {
                        Debug.LogError("No photonView!");
                    }
                    if( !targetField)
                    {
                        Debug.LogError("No targetField!");
                    }
                    if( !targetField.photonView )
                    {
                        Debug.LogError("No photon view on targetField");
                    }
                    photonView.RPC("RPCCompleteCorruption", PhotonTargets.Others, newPlant.photonView.viewID, targetField.photonView.viewID, noScore );
                }
            }
			if (sound) sound.Play("complete corruption");
			RecycleManager.instance.Recycle(target.gameObject, true);
		}
		
		mode = Mode.IDLE;
	}

	/// <summary>
	/// Client side: rebuilds the replacement with the master's viewID and carries over its noScore
	/// flag. It finds the old plant through the field, not through target.
	/// </summary>
	[RPC]
	void RPCCompleteCorruption( int obID, int fieldID, bool noScore ) {
		Corrupted info = corruptions[0];
		
		PhotonView view = PhotonView.Find( fieldID );
		if( view ) {
            Field field = view.GetComponent<Field>();
			if( field ) {
                Plant oldPlant = field.plant;
				
				if(oldPlant)
				{
					RecycleManager.instance.InstantiateGameObject(info.effects, oldPlant.transform.position, oldPlant.transform.rotation);
				}
				
				GameObject newPlantOb = RecycleManager.instance.InstantiateGameObject(info.corruptedPrefab, transform.position, transform.rotation, obID) as GameObject;

				Stats newPlantObStats = newPlantOb.GetComponent<Stats>();
				if( newPlantObStats )
				{
					newPlantObStats.noScoreThisTime = noScore;
				}

				
				Plant newPlant = newPlantOb.GetComponent<Plant>();
				field.plant = newPlant;
                GameEventManager.instance.OnPlantMutated(field, oldPlant, newPlant);
				
				if(oldPlant)
				{
					RecycleManager.instance.Recycle(oldPlant.gameObject, true);
				}
				
				if (sound) sound.Play("complete corruption");
			} else {
				Debug.Log ("Object with photon view ID: "+fieldID+" does not have a Field");
			}
		} else {
			Debug.Log ("COULD NOT FIND TARGET FIELD: "+fieldID);
		}
        if (activeCorruptionEffect && RecycleManager.instance)
        {
            RecycleManager.instance.Recycle(activeCorruptionEffect);
            activeCorruptionEffect = null;
        }

	}
	
	/// <summary>
	/// Calls HelpDefendAgainst on every other AI within callForHelpRange. A call at time 10.0
	/// blocks further calls until after 13.0.
	/// </summary>
	public override void IAmBeingAttackedBy(Transform _attacker, float amount) {
		base.IAmBeingAttackedBy(_attacker, amount);
		if (NetworkManager.time-lastHelpCall>3.0f) {
			Object[] ais = FindObjectsOfType(typeof(AI));
			foreach (AI ai in ais) {
				if (ai != this) {
					if ((ai.transform.position - transform.position).magnitude < callForHelpRange) {
						ai.HelpDefendAgainst(_attacker, amount);
					}
				}
			}
			lastHelpCall = NetworkManager.time;
		}
	}

	/// <summary>
	/// Within corruptRange while approaching, turns toward the plant by turnDelay * angularSpeed. A
	/// NaN result is logged and leaves the rotation unchanged.
	/// </summary>
	public override void TurnToTarget() {
		if (mode == Mode.GET_IN_RANGE && target) {
			float d = (target.position - transform.position).magnitude;
			if (d < corruptRange) {
				facePosition = target.position;
				Vector3 d2 = facePosition - transform.position; d2.y = 0;
				if (d2.magnitude > 0.01f) {
					Quaternion q = Quaternion.LookRotation(d2);
					Quaternion res = McTools.RotateBy(transform.rotation, q, turnDelay * agent.angularSpeed);
					if (float.IsNaN(res.w) || float.IsNaN(res.x) || float.IsNaN(res.y) || float.IsNaN(res.z)) {
						Debug.LogError(name+" had a NaN rotation vector: "+res+" pos: "+transform.position+" dest: "+agent.destination+" dir: "+d2+" delta: "+Time.deltaTime);
						return;
					} else {
						transform.rotation = res;
						agent.updateRotation = true;
					}
				}
				return;
			}
		}
		base.TurnToTarget();
	}

	/// <summary>
	/// Only the master runs the mode loop. In GET_IN_RANGE, a facing error above one degree just
	/// breaks, and AIAlwaysUpdate keeps turning the corruptor.
	/// </summary>
	public override void AIUpdate ()
	{
		base.AIUpdate ();
		if (!NetworkManager.isMaster) { return; }
		
		switch (mode)
		{
			case Mode.GET_IN_RANGE:
			{
				if (!target) {
					mode = Mode.IDLE;
					return;
				}
				float d = (target.position - transform.position).magnitude;
				if (d > corruptRange) {
					MoveTo(target.position);
					Think(1.0f);	// more thoughts (tasks)
					return;
				} else {
					Vector3 dir = target.transform.position - transform.position;
					dir.y = 0;
					float angle =  Mathf.Abs(Quaternion.Angle(transform.rotation, Quaternion.LookRotation(dir, Vector3.up)));
					if (angle <= 1) {
						StartCorruption();
						return;
					}
				}
				break;
			}
			case Mode.CORRUPTING:
			{
				CompleteCorruption();
				return;
			}
			case Mode.IDLE:
			{
				FindTarget();
				if (!target) {
					ResumeMovement();
					Wander();
				}
				return;
			}
		}
	}

	/// <summary>
	/// Each frame, lerps toward the plant with t = angularSpeed * deltaTime. The magnitude &gt; 0
	/// check avoids LookRotation on a zero vector.
	/// </summary>
	public override void AIAlwaysUpdate() {
		base.AIAlwaysUpdate();
		if (!NetworkManager.isMaster) { return; }

		if (mode == Mode.GET_IN_RANGE && target != null) {
			Vector3 dir = target.position - transform.position;
			dir.y = 0;
			if (dir.magnitude <= corruptRange && dir.magnitude > 0) {
				Quaternion res = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(dir, Vector3.up), agent.angularSpeed*Time.deltaTime);
				if (float.IsNaN(res.w) || float.IsNaN(res.x) || float.IsNaN(res.y) || float.IsNaN(res.z)) {
					Debug.LogError(name+" had a NaN rotation vector: "+res+" pos: "+transform.position+" dest: "+agent.destination+" dir: "+dir+" delta: "+Time.deltaTime);
					return;
				} else {
					transform.rotation = res;
					agent.updateRotation = true;
				}
			}
		}
	}

	public override void GUIStuff() {
		base.GUIStuff();
	}

	public void OnDrawGizmos() {
		if (targetPlant)
			Gizmos.DrawLine(transform.position, targetPlant.transform.position);
	}

	/// <summary>
	/// Clears per-life state, unlocks the target plant and recycles the active effect so a reused
	/// instance starts IDLE with a zero corruption count.
	/// </summary>
	public override void AIOnRecycling()
	{
		base.AIOnRecycling();
		StopAllCoroutines();
		if (targetPlant) {
			targetPlant.Unlock();
			targetPlant = null;
		}
		corruptedThisTime = 0;
		mode = Mode.IDLE;
		
		if(activeCorruptionEffect && RecycleManager.instance)
		{
			RecycleManager.instance.Recycle(activeCorruptionEffect);
			activeCorruptionEffect = null;
		}
	}

	/// <summary>
	/// Unlocks the plant and destroys the effect when this object is destroyed rather than
	/// recycled.
	/// </summary>
	public override void OnDestroyStats ()
	{
		base.OnDestroyStats ();
		if (targetPlant) {
			targetPlant.Unlock();
			targetPlant = null;
		}
		if(activeCorruptionEffect) {
			Destroy(activeCorruptionEffect);
		}
	}
}
