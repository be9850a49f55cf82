/*
 * Drives a plant's life on the shared NetworkManager clock. Awake records the root's full scale
 * and adds the plant to a static list, and Startup stamps the start time. Each Update scales the
 * root along growthCurve until the boost-adjusted growth time has passed, then marks the plant
 * mature and calls the subclass hooks Matured and BehaviourUpdate. A plant that is upgrading is
 * instead swapped for the upgrade prefab after upgradeDuration; the master spawns it and tells
 * other clients by RPC. Recycling clears the field link and state, and Startup runs again when the
 * plant is reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


//Defines the growth and behavior of plants
//All plants start off growing when they are planted, become mature when they are done growing
//And then start performing their function using BehaviourUpdate
public class Plant : MonoBehaviour {
	public AnimationCurve growthCurve = AnimationCurve.Linear(0,0.2f,1,1);
	public float growthDuration = 10;
	public float upgradeDuration = 10;
	public bool upgrading;
	public SoundController sound;
	public Transform baseTransform;
	//Used to find the boost at this space
	public Field field;
	public string plantName;
	public Collider grownColliders;
	public GameObject upgrade;
	internal int totalFruitProduced;
	public bool corrupted;
	private float timer;
	private float upgradeTimer;
	public bool mature;
	public bool autoUpgrade;
	public bool negativeBoost;
	public bool confirmSell;
	public bool confirmUpgrade;
	public Transform rootThatGrows;
	

	
	public virtual void Startup()
	{
		if(field != null)
		{
			// Integer Random.Range excludes its maximum, so the plant turns either 0 or 90 degrees
			// about Y.
			transform.localRotation = Quaternion.Euler(0,Random.Range(0,2)*90,0);
		}
		
		sound = GetComponent<SoundController>();
		// Auto-upgrading plants skip growth: they start at full scale, already mature, with the
		// upgrade clock running from now.
		if(autoUpgrade)
		{
			mature = true;
			if(!rootThatGrows)rootThatGrows = transform;
			rootThatGrows.localScale = baseScale;
			upgradeTimer = NetworkManager.time;
			upgrading = true;

		}
		// The plant claims the field only if no other plant holds it.
		if(field != null && field.plant == null)
			field.plant = this;
		timer = NetworkManager.time;
		UpdateLook();
	
	}
	
	public static List<Plant> allPlants;
	
	/// <summary>
	/// The boost shortens durations, for example a multiplier of 2 turns a 10 s growth into 5 s.
	/// </summary>
	public float BoostDuration(float d)
	{
		return d/boostMultiplier;
	}
	
	public Vector3 boostPosition
	{
		get
		{
			// Inside a field, the boost is measured at the field's position rather than at the
			// plant's own position.
			return field ? field.transform.position : transform.position;
		}
	}
	
	public float boostMultiplier
	{
		get
		{
			return BlissManager.instance.GetBoostMultiplier(boostPosition, negativeBoost);
		}
	}
	
	public int boostAmount
	{
		get
		{
			return BlissManager.instance.GetBoost(boostPosition);
		}
	}
	
	public void Start()
	{
		Startup();
	}
	
	internal bool addedToList;
	internal PhotonView photonView;
	private Vector3 baseScale;
	
	public void Grow()
	{
		StartCoroutine(DoGrow());
	}
	
	IEnumerator DoGrow()
	{
		yield return null;
		// Moving the stamp back by growthDuration counts the full growth time as already elapsed,
		// so with a multiplier of 1 or more the next growth check marks the plant mature.
		timer = NetworkManager.time - growthDuration;
		
	}
	
	void Update()
	{
		if(!Application.isPlaying)
		{
			return;
		}
		// Until the level starts, both clocks stay pinned to now, so no growth or upgrade time
		// builds up while waiting.
		if(!Level.instance.Started())
		{
			if(upgrading)upgradeTimer = NetworkManager.time;
			if(!mature)timer = NetworkManager.time;
			return;
		}
		
		if(upgrading)
		{
			//Plant is upgrading, see if it's done
			if(NetworkManager.isMaster && NetworkManager.time > upgradeTimer+upgradeDuration)
			{
				DoUpgrade();
			}
		}
		else if(!mature)
		{
			// The duration is recomputed every frame from the current boost. For example, with
			// growthDuration 10 and multiplier 2 the total is 5 s, so 2.5 s in gives s = 0.5,
			// which the default linear curve from 0.2 to 1 maps to 0.6 of baseScale.
			float totalDuration = BoostDuration(growthDuration);
			if(NetworkManager.time > timer+totalDuration)
			{
				mature = true;
				Matured();
				UpdateLook();
				// The last growing frame had s below 1, so the root is snapped to its exact full
				// scale.
				rootThatGrows.localScale = baseScale;
			}
			else
			{
				float s = (NetworkManager.time - timer)/totalDuration;
				rootThatGrows.localScale = baseScale * growthCurve.Evaluate(s);
			}
		}
		
		BehaviourUpdate();
	}
	
	public virtual void Matured()
	{
		
	}
	
	public virtual void BehaviourUpdate()
	{
		
	}
	
	//Regrow a mature plant
	public virtual void RegrowPlant()
	{
		// Only the growth clock restarts; mature is left unchanged.
		timer = NetworkManager.time;
	}
	
	public virtual void UpdateLook()
	{
		// The look changes only when all three objects are assigned.
		if(growing != null && grown != null && grownColliders != null)
		{
			growing.SetActive(!mature);
			grown.SetActive(mature);
			grownColliders.gameObject.SetActive(mature);
			if(!mature && sound)sound.Play("grow");
		}
	}
	
	void XOnMouseDown()
	{
		if(corrupted)
		{
			Interaction.instance.CommandAttack(GetComponent<Stats>());
			return;
		}
	}

	void Awake()
	{
		useGUILayout = false;
		// baseScale is captured once, before the root shrinks to the curve's starting value, and
		// both growth and Startup scale back towards it.
		if(!rootThatGrows)rootThatGrows = transform;
		baseScale = rootThatGrows.localScale;
		rootThatGrows.localScale = baseScale * growthCurve.Evaluate(0);
		photonView = GetComponent<PhotonView>();
		// In the intro scene the PhotonView is removed.
		if(IntroScene.instance)
			Destroy(photonView);
		if(allPlants == null)allPlants = new List<Plant>();
		allPlants.Add(this);
		addedToList = true;
	}
	
	public virtual void GUIUpdate(Rect r)
	{
		
	}
	
	public GameObject growing;
	public GameObject grown;

	private void DoUpgrade()
	{
		// The upgrade spawns at the same pose and takes over the field before this plant is
		// recycled.
		GameObject upg = RecycleManager.instance.InstantiateGameObject(upgrade.gameObject, transform.position, transform.rotation);
		Plant plant = upg.GetComponent<Plant>();
		if(field)field.plant = plant;
		if(LevelManager.instance)
			LevelManager.instance.RecordSpeciesEncountered(upgrade);
		if(NetworkManager.connected)
		{
			// Sending the new plant's view id lets the other clients create their copy under the
			// same id.
			photonView.RPC("RPCDoUpgrade", PhotonTargets.Others, plant.photonView.viewID);
		}
		
		Stats s = GetComponent<Stats>();
		if(s && s.noScoreThisTime)
		{
			Stats s2 = upg.GetComponent<Stats>();
			if(s2)s2.noScoreThisTime = true;
		}
		
		Item item = upg.GetComponent<Item>();
		if(item)
		{
			GameEventManager.instance.OnSpawn(item);
		}
		
		RecycleManager.instance.Recycle(gameObject, true);
	}
	
	[RPC]
	private void RPCDoUpgrade(int viewID)
	{
		// Unlike DoUpgrade, the remote side neither records the species nor raises a spawn event.
		GameObject upg = RecycleManager.instance.InstantiateGameObject(upgrade.gameObject, transform.position, transform.rotation, viewID);
		Plant plant = upg.GetComponent<Plant>();
		if(field)field.plant = plant;
		
		Stats s = GetComponent<Stats>();
		if(s && s.noScoreThisTime)
		{
			Stats s2 = upg.GetComponent<Stats>();
			if(s2)s2.noScoreThisTime = true;
		}
		
		RecycleManager.instance.Recycle(gameObject, true);
	}
	
	void OnDrawGizmos()
	{
		if(field && !Application.isPlaying)
		{
			Gizmos.DrawLine(transform.position, field.transform.position);
		}
	}
	
	public void OnReviveRecycled()
	{
		Startup();
		
	}
	
	//Any subclass that has reviveable children needs to override this
	public virtual void PlantOnRecycling()
	{
		
	}
	
	public void OnRecycling()
	{
		// The field is released only if this plant still holds it, so a successor that has already
		// taken the field keeps it.
		if(field != null && field.plant == this)
			field.plant = null;
		field = null;
		mature = false;
		upgrading = false;
		PlantOnRecycling();
	}
	
	/// <summary>
	/// Tells one player which field this plant occupies, using the field's view id.
	/// </summary>
	public void SendNetworkState(PhotonPlayer otherPlayer)
	{
		if(field)
		{
			photonView.RPC("RPCSetField", otherPlayer, field.photonView.viewID);
		}
	}
	
	[RPC]
	public void RPCSetField(int fieldID)
	{
		PhotonView pv = PhotonView.Find(fieldID);
		// An id that matches no view leaves field unchanged.
		if(pv != null)
		field = pv.GetComponent<Field>();
	}
	
}
