/*
 * Runs an AI that walks toward the nearest attractor and, once it is close enough long enough or
 * has been idle too long, roots itself in place. It disables its NavMeshAgent, plays an activation
 * animation, then doubles its booster range and switches its Spawner on. The master client makes
 * the decisions, and RPCs repeat the start and completion of toxifying on other clients. Wakeup
 * records the baseline booster range and avoidance setting so recycling can restore them.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIToxifier : AI {

	[SerializeField]  Mode mode;
	public float getWithinRange = 25;
	public List<GameObject> spawns;
	public float spawnDelay = 10f;
	/// <summary>
	/// Reference time for the boredom timers. It is reset when no attractor is found or the
	/// attractor cannot be reached.
	/// </summary>
	float toxifierSpawnTime;
	public Booster booster;
	public LayerMask helpers;
	public float autoToxifyTime;
	public LayerMask attractor;

	/// <summary>
	/// Booster range before toxifying. It is doubled while spawning and restored on recycling.
	/// </summary>
	int baseRange;
	ObstacleAvoidanceType baseAvoidance;
	Spawner spawner;
	/// <summary>
	/// Time of the last help call, limiting calls to one every 3 s.
	/// </summary>
	float lastHelpCall;
	float callForHelpRange=15f;

	enum Mode
	{
		IDLE,
		GET_IN_RANGE,
		SPAWNING,
		TOXIFYING
	}

	void Wander()
	{
		Vector3 targetWanderPosition = 10 * Random.insideUnitSphere;
		targetWanderPosition.y = 0;
		MoveTo(transform.position + targetWanderPosition);
		Think(3f);
		mode = Mode.IDLE;
	}

	/// <summary>
	/// With autoToxifyTime 40, the creature toxifies anywhere after 40 s. Within getWithinRange of
	/// an attractor it toxifies after 10 s (a quarter) and paces about until then.
	/// </summary>
	void FindTarget()
	{
		if (NetworkManager.time > toxifierSpawnTime + autoToxifyTime)
		{
			Debug.Log("Bored, toxifying");
			StartToxify();
		}
		else
		{
			Collider g = FindClosestTarget(attractor, 100);
			if (g)
			{
				if (g != targetCollider)
				{
					SetTarget(g);
				}
				else
				{
					// An unreachable attractor restarts the timer, so it does not count toward
					// toxifying.
					if (!CheckPathToTarget(getWithinRange))
					{
						toxifierSpawnTime = NetworkManager.time;
					}
				}
				ResumeMovement();
			}
			if (target)
			{
				if ((target.transform.position - transform.position).magnitude < getWithinRange)
				{
					if (NetworkManager.time > toxifierSpawnTime + autoToxifyTime / 4)
					{
						StartToxify();
					}
					else
					{
						//pace about!
						Wander();
					}
				}
				else
				{
					MoveTo(target.transform.position);
					Think(1f);
				}
			}
			else
			{
				//pace about!
				toxifierSpawnTime = NetworkManager.time;
				Wander();
				Think(3f);
			}
		}
	}

	/// <summary>
	/// Stopping and disabling the agent keeps the creature fixed during activation. TOXIFYING then
	/// makes the next master update call CompleteToxify.
	/// </summary>
	void StartToxify()
	{
		StopMovement();
		agent.velocity = Vector3.zero;
		agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
		agent.enabled = false;

		sound.Play("startup");

		if (!dead)
		{
			animQueue.Play("activate");
			sound.Play("activate");
			Think(animQueue.GetLength("activate"));
			mode = Mode.TOXIFYING;

			if (NetworkManager.connected && photonView)
			{
				photonView.RPC("RPCStartToxify", PhotonTargets.Others);
			}
		}
	}

	[RPC]
	void RPCStartToxify()
	{
		sound.Play("startup");

		if (!dead)
		{
			animQueue.Play("activate");
			sound.Play("activate");
			mode = Mode.TOXIFYING;
			Think(animQueue.GetLength("activate"));
		}
	}

	void CompleteToxify()
	{
		if (!dead)
		{
			animQueue.Play("toxifying");
			sound.Play("toxifying");
			booster.range = baseRange * 2;
			spawner.isSpawning = true;
			mode = Mode.SPAWNING;

			if (NetworkManager.connected && photonView)
			{
				photonView.RPC("RPCCompleteToxify", PhotonTargets.Others);
			}
		}
	}

	[RPC]
	void RPCCompleteToxify()
	{
		animQueue.Play("toxifying");
		sound.Play("toxifying");
		booster.range = baseRange * 2;
		spawner.isSpawning = true;
		mode = Mode.SPAWNING;
	}

	public override void Wakeup()
	{
		base.Wakeup();
		baseAvoidance = agent.obstacleAvoidanceType;
		baseRange = booster.range;
		spawner = GetComponent<Spawner>();
		spawner.isSpawning = false;
	}

	/// <summary>
	/// The timer is set before base startup so the boredom clock starts at spawn.
	/// </summary>
	public override void Startup()
	{
		toxifierSpawnTime = NetworkManager.time;
		base.Startup();
		booster.Enable();	
	}

	public float GetSpawnTime()
	{
		return spawnDelay;
	}

	/// <summary>
	/// Asks every other AI within callForHelpRange to defend it, at most once every 3 s.
	/// </summary>
	public override void IAmBeingAttackedBy(Transform _attacker, float amount)
	{
		base.IAmBeingAttackedBy(_attacker, amount);

		if (NetworkManager.time - lastHelpCall > 3f)
		{
			AI[] ai = FindObjectsOfType(typeof(AI)) as AI[];
			foreach (AI a in ai)
			{
				if (a != this)
				{
					if ((a.transform.position - transform.position).magnitude < callForHelpRange)
					{
						a.HelpDefendAgainst(_attacker, amount);
					}
				}
			}

			lastHelpCall = NetworkManager.time;
		}
	}

	public override void AIUpdate()
	{
		base.AIUpdate();

		// The base update runs on every client, but only the master changes the mode.
		if (!NetworkManager.isMaster) return;

		switch (mode)
		{
			case Mode.SPAWNING:

				break;
			case Mode.TOXIFYING:
				CompleteToxify();
				break;
			case Mode.IDLE:
				FindTarget();
				break;
		}
	}

	public override void AIOnRecycling()
	{
		base.AIOnRecycling();

		StopAllCoroutines();
		mode = Mode.IDLE;
		if (booster)
		{
			booster.range = baseRange;
		}
		if (agent)
		{
			agent.enabled = true;
			agent.obstacleAvoidanceType = baseAvoidance;
		}
		toxifierSpawnTime = NetworkManager.time;
		if (spawner)
		{
			spawner.isSpawning = false;
		}
	}

	public override void GUIStuff()
	{
		base.GUIStuff();
	}

	/// <summary>
	/// A new master inheriting a spawning creature halts its agent, matching the stopped state of
	/// the previous master.
	/// </summary>
	public override void AIOnMasterClientSwitched(PhotonPlayer newMaster)
	{
		//If we are taking control of a toxifier that was spawning, then we need to stop it
		if (mode == Mode.SPAWNING)
		{
			//stop it
			StopMovement();
			agent.velocity = Vector3.zero;
			agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
			agent.enabled = false;
		}
	}
}
