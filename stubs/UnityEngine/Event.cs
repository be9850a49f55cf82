// Stand-in for UnityEngine.Event (Unity 4): the GUI event being handled. The frame loop may set Event.current;
// by default it is a Repaint event whose mouse position is Input.mousePosition in GUI coordinates (y down).
namespace UnityEngine
{
	public enum EventType
	{
		Repaint = 7
	}

	public class Event
	{
		public EventType type = EventType.Repaint;
		bool mouseSet;
		Vector2 mouse;

		static Event currentEvent = new Event();

		public static Event current
		{
			get { return currentEvent; }
			set { currentEvent = value ?? new Event(); }
		}

		public Vector2 mousePosition
		{
			get
			{
				if (mouseSet) return mouse;
				Vector3 m = Input.mousePosition;
				return new Vector2(m.x, Screen.height - m.y);
			}
			set { mouse = value; mouseSet = true; }
		}
	}
}
