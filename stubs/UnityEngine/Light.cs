// Stand-in for UnityEngine.Light (Unity 4): data only; holds its range. Nothing is lit.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public float range = 10f;
	}
}
