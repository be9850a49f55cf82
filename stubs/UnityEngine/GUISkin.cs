// Stand-in for UnityEngine.GUISkin (Unity 4): data only; a font and the named GUIStyles of the GUI. GetStyle finds
// a style by name among the built-in and custom styles; a name the skin lacks (there are no skin assets here) gets
// a blank style of that name, made once and kept. A copy made by Instantiate gets its own copies of the styles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUISkin : Object
	{
		public Font font;
		GUIStyle labelStyle = new GUIStyle("label");
		GUIStyle buttonStyle = new GUIStyle("button");
		GUIStyle textFieldStyle = new GUIStyle("textfield");
		GUIStyle textAreaStyle = new GUIStyle("textarea");
		GUIStyle[] custom = new GUIStyle[0];
		Dictionary<string, GUIStyle> madeStyles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);
		int stylesOwner;

		internal GUISkin() { stylesOwner = GetInstanceID(); }

		// Instantiate copies the fields as they are, so a copy still shares the original's styles: the first time
		// the copy's styles are used it takes its own copies of them.
		void OwnStyles()
		{
			if (stylesOwner == GetInstanceID()) return;
			stylesOwner = GetInstanceID();
			labelStyle = Copy(labelStyle);
			buttonStyle = Copy(buttonStyle);
			textFieldStyle = Copy(textFieldStyle);
			textAreaStyle = Copy(textAreaStyle);
			GUIStyle[] styles = new GUIStyle[custom.Length];
			for (int i = 0; i < custom.Length; i++) styles[i] = Copy(custom[i]);
			custom = styles;
			Dictionary<string, GUIStyle> made = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, GUIStyle> kv in madeStyles) made[kv.Key] = Copy(kv.Value);
			madeStyles = made;
		}

		static GUIStyle Copy(GUIStyle s) { return s == null ? null : new GUIStyle(s); }

		public GUIStyle label
		{
			get { OwnStyles(); return labelStyle; }
			set { OwnStyles(); labelStyle = value; }
		}

		public GUIStyle button
		{
			get { OwnStyles(); return buttonStyle; }
			set { OwnStyles(); buttonStyle = value; }
		}

		public GUIStyle textField
		{
			get { OwnStyles(); return textFieldStyle; }
			set { OwnStyles(); textFieldStyle = value; }
		}

		public GUIStyle textArea
		{
			get { OwnStyles(); return textAreaStyle; }
			set { OwnStyles(); textAreaStyle = value; }
		}

		public GUIStyle[] customStyles
		{
			get { OwnStyles(); return custom; }
			set { OwnStyles(); custom = value ?? new GUIStyle[0]; }
		}

		public GUIStyle GetStyle(string styleName)
		{
			OwnStyles();
			foreach (GUIStyle s in new GUIStyle[] { labelStyle, buttonStyle, textFieldStyle, textAreaStyle })
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			foreach (GUIStyle s in custom)
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			GUIStyle made;
			if (!madeStyles.TryGetValue(styleName, out made))
			{
				made = new GUIStyle(styleName);
				madeStyles[styleName] = made;
			}
			return made;
		}
	}
}
