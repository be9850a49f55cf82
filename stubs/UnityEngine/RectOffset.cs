// Stand-in for UnityEngine.RectOffset (Unity 4): the four edge sizes of a GUIStyle's border.
namespace UnityEngine
{
	public class RectOffset
	{
		public int left, right, top, bottom;

		internal RectOffset Copy()
		{
			RectOffset c = new RectOffset();
			c.left = left;
			c.right = right;
			c.top = top;
			c.bottom = bottom;
			return c;
		}
	}
}
