// Stand-in for UnityEngine.Cubemap (Unity 4): a texture asset; data only.
namespace UnityEngine
{
	public class Cubemap : Texture
	{
	}
}
