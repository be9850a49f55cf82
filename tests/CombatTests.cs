// Monster AI and attacks: a monster placed in the level picks the nearest target in front of it, walks up
// to it and hits it with its melee swing; a thief eats a seed and becomes the monster it feeds, a corruptor turns
// a field's bush into its corrupted kind; wormlings merge into their grown form, a toxifier roots at its lure and
// breeds; a boss changes claws below half health and takes the pods it carries with it when it dies. A monster
// keeps its own detection range after a chase, strikes back without sounds of its own and breaks off its chain of
// blows once its target falls; a siege soldier packs up and goes where it is ordered.
using System.Collections.Generic;
using System.Linq;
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
		LevelScene scene = LevelScene.Load(s => monster = LevelScene.Spawn(prefab, new Vector3(0f, 0f, 8f)));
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

	[Fact]
	public void AMonsterThatNoticesOnlyWhatIsNearStillDoesAfterAChase()
	{
		AISoldier prefab = LevelScene.Monster("Lurker", 50f, 10);
		prefab.useDetectionRange = true;
		prefab.detectionRange = 8f;
		AISoldier lurker = null;
		DestructibleProp post = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			lurker = LevelScene.Spawn(prefab, new Vector3(12f, 0f, 20f));
			post = LevelScene.Solid("Post", LevelScene.FriendLayer, Vector3.one, new Vector3(12f, 0.5f, 16f)).AddComponent<DestructibleProp>();
			post.maxHealth = 10f;
		});

		// It goes for the post beside it and fells it; the player, some 25 units off, it does not notice.
		Assert.True(Engine.RunUntil(() => post.dead, 1000));
		Engine.RunFor(2f);
		Assert.NotSame(scene.player.transform, lurker.target);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AMonsterWithoutSoundsOfItsOwnTurnsOnWhoeverHitsItAndStrikesBack()
	{
		AISoldier prefab = LevelScene.Monster("Mute", 50f, 5);
		Object.DestroyImmediate(prefab.GetComponent<SoundController>());
		AISoldier mute = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			mute = LevelScene.Spawn(prefab, new Vector3(12f, 0f, 20f));
			LevelScene.Solid("Post", LevelScene.FriendLayer, Vector3.one, new Vector3(12f, 0.5f, 16f)).AddComponent<DestructibleProp>();
		});
		Assert.True(Engine.RunUntil(() => mute.target && mute.target.name == "Post", 100));

		mute.Damage(scene.player.transform, 5f, Damageable.DamageType.PHYSICAL);
		Assert.Same(scene.player.transform, mute.target);
		Assert.True(Engine.RunUntil(() => scene.player.health < scene.player.maxHealth, 1000));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AMonsterBreaksOffItsChainOfBlowsOnceItsTargetFalls()
	{
		AISoldier prefab = LevelScene.Monster("Brute", 50f, 10);
		MeleeAttack melee = prefab.GetComponent<MeleeAttack>();
		melee.delayBeforeLethal = 0.1f;
		GameObject follow = Make("Second Claw", prefab.transform);
		follow.transform.localPosition = new Vector3(0f, 0f, 1f);
		Collider[][] claws = { melee.weaponTriggers, new Collider[] { LevelScene.Box(follow, new Vector3(1.5f, 1f, 1.5f), true) } };
		follow.AddComponent<WeaponTrigger>();
		melee.multiStageAttacks = System.Array.ConvertAll(claws, c => new MeleeAttack.MeleeAttackStage { weaponTriggers = c, damage = 10, stageActiveTime = 0.2f, stageWaitTime = 0.1f });
		AISoldier brute = null;
		DestructibleProp post = null;
		LevelScene.Load(s =>
		{
			brute = LevelScene.Spawn(prefab, new Vector3(10f, 0f, 12f));
			post = LevelScene.Solid("Post", LevelScene.FriendLayer, Vector3.one, new Vector3(10f, 0.5f, 9f)).AddComponent<DestructibleProp>();
			post.maxHealth = 10f;
		});
		Collider second = brute.transform.Find("Second Claw").collider;

		// The first blow fells the post; the chain's second blow is not swung at it.
		Assert.True(Engine.RunUntil(() => post.dead, 1000));
		Assert.False(Engine.RunUntil(() => second.enabled, 25));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AThiefEatsASeedAndMutatesAndACorruptorCorruptsABush()
	{
		AISoldier mutant = LevelScene.Monster("Mutant", 80f, 0);
		Pickup seed = LevelScene.Pickup("Seed", Pickup.PickupType.SEED);
		seed.gameObject.layer = LevelScene.Layer("SEED");
		PlantSeedMaker bush = LevelScene.Bush("Berry Bush"), rotten = LevelScene.Bush("Corrupted Bush");
		rotten.corrupted = true;
		bush.grownColliders.gameObject.layer = rotten.grownColliders.gameObject.layer = LevelScene.FriendLayer;

		GameObject thiefBody = LevelScene.Body("Thief", "eat", "bloat");
		SeedCollector crop = thiefBody.AddComponent<SeedCollector>();
		crop.maxSeedStored = 1;
		crop.seedSockets = new Transform[] { Make("Crop", thiefBody.transform).transform };
		AIThief thief = thiefBody.AddComponent<AIThief>();
		thief.walkSpeed = thief.runSpeed = 3f;
		thief.seed = 1 << LevelScene.Layer("SEED");
		thief.evolutions = new List<AIThief.Evolved> { new AIThief.Evolved { type = Pickup.PickupType.SEED, evolvedPrefab = mutant.gameObject } };

		GameObject corruptorBody = LevelScene.Body("Corruptor", "corrupt");
		AICorruptor corruptor = corruptorBody.AddComponent<AICorruptor>();
		corruptor.walkSpeed = corruptor.runSpeed = 3f;
		// It stops beside the bush: one that walks onto the bush's own spot has nothing left to face and never starts.
		corruptorBody.GetComponent<NavMeshAgent>().stoppingDistance = 1f;
		corruptor.corruptable = 1 << LevelScene.FriendLayer;
		corruptor.corruptionEffect = LevelScene.Effect("Corrupting");
		corruptor.corruptions = new List<AICorruptor.Corrupted> { new AICorruptor.Corrupted { corruptedPrefab = rotten.gameObject, effects = LevelScene.Effect("Corrupted") } };

		Field field = null;
		Pickup dropped = null;
		LevelScene.Load(s =>
		{
			ObjectManager.instance.fruitPrefab = LevelScene.Pickup("Strawberry", Pickup.PickupType.STRAWBERRY);
			dropped = (Pickup)Object.Instantiate(seed, new Vector3(6f, 0.3f, 10f), Quaternion.identity);
			Object.Instantiate(thief, new Vector3(6f, 0f, 5f), Quaternion.identity);
			field = LevelScene.Field(new Vector3(-8f, 0f, 10f), bush.gameObject);
			field.Plant();
			Object.Instantiate(corruptor, new Vector3(-8f, 0f, 4f), Quaternion.identity);
		});
		Plant planted = field.plant;

		Assert.True(Engine.RunUntil(() => AI.allAI.Any(ai => ai && ai.baseName == "Mutant"), 1000));
		Assert.DoesNotContain(AI.allAI, ai => ai && ai.baseName == "Thief");
		Assert.False(dropped.gameObject.activeInHierarchy);

		Assert.True(Engine.RunUntil(() => field.plant != planted, 1000));
		Assert.True(field.plant.corrupted);
		Assert.Equal("Corrupted Bush", field.plant.name);
		Assert.False(planted.gameObject.activeInHierarchy);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ASiegeSoldierDeployedAtItsTargetStillGoesWhereItIsOrdered()
	{
		AISoldier prefab = LevelScene.Monster("Siege", 50f, 0);
		prefab.siegeMode = true;
		prefab.gameObject.AddComponent<Booster>().range = 2;
		AISoldier soldier = null;
		LevelScene.Load(s => soldier = LevelScene.Spawn(prefab, new Vector3(0f, 0f, 4f)));
		Booster booster = soldier.GetComponent<Booster>();
		// Deployed beside the player, its boost reaches twice as far.
		Assert.True(Engine.RunUntil(() => booster.range == 4, 1000));

		Vector3 point = new Vector3(10f, 0f, 6f);
		soldier.GotoPosition(point);
		Assert.True(Engine.RunUntil(() => (soldier.transform.position - point).magnitude < 2f, 1000));
		Assert.Equal(2, booster.range);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AThiefOrderedToAPointGoesThereBeforeTurningToASeedNearby()
	{
		Pickup seed = LevelScene.Pickup("Seed", Pickup.PickupType.SEED);
		seed.gameObject.layer = LevelScene.Layer("SEED");
		GameObject body = LevelScene.Body("Thief", "acknowledge");
		SeedCollector crop = body.AddComponent<SeedCollector>();
		crop.maxSeedStored = 1;
		crop.seedSockets = new Transform[] { Make("Crop", body.transform).transform };
		AIThief prefab = body.AddComponent<AIThief>();
		prefab.walkSpeed = prefab.runSpeed = 3f;
		prefab.seed = 1 << LevelScene.Layer("SEED");
		AIThief thief = null;
		LevelScene.Load(s => thief = (AIThief)Object.Instantiate(prefab, new Vector3(6f, 0f, 5f), Quaternion.identity));
		Engine.Step();

		Vector3 point = new Vector3(-6f, 0f, 5f);
		thief.CommandGoto(point);
		Pickup dropped = (Pickup)Object.Instantiate(seed, new Vector3(6f, 0.3f, 8f), Quaternion.identity);
		Assert.True(Engine.RunUntil(() => (thief.transform.position - point).magnitude < 2f, 1000));
		Assert.True(dropped.gameObject.activeInHierarchy && !dropped.consuming);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void WormlingsMergeIntoTheirGrownFormAndAToxifierRootsNearItsLureAndBreeds()
	{
		AISoldier grown = LevelScene.Monster("Grown Worm", 80f, 0), grub = LevelScene.Monster("Grub", 30f, 0);
		GameObject wormBody = LevelScene.Body("Wormling", "bloat");
		AIWormling worm = wormBody.AddComponent<AIWormling>();
		worm.walkSpeed = worm.runSpeed = 2f;
		worm.wormlings = 1 << LevelScene.EnemyLayer;
		worm.evolveInto = grown.gameObject;
		worm.seekDistance = 40f;

		GameObject toxBody = LevelScene.Body("Toxifier", "activate", "toxifying");
		Booster booster = toxBody.AddComponent<Booster>();
		booster.range = 3;
		booster.boostAmount = -1;
		Spawner spawner = toxBody.AddComponent<Spawner>();
		spawner.spawns = new GameObject[] { grub.gameObject };
		spawner.spawnDelay = 1f;
		spawner.spawnLimit = 2;
		AIToxifier toxifier = toxBody.AddComponent<AIToxifier>();
		toxifier.walkSpeed = toxifier.runSpeed = 3f;
		toxifier.booster = booster;
		toxifier.getWithinRange = 3f;
		toxifier.autoToxifyTime = 20f;
		toxifier.attractor = 1 << LevelScene.FriendLayer;

		AIToxifier tox = null;
		LevelScene.Load(s =>
		{
			for (int i = 0; i < 3; i++) Object.Instantiate(worm, new Vector3(10f + 2f * i, 0f, 10f), Quaternion.identity);
			tox = (AIToxifier)Object.Instantiate(toxifier, new Vector3(-12f, 0f, 12f), Quaternion.identity);
		});
		Engine.Step();
		// The three worms and the toxifier count as the wave's monsters.
		Assert.Equal(4, Level.instance.GetWaveEnemyCount());

		// They find each other and merge, the bigger taking in the smaller, until the third makes the grown form.
		Assert.True(Engine.RunUntil(() => AI.allAI.Any(ai => ai && ai.baseName == "Grown Worm"), 2000));
		Assert.Empty(Object.FindObjectsOfType(typeof(AIWormling)));

		// The toxifier walked to the shuttle, its lure, rooted itself there and breeds to its limit.
		Assert.True(Engine.RunUntil(() => AI.allAI.Count(ai => ai && ai.baseName == "Grub") == 2, 2000));
		Assert.True((tox.transform.position - Shuttle.instance.transform.position).magnitude < 6f);
		Assert.False(tox.agent.enabled);
		Assert.Equal(6, tox.booster.range);
		Engine.RunFor(3f);
		Assert.Equal(2, AI.allAI.Count(ai => ai && ai.baseName == "Grub"));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>A claw for the boss: a melee weapon on it whose trigger sits in front.</summary>
	static MeleeAttack Claw(GameObject boss, string name, int damage)
	{
		MeleeAttack claw = boss.AddComponent<MeleeAttack>();
		claw.affect = (1 << LevelScene.Layer("PLAYER")) | (1 << LevelScene.FriendLayer);
		claw.hitDamage = damage;
		claw.attackRange = 1.5f;
		claw.attackDelay = 1f;
		GameObject trigger = Make(name, boss.transform);
		trigger.transform.localPosition = new Vector3(0f, 0f, 1f);
		claw.weaponTriggers = new Collider[] { LevelScene.Box(trigger, new Vector3(1.5f, 1f, 1.5f), true) };
		trigger.AddComponent<WeaponTrigger>();
		return claw;
	}

	[Fact]
	public void ABossTakesAThirdOnItsArmourTurnsToItsSecondClawBelowHalfHealthAndTakesItsPodsWithIt()
	{
		GameObject pod = LevelScene.Solid("Pod", LevelScene.EnemyLayer, new Vector3(0.5f, 0.5f, 0.5f));
		DestructibleProp podStats = pod.AddComponent<DestructibleProp>();
		podStats.baseName = "Pod";
		Engine.Prefab(pod);

		GameObject body = LevelScene.Body("Boss", "attack", "transform");
		MeleeAttack small = Claw(body, "Small Claw", 5), big = Claw(body, "Big Claw", 20);
		GameObject rig = Make("Second Rig", body.transform);
		AnimationQueue second = LevelScene.Queue(rig, "attack");
		GameObject armour = Make("Armour", body.transform);
		AIBoss boss = body.AddComponent<AIBoss>();
		boss.baseName = boss.friendlyName = "Boss";
		boss.maxHealth = 600f;
		boss.walkSpeed = boss.runSpeed = 3f;
		boss.attackMe = small.affect;
		boss.weapon1 = small;
		boss.weapon2 = big;
		boss.controller1 = body.GetComponent<AnimationQueue>();
		boss.controller2 = second;
		boss.weapon1Colliders = new Collider[] { LevelScene.Box(armour, new Vector3(1.2f, 0.5f, 1.2f)) };
		boss.weapon2Colliders = new Collider[] { LevelScene.Box(Make("Spikes", body.transform), Vector3.one) };
		boss.autoAttackTriggers1 = boss.autoAttackTriggers2 = new Collider[0];
		boss.weapon1Renderers = boss.weapon2Renderers = new Renderer[0];
		boss.invulnerableDialogue = new Dialogue[0];
		boss.weaponSound = body.GetComponent<SoundController>();
		boss.transformEffect = LevelScene.Effect("Transform Burst");
		boss.transformEffectLocation = body.transform;
		boss.turretPrefab = pod;
		boss.turretAttachments = new Transform[] { Make("Left Mount", body.transform).transform, Make("Right Mount", body.transform).transform };

		AIBoss b = null;
		LevelScene scene = LevelScene.Load(s => b = LevelScene.Spawn(boss, new Vector3(0f, 0f, 6f)));
		Player player = scene.player;
		DestructibleProp[] pods = b.turretAttachments.Select(m => m.GetComponentInChildren<DestructibleProp>()).ToArray();
		Assert.All(pods, p => Assert.NotNull(p));

		// First it fights with the small claw.
		Assert.True(Engine.RunUntil(() => player.health < player.maxHealth, 1000));
		Assert.Equal(player.maxHealth - 5f, player.health);

		// A hit on its armour does a third; a hit that leaves it below half turns it.
		b.Damage(player.transform, 30f, b.transform.position, Damageable.DamageType.PHYSICAL, b.weapon1Colliders[0], player.transform.position);
		Assert.Equal(590f, b.health);
		b.Damage(player.transform, 300f, b.transform.position, Damageable.DamageType.PHYSICAL, null, player.transform.position);
		Assert.False(b.weapon1Colliders[0].enabled);
		Assert.True(Engine.RunUntil(() => b.animQueue == b.controller2, 200));
		Assert.Same(b.weapon2, b.weapon);
		Assert.False(b.weapon1.enabled);
		Assert.True(b.weapon2Colliders[0].enabled);

		// Now the big claw hits.
		float before = player.health;
		Assert.True(Engine.RunUntil(() => player.health < before, 1000));
		Assert.Equal(before - 20f, player.health);

		// Killing it blows up the pods it carries.
		b.Damage(player.transform, 1000f, Damageable.DamageType.PHYSICAL);
		Assert.All(pods, p => Assert.True(p.dead));
		Assert.Empty(Engine.exceptions);
	}
}
