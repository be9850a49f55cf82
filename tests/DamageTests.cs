// Job 9, damage, health, death and revive: a lava pool burns what stands in it by damage type, once a tick per
// body; a wreck that may be revived is mended back to life by the player's repair arm.
using UnityEngine;
using Xunit;

public class DamageTests : EngineTest
{
	static DestructibleProp Prop(string name, Vector3 at)
	{
		GameObject go = Make(name, null);
		go.transform.position = at;
		go.layer = LevelScene.FriendLayer;
		go.AddComponent<Rigidbody>().isKinematic = true;
		LevelScene.Box(go, Vector3.one);
		DestructibleProp prop = go.AddComponent<DestructibleProp>();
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
			lava = Make("Lava", null);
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
}
