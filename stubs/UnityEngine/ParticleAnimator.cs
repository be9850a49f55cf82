// Stand-in for UnityEngine.ParticleAnimator (Unity 4, legacy particles): data only; holds its autodestruct flag.
namespace UnityEngine
{
	public class ParticleAnimator : Component
	{
		public bool autodestruct;
	}
}
