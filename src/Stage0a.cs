/*
 * Scripts an opening level with shuttle voice lines. The shop and the wave generator start
 * disabled. Waves wake when enough time passes, when six bases hold turrets, or when the shop is
 * online and gold reaches 500. Collecting the shop module opens the shop. Mutations, rot and fruit
 * each trigger their voice lines once.
 */
using UnityEngine;
using System.Collections;

public class Stage0a : GameEventListener
{
	public WaveGenerator waveGenerator;
	public AudioSource monsterGrawlSource;
	public AudioClip intro;
	public float timeBeforeIntro = 10f;

	public AudioClip bringFruits;
	public AudioClip bringShop;
	public AudioClip shopTilYouDrop;
	public AudioClip theyComing;
	public AudioClip didYouHearThat;

	/// <summary>
	/// Set once the timed intro line has played, so it plays only once.
	/// </summary>
	bool doneBitching;

	bool waveGeneratorAlreadyActive;
	int maxTurretsMountedSoFar;
	/// <summary>
	/// Keys are the bases that currently hold a turret. Dictionary.Add throws if the same base is
	/// mounted twice without an unmount in between.
	/// </summary>
	System.Collections.Generic.Dictionary<TurretBase, bool> basesWithTurret = new System.Collections.Generic.Dictionary<TurretBase, bool>();

	bool firstGrowlDetected;
 public float wakeUpTime = 60;

	public AudioClip mutationReaction1;
	public AudioClip mutationReaction2;
	public AudioClip mutationReaction3;
	public AudioClip rotReaction;
	bool mutationReacted1, mutationReacted2, mutationReacted3, rotReacted;

	bool sayBeingShop;
	bool shopOnline;

	bool chatAboutFruit;

    void Start()
    {
		// Keeps the shop closed and the wave generator inactive until this script turns them on.
		Shop.instance.shopOpen = false;
		Shuttle.instance.UpdateShopModule();
		waveGenerator.gameObject.SetActive(false);
	}

    void Update()
    {
		if (!doneBitching)
		{
			// The intro plays only if no turret has been mounted by the time timeBeforeIntro
			// passes.
			if (maxTurretsMountedSoFar == 0)
			{
				if (NetworkManager.timeSinceLevelLoad > timeBeforeIntro)
				{
					Shuttle.instance.SaySomething(intro);
					doneBitching = true;
				}
			}
		}
		
		if (!waveGeneratorAlreadyActive)
		{
			if (NetworkManager.timeSinceLevelLoad > wakeUpTime)
			{
				WakeUpWave();
			}
		}
    }

	public override void OnMount(TurretBase tbase, TurretAI turret)
	{
		basesWithTurret.Add(tbase, true);

		if (!waveGeneratorAlreadyActive)
		{
			// Growls only when the mounted count reaches a new high. For example, mounting one
			// turret growls, but unmounting it and mounting again gives 1, which is not greater
			// than 1, so there is no growl.
			if (basesWithTurret.Count > maxTurretsMountedSoFar)
			{
				monsterGrawlSource.Play();

				if (!firstGrowlDetected)
				{
					firstGrowlDetected = true;
					// The follow-up line waits for the growl clip's length so the two do not
					// overlap.
					StartCoroutine(HeardThat(monsterGrawlSource.clip.length));
				}
			}
		}

		if (!waveGeneratorAlreadyActive)
		{
			if (basesWithTurret.Count >= 6)
			{
				WakeUpWave();
			}
		}

		// The high-water mark is updated after the checks, so those checks compare against the
		// previous maximum.
		maxTurretsMountedSoFar = Mathf.Max(basesWithTurret.Count, maxTurretsMountedSoFar);
	}
	
	void WakeUpWave()
	{
			Debug.Log("ACTIVATING WAVE");
			waveGenerator.gameObject.SetActive(true);
			
			waveGeneratorAlreadyActive = true;
	}

	System.Collections.IEnumerator HeardThat(float t)
	{
		yield return new WaitForSeconds(t);
		Shuttle.instance.SaySomething(didYouHearThat);
	}

	public override void OnUnmount(TurretBase tbase, TurretAI turret)
	{
		basesWithTurret.Remove(tbase);
	}
	
	public override void OnUpgrade(Item oldTurret, Item newTurret) {}

	public override void OnSpawn(Item item) {}
	
	public override void OnPlant(Field field, Plant plant) {}
	
	public override void OnPlantMutated(Field field, Plant oldPlant, Plant newPlant) {}
	
	public override void OnMutate(Item itemFrom, Item itemTo)
	{
		// A Pickup that mutates gets the rot line once. Any other mutation plays reactions 1, 2
		// and 3 on successive calls, and nothing after the third.
		if (itemFrom as Pickup)
		{
			if (!rotReacted)
			{
				Shuttle.instance.SaySomething(rotReaction);
				rotReacted = true;
			}
		}
		else
		{
			if (!mutationReacted1)
			{
				mutationReacted1 = true;
				Shuttle.instance.SaySomething(mutationReaction1);
			}
			else
			{
				if (mutationReacted1)
				{
					if (!mutationReacted2)
					{
						mutationReacted2 = true;
						Shuttle.instance.SaySomething(mutationReaction2);
					}
					else
					{
						if (mutationReacted2)
						{
							if (!mutationReacted3)
							{
								mutationReacted3 = true;
								Shuttle.instance.SaySomething(mutationReaction3);
							}
					
						}
					}
				}
			}
		}
	}
	
	public override void OnPickup(Player player, TurretAI turret) {}
	
	public override void OnDrop(Player player, TurretAI turret) {}
	
	public override void OnPlayerChange(Player player)
	{
		if (!sayBeingShop)
		{
			if (!shopOnline)
			{
				// The line prompting the player to bring the shop plays once, when gold is at
				// least 100 and the shop is not yet online.
				if (Level.instance.gold >= 100)
				{
					Shuttle.instance.SaySomething(bringShop);
					
					sayBeingShop = true;
				}
			}
		}
		
		if (shopOnline)
		{
			if (!waveGeneratorAlreadyActive)
			{
				if (Level.instance.gold >= 500)
				{
					WakeUpWave();
				}
			}
		}
	}
	
	public override void OnWaveStarted(int current, int total) {}

	public override void OnChestOpen(Item chest) {}

	public override void OnPlayerCollect(Item collected, Transform collector) {}
	
	public override void OnShuttleCollect(Item collected, Transform collector)
	{
		// Picking up the shop module opens the shop, refreshes the shuttle's shop module and marks
		// the shop as online, which enables the 500-gold wave trigger.
		if (collected.baseName == "shop module")
		{
			Shop.instance.shopOpen = true;
			Shuttle.instance.UpdateShopModule();
			
			Shuttle.instance.SaySomething(shopTilYouDrop);
			
			shopOnline = true;
		}
	}
	
	public override void OnShuttleChange(Shuttle shuttle)
	{
	}

    public override void OnSpawnFruit(Item item)
    {
		if (!chatAboutFruit)
		{
			Shuttle.instance.SaySomething(bringFruits);
			chatAboutFruit = true;
		}
	}
}
