// Stand-in for UnityEngine.SphereCollider (Unity 4): a sphere of radius around the transform, scaled by the
// largest axis of the world scale; its bounds are the cube around it.
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = AbsScale();
				float r = radius * System.Math.Max(s.x, System.Math.Max(s.y, s.z));
				return new Bounds(transform.position, Vector3.one * (2f * r));
			}
		}
	}
}
