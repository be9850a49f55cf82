// Damage, health, death and revive: a lava pool burns what stands in it by damage type, once a tick per
// body; a wreck that may be revived is mended back to life by the player's repair arm; a hit barrel catches fire
// and its blast sets off the next; a pit swallows what falls in, and a seed store it swallows lets its seeds out;
// a hit that leaves nothing kills, unless a last chance holds the unit at nothing for five seconds or it cannot die.
using System.Linq;
using UnityEngine;
using Xunit;

public class DamageTests : EngineTest
{
	static DestructibleProp Prop(string name, Vector3 at)
	{
		DestructibleProp prop = LevelScene.Solid(name, LevelScene.FriendLayer, Vector3.one, at).AddComponent<DestructibleProp>();
		prop.isEnemy = false;
		prop.maxHealth = 50f;
		return prop;
	}

	[Fact]
	public void LavaBurnsByDamageTypeKillsTheVulnerableAndTheRepairArmRevivesIt()
	{
		DestructibleProp shield = null, plain = null, crate = null;
		GameObject lava = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			lava = Make("Lava");
			lava.transform.position = new Vector3(10f, 0f, 0f);
			LevelScene.Box(lava, new Vector3(8f, 1f, 2f), true);
			DeadlyGroundTrigger burn = lava.AddComponent<DeadlyGroundTrigger>();
			burn.affect = 1 << LevelScene.FriendLayer;
			burn.lavaDamage = 8f;
			burn.damageEffect = LevelScene.Effect("Sizzle");
			shield = Prop("Shield", new Vector3(7f, 0.5f, 0f));
			shield.resistance = Damageable.DamageType.HEAT;
			plain = Prop("Plain", new Vector3(10f, 0.5f, 0f));
			// A second collider on the same body, which the lava still burns once a tick.
			GameObject plank = Make("Plank", plain.transform);
			plank.layer = LevelScene.FriendLayer;
			LevelScene.Box(plank, Vector3.one).transform.localPosition = new Vector3(0.5f, 0f, 0f);
			crate = Prop("Crate", new Vector3(13f, 0.5f, 0f));
			crate.vulnerability = Damageable.DamageType.HEAT;
			crate.revivable = crate.noDestroy = true;
			crate.reviveIcon = new Texture2D(32, 32);
			crate.gameObject.AddComponent<Repairable>();
		});

		Assert.True(Engine.RunUntil(() => plain.health < 50f, 200));
		Assert.Equal(new[] { 46f, 42f, 34f }, new[] { shield.health, plain.health, crate.health });

		Assert.True(Engine.RunUntil(() => crate.dead, 300));
		Assert.False(shield.dead || plain.dead);
		Assert.Equal(LevelScene.FriendLayer, crate.gameObject.layer);

		// The lava dies down and the player comes over to the wreck.
		lava.SetActive(false);
		scene.player.transform.position = crate.transform.position + new Vector3(0f, 0.5f, -2f);
		Assert.True(Engine.RunUntil(() => !crate.dead, 1000));
		Assert.True(crate.health >= crate.maxHealth / 4f);
		Assert.True(Engine.RunUntil(() => crate.health == crate.maxHealth, 2000));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AHitBarrelBlowsUpAndSetsOffTheNextAndAPitSwallowsASeedStoreThatLetsItsSeedsOut()
	{
		GameObject blast = LevelScene.Effect("Barrel Blast");
		ExplosionDamaging burst = blast.AddComponent<ExplosionDamaging>();
		burst.affect = 1 << LevelScene.FriendLayer;
		burst.radius = 4f;
		burst.damage = 20f;
		Pickup seed = LevelScene.Pickup("Seed", Pickup.PickupType.SEED);
		DestructibleProp first = null, second = null, crate = null;
		GameObject store = null;
		LevelScene.Load(s =>
		{
			ObjectManager.instance.seedObject = seed;
			first = Prop("Barrel", new Vector3(8f, 0.5f, 0f));
			second = Prop("Barrel", new Vector3(10f, 0.5f, 0f));
			foreach (DestructibleProp barrel in new[] { first, second })
			{
				barrel.maxHealth = 20f;
				barrel.explosion = blast;
				barrel.gameObject.AddComponent<Barrel>();
			}
			crate = Prop("Crate", new Vector3(6f, 0.5f, 0f));
			GameObject pit = Make("Pit");
			pit.transform.position = new Vector3(-10f, 0.5f, 0f);
			LevelScene.Box(pit, new Vector3(3f, 1f, 3f), true);
			pit.AddComponent<Destructation>();
			store = Make("Seed Store");
			store.transform.position = new Vector3(-10f, 4f, 0f);
			store.AddComponent<Rigidbody>();
			LevelScene.Box(store, Vector3.one);
			store.AddComponent<Health>()._health = 300;
			store.AddComponent<SeedStorage>();
		});

		// The store drops into the pit and is gone; its 300 health held three seeds, which come out and fall in too.
		Assert.True(Engine.RunUntil(() => !store, 200));
		Assert.Equal(3, Object.FindObjectsOfType(typeof(Pickup)).Count(p => ((Pickup)p).isSeed));
		Assert.True(Engine.RunUntil(() => !Object.FindObjectsOfType(typeof(Pickup)).Any(), 50));

		// A stray shot grazes the first barrel: it catches fire and goes off a few seconds later.
		first.Damage(null, 1f, Damageable.DamageType.PHYSICAL);
		Assert.True(Engine.RunUntil(() => first.dead, 200));
		Assert.True(Engine.RunUntil(() => second.health < second.maxHealth, 50));
		Assert.True(crate.health < crate.maxHealth);
		float afterFirst = crate.health;
		Assert.True(Engine.RunUntil(() => crate.health < afterFirst, 200));
		Assert.True(second.dead && !crate.dead);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AHitLeavingNothingKillsUnlessALastChanceOrCannotDieHoldsTheUnit()
	{
		DestructibleProp plain = null, wreck = null, saved = null, tough = null;
		LevelScene.Load(s =>
		{
			plain = Prop("Plain", new Vector3(-6f, 0.5f, 0f));
			wreck = Prop("Wreck", new Vector3(-3f, 0.5f, 0f));
			saved = Prop("Saved", new Vector3(3f, 0.5f, 0f));
			wreck.lastChanceRepair = saved.lastChanceRepair = true;
			tough = Prop("Tough", new Vector3(6f, 0.5f, 0f));
			tough.cannotDie = true;
		});

		// Each is hit for exactly its 50 health.
		foreach (DestructibleProp p in new[] { plain, wreck, saved, tough }) p.Damage(null, 50f, Damageable.DamageType.PHYSICAL);
		Assert.True(plain.dead);
		Assert.Equal(new[] { 0f, 0f, 1f }, new[] { wreck.health, saved.health, tough.health });
		Assert.False(wreck.dead || saved.dead || tough.dead);

		// One is mended above half in its five seconds, which gives its last chance back; the other is left.
		saved.Heal(30f);
		Engine.RunFor(4f);
		Assert.False(wreck.dead);
		Engine.RunFor(2f);
		Assert.True(wreck.dead);
		saved.Damage(null, 40f, Damageable.DamageType.PHYSICAL);
		Assert.Equal(0f, saved.health);
		Assert.False(saved.dead || tough.dead);
		Assert.Empty(Engine.exceptions);
	}
}
