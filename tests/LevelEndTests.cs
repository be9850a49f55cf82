// Win, lose, after-game and missions: the shuttle shot down ends the level in defeat, and so does
// the player's death after a retry; the level's required missions completing bring the victory, the after-game score
// and stars, and the score and completion saved, a mission failed by the master's call failing on a client without
// its achievement; the shuttle's parts carried home upgrade it and, all delivered and a named monster killed
// (recycled), win the level (DestroySomethingWinCondition); a golem slain loses it and the golem brought to the
// shuttle wins it (GolemWinCondition); the research chests, each opened by the player, win it once all are open
// (ResearchWinCondition), a chest of research done before counting as open, and a chest without animations completes
// its mission and falls away.
using System.Linq;
using ManagedSteam;
using UnityEngine;
using Xunit;

public class LevelEndTests : EngineTest
{
	static void AssertDefeat(LevelScene scene)
	{
		Assert.True(Engine.RunUntil(() => NNManager.instance.mode == NNMODE.INGAME_AFTERGAME, 300));
		Assert.True(scene.level.failed);
		Assert.False(NNAfterGame.instance.win);
		Assert.True(NNAfterGame.instance.LosePanel.activeSelf && !NNAfterGame.instance.WinPanel.activeSelf);
		Assert.False(LevelManager.instance.lastLevelWin);
	}

	[Fact]
	public void TheShuttleShotDownEndsTheLevelAndAfterARetryThePlayersDeathDoesToo()
	{
		AISoldier brute = LevelScene.Monster("Brute", 500f, 100);
		int loads = 0;
		LevelScene scene = LevelScene.Load(s =>
		{
			// The first time one comes at the shuttle, after the retry one at the player.
			Vector3 at = loads++ == 0 ? new Vector3(5f, 0f, -12f) : new Vector3(2f, 0f, -4f);
			Object.Instantiate(brute, at, Quaternion.Euler(0f, -90f, 0f));
		});

		Assert.True(Engine.RunUntil(() => scene.shuttle.stats.dead, 1000));
		Assert.False(scene.player.dead);
		AssertDefeat(scene);

		NNAfterGame.instance.SendMessage("OnClickRetry");
		Assert.True(Engine.RunUntil(() => loads == 2 && NNManager.instance.mode == NNMODE.INGAME_INTRO, 500));
		LevelScene.FinishIntro();
		Assert.False(scene.level.failed);

		Assert.True(Engine.RunUntil(() => scene.player.dead, 1000));
		Assert.False(scene.shuttle.stats.dead);
		AssertDefeat(scene);
		Assert.Empty(Engine.exceptions);
	}

	static T Mission<T>(string name, bool mustComplete) where T : Mission
	{
		T mission = Make(name).AddComponent<T>();
		mission.friendlyName = mission.internalName = name;
		mission.mustComplete = mustComplete;
		mission.hideOnStart = false;
		return mission;
	}

	[Fact]
	public void TheRequiredMissionsDoneWinTheLevelWithItsScoreAndStarsSaved()
	{
		TurretAI laser = LevelScene.Turret("Laser", 200, 25);
		AISoldier soldier = LevelScene.Monster("Soldier", 50f, 5);
		MissionDestroy destroy = null;
		MissionRepaired repaired = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			CampaignMap.instance.levels[0].starScoreThresholds = new int[] { 1, 2, 5 };
			s.shuttle.GetComponent<ShuttleStats>().startingHealthPercentage = 96;
			LevelScene.Placed(laser, new Vector3(2f, 0f, -4f));
			destroy = Mission<MissionDestroy>("destroy the soldiers", true);
			for (int i = 0; i < 2; i++)
				destroy.toDestroy.Add(LevelScene.Spawn(soldier, new Vector3(2f * i, 0f, 12f + 3f * i)));
			// And every soldier, by kind: the copies share the prefab's baseName.
			destroy.toDestroyAllOfType.Add(soldier);
			repaired = Mission<MissionRepaired>("repair the shuttle", true);
			repaired.stats = s.shuttle.GetComponent<ShuttleStats>();
			// The last one done, whose completion takes the tutorial arrow off its region.
			MissionEnterRegion pad = Mission<MissionEnterRegion>("reach the landing pad", true);
			pad.triggerMe = 1 << LevelScene.Layer("PLAYER");
			LevelScene.Box(pad.gameObject, Vector3.one, true).transform.position = new Vector3(6f, 1f, -6.5f);
			// An optional mission nobody does does not hold the win back.
			MissionEnterRegion beacon = Mission<MissionEnterRegion>("reach the beacon", false);
			LevelScene.Box(beacon.gameObject, Vector3.one, true).transform.position = new Vector3(40f, 0f, 40f);
		});
		Level level = scene.level;

		// Each kill drops a score pickup, which the player goes over to collect.
		Assert.True(Engine.RunUntil(() => level.GetWaveEnemiesKilled() == 2, 2000));
		foreach (Pickup p in Object.FindObjectsOfType(typeof(Pickup)).Cast<Pickup>().Where(p => p.isScore).ToArray())
		{
			scene.player.transform.position = p.transform.position;
			Engine.RunFor(0.2f);
		}
		Assert.Equal(2, level.score);
		// Then up to the shuttle, which the player's arm mends, and over to the pad.
		scene.player.transform.position = new Vector3(0f, 1f, -6.5f);
		Assert.True(Engine.RunUntil(() => repaired.completed, 1000));
		// Its rewards paid and the win checked three seconds on, the pad still holds the win back.
		Engine.RunFor(3.5f);
		Assert.False(level.victoryAchieved);
		scene.player.transform.position = new Vector3(6f, 1f, -6.5f);

		Assert.True(Engine.RunUntil(() => level.victoryAchieved, 1000));
		Assert.True(destroy.completed);
		Assert.True(Engine.RunUntil(() => NNManager.instance.mode == NNMODE.INGAME_AFTERGAME, 1500));
		Assert.True(NNAfterGame.instance.win && NNAfterGame.instance.WinPanel.activeSelf);
		Assert.True(LevelManager.instance.lastLevelWin && LevelManager.instance.lastLevelFirstTimeCompleted);

		// The score counts up on the after-game screen and lights two stars of the three (2 reaches 1 and 2), as
		// many as the campaign map gives for the saved score.
		Animation[] stars = NNAfterGame.instance.stars;
		bool[] lit = new bool[3];
		Assert.True(Engine.RunUntil(() =>
		{
			for (int i = 0; i < 3; i++) lit[i] |= stars[i].isPlaying;
			return NNAfterGame.instance.levelScoreLabel.text == "2";
		}, 800));
		Engine.Step();
		Assert.Equal(new[] { true, true, false }, lit.Select((l, i) => l || stars[i].isPlaying));
		Assert.True(LevelManager.IsLevelCompleted(LevelScene.levelName));
		Assert.Equal(2, LevelManager.GetLevelScore(LevelScene.levelName));
		Assert.Equal(2, CampaignMap.instance.GetLevelStars(CampaignMap.instance.levels[0], LevelSpecifics.LevelType.NORMAL));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AMissionFailedByTheMastersCallFailsOnTheClientWithoutItsAchievement()
	{
		SteamClient client = SteamClient.Start(76561190000000005, "Tess");
		Mission beacon = null;
		LevelScene.Load(s =>
		{
			Make("SteamManager").AddComponent<SteamManager>();
			beacon = Mission<Mission>("reach the beacon", false);
			beacon.achievementName = "beacon reached";
		});
		// What a client's PUN does on the master's RPC, which names the mission by its place among the scene's.
		int id = System.Array.IndexOf(Object.FindObjectsOfType(typeof(Mission)), beacon);
		MissionManager.instance.RPCFailMission(id);

		Assert.True(beacon.failed);
		Assert.Equal(0, XPlayerPrefs.GetInt("achievement-beacon reached", 0));
		Assert.Empty(client.achievements);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheShuttlesPartsCarriedHomeUpgradeItAndAllDeliveredWinTheLevel()
	{
		ShuttleComponentTurret armour = null, bliss = null;
		AISoldier brute = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			s.Shop();
			// The shuttle's booster, off until a part upgrades it.
			Booster booster = s.shuttle.gameObject.AddComponent<Booster>();
			booster.boostEnabled = false;
			booster.boostAmount = 0;
			ShuttleComponentTurret[] parts = new ShuttleComponentTurret[2];
			for (int i = 0; i < 2; i++)
			{
				TurretAI part = LevelScene.Placed(LevelScene.Turret("Shuttle Part " + i, 0, 0), new Vector3(-4f + 8f * i, 0f, 6f));
				parts[i] = part.gameObject.AddComponent<ShuttleComponentTurret>();
			}
			(armour = parts[0]).armour = 1;
			(bliss = parts[1]).booster = 1;
			// And a monster, which is recycled when it dies.
			brute = LevelScene.Spawn(LevelScene.Monster("Brute", 50f, 0), new Vector3(30f, 0f, 30f));
			Make("Win Condition").AddComponent<DestroySomethingWinCondition>().destroyMeToWin = new[] { armour.gameObject, bliss.gameObject, brute.gameObject };
		});
		Player player = scene.player;
		brute.Damage(null, 100f, Damageable.DamageType.PHYSICAL);
		Assert.True(Engine.RunUntil(() => RecycleManager.instance.IsRecycled(brute.gameObject), 500));

		foreach (ShuttleComponentTurret part in new[] { armour, bliss })
		{
			player.transform.position = part.transform.position + new Vector3(0f, 1f, -1f);
			Engine.Step();
			Tap("Interact");
			Assert.True(Engine.RunUntil(() => player.currentTurret == part.GetComponent<TurretAI>() && !player.currentTurret.pickingUp, 100));
			Assert.False(scene.level.victoryAchieved);
			// Back by the shuttle, the part leaves the player's back and flies in.
			player.transform.position = new Vector3(0f, 1f, -4f);
			Assert.True(Engine.RunUntil(() => !part, 100));
			Assert.Null(player.currentTurret);
		}
		Assert.Equal(1, scene.shuttle.armourLevel);
		Assert.Equal(700f, scene.shuttle.stats.maxHealth);
		Assert.Equal(1, scene.shuttle.boosterLevel);
		Assert.True(Engine.RunUntil(() => scene.level.victoryAchieved, 5));
		Assert.True(Engine.RunUntil(() => NNVictory.instance.visible, 300));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AMacguffinDroppedAndPickedUpAgainStillCompletesItsMissionAtTheShuttle()
	{
		// The macguffin: a crate giving a core to carry, which set down becomes the crate again (that does not bob, as a
		// recycled one would bob back where it first lay).
		GameObject crate = Make("Core Crate");
		LevelScene.Box(crate, new Vector3(0.5f, 0.5f, 0.5f), true);
		RobotUpgradePickup pickup = crate.AddComponent<RobotUpgradePickup>();
		pickup.baseName = "Core Crate";
		pickup.rotate = false;
		GameObject core = Make("Core");
		core.AddComponent<AudioSource>();
		pickup.deployablePrefab = core.AddComponent<Deployable>();
		pickup.deployablePrefab.baseName = "Core";
		pickup.deployablePrefab.deployed = Engine.Prefab(crate);
		Engine.Prefab(core);
		MissionCollectAndReturn mission = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			s.Shop();
			Find<GameGUIManager>().clickSoundHeavy = new AudioClip("click", 0.1f);
			// The player's back holds one deployable, set down three ahead.
			DeployableCollector back = s.player.deployables;
			back.maxDeployables = 1;
			back.sockets = new[] { Make("Socket", back.transform).transform };
			back.deployPoint = Make("Deploy Point", s.player.transform).transform;
			back.deployPoint.localPosition = new Vector3(0f, 0f, 3f);
			mission = Mission<MissionCollectAndReturn>("bring the core home", true);
			mission.prefabCollectMe = pickup;
			mission.inSceneCollectMe = LevelScene.Spawn(pickup, new Vector3(0f, 0f, 20f));
		});
		DeployableCollector carried = scene.player.deployables;

		scene.player.transform.position = new Vector3(0f, 1f, 20f);
		Assert.True(Engine.RunUntil(() => carried.deployablesStored == 1, 50));
		Tap("Deploy");
		Engine.RunFor(1f);
		Assert.Equal(0, carried.deployablesStored);
		scene.player.transform.position = Find<RobotUpgradePickup>().transform.position;
		Assert.True(Engine.RunUntil(() => carried.deployablesStored == 1, 50));
		scene.player.transform.position = new Vector3(0f, 1f, -4f);

		Assert.True(Engine.RunUntil(() => mission.completed, 300));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AGolemSlainLosesTheLevelAndAfterARetryTheGolemBroughtToTheShuttleWinsIt()
	{
		AISoldier brute = LevelScene.Monster("Brute", 500f, 100);
		Stats golem = null;
		int loads = 0;
		LevelScene scene = LevelScene.Load(s =>
		{
			GameObject go = Make("Golem");
			go.layer = LevelScene.FriendLayer;
			go.transform.position = new Vector3(20f, 0f, 20f);
			go.AddComponent<Rigidbody>().isKinematic = true;
			LevelScene.Box(go, Vector3.one);
			golem = go.AddComponent<Stats>();
			golem.isEnemy = false;
			golem.maxHealth = 300f;
			go.AddComponent<Golem>();
			Make("Win Condition").AddComponent<GolemWinCondition>();
			// The first time a brute comes for the golem.
			if (loads++ == 0) Object.Instantiate(brute, new Vector3(22f, 0f, 20f), Quaternion.Euler(0f, -90f, 0f));
		});

		Assert.True(Engine.RunUntil(() => golem.dead, 1000));
		AssertDefeat(scene);
		Assert.False(scene.player.dead || scene.shuttle.stats.dead);

		NNAfterGame.instance.SendMessage("OnClickRetry");
		Assert.True(Engine.RunUntil(() => loads == 2 && NNManager.instance.mode == NNMODE.INGAME_INTRO, 500));
		LevelScene.FinishIntro();
		Engine.RunFor(1f);
		Assert.False(scene.level.victoryAchieved || scene.level.Ended());
		golem.transform.position = scene.shuttle.transform.position + new Vector3(6f, 0f, 0f);
		Assert.True(Engine.RunUntil(() => scene.level.victoryAchieved, 5));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>A research chest holding the blueprint of this research, opened from within the player's reach.</summary>
	static ResearchItem Chest(string research, Vector3 at)
	{
		GameObject go = Make("Chest " + research);
		go.transform.position = at;
		go.AddComponent<Rigidbody>().isKinematic = true;
		LevelScene.Box(go, Vector3.one);
		LevelScene.Queue(go, "research", "research done");
		ResearchItem chest = go.AddComponent<ResearchItem>();
		chest.researchThing = research;
		chest.createMission = false;
		chest.interactionTransform = go.transform;
		return chest;
	}

	[Fact]
	public void TheResearchChestsAllOpenedWinTheLevel()
	{
		ResearchItem[] chests = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			ResearchResourceManager research = Find<ResearchResourceManager>();
			research.researchable = research.researchable.Concat(new[] { Scenes.Research("tesla", "", 10), Scenes.Research("tesla mk2", "tesla", 20) }).ToArray();
			GameObject print = Engine.Prefab(Make("Blueprint"));
			print.AddComponent<PickupGFX>();
			PickupResearchBlueprint blueprint = print.AddComponent<PickupResearchBlueprint>();
			blueprint.iconRenderer = print.AddComponent<MeshRenderer>();
			Find<ObjectManager>().researchBlueprintPickupPrefab = blueprint;
			chests = new[] { Chest("tesla", new Vector3(-6f, 0f, 6f)), Chest("tesla mk2", new Vector3(6f, 0f, 6f)) };
			// A slot left empty counts as done, and so does a chest of research done before (given free at start),
			// which hides.
			Make("Win Condition").AddComponent<ResearchWinCondition>().research = new[] { chests[0], null, chests[1], Chest("laser mk2", new Vector3(0f, 0f, 8f)) };
		});

		foreach (ResearchItem chest in chests)
		{
			Assert.False(scene.level.victoryAchieved);
			scene.player.transform.position = chest.transform.position + new Vector3(0f, 1f, -2f);
			Engine.Step();
			Tap("Interact");
			Assert.True(chest.researchDone);
			Engine.RunFor(1.5f);
		}
		Assert.True(scene.level.victoryAchieved);
		Assert.True(Engine.RunUntil(() => NNVictory.instance.visible, 300));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AResearchChestWithoutAnimationsCompletesItsMissionOnceOpenedAndFallsAway()
	{
		ResearchItem chest = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			ResearchResourceManager research = Find<ResearchResourceManager>();
			research.researchable = research.researchable.Concat(new[] { Scenes.Research("tesla", "", 10) }).ToArray();
			GameObject print = Engine.Prefab(Make("Blueprint"));
			print.AddComponent<PickupGFX>();
			PickupResearchBlueprint blueprint = print.AddComponent<PickupResearchBlueprint>();
			blueprint.iconRenderer = print.AddComponent<MeshRenderer>();
			Find<ObjectManager>().researchBlueprintPickupPrefab = blueprint;
			chest = Chest("tesla", new Vector3(0f, 0f, 6f));
			chest.createMission = true;
			// A chest placed with no animations.
			Object.DestroyImmediate(chest.GetComponent<AnimationQueue>());
		});
		Mission mission = chest.GetComponent<MissionResearchItem>();
		// The chest rises out of the ground into its place first.
		Engine.RunFor(2f);

		scene.player.transform.position = chest.transform.position + new Vector3(0f, 1f, -2f);
		Engine.Step();
		Tap("Interact");
		Assert.True(chest.researchDone);
		Assert.True(Engine.RunUntil(() => mission.completed, 300));
		Assert.True(Engine.RunUntil(() => !chest.gameObject.activeSelf, 1000));
		Assert.Empty(Engine.exceptions);
	}
}
