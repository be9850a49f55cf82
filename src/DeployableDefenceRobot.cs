/*
 * Ties an AISoldier to a player: the soldier follows that player within tetherRange and takes on
 * their colour and decal. The deploying player's name is kept so the robot can re-tether to them
 * by name. The master falls back to its own local player whenever no tether exists. Tethering also
 * re-registers the Shop count through DeployablePersistenceAndLimit. When the player's Photon
 * owner differs, it hands the view over by having that client allocate a new view ID.
 */
using UnityEngine;
using System.Collections;

public class DeployableDefenceRobot : MonoBehaviour 
{
	AISoldier soldier;

    /// <summary>
    /// Stores a name rather than a reference, so a later Player object with the same name can be
    /// matched.
    /// </summary>
    internal string favouritePlayer = string.Empty;
    /// <summary>
    /// Set while the robot is tethered to the fallback player; CheckRetether(Player) acts only
    /// then.
    /// </summary>
    bool lostPlayer = false;

    PhotonView photonView;

    DeployablePersistenceAndLimit limit;

    public SkinnedMeshRenderer[] colourMe;

    public int tetherRange = 8;

	// Use this for initialization
	void Awake () 
	{
        soldier = GetComponent<AISoldier>();
        photonView = GetComponent<PhotonView>();
        limit = GetComponent<DeployablePersistenceAndLimit>();
	}
	
	IEnumerator Start () 
	{
        if(soldier && !soldier.tether)
        {
            if (NetworkManager.isMaster)
            {
                // Waits one frame at a time until the level has started, then looks for the named
                // player.
                while(!Level.instance.Started())
                {
                    yield return null;
                }

                CheckRetether();

                if (!soldier.tether)
                {
                    if (NetworkManager.isMaster)
                    {
                        TetherMe(Player.me);
                        lostPlayer = true;
                    }
                }
            }
        }
	}

    void TetherMe(Player p)
    {
        // Runs before the null check, so a null player still updates the Shop registration.
        limit.ResetDeployingPlayer(p);

        Debug.Log(name + " Tethering to " + p);

        if (!p)
            return;

        soldier.tether = p.transform;
        soldier.tethered = true;
        soldier.tetherRange = tetherRange;
        soldier.explodeOnLoseTether = false;
        soldier.Follow(p);

        SetModelColour(p.skinColour);
        SetModelDecal(p.skinDecal);

        if (NetworkManager.connected)
        {
            // The cast compares the two owners by reference; when the owner is unchanged, the view
            // stays as it is.
            if (p.photonView.owner != null && (object)p.photonView.owner != photonView.owner)
            {
                SetNetworkOwner(p.photonView.owner);
            }
        }
    }

    void SetNetworkOwner(PhotonPlayer p)
    {
        if ((object)p == PhotonNetwork.player)
            ClaimPhotonView();
        else
        {
            Debug.Log(name + " telling " + p + " to claim it");
            // The other client then claims the view and tethers to its own local player.
            photonView.RPC("RPCClaimPhotonView", p);
        }
    }

    [RPC]
    void RPCClaimPhotonView()
    {
        ClaimPhotonView();
        TetherMe(Player.me);
    }

    void ClaimPhotonView()
    {
        Debug.Log("Taking control of " + name);
        int newID = PhotonNetwork.AllocateViewID();
        Debug.Log(name + "CHANGE VIEW ID FROM " + photonView.viewID + " to " + newID);
        // Others are told using the old ID before it changes here, so they can still find this
        // view.
        NetworkManager.instance.photonView.RPC("RPCChangeViewID", PhotonTargets.Others, photonView.viewID, newID);
        photonView.viewID = newID;
    }

    void LateUpdate()
    {
        // Runs every frame on the master, so a destroyed tether target is replaced by the local
        // player.
        if(NetworkManager.isMaster && Level.instance.Started() && soldier && !soldier.tether)
        {
            lostPlayer = true;
            TetherMe(Player.me);
        }
    }

    public void OnDeployBy(Player p)
    {
        TetherMe(p);
        favouritePlayer = p.playerName;
    }

    public void CheckRetether()
    {
        if (favouritePlayer != string.Empty)
        {
            for (int i = 0; i < Player.players.Count; i++)
            {
                if (Player.players[i].playerName == favouritePlayer)
                {
                    TetherMe(Player.players[i]);
                    lostPlayer = false;
                    break;
                }
            }
        }
    }

    public void CheckRetether(Player p)
    {
        if(lostPlayer && p.playerName == favouritePlayer)
        {
            TetherMe(p);
            lostPlayer = false;
        }
    }

    /// <summary>
    /// Cleared so that a pooled robot does not re-tether to a past player.
    /// </summary>
    public void OnRecycling()
    {
        lostPlayer = false;
        favouritePlayer = string.Empty;
    }

    public void SetModelColour(Color col)
    {
        for (int i = 0; i < colourMe.Length; i++)
        {
            SkinnedMeshRenderer r = colourMe[i];
            if (r && r.material)
                r.material.SetColor("_Color", col);
        }
    }

    public void SetModelDecal(Texture2D tex)
    {
        for (int i = 0; i < colourMe.Length; i++)
        {
            SkinnedMeshRenderer r = colourMe[i];
            if (r && r.material)
                r.material.SetTexture("_DecalTex", tex);
        }
    }
}
