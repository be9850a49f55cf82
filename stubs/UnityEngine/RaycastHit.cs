// Stand-in for UnityEngine.RaycastHit (Unity 4): what Physics.Raycast reports about the nearest collider hit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;

		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}
}
