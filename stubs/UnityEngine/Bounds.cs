// Stand-in for UnityEngine.Bounds (Unity 4): an axis-aligned box (collider and renderer bounds).
using System;

namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		// The point of the box nearest to point (point itself when inside).
		public Vector3 ClosestPoint(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
		}

		// Squared distance from point to the box (0 inside).
		public float SqrDistance(Vector3 point)
		{
			return (ClosestPoint(point) - point).sqrMagnitude;
		}

		// Grows the box to take in the other one too.
		public void Encapsulate(Bounds other)
		{
			Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
			Vector3 nlo = new Vector3(Math.Min(lo.x, olo.x), Math.Min(lo.y, olo.y), Math.Min(lo.z, olo.z));
			Vector3 nhi = new Vector3(Math.Max(hi.x, ohi.x), Math.Max(hi.y, ohi.y), Math.Max(hi.z, ohi.z));
			m_Extents = (nhi - nlo) * 0.5f;
			m_Center = nlo + m_Extents;
		}

		public override string ToString() { return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents); }
	}
}
