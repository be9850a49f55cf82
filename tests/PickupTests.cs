// Pickups, resources and farming: the player's scoops take strawberries into the bag (one too many for it
// is left on the ground) and a seed; the seed is planted in a field, the plant grows and drops fruit; the bag's
// fruit is sold at the shuttle for gold; a slain monster's remains spew fruit and a diamond, and its score pickup
// scores once.
using System.Linq;
using UnityEngine;
using Xunit;

public class PickupTests : EngineTest
{
	[Fact]
	public void ThePlayerBagsFruitAndASeedPlantsItWatchesItGrowAndSellsTheFruit()
	{
		Pickup berry = LevelScene.Pickup("Strawberry", Pickup.PickupType.STRAWBERRY), seed = LevelScene.Pickup("Seed", Pickup.PickupType.SEED);
		berry.goldValue = 20;
		seed.gameObject.layer = LevelScene.Layer("SEED");
		Pickup[] berries = new Pickup[3];
		Field field = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			s.Shop();
			ObjectManager.instance.fruitPrefab = berry;
			for (int i = 0; i < 3; i++) berries[i] = (Pickup)Object.Instantiate(berry, new Vector3(0.3f * i, 0.3f, 10f), Quaternion.identity);
			Object.Instantiate(seed, new Vector3(-0.3f, 0.3f, 10f), Quaternion.identity);
			field = LevelScene.Field(new Vector3(2.5f, 0f, 10f), LevelScene.Bush("Berry Bush").gameObject);
		});
		Player player = scene.player;
		player.transform.position = new Vector3(0f, 1f, 10f);

		// The bag holds two: the third strawberry is left where it lies.
		Assert.True(Engine.RunUntil(() => player.fruit.fruitStored == 2 && player.seeds.seedStored == 1, 200));
		Engine.RunFor(1f);
		Assert.Equal(2, player.fruit.fruitStored);
		Assert.Single(berries, b => b.gameObject.activeInHierarchy);

		Tap("Plant");
		Assert.True(Engine.RunUntil(() => field.plant != null, 200));
		Assert.Equal(0, player.seeds.seedStored);
		PlantSeedMaker bush = (PlantSeedMaker)field.plant;
		Assert.False(bush.mature);
		float small = bush.transform.localScale.x;
		Assert.True(Engine.RunUntil(() => bush.mature, 200));
		Assert.True(bush.transform.localScale.x > small);
		Assert.True(Engine.RunUntil(() => bush.totalFruitProduced == 1, 200));

		// Back at the shuttle the bag's fruit is beamed up and paid for.
		int gold = scene.level.gold;
		player.transform.position = new Vector3(0f, 1f, -4f);
		Assert.True(Engine.RunUntil(() => scene.level.gold == gold + 40, 300));
		Assert.Equal(0, player.fruit.fruitStored);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ASlainMonstersRemainsSpewFruitAndADiamondAndItsScorePickupScoresOnce()
	{
		Pickup berry = LevelScene.Pickup("Strawberry", Pickup.PickupType.STRAWBERRY), diamond = LevelScene.Pickup("Diamond", Pickup.PickupType.RESOURCE);
		berry.goldValue = 20;
		AISoldier monster = LevelScene.Monster("Soldier", 30f, 0);
		monster.walkSpeed = monster.runSpeed = 0f;
		GameObject remains = LevelScene.Effect("Remains");
		SpewResources spew = remains.AddComponent<SpewResources>();
		spew.strawberries = spew.diamonds = 1;
		monster.explosion = remains;
		AISoldier slain = null;
		// The player has had the first-diamond hint before (it would stop the game until dismissed).
		XPlayerPrefs.SetInt("globalEvent-resourceReacted", 1);
		LevelScene scene = LevelScene.Load(s =>
		{
			s.Shop();
			ObjectManager.instance.fruitPrefab = berry;
			ObjectManager.instance.resourcePickup = diamond;
			LevelScene.Placed(LevelScene.Turret("Laser", 200, 50), new Vector3(2f, 0f, -4f));
			slain = LevelScene.Spawn(monster, new Vector3(2f, 0f, 3f));
		});
		Level level = scene.level;
		Player player = scene.player;

		Pickup[] dropped = null;
		Assert.True(Engine.RunUntil(() =>
		{
			dropped = Object.FindObjectsOfType(typeof(Pickup)).Cast<Pickup>().ToArray();
			return slain.dead && dropped.Length == 3;
		}, 500));
		Assert.Equal(new[] { Pickup.PickupType.SCORE, Pickup.PickupType.STRAWBERRY, Pickup.PickupType.RESOURCE }.OrderBy(t => t), dropped.Select(p => p.pickupType).OrderBy(t => t));
		Engine.RunFor(1f);
		foreach (Pickup p in dropped)
		{
			player.transform.position = p.transform.position;
			Engine.RunFor(0.5f);
		}
		// The score pickup counted once, however long the player stood over it.
		Assert.Equal(1, level.score);
		Assert.Equal(2, player.fruit.fruitStored);

		// At the shuttle the strawberry is paid in gold and the diamond in research resource.
		int gold = level.gold, resource = ResearchResourceManager.instance.resource;
		player.transform.position = new Vector3(0f, 1f, -4f);
		Assert.True(Engine.RunUntil(() => player.fruit.fruitStored == 0, 300));
		Engine.RunFor(1f);
		Assert.Equal(gold + 20, level.gold);
		Assert.Equal(resource + 1, ResearchResourceManager.instance.resource);
		Assert.Equal(1, level.score);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ARepeatingSpewerSpewsOnceAtItsSpawnAndAgainOnlyAfterItsPeriod()
	{
		GameObject geyser = LevelScene.Effect("Berry Geyser");
		SpewResources spew = geyser.AddComponent<SpewResources>();
		spew.strawberries = 1;
		spew.spewEveryNSeconds = 10f;
		LevelScene.Load(s =>
		{
			ObjectManager.instance.fruitPrefab = LevelScene.Pickup("Strawberry", Pickup.PickupType.STRAWBERRY);
			Object.Instantiate(geyser, new Vector3(10f, 0f, 10f), Quaternion.identity);
		});
		System.Func<int> berries = () => Object.FindObjectsOfType(typeof(Pickup)).Length;

		Engine.RunFor(2f);
		Assert.Equal(1, berries());
		Assert.True(Engine.RunUntil(() => berries() == 2, 1000));
		Assert.Empty(Engine.exceptions);
	}
}
