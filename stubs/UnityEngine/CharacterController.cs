// Stand-in for UnityEngine.CharacterController (Unity 4) and CollisionFlags: an upright capsule collider that
// Move() slides through the world, stopping at other solid colliders' bounds (stepping onto low ones) and at the
// flat world's floor, reporting which sides it touched.
using System.Collections.Generic;

namespace UnityEngine
{
	[System.Flags]
	public enum CollisionFlags { None = 0, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }

	public class CharacterController : Collider
	{
		// The capsule; not set by the game's scripts. The pivot is at the feet (center one unit up).
		internal Vector3 center = new Vector3(0f, 1f, 0f);
		internal float radius = 0.5f;
		internal float height = 2f;
		internal float stepOffset = 0.3f;
		internal float skinWidth = 0.08f;

		Vector3 lastVelocity;

		const float Epsilon = 1e-4f;

		/// <summary>The velocity of the last Move (its displacement over that frame's deltaTime).</summary>
		public Vector3 velocity { get { return lastVelocity; } }

		public override Bounds bounds
		{
			get { return BoundsAt(transform.position); }
		}

		Bounds BoundsAt(Vector3 pos)
		{
			Vector3 s = AbsScale();
			float r = radius * System.Math.Max(s.x, s.z);
			float half = System.Math.Max(height * s.y * 0.5f, r);
			Vector3 c = pos + new Vector3(center.x * s.x, center.y * s.y, center.z * s.z);
			return new Bounds(c, new Vector3(r * 2f, half * 2f, r * 2f));
		}

		/// <summary>Moves by motion, one axis at a time (vertical first), and returns what it ran into.</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			Transform t = transform;
			Vector3 start = t.position;
			Vector3 pos = start;
			CollisionFlags flags = CollisionFlags.None;
			List<Collider> hits = new List<Collider>();

			List<Collider> others = new List<Collider>();
			foreach (Collider c in Physics.SolidColliders())
				if (!ReferenceEquals(c, this) && !c.transform.IsChildOf(t)) others.Add(c);

			// Vertical.
			float bottomBefore = BoundsAt(pos).min.y;
			pos.y += motion.y;
			if (motion.y != 0f)
			{
				foreach (Collider o in others)
				{
					Bounds ob = o.bounds, mine = BoundsAt(pos);
					if (!Overlaps(mine, ob)) continue;
					if (motion.y < 0f)
					{
						pos.y += ob.max.y - mine.min.y;
						flags |= CollisionFlags.CollidedBelow;
					}
					else
					{
						pos.y -= mine.max.y - ob.min.y;
						flags |= CollisionFlags.CollidedAbove;
					}
					if (!hits.Contains(o)) hits.Add(o);
				}
				if (motion.y < 0f && Physics.hasGround)
				{
					float bottom = BoundsAt(pos).min.y;
					if (bottom < Physics.groundHeight && bottomBefore >= Physics.groundHeight - Epsilon)
					{
						pos.y += Physics.groundHeight - bottom;
						flags |= CollisionFlags.CollidedBelow;
					}
				}
			}

			// Horizontal, x then z.
			for (int axis = 0; axis < 3; axis += 2)
			{
				if (motion[axis] == 0f) continue;
				pos[axis] += motion[axis];
				foreach (Collider o in others)
				{
					Bounds ob = o.bounds, mine = BoundsAt(pos);
					if (!Overlaps(mine, ob)) continue;
					float rise = ob.max.y - mine.min.y;
					if (rise <= stepOffset && !Blocked(pos + new Vector3(0f, rise, 0f), others))
					{
						pos.y += rise;
						continue;
					}
					if (motion[axis] > 0f) pos[axis] -= mine.max[axis] - ob.min[axis];
					else pos[axis] += ob.max[axis] - mine.min[axis];
					flags |= CollisionFlags.CollidedSides;
					if (!hits.Contains(o)) hits.Add(o);
				}
			}

			// Standing on something (within the skin) counts as touching below when not moving up.
			if (motion.y <= 0f && (flags & CollisionFlags.CollidedBelow) == 0 && Supported(pos, others))
				flags |= CollisionFlags.CollidedBelow;

			t.position = pos;
			float dt = Time.deltaTime;
			lastVelocity = dt > 0f ? (pos - start) / dt : Vector3.zero;

			if (hits.Count > 0)
			{
				Vector3 dir = motion.normalized;
				foreach (Collider o in hits)
					if (gameObject.activeInHierarchy)
						gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit(dir), SendMessageOptions.DontRequireReceiver);
			}
			return flags;
		}

		static bool Overlaps(Bounds a, Bounds b)
		{
			Vector3 pen = Physics.Penetration(a, b);
			return pen.x > Epsilon && pen.y > Epsilon && pen.z > Epsilon;
		}

		bool Blocked(Vector3 pos, List<Collider> others)
		{
			Bounds mine = BoundsAt(pos);
			foreach (Collider o in others)
				if (Overlaps(mine, o.bounds)) return true;
			return false;
		}

		bool Supported(Vector3 pos, List<Collider> others)
		{
			Bounds mine = BoundsAt(pos);
			float bottom = mine.min.y;
			if (Physics.hasGround && System.Math.Abs(bottom - Physics.groundHeight) <= skinWidth) return true;
			foreach (Collider o in others)
			{
				Bounds ob = o.bounds;
				if (System.Math.Abs(ob.max.y - bottom) > skinWidth) continue;
				if (mine.min.x < ob.max.x && mine.max.x > ob.min.x && mine.min.z < ob.max.z && mine.max.z > ob.min.z) return true;
			}
			return false;
		}
	}
}
