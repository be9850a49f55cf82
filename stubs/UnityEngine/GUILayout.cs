// Stand-in for UnityEngine.GUILayout (Unity 4, automatic-layout GUI): nothing is drawn; Button answers true for a
// text pressed in this frame (see GUI.Press).
namespace UnityEngine
{
	public class GUILayout
	{
		static int areaDepth;

		public static void BeginArea(Rect screenRect) { areaDepth++; }

		public static void EndArea()
		{
			if (areaDepth > 0) areaDepth--;
			else Debug.LogError("GUILayout.EndArea: no area was begun");
		}

		public static void Label(string text) { }

		public static bool Button(string text) { return GUI.IsPressed(text); }
	}
}
