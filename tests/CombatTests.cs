// Job 6, monster AI and attacks: a monster placed in the level picks the nearest target in front of it, walks up
// to it and hits it with its melee swing.
using UnityEngine;
using Xunit;

public class CombatTests : EngineTest
{
	[Fact]
	public void AMonsterGoesForTheNearestTargetWalksToItAndHitsIt()
	{
		AISoldier prefab = LevelScene.Monster("Soldier", 50f, 10);
		// A second claw was given no WeaponTrigger script, a slip the weapon reports and leaves harmless.
		GameObject loose = Make("Loose Claw", prefab.transform);
		MeleeAttack melee = prefab.GetComponent<MeleeAttack>();
		melee.weaponTriggers = new Collider[] { melee.weaponTriggers[0], LevelScene.Box(loose, Vector3.one, true) };
		AISoldier monster = null;
		LevelScene scene = LevelScene.Load(s => monster = (AISoldier)Object.Instantiate(prefab, new Vector3(0f, 0f, 8f), Quaternion.Euler(0f, 180f, 0f)));
		float start = monster.transform.position.z;

		// The player stands 12 units from it, the shuttle 16: it goes for the player.
		Assert.True(Engine.RunUntil(() => scene.player.health < scene.player.maxHealth, 1000));
		Assert.Equal(scene.player.transform, monster.target);
		Assert.True(start - monster.transform.position.z > 9f);
		Assert.Equal(90f, scene.player.health);
		Assert.Equal(scene.shuttle.stats.maxHealth, scene.shuttle.stats.health);

		Engine.RunFor(3f);
		Assert.True(scene.player.health <= 70f);
		Assert.Equal(0f, scene.player.health % 10f);
		Assert.Empty(Engine.exceptions);
	}
}
