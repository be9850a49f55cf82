// Job 11, level mechanics: a pressure plate opens a gate, whose door slides open and whose nav mesh layer the
// monsters may then walk; a monster that walks into a portal comes out of the exit portal and drops to the ground.
using UnityEngine;
using Xunit;

public class MechanicsTests : EngineTest
{
	static TriggerEvent Plate(Vector3 at, Gate gate)
	{
		GameObject go = Make("Plate", null);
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
			Make("GateManager", null).AddComponent<GateManager>();
			gate = Make("Gate", null).AddComponent<Gate>();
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
}
