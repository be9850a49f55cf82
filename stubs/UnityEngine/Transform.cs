// Stand-in for UnityEngine.Transform (Unity 4): position, rotation and scale in a parent/child hierarchy, local
// values stored and world values derived through the parents; enumerating a Transform gives its children.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;
		public bool hasChanged = true;

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; hasChanged = true; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRot.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == this) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null) t = t.parentTransform;
				return t;
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.children)
					if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
				if (t == parent) return true;
			return false;
		}

		/// <summary>
		/// Enumerates a copy of the child list, so children added or removed during the loop don't
		/// change what it visits. Unity's enumerator walks the live children by index instead.
		/// </summary>
		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform c in children.ToArray())
				foreach (Transform d in c.SelfAndDescendants())
					yield return d;
		}

		/// <summary>
		/// World points are built from position, rotation and lossyScale rather than a composed
		/// matrix. Under a rotated parent with non-uniform scale, the skew that Unity's
		/// localToWorldMatrix keeps is therefore lost. The position setter, InverseTransformPoint
		/// and worldToLocalMatrix use the same approximation.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = rotation * Vector3.Scale(lossyScale, p);
			return position + local;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 d = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }


		public Matrix4x4 worldToLocalMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale).inverse; } }

		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) localRotation = localRot * q;
			else rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = localRot * q;
			else rotation = q * rotation;
		}


		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}


		internal T GetComponentInChildren<T>()
		{
			foreach (Transform t in SelfAndDescendants())
				if (t.go.activeInHierarchy)
				{
					Component c = t.go.GetComponent(typeof(T));
					if (c != null) return (T)(object)c;
				}
			return default(T);
		}

		internal T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			foreach (Transform t in SelfAndDescendants())
				if (includeInactive || t.go.activeInHierarchy)
					foreach (Component c in t.go.components)
						if (!c.destroyed && c is T) found.Add((T)(object)c);
			return found.ToArray();
		}
	}
}
