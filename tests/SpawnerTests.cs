// The other spawners: a nest breeds its monsters in order through spawn bubbles up to its limit and
// breeds again when one dies; the arena's stage breaks a monster tube open, which lets its creatures out;
// a cocoon in a wave drops to the ground and hatches its monster.
using System.Linq;
using UnityEngine;
using Xunit;

public class SpawnerTests : EngineTest
{
	static MonsterTube Tube(string name, Vector3 at, AISoldier creature)
	{
		GameObject go = LevelScene.Solid(name, LevelScene.EnemyLayer, new Vector3(1f, 2f, 1f), at);
		MonsterTube tube = go.AddComponent<MonsterTube>();
		tube.baseName = name;
		tube.damageStages = new GameObject[] { Make("Whole", go.transform), Make("Cracked", go.transform), Make("Broken", go.transform) };
		tube.hideOnBreak = new GameObject[] { Make("Glass", go.transform) };
		tube.spawnMe = creature;
		tube.spawnPoint = Make("Spawn Point", go.transform).transform;
		tube.spawnPoint.position = at + new Vector3(0f, 2f, 1f);
		tube.numberOfSpawns = 2;
		return tube;
	}

	static Cocoon CocoonOf(AISoldier monster)
	{
		GameObject go = Make("Cocoon");
		go.layer = LevelScene.EnemyLayer;
		go.AddComponent<Rigidbody>();
		LevelScene.Box(go, new Vector3(0.5f, 0.5f, 0.5f));
		DestructibleProp shell = go.AddComponent<DestructibleProp>();
		shell.baseName = "Cocoon";
		Cocoon cocoon = go.AddComponent<Cocoon>();
		cocoon.baseName = "Cocoon";
		cocoon.monster = monster.gameObject;
		cocoon.hatchTime = 1f;
		Engine.Prefab(go);
		return cocoon;
	}

	static string[] Alive(string prefix)
	{
		return AI.allAI.Where(ai => ai && ai.baseName.StartsWith(prefix)).OrderBy(ai => ai.creationTime).Select(ai => ai.baseName).ToArray();
	}

	[Fact]
	public void ANestBreedsInOrderToItsLimitATubeBreaksOpenAndACocoonHatches()
	{
		AISoldier a = LevelScene.Monster("Nest Grub A", 50f, 0), b = LevelScene.Monster("Nest Grub B", 50f, 0);
		AISoldier soldier = LevelScene.Monster("Tube Soldier", 50f, 0), hatchling = LevelScene.Monster("Hatchling", 50f, 0);
		MonsterGenerator nest = null;
		MonsterTube soldiers = null, spare = null;
		LevelScene.Load(s =>
		{
			nest = Make("Nest").AddComponent<MonsterGenerator>();
			nest.transform.position = new Vector3(20f, 0f, 20f);
			nest.monsters = new GameObject[] { a.gameObject, b.gameObject };
			nest.timeBetweenBirth = 2.5f;
			nest.waitForAnimationTilSpawn = 0.5f;
			nest.spawnLimit = 3;
			nest.spawnBubblePrefab = LevelScene.Bubble();
			soldiers = Tube("Monster Tube With Soldier", new Vector3(-20f, 0f, 20f), soldier);
			spare = Tube("Monster Tube With Grub", new Vector3(-24f, 0f, 20f), a);
			Stage4Challenge stage = Make("Stage").AddComponent<Stage4Challenge>();
			stage.shockWaveEffect = LevelScene.Effect("Shock Wave");
			stage.shockwaveTransform = soldiers.transform;
			s.Waves(2f, new[] { CocoonOf(hatchling).gameObject });
		});

		// The nest fills to its limit, its monsters bred in the order listed.
		Assert.True(Engine.RunUntil(() => Alive("Nest").Length == 3, 1000));
		Engine.RunFor(3f);
		Assert.Equal(new[] { "Nest Grub A", "Nest Grub B", "Nest Grub A" }, Alive("Nest"));

		// The wave's cocoon fell and hatched.
		Assert.Single(Alive("Hatchling"));

		// One dies: the nest breeds the next in its list.
		AI first = AI.allAI.Where(ai => ai && ai.baseName.StartsWith("Nest")).OrderBy(ai => ai.creationTime).First();
		first.Damage(null, 100f, Damageable.DamageType.PHYSICAL);
		Assert.True(Engine.RunUntil(() => Alive("Nest").Length == 3 && Alive("Nest").Last() == "Nest Grub B", 1000));

		// Twenty seconds in, the stage breaks the soldier tube open; the other stays whole.
		Assert.True(Engine.RunUntil(() => soldiers.dead, 1500));
		Assert.True(Engine.RunUntil(() => Alive("Tube Soldier").Length == 2, 500));
		// They drop out of the tube and wake once on the ground.
		Assert.True(Engine.RunUntil(() => AI.allAI.Count(ai => ai && ai.baseName == "Tube Soldier" && ai.enabled && !ai.GetComponent<Birth>()) == 2, 500));
		Assert.True(soldiers.damageStages[2].activeSelf && !soldiers.damageStages[0].activeSelf && !soldiers.hideOnBreak[0].activeSelf);
		Assert.False(spare.dead);
		Assert.True(spare.damageStages[0].activeSelf && spare.hideOnBreak[0].activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ACreatureLandingOffTheNavMeshStaysAsleepWhereItLanded()
	{
		AISoldier crawler = LevelScene.Monster("Crawler", 50f, 0);
		// It walks only a nav mesh layer the level does not have, so no nav mesh lies within its reach.
		crawler.GetComponent<NavMeshAgent>().walkableMask = 1 << NavMesh.GetNavMeshLayerFromName("cave floor");
		MonsterTube tube = null;
		LevelScene.Load(s =>
		{
			tube = Tube("Monster Tube", new Vector3(-20f, 0f, 20f), crawler);
			// Its creatures drop on to a rock, not the ground.
			LevelScene.Solid("Rock", 0, new Vector3(4f, 2f, 4f), new Vector3(-20f, 0f, 21f));
		});

		tube.Damage(null, tube.maxHealth + 1f, Damageable.DamageType.ELECTRICAL);
		Engine.RunFor(5f);
		AISoldier[] crawlers = Object.FindObjectsOfType(typeof(AISoldier)).Cast<AISoldier>().ToArray();
		Assert.Equal(2, crawlers.Length);
		foreach (AISoldier landed in crawlers)
		{
			Assert.InRange(landed.transform.position.y, 1f, 3f);
			Assert.False(landed.enabled || landed.agent.enabled);
		}
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AMonsterANestBredLeavesNoScoreWhenKilled()
	{
		AISoldier grub = LevelScene.Monster("Nest Grub", 50f, 0);
		LevelScene.Load(s =>
		{
			MonsterGenerator nest = Make("Nest").AddComponent<MonsterGenerator>();
			nest.transform.position = new Vector3(20f, 0f, 20f);
			nest.monsters = new GameObject[] { grub.gameObject };
			nest.waitForAnimationTilSpawn = 0.5f;
			nest.spawnLimit = 1;
			nest.spawnBubblePrefab = LevelScene.Bubble();
		});
		Assert.True(Engine.RunUntil(() => Alive("Nest").Length == 1, 1000));

		AI bred = AI.allAI.First(ai => ai && ai.baseName == "Nest Grub");
		bred.Damage(null, 100f, Damageable.DamageType.PHYSICAL);
		Assert.True(Engine.RunUntil(() => RecycleManager.instance.IsRecycled(bred.gameObject), 500));
		Engine.RunFor(1f);
		Assert.Empty(Object.FindObjectsOfType(typeof(ScorePickup)));
		Assert.Empty(Engine.exceptions);
	}
}
