// Stand-in for UnityEngine.AudioClip (Unity 4): a sound asset reduced to its name and length (no samples are kept).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
		internal int frequency = 44100;

		public AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}

		public int samples { get { return (int)(length * frequency); } }
	}
}
