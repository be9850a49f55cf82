// Stand-in for UnityEngine.GUIContent (Unity 4): the text and/or image of a GUI element.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text = "";
		internal Texture image;

		internal GUIContent() { }

		public GUIContent(string text) { this.text = text; }

		public GUIContent(Texture image) { this.image = image; }
	}
}
