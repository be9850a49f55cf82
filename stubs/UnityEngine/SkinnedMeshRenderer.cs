// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity 4): a Renderer; data only.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
	}
}
