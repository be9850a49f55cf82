// Stand-in for UnityEngine.NavMeshAgent (Unity 4) with ObstacleAvoidanceType and NavMeshPathStatus: the flat
// world is the nav mesh, so a path is the straight line to the destination; the physics step accelerates the
// agent along it at speed, turns it toward where it travels, and stops it within stoppingDistance.
namespace UnityEngine
{
	public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, HighQualityObstacleAvoidance = 4 }

	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1 }

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public float angularSpeed = 120f;
		public float stoppingDistance = 0f;
		public float radius = 0.5f;
		public int avoidancePriority = 50;
		public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public bool updatePosition = true;
		public bool updateRotation = true;
		public int walkableMask = -1;

		// Not set by the game's scripts; the engine's defaults.
		internal float acceleration = 8f;
		internal bool autoBraking = true;

		bool hasPath;
		Vector3 target;
		bool stopped;
		bool updatesStopped;
		Vector3 currentVelocity;
		// Where the simulation has the agent when it does not drive the transform (updatePosition false).
		bool simPlaced;
		Vector3 simPosition;

		Vector3 AgentPosition
		{
			get { return updatePosition || !simPlaced ? transform.position : simPosition; }
		}

		/// <summary>Setting it plans the straight path there at once (so pathPending is never true).</summary>
		public Vector3 destination
		{
			get { return hasPath ? target : AgentPosition; }
			set { target = value; hasPath = true; }
		}

		public Vector3 velocity
		{
			get { return currentVelocity; }
			set { currentVelocity = value; }
		}

		public bool pathPending { get { return false; } }

		// Every point of the flat world is reachable.
		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

		/// <summary>The destination on the agent's ground plane (its height).</summary>
		public Vector3 pathEndPosition
		{
			get { return hasPath ? new Vector3(target.x, AgentPosition.y, target.z) : AgentPosition; }
		}

		public float remainingDistance
		{
			get
			{
				if (!hasPath) return 0f;
				Vector3 d = pathEndPosition - AgentPosition;
				d.y = 0f;
				return d.magnitude;
			}
		}

		public NavMeshPath path
		{
			get
			{
				NavMeshPath p = new NavMeshPath();
				p.corners = hasPath ? new Vector3[] { AgentPosition, pathEndPosition } : new Vector3[0];
				return p;
			}
		}

		public void Stop() { stopped = true; }

		/// <summary>Stop(true) also halts the agent at once and stops it updating the transform.</summary>
		public void Stop(bool stopUpdates)
		{
			stopped = true;
			if (stopUpdates)
			{
				updatesStopped = true;
				currentVelocity = Vector3.zero;
			}
		}

		public void Resume()
		{
			stopped = false;
			updatesStopped = false;
		}

		public void ResetPath() { hasPath = false; }

		/// <summary>Moves the agent by offset over the ground, leaving its path as it is.</summary>
		public void Move(Vector3 offset)
		{
			offset.y = 0f;
			Place(AgentPosition + offset);
		}

		/// <summary>Samples the path from the agent up to maxDistance; the whole flat world is the Default area
		/// (mask bit 0). True when the sample ended before maxDistance (end of path, or an area not passable).</summary>
		public bool SamplePathPosition(int passableMask, float maxDistance, out NavMeshHit hit)
		{
			Vector3 from = AgentPosition;
			hit = new NavMeshHit();
			hit.normal = Vector3.up;
			hit.mask = 1 << NavMesh.DefaultLayer;
			if ((passableMask & hit.mask) == 0)
			{
				hit.position = from;
				return true;
			}
			Vector3 to = pathEndPosition - from;
			float length = to.magnitude;
			float along = System.Math.Min(System.Math.Max(maxDistance, 0f), length);
			hit.position = length > 1e-6f ? from + to * (along / length) : from;
			return along < maxDistance;
		}

		void Place(Vector3 p)
		{
			simPosition = p;
			simPlaced = true;
			if (updatePosition) transform.position = p;
		}

		/// <summary>One physics step of the agent.</summary>
		internal void Simulate(float dt)
		{
			if (updatesStopped) return;
			Vector3 pos = AgentPosition;

			Vector3 desired = Vector3.zero;
			float left = 0f;
			Vector3 toward = Vector3.zero;
			if (hasPath && !stopped)
			{
				Vector3 to = target - pos;
				to.y = 0f;
				float dist = to.magnitude;
				left = dist - stoppingDistance;
				if (left > 1e-4f)
				{
					toward = to / dist;
					float sp = speed;
					if (autoBraking) sp = System.Math.Min(sp, (float)System.Math.Sqrt(2f * acceleration * left));
					desired = toward * sp;
				}
			}

			Vector3 v = currentVelocity;
			v.y = 0f;
			v = Vector3.MoveTowards(v, desired, acceleration * dt);
			Vector3 step = v * dt;
			if (desired != Vector3.zero && Vector3.Dot(step, toward) >= left)
			{
				// Arrives this step: end exactly at the stopping point.
				step = toward * left;
				v = Vector3.zero;
			}
			currentVelocity = v;
			if (step.sqrMagnitude > 0f) Place(pos + step);
			else if (!simPlaced) { simPosition = pos; simPlaced = true; }

			if (updateRotation)
			{
				Vector3 face = v.sqrMagnitude > 1e-6f ? v : step;
				if (face.sqrMagnitude > 1e-8f)
				{
					Transform t = transform;
					Quaternion goal = Quaternion.LookRotation(face);
					float angle = Quaternion.Angle(t.rotation, goal);
					float most = angularSpeed * dt;
					t.rotation = angle <= most || angle < 1e-3f ? goal : Quaternion.Lerp(t.rotation, goal, most / angle);
				}
			}
		}
	}
}
