// Stand-in for UnityEngine.MeshRenderer (Unity 4): a Renderer; data only.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
