// Stand-in for UnityEngine.Collider (Unity 4): a component with a world-space bounding box that the physics
// queries and the trigger/collision step use; the kinds (box, sphere, character controller) give the shape.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		/// <summary>World-space axis-aligned box around the collider; a bare Collider is a point at its transform.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		/// <summary>The Rigidbody on this GameObject or the nearest parent that has one.</summary>
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb) return rb;
				}
				return null;
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}

		// Absolute value of the world scale, the factor the shapes are sized by.
		internal Vector3 AbsScale()
		{
			Vector3 s = transform.lossyScale;
			return new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z));
		}
	}
}
