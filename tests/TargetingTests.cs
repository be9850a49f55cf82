// The target search that the AI and turrets run (Controllable), on a turret: the closest enemy in range, the
// exclusions, and line of sight.
using UnityEngine;
using Xunit;

public class TargetingTests : EngineTest
{
	const int EnemyLayer = 15, PlayerLayer = 9, GroundLayer = 8;

	TurretAI turret;

	// A turret at the origin facing +z, hunting on the enemy layer.
	void BuildTurret()
	{
		Engine.BuildScene(() => {
			turret = Make("Turret").AddComponent<TurretAI>();
			turret.enemy = 1 << EnemyLayer;
		});
	}

	// A unit as the searches see it: a rigidbody with a box collider on its layer.
	static Collider Unit(string name, int layer, Vector3 position)
	{
		return LevelScene.Solid(name, layer, Vector3.one, position).GetComponent<BoxCollider>();
	}

	static Collider Wall(int layer, Vector3 position)
	{
		GameObject go = Make("Wall");
		go.layer = layer;
		go.transform.position = position;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(4f, 4f, 0.5f);
		return box;
	}

	[Fact]
	public void TheClosestEnemyInRangeIsPickedAndAnExcludedOneIsSkippedUntilReset()
	{
		BuildTurret();
		Collider near = Unit("Near", EnemyLayer, new Vector3(0f, 0f, 4f));
		Collider middle = Unit("Middle", EnemyLayer, new Vector3(-6f, 0f, 0f));
		Unit("Far", EnemyLayer, new Vector3(0f, 0f, 30f));
		Unit("Friend", PlayerLayer, new Vector3(1f, 0f, 1f));

		Assert.Same(near, turret.FindClosestTarget(turret.enemy, 10f));
		Assert.Null(turret.FindClosestTarget(turret.enemy, 10f, 7f));

		turret.ExcludeTarget(near.transform, true);
		Assert.Same(middle, turret.FindClosestTarget(turret.enemy, 10f));
		Assert.DoesNotContain(near, turret.FindAllNearby(turret.enemy, 10f));
		Assert.Contains(near, Controllable.FindAllNearby(turret.transform, turret.enemy, 10f));

		turret.ResetExclude();
		Assert.Same(near, turret.FindClosestTarget(turret.enemy, 10f));
	}

	[Fact]
	public void AColliderInTheWayHidesATargetButTheIgnoredLayersDoNot()
	{
		BuildTurret();
		Collider hidden = Unit("Behind the wall", EnemyLayer, new Vector3(0f, 0.5f, 5f));
		Collider seen = Unit("Behind the bush", EnemyLayer, new Vector3(7f, 0.5f, 0f));
		Wall(0, new Vector3(0f, 0.5f, 2.5f));
		Wall(GroundLayer, new Vector3(3.5f, 0.5f, 0f)).transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		Vector3 eye = new Vector3(0f, 0.5f, 0f);
		LayerMask ignore = 1 << GroundLayer;

		Assert.False(turret.HasLineOfSight(eye, hidden.bounds.center - eye, hidden.attachedRigidbody, 10f, ignore));
		Assert.True(turret.HasLineOfSight(eye, seen.bounds.center - eye, seen.attachedRigidbody, 10f, ignore));
		Assert.Same(seen, turret.FindClosestVisibleTarget(turret.enemy, 10f, eye, ignore));
		Assert.Same(hidden, turret.FindClosestTarget(turret.enemy, 10f));
	}
}
