/*
 * Drives a wandering enemy that seeks out others of its kind and merges with them. It grows after
 * each merge and becomes the evolveInto prefab once enough have joined. On the master client,
 * AIUpdate runs a small state machine: IDLE wanders, or after five seconds alive looks for the
 * nearest AIWormling, and GO_TO_TARGET walks to that partner and calls TryToMutate when close. A
 * child trigger made in Wakeup also sends contacts to WormlingTriggerHit; either path consumes the
 * partner and calls EvolvingAction, which sets EVOLVING so a later AIUpdate runs EvolvingComplete.
 * Other clients mirror each step through the RPC methods, and AIOnRecycling resets everything for
 * reuse.
 */
using UnityEngine;

public class AIWormling : AI
{
    public GameObject combineEffect;
    public LayerMask wormlings;
    /// <summary>
    /// Number of wormlings a merged body must represent before it evolves. evolveCount starts at 1
    /// and gains one per merge, so with 3 the second merge triggers the evolution.
    /// </summary>
    public int wormlingsNeeded = 3;
    
    /// <summary>
    /// Set while a merge is in progress. TryToMutate and WormlingTriggerHit refuse to absorb a
    /// wormling with this set, so a wormling that is mid-merge is not taken by a third one.
    /// </summary>
    internal bool evolving = false;
    internal int evolveCount = 1;
   
    private enum Mode
    {
        IDLE,
        GO_TO_TARGET,
        EVOLVING
    }
    [SerializeField]
    private Mode mode = Mode.IDLE;
    /// <summary>
    /// Target size multiplier, compounded by bloatScalePerWorm at each merge that does not evolve:
    /// 1, then 1.5, then 2.25 with the default.
    /// </summary>
    private float bloatScale = 1;
    public float bloatScalePerWorm = 1.5f;
    public GameObject evolveInto;
    public float seekDistance = 10;
    private Vector3 baseScale;
    /// <summary>
    /// Seconds since Startup or recycling, summed in AIAlwaysUpdate; IDLE only searches for
    /// partners once this exceeds 5.
    /// </summary>
    private float aliveTime = 0;

    /// <summary>
    /// NetworkManager.time of the last growth step; AIAlwaysUpdate lerps the scale from this moment
    /// over one second.
    /// </summary>
    float mergeTime;

    public override void Attack(Collider _target)
    {
        base.Attack(_target);
        // Mode follows whether the base call left a target set.
        if (target != null)
        {
            mode = Mode.GO_TO_TARGET;
        }
        else
        {
            mode = Mode.IDLE;
        }
    }

    void WanderingAction()
    {
        // insideUnitSphere times 10, with y zeroed, gives a horizontal offset of at most 10 units
        // around the current position.
        Vector3 movement = 10 * Random.insideUnitSphere;
        movement.y = 0;
        MoveTo(transform.position + movement);
        Think(3);
        // Back to IDLE so the next AIUpdate chooses again between wandering and seeking.
        mode = Mode.IDLE;
        ResumeMovement();
    }


    void EvolvingAction()
    {
        if (Level.instance.Ended())
        {
            return;
        }

        // Marks this wormling as mid-merge before anything else, so the partner checks elsewhere
        // reject it from now on.
        evolving = true;
        StopMovement();
        if (combineEffect)
        {
            RecycleManager.instance.InstantiateGameObject(combineEffect, transform.position, transform.rotation);
        }

        
        if (!dead)
        {
            animQueue.Play("bloat");
            // The bloat clip's length is passed to Think. The EVOLVING mode set below then makes a
            // later master AIUpdate call EvolvingComplete.
            Think(animQueue.anim["bloat"].length);
        }


        if (NetworkManager.connected && photonView)
        {
            photonView.RPC("RPCEvolvingAction", PhotonTargets.Others);
        }

        mode = Mode.EVOLVING;
    }

    [RPC]
    void RPCEvolvingAction()
    {
        if (combineEffect)
        {
            RecycleManager.instance.InstantiateGameObject(combineEffect, transform.position, transform.rotation);
        }
        animQueue.Play("bloat");
    }


    public override void Startup()
    {
        base.Startup();
        // Scale before any bloat. Both the lerp in AIAlwaysUpdate and the reset in AIOnRecycling
        // start from it.
        baseScale = transform.localScale;
        aliveTime = 0;
    }

    void EvolvingComplete()
    {
        if (!dead)
        {
            // Worked case with wormlingsNeeded 3: a fresh wormling at 1 merges to 2 and grows,
            // then merges again to 3 and evolves.
            evolveCount++;
            if (evolveCount >= wormlingsNeeded)
            {
                RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.splatterEffects, transform.position, transform.rotation);

                Vector3 spawnPosition = transform.position;

                NavMeshHit hit;
                // Only a prefab with a NavMeshAgent is snapped to the nearest NavMesh point within
                // 10 units, across all areas. If no point is found, it spawns at this wormling's
                // position.
                if (evolveInto.GetComponent<NavMeshAgent>() != null)
                {
                    if (NavMesh.SamplePosition(spawnPosition, out hit, 10,-1))
                    {
                        spawnPosition = hit.position;
                    }
                }




                GameObject evolvedObject = RecycleManager.instance.InstantiateGameObject(evolveInto, spawnPosition, transform.rotation);

                AI evolvedAIObject = evolvedObject.GetComponent<AI>();
                if (evolvedAIObject)
                {
                    evolvedAIObject.PlayBirthAnimation();
                }


                // noKillDeath and dead are set before listeners hear OnMutate and before
                // CombineWormling consumes this object.
                noKillDeath = true;
                dead = true;
                GameEventManager.instance.OnMutate(this, evolvedObject.GetComponent<Item>());
                if (NetworkManager.connected && photonView)
                {
                    PhotonView viewer = evolvedObject.GetComponent<PhotonView>();
                    // Hands the evolved object's viewID to the other clients, which pass it to
                    // their own InstantiateGameObject call.
                    photonView.RPC("RPCEvolvingComplete", PhotonTargets.Others, viewer.viewID, spawnPosition, transform.rotation);
                }
                CombineWormling();
            }
            else
            {
                bloatScale *= bloatScalePerWorm;

                if (NetworkManager.connected && photonView)
                {
                    photonView.RPC("RPCEvolvingStage", PhotonTargets.Others);
                }

                // Restarting mergeTime makes the lerp grow again from baseScale to the new
                // bloatScale over one second, rather than from the previous size.
                mergeTime = NetworkManager.time;
                mode = Mode.IDLE;
                // Clearing evolving and returning to IDLE lets this larger wormling seek and
                // absorb again.
                evolving = false;
                Think(1);

                GameEventManager.instance.OnMutate(this, this);
            }




        }
    }

    [RPC]
    void RPCEvolvingStage()
    {
        // Mirrors the master's growth step so that evolveCount and bloatScale on clients match the
        // master's.
        bloatScale *= bloatScalePerWorm;
        evolveCount++;
        GameEventManager.instance.OnMutate(this, this);
    }

    [RPC]
    void RPCEvolvingComplete(int viewID, Vector3 position, Quaternion rotation)
    {
        GameObject evolvedObject = RecycleManager.instance.InstantiateGameObject(evolveInto, position, rotation, viewID);
        AI evolvedAIObject = evolvedObject.GetComponent<AI>();
        if (evolvedAIObject)
        {
            evolvedAIObject.PlayBirthAnimation();
        }

        GameEventManager.instance.OnMutate(this, evolvedObject.GetComponent<Item>());
    }

    public override void AIAlwaysUpdate()
    {
        base.AIAlwaysUpdate();
        
        

        aliveTime += alwaysUpdateDelta;

        // Wormlings that have never merged (bloatScale 1) never have their scale written.
        // Vector3.Lerp clamps t to 0..1, so full size is reached one second after mergeTime; for
        // example, 0.5 s after a first merge the body is 1.25 times baseScale.
        if (bloatScale > 1.0f)
        {
            transform.localScale = Vector3.Lerp(baseScale, baseScale * bloatScale, NetworkManager.time - mergeTime);
        }

    }

    public void WormlingTriggerHit(Collider col)
    {
        // The Unity null check catches a wormling destroyed before this call.
        if (!this)
        {
            return;
        }

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (mode == Mode.EVOLVING)
        {
            return;
        }

        // Only the master decides merges; clients learn of them through the RPCs.
        if (!NetworkManager.isMaster)
        {
            return;
        }


        // A matching layer is the first filter. The AIWormling is then looked up on the collider's
        // rigidbody, falling back to attachedRigidbody.
        if (col.gameObject.layer == gameObject.layer)
        {
            Rigidbody b = col.rigidbody;
            if (!b)
            {
                b = col.attachedRigidbody;
            }
            if (b)
            {
                AIWormling AIwormling = b.GetComponent<AIWormling>();
                // Only a partner with an equal or lower count is absorbed, so the larger body
                // survives. On a tie, the wormling whose check runs first absorbs the other,
                // because it is then marked evolving.
                if (AIwormling && !AIwormling.evolving && AIwormling.evolveCount <= evolveCount)
                {
                    AIwormling.CombineWormling();
                    EvolvingAction();
                }
            }
        }
    }

    public override void Wakeup()
    {
        base.Wakeup();

        // Builds a child trigger sphere of radius 0.5 at the wormling's pose and links it back
        // through WormlingTrigger.wormling. This gives merges a contact path in addition to the
        // distance check in AIUpdate.
        GameObject obj = new GameObject();
        obj.name = "wormling trigger";
        obj.transform.parent = transform;
        obj.transform.position = transform.position;
        obj.transform.rotation = transform.rotation;
        SphereCollider col = obj.AddComponent<SphereCollider>();
        col.isTrigger = true;
        col.radius = 0.5f;
        WormlingTrigger trig = obj.AddComponent<WormlingTrigger>();
        trig.wormling = this;
    }



    public override void AIUpdate()
    {
        base.AIUpdate();

        if (!NetworkManager.isMaster)
        {
            return;
        }

        if (Level.instance.Ended())
        {
            return;
        }

        // EVOLVING is finished here on the first master update after EvolvingAction, before the
        // switch runs.
        if (mode == Mode.EVOLVING)
        {
            EvolvingComplete();
            return;
        }

        switch (mode)
        {
            case Mode.IDLE:
                ExcludeTarget(transform,true);
                // Seeking starts only after five seconds alive. Before that, and whenever
                // FindClosestTarget finds no AIWormling on the wormlings layer within
                // seekDistance, the wormling wanders.
                if (aliveTime > 5)
                {
                    SetTarget(FindClosestTarget(wormlings, seekDistance, 0,typeof(AIWormling)));
                    if (target)
                    {
                        mode = Mode.GO_TO_TARGET;
                        
                    }
                    else
                    {
                        WanderingAction();
                    }
                }
                else
                {
                    WanderingAction();
                }
                break;
            case Mode.GO_TO_TARGET:
                if (!target)
                {
                    mode = Mode.IDLE;
                }
                else
                {
                    Debug.DrawLine(transform.position, target.position, Color.green);
                    // Merge range grows with size: 0.5 units at evolveCount 1, 1.0 at 2, and 1.5
                    // at 3.
                    if ((target.transform.position - transform.position).magnitude < 0.5f * evolveCount)
                    {
                        TryToMutate();
                    }
                    else
                    {
                        MoveTo(target.transform.position);
                        Think(1);
                    }
                }
                break;
        }
    }

    public void CombineWormling()
    {

        // The same pair, noKillDeath then Consume, is used whether this wormling is absorbed or
        // evolves away.
        noKillDeath = true;
        Consume();


    }

    public void TryToMutate()
    {
        if (target)
        {
            AIWormling wormlingTarget = target.GetComponent<AIWormling>();
            if (wormlingTarget)
            {
                // Bails out if either side is dead, the partner is mid-merge, or the partner has
                // merged more times than this one. Otherwise the partner is consumed and this
                // wormling starts evolving.
                if (wormlingTarget.dead)
                {
                    return;
                }

                if (wormlingTarget.evolving)
                {
                    return;
                }

                if (dead)
                {
                    return;
                }

                if (wormlingTarget.evolveCount > evolveCount)
                {
                    return;
                }

                wormlingTarget.CombineWormling();
                EvolvingAction();

                
            }
        }
    }

    public void OnDrawGizmos()
    {
        if (target)
        {
            Gizmos.DrawLine(transform.position, target.transform.position);
        }
    }

    public override void AIOnRecycling()
    {
        base.AIOnRecycling();
        // Returns every merge field to its fresh value, so a pooled wormling comes back at base
        // size with count 1. mergeTime needs no reset because a bloatScale of 1 disables the lerp.
        mode = Mode.IDLE;
        target = null;
        evolving = false;
        noKillDeath = false;


        bloatScale = 1;
        evolveCount = 1;
        aliveTime = 0;
        transform.localScale = baseScale;
    }

    public override void GUIStuff()
    {
        base.GUIStuff();
    }




}
