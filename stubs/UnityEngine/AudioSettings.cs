// Stand-in for UnityEngine.AudioSettings (Unity 4): the audio clock, which here is the game clock (Time.time).
namespace UnityEngine
{
	public sealed class AudioSettings
	{
		public static double dspTime { get { return Time.time; } }
	}
}
