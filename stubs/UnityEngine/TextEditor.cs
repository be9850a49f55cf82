// Stand-in for UnityEngine.TextEditor (Unity 4): the editing state of a text (content, cursor, selection), with
// Copy and Paste through a clipboard kept in this process.
namespace UnityEngine
{
	public class TextEditor
	{
		internal static string clipboard = "";
		public GUIContent content = new GUIContent();
		internal int pos;
		internal int selectPos;

		public void SelectAll()
		{
			selectPos = 0;
			pos = content.text == null ? 0 : content.text.Length;
		}

		public void Copy()
		{
			string text = content.text ?? "";
			int from = System.Math.Min(pos, selectPos), to = System.Math.Max(pos, selectPos);
			from = System.Math.Clamp(from, 0, text.Length);
			to = System.Math.Clamp(to, 0, text.Length);
			if (to > from) clipboard = text.Substring(from, to - from);
		}

		// Replaces the selection (or inserts at the cursor) with the clipboard text.
		public void Paste()
		{
			string text = content.text ?? "";
			int from = System.Math.Clamp(System.Math.Min(pos, selectPos), 0, text.Length);
			int to = System.Math.Clamp(System.Math.Max(pos, selectPos), 0, text.Length);
			content.text = text.Substring(0, from) + clipboard + text.Substring(to);
			pos = selectPos = from + clipboard.Length;
		}
	}
}
