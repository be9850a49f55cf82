// Stand-in for UnityEngine.TextMesh (Unity 4): holds its text; nothing is drawn.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text = "";
	}
}
