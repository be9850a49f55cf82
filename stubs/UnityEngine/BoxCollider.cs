// Stand-in for UnityEngine.BoxCollider (Unity 4): a box of size around center in the transform's local space;
// its bounds are the axis-aligned box around the rotated, scaled box.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 s = transform.lossyScale;
				Vector3 half = new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) * 0.5f;
				Quaternion r = t.rotation;
				Vector3 ax = r * new Vector3(half.x, 0f, 0f);
				Vector3 ay = r * new Vector3(0f, half.y, 0f);
				Vector3 az = r * new Vector3(0f, 0f, half.z);
				Vector3 ext = new Vector3(
					System.Math.Abs(ax.x) + System.Math.Abs(ay.x) + System.Math.Abs(az.x),
					System.Math.Abs(ax.y) + System.Math.Abs(ay.y) + System.Math.Abs(az.y),
					System.Math.Abs(ax.z) + System.Math.Abs(ay.z) + System.Math.Abs(az.z));
				return new Bounds(t.TransformPoint(center), ext * 2f);
			}
		}
	}
}
