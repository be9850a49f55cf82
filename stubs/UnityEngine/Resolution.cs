// Stand-in for UnityEngine.Resolution (Unity 4): a screen mode (width, height, refresh rate).
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		internal Resolution(int width, int height, int refreshRate)
		{
			this.width = width;
			this.height = height;
			this.refreshRate = refreshRate;
		}
	}
}
