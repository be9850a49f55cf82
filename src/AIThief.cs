/*
 * Runs a creature AI as a state machine: every AIUpdate reads the current Mode, acts, sets the
 * next Mode and calls Think with a delay before the next decision. The creature looks for seed or
 * fruit pickups, walks to one, grabs it, and plays eat and then bloat animations. It then spawns
 * the evolved prefab listed for the eaten pickup type, either replacing itself or launching the
 * new object away. Otherwise it chases harvestables, wanders, carries stored fruit to a sell
 * point, follows goto orders and is held within tetherRange of its tether. Only the owning client
 * runs AIUpdate, and RPCs repeat the grab, bloat and evolution on the other clients.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIThief : AI {


    /// <summary>
    /// Searched in order for the first entry whose type matches consumedFruit. If no entry matches,
    /// entry 0 is used.
    /// </summary>
    public List<Evolved> evolutions;
    /// <summary>
    /// Copied from seedTarget when the creature comes within 1 unit of it. The GRABBING_SEED step
    /// then eats it.
    /// </summary>
    Pickup seedToGrab;
    /// <summary>
    /// The pickup being chased. AIUpdate clears it when another eater has flagged it consuming or
    /// it has been deactivated.
    /// </summary>
    Pickup seedTarget;
    /// <summary>
    /// Type of the last pickup eaten, set in GrabSeed and RPCGrabSeed. It chooses the evolution
    /// prefab on both the owner and remote copies.
    /// </summary>
    Pickup.PickupType consumedFruit;

    //Layers
    public LayerMask seed;
    /// <summary>
    /// Layers searched for harvest targets while IDLE.
    /// </summary>
    public LayerMask harvestable;
    public LayerMask mom;
    public LayerMask defenders;

    /// <summary>
    /// Passed with collectFruit and collectSeed to FindClosestUnlockedSeed to filter which pickups
    /// count.
    /// </summary>
    public bool collectResource;

    /// <summary>
    /// Optional point where the splatter and the evolved object appear. Without it the creature's
    /// own transform is used, and its forward also sets the launch direction.
    /// </summary>
    public Transform spawnPosition;

    /// <summary>
    /// Current state, kept private but shown in the inspector through SerializeField.
    /// </summary>
    [SerializeField] Mode mode;
    public float safeRange = 20;
    public float callForHelpRange = 15f;
    /// <summary>
    /// When above zero, this replaces the bloat length as the wait before EvolvingComplete. A
    /// non-lethal evolution then waits only the rest of the bloat: with a 2 s bloat and a 0.5 s
    /// delay, the creature waits 0.5 s, spawns, then waits 1.5 s.
    /// </summary>
    public float spawnAnimationDelay;

    public bool collectFruit = true;
    public bool collectSeed = true;
    /// <summary>
    /// If true, evolving marks this creature dead and consumes it. If false, the spawn is launched
    /// away, the creature carries on, and it stops eating once more than 100 enemies exist.
    /// </summary>
    public bool dieOnMutate = true;

    /// <summary>
    /// Seconds into the eat animation before the seed is hidden, multiplied by the animation's
    /// speed: 0.5 at speed 2 gives 1 s.
    /// </summary>
    public float eatTimeBeforeSeedDisappears = 0.5f;
    /// <summary>
    /// The pickup currently being eaten. ConsumeSeed hides it, EvolvingComplete recycles it, and
    /// OnDestroyStats releases it if the creature dies first.
    /// </summary>
    Pickup eatingSeed;

    /// <summary>
    /// Destination set by CommandGoto and used by GOTO_ORDER and the tether check.
    /// </summary>
    Vector3 gotoTarget;

    enum Mode
    {
        IDLE,
        TO_HARVEST,            // Seek harvestables
        TO_SEED,               // Seek seed
        ONWAY_TO_SEED,        // Go for seed
        GRABBING_SEED,         // Grab seed
        TO_WANDER,
        WANDERING,              // Wander
        RETREATING,             // Make a run for it!
        /// <summary>
        /// Entered after the bloat. The next AIUpdate then spawns the evolution.
        /// </summary>
        EVOLVING,               // Play Evolution
        /// <summary>
        /// Entered when eating starts. The next AIUpdate then starts the bloat.
        /// </summary>
        EVOLVING_EAT,
        RETURN_HOME,            // don't wander too far
        SELL_FRUIT,
        /// <summary>
        /// Both tether stops play an animation, then switch to RETURN_HOME.
        /// </summary>
        TETHER_STOP,
        TETHER_STOP_ANGRY,
        GOTO_ORDER
    }




    /// <summary>
    /// Pairs a pickup type with the prefab to spawn after eating it. Serializable so the list can
    /// be edited in the inspector.
    /// </summary>
    [System.Serializable]
    public class Evolved
    {
        public Pickup.PickupType type;
        public GameObject evolvedPrefab;
    }

    /// <summary>
    /// Clears the consuming flag on a seed that was not finished, so other eaters' target checks,
    /// which skip consuming pickups, can pick it up again.
    /// </summary>
    public override void OnDestroyStats()
    {
        base.OnDestroyStats();
        if (eatingSeed && eatingSeed.consuming)
        {
            eatingSeed.consuming = false;
        }
    }

    /// <summary>
    /// Picks a random nearby point, moves there and returns to IDLE, so the next decision starts
    /// fresh and WANDERING lasts only one step.
    /// </summary>
    void WanderingAction()
    {
        Vector3 targetWanderPosition;

        if (tethered)
        {
            // A tethered wanderer aims at a point on a ring around the tether at 25–50% of
            // tetherRange. For example, tetherRange 20 gives 5 to 10 units.
            targetWanderPosition = McTools.OnUnitCircle() * tetherRange * (0.25f + Random.value * 0.25f);
            targetWanderPosition.y = 0;
            targetWanderPosition = tether.position + targetWanderPosition;
        }
        else
        {
            // Untethered, the offset is flattened from a sphere of radius 10, so the target lies
            // up to 10 units away horizontally.
            targetWanderPosition = 10 * Random.insideUnitSphere;
            targetWanderPosition.y = 0;
            targetWanderPosition = transform.position + targetWanderPosition;
        }

        // An untethered creature more than 20 units from the shuttle walks back toward it instead
        // of wandering.
        if (!tethered && Shuttle.instance)
        {
            if ((transform.position - Shuttle.instance.transform.position).magnitude > 20)
            {
                MoveTo(Shuttle.instance.transform.position);
                Think(1 + Random.value);
                mode = Mode.IDLE;
                return;
            }
        }

        MoveTo(targetWanderPosition);
        Think(1 + Random.value);
        mode = Mode.IDLE;
    }

    /// <summary>
    /// Starts the eat stage. The mode change makes the next AIUpdate call EvolvingBloat, after
    /// waiting the full eat length.
    /// </summary>
    void EvolvingAction()
    {
        //Evolve to bigger
        StopMovement();

        animQueue.Play("eat");
        mode = Mode.EVOLVING_EAT;
        // ConsumeSeed runs partway through the eat animation, so the seed vanishes while the
        // creature is still chewing.
        Invoke("ConsumeSeed", eatTimeBeforeSeedDisappears * animQueue.anim["eat"].speed);
        Think(animQueue.anim["eat"].length);
    }

    /// <summary>
    /// Hides the eaten seed and releases its consuming flag. The object stays deactivated rather
    /// than destroyed until EvolvingComplete recycles it.
    /// </summary>
    void ConsumeSeed()
    {
        if (eatingSeed)
        {
            if (eatingSeed.gameObject)
            {
                eatingSeed.consuming = false;
                eatingSeed.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Plays the bloat on the owner and on remote copies, then sets EVOLVING so the next AIUpdate
    /// finishes the evolution. The mode is set even when the creature is dead.
    /// </summary>
    void EvolvingBloat()
    {
        if (isMyNetworkObject && NetworkManager.connected)
        {
            photonView.RPC("RPCEvolvingBloat", PhotonTargets.Others);
        }

        if (!dead)
        {
            animQueue.Play("bloat");
            if (spawnAnimationDelay > 0)
            {
                Think(spawnAnimationDelay);
            }
            else
            {
                float t = animQueue.GetLength("bloat");
                Think(t);
            }
        }
        mode = Mode.EVOLVING;
    }

    /// <summary>
    /// Remote copy of the bloat. It always waits the full bloat length, because spawnAnimationDelay
    /// applies only on the owner.
    /// </summary>
    [RPC]
    void RPCEvolvingBloat()
    {
        if (!dead)
        {
            animQueue.Play("bloat");
            Think(animQueue.GetLength("bloat"));
        }
        mode = Mode.EVOLVING;
    }

    /// <summary>
    /// Final stage on the owner. It picks the prefab for consumedFruit, spawns splatter and the
    /// evolved object at the spawn point, and passes on waveSpawn and noScoreThisTime. It then
    /// either mutates (dies) or launches the spawn, mirrors this on other clients and recycles the
    /// eaten seed.
    /// </summary>
    void EvolvingComplete()
    {
        if (!dead)
        {
            GameObject evolvedPrefab = null;
            for (int i = 0; i < evolutions.Count; i++)
            {
                if (evolutions[i].type == consumedFruit)
                {
                    evolvedPrefab = evolutions[i].evolvedPrefab;
                    break;
                }
            }
            // Fallback: an unmatched pickup type evolves into the first listed prefab.
            if (evolvedPrefab == null)
            {
                if (evolutions.Count < 1)
                {
                    Debug.LogError(name + " cannot evolve - no evolutions set ");
                }
                evolvedPrefab = evolutions[0].evolvedPrefab;
            }

            Transform sp = spawnPosition ? spawnPosition : transform;
            RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.splatterEffects, sp.position, sp.rotation);
            GameObject spawnedObject = RecycleManager.instance.InstantiateGameObject(evolvedPrefab, sp.position, sp.rotation);
            PhotonView newone = spawnedObject.GetComponent<PhotonView>();

            if (!newone)
            {
                Debug.LogWarning("NO PHOTON VIEW FOUND ON: "+evolvedPrefab.name);
            }

            // A cocoon takes waveSpawn directly. Any other result receives it through its AI
            // component, if it has one.
            Cocoon cocoon = spawnedObject.GetComponent<Cocoon>();
            if (cocoon)
            {
                cocoon.waveSpawn = waveSpawn;
            }
            else
            {
                AI childAI = spawnedObject.GetComponent<AI>();
                if (childAI)
                {
                    childAI.waveSpawn = waveSpawn;
                }
            }

            if (noScoreThisTime)
            {
                Stats s = spawnedObject.GetComponent<Stats>();
                if (s)
                {
                    s.noScoreThisTime = true;
                }
            }

            // Stays zero when the creature mutates, and is sent over the network either way.
            Vector3 forceDir = Vector3.zero;

            if (dieOnMutate)
            {
                noKillDeath = true;
                dead = true;
                GameEventManager.instance.OnMutate(this, spawnedObject.GetComponent<Item>());
            }
            else
            {
                GameEventManager.instance.OnSpawn(spawnedObject.GetComponent<Item>());

                // The default launch is backward and upward, 2 units per second back and 10 up. A
                // spawnPosition replaces it with 10 along its forward and no added lift.
                forceDir = transform.forward * -2;
                forceDir.y = 10;
                if (spawnPosition)
                {
                    forceDir = spawnPosition.forward * 10;
                }
                spawnedObject.rigidbody.isKinematic = false;
                spawnedObject.rigidbody.AddForce(forceDir, ForceMode.VelocityChange);
            }

            // Remote clients need the new object's viewID to create a matching networked copy, so
            // no RPC is sent without one.
            if (NetworkManager.connected && photonView && newone)
            {
                photonView.RPC("RPCEvolvingComplete", PhotonTargets.Others, newone.viewID, sp.position, sp.rotation, forceDir);
            }

            if (eatingSeed)
            {
                RecycleManager.instance.Recycle(eatingSeed.gameObject);
                eatingSeed = null;
            }

            if (dieOnMutate)
            {
                Consume();
            }
            else
            {
                mode = Mode.IDLE;

                ResumeMovement();
                // Waits whatever remains of the bloat after the shorter spawnAnimationDelay, with
                // 0.1 s as the floor.
                if (spawnAnimationDelay > 0)
                {
                    float t = animQueue.GetLength("bloat");
                    if (t > spawnAnimationDelay)
                    {
                        Think(t - spawnAnimationDelay);
                    }
                    else
                    {
                        Think(0.1f);
                    }
                }
                else
                {
                    Think(0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Remote side of EvolvingComplete. It rebuilds the same prefab choice from the consumedFruit
    /// that RPCGrabSeed set. It spawns with the sender's viewID, position and force so both clients
    /// share one object. The seed and this creature are not recycled here.
    /// </summary>
    [RPC]
    void RPCEvolvingComplete(int viewID, Vector3 pos, Quaternion rot, Vector3 force)
    {
        //get the evolution for this fruit
        GameObject evolvedPrefab = null;
        for (int i = 0; i < evolutions.Count; i++)
        {
            if (evolutions[i].type == consumedFruit)
            {
                evolvedPrefab = evolutions[i].evolvedPrefab;
                break;
            }
        }
        if (evolvedPrefab == null)
        {
            if (evolutions.Count < 1)
            {
                Debug.LogError(name + " cannot evolve - no evolutions set ");
            }
            evolvedPrefab = evolutions[0].evolvedPrefab;
        }

        RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.splatterEffects, pos, rot);
        GameObject spawnedObject = RecycleManager.instance.InstantiateGameObject(evolvedPrefab, pos, rot, viewID);

        if (noScoreThisTime)
        {
            Stats s = spawnedObject.GetComponent<Stats>();
            if (s)
            {
                s.noScoreThisTime = true;
            }
        }

        if (dieOnMutate)
        {
            noKillDeath = true;
            dead = true;
            GameEventManager.instance.OnMutate(this, spawnedObject.GetComponent<Item>());
        }
        else
        {
            GameEventManager.instance.OnSpawn(spawnedObject.GetComponent<Item>());

            spawnedObject.rigidbody.isKinematic = false;
            spawnedObject.rigidbody.AddForce(force, ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Decision loop, run in a fixed order. Remote copies leave first, and stale seed targets are
    /// dropped. The two evolution stages then take over, the tether is enforced, full fruit forces
    /// selling, and nearby pickups override most modes. Finally the mode switch acts.
    /// </summary>
    public override void AIUpdate()
    {
        // Objects with no PhotonView are not networked, so they still run their AI locally.
        if (!isMyNetworkObject && photonView)
        {
            return;
        }

        //if the target seed has been consumed, or is inactive, then forget the seed
        if (seedTarget)
        {
            if (seedTarget.consuming || !seedTarget.gameObject.activeInHierarchy)
            {
                seedTarget = null;
            }
        }
        if (debugThinking)
        {
            Debug.Log(name + " run AI loop: " + mode);
        }
        // The evolution stages return early, so tether and seed checks cannot interrupt eating.
        if (mode == Mode.EVOLVING)
        {
            EvolvingComplete();
            return;
        }
        if (mode == Mode.EVOLVING_EAT)
        {
            EvolvingBloat();
            return;
        }
        // A tether that was destroyed or deactivated either makes the creature explode or frees
        // it.
        if (tethered)
        {
            if (tether == null || !tether.gameObject.activeInHierarchy)
            {
                tether = null;
                if (explodeOnLoseTether)
                {
                    Explode(0);
                }
                else
                {
                    tethered = false;
                    if (debugThinking)
                        Debug.Log(name + " lost tether");
                    mode = Mode.IDLE; //reset mode
                }
                return; //explode or become free
            }
            else
            {
                // Modes that are already heading home, stopping or eating are left alone.
                if (mode != Mode.RETURN_HOME && mode != Mode.TETHER_STOP && mode != Mode.TETHER_STOP_ANGRY && mode != Mode.EVOLVING && mode != Mode.EVOLVING_EAT && mode != Mode.GRABBING_SEED && mode != Mode.SELL_FRUIT)
                {
                    Vector3 diff = transform.position - tether.position;
                    diff.y = 0;
                    float tr = tetherRange;
                    // Idle and wandering creatures are held to half the range, while chasing ones
                    // get the full range. For example, with tetherRange 20 the limits are 10 and
                    // 20, measured horizontally.
                    if (mode == Mode.IDLE || mode == Mode.WANDERING || mode== Mode.TO_WANDER)
                    {
                        tr = tr / 2;
                    }
                    if (diff.magnitude > tr)
                    {
                        // A chase may continue outside the range as long as its destination (seed,
                        // target or goto point) lies inside it.
                        bool extendedRange = false;
                        if (mode != Mode.IDLE && mode != Mode.TO_WANDER && mode != Mode.WANDERING)
                        {
                            if (mode == Mode.ONWAY_TO_SEED && seedTarget)
                            {                                
                                Vector3 diff2 = seedTarget.transform.position - tether.position;
                                diff2.y = 0;
                                if (diff2.magnitude < tr)
                                {
                                    extendedRange = true;
                                }
                            }
                            else if (target)
                            {
                                
                                Vector3 diff2 = target.position - tether.position;
                                diff2.y = 0;
                                if (diff2.magnitude < tr)
                                {
                                    extendedRange = true;
                                }
                            }
                            else if (mode == Mode.GOTO_ORDER)
                            {                                
                                Vector3 diff2 = gotoTarget - tether.position;
                                diff2.y = 0;
                                if (diff2.magnitude < tr)
                                {
                                    extendedRange = true;
                                }
                            }
                        }

                        // The stop turns angry when a seed was being chased. Think(0) runs the
                        // stop animation on the very next decision.
                        if (!extendedRange)
                        {
                            StopMovement();
                            SetAgentVelocity(Vector3.zero);
                            if (debugThinking)
                            {
                                Debug.Log(name + " tether triggered, mode: "+mode+" range: "+tr+" distance: "+diff.magnitude);
                            }
                            if (seedTarget)
                            {
                                mode = Mode.TETHER_STOP_ANGRY;
                            }
                            else
                            {
                                mode = Mode.TETHER_STOP;
                            }
                            target = null;
                            seedTarget = null;
                            Think(0);
                        }
                    }
                }
            }
        }


        // A full set of fruit sockets sends the creature to sell, whatever it was doing.
        if (mode != Mode.SELL_FRUIT)
        {
            if (fruitCollector && fruitCollector.fruitStored == fruitCollector.fruitSockets.Length)
            {
                mode = Mode.SELL_FRUIT;
            }
        }

        // Outside these committed modes, every update looks for a pickup, so a seed pre-empts
        // idling, harvesting and wandering.
        if (mode != Mode.TO_SEED && mode != Mode.RETURN_HOME && mode != Mode.TETHER_STOP && mode != Mode.TETHER_STOP_ANGRY && mode != Mode.ONWAY_TO_SEED && mode != Mode.GRABBING_SEED && mode != Mode.SELL_FRUIT && mode != Mode.GOTO_ORDER)
        {
            // && binds tighter than ||, so room in either the seed store or the fruit store starts
            // a search.
            if (seeds && seeds.seedStored < seeds.maxSeedStored || 
                fruitCollector && fruitCollector.fruitStored<fruitCollector.fruitSockets.Length)
            {
                // Searches within tetherRange around the tether, or 100 units around itself when
                // free.
                seedTarget = FindClosestUnlockedSeed(tethered?tether:transform, seed, tethered?tetherRange:100, collectFruit, collectSeed, collectResource, isEnemy);
                
                if (seedTarget)
                {
                    if (debugThinking)
                    {
                        Debug.Log(name + " found a seed " + seedTarget);
                    }

                    AttackTransform(seedTarget.transform);
                    ResumeMovement();
                    threatLevel = ThreatLevel.AGGRESSIVE;
                    mode = Mode.TO_SEED;
                }
                else
                {
                    seedTarget = null;
                }
            }
        }

        // Path destination checks run only while the creature is moving.
        if (!stopped)
        {
            CheckPathDestination();
        }

        switch (mode)
        {
            case Mode.TETHER_STOP:
                animQueue.Play("tethered");
                Think(animQueue.GetLength("tethered"));
                if (debugThinking)
                {
                    Debug.Log(name + " Tethered");
                }
                mode = Mode.RETURN_HOME;
                break;
            case Mode.TETHER_STOP_ANGRY:
                animQueue.Play("tethered angry");
                Think(animQueue.GetLength("tethered angry"));
                if (debugThinking)
                {
                    Debug.Log(name + " Tethered angry");
                }
                mode = Mode.RETURN_HOME;
                break;
            // Any stored fruit is sold first. Otherwise the creature picks a harvestable within
            // tetherRange of the tether, or 30*30 = 900 units when free. It chases only targets
            // more than 4 units away and otherwise wanders.
            case Mode.IDLE:
                if (fruitCollector != null && fruitCollector.fruitStored > 0)
                {
                    if (sellPoint == null)
                    {
                        // With no sell point assigned, the shuttle's fruit collection point is
                        // used.
                        sellPoint = Shuttle.instance.fruitCollectionPoint;
                    }
                    mode = Mode.SELL_FRUIT;
                }
                else
                {
                    SetTarget(FindClosestTarget(tethered ? tether : transform, harvestable, tethered ? tetherRange : 30 * 30));
                    if (target)
                    {
                        if ((target.position - transform.position).magnitude > 4f)
                        {
                            mode = Mode.TO_HARVEST;
                            ResumeMovement();
                            MoveTo(target.position);
                            Think(1 + Random.value);
                            break;
                        }
                    }
                    mode = Mode.TO_WANDER;
                    Think(1 + Random.value);
                }
                break;
            // Once the path is computed, arrival is measured to the path's end, so an unreachable
            // order still finishes at the nearest reachable point.
            case Mode.GOTO_ORDER:
                Vector3 dest = gotoTarget;
                if (!agent.pathPending)
                {
                    dest = agent.pathEndPosition;
                }
                float dist = (transform.position - dest).magnitude;

                // Arrival is within 1 + agent radius. With radius 0.5, the creature stops inside
                // 1.5, is SAFE from 1.5 to 2, and AGGRESSIVE beyond 2.
                if (dist > 1 + agent.radius)
                {
                    if (dist > 2)
                    {
                        threatLevel = ThreatLevel.AGGRESSIVE;
                    }
                    else
                    {
                        threatLevel = ThreatLevel.SAFE;
                    }
                    MoveTo(gotoTarget);
                    ResumeMovement();
                    Think(1);
                }
                else
                {
                    if (debugThinking)
                    {
                        Debug.Log(name + " reached ordered point");
                    }
                    SetAgentVelocity(Vector3.zero);
                    StopMovement();
                    mode = Mode.IDLE;
                    Think(1);
                }
                break;
            // Inside half the tether range the creature is home and idles. Otherwise it walks to
            // the point a quarter of tetherRange from the tether on its own side: 30 units out
            // with range 20, it aims 5 units from the tether.
            case Mode.RETURN_HOME:
                if ((transform.position - tether.position).magnitude < (tetherRange / 2))
                {
                    mode = Mode.IDLE;
                    if (debugThinking)
                    {
                        Debug.Log(name + " returned home");
                    }
                    ResumeMovement();
                    MoveTo(transform.position);
                    Think(0.5f);
                    threatLevel = ThreatLevel.SAFE;
                }
                else
                {
                    threatLevel = ThreatLevel.AGGRESSIVE;
                    ResumeMovement();
                    MoveTo(tether.position + (transform.position - tether.position).normalized * (tetherRange * 0.25f));
                    Think(0.5f);
                }
                break;
            // Keeps walking to the sell point every 0.5 s until the fruit store is empty or there
            // is no sell point.
            case Mode.SELL_FRUIT:
                if (sellPoint == null)
                {
                    mode = Mode.IDLE;
                }
                else
                {
                    if (fruitCollector.fruitStored == 0)
                    {
                        mode = Mode.IDLE;
                    }
                    else
                    {
                        if (debugThinking)
                        {
                            Debug.Log(name + " moving to sell fruit at "+sellPoint);
                        }

                        ResumeMovement();
                        MoveTo(sellPoint.transform.position);
                        Think(0.5f);
                    }
                }
                break;
            // Within 2 units of the target, harvesting counts as reached and the creature idles. A
            // target with no path within 2 units is excluded from future searches.
            case Mode.TO_HARVEST:
                if (target)
                {
                    if ((target.position - transform.position).magnitude > 2f)
                    {
                        if (!CheckPathToTarget(2))
                        {
                            if (debugThinking)
                            {
                                Debug.Log(name + " cannot path to plant at " + target.position);
                            }
                            ExcludeTarget(target);
                            target = null;
                            mode = Mode.IDLE;
                        }
                        else
                        {
                            ResumeMovement();
                            MoveTo(target.position);
                        }
                    }
                    else
                    {
                        ResumeMovement();
                        MoveTo(transform.position);
                        mode = Mode.IDLE;
                    }
                }
                else
                {
                    ResumeMovement();
                    MoveTo(transform.position);
                    mode = Mode.IDLE;
                }
                Think(1 + Random.value);
                break;

            // Issues the move once, then ONWAY_TO_SEED polls progress every 0.5 s.
            case Mode.TO_SEED:
                if (seedTarget == null)
                {
                    mode = Mode.IDLE;
                    break;
                }
                ResumeMovement();
                MoveTo(seedTarget.transform.position);
                mode = Mode.ONWAY_TO_SEED;
                Think(0.5f);
                break;
            // Each poll checks the path with a tolerance of 1 unit, and an unreachable seed is
            // excluded. Within 1 unit the creature stops and grabs the seed on the next decision
            // through Think(0).
            case Mode.ONWAY_TO_SEED:
                Think(0.5f);
                if (seedTarget == null)
                {
                    if (debugThinking)
                    {
                        Debug.Log(name + " lost seed target");
                    }
                    mode = Mode.IDLE;
                }
                else
                {
                    if (!CheckPathToTarget(1))
                    {
                        if (debugThinking)
                        {
                            Debug.Log(name + " cannot path to seed");
                        }
                        ExcludeTarget(seedTarget.transform);
                        seedTarget = null;
                        target = null;
                        mode = Mode.IDLE;
                        if (debugThinking)
                        {
                            Debug.Log(name + " lost seedTarget, finding a new one");
                        }
                    }
                    else
                    {
                        ResumeMovement();
                        MoveTo(seedTarget.transform.position);
                        // A creature that survives its evolution gives up eating once the level
                        // holds more than 100 enemies, so its evolutions do not add further
                        // monsters.
                        if (!dieOnMutate && Level.instance.GetEnemyCount() > 100)
                        {
                            seedTarget = null;
                            target = null;
                            mode = Mode.IDLE;
                            WanderingAction();
                            if (debugThinking)
                            {
                                Debug.Log(name + " can't eat, too many monsters already");
                            }
                        }
                        else if ((seedTarget.transform.position - transform.position).magnitude < 1f)
                        {
                            //grab the seed here
                            if (debugThinking)
                            {
                                Debug.Log(name + " is in range to grab seed");
                            }
                            mode = Mode.GRABBING_SEED;
                            SetAgentVelocity(Vector3.zero);
                            StopMovement();
                            seedToGrab = seedTarget;
                            Think(0);
                        }
                    }
                }
                break;
            // If the seed vanished between the approach and the grab, the creature plays a
            // disappointed animation and idles.
            case Mode.GRABBING_SEED:
                if (seedToGrab)
                {
                    GrabSeed(seedToGrab);
                }
                else
                {
                    animQueue.Play("lost him");
                    mode = Mode.IDLE;
                    ResumeMovement();
                }
                break;
            // WanderingAction sets the mode back to IDLE, so WANDERING lasts only until it
            // returns.
            case Mode.TO_WANDER:
                mode = Mode.WANDERING;
                WanderingAction();
                break;
            case Mode.WANDERING:
                break;
        }

    }

    /// <summary>
    /// Draws a line to the chased seed. On remote copies it also shows the last network position
    /// and that position plus the network velocity.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (seedTarget)
        {
            Gizmos.DrawLine(transform.position, seedTarget.transform.position);
        }

        if (NetworkManager.connected && !isMyNetworkObject)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position, networkPosition);
            Gizmos.DrawSphere(networkPosition, 0.1f);
            Gizmos.color = Color.cyan;
            Gizmos.DrawCube(networkPosition + networkVelocity, 0.1f * Vector3.one);
            Gizmos.DrawLine(transform.position, networkPosition + networkVelocity);
        }

    }

    /// <summary>
    /// Shows the tether radius around the tether while the object is selected.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        if (tethered)
        {
            if (tether != null)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(tether.position, tetherRange);
            }
        }
    }


    /// <summary>
    /// Clears targets and state so a pooled creature starts idle and calm when reused.
    /// </summary>
    public override void AIOnRecycling()
    {   
        base.AIOnRecycling();        

        eatingSeed = null;
        seedTarget = null;
        target = null;
        mode = Mode.IDLE;
        threatLevel = ThreatLevel.SAFE;
    }


    /// <summary>
    /// Records the eaten type, flags the seed as consuming so other eaters drop it, and starts the
    /// eat stage. When evolutions is empty it returns without changing anything.
    /// </summary>
    void GrabSeed(Pickup _seed)
    {
        if (evolutions.Count > 0)
        {
            if (NetworkManager.connected)
            {
                photonView.RPC("RPCGrabSeed", PhotonTargets.Others, _seed.photonView.viewID);
            }

            GameEventManager.instance.OnEat(this, _seed);

            consumedFruit = _seed.pickupType;
            _seed.consuming = true;
            eatingSeed = _seed;
            EvolvingAction();
        }        
    }

    /// <summary>
    /// Remote side of GrabSeed. It hides the seed at once instead of partway through the eat
    /// animation, then plays the same eat stage.
    /// </summary>
    [RPC]
    void RPCGrabSeed(int viewID)
    {
        PhotonView p = PhotonView.Find(viewID);
        if (p)
        {
            Pickup s = p.GetComponent<Pickup>();

            GameEventManager.instance.OnEat(this, s);

            s.consuming = true;
            s.gameObject.SetActive(false);
            consumedFruit = s.pickupType;
            eatingSeed = s;

            EvolvingAction();
        }
    }



    public override void GUIStuff()
    {
        base.GUIStuff();
    }

    /// <summary>
    /// Plays an acknowledgement, then switches to GOTO_ORDER and clears current targets. GOTO_ORDER
    /// is skipped by the pickup search. Think(0) makes the order take effect on the next decision.
    /// </summary>
    public void CommandGoto(Vector3 pos)
    {
        animQueue.Play("acknowledge", 1f, false);
        if (sound)
        {
            sound.Play("acknowledge");
        }
        if (debugThinking)
        {
            Debug.Log(name + " - GO TO: " + pos);
        }
        gotoTarget = pos;
        mode = Mode.GOTO_ORDER;
        MoveTo(gotoTarget);
        ResumeMovement();
        target = null;
        targetCollider = null;
        Think(0);
    }
}
