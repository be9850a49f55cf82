/*
 * Challenge variant that grants the mutagel vat research and achievement the first time the
 * Telluric Corruptor is killed. It also syncs the brain bug's active state to another Photon
 * player.
 */
using UnityEngine;

public class Stage5nightmare : StageChallenge
{
	public WaypointNavigator brainBug;

	public override void OnKill(Item item)
	{
		base.OnKill(item);

		if (item.baseName == "GLACeNTO Telluric Corruptor")
        {
			if (!ResearchResourceManager.instance.IsResearched("deployable mutagel vat"))
			{
				ResearchResourceManager.instance.SetResearched("deployable mutagel vat");
				AchievementManager.instance.AwardAchievement("mutagel");
			}
        }
	}

	/// <summary>
	/// Only an active brain bug is synced. The player is sent an RPC that activates it, then the
	/// navigator is asked to send its own network state to that player.
	/// </summary>
	public void SendLevelState(PhotonPlayer otherPlayer)
	{
		if (brainBug)
		{
			if (brainBug.gameObject.activeInHierarchy)
            {
				PhotonView pview = GetComponent<PhotonView>();
				pview.RPC("RPCActivateBrainBug", otherPlayer);

				brainBug.SendMessage("SendNetworkState", otherPlayer);
            }
		}
	}

	/// <summary>
	/// Runs on the receiving client and activates the brain bug object.
	/// </summary>
	[RPC]
	public void RPCActivateBrainBug()
	{
		Debug.Log("ACTIVATING BRAIN BUG");

		brainBug.gameObject.SetActive(true);
	}
}
