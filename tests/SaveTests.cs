// Saving: a level's base (its turrets on their bases, its gold and the upgrade pickups lying about) saved
// by LevelPersistence when the level is won, and restored into the fresh scene of its challenge.
using System;
using UnityEngine;
using Xunit;

public class SaveTests : EngineTest
{
	public SaveTests() { Home(".local/share"); }

	static TurretBase Base(Vector3 at)
	{
		TurretBase b = LevelScene.Base(at);
		b.gameObject.AddComponent<Rigidbody>().isKinematic = true;
		return b;
	}

	static RobotUpgradePickup Upgrade(string name)
	{
		GameObject go = Make(name);
		go.AddComponent<Rigidbody>().isKinematic = true;
		LevelScene.Box(go, new Vector3(0.5f, 0.5f, 0.5f), true);
		RobotUpgradePickup pickup = go.AddComponent<RobotUpgradePickup>();
		pickup.baseName = name;
		Engine.Prefab(go);
		return pickup;
	}

	[Fact]
	public void TheBaseSavedWhenALevelIsWonIsRestoredInItsChallenge()
	{
		TurretAI laser = LevelScene.Turret("Laser", 200, 10);
		TurretAI cannon = LevelScene.Turret("Cannon", 300, 30);
		cannon.researchName = "cannon";
		RobotUpgradePickup armour = Upgrade("Armour Upgrade");
		Action<LevelScene, LevelSpecifics.LevelType> persistent = (s, type) =>
		{
			LevelPersistence persistence = Make("LevelPersistence").AddComponent<LevelPersistence>();
			persistence.turrets = new TurretAI[] { laser, cannon };
			persistence.pickups = new RobotUpgradePickup[] { armour };
			Make("GateManager").AddComponent<GateManager>();
			GameObject networkPlayer = Make("Network Player");
			networkPlayer.AddComponent<Player>().maxHealth = 100f;
			NetworkManager.instance.networkPlayerPrefab = Engine.Prefab(networkPlayer).GetComponent<Player>();
			CampaignMap map = Find<CampaignMap>();
			map.levels = new CampaignMap.LevelPin[] { Scenes.Pin("test", LevelScene.levelName, "") };
			s.Shop();
			s.specifics.levelType = type;
			s.specifics.challengeName = LevelScene.levelName;
		};
		TurretBase first = null, second = null;
		LevelScene.Load(s =>
		{
			persistent(s, LevelSpecifics.LevelType.NORMAL);
			// The after-game snapshot panel of the UI root, which the level's snapshot flashes up in.
			NNSnapshot snapshot = Find<NNSnapshot>();
			snapshot.photo = Make("Photo", snapshot.transform).AddComponent<UITexture>();
			snapshot.overlay = Make("Flash", snapshot.transform).AddComponent<UISprite>();
			snapshot.gameObject.AddComponent<AudioSource>();
			s.level._gold = 300;
			first = Base(new Vector3(2f, 0f, -4f));
			second = Base(new Vector3(-2f, 0f, -4f));
			UnityEngine.Object.Instantiate(armour, new Vector3(0f, 0.5f, 3f), Quaternion.identity);
		});
		first.turret = (TurretAI)UnityEngine.Object.Instantiate(laser);
		second.turret = (TurretAI)UnityEngine.Object.Instantiate(cannon);
		Engine.Step();
		// The level is won: Level sends its LevelSpecifics OnEndLevel, and a normal level with a challenge saves.
		LevelSpecifics.instance.SendMessage("OnEndLevel");
		Assert.True(XPlayerPrefs.HasKey("challenge-" + LevelScene.levelName));
		// With its snapshot, shown for the challenge on the campaign map.
		Assert.Equal(512, LevelPersistence.GetScreenshot(LevelScene.levelName, LevelSpecifics.LevelType.CHALLENGE).width);

		TurretBase restored = null;
		LevelScene.Load(s =>
		{
			persistent(s, LevelSpecifics.LevelType.CHALLENGE);
			restored = Base(new Vector3(2f, 0f, -4f));
		});
		Assert.Equal(300, Level.instance.gold);
		Assert.Equal("laser", restored.turret.researchName);
		// The cannon's base is not in the challenge: the cannon is not made.
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(TurretAI)));
		RobotUpgradePickup pickup = Find<RobotUpgradePickup>();
		Assert.EndsWith("(persisted)", pickup.name);
		Assert.Equal(3f, pickup.transform.position.z, 3);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ASavedTurretNoLongerInTheChallengesListIsLeftOutAndTheRestOfTheBaseIsRestored()
	{
		TurretAI laser = LevelScene.Turret("Laser", 200, 10);
		RobotUpgradePickup armour = Upgrade("Armour Upgrade");
		Action<LevelScene, LevelSpecifics.LevelType, TurretAI[]> persistent = (s, type, turrets) =>
		{
			LevelPersistence persistence = Make("LevelPersistence").AddComponent<LevelPersistence>();
			persistence.turrets = turrets;
			persistence.pickups = new RobotUpgradePickup[] { armour };
			Make("GateManager").AddComponent<GateManager>();
			GameObject networkPlayer = Make("Network Player");
			networkPlayer.AddComponent<Player>().maxHealth = 100f;
			NetworkManager.instance.networkPlayerPrefab = Engine.Prefab(networkPlayer).GetComponent<Player>();
			Find<CampaignMap>().levels = new CampaignMap.LevelPin[] { Scenes.Pin("test", LevelScene.levelName, "") };
			s.Shop();
			s.specifics.levelType = type;
			s.specifics.challengeName = LevelScene.levelName;
		};
		TurretBase stand = null;
		LevelScene.Load(s =>
		{
			persistent(s, LevelSpecifics.LevelType.NORMAL, new TurretAI[] { laser });
			NNSnapshot snapshot = Find<NNSnapshot>();
			snapshot.photo = Make("Photo", snapshot.transform).AddComponent<UITexture>();
			snapshot.overlay = Make("Flash", snapshot.transform).AddComponent<UISprite>();
			stand = Base(new Vector3(2f, 0f, -4f));
			UnityEngine.Object.Instantiate(armour, new Vector3(0f, 0.5f, 3f), Quaternion.identity);
		});
		stand.turret = (TurretAI)UnityEngine.Object.Instantiate(laser);
		LevelSpecifics.instance.SendMessage("OnEndLevel");

		// The challenge's list no longer has the laser: its base stays empty, the pickup lying about is still restored.
		LevelScene.Load(s =>
		{
			persistent(s, LevelSpecifics.LevelType.CHALLENGE, new TurretAI[0]);
			stand = Base(new Vector3(2f, 0f, -4f));
		});
		Assert.Null(stand.turret);
		Assert.NotNull(Find<RobotUpgradePickup>());
		Assert.Empty(Engine.exceptions);
	}
}
