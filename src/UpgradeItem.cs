using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A damaged turret (a jammed weapon, a damaged plant) standing on a turret base. When the local
/// player comes within reach, a repair arm (isRepairUpgrade) or an upgrade arm works on it; the
/// arm calls ContinueUpgrade on the master. Once timeToUpgrade is reached the working object in
/// upgrade replaces it on its base, and it is recycled.
/// </summary>
public class UpgradeItem : Item
{
	public static List<UpgradeItem> upgradeItems = new List<UpgradeItem>();

	// What this becomes when the work is done.
	public GameObject upgrade;
	public float timeToUpgrade = 10f;

	// Worked on by a repair arm within repair distance, rather than an upgrade arm within
	// interaction distance.
	public bool isRepairUpgrade = false;
	// The base's stand stays closed under this item.
	public bool noTurretStand = false;

	internal TurretBase turretBase;
	internal PhotonView photonView;
	internal bool addedToList = false;

	internal float upgradeTimer = 0f;
	internal bool blissBoosted = false;
	bool upgraded = false;

	RepairArm arm;

	void Awake()
	{
		photonView = GetComponent<PhotonView>();

		if (upgradeItems == null)
			upgradeItems = new List<UpgradeItem>();
		upgradeItems.Add(this);
		addedToList = true;
	}

	void OnDestroy()
	{
		if (upgradeItems != null)
			upgradeItems.Remove(this);
	}

	void Update()
	{
		if (!Player.me || upgraded)
			return;

		if (arm && !arm.gameObject.activeInHierarchy)
			arm = null;

		// The local player's arm starts on its own once the player is within reach, as Repairable
		// does for damaged units. Only one arm works on the item at a time.
		if (!arm && !Player.me.dead && Interaction.instance)
		{
			float reach = isRepairUpgrade ? Interaction.instance.repairDistance : Interaction.instance.UIInteractDistance;
			if ((transform.position - Player.me.transform.position).magnitude < reach)
				arm = Player.me.Repairing(this);
		}
	}

	/// <summary>
	/// One tick of arm work, already scaled by the bliss boost and the time since the last tick.
	/// Runs on the master, which alone finishes the upgrade.
	/// </summary>
	public void ContinueUpgrade(float amount, bool boosted)
	{
		if (upgraded || !gameObject.activeInHierarchy)
			return;

		blissBoosted = boosted;
		upgradeTimer += amount;
		if (upgradeTimer >= timeToUpgrade)
			DoUpgrade();
	}

	void DoUpgrade()
	{
		if (upgrade == null)
		{
			Debug.LogError(name + " has nothing to upgrade to");
			return;
		}

		GameObject ob = RecycleManager.instance.InstantiateGameObject(upgrade, transform.position, transform.rotation);

		if (NetworkManager.connected && photonView)
		{
			PhotonView view = ob.GetComponent<PhotonView>();
			photonView.RPC("RPCDoUpgrade", PhotonTargets.Others, view ? view.viewID : 0);
		}

		Replace(ob);
	}

	[RPC]
	void RPCDoUpgrade(int viewID)
	{
		if (upgraded || upgrade == null)
			return;
		GameObject ob = RecycleManager.instance.InstantiateGameObject(upgrade, transform.position, transform.rotation, viewID);
		Replace(ob);
	}

	// Puts the new object where this one stood, on the same base, and recycles this one.
	void Replace(GameObject ob)
	{
		upgraded = true;

		Item newItem = ob.GetComponent<Item>();
		if (GameEventManager.instance)
			GameEventManager.instance.OnUpgrade(this, newItem);

		TurretAI turret = ob.GetComponent<TurretAI>();
		TurretBase tbase = turretBase;
		turretBase = null;
		if (tbase)
		{
			tbase.upgrade = null;
			if (turret)
				tbase.turret = turret;
		}

		if (turret && Level.instance)
			Level.instance.LogTurretCreated(turret);

		RecycleManager.instance.Recycle(gameObject, true);
	}

	public void OnRecycling()
	{
		turretBase = null;
		arm = null;
		upgradeTimer = 0f;
		blissBoosted = false;
	}

	public void OnReviveRecycled()
	{
		upgraded = false;
		upgradeTimer = 0f;
		if (upgradeItems != null && !upgradeItems.Contains(this))
			upgradeItems.Add(this);
	}
}
