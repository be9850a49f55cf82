/*
 * Extends Plant so that a mature plant repeatedly grows fruit and scatters it. Each
 * BehaviourUpdate advances a harvest timer scaled by the boost and enlarges matureGeometry along
 * fruitGrowthCurve. Once seedGrowTime is passed or forceSeed is set, it scatters fruitProduced
 * fruit pickups and starts over. An unstarted or ended level, a moving shuttle, negative bliss and
 * frozen fields each stop this progress, and UpdateLook picks the geometry for the frozen,
 * bad-bliss or normal state.
 */
using UnityEngine;
//This script models a plant that scatters seeds

public class PlantSeedMaker : Plant {
	public float seedDuration = 1;
	public float seedGrowTime = 20;
	public int fruitProduced = 1;
	public GameObject matureGeometry;
	public GameObject badBlissGeometry;
	public bool seedsAvailable;
	float harvestTimer;
	bool haveShuttle;
	public bool forceSeed;
	bool badBliss;
	bool frozen;
	public GameObject frozenGeom;
	Vector3 baseMatureScale;
	public AnimationCurve fruitGrowthCurve = AnimationCurve.Linear(0,0.2f,1,1);

	// Use this for initialization
	public override void Startup () {
		base.Startup ();
		seedsAvailable = false;
		harvestTimer = 0;
		baseMatureScale = matureGeometry.transform.localScale;
		// Whether a Shuttle exists is checked once here, which lets BehaviourUpdate skip it later.
		haveShuttle = Shuttle.instance ? true : false;
		matureGeometry.transform.localScale = baseMatureScale * fruitGrowthCurve.Evaluate(0);
	}
	
	void CheckBliss()
	{
		// A negative boost enters bad bliss, which drops ready fruit and stops coroutines;
		// UpdateLook runs only when the state changes.
		if(boostAmount < 0)
		{
			if(!badBliss)
			{
				badBliss = true;
				if(seedsAvailable)
				{
					seedsAvailable = false;
					StopAllCoroutines();
				}
				UpdateLook();
			}
		}
		else if(badBliss)
		{
			badBliss = false;
			UpdateLook();
		}
	}
	
	public void AccelerateHarvest()
	{
		// This leaves half a second to go, so at a multiplier of 1 fruit drops about 0.5 s later.
		harvestTimer = seedGrowTime-0.5f;
		UpdateLook();
	}
	
	private Pickup seed;
	public Transform lockTransform;

	public override void BehaviourUpdate ()
	{
		// Progress resets rather than pauses, so fruit growth starts over afterwards.
		if(!Level.instance.Started() || Level.instance.Ended())
		{
			harvestTimer = 0;
			return;
		}
		
		if(haveShuttle && Shuttle.instance.moving)
		{
			harvestTimer = 0;
			return;
		}
		
		CheckBliss();
		
		// A frozen field returns before the harvest timer advances, so fruit growth halts.
		if(Level.instance.fieldsFrozen)
		{
			frozen = true;
			UpdateLook();
			return;
		}


		if(!badBliss && mature && !seedsAvailable)
		{
			if(badBliss)
			{
				UpdateLook();
			}
			badBliss = false;
			
			// Frame time is scaled by the boost, for example seedGrowTime 20 at multiplier 2 takes
			// 10 s.
			harvestTimer += Time.deltaTime * boostMultiplier;
			if(forceSeed || harvestTimer > seedGrowTime)
			{
				seedsAvailable = true;
				forceSeed = false;
				UpdateLook();
				Harvest();
				matureGeometry.transform.localScale = baseMatureScale;
			}
			else
			{
				// For example, a harvestTimer of 5 out of 20 gives s = 0.25 on fruitGrowthCurve.
				float s = harvestTimer/seedGrowTime;
				matureGeometry.transform.localScale = baseMatureScale * fruitGrowthCurve.Evaluate(s);
			}
		}
	}
	
	public void ScatterFruit(int s)
	{
		// Only the master spawns fruit; other clients are told through NetworkScatterFruit.
		if(!NetworkManager.isMaster)return;
		for(int i = 0; i < s; i++)
		{
			// The random angle gives a horizontal unit direction, so the velocity change 2*p
			// throws each fruit at speed 2 sideways and 4 upward.
			float a = Random.value*360 * Mathf.Deg2Rad;
			float x = Mathf.Sin(a);
			float z = Mathf.Cos(a);
			Vector3 p = new Vector3(x, 2, z);
			GameObject f = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.fruitPrefab.gameObject, transform.position + Vector3.up, Quaternion.identity);
			f.rigidbody.isKinematic = false;
			f.rigidbody.useGravity = true;
			f.rigidbody.AddForce(2*p, ForceMode.VelocityChange);
			Pickup seed = f.GetComponent<Pickup>();
			if(NetworkManager.connected && photonView)
			{
				NetworkManager.instance.NetworkScatterFruit(transform.position + Vector3.up, seed.photonView.viewID, p, photonView.viewID);
			}
			totalFruitProduced++;
			AudioSource.PlayClipAtPoint(SoundManager.instance.dropSeed, transform.position);
			GameEventManager.instance.OnSpawnFruit(seed);
		}
	}
	
	/// <summary>
	/// This is the client counterpart of Harvest: it resets the timer and visuals without
	/// scattering fruit.
	/// </summary>
	public void NetworkHarvest()
	{
		harvestTimer = 0;
		seedsAvailable = false;
		sound.Play("growing");
		UpdateLook();
		matureGeometry.transform.localScale = baseMatureScale * fruitGrowthCurve.Evaluate(0);
	}
	
	private void Harvest()
	{
		harvestTimer = 0;
		seedsAvailable = false;
		// In bad bliss the timer and flag are cleared but no fruit is scattered.
		if(badBliss)return;
		ScatterFruit(fruitProduced);
		sound.Play("growing");
		UpdateLook();
		matureGeometry.transform.localScale = baseMatureScale * fruitGrowthCurve.Evaluate(0);
	}
	
	public override void UpdateLook()
	{
		// Frozen takes priority over bad bliss, which takes priority over the normal look.
		if(frozen)
		{
			frozenGeom.SetActive(true);
			growing.SetActive(false);
			grownColliders.gameObject.SetActive(true);
			badBlissGeometry.SetActive(false);
			grown.SetActive(false);
			matureGeometry.SetActive(false);
		}
		else if(badBliss)
		{
			frozenGeom.SetActive(false);
			growing.SetActive(false);
			grownColliders.gameObject.SetActive(true);
			badBlissGeometry.SetActive(true);
			grown.SetActive(false);
			matureGeometry.SetActive(false);
		}
		else
		{
			// The base class toggles growing and grown first; grown is then hidden while fruit is
			// available.
			base.UpdateLook();
			frozenGeom.SetActive(false);
			badBlissGeometry.SetActive(false);
			grown.SetActive(mature && !seedsAvailable);
			matureGeometry.SetActive(mature);
		}
	}
	
	/// <summary>
	/// A lock counts only while its transform exists and is active in the hierarchy.
	/// </summary>
	public bool locked{get{return lockTransform != null && lockTransform.gameObject.activeInHierarchy;}}
	
	public void Lock(Transform t)
	{
		lockTransform = t;
	}
	
	public void Unlock()
	{
		lockTransform = null;
	}
	
	public override void PlantOnRecycling ()
	{
		Unlock();
		
		seedsAvailable = false;
		harvestTimer = NetworkManager.time;
	}
}
