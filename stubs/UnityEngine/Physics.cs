// Stand-in for UnityEngine.Physics (Unity 4): Raycast and OverlapSphere against the colliders' world-space bounds,
// gravity, and the engine's physics step (rigidbodies, nav mesh agents, trigger and collision messages).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// The flat world's floor: character controllers and falling rigidbodies that start above it stop on it.
		// The start or a test may move it or turn it off.
		internal static bool hasGround = true;
		internal static float groundHeight = 0f;

		// Everything but layer 2 ("Ignore Raycast"), the engine's default for ray queries.
		const int DefaultRaycastLayers = ~(1 << 2);
		const int AllLayers = -1;

		// ---------------------------------------------------------------- queries

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			float len = direction.magnitude;
			if (len < 1e-12f || float.IsNaN(len)) return false;
			Vector3 dir = direction / len;
			bool found = false;
			float best = distance;
			foreach (Collider c in ActiveColliders())
			{
				if (!InMask(c, layerMask)) continue;
				Bounds b = c.bounds;
				float t;
				Vector3 n;
				if (!RayBox(origin, dir, b.min, b.max, out t, out n)) continue;
				if (t > best || (found && t == best)) continue;
				found = true;
				best = t;
				hitInfo.point = origin + dir * t;
				hitInfo.normal = n;
				hitInfo.distance = t;
				hitInfo.collider = c;
			}
			return found;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		/// <summary>Colliders whose bounds touch the sphere (triggers included, as in Unity 4).</summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> found = new List<Collider>();
			float r2 = radius * radius;
			foreach (Collider c in ActiveColliders())
			{
				if (!InMask(c, layerMask)) continue;
				if (c.bounds.SqrDistance(position) <= r2) found.Add(c);
			}
			return found.ToArray();
		}

		// ---------------------------------------------------------------- helpers

		static bool InMask(Collider c, int mask)
		{
			return ((1 << c.gameObject.layer) & mask) != 0;
		}

		/// <summary>Enabled colliders of active GameObjects.</summary>
		internal static List<Collider> ActiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (c.enabled) list.Add(c);
			}
			return list;
		}

		/// <summary>Non-trigger colliders that take part in contacts (their rigidbody, if any, detects collisions).</summary>
		internal static List<Collider> SolidColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in ActiveColliders())
			{
				if (c.isTrigger) continue;
				Rigidbody rb = c.attachedRigidbody;
				if (rb != null && !rb.detectCollisions) continue;
				list.Add(c);
			}
			return list;
		}

		/// <summary>Slab test of a ray against a box. Misses when the ray starts inside the box, as the engine's
		/// raycasts do; gives the entry distance and the normal of the face entered.</summary>
		internal static bool RayBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				float oi = o[i], di = d[i], li = lo[i], hi_ = hi[i];
				if (System.Math.Abs(di) < 1e-12f)
				{
					if (oi < li || oi > hi_) return false;
					continue;
				}
				float t1 = (li - oi) / di, t2 = (hi_ - oi) / di, s = -1f;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (axis < 0 || tmin < 0f) return false;
			t = tmin;
			normal[axis] = sign;
			return true;
		}

		/// <summary>How far two boxes overlap along each axis (all positive when they truly overlap).</summary>
		internal static Vector3 Penetration(Bounds a, Bounds b)
		{
			Vector3 a0 = a.min, a1 = a.max, b0 = b.min, b1 = b.max;
			return new Vector3(System.Math.Min(a1.x - b0.x, b1.x - a0.x), System.Math.Min(a1.y - b0.y, b1.y - a0.y), System.Math.Min(a1.z - b0.z, b1.z - a0.z));
		}

		// ---------------------------------------------------------------- the step

		struct Pair
		{
			public Collider a, b;
			public bool trigger;
		}

		sealed class PairComparer : IEqualityComparer<Pair>
		{
			public bool Equals(Pair p, Pair q)
			{
				if (p.trigger != q.trigger) return false;
				return (ReferenceEquals(p.a, q.a) && ReferenceEquals(p.b, q.b)) || (ReferenceEquals(p.a, q.b) && ReferenceEquals(p.b, q.a));
			}

			public int GetHashCode(Pair p)
			{
				return RuntimeHelpers.GetHashCode(p.a) ^ RuntimeHelpers.GetHashCode(p.b);
			}
		}

		static HashSet<Pair> lastPairs = new HashSet<Pair>(new PairComparer());

		// Contacts closer than this count as touching, so a body resting on the ground stays in contact.
		const float ContactOffset = 0.01f;

		/// <summary>Called by the frame loop once a frame after FixedUpdate.</summary>
		internal static void Step(float dt)
		{
			if (dt <= 0f) return;

			Object[] bodies = Object.FindObjectsOfType(typeof(Rigidbody));
			if (bodies.Length > 0)
			{
				List<Collider> solids = SolidColliders();
				foreach (Object o in bodies)
				{
					Rigidbody rb = (Rigidbody)o;
					if (rb) rb.Simulate(dt, solids);
				}
			}

			foreach (Object o in Object.FindObjectsOfType(typeof(NavMeshAgent)))
			{
				NavMeshAgent agent = (NavMeshAgent)o;
				if (agent && agent.enabled) agent.Simulate(dt);
			}

			SendContacts();
		}

		/// <summary>Forgets the contacts of the last frame (a fresh start for the start or a test).</summary>
		internal static void Reset()
		{
			lastPairs.Clear();
		}

		struct Entry
		{
			public Collider c;
			public Bounds b;
			public Rigidbody rb;
			public bool body; // has a rigidbody or is a character controller
		}

		static void SendContacts()
		{
			List<Entry> entries = new List<Entry>();
			foreach (Collider c in ActiveColliders())
			{
				Entry e = new Entry();
				e.c = c;
				e.rb = c.attachedRigidbody;
				if (e.rb != null && !e.rb.detectCollisions) continue;
				e.b = c.bounds;
				e.body = e.rb != null || c is CharacterController;
				entries.Add(e);
			}
			entries.Sort((p, q) => p.b.min.x.CompareTo(q.b.min.x));

			HashSet<Pair> now = new HashSet<Pair>(new PairComparer());
			List<Pair> order = new List<Pair>();
			for (int i = 0; i < entries.Count; i++)
			{
				Entry a = entries[i];
				float maxX = a.b.max.x + ContactOffset;
				for (int j = i + 1; j < entries.Count && entries[j].b.min.x <= maxX; j++)
				{
					Entry b = entries[j];
					if (a.rb != null && ReferenceEquals(a.rb, b.rb)) continue;
					Vector3 pen = Penetration(a.b, b.b);
					if (pen.x < -ContactOffset || pen.y < -ContactOffset || pen.z < -ContactOffset) continue;
					Pair p = new Pair();
					p.a = a.c;
					p.b = b.c;
					if (a.c.isTrigger || b.c.isTrigger)
					{
						if (!a.body && !b.body) continue;
						p.trigger = true;
					}
					else
					{
						bool dynA = a.rb != null && !a.rb.isKinematic, dynB = b.rb != null && !b.rb.isKinematic;
						if (!dynA && !dynB) continue;
					}
					if (now.Add(p)) order.Add(p);
				}
			}

			List<Pair> exits = new List<Pair>();
			foreach (Pair p in lastPairs)
				if (!now.Contains(p) && StillThere(p.a) && StillThere(p.b)) exits.Add(p);

			HashSet<Pair> before = lastPairs;
			lastPairs = now;

			foreach (Pair p in order)
				Deliver(p, before.Contains(p) ? "Stay" : "Enter");
			foreach (Pair p in exits)
				Deliver(p, "Exit");
		}

		static bool StillThere(Collider c)
		{
			return c && c.enabled && c.gameObject.activeInHierarchy;
		}

		static void Deliver(Pair p, string phase)
		{
			if (p.trigger)
			{
				string message = "OnTrigger" + phase;
				SendTo(p.a, message, p.b);
				SendTo(p.b, message, p.a);
			}
			else
			{
				string message = "OnCollision" + phase;
				SendTo(p.a, message, new Collision(p.b));
				SendTo(p.b, message, new Collision(p.a));
			}
		}

		/// <summary>Sends to the collider's GameObject and to its rigidbody's GameObject when that is another one.</summary>
		static void SendTo(Collider c, string message, object arg)
		{
			if (!c) return;
			GameObject go = c.gameObject;
			Rigidbody rb = c.attachedRigidbody;
			if (go && go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rb && rb.gameObject != go && rb.gameObject.activeInHierarchy)
				rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
