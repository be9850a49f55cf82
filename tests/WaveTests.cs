// Waves and spawning: the level's wave generator spawns each wave's monsters in order and moves its
// counter on; an arena's endless generator plays its fixed waves and keeps buying waves after the last of them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WaveTests : EngineTest
{
	static List<string> Spawned()
	{
		return AI.allAI.Where(ai => ai).OrderBy(ai => ai.creationTime).Select(ai => ai.baseName).ToList();
	}

	[Fact]
	public void AWaveSpawnsItsMonstersInOrderSkippingAnEmptySlotAndTheCounterMovesToTheNextWave()
	{
		GameObject a = LevelScene.Monster("Soldier A", 50f, 1).gameObject, b = LevelScene.Monster("Soldier B", 50f, 1).gameObject;
		WaveGenerator waves = null;
		// The first wave has an empty slot between its monsters, a slip the generator passes over.
		LevelScene.Load(s => waves = s.Waves(3f, new[] { a, null, b }, new[] { b, a }, new[] { a }));
		List<string> counter = new List<string>();
		NNWaveCounter shown = NNWaveCounter.instance;

		Assert.True(Engine.RunUntil(() => { counter.Add(shown.counterLabel.text); return Spawned().Count == 2; }, 500));
		Assert.Equal(new[] { "Soldier A", "Soldier B" }, Spawned());
		Assert.Equal(0, waves.GetWaveNumber());

		Assert.True(Engine.RunUntil(() => { counter.Add(shown.counterLabel.text); return Spawned().Count == 4; }, 1000));
		Assert.Equal(new[] { "Soldier A", "Soldier B", "Soldier B", "Soldier A" }, Spawned());
		Assert.Equal(1, waves.GetWaveNumber());
		Assert.Equal(new[] { "0/2", "1/2" }, counter.Where(t => t.Contains("/")).Distinct());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AWaveStartsAtASpawnPointWhoseOwnSpawnerHasNoBooster()
	{
		GameObject a = LevelScene.Monster("Soldier A", 50f, 1).gameObject;
		LevelScene.Load(s =>
		{
			WaveGenerator waves = s.Waves(3f, new[] { a, a });
			waves.waveSpawnerPrefab = LevelScene.Spawner();
			WaveGenerator.Spawn spawn = waves.waves[0].spawns[0];
			spawn.createWaveSpawnerMother = true;
			// The spawn point's own spawner, named as the prefab so the generator uses it instead of making one.
			GameObject own = Make("Spawner", spawn.spawnPoint);
			own.AddComponent<AudioSource>();
			own.AddComponent<SoundController>();
			own.AddComponent<AnimationQueue>();
			own.AddComponent<WaveSpawnPointMonster>();
		});

		Assert.True(Engine.RunUntil(() => Spawned().Count == 2, 500));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AMonsterDestroyedWhilePooledIsNotHandedToTheNextWaveANewOneIs()
	{
		GameObject a = LevelScene.Monster("Soldier A", 50f, 0).gameObject;
		LevelScene.Load(s => s.Waves(3f, new[] { a }, new[] { a }));
		Assert.True(Engine.RunUntil(() => Spawned().Count == 1, 500));
		AI first = AI.allAI.First(ai => ai);
		first.Damage(null, 100f, Damageable.DamageType.PHYSICAL);
		Assert.True(Engine.RunUntil(() => RecycleManager.instance.IsRecycled(first.gameObject), 500));
		// Destroyed while it waits in the pool, as the objects of a player who leaves a co-op game are.
		Object.Destroy(first.gameObject);

		Assert.True(Engine.RunUntil(() => Spawned().Count == 1, 1000));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnEndlessGeneratorPlaysItsFixedWaveThenKeepsBuyingBiggerWaves()
	{
		GameObject a = LevelScene.Monster("Soldier A", 50f, 0).gameObject, b = LevelScene.Monster("Soldier B", 50f, 0).gameObject;
		EndlessWaveGenerator endless = null;
		LevelScene.Load(s =>
		{
			EndlessWaveGenerator.Troop troop = new EndlessWaveGenerator.Troop { cost = 1, spawnMe = new[] { a } };
			EndlessWaveGenerator.WaveEvent first = new EndlessWaveGenerator.WaveEvent { wave = 1, spawns = new[] { new EndlessWaveGenerator.Troop { spawnMe = new[] { b, b } } } };
			endless = s.EndlessWaves(2f, new[] { troop }, first);
			// The arena's stage starts the generator once the level's start script has finished.
			Make("Stage").AddComponent<StageChallenge>();
		});

		Assert.True(Engine.RunUntil(() => endless.wave == 4, 3000));
		// Wave 1 was the fixed one; waves 2 and 3 were bought with 1 + wave points of one-point troops.
		Assert.Equal(new[] { "Soldier B", "Soldier B", "Soldier A", "Soldier A", "Soldier A", "Soldier A", "Soldier A", "Soldier A", "Soldier A" }, Spawned());
		Assert.True(endless.enabled);
		Assert.Empty(Engine.exceptions);
	}
}
