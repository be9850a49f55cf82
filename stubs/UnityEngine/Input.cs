// Stand-in for UnityEngine.Input (Unity 4): keys, buttons, axes and the mouse as the start or a test sets them
// (SetKey, SetButton, SetAxis, mousePosition); "down" and "up" compare with the last frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static HashSet<string> held = new HashSet<string>(), heldLastFrame = new HashSet<string>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 mousePosition;
		public static IMECompositionMode imeCompositionMode;

		public static void SetKey(KeyCode key, bool down) { Set("key:" + key, down); }
		public static void SetButton(string name, bool down) { Set("button:" + name, down); }
		public static void SetAxis(string name, float value) { axes[name] = value; }

		static void Set(string id, bool down)
		{
			if (down) held.Add(id);
			else held.Remove(id);
		}

		static bool Held(string id) { return held.Contains(id); }
		static bool Down(string id) { return held.Contains(id) && !heldLastFrame.Contains(id); }
		static bool Up(string id) { return !held.Contains(id) && heldLastFrame.Contains(id); }

		internal static void EndFrame() { heldLastFrame = new HashSet<string>(held); }

		internal static void Reset()
		{
			held.Clear();
			heldLastFrame.Clear();
			axes.Clear();
			mousePosition = Vector3.zero;
		}

		/// <summary>
		/// An axis that was never set gives 0 here, while Unity throws an ArgumentException for an
		/// axis the input settings lack.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

		public static bool GetKey(KeyCode key) { return Held("key:" + key); }
		public static bool GetKeyDown(KeyCode key) { return Down("key:" + key); }
		public static bool GetKeyUp(KeyCode key) { return Up("key:" + key); }
		public static bool GetButton(string buttonName) { return Held("button:" + buttonName); }
		public static bool GetButtonDown(string buttonName) { return Down("button:" + buttonName); }
		public static bool GetButtonUp(string buttonName) { return Up("button:" + buttonName); }
		/// <summary>
		/// Only SetKey and SetButton fill held, so mouse buttons always read as up in this stub.
		/// </summary>
		public static bool GetMouseButton(int button) { return Held("mouse:" + button); }
		public static bool GetMouseButtonDown(int button) { return Down("mouse:" + button); }
		public static bool GetMouseButtonUp(int button) { return Up("mouse:" + button); }

		public static bool anyKeyDown
		{
			get
			{
				foreach (string id in held)
					if (!heldLastFrame.Contains(id)) return true;
				return false;
			}
		}

		/// <summary>
		/// Always 0 here, even where Unity would report touches.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
	}
}
