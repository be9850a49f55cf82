// Stand-in for UnityEngine.Screen (Unity 4): the window's size and mode, held as values (1280x720 windowed by
// default; the start or a test may set them). SetResolution changes them at once.
namespace UnityEngine
{
	public sealed class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool fullScreen { get; set; }
		public static float dpi { get; set; } = 96f;
		public static bool showCursor { get; set; } = true;
		public static bool lockCursor { get; set; }
		static int refreshRate = 60;

		// The modes the display offers, smallest first.
		public static Resolution[] resolutions { get; set; } =
		{
			new Resolution(800, 600, 60),
			new Resolution(1024, 768, 60),
			new Resolution(1280, 720, 60),
			new Resolution(1366, 768, 60),
			new Resolution(1600, 900, 60),
			new Resolution(1920, 1080, 60)
		};

		public static Resolution currentResolution { get { return new Resolution(width, height, refreshRate); } }

		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
			refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : 60;
		}
	}
}
