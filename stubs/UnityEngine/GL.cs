// Stand-in for UnityEngine.GL (Unity 4): low-level immediate drawing; nothing is drawn, the current colour,
// matrix-stack depth and the vertices of the open primitive are held.
namespace UnityEngine
{
	public sealed class GL
	{
		public const int QUADS = 7;
		internal static UnityEngine.Color color = UnityEngine.Color.white;
		internal static int matrixDepth;
		internal static int mode = -1;
		internal static int vertexCount;

		public static void PushMatrix() { matrixDepth++; }

		public static void PopMatrix()
		{
			if (matrixDepth > 0) matrixDepth--;
			else Debug.LogError("GL.PopMatrix: matrix stack empty");
		}

		public static void LoadOrtho() { }

		public static void Begin(int mode)
		{
			GL.mode = mode;
			vertexCount = 0;
		}

		public static void End() { mode = -1; }

		public static void Color(Color c) { color = c; }

		public static void Vertex3(float x, float y, float z) { if (mode >= 0) vertexCount++; }
	}
}
