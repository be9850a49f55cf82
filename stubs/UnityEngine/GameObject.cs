// Stand-in for UnityEngine.GameObject (Unity 4): a named holder of components with a Transform, layer, tag and
// active state; messages go to its MonoBehaviours by reflection (Engine.Send).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool persistent;
		Transform ownTransform;
		/// <summary>
		/// Any int is kept here, while Unity logs an error for a layer outside 0 to 31.
		/// </summary>
		public int layer;
		string ownTag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			ownTransform = new Transform();
			ownTransform.go = this;
			components.Add(ownTransform);
			Engine.Register(this);
		}

		public Transform transform { get { return ownTransform; } }
		public GameObject gameObject { get { return this; } }

		public string tag
		{
			get { return ownTag; }
			// Any string is accepted and null becomes Untagged, while Unity throws for a tag that
			// the project does not define.
			set { ownTag = value ?? "Untagged"; }
		}

		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed) return false;
				for (Transform t = ownTransform; t != null; t = t.parentTransform)
					if (!t.go.activeSelfFlag) return false;
				return true;
			}
		}

		public void SetActive(bool value) { Engine.SetActive(this, value); }

		public Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

		public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return transform.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, true, options); }

		public void SendMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options); }

		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, false, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, true, SendMessageOptions.RequireReceiver); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { BroadcastMessage(methodName, parameter, true, options); }

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, false, options); }

		void BroadcastMessage(string methodName, object parameter, bool hasArg, SendMessageOptions options)
		{
			bool any = false;
			foreach (Transform t in transform.SelfAndDescendants())
				if (t.gameObject.activeInHierarchy)
					any |= Engine.Send(t.gameObject, methodName, parameter, hasArg, SendMessageOptions.DontRequireReceiver);
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// A tag that is not defined here simply finds nothing and gives null, while Unity throws.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject g in Engine.liveObjects)
				if (g.ownTag == tag && g.activeInHierarchy && Engine.InScene(g)) return g;
			return null;
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}
}
