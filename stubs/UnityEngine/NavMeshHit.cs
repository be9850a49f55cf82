// Stand-in for UnityEngine.NavMeshHit (Unity 4): the result of a nav mesh sample (point, surface normal, and the
// mask bit of the nav mesh layer there).
namespace UnityEngine
{
	public struct NavMeshHit
	{
		public Vector3 position;
		public Vector3 normal;
		public int mask;
	}
}
