/*
 * Tracks how the player plays a level and awards achievements when the level is won. AwakeListener
 * sets four flags to true. Purchase, mount, pickup, deploy, kill and gold-change events can clear
 * them, and shuttle collection counts strawberries. OnLevelWinCondition awards each achievement
 * whose condition holds and which is not already done. The gold baseline is first read when the
 * level start script finishes, and each gold change is compared against it.
 */
using UnityEngine;

public class AchievementChallenges : GameEventListener
{
	/// <summary>
	/// The count must exceed this value: exactly 1000 strawberries does not award "strawberry
	/// piggy".
	/// </summary>
	const int STRAWBERRYPIGGY = 1000;
	
	bool noTurretsUsed;
	bool noTurretsDestroyed;
	bool noStrawberrySpent;
	bool onlyTeslas;

	int strawberryCollected;
	
	/// <summary>
	/// Last gold amount seen. OnGoldChange compares against it to spot spending, then overwrites
	/// it.
	/// </summary>
	int gold;
	
	public override void AwakeListener ()
	{
		noTurretsUsed = true;
		noTurretsDestroyed = true;
		noStrawberrySpent = true;
		onlyTeslas = true;
	}
	
	public override void OnLevelWinCondition ()
	{
		if (noTurretsUsed && !AchievementManager.instance.IsAchievementDone("noturretsused")) {
			AchievementManager.instance.AwardAchievement("noturretsused");
		}

		// This achievement and the next are checked only on CHALLENGE levels. The others can be
		// earned on any level type.
		if (noTurretsDestroyed && LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.CHALLENGE && !AchievementManager.instance.IsAchievementDone("noturretsdestroyed")) {
			AchievementManager.instance.AwardAchievement("noturretsdestroyed");
		}

		if (noStrawberrySpent && LevelSpecifics.instance.levelType == LevelSpecifics.LevelType.CHALLENGE && !AchievementManager.instance.IsAchievementDone("nostrawberryspent")) {
			AchievementManager.instance.AwardAchievement("nostrawberryspent");
		}

		if (strawberryCollected > STRAWBERRYPIGGY && !AchievementManager.instance.IsAchievementDone("strawberry piggy")) {
			AchievementManager.instance.AwardAchievement("strawberry piggy");
		}
		
		// onlyTeslas stays true if no turret or deployable is ever bought, mounted, picked up or
		// deployed.
		if (onlyTeslas && !AchievementManager.instance.IsAchievementDone("friend of Nikola")) {
			AchievementManager.instance.AwardAchievement("friend of Nikola");
		}
	}
	
	public override void OnShuttleCollect (Item collected, Transform collector)
	{
		base.OnShuttleCollect (collected, collector);
		
		// Exact, case-sensitive match on the base name.
		if (collected.baseName == "Strawberry GFX") {
			strawberryCollected++;
		}
	}
	
	public override void OnLevelStartScriptFinished ()
	{
		base.OnLevelStartScriptFinished ();
		
		gold = Level.instance.gold;
	}
	
	public override void OnPurchase (Shop.Purchaseable p)
	{
		// Any turret purchase counts as using turrets. A tesla turret still keeps onlyTeslas true,
		// because the name test ignores case.
		if (p.turret) {
			noTurretsUsed = false;
			if(!p.turret.baseName.ToLowerInvariant().Contains("tesla")) {
				onlyTeslas = false;
			}
		}
	}
	
	public override void OnGoldChange ()
	{
		base.OnGoldChange ();
		
		// Any drop clears the flag, for example 50 to 40. Increases only move the baseline.
		if( Level.instance.gold < gold ) {
			noStrawberrySpent = false;
		}
		
		gold = Level.instance.gold;
	}
	
	public override void OnMount (TurretBase tbase, TurretAI turret)
	{
		// Enemy turrets and a missing turret are ignored.
		if (turret && !turret.isEnemy) {
			noTurretsUsed = false;
			if(!turret.baseName.ToLowerInvariant().Contains("tesla")) {
				onlyTeslas = false;
			}
		}
	}

	public override void OnPickup(Player player, TurretAI turret )
	{
		if (turret && !turret.isEnemy) {
			noTurretsUsed = false;
			if(!turret.baseName.ToLowerInvariant().Contains("tesla")) {
				onlyTeslas = false;
			}
		}
	}
	
	public override void OnKill(Item item)
	{
		TurretAI t = item.GetComponent<TurretAI>();
		
		// Items without a TurretAI give null and are ignored.
		if (t && !t.isEnemy) {
			noTurretsDestroyed = false;
		}
	}
	
	public override void OnDeploy(Player player, Deployable deployed)
	{
		base.OnDeploy (player, deployed);
		
		// Deployables affect only onlyTeslas, not noTurretsUsed.
		if(!deployed.baseName.ToLowerInvariant().Contains("tesla")) {
			onlyTeslas = false;
		}
	}
}
