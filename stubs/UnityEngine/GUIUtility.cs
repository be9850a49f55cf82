// Stand-in for UnityEngine.GUIUtility (Unity 4): GUI helpers. RotateAroundPivot and ScaleAroundPivot change
// GUI.matrix with the real matrix math (about the pivot, applied before the matrix already in use).
namespace UnityEngine
{
	public class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
			Matrix4x4 m = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one);
			GUI.matrix = m * GUI.matrix;
		}

		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
		{
			Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
			Matrix4x4 m = Matrix4x4.TRS(p, Quaternion.identity, new Vector3(scale.x, scale.y, 1f)) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one);
			GUI.matrix = m * GUI.matrix;
		}
	}
}
