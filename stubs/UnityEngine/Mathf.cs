// Stand-in for UnityEngine.Mathf (Unity 4): float math helpers the game's scripts call.
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI * 2f / 360f;
		public const float Rad2Deg = 1f / Deg2Rad;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Exp(float power) { return (float)Math.Exp(power); }

		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		// The smallest of any number of values (0 for none).
		public static int Min(params int[] values)
		{
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
			return m;
		}
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		// Unity's Sign answers 1 for zero.
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		// Rounds halves to the even number, as Unity does.
		public static int RoundToInt(float f) { return (int)Math.Round(f); }

		public static float Clamp(float value, float min, float max)
		{
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}
		public static int Clamp(int value, int min, int max)
		{
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}
		public static float Clamp01(float value)
		{
			if (value < 0f) return 0f;
			if (value > 1f) return 1f;
			return value;
		}

		public static float Lerp(float from, float to, float t)
		{
			return from + (to - from) * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Abs(target - current) <= maxDelta) return target;
			return current + Sign(target - current) * maxDelta;
		}

		public static float Repeat(float t, float length)
		{
			return t - (float)Math.Floor(t / length) * length;
		}

		public static bool Approximately(float a, float b)
		{
			return Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), float.Epsilon * 8f);
		}

		// Gradient (Perlin) noise over the plane; values lie about 0..1 and are the same for the same input.
		public static float PerlinNoise(float x, float y)
		{
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
			float xf = x - xi, yf = y - yi;
			xi &= 255; yi &= 255;
			float u = Fade(xf), v = Fade(yf);
			int aa = perm[perm[xi] + yi], ab = perm[perm[xi] + yi + 1];
			int ba = perm[perm[xi + 1] + yi], bb = perm[perm[xi + 1] + yi + 1];
			float x1 = LerpUnclamped(Grad(aa, xf, yf), Grad(ba, xf - 1f, yf), u);
			float x2 = LerpUnclamped(Grad(ab, xf, yf - 1f), Grad(bb, xf - 1f, yf - 1f), u);
			float n = LerpUnclamped(x1, x2, v); // about -0.7..0.7
			// The result is clamped to 0..1 in this stub, while Unity's PerlinNoise may return
			// values slightly below 0 or slightly above 1.
			return Clamp01((n + 1f) * 0.5f);
		}

		static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
		static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }
		static float Grad(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
		static readonly int[] perm = MakePermutation();
		static int[] MakePermutation()
		{
			// A fixed shuffle so the noise is the same on every run.
			int[] p = new int[256];
			for (int i = 0; i < 256; i++) p[i] = i;
			var rng = new System.Random(1337);
			for (int i = 255; i > 0; i--)
			{
				int j = rng.Next(i + 1);
				int t = p[i]; p[i] = p[j]; p[j] = t;
			}
			int[] r = new int[514];
			for (int i = 0; i < 514; i++) r[i] = p[i & 255];
			return r;
		}
	}
}
