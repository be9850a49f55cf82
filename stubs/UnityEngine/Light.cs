// Stand-in for UnityEngine.Light (Unity 4): data only; holds its colour, intensity and range. Nothing is lit.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
	}
}
