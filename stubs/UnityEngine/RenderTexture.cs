// Stand-in for UnityEngine.RenderTexture (Unity 4): a texture a camera renders into. Nothing is drawn: a camera's
// Render clears it to the camera's background colour, and Texture2D.ReadPixels copies from the active one.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		internal int depth;
		internal Color[] pixels;

		public static RenderTexture active;

		internal RenderTexture(int width, int height, int depth)
		{
			texWidth = width;
			texHeight = height;
			this.depth = depth;
			pixels = new Color[width * height];
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return new RenderTexture(width, height, depthBuffer);
		}

		public void DiscardContents() { pixels = new Color[texWidth * texHeight]; }

		internal void Clear(Color c)
		{
			for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
		}

		internal Color PixelAt(int x, int y)
		{
			if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return new Color(0f, 0f, 0f, 1f);
			return pixels[y * texWidth + x];
		}
	}
}
