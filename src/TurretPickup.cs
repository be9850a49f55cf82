/*
 * Collectible that hands out a turret. On the master, the first player without a turret to enter
 * the trigger receives a turret spawned from the prefab, and the pickup is recycled. Other clients
 * get an RPC carrying the player's and turret's view IDs so they can spawn the turret and give it
 * to the same player. The triggered flag stops the same pickup from granting twice.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurretPickup : MonoBehaviour
{
	internal static List<TurretPickup> allPickups = new List<TurretPickup>();
	public TurretAI turretPrefab;
	public MeshRenderer iconHolder;
	private bool triggered = false;
	private Vector3 pos;
	PhotonView photonView;

	void Start()
	{
		if (iconHolder)
			iconHolder.material.mainTexture = turretPrefab.icon;

		photonView = GetComponent<PhotonView>();

		allPickups.Add(this);
	}

	void OnTriggerEnter(Collider col)
	{
		if (triggered)
			return;

		// Only the master grants pickups, and only to rigidbodies on the PLAYER layer.
		if (col.attachedRigidbody && col.attachedRigidbody.gameObject.layer == LayerMask.NameToLayer("PLAYER") && NetworkManager.isMaster)
		{
			Player p = col.attachedRigidbody.GetComponent<Player>();
			if (p.currentTurret == null)
			{
				triggered = true;
				GameObject go = RecycleManager.instance.InstantiateGameObject(turretPrefab.gameObject, transform.position, transform.rotation);
				TurretAI ret = go.GetComponent<TurretAI>();
				p.Pickup(ret);
				if (NetworkManager.connected)
				{
					photonView.RPC("RPCTurretPickup", PhotonTargets.Others, p.photonView.viewID, ret.photonView.viewID);
				}
				RecycleManager.instance.Recycle(gameObject, true);
			}
		}
	}

	[RPC]
	public void RPCTurretPickup(int playerID, int turretID)
	{
		triggered = true;
		GameObject go = RecycleManager.instance.InstantiateGameObject(turretPrefab.gameObject, transform.position, transform.rotation, turretID);
		TurretAI ret = go.GetComponent<TurretAI>();
		PhotonView photonView = PhotonView.Find(playerID);
		Player p = photonView.GetComponent<Player>();
		// The pickup is recycled even when this player already holds a turret locally, leaving the
		// spawned turret unassigned.
		if (p.currentTurret == null)
			p.Pickup(ret);
		RecycleManager.instance.Recycle(gameObject, true);
	}
}
