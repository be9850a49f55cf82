/*
 * Completes when the master sees a player whose next stored deployable has the macguffin's base
 * name. Until then the arrow points at the in-scene pickup. The arrow clear is mirrored to other
 * clients by RPC. The base name comes from the pickup's deployable prefab or, failing that, from
 * the shop's deployable for it.
 */
using UnityEngine;
 
[RequireComponent (typeof(PhotonView))]
public class MissionPickup : Mission
{
    PhotonView photonView;
 
    [Comment("The thing we need to pick up, if not in the scene then we detect the prefab pickup")]
    public RobotUpgradePickup inSceneCollectMe;
    [Comment("If ticked, show an arrow towards the collectible and again to the shuttle after picking up.")]
    public bool showArrow = true;
 
    string macguffinBaseName;
    bool collectMe;
    bool collected;
 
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
            if (inSceneCollectMe.deployablePrefab)
            {
                macguffinBaseName = inSceneCollectMe.deployablePrefab.baseName;
            }
            else
            {
                // Looks the deployable up in the shop; a missing entry is logged and leaves
                // macguffinBaseName unset.
                Deployable dep = Shop.instance.GetDeployable(inSceneCollectMe.deployable);
                if (dep)
                {
                    macguffinBaseName = dep.baseName;
                }
                else
                {
                    Debug.LogError("No shop prefab found for the collectable '" + inSceneCollectMe.deployable + "'");
                }
            }
        }
    }
 
    public void Update()
    {
        // Highlights once; collectMe stays set afterwards.
        if (!collectMe)
        {
            if (inSceneCollectMe)
            {
                HighlightMacguffin();
            }
        }
    }
 
    [RPC]
    public void RPCCollected()
    {
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(null);
        }
    }
 
    public override void OnPlayerChange(Player player)
    {
        // collected makes completion happen once, even when more player changes arrive.
        if (NetworkManager.isMaster && !collected)
        {
            if (player.deployables.deployablesStored > 0)
            {
                // Only the next deployable in line is compared.
                if (player.deployables.nextDeployable.baseName == macguffinBaseName)
                {                    
                    collected = true;
                    MissionManager.instance.SetCompleted(this);
                    if (showArrow)
                    {
                        GameGUIManager.instance.Highlight(null);
                    }
                    if (NetworkManager.connected)
                    {
                        // Other clients only clear their arrow here.
                        photonView.RPC("RPCCollected", PhotonTargets.Others, new object[] {  });
                    }
                }
            }
        }
    }
 
    void HighlightMacguffin()
    {
        collectMe = true;
        if (showArrow)
        {
            GameGUIManager.instance.Highlight(inSceneCollectMe.transform);
        }
        // Only a connected master forwards the highlight, so clients running this through
        // RPCHighlightMacguffin do not send it back.
        if (NetworkManager.isMaster && NetworkManager.connected)
        {
            photonView.RPC("RPCHighlightMacguffin", PhotonTargets.Others, new object[] {  });
        }
    }
 
    [RPC] public void RPCHighlightMacguffin()
    {
        HighlightMacguffin();
    }
}
