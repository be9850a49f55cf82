// Stand-in for UnityEngine.Rect (Unity 4): an axis-aligned screen/GUI rectangle (x, y, width, height).
using System;

namespace UnityEngine
{
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float left, float top, float width, float height)
		{
			this.x = left;
			this.y = top;
			this.width = width;
			this.height = height;
		}

		// Setting an edge moves only that edge.
		public float xMin { get { return x; } set { float old = xMax; x = value; width = old - x; } }
		public float yMin { get { return y; } set { float old = yMax; y = value; height = old - y; } }
		public float xMax { get { return x + width; } set { width = value - x; } }
		public float yMax { get { return y + height; } set { height = value - y; } }

		// Setting the centre moves the rectangle and keeps its size.
		public Vector2 center
		{
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set { x = value.x - width / 2f; y = value.y - height / 2f; }
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if (!(other is Rect)) return false;
			return this == (Rect)other;
		}
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public override string ToString() { return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}
}
