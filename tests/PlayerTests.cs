// Player control and interaction: the player walks with the input axes, picks the turret up off its base
// with the interact button and sets it down on another base; clicks command the turrets near the player; the
// camera follows the player and zooms.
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
		Tap("Interact");
		Assert.True(Engine.RunUntil(() => !turret.pickingUp, 100));
		Assert.Equal(turret, player.currentTurret);
		Assert.Null(first.turret);

		// Off to the left, where there is no base: interacting sets nothing down.
		Walk("Horizontal", -1f, () => player.transform.position.x <= -6f);
		Tap("Interact");
		Assert.Equal(turret, player.currentTurret);

		// Right, past the first base to the second, which is nearer: the turret goes onto it.
		Walk("Horizontal", 1f, () => player.transform.position.x >= 4f);
		Tap("Interact");
		Assert.True(Engine.RunUntil(() => !turret.pickingUp, 100));
		Assert.Null(player.currentTurret);
		Assert.Equal(turret, second.turret);
		Assert.Null(first.turret);
		Assert.Equal(new Vector3(5f, 0f, 2f), turret.transform.position);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>A mouse click at the point on the screen where the world point shows.</summary>
	static void ClickAt(Vector3 world)
	{
		Input.mousePosition = Camera.main.WorldToScreenPoint(world);
		Input.SetButton("Fire1", true);
		Engine.Step();
		Input.SetButton("Fire1", false);
		Engine.Step();
	}

	[Fact]
	public void AClickedMonsterIsAttackedFirstAGroundClickCancelsItAndTheCameraFollowsAndZooms()
	{
		AISoldier prefab = LevelScene.Monster("Soldier", 200f, 0);
		// They stand where they are put, so the player's path stays clear.
		prefab.walkSpeed = prefab.runSpeed = 0f;
		AISoldier near = null, far = null;
		TurretAI turret = null;
		Highlight marker = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			turret = LevelScene.Placed(LevelScene.Turret("Laser", 200, 10), new Vector3(2f, 0f, -4f));
			near = LevelScene.Spawn(prefab, new Vector3(-1f, 0f, 2f));
			far = LevelScene.Spawn(prefab, new Vector3(2f, 0f, 5f));
			// The click marker: a renderer for each kind of click, each with its clip.
			marker = Make("Highlight").AddComponent<Highlight>();
			foreach (string kind in new string[] { "move", "attack", "action" })
			{
				GameObject go = Make(kind, marker.transform);
				typeof(Highlight).GetField(kind).SetValue(marker, go.AddComponent<MeshRenderer>());
				Animation anim = LevelScene.Anim(go, kind);
				anim.clip = anim.GetClip(kind);
			}
			Interaction interaction = Find<Interaction>();
			interaction.touchInteractionMask = (1 << LevelScene.EnemyLayer) | (1 << LevelScene.FriendLayer) | (1 << LevelScene.Layer("GROUND"));
			interaction.touchMoveMask = 1 << LevelScene.Layer("GROUND");
			s.player.turretMask = 1 << LevelScene.FriendLayer;
		});
		Player player = scene.player;
		Engine.RunFor(0.3f);

		// A click on the farther monster: the turret by the player takes it as its command target.
		ClickAt(far.collider.bounds.center);
		Assert.Equal(far, player.commandTarget);
		Assert.Equal(far.collider, turret.commandTarget);
		Assert.True(Engine.RunUntil(() => far.health <= far.maxHealth - 20f, 200));
		// The nearer one took at most the shot begun before the click.
		Assert.True(near.health >= near.maxHealth - 10f);

		// A click on open ground calls the command off, and the marker shows where.
		ClickAt(new Vector3(-3f, 0f, 0f));
		Assert.Null(player.commandTarget);
		Assert.Null(turret.commandTarget);
		Assert.True(marker.attack.enabled && !marker.move.enabled);
		Assert.True((marker.transform.position - new Vector3(-3f, 0f, 0f)).magnitude < 0.01f);

		// The camera stays behind the player as it walks, and zooms in as far as it may, then out.
		MouseOrbitAndZoomCamera cam = MouseOrbitAndZoomCamera.instance;
		Walk("Vertical", -1f, () => player.transform.position.z <= -6.5f);
		Engine.RunFor(2f);
		Vector3 behind = player.cameraTarget.position - cam.transform.position;
		Assert.InRange(behind.magnitude, cam.distance - 0.1f, cam.distance + 0.1f);
		Assert.InRange(behind.z, 3f, 4.5f);
		for (int i = 0; i < 2; i++) Tap("Zoom In");
		Assert.True(Engine.RunUntil(() => cam.distance <= cam.minDistance + 0.01f, 200));
		Engine.RunFor(0.5f);
		Assert.Equal(cam.minDistance, cam.distance, 2);
		Assert.True(player.lockedView);
		Tap("Zoom Out");
		Assert.True(Engine.RunUntil(() => cam.distance >= 7.49f, 200));
		Assert.False(player.lockedView);
		Assert.Empty(Engine.exceptions);
	}
}
