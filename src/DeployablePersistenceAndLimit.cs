/*
 * Keeps the Shop's per-player count of this deployable item in step with whichever player owns it.
 * registeredPlayer records which player the count was added for, so RemoveMe subtracts from that
 * same player even after deployingPlayer changes. FindPlayer and ResetDeployingPlayer swap the
 * registration only when the owner changes. Recycling and destroying remove the registration, and
 * reviving adds it back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeployablePersistenceAndLimit : MonoBehaviour
{
    public Player deployingPlayer;
	public string deployableItemName;
    public string deployingPlayerName;

    Player registeredPlayer;

    IEnumerator Start()
    {
        while (!Level.instance.Started())
        {
            // Yielding 0 waits one frame, as yielding null would.
            yield return 0;
        }

        FindPlayer();
    }

    void OnDestroy()
    {
        RemoveMe();
    }

    void OnRecycling()
    {
        RemoveMe();
    }

    void OnReviveRecycled()
    {
        RegisterMe();
    }

    void RegisterMe()
    {
        registeredPlayer = deployingPlayer;
        Shop.AddDeployableCount(deployingPlayer, deployableItemName);
    }
    void RemoveMe()
    {
        // Without a Shop instance, registeredPlayer is left as it is.
        if(Shop.instance != null)
        {
            Shop.ReduceDeployableCount(registeredPlayer, deployableItemName);
            registeredPlayer = null;
        }
    }

    void OnDeployBy(Player p)
    {
        deployingPlayer = p;

        if (p)
        {
            deployingPlayerName = p.playerName;
        }
        else
        {
            deployingPlayerName = string.Empty;
        }
    }

    public void FindPlayer()
    {
        // An empty name keeps whatever deployingPlayer already holds.
        if (deployingPlayerName != string.Empty)
        {
            for (int i = 0; i < Player.players.Count; i++)
            {
                if (Player.players[i].playerName == deployingPlayerName)
                {
                    deployingPlayer = Player.players[i];
                    break;
                }
            }
        }

        Debug.Log(name + " find player - deploying: " + deployingPlayer + " name: " + deployingPlayerName + " registered: " + registeredPlayer);
        
        // If the count is registered to A and the item is now deployed by B, one count is removed
        // from A and one added to B. The same player on both sides changes nothing.
        if (deployingPlayer != registeredPlayer)
        {
            if (registeredPlayer)
                RemoveMe();

            RegisterMe();
        }
    }

    public void ResetDeployingPlayer(Player p)
    {
        deployingPlayer = p;

        if (deployingPlayer != registeredPlayer)
        {
            if (registeredPlayer)
                RemoveMe();

            RegisterMe();
        }
    }

    public void CheckDeployed(Player p)
    {
        if(deployingPlayerName == p.playerName)
        {
            // Set locally without touching registeredPlayer, so the Shop count here changes only
            // on a later FindPlayer or ResetDeployingPlayer.
            deployingPlayer = p;

            PhotonView pv = GetComponent<PhotonView>();

            // Only the player ID is sent; receivers re-register only on a change of player.
            pv.RPC("RPCCheckDeployed", PhotonTargets.Others, p.photonView.viewID);
        }
    }

    [RPC]
    public void RPCCheckDeployed(int playerID)
    {
        // An unknown ID, or a view without a Player, is ignored.
        PhotonView pv = PhotonView.Find(playerID);

        if (pv)
        {
            Player p = pv.GetComponent<Player>();
            if (p)
            {
                ResetDeployingPlayer(p);
            }
        }
    }
}
