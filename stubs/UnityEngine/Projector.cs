// Stand-in for UnityEngine.Projector (Unity 4): holds the projection settings; nothing is drawn.
namespace UnityEngine
{
	public class Projector : Behaviour
	{
		public float farClipPlane = 100f;
		public float orthographicSize = 10f;
	}
}
