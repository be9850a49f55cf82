// Stand-in for UnityEngine.AnimationClip (Unity 4): an animation asset reduced to its name and length (no curves).
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;

		public AnimationClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}
}
