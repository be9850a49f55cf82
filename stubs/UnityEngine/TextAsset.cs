// Stand-in for UnityEngine.TextAsset (Unity 4): a text file asset reduced to its name and text; the start or a
// test makes one with its text.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text;

		public TextAsset(string text) { this.text = text; }
	}
}
