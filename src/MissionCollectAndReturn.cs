/*
 * Runs a networked collect-and-return objective. A macguffin pickup is either placed in the scene
 * or spawned later, at the end of a given wave or on the first death of a named creature. A player
 * carries it to within 10 units of the shuttle, where it is deployed, and seeing that deployment
 * completes the mission. Progress moves through collectableThing (on the ground), carryingThing
 * (held) and collectedThing (delivered), and Update checks them in that order. The master decides
 * pickups, spawns and disconnect respawns, and mirrors them to other clients by Photon RPCs.
 */
using UnityEngine;
 
[RequireComponent (typeof(PhotonView))]
public class MissionCollectAndReturn : Mission
{
    /// <summary>
    /// Cached in AwakeListener; every RPC this class sends goes through it.
    /// </summary>
    PhotonView photonView;
 
    [Comment("The prefab of the Macguffin to be collected (needed for respawning it on player disconnect etc.)")]
    public RobotUpgradePickup prefabCollectMe;
    [Comment("Set this if macguffin is already in the scene")]
    public RobotUpgradePickup inSceneCollectMe;
    [Comment("If ticked, show an arrow towards the collectible and again to the shuttle after picking up.")]
    public bool showArrow = true;
 
    /// <summary>
    /// Compared with the carrier's next deployable; it is set only when prefabCollectMe is
    /// assigned.
    /// </summary>
    string macguffinBaseName;
 
    [Comment("If set to >0, will spawn the macguffin at the end of the wave specified.")]
    public int spawnOnWave = 0;
    public GameObject waveSpawnPoint;
    /// <summary>
    /// Guards the wave and death triggers so they create the macguffin at most once between them.
    /// </summary>
    bool spawnedMacguffin;
 
    [Comment("If set to non empty string, will spawn the macguffin on the first death of a creature with that base name.")]
    public string spawnOnDeath;
 
    Item collectableThing;
    /// <summary>
    /// True once the collectable has been highlighted, so Update highlights it only once per spawn.
    /// </summary>
    bool collectMe;
    /// <summary>
    /// True once the return prompt is shown; while it is set, Update watches the carrier's distance
    /// to the shuttle.
    /// </summary>
    bool returnMe;
    bool collectedThing;
 
    Player carryingThing;
 
    /// <summary>
    /// The deployable placed at the shuttle; OnDeploy matches against it to record delivery.
    /// </summary>
    Deployable deploying;
 
    public override void AwakeListener()
    {
        base.AwakeListener();
        photonView = GetComponent<PhotonView>();
 
        if (!photonView)
        {
            Debug.LogError("No Photon view on " + this + "!");
        }
 
        if (inSceneCollectMe)
        {
            collectableThing = inSceneCollectMe;
        }
        // The name is matched against what a player holds as a deployable, so the deployable
        // prefab's name is used when there is one.
        if (prefabCollectMe)
        {
            if (prefabCollectMe.deployablePrefab)
            {
                macguffinBaseName = prefabCollectMe.deployablePrefab.baseName;
            }
            else
            {
                macguffinBaseName = prefabCollectMe.baseName;
            }
        }
    }
 
    public override void OnWaveCompleted(int current, int total)
    {
        if (!spawnedMacguffin)
        {
            // A spawnOnWave of 0 disables this trigger; for example, 3 spawns the macguffin when
            // wave 3 completes.
            if (spawnOnWave > 0 && current == spawnOnWave)
            {
                spawnedMacguffin = true;
                Transform pos;
                // Takes a spawn point from whichever wave generator exists, otherwise the local
                // player's transform.
                if (WaveGenerator.instance)
                {
                    pos = WaveGenerator.instance.GetRandomSpawnPoint();
                }
                else if (EndlessWaveGenerator.instance)
                {
                    pos = EndlessWaveGenerator.instance.GetRandomSpawnPoint();
                }
                else
                {
                    pos = Player.me.transform;
                }
                CreateMacguffin(pos.transform.position, pos.transform.rotation);
            }
        }
    }
 
    public override void OnKill(Item item)
    {
        if (!spawnedMacguffin)
        {
            if (!string.IsNullOrEmpty(spawnOnDeath))
            {
                // Only the first matching kill spawns it, because spawnedMacguffin is then set.
                if (item && item.baseName == spawnOnDeath)
                {
                    spawnedMacguffin = true;
                    CreateMacguffin(item.transform.position, item.transform.rotation);
                }
            }
        }
    }
 
    public void Update()
    {
        // Nothing progresses before the level starts or after it ends.
        if (!Level.instance.Started() || Level.instance.Ended())
        {
            return;
        }
 
        if (collectableThing)
        {
            if (!collectMe)
            {
                HighlightMacguffin();
            }
        }
        else if (carryingThing)
        {
            if (!returnMe)
            {
                HighlightReturn();
            }
            else
            {
                // The carrier no longer has the macguffin next in line, so the carry state is
                // cleared and returnMe is reset.
                if (!carryingThing.deployables.nextDeployable || carryingThing.deployables.nextDeployable.baseName != macguffinBaseName)
                {
                    carryingThing = null;
                    returnMe = false;
                }
                else if ((carryingThing.transform.position - Shuttle.instance.transform.position).magnitude < 10.0f)
                {
                    if (showArrow)
                    {
                        GameGUIManager.instance.Highlight(null);
                    }
                    // Remembered so OnDeploy can recognise this deployment and set collectedThing.
                    deploying = carryingThing.deployables.nextDeployable;
                    deploying.Deploy(Shuttle.instance.transform.position, 0, carryingThing);
                    carryingThing.deployables.CheckGeometry();
                    if (NetworkManager.connected && NetworkManager.connected)
                    {
                        // Tells other clients the delivery happened, so they refresh geometry and
                        // clear the arrow.
                        photonView.RPC("RPCCarryingCollected", PhotonTargets.Others, new object[] {  });
                    }
                }
            }
        }
        else if (collectedThing)
        {
            // Reached only when nothing is on the ground or being carried and the delivery has
            // been recorded.
            MissionManager.instance.SetCompleted(this);
        }
    }
 
    public override void OnDeploy(Player player, Deployable deployed)
    {
        // Reference comparison; any other deployment is ignored.
        if (deployed == deploying)
        {
            collectedThing = true;
        }
    }
 
    [RPC] public void RPCCarryingCollected()
    {
        // The RPC names no player, so every player is refreshed, and null entries are skipped.
        for (int i = 0; i < Player.players.Count; i++)
        {
            if (Player.players[i])
            {
                Player.players[i].deployables.CheckGeometry();
            }
        }
        collectedThing = true;
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(null);
        }
    }
 
    public override void OnPlayerChange(Player player)
    {
        // Only the master tracks who holds the macguffin; clients learn of it through
        // RPCReturnToShuttle.
        if (NetworkManager.isMaster)
        {
            if (player.deployables.deployablesStored > 0)
            {
                // Once a carrier is known, later player changes cannot replace it until returnMe
                // is reset.
                if (!returnMe)
                {
                    // Only the next deployable in line is checked, so a macguffin stored behind
                    // another deployable is not recognised.
                    if(player.deployables.nextDeployable.baseName == macguffinBaseName)
                    {
                        carryingThing = player;
                        collectableThing = null;
                        
                        HighlightReturn();
                    }
                }
            }
        }
    }
 
    public override void OnNetworkPlayerDisconnected (Player p)
    {
        if (NetworkManager.isMaster)
        {
            // If the carrier leaves, a fresh macguffin is spawned where they stood and highlighted
            // again.
            if (p == carryingThing)
            {
                CreateMacguffin(p.transform.position, p.transform.rotation);
                HighlightMacguffin();
            }
        }
    }
 
    /// <summary>
    /// Sets returnMe, shows the message and points the arrow at the shuttle. The RPC goes out only
    /// from a connected master, so clients that run this through RPCReturnToShuttle do not send it
    /// back.
    /// </summary>
    void HighlightReturn()
    {
        returnMe = true;
        if (NetworkManager.isMaster && NetworkManager.connected)
        {
            photonView.RPC("RPCReturnToShuttle", PhotonTargets.Others, new object[] {  });
        }
        Level.instance.DisplayMessage("RETURN TO SHUTTLE", Level.TEXTSIZE.MEDIUM);
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(Shuttle.instance.transform);
        }
    }
 
    [RPC] public void RPCReturnToShuttle()
    {
        HighlightReturn();
    }
 
    /// <summary>
    /// The master-side spawn: creates the pickup, resets the carry state and sends its Photon view
    /// id so that clients create a matching object.
    /// </summary>
    void CreateMacguffin(Vector3 position, Quaternion rot)
    {
        GameObject obj = RecycleManager.instance.InstantiateGameObject(prefabCollectMe.gameObject, position, rot) as GameObject;
        collectableThing = obj.GetComponent<Item>();
        returnMe = false;
        carryingThing = null;
        if (NetworkManager.isMaster && NetworkManager.connected)
        {
            PhotonView view = obj.GetComponent<PhotonView>();
            photonView.RPC("RPCCreateMacguffin", PhotonTargets.Others, new object[] { view.viewID, position, rot });
        }
    }
 
    /// <summary>
    /// Setting collectMe stops Update from calling this every frame; only a connected master
    /// forwards the highlight, which avoids echoes from clients.
    /// </summary>
    void HighlightMacguffin()
    {
        Debug.Log("HIGHLIGHTING THING");
        collectMe = true;
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(collectableThing.transform);
        }
        if (NetworkManager.isMaster && NetworkManager.connected)
        {
            photonView.RPC("RPCHighlightMacguffin", PhotonTargets.Others, new object[] {  });
        }
    }
 
    /// <summary>
    /// The client copy of CreateMacguffin, using the master's view id. collectMe is set so this
    /// client's Update does not highlight on its own; highlighting comes through
    /// RPCHighlightMacguffin.
    /// </summary>
    [RPC] public void RPCCreateMacguffin(int viewID, Vector3 pos, Quaternion rot)
    {
        GameObject obj = RecycleManager.instance.InstantiateGameObject(prefabCollectMe.gameObject, pos, rot, viewID) as GameObject;
        collectableThing = obj.GetComponent<Item>();
        returnMe = false;
        carryingThing = null;
        collectMe = true;
    }
 
    [RPC] public void RPCHighlightMacguffin()
    {
        HighlightMacguffin();
    }
}
