// Stand-in for UnityEngine.Font (Unity 4): a font asset reduced to its name.
namespace UnityEngine
{
	public class Font : Object
	{
		public Font(string name) { this.name = name; }
	}
}
