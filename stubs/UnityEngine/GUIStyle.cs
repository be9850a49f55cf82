// Stand-in for UnityEngine.GUIStyle (Unity 4): data only (name, font, fontSize, border). CalcHeight and
// CalcMinMaxWidth estimate text sizes from the text's length: a character is half the font size wide, a line 1.2
// times the font size high.
namespace UnityEngine
{
	public class GUIStyle
	{
		public string name = "";
		public Font font;
		public int fontSize;
		public RectOffset border = new RectOffset();

		internal GUIStyle() { }

		internal GUIStyle(GUIStyle other)
		{
			name = other.name;
			font = other.font;
			fontSize = other.fontSize;
			border = other.border.Copy();
		}

		internal GUIStyle(string name) { this.name = name; }

		// The size used for text: fontSize, else the number the font name ends with ("Foo 30"), else 13.
		internal int EffectiveFontSize
		{
			get
			{
				if (fontSize > 0) return fontSize;
				Font f = font != null ? font : GUI.skin.font;
				if (f != null)
				{
					string[] words = f.name.Split(' ');
					int n;
					if (int.TryParse(words[words.Length - 1], out n) && n > 0) return n;
				}
				return 13;
			}
		}

		// Looks the style up by name in the current skin, as a style name may stand where a style is wanted.
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

		// min: the widest word; max: the widest line (text not wrapped).
		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth)
		{
			float charWidth = EffectiveFontSize * 0.5f;
			string text = content != null && content.text != null ? content.text : "";
			int longestWord = 0, longestLine = 0;
			foreach (string line in text.Split('\n'))
			{
				longestLine = System.Math.Max(longestLine, line.Length);
				foreach (string word in line.Split(' '))
					longestWord = System.Math.Max(longestWord, word.Length);
			}
			float edges = border.left + border.right;
			minWidth = longestWord * charWidth + edges;
			maxWidth = longestLine * charWidth + edges;
		}

		public float CalcHeight(GUIContent content, float width)
		{
			int size = EffectiveFontSize;
			float charWidth = size * 0.5f;
			float lineHeight = size * 1.2f;
			float usable = width - border.left - border.right;
			int lines = 0;
			string text = content != null && content.text != null ? content.text : "";
			foreach (string line in text.Split('\n'))
			{
				float w = line.Length * charWidth;
				lines += usable > 0f && w > usable ? (int)System.Math.Ceiling(w / usable) : 1;
			}
			return lines * lineHeight + border.top + border.bottom;
		}
	}
}
