using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A unit that picks its own targets. The searches look through the colliders on the given layers
/// (Physics.OverlapSphere) and skip triggers, inactive objects, dead units and the targets this
/// unit has excluded. Distances are measured flat (y ignored) to the collider's bounds center, as
/// the attack code measures them, so whatever a search returns is in range for the attack.
/// </summary>
public abstract class Controllable : Stats
{
	// How far a search with no range reaches.
	const float unlimitedRange = 100000f;

	// An ordinary exclusion lapses after this many seconds. An important one lasts until
	// ResetExclude.
	const float excludeDuration = 10f;

	// Set around a HasLineOfSight call in OnDrawGizmosSelected: the test then draws its ray, green
	// when the target is seen, red up to the blocker when not.
	internal bool drawingGizmos = false;

	class Exclusion
	{
		public bool important;
		public float time;
	}
	Dictionary<Transform, Exclusion> excluded = new Dictionary<Transform, Exclusion>();

	#region Exclusion

	public void ExcludeTarget(Transform t)
	{
		ExcludeTarget(t, false);
	}

	/// <summary>
	/// The searches skip t from now on: until ResetExclude when important, for excludeDuration
	/// seconds otherwise. An important exclusion is not weakened by a later ordinary one.
	/// </summary>
	public void ExcludeTarget(Transform t, bool important)
	{
		if (t == null)
			return;
		Exclusion e;
		if (!excluded.TryGetValue(t, out e))
		{
			e = new Exclusion();
			excluded[t] = e;
		}
		e.important = e.important || important;
		e.time = NetworkManager.time;
	}

	public void ResetExclude()
	{
		excluded.Clear();
	}

	bool IsExcluded(Transform t)
	{
		if (t == null || excluded.Count == 0)
			return false;
		Exclusion e;
		if (!excluded.TryGetValue(t, out e))
			return false;
		if (!e.important && NetworkManager.time - e.time > excludeDuration)
		{
			excluded.Remove(t);
			return false;
		}
		return true;
	}

	// A collider is excluded when its own transform, its rigidbody's or its owner unit's is.
	bool IsExcluded(Collider c)
	{
		if (excluded.Count == 0)
			return false;
		if (IsExcluded(c.transform))
			return true;
		if (c.attachedRigidbody && IsExcluded(c.attachedRigidbody.transform))
			return true;
		Stats owner = GetStats(c);
		return owner && IsExcluded(owner.transform);
	}

	#endregion

	#region Helpers

	// The component of the given type on the collider's rigidbody, or on the collider's object or
	// the nearest parent that has one.
	static Component FindOwner(Collider c, System.Type type)
	{
		if (c.attachedRigidbody)
		{
			Component onBody = c.attachedRigidbody.GetComponent(type);
			if (onBody)
				return onBody;
		}
		for (Transform t = c.transform; t != null; t = t.parent)
		{
			Component found = t.GetComponent(type);
			if (found)
				return found;
		}
		return null;
	}

	static Stats GetStats(Collider c)
	{
		return FindOwner(c, typeof(Stats)) as Stats;
	}

	// A solid, enabled collider on an active object whose unit, if any, is alive.
	static bool IsTargetable(Collider c)
	{
		if (!c || c.isTrigger || !c.enabled || !c.gameObject.activeInHierarchy)
			return false;
		Stats owner = GetStats(c);
		if (owner && owner.dead)
			return false;
		return true;
	}

	static float FlatDistance(Vector3 from, Vector3 to)
	{
		Vector3 d = to - from;
		d.y = 0f;
		return d.magnitude;
	}

	// Whether point lies within angle degrees either side of the flat forward of viewer. An angle
	// of 180 or more takes in everything.
	static bool InAngle(Transform viewer, Vector3 point, float angle)
	{
		if (angle >= 180f)
			return true;
		Vector3 dir = point - viewer.position;
		dir.y = 0f;
		if (dir.sqrMagnitude < 0.0001f)
			return true;
		Vector3 forward = viewer.forward;
		forward.y = 0f;
		if (forward.sqrMagnitude < 0.0001f)
			return true;
		// Within the angle when the cosine between the two flat directions is at least its cosine.
		return Vector3.Dot(forward.normalized, dir.normalized) >= Mathf.Cos(angle * Mathf.Deg2Rad) - 0.0001f;
	}

	static bool OnLayer(GameObject go, LayerMask mask)
	{
		return ((1 << go.layer) & mask.value) != 0;
	}

	#endregion

	#region Nearby

	/// <summary>
	/// Every targetable collider on the mask's layers within radius of source, several per unit
	/// when it has several colliders.
	/// </summary>
	public static List<Collider> FindAllNearby(Transform source, LayerMask mask, float radius)
	{
		return FindAllNearby(source.position, mask, radius, null);
	}

	/// <summary>
	/// As the static form, around this unit, without the targets it has excluded.
	/// </summary>
	public List<Collider> FindAllNearby(LayerMask mask, float radius)
	{
		return FindAllNearby(transform.position, mask, radius, this);
	}

	static List<Collider> FindAllNearby(Vector3 center, LayerMask mask, float radius, Controllable searcher)
	{
		List<Collider> result = new List<Collider>();
		Collider[] found = Physics.OverlapSphere(center, radius, mask);
		for (int i = 0; i < found.Length; i++)
		{
			Collider c = found[i];
			if (!IsTargetable(c))
				continue;
			if (searcher != null && searcher.IsExcluded(c))
				continue;
			result.Add(c);
		}
		return result;
	}

	#endregion

	#region Closest target

	public Collider FindClosestTarget(LayerMask mask)
	{
		return FindClosestTarget(mask, unlimitedRange, 0f);
	}

	public Collider FindClosestTarget(LayerMask mask, float range)
	{
		return FindClosestTarget(mask, range, 0f);
	}

	public Collider FindClosestTarget(Transform source, LayerMask mask, float range)
	{
		return Closest(source.position, mask, range, 0f, 180f, null, false, Vector3.zero, 0);
	}

	/// <summary>
	/// The closest target between minRange and range of this unit.
	/// </summary>
	public Collider FindClosestTarget(LayerMask mask, float range, float minRange)
	{
		return Closest(transform.position, mask, range, minRange, 180f, null, false, Vector3.zero, 0);
	}

	/// <summary>
	/// As above, counting only units that have a component of the given type.
	/// </summary>
	public Collider FindClosestTarget(LayerMask mask, float range, float minRange, System.Type type)
	{
		return Closest(transform.position, mask, range, minRange, 180f, type, false, Vector3.zero, 0);
	}

	/// <summary>
	/// The closest target within range of source that lies within angle degrees of this unit's
	/// facing.
	/// </summary>
	public Collider FindClosestTargetInAngle(LayerMask mask, float range, float minRange, float angle, Vector3 source)
	{
		return Closest(source, mask, range, minRange, angle, null, false, Vector3.zero, 0);
	}

	public Collider FindClosestVisibleTarget(LayerMask mask, float range, Vector3 eye, LayerMask losIgnore)
	{
		return FindClosestVisibleTarget(mask, range, 0f, eye, losIgnore);
	}

	/// <summary>
	/// The closest target between minRange and range of the eye that the eye can see: the first
	/// thing on the way to it, not counting the losIgnore layers, is the target or another
	/// target on the mask's layers.
	/// </summary>
	public Collider FindClosestVisibleTarget(LayerMask mask, float range, float minRange, Vector3 eye, LayerMask losIgnore)
	{
		return Closest(eye, mask, range, minRange, 180f, null, true, eye, losIgnore);
	}

	// The search behind the FindClosestTarget forms. Only colliders on a rigidbody count, since a
	// target is the rigidbody's transform.
	Collider Closest(Vector3 source, LayerMask mask, float range, float minRange, float angle, System.Type type, bool needSight, Vector3 eye, LayerMask losIgnore)
	{
		Collider best = null;
		float bestDistance = float.MaxValue;
		Collider[] found = Physics.OverlapSphere(source, range, mask);
		for (int i = 0; i < found.Length; i++)
		{
			Collider c = found[i];
			if (!IsTargetable(c))
				continue;
			Rigidbody body = c.attachedRigidbody;
			if (!body)
				continue;
			if (IsExcluded(c))
				continue;

			Vector3 center = c.bounds.center;
			float distance = FlatDistance(source, center);
			if (distance > range || distance < minRange || distance >= bestDistance)
				continue;
			if (!InAngle(transform, center, angle))
				continue;
			if (type != null && !body.GetComponent(type))
				continue;
			if (needSight && !HasLineOfSight(eye, center - eye, body, range, losIgnore, mask))
				continue;

			best = c;
			bestDistance = distance;
		}
		return best;
	}

	#endregion

	#region Closest unit, plant, seed

	/// <summary>
	/// The closest living unit on the mask's layers between minRange and range of source, within
	/// angle degrees of its facing.
	/// </summary>
	public static Stats FindClosestStatsInAngle(Transform source, LayerMask mask, float range, float minRange, float angle)
	{
		Stats best = null;
		float bestDistance = float.MaxValue;
		Collider[] found = Physics.OverlapSphere(source.position, range, mask);
		for (int i = 0; i < found.Length; i++)
		{
			Collider c = found[i];
			if (!IsTargetable(c))
				continue;
			Stats s = GetStats(c);
			if (!s || !s.enabled)
				continue;

			Vector3 center = c.bounds.center;
			float distance = FlatDistance(source.position, center);
			if (distance > range || distance < minRange || distance >= bestDistance)
				continue;
			if (!InAngle(source, center, angle))
				continue;

			best = s;
			bestDistance = distance;
		}
		return best;
	}

	/// <summary>
	/// The closest living unit on the mask's layers within range that has lost health and can be
	/// healed, not counting this one. Units holding on at 0 health for a last-chance repair count.
	/// </summary>
	public Stats FindClosestTargetWhoNeedsHealing(LayerMask mask, float range)
	{
		Stats best = null;
		float bestDistance = float.MaxValue;
		Collider[] found = Physics.OverlapSphere(transform.position, range, mask);
		for (int i = 0; i < found.Length; i++)
		{
			Collider c = found[i];
			if (!IsTargetable(c))
				continue;
			Stats s = GetStats(c);
			if (!s || s == this || !s.enabled || !s.canHeal)
				continue;
			if (s.health >= s.maxHealth)
				continue;
			if (IsExcluded(s.transform))
				continue;

			// The repair arm measures its reach to the unit's position, so the search does too.
			float distance = (s.transform.position - transform.position).magnitude;
			if (distance > range || distance >= bestDistance)
				continue;

			best = s;
			bestDistance = distance;
		}
		return best;
	}

	/// <summary>
	/// The closest plant on the mask's layers that is neither corrupted nor locked by another
	/// creature.
	/// </summary>
	public PlantSeedMaker FindClosestUncorruptedPlant(LayerMask mask)
	{
		PlantSeedMaker best = null;
		float bestDistance = float.MaxValue;
		Collider[] found = Physics.OverlapSphere(transform.position, unlimitedRange, mask);
		for (int i = 0; i < found.Length; i++)
		{
			Collider c = found[i];
			if (!c || !c.enabled || !c.gameObject.activeInHierarchy)
				continue;
			PlantSeedMaker plant = FindOwner(c, typeof(PlantSeedMaker)) as PlantSeedMaker;
			if (!plant || plant.corrupted || plant.locked || !plant.gameObject.activeInHierarchy)
				continue;
			if (IsExcluded(plant.transform))
				continue;

			float distance = FlatDistance(transform.position, plant.transform.position);
			if (distance >= bestDistance)
				continue;

			best = plant;
			bestDistance = distance;
		}
		return best;
	}

	/// <summary>
	/// The closest pickup on the mask's layers within range of source that nobody is eating
	/// (consuming) and that this unit takes: fruit, seeds and resources as the flags say. Score
	/// pickups are never taken; shuttle components only when collectComponents (enemies carry
	/// them off, friendly units leave them).
	/// </summary>
	public Pickup FindClosestUnlockedSeed(Transform source, LayerMask mask, float range, bool collectFruit, bool collectSeed, bool collectResource, bool collectComponents)
	{
		Pickup best = null;
		float bestDistance = float.MaxValue;
		Collider[] found = Physics.OverlapSphere(source.position, range, mask);
		for (int i = 0; i < found.Length; i++)
		{
			Collider c = found[i];
			if (!c || !c.enabled || !c.gameObject.activeInHierarchy)
				continue;
			Pickup p = FindOwner(c, typeof(Pickup)) as Pickup;
			if (!p || !p.enabled || p.consuming || !p.gameObject.activeInHierarchy)
				continue;
			if (IsExcluded(p.transform))
				continue;

			bool wanted;
			if (p.isSeed)
				wanted = collectSeed;
			else if (p.isResource)
				wanted = collectResource;
			else if (p.isScore)
				wanted = false;
			else if (p.pickupType == Pickup.PickupType.SHUTTLECOMPONENT)
				wanted = collectFruit && collectComponents;
			else
				wanted = collectFruit;
			if (!wanted)
				continue;

			float distance = FlatDistance(source.position, p.transform.position);
			if (distance > range || distance >= bestDistance)
				continue;

			best = p;
			bestDistance = distance;
		}
		return best;
	}

	#endregion

	#region Line of sight

	public bool HasLineOfSight(Vector3 eye, Vector3 direction, Rigidbody target, float range, LayerMask ignore)
	{
		return HasLineOfSight(eye, direction, target, range, ignore, 0);
	}

	/// <summary>
	/// Casts a ray from eye along direction to the aimed point (the callers have checked range
	/// on flat distance, so the ray goes there whatever its length in 3-D). Things on the ignore
	/// layers, triggers and this unit's own colliders block nothing. The target is seen unless
	/// something else stands before the aimed point; the target's rigidbody, and anything on the
	/// passThrough layers (the weapon hurts that anyway), do not count as standing in the way.
	/// </summary>
	public bool HasLineOfSight(Vector3 eye, Vector3 direction, Rigidbody target, float range, LayerMask ignore, LayerMask passThrough)
	{
		float aimed = direction.magnitude;
		if (aimed < 0.0001f)
			return true;
		Vector3 dir = direction / aimed;
		float length = aimed + 0.1f;
		int blockers = ~ignore.value;

		Vector3 from = eye;
		float left = length;
		bool seen = true;
		Vector3 end = eye + dir * aimed;

		for (int step = 0; step < 8; step++)
		{
			RaycastHit hit;
			if (!Physics.Raycast(from, dir, out hit, left, blockers))
				break;

			Collider c = hit.collider;
			if (c == null)
				break;

			// Step on past triggers and this unit's own colliders.
			if (c.isTrigger || GetStats(c) == this)
			{
				float advance = hit.distance + 0.01f;
				from += dir * advance;
				left -= advance;
				if (left <= 0f)
					break;
				continue;
			}

			end = hit.point;
			if (target != null && c.attachedRigidbody == target)
				seen = true;
			else if (OnLayer(c.gameObject, passThrough))
				seen = true;
			else
				seen = (hit.point - eye).magnitude >= aimed - 0.05f;
			break;
		}

		if (drawingGizmos)
		{
			Gizmos.color = seen ? Color.green : Color.red;
			Gizmos.DrawLine(eye, end);
		}

		return seen;
	}

	#endregion
}
