using UnityEngine;

/// <summary>
/// The scaffolding put up around a turret while it upgrades. It stands on the turret's
/// scaffoldingConnection (or the turret itself), scaled by the turret's scaffoldingScale, and
/// follows it until the upgrade is done; then it plays its finish animation and is recycled.
/// </summary>
public class UpgradeScaffold : MonoBehaviour
{
	AnimationQueue animQueue;
	SoundController sound;

	TurretAI upgrading;
	// True from StartUpgrade until FinishUpgrade or removal.
	bool building = false;

	void Awake()
	{
		animQueue = GetComponent<AnimationQueue>();
		sound = GetComponent<SoundController>();
	}

	public void StartUpgrade(TurretAI turret)
	{
		upgrading = turret;
		building = true;
		CancelInvoke("Remove");

		transform.localScale = turret.scaffoldingScale;
		FollowTurret();

		if (animQueue)
			animQueue.Play("build", 1f, false);
		if (sound)
			sound.Play("build");
	}

	/// <summary>
	/// The upgraded turret has replaced the old one: the scaffold is taken down over the length of
	/// its finish animation, at once when it has none.
	/// </summary>
	public void FinishUpgrade(TurretAI upgraded)
	{
		upgrading = upgraded;
		FollowTurret();
		upgrading = null;
		building = false;

		float delay = 0f;
		if (animQueue)
			delay = animQueue.Play("finish", 1f, false);
		if (sound)
			sound.Play("finish");

		Invoke("Remove", delay);
	}

	void FollowTurret()
	{
		if (!upgrading)
			return;
		Transform at = upgrading.scaffoldingConnection ? upgrading.scaffoldingConnection : upgrading.transform;
		transform.position = at.position;
		transform.rotation = at.rotation;
	}

	void Update()
	{
		if (!building)
			return;

		// A turret that was recycled mid-upgrade leaves its scaffold behind; take it down.
		if (!upgrading || !upgrading.gameObject.activeInHierarchy)
		{
			Remove();
			return;
		}

		// Turrets carried by a player keep moving while they upgrade.
		FollowTurret();
	}

	void Remove()
	{
		upgrading = null;
		building = false;
		CancelInvoke("Remove");
		if (RecycleManager.instance)
			RecycleManager.instance.Recycle(gameObject);
		else
			Destroy(gameObject);
	}

	public void OnRecycling()
	{
		upgrading = null;
		building = false;
		CancelInvoke("Remove");
	}
}
