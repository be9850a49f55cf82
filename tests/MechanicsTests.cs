// Level mechanics: a pressure plate opens a gate, whose door slides open and whose nav mesh layer the
// monsters may then walk; a monster that walks into a portal comes out of the exit portal and drops to the ground;
// the shuttle's upgrades bought at its shop armour it and make the ground round it blissful; in a challenge level
// meteor showers strike round the player and corrupt the ground, and a magnet draws pickups but not turrets; a
// crater widened for more players clears all it corrupted when recycled; a secret gate pulls the player in and
// loads its secret level (one to a missing level takes itself away).
using System.Linq;
using UnityEngine;
using Xunit;

public class MechanicsTests : EngineTest
{
	static TriggerEvent Plate(Vector3 at, Gate gate)
	{
		GameObject go = Make("Plate");
		go.transform.position = at;
		LevelScene.Box(go, new Vector3(1f, 0.2f, 1f), true);
		TriggerEvent plate = go.AddComponent<TriggerEvent>();
		plate.affectedBy = 1 << LevelScene.Layer("PLAYER");
		plate.openMe = new Gate[] { gate };
		return plate;
	}

	static Portal PortalTurret(Vector3 at, bool exit)
	{
		TurretAI turret = Object.Instantiate(LevelScene.Turret(exit ? "Exit Portal" : "Portal", 300, 0), at, Quaternion.identity) as TurretAI;
		Portal portal = turret.gameObject.AddComponent<Portal>();
		portal.isExit = exit;
		portal.portal = Make("Disc", turret.transform);
		// The exit opens a little way off its turret.
		portal.portal.transform.localPosition = exit ? new Vector3(0f, 0f, 3f) : Vector3.zero;
		portal.activeEffect = Make("Glow", turret.transform);
		portal.layerGround = 1 << LevelScene.Layer("GROUND");
		portal.triggered = portal.affected = 1 << LevelScene.EnemyLayer;
		portal.timeBetweenPortals = 1f;
		if (!exit)
		{
			LevelScene.Box(portal.portal, new Vector3(2f, 1f, 2f), true);
			portal.portal.AddComponent<PortalTrigger>();
		}
		return portal;
	}

	[Fact]
	public void APlateOpensTheGateForWalkersAndAPortalSendsAMonsterToItsExit()
	{
		AISoldier prefab = LevelScene.Monster("Soldier", 500f, 5);
		Gate gate = null;
		Transform door = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			Make("GateManager").AddComponent<GateManager>();
			gate = Make("Gate").AddComponent<Gate>();
			gate.layerName = "gate west";
			door = Make("Door", gate.transform).transform;
			door.position = new Vector3(-8f, 0f, 0f);
			door.gameObject.AddComponent<AudioSource>();
			door.gameObject.AddComponent<Door>().openDiff = new Vector3(0f, 3f, 0f);
			Plate(new Vector3(-4f, 0f, 2f), gate);
			// A second plate for the same gate, on its other side.
			Plate(new Vector3(-12f, 0f, 2f), gate);
			PortalTurret(new Vector3(3f, 0f, 4f), false);
			PortalTurret(new Vector3(30f, 0f, 30f), true);
		});
		int gateLayer = 1 << NavMesh.GetNavMeshLayerFromName("gate west");

		// A monster comes: while the gate is shut its walkers may not use the gate's ground.
		AISoldier monster = (AISoldier)Object.Instantiate(prefab, new Vector3(6f, 0f, 10f), Quaternion.Euler(0f, 200f, 0f));
		Engine.Step();
		Assert.Equal(0, monster.agent.walkableMask & gateLayer);

		scene.player.transform.position = new Vector3(-4f, 1f, 2f);
		Assert.True(Engine.RunUntil(() => door.position.y >= 3f, 200));
		Assert.Equal(gateLayer, monster.agent.walkableMask & gateLayer);

		// Stepping on the other plate opens nothing more.
		scene.player.transform.position = new Vector3(-12f, 1f, 2f);
		Engine.RunFor(2f);
		Assert.Equal(new Vector3(-8f, 3f, 0f), door.position);

		// The monster heads for the portal turret and is sent through to the exit, where it drops and walks on.
		Assert.True(Engine.RunUntil(() => (monster.transform.position - new Vector3(30f, 0f, 33f)).magnitude < 5f, 1500));
		Assert.True(Engine.RunUntil(() => !monster.GetComponent<Birth>(), 500));
		Assert.True(monster.enabled && monster.agent.enabled);
		Assert.InRange(monster.transform.position.y, -0.1f, 1f);
		Assert.Empty(Engine.exceptions);
	}

	static Shop.Purchaseable Upgrade(string name, int cost, params string[] requires)
	{
		return new Shop.Purchaseable { name = name, cost = cost, purchaseType = Shop.PurchaseType.OTHER, researchName = "laser", purchaseRequirements = requires };
	}

	/// <summary>The times the target is hit in the given seconds.</summary>
	static int Hits(Stats target, float seconds)
	{
		int hits = 0;
		float health = target.health;
		for (float end = Time.time + seconds; Time.time < end; Engine.Step())
			if (target.health < health) { hits++; health = target.health; }
		return hits;
	}

	[Fact]
	public void ShuttleArmourAndBlissBoughtAtTheShopAddHealthAndSpeedUpATurretNearIt()
	{
		AISoldier prefab = LevelScene.Monster("Soldier", 1000f, 0);
		prefab.walkSpeed = prefab.runSpeed = 0f;
		AISoldier target = null;
		GameObject armour = null, booster = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			s.level._gold = 1000;
			// The shop's second category: armour mk2 is listed once mk1 is bought.
			s.Shop().categories.Add(new Shop.ProductCategory { name = "shuttle", categoryType = Shop.PurchaseType.OTHER, products = new[] {
				Upgrade("Shuttle Armour Mk1", 100), Upgrade("Shuttle Armour Mk2", 300, "shuttle armour mk1"), Upgrade("Shuttle Bliss Mk1", 200) } });
			s.shuttle.anim = LevelScene.Anim(s.shuttle.gameObject, "armour 1");
			s.shuttle.armourModels = new[] { armour = Make("Armour 1", s.shuttle.transform) };
			s.shuttle.boosterModels = new[] { booster = Make("Booster 1", s.shuttle.transform) };
			// The shuttle's booster is off until it is bought.
			Booster bliss = s.shuttle.gameObject.AddComponent<Booster>();
			bliss.boostEnabled = false;
			bliss.boostAmount = 0;
			LevelScene.Placed(LevelScene.Turret("Laser", 200, 10), new Vector3(2f, 0f, -6f));
			target = LevelScene.Spawn(prefab, new Vector3(2f, 0f, 2f));
		});
		ShuttleStats stats = scene.shuttle.GetComponent<ShuttleStats>();
		Assert.False(armour.activeSelf || booster.activeSelf);

		Tap(KeyCode.Alpha2);
		Tap(KeyCode.Alpha1);
		Assert.Equal(900, scene.level.gold);
		Assert.Equal(700f, stats.maxHealth);
		Assert.Equal(700f, stats.health);
		Assert.True(armour.activeSelf);
		// Mk1 bought, its key now buys mk2.
		Tap(KeyCode.Alpha2);
		Tap(KeyCode.Alpha1);
		Assert.Equal(600, scene.level.gold);
		Assert.Equal(900f, stats.maxHealth);

		// The turret by the shuttle shoots once a second; once the bliss booster is bought, twice as often.
		Assert.InRange(Hits(target, 4f), 3, 5);
		Assert.Equal(0, BlissManager.instance.GetBoost(scene.shuttle.transform.position));
		Tap(KeyCode.Alpha2);
		Tap(KeyCode.Alpha1);
		Assert.Equal(400, scene.level.gold);
		Assert.True(booster.activeSelf);
		Engine.RunFor(1f);
		Assert.Equal(1, BlissManager.instance.GetBoost(scene.shuttle.transform.position));
		Assert.Equal(1, BlissManager.instance.GetBoost(new Vector3(2f, 0f, -6f)));
		Assert.Equal(0, BlissManager.instance.GetBoost(target.transform.position));
		Assert.InRange(Hits(target, 4f), 7, 9);
		Assert.Empty(Engine.exceptions);
	}

	static Meteor MeteorPrefab()
	{
		GameObject go = Make("Meteor");
		Meteor meteor = go.AddComponent<Meteor>();
		meteor.scaleMe = Make("Rock", go.transform).transform;
		meteor.solidRenderers = new Renderer[] { meteor.scaleMe.gameObject.AddComponent<MeshRenderer>() };
		meteor.projector = Make("Shadow", go.transform).AddComponent<Projector>();
		meteor.affect = (1 << LevelScene.Layer("PLAYER")) | (1 << LevelScene.FriendLayer);
		// Where it lands the ground is corrupted a little way round.
		GameObject crater = LevelScene.Effect("Crater");
		Booster corrupt = crater.AddComponent<Booster>();
		corrupt.boostAmount = -1;
		corrupt.range = 2;
		meteor.explosionEffects = crater;
		Engine.Prefab(go);
		return meteor;
	}

	[Fact]
	public void AChallengeLevelsMeteorShowerStrikesRoundThePlayerAndAMagnetDrawsAPickupButNotATurret()
	{
		MeteorShowers showers = null;
		NNMeteor banner = null;
		Pickup berry = null;
		TurretAI turret = null;
		Magnet magnet = null;
		// The player has had the challenge hint before (it would stop the game until dismissed).
		XPlayerPrefs.SetInt("globalEvent-challengeReacted", 1);
		LevelScene scene = LevelScene.Load(s =>
		{
			s.specifics.levelType = LevelSpecifics.LevelType.CHALLENGE;
			// Tough enough to outlast the strikes near it.
			s.player.maxHealth = 5000f;
			Make("LevelPersistence").AddComponent<LevelPersistence>();
			banner = Make("NNMeteor").AddComponent<NNMeteor>();
			banner.audio = banner.gameObject.AddComponent<AudioSource>();
			banner.root = Make("Meteor Warning", banner.transform);
			LevelScene.Anim(banner.root, "meteor warning").clip = banner.root.animation.GetClip("meteor warning");
			showers = Make("MeteorShowers").AddComponent<MeteorShowers>();
			showers.layerGround = 1 << LevelScene.Layer("GROUND");
			showers.meteorPrefab = MeteorPrefab();
			showers.baseBuildupSpeed = 5f;
			magnet = Make("Magnet").AddComponent<Magnet>();
			magnet.transform.position = new Vector3(10f, 0f, 0f);
			magnet.radius = 4f;
			magnet.affect = (1 << LevelScene.Layer("PICKUP")) | (1 << LevelScene.FriendLayer);
			berry = (Pickup)Object.Instantiate(LevelScene.Pickup("Strawberry", Pickup.PickupType.STRAWBERRY), new Vector3(13f, 0.15f, 0f), Quaternion.identity);
			turret = (TurretAI)Object.Instantiate(LevelScene.Turret("Laser", 200, 10), new Vector3(7f, 0f, 0f), Quaternion.identity);
		});
		Vector3 player = scene.player.transform.position;

		Engine.RunFor(2f);
		Assert.InRange(berry.transform.position.x, 10f, 12.5f);
		Assert.Equal(7f, turret.transform.position.x);
		// Switched off again: it logs each pull, every frame.
		magnet.activated = false;

		// Enough points build up over the first half minute; then a shower is announced and falls.
		Assert.True(Engine.RunUntil(() => banner.root.activeSelf, 10000));
		Assert.True(Time.time > 30f);
		Engine.RunFor(30f);
		Booster[] craters = Object.FindObjectsOfType(typeof(Booster)).Cast<Booster>().Where(b => b.name == "Crater").ToArray();
		Assert.InRange(craters.Length, 5, 19);
		Assert.Empty(Meteor.meteors);
		foreach (Booster crater in craters)
		{
			Vector3 at = crater.transform.position;
			Assert.True((at - player).magnitude >= 3f);
			// On the ground, less one frame's fall.
			Assert.InRange(at.y, 0.05f, 0.35f);
			Assert.Equal(-1, BlissManager.instance.GetBoost(at));
		}
		Assert.False(scene.level.Ended());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ACraterWidenedForMorePlayersTakesAllItsCorruptionAwayWhenRecycled()
	{
		LevelScene.Load();
		GameObject prefab = LevelScene.Effect("Crater");
		Booster corrupt = prefab.AddComponent<Booster>();
		corrupt.boostAmount = -1;
		corrupt.range = 2;
		Vector3 at = new Vector3(20f, 0f, 20f), edge = new Vector3(23f, 0f, 20f);
		GameObject crater = RecycleManager.instance.InstantiateGameObject(prefab, at, Quaternion.identity);
		// As a meteor's explosion does with three players.
		crater.SendMessage("SetBoostRangeMultiplier", 2f);
		Engine.RunFor(1.5f);
		Assert.Equal(-1, BlissManager.instance.GetBoost(edge));

		RecycleManager.instance.Recycle(crater);
		Engine.RunFor(0.5f);
		Assert.Equal(0, BlissManager.instance.GetBoost(at));
		Assert.Equal(0, BlissManager.instance.GetBoost(edge));
	}

	static SecretGate Gate(Vector3 at, string level)
	{
		GameObject go = Make("Secret Gate");
		go.transform.position = at;
		LevelScene.Box(go, new Vector3(2f, 2f, 2f), true);
		SecretGate gate = go.AddComponent<SecretGate>();
		gate.levelName = level;
		gate.triggerMe = 1 << LevelScene.Layer("PLAYER");
		gate.expandTransform = Make("Portal", go.transform).transform;
		gate.expandTransform.localPosition = Vector3.zero;
		gate.teleportingSound = new AudioClip("teleport", 1f);
		return gate;
	}

	[Fact]
	public void ASecretGatePullsThePlayerInSavesAndLoadsItsSecretLevel()
	{
		const string secret = "test level secret";
		Engine.AddScene(3, secret, () => new LevelScene().Build());
		SecretGate gate = null, broken = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			CampaignMap.instance.secretLevels = new[] { new CampaignMap.LevelPin { name = "Secret", levelName = secret, speciesInLevel = new string[0] } };
			HintManager hints = Make("HintManager").AddComponent<HintManager>();
			hints.hints = new[] { "hint" };
			hints.introProfiles = new[] { new HintManager.IntroProfile { name = "Worm", description = "It digs." } };
			Make("LevelPersistence").AddComponent<LevelPersistence>();
			Make("GateManager").AddComponent<GateManager>();
			gate = Gate(new Vector3(8f, 1f, 0f), secret);
			// A gate whose level is not in the build.
			broken = Gate(new Vector3(-8f, 1f, 0f), "no such level");
		});
		Assert.True(!broken);
		Player player = scene.player;

		player.transform.position = new Vector3(7f, 1f, 0f);
		Assert.True(Engine.RunUntil(() => !player.gameObject.activeSelf, 100));
		Assert.True((player.transform.position - gate.transform.position).magnitude < 1f);
		Assert.NotEqual(string.Empty, XPlayerPrefs.GetString("challenge-" + secret + " SECRET", string.Empty));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == secret, 500));
		Engine.RunFor(1f);
		Assert.Empty(Engine.exceptions);
	}
}
