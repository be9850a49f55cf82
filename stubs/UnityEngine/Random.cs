// Stand-in for UnityEngine.Random (Unity 4): the engine's shared random number source.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		static System.Random rng = new System.Random();

		// A float in 0..1 (both ends included).
		public static float value
		{
			get { return (float)(rng.Next(0, 16777217) / 16777216.0); }
		}

		// min <= result <= max.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// min <= result < max; min itself when the range is empty.
		public static int Range(int min, int max)
		{
			if (min < max) return min + rng.Next(max - min);
			if (min > max) return min - rng.Next(min - max);
			return min;
		}

		// A random point inside the sphere of radius 1.
		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1f) return p;
				}
			}
		}

		// A random point on the surface of the sphere of radius 1.
		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float sq = p.sqrMagnitude;
					if (sq <= 1f && sq > 1E-6f) return p / (float)Math.Sqrt(sq);
				}
			}
		}

		// A random point inside the circle of radius 1.
		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (p.sqrMagnitude <= 1f) return p;
				}
			}
		}
	}
}
