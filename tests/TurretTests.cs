// Turrets: buying from the shuttle's shop spends gold (and is refused without enough), the carried turret
// is upgraded, set on a base where it shoots the nearest monster first and kills both (the kills counted), the
// player's arm repairs it, and selling it gives gold back.
using UnityEngine;
using Xunit;

public class TurretTests : EngineTest
{
	[Fact]
	public void ATurretIsBoughtUpgradedPlacedKillsTheNearestMonsterFirstIsRepairedAndSold()
	{
		TurretAI mk2 = LevelScene.Turret("Laser Mk2", 100, 25);
		mk2.researchName = "laser mk2";
		TurretAI laser = LevelScene.Turret("Laser", 200, 10, mk2), cannon = LevelScene.Turret("Cannon", 1000, 50);
		AISoldier monster = LevelScene.Monster("Soldier", 50f, 10);
		TurretBase stand = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			s.Shop(laser, cannon);
			s.level._gold = 450;
			stand = LevelScene.Base(new Vector3(2f, 0f, -4f));
		});
		Player player = scene.player;

		// The cannon costs more than the gold there is: the shop refuses it.
		Tap(KeyCode.Alpha1);
		Tap(KeyCode.Alpha2);
		Assert.Equal(450, scene.level.gold);
		Assert.Null(player.currentTurret);

		Tap(KeyCode.Alpha1);
		Tap(KeyCode.Alpha1);
		Assert.Equal(250, scene.level.gold);
		Assert.True(Engine.RunUntil(() => player.currentTurret && !player.currentTurret.pickingUp, 200));
		Assert.Equal("Laser", player.currentTurret.baseName);

		// Upgrading the carried turret: the arm welds for its time to upgrade, and the player holds the new one.
		Tap(KeyCode.Alpha1);
		Tap(KeyCode.Alpha1);
		Assert.Equal(150, scene.level.gold);
		Assert.True(Engine.RunUntil(() => player.currentTurret && player.currentTurret.baseName == "Laser Mk2", 500));
		TurretAI turret = player.currentTurret;

		Tap("Interact");
		Assert.True(Engine.RunUntil(() => !turret.pickingUp, 100));
		Assert.Equal(turret, stand.turret);

		AISoldier near = LevelScene.Spawn(monster, new Vector3(2f, 0f, 8f));
		AISoldier far = LevelScene.Spawn(monster, new Vector3(3f, 0f, 12f));
		far.maxHealth = 150f;
		float lowest = turret.maxHealth;
		Assert.True(Engine.RunUntil(() => near.dead || far.dead, 1000));
		Assert.True(near.dead && !far.dead);
		Assert.True(Engine.RunUntil(() => { lowest = Mathf.Min(lowest, turret.health); return far.dead; }, 2000));
		Assert.True(Engine.RunUntil(() => scene.level.GetWaveEnemiesKilled() == 2, 50));

		// The soldier's claws got through before it died: the player's arm mends the turret.
		Assert.True(lowest < turret.maxHealth);
		Assert.True(Engine.RunUntil(() => turret.health == turret.maxHealth, 2000));

		// Picked up again and sold back: 90% of what it cost, in whole gold.
		Tap("Interact");
		Assert.Equal(turret, player.currentTurret);
		Tap(KeyCode.Alpha1);
		Tap(KeyCode.Alpha2);
		Assert.Equal(150 + 260, scene.level.gold);
		Assert.Null(player.currentTurret);
		Assert.True(Engine.RunUntil(() => !turret.gameObject.activeSelf, 200));
		Assert.Empty(Engine.exceptions);
	}
}
