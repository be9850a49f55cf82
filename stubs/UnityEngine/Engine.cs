// The engine stand-in's own part (no Unity type): the object registry, the frame loop that calls the
// MonoBehaviour messages by reflection, the coroutine and Invoke runner, Instantiate's deep copy, Destroy at the end
// of the frame, and the scene registry that Application.LoadLevel builds from. The start (host/) and the tests
// register scenes, build objects and tick the loop through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal class Invocation
		{
			internal string method;
			internal float due, repeat;
			internal Invocation(string method, float due, float repeat) { this.method = method; this.due = due; this.repeat = repeat; }
		}

		class Scene
		{
			internal int index;
			internal string name;
			internal Action build;
		}

		internal static List<GameObject> liveObjects = new List<GameObject>();
		static List<Scene> scenes = new List<Scene>();
		static List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static List<Component> pendingAwake = new List<Component>();
		static HashSet<GameObject> assets = new HashSet<GameObject>();
		static int loadingDepth;
		static Scene pendingLoad;
		static AsyncOperation pendingLoadOperation;
		static int frameOfLoadRequest;

		/// <summary>Real seconds one frame stands for; the game clock advances by this times Time.timeScale.</summary>
		public static float frameTime = 0.02f;
		/// <summary>Set by Application.Quit; the loop stops.</summary>
		public static bool quitRequested;
		internal static bool quitCancelled;
		internal static int loadedLevel;
		internal static string loadedLevelName = "";
		internal static bool isLoadingLevel;
		/// <summary>Exceptions that game code threw inside a message, coroutine or Invoke (logged, as the engine does).</summary>
		public static List<Exception> exceptions = new List<Exception>();

		/// <summary>Registers the scene that Application.LoadLevel builds for this index and name.</summary>
		public static void AddScene(int index, string name, Action build)
		{
			scenes.RemoveAll(s => s.index == index);
			scenes.Add(new Scene { index = index, name = name, build = build });
		}

		/// <summary>Builds objects as a loaded scene holds them: Awake and OnEnable run once all of them exist.</summary>
		public static void BuildScene(Action build)
		{
			loadingDepth++;
			try { build(); }
			finally { loadingDepth--; }
			if (loadingDepth == 0) AwakePending();
		}

		/// <summary>Marks a GameObject as a prefab asset: it is not in the scene (no messages, not found), Instantiate copies it.</summary>
		public static GameObject Prefab(GameObject go)
		{
			assets.Add(go);
			liveObjects.Remove(go);
			foreach (Transform t in go.transform.SelfAndDescendants()) liveObjects.Remove(t.gameObject);
			return go;
		}

		internal static bool IsAsset(GameObject go)
		{
			return assets.Contains(go.transform.root.gameObject);
		}

		/// <summary>Clears every object, scene, timer and input: a fresh engine for the next test.</summary>
		public static void Reset()
		{
			// The old scene goes as an unload takes it (OnDisable, OnDestroy), so what its scripts listed on
			// enabling is taken off their lists.
			foreach (GameObject go in liveObjects.ToArray())
				if (!go.destroyed && go.transform.parentTransform == null && !IsAsset(go)) DestroyNow(go);
			List<GameObject> all = new List<GameObject>(liveObjects);
			foreach (GameObject asset in assets)
				foreach (Transform t in asset.transform.SelfAndDescendants()) all.Add(t.gameObject);
			foreach (GameObject go in all)
			{
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
			}
			liveObjects.Clear();
			scenes.Clear();
			pendingDestroy.Clear();
			pendingAwake.Clear();
			assets.Clear();
			exceptions.Clear();
			loadingDepth = 0;
			pendingLoad = null;
			pendingLoadOperation = null;
			quitRequested = quitCancelled = isLoadingLevel = false;
			loadedLevel = 0;
			loadedLevelName = "";
			Time.Reset();
			Physics.Reset();
			Screen.SetResolution(1280, 720, false);
			Input.Reset();
			GUI.EndFrame();
		}

		internal static void Register(GameObject go) { liveObjects.Add(go); }

		internal static bool InScene(GameObject go)
		{
			return !go.destroyed && !IsAsset(go);
		}

		// ---------------------------------------------------------------- components and activation

		internal static Component AddComponent(GameObject go, Type type)
		{
			foreach (object a in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent r = (RequireComponent)a;
				foreach (Type t in new Type[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			if (c is MonoBehaviour) FillSerialized(c, 0);
			c.go = go;
			go.components.Add(c);
			if (loadingDepth > 0) pendingAwake.Add(c);
			else if (go.activeInHierarchy && !IsAsset(go)) AwakeAndEnable(c);
			return c;
		}

		static void AwakePending()
		{
			List<Component> list = new List<Component>(pendingAwake);
			pendingAwake.Clear();
			foreach (Component c in list)
				if (!c.destroyed && c.go.activeInHierarchy && !IsAsset(c.go)) AwakeAndEnable(c);
		}

		/// <summary>The engine's own components start on enabling as theirs do (play on awake).</summary>
		static void EngineEnable(Component c, bool enable)
		{
			if (c is Behaviour && !((Behaviour)c).enabledFlag) return;
			if (c is AudioSource)
			{
				if (enable) ((AudioSource)c).EngineEnable();
				else ((AudioSource)c).EngineDisable();
			}
			else if (c is ParticleSystem && enable) ((ParticleSystem)c).EngineEnable();
			else if (c is Animation && enable) ((Animation)c).EngineEnable();
		}

		static void AwakeAndEnable(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
			{
				EngineEnable(c, true);
				return;
			}
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake", null);
			}
			if (mb.enabledFlag && !mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnEnable", null);
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.activeSelfFlag == value) return;
			List<Transform> affected = new List<Transform>(go.transform.SelfAndDescendants());
			List<bool> before = affected.ConvertAll(t => t.gameObject.activeInHierarchy);
			go.activeSelfFlag = value;
			if (IsAsset(go) || loadingDepth > 0) return;
			for (int i = 0; i < affected.Count; i++)
			{
				GameObject g = affected[i].gameObject;
				bool now = g.activeInHierarchy;
				if (now == before[i]) continue;
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (c.destroyed) continue;
					if (mb == null) EngineEnable(c, now);
					else if (now) AwakeAndEnable(mb);
					else
					{
						if (mb.enabledFlag) Call(mb, "OnDisable", null);
						mb.StopAllCoroutines();
					}
				}
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.enabledFlag == value) return;
			b.enabledFlag = value;
			if (!(b is MonoBehaviour) && b.go != null && b.go.activeInHierarchy && !IsAsset(b.go))
			{
				b.enabledFlag = true;
				EngineEnable(b, value);
				b.enabledFlag = value;
			}
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.go == null || !mb.awoken || !mb.go.activeInHierarchy || IsAsset(mb.go)) return;
			Call(mb, value ? "OnEnable" : "OnDisable", null);
		}

		// ---------------------------------------------------------------- finding

		internal static Object[] FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in liveObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || IsAsset(go)) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Object[] typed = (Object[])Array.CreateInstance(type.IsSubclassOf(typeof(Object)) || type == typeof(Object) ? type : typeof(Object), found.Count);
			found.CopyTo(typed);
			return typed;
		}

		// ---------------------------------------------------------------- messages

		static Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();

		static MethodInfo[] Methods(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo[] found;
			if (methodCache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			HashSet<string> seen = new HashSet<string>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					string sig = m.GetParameters().Length.ToString();
					foreach (ParameterInfo p in m.GetParameters()) sig += p.ParameterType.FullName;
					if (seen.Add(sig)) list.Add(m.IsVirtual ? m.GetBaseDefinition() : m);
				}
			found = list.ToArray();
			methodCache[key] = found;
			return found;
		}

		static MethodInfo Pick(MethodInfo[] methods, object[] args)
		{
			int n = args == null ? 0 : args.Length;
			MethodInfo fallback = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == n)
				{
					bool ok = true;
					for (int i = 0; i < n; i++)
						if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) ok = false;
					if (ok) return m;
				}
				if (ps.Length == 0) fallback = m;
			}
			return fallback;
		}

		/// <summary>Calls a message on a behaviour as the engine does; an IEnumerator result starts as a coroutine.</summary>
		internal static object Call(MonoBehaviour mb, string name, object[] args)
		{
			MethodInfo m = Pick(Methods(mb.GetType(), name), args);
			if (m == null) return null;
			object result = Invoke(mb, m, m.GetParameters().Length == 0 ? null : args);
			// Any message whose method returns IEnumerator runs as a coroutine here, Update,
			// LateUpdate and FixedUpdate included. Unity reports an error for those per-frame
			// messages and starts no coroutine.
			if (result is IEnumerator && name != "StartCoroutine" && !calledForCoroutine)
			{
				StartCoroutine(mb, (IEnumerator)result, name);
				return null;
			}
			return result;
		}

		[ThreadStatic] static bool calledForCoroutine;

		internal static IEnumerator CallForCoroutine(MonoBehaviour mb, string name, object[] args)
		{
			calledForCoroutine = true;
			try { return Call(mb, name, args) as IEnumerator; }
			finally { calledForCoroutine = false; }
		}

		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
				return null;
			}
		}

		internal static void Report(Exception e)
		{
			exceptions.Add(e);
			string trace = "";
			foreach (string line in (e.StackTrace ?? "").Split('\n'))
				if (!line.Contains(" System.Reflection.")) trace += "\n" + line.TrimEnd();
			Console.Error.WriteLine("Exception: " + e.GetType().FullName + ": " + e.Message.Split('\n')[0].Trim() + trace);
		}

		internal static bool Send(GameObject go, string methodName, object value, bool hasArg, SendMessageOptions options)
		{
			bool any = false;
			object[] args = hasArg ? new object[] { value } : null;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || !go.activeInHierarchy || IsAsset(go)) continue;
				MethodInfo m = Pick(Methods(mb.GetType(), methodName), args);
				if (m == null) continue;
				any = true;
				Call(mb, methodName, args);
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			return any;
		}

		/// <summary>Sends a message to every active MonoBehaviour in the scene, as the engine does for its own events.</summary>
		public static void SendToAll(string methodName, params object[] args)
		{
			foreach (Object o in FindAll(typeof(MonoBehaviour)))
			{
				MonoBehaviour mb = (MonoBehaviour)o;
				if (!mb.destroyed) Call(mb, methodName, args.Length == 0 ? null : args);
			}
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine { owner = mb, methodName = methodName };
			co.stack.Push(routine);
			// Starting a coroutine on an inactive or destroyed object quietly returns a finished
			// Coroutine here. Unity logs an error that the game object is inactive and starts
			// nothing.
			if (mb.destroyed || mb.destroying || mb.go == null || !mb.go.activeInHierarchy)
			{
				co.done = true;
				return co;
			}
			mb.coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.lastStepFrame = Time.frameCount;
			co.waitingFor = null;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Report(e);
					more = false;
					co.stack.Clear();
				}
				if (!more)
				{
					if (co.stack.Count > 0) co.stack.Pop();
					if (co.stack.Count == 0) Finish(co);
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					co.stack.Push((IEnumerator)current);
					continue;
				}
				co.waitingFor = current;
				if (current is WaitForSeconds) co.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			co.owner.coroutines.Remove(co);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.waitingFor;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return Time.time >= co.resumeAt && co.lastStepFrame != Time.frameCount;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if (w is WWW) return ((WWW)w).isDone;
			return co.lastStepFrame != Time.frameCount;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (MonoBehaviour mb in AllBehaviours())
				foreach (Coroutine co in mb.coroutines.ToArray())
					if (!co.done && !mb.destroyed && mb.go.activeInHierarchy && Ready(co, endOfFrame)) Step(co);
		}

		static void RunInvokes()
		{
			foreach (MonoBehaviour mb in AllBehaviours())
				foreach (Invocation inv in mb.invokes.ToArray())
				{
					if (Time.time < inv.due || mb.destroyed || !mb.go.activeInHierarchy) continue;
					if (inv.repeat > 0f) inv.due += inv.repeat;
					else mb.invokes.Remove(inv);
					Call(mb, inv.method, null);
				}
		}

		// ---------------------------------------------------------------- the frame loop

		static List<MonoBehaviour> AllBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in liveObjects.ToArray())
				if (!go.destroyed && go.activeInHierarchy && !IsAsset(go))
					foreach (Component c in go.components)
						if (c is MonoBehaviour && !c.destroyed && ((MonoBehaviour)c).awoken) list.Add((MonoBehaviour)c);
			return list;
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in AllBehaviours())
				if (mb.enabledFlag && !mb.destroyed && mb.go.activeInHierarchy) Call(mb, message, null);
		}

		static void StartPending()
		{
			foreach (MonoBehaviour mb in AllBehaviours())
				if (!mb.started && mb.enabledFlag && !mb.destroyed && mb.go.activeInHierarchy)
				{
					mb.started = true;
					Call(mb, "Start", null);
				}
		}

		/// <summary>Runs one frame: load, Start, FixedUpdate, physics, Update, Invokes, coroutines, LateUpdate, OnGUI, end of frame.</summary>
		public static void Step()
		{
			// Every frame moves the clock on by the same fixed frameTime. Unity's frames follow
			// measured wall-clock time instead.
			Time.Advance(frameTime);
			if (pendingLoad != null && Time.frameCount > frameOfLoadRequest)
			{
				if (pendingLoadOperation.progressValue < 0.9f) pendingLoadOperation.progressValue = Mathf.Min(0.9f, pendingLoadOperation.progressValue + 0.3f);
				else DoLoad();
			}
			StartPending();
			// FixedUpdate runs exactly once per frame here, followed by one physics step of
			// Time.deltaTime, even while Time.timeScale is 0. Unity runs it zero or more times per
			// frame on a fixed timestep, and not at all while time is stopped.
			CallAll("FixedUpdate");
			Physics.Step(Time.deltaTime);
			StartPending();
			CallAll("Update");
			RunInvokes();
			RunCoroutines(false);
			CallAll("LateUpdate");
			// OnGUI gets one call per frame with a fresh default Event here. Unity calls OnGUI
			// several times per frame, for layout, repaint and each input event.
			Event.current = new Event();
			CallAll("OnGUI");
			GUI.EndFrame();
			RunCoroutines(true);
			EndOfFrame();
			Input.EndFrame();
		}

		/// <summary>Runs frames until Application.Quit or until maxFrames have run; returns the frames run.</summary>
		public static int Run(int maxFrames)
		{
			int n = 0;
			while (!quitRequested && n < maxFrames)
			{
				Step();
				n++;
			}
			return n;
		}

		/// <summary>Runs frames until the game clock has advanced by the given seconds (or the game quits).</summary>
		public static void RunFor(float seconds)
		{
			float end = Time.time + seconds;
			int guard = 0;
			while (!quitRequested && Time.time < end && guard++ < 1000000) Step();
		}

		/// <summary>Runs frames until the condition holds (or maxFrames ran); returns whether it holds.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !condition(); i++) Step();
			return condition();
		}

		// ---------------------------------------------------------------- destroy

		internal static void Destroy(Object obj, float t)
		{
			if (Object.IsNull(obj)) return;
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void EndOfFrame()
		{
			foreach (KeyValuePair<Object, float> p in pendingDestroy.ToArray())
				if (p.Value <= Time.time)
				{
					pendingDestroy.Remove(p);
					DestroyNow(p.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				bool active = go.activeInHierarchy && !IsAsset(go);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c, active);
				if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
				go.transform.parentTransform = null;
				go.destroyed = true;
				liveObjects.Remove(go);
				assets.Remove(go);
				return;
			}
			Component comp = obj as Component;
			// Destroying a Transform silently does nothing here. Unity logs an error that the
			// Transform component can't be destroyed.
			if (comp is Transform) return;
			if (comp != null)
			{
				DestroyComponent(comp, comp.go.activeInHierarchy && !IsAsset(comp.go));
				comp.go.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool active)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && mb.awoken)
			{
				mb.destroying = true;
				if (active && mb.enabledFlag) Call(mb, "OnDisable", null);
				Call(mb, "OnDestroy", null);
				mb.StopAllCoroutines();
				mb.invokes.Clear();
			}
			c.destroyed = true;
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.persistent = true;
		}

		// ---------------------------------------------------------------- levels

		static Scene FindScene(int index, string name)
		{
			foreach (Scene s in scenes)
				if (name != null ? s.name == name : s.index == index) return s;
			return null;
		}

		internal static bool CanLoad(string name) { return FindScene(-1, name) != null; }

		internal static bool CanLoad(int index) { return FindScene(index, null) != null; }

		internal static AsyncOperation RequestLoad(int index, string name, bool async)
		{
			Scene s = FindScene(index, name);
			if (s == null)
			{
				Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			pendingLoad = s;
			frameOfLoadRequest = Time.frameCount;
			isLoadingLevel = true;
			pendingLoadOperation = new AsyncOperation();
			pendingLoadOperation.progressValue = async ? 0f : 0.9f;
			return pendingLoadOperation;
		}

		static void DoLoad()
		{
			Scene s = pendingLoad;
			AsyncOperation op = pendingLoadOperation;
			pendingLoad = null;
			pendingLoadOperation = null;
			foreach (GameObject go in liveObjects.ToArray())
				if (!go.destroyed && go.transform.parentTransform == null && !go.persistent && !IsAsset(go)) DestroyNow(go);
			pendingDestroy.RemoveAll(p => Object.IsNull(p.Key));
			loadedLevel = s.index;
			loadedLevelName = s.name;
			Time.LevelLoaded();
			BuildScene(s.build);
			isLoadingLevel = false;
			op.progressValue = 1f;
			op.done = true;
			SendToAll("OnLevelWasLoaded", s.index);
		}

		// ---------------------------------------------------------------- Instantiate

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if (srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
			if (srcGo == null)
			{
				Object copy = (Object)CloneAsset(original);
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			loadingDepth++;
			GameObject root;
			try
			{
				root = CloneTree(srcGo, null, map, pairs);
				root.name = srcGo.name + "(Clone)";
				foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
				root.transform.localPosition = position ?? srcGo.transform.position;
				root.transform.localRotation = rotation ?? srcGo.transform.rotation;
				root.transform.localScale = srcGo.transform.localScale;
			}
			finally { loadingDepth--; }
			if (loadingDepth == 0) AwakePending();
			return srcGo == original ? root : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(src.name);
			copy.layer = src.layer;
			copy.tag = src.tag;
			copy.activeSelfFlag = src.activeSelfFlag;
			map[src] = copy;
			map[src.transform] = copy.transform;
			if (parent != null)
			{
				copy.transform.parentTransform = parent;
				parent.children.Add(copy.transform);
			}
			copy.transform.localPosition = src.transform.localPosition;
			copy.transform.localRotation = src.transform.localRotation;
			copy.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component c2 = (Component)Activator.CreateInstance(c.GetType(), true);
				c2.go = copy;
				copy.components.Add(c2);
				map[c] = c2;
				pairs.Add(new KeyValuePair<Component, Component>(c, c2));
				pendingAwake.Add(c2);
			}
			foreach (Transform child in src.transform.children)
				CloneTree(child.gameObject, copy.transform, map, pairs);
			return copy;
		}

		/// <summary>As the engine's serializer does for a new script: serialized fields left null get an empty
		/// string, an empty array or list, or a new instance of their serializable class.</summary>
		static void FillSerialized(object o, int depth)
		{
			if (depth > 7) return;
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f, false) || f.GetValue(o) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
					else if (SerializableClass(ft) && ft != t)
					{
						object v = Activator.CreateInstance(ft, true);
						FillSerialized(v, depth + 1);
						f.SetValue(o, v);
					}
				}
		}

		static bool SerializableClass(Type t)
		{
			if (!t.IsClass || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericType) return false;
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return false;
			return (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly) || t.Namespace == "UnityEngine";
		}

		static bool Serialized(FieldInfo f, bool allFields)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly) return false;
			if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return allFields;
			return allFields || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).enabledFlag = ((Behaviour)src).enabledFlag;
			bool allFields = !(src is MonoBehaviour);
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Serialized(f, allFields)) continue;
					bool ok;
					object v = CopyValue(f.GetValue(src), map, allFields, 0, out ok);
					if (ok) f.SetValue(dst, v);
				}
		}

		static object CopyValue(object v, Dictionary<object, object> map, bool allFields, int depth, out bool ok)
		{
			ok = true;
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object)
			{
				object mapped;
				return map.TryGetValue(v, out mapped) ? mapped : v;
			}
			Type type = v.GetType();
			if (type.IsValueType) return v;
			if (depth > 7) { ok = false; return null; }
			if (v is Array)
			{
				Array a = (Array)v;
				Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					bool eok;
					object e = CopyValue(a.GetValue(i), map, allFields, depth + 1, out eok);
					if (eok) copy.SetValue(e, i);
				}
				return copy;
			}
			if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || (allFields && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))))
			{
				if (v is IList)
				{
					IList copy = (IList)Activator.CreateInstance(type);
					foreach (object e in (IList)v)
					{
						bool eok;
						copy.Add(CopyValue(e, map, allFields, depth + 1, out eok));
					}
					return copy;
				}
				IDictionary d = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in (IDictionary)v)
				{
					bool eok;
					d[e.Key] = CopyValue(e.Value, map, allFields, depth + 1, out eok);
				}
				return d;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly)
			{
				object copy = Activator.CreateInstance(type, true);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!Serialized(f, allFields)) continue;
						bool fok;
						object fv = CopyValue(f.GetValue(v), map, allFields, depth + 1, out fok);
						if (fok) f.SetValue(copy, fv);
					}
				return copy;
			}
			if (allFields) return v;
			ok = false;
			return null;
		}

		static object CloneAsset(Object original)
		{
			// A member-wise copy shares reference fields such as arrays and lists with the
			// original. Unity's Instantiate of an asset duplicates its serialized data instead.
			MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
			Object copy = (Object)clone.Invoke(original, null);
			copy.instanceID = ++cloneIds;
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static int cloneIds = 1 << 24;
	}
}
