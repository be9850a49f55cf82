// Stand-in for UnityEngine.GUI (Unity 4, immediate-mode GUI): nothing is drawn. Controls return what they were
// given, except that Button answers true, and Toggle flips its value, for a label text that was pressed in this
// frame: the start or a test calls GUI.Press(text) and the frame loop calls GUI.EndFrame() after OnGUI. A button
// that shows only an image is pressed by the image's name. HorizontalSlider answers the value that GUI.Slide set in
// this frame for it, a slider being known by its place among the frame's sliders (0 for the first drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUI
	{
		static HashSet<string> pressed = new HashSet<string>();
		static Dictionary<int, float> slid = new Dictionary<int, float>();
		static int sliders;
		static GUISkin currentSkin;
		static GUISkin defaultSkin;
		internal static string nextControlName;
		internal static string focusedControl = "";

		public static Color color = Color.white;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		// The skin in use; null gives back the default skin.
		public static GUISkin skin
		{
			get
			{
				if (currentSkin != null) return currentSkin;
				if (defaultSkin == null)
				{
					defaultSkin = new GUISkin();
					defaultSkin.name = "Default";
				}
				return defaultSkin;
			}
			set { currentSkin = value; }
		}

		// Stand-in only: presses the control labelled text in the current frame.
		public static void Press(string text)
		{
			if (text != null) pressed.Add(text);
		}

		// Stand-in only: moves the frame's slider-th slider (counted from 0) to value in the current frame.
		public static void Slide(int slider, float value) { slid[slider] = value; }

		// Stand-in only: ends the frame; pressed texts and slid sliders are forgotten.
		internal static void EndFrame() { pressed.Clear(); slid.Clear(); sliders = 0; }

		internal static bool IsPressed(string text) { return text != null && pressed.Contains(text); }

		internal static bool IsPressed(GUIContent content)
		{
			if (content == null) return false;
			return string.IsNullOrEmpty(content.text) && content.image != null ? IsPressed(content.image.name) : IsPressed(content.text);
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Label(Rect position, Texture image) { }
		public static void Label(Rect position, Texture image, GUIStyle style) { }

		public static bool Button(Rect position, string text) { return IsPressed(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return IsPressed(text); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return IsPressed(content); }
		public static bool Button(Rect position, Texture image) { return image != null && IsPressed(image.name); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return image != null && IsPressed(image.name); }

		public static bool Toggle(Rect position, bool value, string text) { return IsPressed(text) ? !value : value; }

		public static void DrawTexture(Rect position, Texture image) { }

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) { }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { float v; return slid.TryGetValue(sliders++, out v) ? v : value; }

		public static string TextField(Rect position, string text) { TakeControlName(); return text; }

		public static string PasswordField(Rect position, string password, char maskChar) { TakeControlName(); return password; }

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }

		public static void EndScrollView() { }

		// Names the next control; FocusControl gives the keyboard focus to a named control.
		public static void SetNextControlName(string name) { nextControlName = name; }

		public static void FocusControl(string name) { focusedControl = name ?? ""; }

		static void TakeControlName() { nextControlName = null; }
	}
}
