// Stand-in for UnityEngine.MonoBehaviour (Unity 4): a game script. The engine loop (Engine) calls its messages
// by reflection and runs its coroutines and Invokes.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		// Set while OnDisable and OnDestroy run on the way out: no coroutine starts then.
		internal bool destroying;
		internal List<Coroutine> coroutines = new List<Coroutine>();
		internal List<Engine.Invocation> invokes = new List<Engine.Invocation>();
		public bool useGUILayout = true;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Engine.CallForCoroutine(this, methodName, value == null ? null : new object[] { value });
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) { coroutines.RemoveAll(c => { if (c.methodName == methodName) c.done = true; return c.done; }); }

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines) c.done = true;
			coroutines.Clear();
		}

		public void Invoke(string methodName, float time) { invokes.Add(new Engine.Invocation(methodName, Time.time + time, -1f)); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invokes.Add(new Engine.Invocation(methodName, Time.time + time, repeatRate));
		}

		public void CancelInvoke() { invokes.Clear(); }

		public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }

	}
}
