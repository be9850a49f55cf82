// The objects a level scene holds, built as the scene file would hold them and loaded through
// Application.LoadLevel: the managers (tests/Scenes' with the level's own), the UI root with the panels the level
// shows, the Level with its LevelSpecifics, the shuttle and the player; the art is blank. Tests add what their job
// needs (waves, turrets, pickups ...) in the extra build step and ready-made prefabs come from the helpers below.
using System;
using System.Collections.Generic;
using UnityEngine;
using static EngineTest;

public class LevelScene
{
	public const string levelName = "test level";

	/// <summary>Layers the scene gives its units; the game names them only through the inspector masks.</summary>
	public const int EnemyLayer = 15, FriendLayer = 16;

	public Level level;
	public LevelSpecifics specifics;
	public Shuttle shuttle;
	public Player player;
	public Transform ui;

	public static int Layer(string name) { return LayerMask.NameToLayer(name); }

	/// <summary>Registers the level as scene 2 and loads it as the game does; the level runs once its intro is over.</summary>
	public static LevelScene Load(Action<LevelScene> extra = null)
	{
		LevelScene scene = new LevelScene();
		Engine.AddScene(2, levelName, () =>
		{
			scene.Build();
			if (extra != null) extra(scene);
		});
		Application.LoadLevel(levelName);
		Engine.RunUntil(() => Application.loadedLevelName == levelName, 10);
		FinishIntro();
		return scene;
	}

	/// <summary>What the level's start script does at its end: the camera snaps behind the player, the players wake,
	/// and it tells the listeners.</summary>
	public static void FinishIntro()
	{
		Engine.Step();
		MouseOrbitAndZoomCamera.instance.Snap();
		foreach (Player p in Player.players) p.thirdPerson.Wakeup();
		GameEventManager.instance.OnLevelStartScriptFinished();
	}

	/// <summary>Builds a level scene's objects; Load uses it, and a test may register another level built so.</summary>
	internal void Build()
	{
		// The UI root outlives a level load (NNManager keeps it); a reload finds it there.
		ui = NNManager.instance ? NNManager.instance.transform : UI();
		GameGUIManager gui = Scenes.Managers();
		gui.incomingWaveBG = gui.goldIcon = gui.resourceBGIcon = new Texture2D(48, 48);
		gui.incomingWaveTicks = new Texture[] { new Texture2D(48, 48) };
		ObjectManager objects = Find<ObjectManager>();
		objects.prefabSkin.font = new Font("Body 16");
		objects.damageFloatText = FloatText();
		objects.kickbackMultiplier = 0.2f;
		objects.splatterEffects = Effect("Splatter");
		objects.pickupFailCurve = AnimationCurve.Linear(0f, 1f, 0.5f, 1f);
		objects.pickupScoreSound = Effect("Score Sound");
		objects.pickupScoreSound.AddComponent<AudioSource>();
		objects.scorePickupPrefab = Pickup("Score", global::Pickup.PickupType.SCORE).gameObject.AddComponent<ScorePickup>();
		objects.scorePickupPrefab.text = Make("Text", objects.scorePickupPrefab.transform).AddComponent<TextMesh>();
		objects.shuttleCollectStrawberrySound = Effect("Sell Sound");
		objects.pickup3dSound = Effect("Pickup Sound");
		objects.pickup3dSound.AddComponent<AudioSource>();
		objects.turretConnectEffect = Effect("Connect");
		objects.turretDisconnectEffect = Effect("Disconnect");
		// The marker on a turret the player's click takes control of.
		GameObject control = Make("Control Highlight");
		MeshRenderer ring = control.AddComponent<MeshRenderer>();
		objects.turretControlHighlight = Engine.Prefab(control).AddComponent<TurretControlHighlight>();
		objects.turretControlHighlight.targetRenderer = ring;
		objects.turretUpgradeAvailableAlphaCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		GameObject range = Make("Range Indicator");
		range.AddComponent<Projector>();
		objects.turretRangeIndicatorPrefab = Engine.Prefab(range).AddComponent<RangeIndicator>();
		GameObject scaffold = Make("Scaffold");
		objects.upgradeScaffold = Engine.Prefab(scaffold).AddComponent<UpgradeScaffold>();
		Make("RecycleManager").AddComponent<RecycleManager>();
		Make("GameEventManager").AddComponent<GameEventManager>();
		Make("NetworkManager").AddComponent<NetworkManager>();
		Make("Analytics").AddComponent<Analytics>();
		Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
		Research laser = Scenes.Research("laser", null, 0, true);
		laser.treeName = "laser";
		Scenes.Researchable(laser, Scenes.Research("laser mk2", "laser", 10, true));
		// The campaign map turned itself off when it loaded the level.
		CampaignMap map = Make("CampaignMap").AddComponent<CampaignMap>();
		map.enabled = false;
		map.levels = new CampaignMap.LevelPin[] { Scenes.Pin("Test Level", levelName, null, false, false) };
		Make("BlissManager").AddComponent<BlissManager>();
		SoundManager sounds = Make("SoundManager").AddComponent<SoundManager>();
		sounds.waveWarningSound = Effect("Wave Warning");
		sounds.pickupFruitSound = sounds.plantSeedSound = sounds.dropSeed = sounds.grabSeed = sounds.sellFruitSound = new AudioClip("pickup sound", 0.2f);
		objects.klaxon = Effect("Klaxon");
		objects.klaxon.AddComponent<AudioSource>();
		Make("TimeManager").AddComponent<TimeManager>();
		// The cursor over a monster is the attack cursor, clicking at its centre.
		Find<CustomCursor>().attack = new Texture2D(32, 32);
		Scenes.Customise();
		GameObject ground = Make("Ground");
		ground.layer = Layer("GROUND");
		ground.transform.position = new Vector3(0f, -0.5f, 0f);
		Box(ground, new Vector3(200f, 1f, 200f));

		GameObject camera = Find<Camera>().gameObject;
		camera.AddComponent<Radar>().enabled = false;
		camera.AddComponent<ExplosionShake>();
		Make("CameraShakeManager").AddComponent<CameraShakeManager>();
		Make("LevelManager").AddComponent<LevelManager>();

		shuttle = BuildShuttle();
		player = BuildPlayer();
		Make("MissionManager").AddComponent<MissionManager>();
		// The arrow that points the player to what a mission highlights.
		TutorialArrow arrow = Make("TutorialArrow").AddComponent<TutorialArrow>();
		arrow.geometry = Make("Arrow", arrow.transform).AddComponent<MeshRenderer>();
		arrow.arrow = arrow.geometry.transform;
		arrow.targetCircle = Make("Target Circle", arrow.transform).transform;
		Make("MessageManager").AddComponent<MessageManager>();
		Make("DialogueManager").AddComponent<DialogueManager>();
		Make("GlobalGameEventListener").AddComponent<GlobalGameEventListener>();
		Make("Interaction").AddComponent<Interaction>();
		specifics = Make("LevelSpecifics").AddComponent<LevelSpecifics>();
		level = Make("Level").AddComponent<Level>();
	}

	/// <summary>The UI root (tests/Scenes') with the in-level panels the level shows.</summary>
	static Transform UI()
	{
		Transform root = Scenes.UI();

		NNMissionListing missions = Make("NNMissionListing", root).AddComponent<NNMissionListing>();
		missions.anim = Scenes.Panel("Missions Panel", missions.transform).animation;
		missions.grid = Make("Grid", missions.anim.transform).AddComponent<UIGrid>();
		missions.source = missions.gameObject.AddComponent<AudioSource>();
		GameObject row = Make("Mission");
		NNMission mission = row.AddComponent<NNMission>();
		mission.label = Make("Label", row.transform).AddComponent<UILabel>();
		mission.bg = Make("Background", row.transform).AddComponent<UISprite>();
		mission.bonusBerryGO = Make("Berry", row.transform);
		mission.bonusBerryL = mission.bonusBerryGO.AddComponent<UILabel>();
		mission.bonusDiamondGO = Make("Diamond", row.transform);
		mission.bonusDiamondL = mission.bonusDiamondGO.AddComponent<UILabel>();
		mission.checkmark = Make("Checkmark", row.transform);
		mission.tween = row.AddComponent<TweenPosition>();
		missions.missionItemPrefab = Engine.Prefab(row);

		NNWaveCounter waves = Scenes.Panel("NNWaveCounter", root).AddComponent<NNWaveCounter>();
		waves.childToHide = Make("Counter", waves.transform);
		waves.progressBarWaves = Make("Waves Bar", waves.childToHide.transform).AddComponent<UISlider>();
		waves.progressBarMonsters = Make("Monsters Bar", waves.childToHide.transform);
		waves.infinityLabel = Make("Infinity", waves.childToHide.transform);
		waves.counterLabel = Make("Count", waves.childToHide.transform).AddComponent<UILabel>();
		waves.counterTweener = waves.counterLabel.gameObject.AddComponent<TweenScale>();
		waves.lastWave = Banner("Last Wave", waves.childToHide.transform);
		waves.levelClear = Banner("Level Clear", waves.childToHide.transform);

		NNNewSpecies species = Make("NNNewSpecies", root).AddComponent<NNNewSpecies>();
		species.root = Banner("Species Panel", species.transform);
		species.label = Make("Name", species.root.transform).AddComponent<UILabel>();
		species.creatureImage = Make("Picture", species.root.transform).AddComponent<UITexture>();
		species.audio = species.gameObject.AddComponent<AudioSource>();

		NNHealthDashboard health = Make("NNHealthDashboard", root).AddComponent<NNHealthDashboard>();
		health.root = Banner("Dashboard", health.transform).animation;
		health.grid = Make("Grid", health.root.transform).AddComponent<UIGrid>();
		health.scoreBounce = Banner("Score", health.root.transform).animation;
		health.bloodBump = Banner("Blood Bump", health.root.transform);
		health.tweenBlood = Make("Blood", health.root.transform).AddComponent<TweenColor>();
		health.shuttleGauge = Gauge("Shuttle Gauge", health.grid.transform);
		for (int i = 0; i < 4; i++) health.spiderGauges.Add(Gauge("Spider Gauge " + i, health.grid.transform));

		NNVictory victory = Banner("NNVictory", root).AddComponent<NNVictory>();
		victory.childToHide = Make("Victory Panel", victory.transform);
		victory.countDownLabel = Make("Count Down", victory.childToHide.transform).AddComponent<UILabel>();
		victory.countDownTweener = victory.countDownLabel.gameObject.AddComponent<TweenScale>();

		NNAfterGame after = Make("NNAfterGame", root).AddComponent<NNAfterGame>();
		after.showModes = new List<NNMODE> { NNMODE.INGAME_AFTERGAME };
		after.childToHide = Make("After Game Panel", after.transform);
		Animation afterAnim = after.childToHide.AddComponent<Animation>();
		foreach (string clip in new string[] { "after game", "show score", "hide" }) afterAnim.AddClip(new AnimationClip(clip, 0.5f), clip);
		after.afterGameClip = afterAnim.GetClip("after game");
		after.ShowScoreClip = afterAnim.GetClip("show score");
		after.HideClip = afterAnim.GetClip("hide");
		Transform panel = after.childToHide.transform;
		after.WinPanel = Make("Win", panel);
		after.LosePanel = Make("Lose", panel);
		after.clientPanel = Make("Client", panel);
		after.invite = Make("Invite", panel);
		after.blueprintContainer = Make("Blueprints", panel);
		after.blueprintIcons = new UITexture[] { Make("Blueprint Icon", after.blueprintContainer.transform).AddComponent<UITexture>() };
		after.blueprintLabels = new UILabel[] { Make("Blueprint Label", after.blueprintContainer.transform).AddComponent<UILabel>() };
		foreach (string label in new string[] { "turretsBuiltLabel", "levelScoreLabel", "totalScoreLabel", "rankLabel", "diamondsGatheredLabel", "strawberriesHarvestedLabel", "loseLabel" })
			typeof(NNAfterGame).GetField(label).SetValue(after, Make(label, panel).AddComponent<UILabel>());
		after.stars = new Animation[3];
		after.starScoreThresholdsLabel = new UILabel[3];
		for (int i = 0; i < 3; i++)
		{
			after.stars[i] = Banner("Star " + i, panel).animation;
			after.stars[i].playAutomatically = false;
			after.starScoreThresholdsLabel[i] = Make("Star Threshold " + i, panel).AddComponent<UILabel>();
		}
		after.scoreSound = Effect("Score Sound");
		after.scoreSound.AddComponent<AudioSource>();
		return root;
	}
	static NNHealthDashboard.Gauge Gauge(string name, Transform parent)
	{
		GameObject go = Make(name, parent);
		NNHealthDashboard.Gauge gauge = new NNHealthDashboard.Gauge();
		gauge.label = Make("Label", go.transform).AddComponent<UILabel>();
		gauge.colorizer = Make("Colour", go.transform).AddComponent<UISprite>();
		gauge.tweener = go.AddComponent<UIButtonTween>();
		gauge.progressBar = Make("Bar", go.transform).AddComponent<NNProgressBar>();
		gauge.progressBar.progressFG = Make("Fill", gauge.progressBar.transform).AddComponent<UISprite>();
		gauge.progressBar.progressBG = Make("Back", gauge.progressBar.transform).AddComponent<UISprite>();
		gauge.progressBar.colorValues = new Color[] { Color.green };
		gauge.progressBar.colorThresholds = new float[] { 0f };
		return gauge;
	}

	static DamageFloatText FloatText()
	{
		GameObject go = Make("Damage Float Text");
		DamageFloatText text = go.AddComponent<DamageFloatText>();
		text.alphaChange = AnimationCurve.Linear(0f, 1f, 1f, 0f);
		foreach (string side in new string[] { "Foreground", "Background" })
		{
			GameObject t = Make(side, go.transform);
			t.AddComponent<MeshRenderer>();
			if (side == "Foreground") text.foreground = t.AddComponent<TextMesh>();
			else text.background = t.AddComponent<TextMesh>();
		}
		Engine.Prefab(go);
		return text;
	}

	/// <summary>A panel (tests/Scenes') with the sound it plays on showing.</summary>
	static GameObject Banner(string name, Transform parent)
	{
		GameObject go = Scenes.Panel(name, parent);
		go.AddComponent<AudioSource>();
		return go;
	}

	/// <summary>A prefab with nothing to show: the sound or sparks a script instantiates.</summary>
	public static GameObject Effect(string name)
	{
		return Engine.Prefab(Make(name));
	}

	/// <summary>An animation holding blank one-second clips of these names.</summary>
	public static Animation Anim(GameObject go, params string[] clips)
	{
		Animation anim = go.AddComponent<Animation>();
		foreach (string c in clips) anim.AddClip(new AnimationClip(c, 1f), c);
		return anim;
	}

	/// <summary>A monster prefab's body on the enemy layer: a kinematic rigidbody with a box, a nav mesh agent, its
	/// sounds, and an animation queue of the named clips. It is a prefab from the
	/// start, so the scripts added to it wake only in the copies, once their inspector fields are set.</summary>
	public static GameObject Body(string name, params string[] clips)
	{
		GameObject go = Engine.Prefab(Make(name));
		go.layer = EnemyLayer;
		go.AddComponent<Rigidbody>().isKinematic = true;
		Box(go, new Vector3(1f, 1f, 1f));
		go.AddComponent<NavMeshAgent>();
		go.AddComponent<AudioSource>();
		go.AddComponent<SoundController>();
		Queue(go, clips);
		return go;
	}

	/// <summary>An animation queue with a queue of one blank clip for each name given.</summary>
	public static AnimationQueue Queue(GameObject go, params string[] clips)
	{
		AnimationQueue queue = go.AddComponent<AnimationQueue>();
		queue.anim = Anim(go, clips);
		queue.animationQueues = Array.ConvertAll(clips, c => new AnimationQueue.Queue { name = c, animations = new string[] { c }, mixingTransforms = new Transform[0] });
		return queue;
	}

	/// <summary>A melee monster prefab: an AISoldier on the enemy layer that goes for the player and friendly
	/// units, with a trigger in front that hits during the swing.</summary>
	public static AISoldier Monster(string name, float health, int damage)
	{
		GameObject go = Body(name, "attack");
		MeleeAttack melee = go.AddComponent<MeleeAttack>();
		melee.affect = (1 << Layer("PLAYER")) | (1 << FriendLayer);
		melee.hitDamage = damage;
		melee.attackRange = 1.5f;
		melee.attackDelay = 1f;
		melee.damageType = Damageable.DamageType.PHYSICAL;
		GameObject trigger = Make("Claw", go.transform);
		trigger.transform.localPosition = new Vector3(0f, 0f, 1f);
		melee.weaponTriggers = new Collider[] { Box(trigger, new Vector3(1.5f, 1f, 1.5f), true) };
		trigger.AddComponent<WeaponTrigger>();
		AISoldier ai = go.AddComponent<AISoldier>();
		ai.baseName = ai.friendlyName = name;
		ai.maxHealth = health;
		ai.walkSpeed = 3f;
		ai.runSpeed = 4f;
		ai.attackMe = melee.affect;
		return ai;
	}

	/// <summary>The level's wave generator: one spawn point 14 units ahead of the player; each wave is the list of
	/// monster prefabs it spawns, in order, half a second apart, with delay seconds before the next wave.</summary>
	public WaveGenerator Waves(float delay, params GameObject[][] waves)
	{
		GameObject go = Make("WaveGenerator");
		go.AddComponent<PhotonView>();
		Transform point = Make("Spawn Point", go.transform).transform;
		point.position = new Vector3(0f, 1f, 10f);
		WaveGenerator generator = go.AddComponent<WaveGenerator>();
		generator.spawnBubblePrefab = Bubble();
		foreach (GameObject[] monsters in waves)
		{
			WaveGenerator.Spawn spawn = new WaveGenerator.Spawn { spawnThis = new List<GameObject>(monsters), spawnPoint = point };
			spawn.createWaveSpawnerMother = false;
			spawn.spawnDelay = 0.5f;
			generator.waves.Add(new WaveGenerator.Wave { delayTillNextWave = delay, spawns = new List<WaveGenerator.Spawn> { spawn }, enableThis = new GameObject[0] });
		}
		return generator;
	}

	/// <summary>An endless generator with one spawn point 14 units ahead of the player: it buys each wave from the troops by
	/// points (a cost and the monsters of each troop); the static waves are fixed waves at those numbers.</summary>
	public EndlessWaveGenerator EndlessWaves(float delay, EndlessWaveGenerator.Troop[] troops, params EndlessWaveGenerator.WaveEvent[] staticWaves)
	{
		GameObject go = Make("EndlessWaveGenerator");
		go.AddComponent<PhotonView>();
		Transform point = Make("Spawn Point", go.transform).transform;
		point.position = new Vector3(0f, 1f, 10f);
		EndlessWaveGenerator generator = go.AddComponent<EndlessWaveGenerator>();
		generator.spawnBubblePrefab = Bubble().gameObject;
		generator.waveSpawnerPrefab = Spawner();
		generator.spawnPoints = new EndlessWaveGenerator.SpawnPoint[] { new EndlessWaveGenerator.SpawnPoint { transform = point } };
		generator.troops = troops;
		generator.waveEvents = staticWaves;
		foreach (EndlessWaveGenerator.WaveEvent e in staticWaves) { e.staticWave = true; e.enable = new GameObject[0]; }
		generator.startingPoints = 1;
		generator.pointsPerWave = 1;
		generator.delayBeforeFirstWave = generator.delayBetweenWaves = delay;
		return generator;
	}

	/// <summary>The monster that comes up out of the ground at a spawn point and opens for each wave.</summary>
	public static WaveSpawnPointMonster Spawner()
	{
		GameObject go = Make("Spawner");
		go.AddComponent<AudioSource>();
		go.AddComponent<SoundController>();
		go.AddComponent<AnimationQueue>();
		go.AddComponent<Booster>();
		WaveSpawnPointMonster spawner = go.AddComponent<WaveSpawnPointMonster>();
		Engine.Prefab(go);
		return spawner;
	}

	/// <summary>The bubble a wave's monster grows in before it pops out.</summary>
	public static SpawnBubble Bubble()
	{
		GameObject go = Make("Spawn Bubble");
		SpawnBubble bubble = go.AddComponent<SpawnBubble>();
		bubble.baseName = "Spawn Bubble";
		bubble.anim = Anim(go, "initiate", "grow", "burst");
		GameObject skin = Make("Bubble Skin", go.transform);
		bubble.bubbleCollider = skin.AddComponent<SphereCollider>();
		bubble.popFX = Effect("Pop");
		Engine.Prefab(go);
		return bubble;
	}

	/// <summary>A turret prefab of the player's side armed with a weapon of the given kind, its barrel at half
	/// height: it attacks the nearest monster in range, once a second.</summary>
	public static T Gun<T>(string name, int damage, float range) where T : Weapon
	{
		GameObject go = Engine.Prefab(Make(name));
		go.layer = FriendLayer;
		go.AddComponent<Rigidbody>().isKinematic = true;
		Box(go, new Vector3(1f, 1f, 1f)).center = new Vector3(0f, 0.5f, 0f);
		go.AddComponent<AudioSource>();
		go.AddComponent<SoundController>();
		go.AddComponent<AnimationQueue>().anim = Anim(go, "fire");
		T gun = go.AddComponent<T>();
		gun.endOfBarrel = Make("Barrel", go.transform).transform;
		gun.endOfBarrel.localPosition = new Vector3(0f, 0.5f, 0f);
		gun.affect = 1 << EnemyLayer;
		gun.hitDamage = damage;
		gun.attackRange = range;
		gun.attackDelay = 1f;
		gun.attackAngle = 180f;
		TurretAI turret = go.AddComponent<TurretAI>();
		turret.baseName = turret.friendlyName = name;
		turret.isEnemy = false;
		turret.enemy = gun.affect;
		turret.eyeTransform = gun.endOfBarrel;
		return gun;
	}

	/// <summary>A turret prefab of the player's side: it shoots the nearest monster in range with an instant
	/// ray, once a second; upgrade is the turret it becomes when upgraded.</summary>
	public static TurretAI Turret(string name, int cost, int damage, TurretAI upgrade = null)
	{
		TurretAI turret = Gun<RaycastAttack>(name, damage, 10f).GetComponent<TurretAI>();
		turret.researchName = "laser";
		turret.cost = cost;
		turret.upgrade = upgrade;
		turret.timeToUpgrade = 2f;
		turret.voiceAudio = Make("Voice", turret.transform).AddComponent<AudioSource>();
		return turret;
	}

	/// <summary>A pickup prefab of the given kind on the PICKUP layer, a small body that falls to the ground.</summary>
	public static Pickup Pickup(string name, Pickup.PickupType type)
	{
		GameObject go = Make(name);
		go.layer = Layer("PICKUP");
		go.AddComponent<Rigidbody>();
		Box(go, new Vector3(0.3f, 0.3f, 0.3f));
		Pickup pickup = go.AddComponent<Pickup>();
		pickup.baseName = name;
		pickup.pickupType = type;
		// What a collector holds of it: the pickup's look, flying to a socket.
		GameObject gfx = Make(name + " GFX");
		PickupGFX look = gfx.AddComponent<PickupGFX>();
		look.baseName = gfx.name;
		look.type = type;
		pickup.gfxPrefab = Engine.Prefab(gfx);
		Engine.Prefab(go);
		return pickup;
	}

	/// <summary>A field at the position in which the given plant grows once a seed is planted.</summary>
	public static Field Field(Vector3 at, GameObject plant)
	{
		GameObject go = Make("Field");
		go.transform.position = at;
		Field field = go.AddComponent<Field>();
		field.plantable = new GameObject[] { plant };
		field.goodBlissGeom = Make("Good", go.transform);
		field.badBlissGeom = Make("Bad", go.transform);
		return field;
	}

	/// <summary>A bush prefab that grows in two seconds and then makes fruit every two seconds.</summary>
	public static PlantSeedMaker Bush(string name)
	{
		GameObject go = Make(name);
		go.AddComponent<AudioSource>();
		go.AddComponent<SoundController>();
		PlantSeedMaker bush = go.AddComponent<PlantSeedMaker>();
		bush.growthDuration = 2f;
		bush.seedGrowTime = 2f;
		foreach (string part in new string[] { "growing", "grown", "matureGeometry", "badBlissGeometry", "frozenGeom" })
			typeof(PlantSeedMaker).GetField(part).SetValue(bush, Make(part, go.transform));
		bush.grownColliders = Box(Make("Stem", go.transform), Vector3.one);
		Engine.Prefab(go);
		return bush;
	}

	/// <summary>A turret base at the position: the place a turret may be set down.</summary>
	public static TurretBase Base(Vector3 at)
	{
		GameObject go = Make("Turret Base");
		go.transform.position = at;
		Box(go, new Vector3(1.5f, 0.2f, 1.5f));
		return go.AddComponent<TurretBase>();
	}

	/// <summary>A copy of the turret set down on a new turret base at the position.</summary>
	public static TurretAI Placed(TurretAI prefab, Vector3 at)
	{
		TurretBase stand = Base(at);
		TurretAI turret = (TurretAI)UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
		turret.turretBase = stand;
		return turret;
	}

	/// <summary>A copy of the monster at the position, facing the player's side (down the z axis).</summary>
	public static T Spawn<T>(T prefab, Vector3 at) where T : Component
	{
		return (T)UnityEngine.Object.Instantiate(prefab, at, Quaternion.Euler(0f, 180f, 0f));
	}

	/// <summary>The shuttle's shop, with one category of the given turrets for sale.</summary>
	public Shop Shop(params TurretAI[] turrets)
	{
		GameObject go = Make("Shop");
		Shop shop = go.AddComponent<Shop>();
		shop.beam = go.AddComponent<LineRenderer>();
		shop.scaleActiveTurretUpgradeCurve = AnimationCurve.Linear(0f, 1f, 0.5f, 1f);
		// The shortcut bar slides up into view (offset 1 is hidden) once the shop is at hand.
		shop.shopShortcutShowCurve = AnimationCurve.Linear(0f, 1f, 0.5f, 0f);
		shop.purchaseSound = shop.upgradeSound = shop.failSound = shop.shopOpenSound = shop.shopCloseSound = shop.shopCategoryMoveSound = shop.shopProductMoveSound = new AudioClip("shop sound", 0.2f);
		Shop.Purchaseable[] products = new Shop.Purchaseable[turrets.Length];
		for (int i = 0; i < turrets.Length; i++)
			products[i] = new Shop.Purchaseable { name = turrets[i].name, purchaseType = global::Shop.PurchaseType.TURRET, turret = turrets[i], purchaseRequirements = new string[0] };
		shop.categories.Add(new Shop.ProductCategory { name = "turrets", categoryType = global::Shop.PurchaseType.TURRET, products = products });
		return shop;
	}

	/// <summary>The beam arm a player or turret repairs, upgrades and researches with.</summary>
	public static GameObject Arm(string name)
	{
		GameObject go = Make(name);
		go.AddComponent<AudioSource>();
		go.AddComponent<SoundController>();
		RepairArm arm = go.AddComponent<RepairArm>();
		arm.anim = Anim(go, "extend", "retract", "repair");
		return Engine.Prefab(go);
	}

	/// <summary>A body on the layer at the position: a kinematic rigidbody with a box of the given size.</summary>
	public static GameObject Solid(string name, int layer, Vector3 size, Vector3 at = default(Vector3))
	{
		GameObject go = Make(name);
		go.transform.position = at;
		go.layer = layer;
		go.AddComponent<Rigidbody>().isKinematic = true;
		Box(go, size);
		return go;
	}

	/// <summary>A box collider of the given size centred on the object.</summary>
	public static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		return box;
	}

	/// <summary>Gives every AnimationClip field of the component that is still empty a blank clip named after
	/// the field, held by the animation.</summary>
	public static Animation Clips(Animation anim, Component owner)
	{
		foreach (System.Reflection.FieldInfo f in owner.GetType().GetFields())
			if (f.FieldType == typeof(AnimationClip) && f.GetValue(owner) == null)
			{
				AnimationClip clip = new AnimationClip(f.Name, 0.5f);
				anim.AddClip(clip, clip.name);
				f.SetValue(owner, clip);
			}
		return anim;
	}

	Shuttle BuildShuttle()
	{
		GameObject go = Solid("Shuttle", FriendLayer, new Vector3(4f, 3f, 4f), new Vector3(0f, 0f, -10f));
		ShuttleStats stats = go.AddComponent<ShuttleStats>();
		stats.isEnemy = false;
		stats.maxHealth = 500f;
		// A shot-down shuttle stays where it is: its scripts keep running to end the level.
		stats.noDestroy = true;
		stats.damageWarningKlaxon = Make("Klaxon", go.transform).AddComponent<AudioSource>();
		Shuttle s = go.AddComponent<Shuttle>();
		s.fruitCollectionPoint = Make("Collection Point", go.transform).AddComponent<PickupCollectionPoint>();
		s.fruitCollectionPoint.beamOrigin = s.fruitCollectionPoint.transform;
		return s;
	}

	Player BuildPlayer()
	{
		GameObject go = Make("Player");
		go.layer = Layer("PLAYER");
		go.tag = "Player";
		go.transform.position = new Vector3(0f, 1f, -4f);
		go.AddComponent<CharacterController>();
		go.AddComponent<Rigidbody>().isKinematic = true;
		go.AddComponent<AudioSource>();
		go.AddComponent<SoundController>();
		go.AddComponent<AnimationQueue>();
		PickupCollector fruit = go.AddComponent<PickupCollector>();
		fruit.fruitSockets = new Transform[] { Make("Socket 1", go.transform).transform, Make("Socket 2", go.transform).transform };
		Player p = go.AddComponent<Player>();
		p.isEnemy = false;
		p.revivable = true;
		p.reviveIcon = new Texture2D(32, 32);
		p.damageWarningKlaxon = Make("Klaxon", go.transform).AddComponent<AudioSource>();
		p.cameraTarget = Make("Camera Target", go.transform).transform;
		p.cameraTarget.localPosition = new Vector3(0f, 1f, 0f);
		p.turretLocation = Make("Turret Location", go.transform).transform;
		p.turretLocation.localPosition = new Vector3(0f, 1f, 0f);
		p.armPosition = Make("Arm Position", go.transform).transform;
		p.repairArmPrefab = Arm("Repair Arm");
		p.upgradeArmPrefab = Arm("Upgrade Arm");
		SeedCollector seeds = go.AddComponent<SeedCollector>();
		seeds.maxSeedStored = 2;
		seeds.seedSockets = new Transform[] { Make("Seed Socket 1", go.transform).transform, Make("Seed Socket 2", go.transform).transform };
		foreach (string kind in new string[] { "Pickup Scoop", "Seed Scoop" })
		{
			GameObject scoop = Make(kind, go.transform);
			Box(scoop, new Vector3(1.5f, 1f, 1.5f), true);
			if (kind == "Pickup Scoop") scoop.AddComponent<PickupScoop>();
			else scoop.AddComponent<SeedScoop>();
		}
		p.deployables = Make("Deployables", go.transform).AddComponent<DeployableCollector>();
		p.deployables.maxDeployables = 0;
		ThirdPersonControllerStrafe control = go.AddComponent<ThirdPersonControllerStrafe>();
		control.landEffect = control.stopMovingEffect = Effect("Dust");
		control.landEffectPosition = control.stopEffectPosition = go.transform;
		control._animation = Clips(go.AddComponent<Animation>(), control);
		return p;
	}
}
