/*
 * Links a planet nodule to a healed state held by WebSocial. On start, the master checks that
 * state and, if healed, revives the nodule and tells other clients. A nodule revived during play
 * is logged as healed on level win, unless it began healed.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(PlanetNodule))]
public class PlanetMicroNodule : GameEventListener
{
	public String noduleID;
	
	private PlanetNodule planetNodule;
	private PhotonView photonView;

	private bool initRevived = false;
	private bool revived = false;
	
	public void Start() {
		photonView = GetComponent<PhotonView>(); 
		planetNodule = GetComponent<PlanetNodule>(); 
		
		if (NetworkManager.isMaster && WebSocial.instance.IsNoduleHealed(noduleID)) {
			if (NetworkManager.connected) {
				photonView.RPC("RPCAlreadyRevived", PhotonTargets.Others);
			}
			revived = true;
			initRevived = true;
			planetNodule.Revive();
		}
	}
	
	public void OnRevive() {
		revived = true;
	}
	
	public override void OnLevelWin () {
		base.OnLevelWin();
		
		if (revived && !initRevived) {
			if (!WebSocial.instance.IsNoduleHealed(noduleID)) {
				WebSocial.instance.LogNoduleHealed(noduleID);
			}
		}
	}
	
	[RPC]
	public void RPCAlreadyRevived() {
		initRevived = true;
		planetNodule.Revive();
	}
}
