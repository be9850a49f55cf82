// The attacks other than melee and the instant ray: turrets with a bomb thrower, a missile launcher, a
// laser, a flamethrower, a wave gun and a lightning gun each damage the monster dummy in front of them (the
// lightning leaping on to the two next to it, nearest first, and amplified by the tesla coils linked to it, the level
// mechanics' Amplifier); a kamikaze runs at the player and blows up, and a mine the player laid goes off under a monster.
using UnityEngine;
using Xunit;

public class WeaponTests : EngineTest
{
	const float Full = 1000f;

	/// <summary>A still target on the enemy layer that the turrets shoot at.</summary>
	static DestructibleProp Dummy(float x, float z)
	{
		DestructibleProp dummy = LevelScene.Solid("Dummy", LevelScene.EnemyLayer, new Vector3(1.5f, 1.5f, 1.5f), new Vector3(x, 0.75f, z)).AddComponent<DestructibleProp>();
		dummy.maxHealth = Full;
		return dummy;
	}

	/// <summary>A projectile prefab: a small body that flies without falling, solid or a trigger.</summary>
	static T Shot<T>(string name, bool trigger) where T : Projectile
	{
		GameObject go = Engine.Prefab(Make(name));
		go.AddComponent<Rigidbody>().useGravity = false;
		LevelScene.Box(go, new Vector3(0.2f, 0.2f, 0.2f), trigger);
		return go.AddComponent<T>();
	}

	static ParticleScaler Particles(string name, Transform parent)
	{
		GameObject go = Make(name, parent);
		go.AddComponent<ParticleSystem>();
		return go.AddComponent<ParticleScaler>();
	}

	[Fact]
	public void EachKindOfAttackDamagesItsTarget()
	{
		ProjectileAttack thrower = LevelScene.Gun<ProjectileAttack>("Bomb Thrower", 10, 6f);
		thrower.projectilePrefab = Shot<Bomb>("Bomb", true);
		((Bomb)thrower.projectilePrefab).explosionEffects = LevelScene.Effect("Bang");

		ProjectileAttack launcher = LevelScene.Gun<ProjectileAttack>("Missile Launcher", 10, 6f);
		Missile missile = Shot<Missile>("Missile", false);
		missile.explosionEffects = LevelScene.Effect("Boom");
		missile.startSeekTime = 0.2f;
		launcher.projectilePrefab = missile;

		LaserAttack laser = LevelScene.Gun<LaserAttack>("Laser", 10, 6f);
		laser.notSelf = ~(1 << LevelScene.FriendLayer);
		laser.laserHitSound = laser.laserMissSound = laser.laserPowerUpSound = laser.laserPowerDownSound = new AudioClip("laser", 0.5f);

		FlamethrowerAttack flamer = LevelScene.Gun<FlamethrowerAttack>("Flamethrower", 10, 6f);
		GameObject flame = Make("Flame", flamer.transform);
		flame.transform.localPosition = new Vector3(0f, 0.5f, 2.5f);
		flamer.weaponTriggers = new Collider[] { LevelScene.Box(flame, new Vector3(1.5f, 1f, 4f), true) };
		flame.AddComponent<WeaponTrigger>();

		WaveAttack waver = LevelScene.Gun<WaveAttack>("Wave Gun", 10, 6f);
		waver.GetComponent<SoundController>().source = waver.GetComponent<AudioSource>();
		waver.bulletMount = waver.endOfBarrel;
		waver.ampSpeed = 2f;
		GameObject wave = Engine.Prefab(Make("Wave"));
		wave.AddComponent<SphereCollider>().isTrigger = true;
		WaveProjectile ripple = wave.AddComponent<WaveProjectile>();
		ripple.particleScaler = Particles("Ripple", wave.transform);
		ripple.mediumParticleScaler = Particles("Swell", wave.transform);
		ripple.maxParticleScaler = Particles("Crest", wave.transform);
		ripple.light = wave.AddComponent<Light>();
		ripple.hitEffects = ripple.explosionEffects = LevelScene.Effect("Splash");
		waver.projectilePrefab = ripple;

		LightningAttack zapper = LevelScene.Gun<LightningAttack>("Lightning Gun", 10, 6f);
		zapper.attackDelay = 5f;
		ChainBomb bolt = Shot<ChainBomb>("Bolt", true);
		bolt.line = bolt.gameObject.AddComponent<LineRenderer>();
		bolt.blissLine = Make("Bliss Line", bolt.transform).AddComponent<LineRenderer>();
		bolt.sparkEffects = LevelScene.Effect("Spark");
		bolt.maxLeaps = 2;
		zapper.projectilePrefab = bolt;
		zapper.canBeAmplified = true;
		zapper.amplifierMask = 1 << LevelScene.FriendLayer;
		// A tesla coil: a lightning turret that lends the gun its amplifier and passes on to the coils in its reach.
		LightningAttack tesla = LevelScene.Gun<LightningAttack>("Tesla Coil", 10, 6f);
		tesla.canBeAmplified = true;
		tesla.gameObject.AddComponent<Amplifier>().amplifyLine = tesla.gameObject.AddComponent<LineRenderer>();

		GameObject kamikazeBody = LevelScene.Body("Kamikaze", "attack", "boom");
		KamikazeAttack blast = kamikazeBody.AddComponent<KamikazeAttack>();
		blast.affect = 1 << LevelScene.Layer("PLAYER");
		blast.hitDamage = 30;
		blast.attackRange = 1f;
		blast.explosionEffects = LevelScene.Effect("Blast");
		blast.explosionEffectRadius = 4f;
		AISoldier kamikaze = kamikazeBody.AddComponent<AISoldier>();
		kamikaze.walkSpeed = kamikaze.runSpeed = 3f;
		kamikaze.attackMe = blast.affect;

		GameObject mineBody = Engine.Prefab(Make("Mine"));
		LevelScene.Box(mineBody, new Vector3(1f, 0.3f, 1f), true);
		LevelScene.Queue(mineBody, "arm", "detonate");
		Mine mine = mineBody.AddComponent<Mine>();
		mine.affect = 1 << LevelScene.EnemyLayer;
		mine.layerGround = 1 << LevelScene.Layer("GROUND");
		mine.mineDamage = 40;
		mine.radius = 8f;
		mine.explosionEffects = LevelScene.Effect("Mine Blast");
		AISoldier walker = LevelScene.Monster("Walker", 100f, 0);

		Weapon[] guns = { thrower, launcher, laser, flamer, waver, zapper };
		DestructibleProp[] dummies = new DestructibleProp[guns.Length];
		DestructibleProp near = null, far = null;
		Amplifier[] coils = null;
		AISoldier stepper = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			ObjectManager.instance.laserScaleCurve = ObjectManager.instance.laserAlphaCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
			for (int i = 0; i < guns.Length; i++)
			{
				Object.Instantiate(guns[i].gameObject, new Vector3(-20f + 8f * i, 0f, 10f), Quaternion.identity);
				dummies[i] = Dummy(-20f + 8f * i, 14f);
			}
			near = Dummy(21.5f, 14f);
			far = Dummy(23f, 14f);
			// The first coil in the gun's amplify range, the second beyond it but in the first's reach, the third too far.
			coils = System.Array.ConvertAll(new[] { new Vector3(20f, 0f, 4f), new Vector3(25f, 0f, 1f), new Vector3(29f, 0f, 8f) },
				at => ((GameObject)Object.Instantiate(tesla.gameObject, at, Quaternion.identity)).GetComponent<Amplifier>());
			Object.Instantiate(kamikaze, new Vector3(-8f, 0f, -4f), Quaternion.Euler(0f, 90f, 0f));
			stepper = (AISoldier)Object.Instantiate(walker, new Vector3(14f, 0f, -4f), Quaternion.Euler(0f, -90f, 0f));
			((Mine)Object.Instantiate(mine, new Vector3(7f, 0.5f, -4f), Quaternion.identity)).SendMessage("OnDeployBy", s.player);
		});
		Player player = scene.player;

		// The lightning gun winds up on the two coils linked to it: the first coil's line reaches the gun's barrel, the
		// second's the first coil's; the third coil is out of the gun's amplify range.
		Assert.True(Engine.RunUntil(() => coils[0].amplifyLine.enabled, 1000));
		Assert.Equal(new[] { true, true, false }, System.Array.ConvertAll(coils, c => c.amplifyLine.enabled));
		Assert.Equal(new Vector3(20f, 0.5f, 10f), coils[0].amplifyLine.positions[8]);
		Assert.Equal(coils[0].transform.Find("Barrel").position, coils[1].amplifyLine.positions[8]);
		Assert.True(Engine.RunUntil(() => System.Array.TrueForAll(dummies, d => d.health < Full), 1000));
		// The bolt, 5 stronger for each linked coil, struck the lightning gun's dummy and leapt on to the nearer
		// dummy, then the farther one; then the coils' lines went out.
		Assert.True(Engine.RunUntil(() => far.health < Full, 50));
		Assert.Equal(Full - 20f, dummies[5].health, 3);
		Assert.Equal(Full - 14f, near.health, 3);
		Assert.Equal(Full - 9.8f, far.health, 3);
		Assert.True(Engine.RunUntil(() => !coils[0].amplifyLine.enabled && !coils[1].amplifyLine.enabled, 50));

		Assert.True(Engine.RunUntil(() => player.health < player.maxHealth && stepper.health < stepper.maxHealth, 1000));
		Assert.Equal(player.maxHealth - 30f, player.health);
		Assert.Equal(stepper.maxHealth - 40f, stepper.health);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ACoilWithoutAWeaponOfItsOwnStillAmplifiesTheLightning()
	{
		LightningAttack zapper = LevelScene.Gun<LightningAttack>("Lightning Gun", 10, 6f);
		ChainBomb bolt = Shot<ChainBomb>("Bolt", true);
		bolt.line = bolt.gameObject.AddComponent<LineRenderer>();
		bolt.blissLine = Make("Bliss Line", bolt.transform).AddComponent<LineRenderer>();
		bolt.sparkEffects = LevelScene.Effect("Spark");
		zapper.projectilePrefab = bolt;
		zapper.canBeAmplified = true;
		zapper.amplifierMask = 1 << LevelScene.FriendLayer;
		DestructibleProp dummy = null;
		LevelScene.Load(s =>
		{
			Object.Instantiate(zapper.gameObject, new Vector3(0f, 0f, 10f), Quaternion.identity);
			dummy = Dummy(0f, 14f);
			// A coil that is only an amplifier, with no lightning gun of its own to pass on from.
			Amplifier coil = LevelScene.Solid("Coil", LevelScene.FriendLayer, Vector3.one, new Vector3(4f, 0f, 8f)).AddComponent<Amplifier>();
			coil.amplifyLine = coil.gameObject.AddComponent<LineRenderer>();
		});

		// The bolt struck 5 stronger for the coil.
		Assert.True(Engine.RunUntil(() => dummy.health < Full, 1000));
		Assert.Equal(Full - 15f, dummy.health, 3);
		Assert.Empty(Engine.exceptions);
	}
}
