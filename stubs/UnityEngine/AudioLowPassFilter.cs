// Stand-in for UnityEngine.AudioLowPassFilter (Unity 4): holds its cutoff frequency; nothing is filtered.
namespace UnityEngine
{
	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}
}
