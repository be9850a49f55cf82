// Stand-in for UnityEngine.RenderSettings (Unity 4): the scene's fog and ambient light, held as values.
namespace UnityEngine
{
	public sealed class RenderSettings
	{
		public static bool fog;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}
