/*
 * Turns a scene slot into a mount point for a turret or an upgrade item. Assigning either property
 * goes through SetPlaced, which reparents the item under the outplug (or the base itself), moves
 * child colliders between the Default and TURRET BASE layers, and raises mount and unmount events.
 * Each frame Update drives open and close animations from the mounted item's state, swaps the
 * geometry renderers once a clip ends, registers the base or its turret with Interaction, and
 * toggles the bliss particle emitters from boostAmount. Clearing is mirrored to other clients by
 * RPC, and Damage passes hits on to the mounted turret.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurretBase : Damageable
{
	/// <summary>
	/// Filled by OnEnable and emptied by OnDisable, so it holds only enabled bases.
	/// </summary>
	static public List<TurretBase> allBases = new List<TurretBase>();
	/// <summary>
	/// Optional attachment point. When it is set, placed items are parented here instead of to the
	/// base, and Awake counters its world scale.
	/// </summary>
	public Transform outplugTransform;
	AnimationQueue animQueue;

	TurretAI _turret;
	/// <summary>
	/// Setting a turret first raises an unmount event for the previous one, only when a
	/// GameEventManager exists. It then links the new turret back to this base and places it.
	/// Setting null clears both turret and upgrade through SetPlaced.
	/// </summary>
	public TurretAI turret
	{
		get
		{
			return _turret;
		}
		set
		{
			if (_turret && GameEventManager.instance)
			{
				GameEventManager.instance.OnUnmount(this, _turret);
			}
			_turret = value;
			if (_turret != null)
			{
				_turret.turretBase = this;
				SetPlaced(_turret.transform);
			}
			else
				SetPlaced(null);
		}
	}
	/// <summary>
	/// Transform of whatever is mounted, turret or upgrade. Null means the base is empty.
	/// </summary>
	public Transform placedTransform;
	Damageable placedDamageable;
	public Transform interactionGUITransform;

	public Renderer inactiveGeom;
	public Renderer activeGeom;
	public Renderer animatedGeom;

	/// <summary>
	/// Set by ShowAnimation. Update switches to the final geometry once NetworkManager.time passes
	/// animationTime.
	/// </summary>
	bool animating = false;
	float animationTime = 0;

	int baseLayer;
	int defaultLayer;
	Collider[] colliders;
	
	public Collider extendedCollider;
	public Collider baseCollider;

	internal PhotonView photonView;

	public Transform directControlPoint;

	void Awake()
	{
		useGUILayout = false;
		animQueue = GetComponent<AnimationQueue>();
		photonView = GetComponent<PhotonView>();

		// Only activeGeom is checked, so a base with activeGeom assigned needs animatedGeom and
		// inactiveGeom as well. The base starts out showing the closed geometry.
		if (activeGeom)
		{
			animatedGeom.enabled = false;
			inactiveGeom.enabled = true;
			activeGeom.enabled = false;
		}
		if (animQueue)
		{
			animQueue.Play("close");
		}
		baseLayer = LayerMask.NameToLayer("TURRET BASE");
		defaultLayer = LayerMask.NameToLayer("Default");
		
		colliders = GetComponentsInChildren<Collider>();

		// An empty base moves its colliders off the TURRET BASE layer onto Default. SetPlaced
		// moves them back when something is mounted.
		if (!placedTransform)
		{
			foreach (Collider col in colliders)
			{
				if (col.gameObject.layer == baseLayer)
				{
					col.gameObject.layer = defaultLayer;
				}
			}
			gameObject.layer = defaultLayer;
		}

		// Emission is switched off and existing particles are cleared so both bliss effects start
		// hidden. Update turns them on again from boostAmount.
		if (badBlissSystem)
		{
			badBlissSystem.enableEmission = false;
			badBlissSystem.SetParticles(new ParticleSystem.Particle[0], 0);
		}

		if (goodBlissSystem)
		{
			goodBlissSystem.enableEmission = false;
			goodBlissSystem.SetParticles(new ParticleSystem.Particle[0], 0);
		}

		// At runtime the network view ID is appended to the name, or 0 without a PhotonView. For
		// example, a base named Base with view 1002 becomes "Base - 1002".
		if (Application.isPlaying)
			name += " - " + (photonView ? photonView.viewID : 0);

		sound = GetComponent<SoundController>();

		// Local scale is set to the reciprocal of the current world scale. If the outplug's local
		// scale starts at 1, its world scale becomes 1, so a lossyScale of (2,2,2) gives a local
		// scale of 0.5.
		if (outplugTransform)
			outplugTransform.localScale = new Vector3(1f / outplugTransform.lossyScale.x, 1f / outplugTransform.lossyScale.y, 1f / outplugTransform.lossyScale.z);
	}

	UpgradeItem _upgrade;
	/// <summary>
	/// Mirrors the turret property for upgrade items: it raises an unmount event for a current
	/// turret, sets the back-link, then calls SetPlaced. Null empties the base.
	/// </summary>
	public UpgradeItem upgrade
	{
		get
		{
			return _upgrade;
		}
		set
		{
			if (_turret)
			{
				GameEventManager.instance.OnUnmount(this, _turret);
			}
			_upgrade = value;
			if (_upgrade != null)
			{
				_upgrade.turretBase = this;
				SetPlaced(_upgrade.transform);
			}
			else
				SetPlaced(null);
		}
	}

	/// <summary>
	/// Shared mount and unmount step for both properties and for the clear calls. Given a
	/// transform, it records the item and its Damageable, moves the base and its Default-layer
	/// colliders to TURRET BASE, and reparents the item. A TurretAI then raises OnMount and runs
	/// its own place and pickup handling, while any other item is snapped to the parent's origin.
	/// Given null, it drops both references and returns the colliders to Default.
	/// </summary>
	void SetPlaced(Transform t)
	{
		placedTransform = t;
		placedDamageable = t ? t.GetComponent<Damageable>() : null;
		if (t)
		{
			gameObject.layer = baseLayer;
			if (colliders != null)
				foreach (Collider col in colliders)
					if (col.gameObject.layer == defaultLayer)
						col.gameObject.layer = baseLayer;

			Transform parent = transform;
			if (outplugTransform != null)
				parent = outplugTransform;

			placedTransform.parent = parent;
			TurretAI tai = t.GetComponent<TurretAI>();
			if (tai)
			{
				GameEventManager.instance.OnMount(this, tai);
				tai.ReactToPlace();
				tai.PickupTurret(parent);
			}
			else
			{
				placedTransform.localPosition = Vector3.zero;
				placedTransform.localRotation = Quaternion.identity;
			}
		}
		else
		{
			// The backing fields are written directly so the property setters, which would call
			// SetPlaced again, are not re-entered.
			_turret = null;
			_upgrade = null;
			if (gameObject)
				gameObject.layer = defaultLayer;
			// The per-collider checks skip entries in the cached array that have since been
			// destroyed.
			if (colliders != null)
				foreach (Collider col in colliders)
				{
					if (!col)
						continue;
					if (!col.gameObject)
						continue;
					if (col.gameObject.layer == baseLayer)
						col.gameObject.layer = defaultLayer;
				}
		}
	}

	/// <summary>
	/// Switches to the animated renderer and records when the clip will end so Update can switch to
	/// the final geometry. The sound plays only after the first second of the level, so state
	/// changes at level start stay silent.
	/// </summary>
	void ShowAnimation(string name)
	{
		if (activeGeom)
		{
			activeGeom.enabled = false;
			inactiveGeom.enabled = false;
			animatedGeom.enabled = true;

			animating = true;
			animationTime = NetworkManager.time + animQueue.GetLength(name);
			animQueue.Play(name);
			if(NetworkManager.timeSinceLevelLoad > 1f)
				sound.Play(name);
		}
	}

	/// <summary>
	/// Empties the base locally and, when connected, asks every other client to do the same through
	/// RPCClear.
	/// </summary>
	public void Clear()
	{
		SetPlaced(null);
		if (NetworkManager.connected)
			photonView.RPC("RPCClear", PhotonTargets.Others);
	}

	/// <summary>
	/// Receiving side of Clear. It resets only local state and sends nothing further.
	/// </summary>
	[RPC]
	void RPCClear()
	{
		SetPlaced(null);
	}

	/// <summary>
	/// While a turret is set, the hit is forwarded to the mounted item's Damageable and its result
	/// is returned. An empty base, or one holding only an upgrade, returns 0.
	/// </summary>
	public override float Damage(Transform attacker, float amount, Vector3 location, DamageType type, Collider colliderHit = null, Vector3? origin = null)
	{
		if (turret != null)
		{
			return placedDamageable.Damage(attacker, amount, location, type, colliderHit, origin);
		}
		return 0;
	}

	void Place(TurretAI t)
	{
		turret = t;
	}

	void Place(UpgradeItem u)
	{
		upgrade = u;
	}

	/// <summary>
	/// Whether the stand is raised. Only Update changes it.
	/// </summary>
	bool open = false;
	void Update()
	{

		// Resets both references when the mounted transform is gone but turret and upgrade are
		// both still set.
		if (placedTransform == null && turret != null && upgrade != null)
		{
			turret = null;
			upgrade = null;
		}

		if (open)
		{
			// The stand closes when the base empties, or when its turret is being picked up or has
			// no stand.
			if (placedTransform == null || (turret && (turret.pickingUp || turret.noTurretStand)))
			{
				if (animQueue != null)
					ShowAnimation("close");
				open = false;
			}
		}

		if (animQueue != null && !open)
		{
			// Opens for a turret that is neither being picked up nor standless, or for an upgrade
			// that has a stand.
			if ((turret && !turret.pickingUp && !turret.noTurretStand) || (upgrade && !upgrade.noTurretStand))
			{
				open = true;
				ShowAnimation("open");
			}
		}

		// Once the clip has run, the open or closed renderer is shown, and the extended collider
		// is enabled only in the open state.
		if (animating && NetworkManager.time > animationTime)
		{
			if (open)
			{
				activeGeom.enabled = true;
				extendedCollider.enabled = true;
			}
			else
			{
				inactiveGeom.enabled = true;
				extendedCollider.enabled = false;
			}
			animatedGeom.enabled = false;
		}

		bool mouseOver = false;
		// For an empty base, range is judged from the base itself. With a turret mounted it is
		// recomputed from the turret's transform.
		inRange = Interaction.instance && Interaction.instance.CanInteract(transform);

		if (placedTransform == null)
		{
			// An empty base is offered as an interactable only while the local player carries a
			// turret that could be dropped onto it.
			if (Player.me && Player.me.currentTurret != null)
			{
				mouseOver = (Interaction.instance.mouseOverTarget == rigidbody);
				Interaction.instance.AddInteractable(this);
			}
		}
		else if (turret)
		{
			mouseOver = (Interaction.instance.mouseOverTarget == rigidbody || Interaction.instance.mouseOverTarget == turret.rigidbody);
			inRange = Interaction.instance.CanInteract(placedTransform);
			Interaction.instance.AddInteractable(turret);
		}

		if (mouseOver)
		{
			CustomCursor.instance.Interact(inRange);
		}

		// Bliss effects update at most once per badBlissDamageFrequency seconds and never in the
		// first 0.1 s. A negative boostAmount shows the bad particles, a positive one the good
		// particles, and zero shows neither.
		if (NetworkManager.time > 0.1f && NetworkManager.time - lastBlissDamageCheck > ObjectManager.instance.badBlissDamageFrequency)
		{
			lastBlissDamageCheck = NetworkManager.time;
			//
			//							BAD BLISS EFFECTS
			//
			if (boostAmount < 0)
			{
				if (badBlissSystem && badBlissSystem.enableEmission == false)
				{
					badBlissSystem.enableEmission = true;
				}
			}
			else
			{
				if (badBlissSystem && badBlissSystem.enableEmission)
				{
					badBlissSystem.enableEmission = false;
				}
			}

			//
			//							GOOD BLISS EFFECTS
			//
			if (boostAmount > 0)
			{
				if (goodBlissSystem && goodBlissSystem.enableEmission == false)
				{
					goodBlissSystem.enableEmission = true;
				}
			}
			else
			{
				if (goodBlissSystem && goodBlissSystem.enableEmission)
				{
					goodBlissSystem.enableEmission = false;
				}
			}
		}
	}

	/// <summary>
	/// Acts only when the component is enabled and the player can interact with the base. A click
	/// on a mounted item is passed on to that item. On an empty base, the local player's carried
	/// turret is dropped here and interaction is locked.
	/// </summary>
	void XOnMouseUp()
	{
		if (!enabled)
			return;

		if (!Interaction.instance.CanInteract(transform))
			return;

		if (placedTransform != null)
		{
			placedTransform.SendMessage("XOnMouseUp", SendMessageOptions.DontRequireReceiver);
		}
		else if (placedTransform == null && Player.me.currentTurret)
		{
			Player.me.Drop(Player.me.currentTurret, this);
			Interaction.instance.interactLock = true;
		}
	}

	public void OnEnable()
	{
		allBases.Add(this);
	}

	public void OnDisable()
	{
		allBases.Remove(this);
	}

	/// <summary>
	/// Editor view that draws radii of 6 (blue) and 4 (green) around the base.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(0, 0, 1, 0.3f);
		Gizmos.DrawWireSphere(transform.position, 6);

		Gizmos.color = new Color(0, 1, 0, 0.3f);
		Gizmos.DrawWireSphere(transform.position, 4);
	}

	public bool canPlantTurret = false;
	public GameObject[] plantable;
	bool inRange = false;

	SoundController sound;

	float lastBlissDamageCheck = 0;
	public ParticleSystem badBlissSystem;
	public ParticleSystem goodBlissSystem;

	public int x;
	public int y;
}
