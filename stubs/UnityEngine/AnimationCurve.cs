// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity 4): a curve of keys evaluated
// by cubic Hermite interpolation with each key's tangents, clamped before the first and after the last key.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			this.inTangent = 0f;
			this.outTangent = 0f;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		// Serialized, so Instantiate copies a curve with its keys as the engine's serializer does.
		[SerializeField] Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		// The engine's serializer makes a curve field of a new script an empty curve.
		AnimationCurve() : this(new Keyframe[0]) { }

		// A copy of the keys, sorted by time; setting replaces them all.
		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set
			{
				m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_Keys.Length; } }

		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 0;
			while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
			Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			float m0 = k0.outTangent, m1 = k1.inTangent;
			// Infinite tangents make a stepped curve.
			if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
			return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
		}

		// A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			Keyframe start = new Keyframe(timeStart, valueStart);
			Keyframe end = new Keyframe(timeEnd, valueEnd);
			start.outTangent = slope;
			end.inTangent = slope;
			return new AnimationCurve(start, end);
		}
	}
}
