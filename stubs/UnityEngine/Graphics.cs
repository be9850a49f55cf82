// Stand-in for UnityEngine.Graphics (Unity 4): immediate drawing; nothing is drawn.
namespace UnityEngine
{
	public sealed class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
	}
}
