// Stand-in for UnityEngine.AudioListener (Unity 4): the global listener volume and pause flag (nothing is heard).
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}
}
