/*
 * Shows two hints for this level, one time each. The heart-heal hint is opened after the level
 * starts, the chest is gone and no dialogue is playing. The corruption-damage hint is opened when
 * the player's boost goes negative and stays negative until dialogue ends. Whether each hint has
 * been seen is read from WebSocial global events.
 */
using UnityEngine;

public class Stage0b : GameEventListener
{
	public ResearchItem chest;

	bool won;
	bool allWavesComplete;

	bool completedBefore;

	bool shownBlissHealInfo;

	public GameObject heartObject;

	bool shownBlissDamageInfo;

	bool blissDamageTriggered;

	void Start()
	{
		if (LevelManager.IsLevelCompleted(Application.loadedLevelName))
			completedBefore = true;

		// If this global event is already recorded, the heal hint is not scheduled.
		shownBlissHealInfo = WebSocial.instance.GetGlobalEvent("blissHealInfo");

		if (!shownBlissHealInfo)
		{
			StartCoroutine(ShowBlissHealInfo());
		}

		shownBlissDamageInfo = WebSocial.instance.GetGlobalEvent("blissDamageInfo");
	}

	System.Collections.IEnumerator ShowBlissHealInfo()
	{
		while (!Level.instance.Started())
			yield return null;

		yield return new WaitForSeconds(10f);

		// Waits until the chest is destroyed or inactive.
		while (chest && chest.gameObject && chest.gameObject.activeInHierarchy)
			yield return null;

		// Waits for dialogue to end, then 5 seconds. If new dialogue has started by then, it waits
		// again.
		while (DialogueManager.instance.playing)
		{
			while (DialogueManager.instance.playing)
				yield return null;

			yield return new WaitForSeconds(5f);
		}

		GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(heartObject.transform, Localization.instance.Get("info 0b heart heal"), 5f));
	}
	
	public override void OnUpgrade(Item oldTurret, Item newTurret) {}

	public override void OnSpawn(Item item) {}
	
	public override void OnPlant(Field field, Plant plant) {}
	
	public override void OnPlantMutated(Field field, Plant oldPlant, Plant newPlant) {}
	
	public override void OnMutate(Item itemFrom, Item itemTo) {}
	
	public override void OnPickup(Player player, TurretAI turret) {}
	
	public override void OnDrop(Player player, TurretAI turret) {}
	
	void Update()
    {
		if (!blissDamageTriggered)
		{
			if (Level.instance.InProgress())
			{
				// A negative boostAmount starts the damage hint. blissDamageTriggered stops Update
				// from starting a second coroutine.
				if (Player.me.boostAmount < 0)
				{
					if (!shownBlissDamageInfo)
					{
						blissDamageTriggered = true;
						
						StartCoroutine(ShowBlissDamageInfo());
					}
				}
			}
		}
	}

	System.Collections.IEnumerator ShowBlissDamageInfo()
	{
		while (!Level.instance.Started())
			yield return null;

		yield return new WaitForSeconds(0.5f);

		while (DialogueManager.instance.playing)
		{
			while (DialogueManager.instance.playing)
				yield return null;

			yield return new WaitForSeconds(5f);
		}

		// If boost has recovered by the time dialogue is over, the trigger is reset so Update can
		// start the hint again later.
		if (Player.me.boostAmount >= 0)
		{
			blissDamageTriggered = false;
		}
		else
		{
			shownBlissDamageInfo = true;
			
			GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(
					Player.me.transform, Localization.instance.Get("info 0b corruption hurts"), 5f));
		}
	}

	public override void OnWaveStarted(int current, int total)
	{
	}

	public void WarnSpawner()
    {
	}
}
