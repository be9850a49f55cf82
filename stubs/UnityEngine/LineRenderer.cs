// Stand-in for UnityEngine.LineRenderer (Unity 4): a Renderer that keeps its points, widths and colours; nothing is drawn.
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		/// <summary>
		/// These are held for internal readers only; Unity 4's LineRenderer has setters for them
		/// but no getters.
		/// </summary>
		internal Vector3[] positions = new Vector3[0];
		internal float startWidth = 1f, endWidth = 1f;
		internal Color startColor = Color.white, endColor = Color.white;

		public void SetVertexCount(int count)
		{
			if (count < 0) count = 0;
			Vector3[] resized = new Vector3[count];
			System.Array.Copy(positions, resized, System.Math.Min(count, positions.Length));
			positions = resized;
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds: " + index);
				return;
			}
			positions[index] = position;
		}

		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}
}
