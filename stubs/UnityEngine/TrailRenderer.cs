// Stand-in for UnityEngine.TrailRenderer (Unity 4): a Renderer holding the trail settings; nothing is drawn.
namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
		public float time = 5f;
	}
}
