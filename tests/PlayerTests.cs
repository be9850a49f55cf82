// Job 7, player control and interaction: the player walks with the input axes, picks the turret up off its base
// with the interact button and sets it down on another base.
using UnityEngine;
using Xunit;

public class PlayerTests : EngineTest
{
	static void Walk(string axis, float value, System.Func<bool> until)
	{
		Input.SetAxis(axis, value);
		Assert.True(Engine.RunUntil(until, 300));
		Input.SetAxis(axis, 0f);
		Engine.RunFor(0.5f);
	}

	[Fact]
	public void ThePlayerWalksPicksUpATurretAndSetsItDownOnABase()
	{
		TurretAI prefab = LevelScene.Turret("Laser", 200, 10);
		TurretAI turret = null;
		TurretBase first = null, second = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			first = LevelScene.Base(new Vector3(0f, 0f, 2f));
			second = LevelScene.Base(new Vector3(5f, 0f, 2f));
			turret = (TurretAI)Object.Instantiate(prefab, first.transform.position, Quaternion.identity);
			turret.turretBase = first;
		});
		Player player = scene.player;
		Engine.RunFor(0.5f);
		Assert.Equal(turret, first.turret);

		// Forward (the camera looks along +z) up to the turret, and pick it up.
		Walk("Vertical", 1f, () => player.transform.position.z >= 0f);
		Assert.InRange(player.transform.position.x, -0.1f, 0.1f);
		LevelScene.Press("Interact");
		Assert.True(Engine.RunUntil(() => !turret.pickingUp, 100));
		Assert.Equal(turret, player.currentTurret);
		Assert.Null(first.turret);

		// Off to the left, where there is no base: interacting sets nothing down.
		Walk("Horizontal", -1f, () => player.transform.position.x <= -6f);
		LevelScene.Press("Interact");
		Assert.Equal(turret, player.currentTurret);

		// Right, past the first base to the second, which is nearer: the turret goes onto it.
		Walk("Horizontal", 1f, () => player.transform.position.x >= 4f);
		LevelScene.Press("Interact");
		Assert.True(Engine.RunUntil(() => !turret.pickingUp, 100));
		Assert.Null(player.currentTurret);
		Assert.Equal(turret, second.turret);
		Assert.Null(first.turret);
		Assert.Equal(new Vector3(5f, 0f, 2f), turret.transform.position);
		Assert.Empty(Engine.exceptions);
	}
}
