// Stand-in for UnityEngine.Cursor (Unity 4): remembers the cursor image that was set; nothing is shown.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto = 0
	}

	public sealed class Cursor
	{
		internal static Texture2D texture;
		internal static Vector2 hotspot;
		internal static CursorMode mode;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
			mode = cursorMode;
		}
	}
}
