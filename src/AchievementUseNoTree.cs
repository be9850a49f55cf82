/*
 * Awards "chlorophyl alergies" on a win if no fertiliser or bliss item was ever bought, mounted,
 * picked up or deployed in the level. The flag is set in AwakeListener and cleared by any of those
 * events.
 */
using UnityEngine;

public class AchievementUseNoTree : GameEventListener
{
	bool noTreeThingyUsed;
	
	public override void AwakeListener ()
	{
		noTreeThingyUsed = true;
	}
	
	public override void OnLevelWinCondition ()
	{
		if (noTreeThingyUsed && !AchievementManager.instance.IsAchievementDone("chlorophyl alergies")) {
			AchievementManager.instance.AwardAchievement("chlorophyl alergies");
		}
	}
	
	public override void OnPurchase (Shop.Purchaseable p)
	{
		// "fertiliser" must match the purchase name exactly, while "bliss" is matched
		// case-insensitively anywhere in the name.
		if (p.name == "fertiliser" || p.name.ToLowerInvariant().Contains("bliss")) {
			noTreeThingyUsed = false;
		}
	}
	
	public override void OnMount (TurretBase tbase, TurretAI turret)
	{
		if (turret.baseName.ToLowerInvariant().Contains("bliss")) {
			noTreeThingyUsed = false;
		}
	}
	
	public override void OnPickup (Player player, TurretAI turret)
	{
		if (turret.baseName.ToLowerInvariant().Contains("bliss")) {
			noTreeThingyUsed = false;
		}
	}
	
	public override void OnDeploy (Player player, Deployable deployed)
	{
		base.OnDeploy(player, deployed);
		
		// Deploys test for "fertiliser" case-insensitively as a substring, unlike purchases.
		if (deployed.baseName.ToLowerInvariant().Contains("fertiliser")) {
			noTreeThingyUsed = false;
		}
	}
}
