// Stand-in for UnityEngine.Rigidbody (Unity 4) and ForceMode: a body that the physics step moves by its
// velocity, gravity and the forces added to it; it comes to rest on the tops of other solid colliders (and the
// flat world's floor) and falls asleep once it stays still.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2 }

	public class Rigidbody : Component
	{
		Vector3 linearVelocity;
		Vector3 spin;
		bool kinematic;
		bool sleeping;
		float stillTime;
		Vector3 pendingForce;
		Vector3 pendingTorque;

		public bool useGravity = true;
		public bool freezeRotation;
		public bool detectCollisions = true;
		public Vector3 centerOfMass = Vector3.zero;

		// Not set by the game's scripts; the engine's defaults.
		internal float mass = 1f;
		internal float drag = 0f;
		internal float angularDrag = 0.05f;

		const float SleepVelocity = 0.14f;
		const float SleepAngularVelocity = 0.14f;
		const float SleepDelay = 0.2f;
		const float Friction = 0.6f;

		public Vector3 velocity
		{
			get { return linearVelocity; }
			set { linearVelocity = value; WakeUp(); }
		}

		public Vector3 angularVelocity
		{
			get { return spin; }
			set { spin = value; WakeUp(); }
		}

		public bool isKinematic
		{
			get { return kinematic; }
			set { kinematic = value; WakeUp(); }
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public bool IsSleeping() { return sleeping; }

		void WakeUp()
		{
			sleeping = false;
			stillTime = 0f;
		}

		Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			WakeUp();
			switch (mode)
			{
				case ForceMode.Force: pendingForce += force; break;
				case ForceMode.Impulse: linearVelocity += force / mass; break;
				case ForceMode.VelocityChange: linearVelocity += force; break;
			}
		}

		public void AddTorque(Vector3 torque)
		{
			WakeUp();
			pendingTorque += torque;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			// Unit inertia: the torque arm turns the body as it pushes it.
			Vector3 torque = Vector3.Cross(position - worldCenterOfMass, force);
			switch (mode)
			{
				case ForceMode.Force: pendingTorque += torque; break;
				case ForceMode.Impulse: spin += torque / mass; break;
				case ForceMode.VelocityChange: spin += torque; break;
			}
		}

		/// <summary>A push away from explosionPosition that falls off linearly to nothing at explosionRadius.</summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 target = worldCenterOfMass;
			Bounds b;
			if (SolidBounds(out b)) target = b.ClosestPoint(explosionPosition);
			Vector3 away = target - explosionPosition;
			float dist = away.magnitude;
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			Vector3 dir = dist > 1e-6f ? away / dist : Vector3.up;
			AddForceAtPosition(dir * (explosionForce * scale), target);
		}

		/// <summary>Union of the bounds of the enabled, non-trigger colliders that belong to this body.</summary>
		bool SolidBounds(out Bounds b)
		{
			b = new Bounds();
			bool any = false;
			foreach (Collider c in GetComponentsInChildren<Collider>())
			{
				if (!c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy) continue;
				if (!ReferenceEquals(c.attachedRigidbody, this)) continue;
				if (!any) b = c.bounds; else b.Encapsulate(c.bounds);
				any = true;
			}
			return any;
		}

		/// <summary>One physics step: integrate forces and gravity, move, rest on what is below, maybe sleep.</summary>
		internal void Simulate(float dt, System.Collections.Generic.List<Collider> solids)
		{
			if (kinematic || sleeping)
			{
				pendingForce = Vector3.zero;
				pendingTorque = Vector3.zero;
				return;
			}
			Transform t = transform;

			Vector3 accel = pendingForce / mass;
			if (useGravity) accel += Physics.gravity;
			linearVelocity += accel * dt;
			spin += pendingTorque / mass * dt;
			pendingForce = Vector3.zero;
			pendingTorque = Vector3.zero;
			if (drag > 0f) linearVelocity *= 1f / (1f + drag * dt);
			if (angularDrag > 0f) spin *= 1f / (1f + angularDrag * dt);
			if (freezeRotation) spin = Vector3.zero;

			Bounds before;
			bool hasShape = SolidBounds(out before);
			float bottomBefore = hasShape ? before.min.y : t.position.y;

			t.position = t.position + linearVelocity * dt;
			float turn = spin.magnitude;
			if (turn > 1e-6f) t.rotation = Quaternion.AngleAxis(turn * dt * Mathf.Rad2Deg, spin / turn) * t.rotation;

			bool grounded = false;
			if (detectCollisions) grounded = Resolve(t, hasShape, bottomBefore, solids);

			if (grounded)
			{
				// Sliding friction on what it rests on.
				Vector3 flat = new Vector3(linearVelocity.x, 0f, linearVelocity.z);
				flat = Vector3.MoveTowards(flat, Vector3.zero, Friction * System.Math.Abs(Physics.gravity.y) * dt);
				linearVelocity = new Vector3(flat.x, linearVelocity.y, flat.z);
				spin = Vector3.MoveTowards(spin, Vector3.zero, Friction * System.Math.Abs(Physics.gravity.y) * dt);
			}

			if (linearVelocity.magnitude < SleepVelocity && spin.magnitude < SleepAngularVelocity)
			{
				stillTime += dt;
				if (stillTime >= SleepDelay)
				{
					sleeping = true;
					linearVelocity = Vector3.zero;
					spin = Vector3.zero;
				}
			}
			else stillTime = 0f;
		}

		/// <summary>Pushes the body out of the solid colliders it ended up in (along the shallowest axis) and
		/// stops its motion into them; true when it is resting on something below.</summary>
		bool Resolve(Transform t, bool hasShape, float bottomBefore, System.Collections.Generic.List<Collider> solids)
		{
			bool grounded = false;
			if (hasShape)
			{
				Bounds mine;
				SolidBounds(out mine);
				foreach (Collider o in solids)
				{
					if (!o || ReferenceEquals(o.attachedRigidbody, this)) continue;
					Bounds ob = o.bounds;
					Vector3 pen = Physics.Penetration(mine, ob);
					if (pen.x <= 0f || pen.y <= 0f || pen.z <= 0f) continue;
					int axis = 0;
					if (pen.y <= pen[axis]) axis = 1;
					if (pen.z < pen[axis]) axis = 2;
					float dir = mine.center[axis] < ob.center[axis] ? -1f : 1f;
					Vector3 push = Vector3.zero;
					push[axis] = dir * pen[axis];
					t.position = t.position + push;
					mine.center = mine.center + push;
					if (linearVelocity[axis] * dir < 0f)
					{
						Vector3 v = linearVelocity;
						v[axis] = 0f;
						linearVelocity = v;
					}
					if (axis == 1 && dir > 0f) grounded = true;
				}
				if (Physics.hasGround && mine.min.y < Physics.groundHeight && bottomBefore >= Physics.groundHeight - 1e-3f)
				{
					t.position = t.position + new Vector3(0f, Physics.groundHeight - mine.min.y, 0f);
					grounded = true;
				}
			}
			else if (Physics.hasGround && t.position.y < Physics.groundHeight && bottomBefore >= Physics.groundHeight - 1e-3f)
			{
				Vector3 p = t.position;
				p.y = Physics.groundHeight;
				t.position = p;
				grounded = true;
			}
			if (grounded && linearVelocity.y < 0f) linearVelocity = new Vector3(linearVelocity.x, 0f, linearVelocity.z);
			return grounded;
		}
	}
}
