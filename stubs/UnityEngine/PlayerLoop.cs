// Stand-in of the engine's player loop (no engine runs here). PlayerLoop is the one entry the start
// program and the tests drive: it registers the scenes (code that creates their objects), makes prefabs
// (objects kept outside the scene for Instantiate), runs frames (in real time, or in fixed steps for
// tests) until Application.Quit, and sends the scripts' messages, found by reflection: Awake and
// OnEnable when a script is added or its object activated, Start before its first Update, then Update,
// coroutines and Invokes, LateUpdate, end-of-frame coroutines and the Destroys that are due; OnDisable,
// OnDestroy, OnLevelWasLoaded, OnApplicationPause/Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
	public static class PlayerLoop {
		static readonly Stopwatch watch = Stopwatch.StartNew();
		static double clock, lastFrame;
		internal static bool quitRequested, hasQuit;

		// Seconds each frame advances by when above 0 (deterministic runs for tests); 0 runs in real time.
		public static float fixedStep { get; set; }
		internal static float Clock() => fixedStep > 0 ? (float)clock : (float)watch.Elapsed.TotalSeconds;

		// Outside host names this machine answers for, as a hosts file does: host -> base URL of a server on
		// this machine (e.g. "http://127.0.0.1:8080"); WWW (and a replay's download) sends a request for such a
		// host there. An outside address ("host:port") -> the address of a server on this machine (e.g.
		// "127.0.0.1:5005"): the matchmaking client's and the Photon peer's connections to it go there.
		public static readonly Dictionary<string, string> hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		// Registers a scene under the next build index: create makes the objects the scene holds.
		public static void RegisterScene(string name, Action create) => Engine.scenes.Add(new KeyValuePair<string, Action>(name, create));

		// Runs frames until Application.Quit has been handled or maxFrames have run; returns the frames run.
		public static int Run(int maxFrames = int.MaxValue) {
			int n = 0;
			while (n < maxFrames && !hasQuit) {
				double start = watch.Elapsed.TotalSeconds;
				RunFrame();
				n++;
				if (fixedStep <= 0 && !hasQuit) {
					double wait = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60) - (watch.Elapsed.TotalSeconds - start);
					if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
				}
			}
			return n;
		}

		public static void RunFrame() {
			if (hasQuit) return;
			double now = fixedStep > 0 ? clock + fixedStep : watch.Elapsed.TotalSeconds;
			float real = (float)(Time.frameCount == 0 && fixedStep <= 0 ? 0.02 : now - lastFrame);
			clock = lastFrame = now;
			Time.unscaledTime += real;
			Time.deltaTime = Math.Min(real, Time.maximumDeltaTime) * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;

			Engine.ProcessLoads();
			Engine.RunStarts();
			Engine.RunMessage("FixedUpdate");
			Engine.RunCoroutines(Engine.Phase.Fixed);
			Engine.RunMessage("Update");
			Engine.RunCoroutines(Engine.Phase.Update);
			Engine.RunInvokes();
			Engine.RunMessage("LateUpdate");
			Engine.RunCoroutines(Engine.Phase.EndOfFrame);
			Engine.ProcessDestroys();
			if (quitRequested) Quit();
		}

		static void Quit() {
			quitRequested = false;
			hasQuit = true;
			Engine.Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
			Engine.DestroyAll();
		}

		// A prefab: a GameObject kept outside the scene, as an asset is, for Instantiate to copy into the scene.
		// It is never active in the hierarchy, so its scripts do not run; children and components may be added.
		public static GameObject CreatePrefab(string name) => new GameObject(name) { m_IsPrefab = true, m_DontDestroyOnLoad = true };

		// The application was paused or resumed (sent as OnApplicationPause).
		public static void Pause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);

		// Destroys every object and forgets the scenes, the hosts, the time and the scheduled work (between tests).
		public static void Reset() {
			Engine.DestroyAll();
			Engine.Clear();
			hosts.Clear();
			quitRequested = hasQuit = false;
			clock = lastFrame = 0;
			watch.Restart();
			Time.time = Time.unscaledTime = Time.deltaTime = 0;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.levelLoadTime = 0;
			Application.loadedLevel = 0;
			Application.loadedLevelName = "";
		}
	}

	// The object registry and the message, coroutine, Invoke and Destroy machinery behind PlayerLoop.
	internal static class Engine {
		internal enum Phase { Fixed, Update, EndOfFrame }
		sealed class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; public bool done; }

		internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<GameObject> pendingAwake = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<Tuple<object, bool, AsyncOperation>> pendingLoads = new List<Tuple<object, bool, AsyncOperation>>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static int suspended;

		internal static void Clear() {
			scenes.Clear(); pendingStart.Clear(); pendingAwake.Clear(); pendingDestroy.Clear(); pendingLoads.Clear();
			coroutines.Clear(); invokes.Clear(); suspended = 0;
		}

		// --- Registry ---
		internal static void Register(GameObject go) => objects.Add(go);
		internal static void RegisterBehaviour(MonoBehaviour mb) => behaviours.Add(mb);
		internal static GameObject[] AllObjects() => objects.ToArray();

		internal static T[] TypedArray<T>(Type type, IEnumerable items) where T : class {
			List<object> list = items.Cast<object>().ToList();
			Array a = typeof(T).IsAssignableFrom(type) ? Array.CreateInstance(type, list.Count) : new T[list.Count];
			for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
			return (T[])a;
		}

		internal static Object[] FindObjects(Type type, bool includeInactive) {
			var found = new List<Object>();
			foreach (GameObject go in objects)
				if (includeInactive || go.activeInHierarchy) {
					if (type.IsInstanceOfType(go)) found.Add(go);
					found.AddRange(go.Live(type));
				}
			return TypedArray<Object>(type, found);
		}

		// --- Awake, OnEnable, OnDisable ---
		// While suspended (a scene is being created, or a hierarchy cloned), objects are woken afterwards, in order.
		internal static void SuspendAwake() => suspended++;
		internal static void ResumeAwake() {
			if (--suspended > 0) return;
			GameObject[] list = pendingAwake.ToArray();
			pendingAwake.Clear();
			foreach (GameObject go in list) {
				go.m_AwakePending = false;
				if (go.activeInHierarchy) WakeComponents(go);
			}
		}
		internal static void Added(GameObject go) { if (go.activeInHierarchy) Wake(go); }
		static void Wake(GameObject go) {
			if (suspended == 0) WakeComponents(go);
			else if (!go.m_AwakePending) { go.m_AwakePending = true; pendingAwake.Add(go); }
		}
		static void WakeComponents(GameObject go) {
			foreach (Component c in go.m_Components.ToArray()) {
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
				if (!go.activeInHierarchy) return;
				if (!mb.m_Awoken) { mb.m_Awoken = true; Send(mb, "Awake", null); }
				if (!mb.m_Destroyed && mb.m_Enabled && !mb.m_OnEnabled && go.activeInHierarchy) Enable(mb);
			}
		}
		static void Enable(MonoBehaviour mb) {
			mb.m_OnEnabled = true;
			if (!mb.m_Started) pendingStart.Add(mb);
			Send(mb, "OnEnable", null);
		}
		static void Disable(MonoBehaviour mb) {
			if (!mb.m_OnEnabled) return;
			mb.m_OnEnabled = false;
			Send(mb, "OnDisable", null);
		}
		// The object and its children whose own active flags are set, as far down as they are set.
		static List<GameObject> ActiveSelfTree(GameObject go, List<GameObject> into) {
			into.Add(go);
			foreach (Transform c in go.transform.m_Children.ToArray())
				if (c.m_GameObject.m_ActiveSelf) ActiveSelfTree(c.m_GameObject, into);
			return into;
		}
		internal static void ActiveChanged(GameObject go, bool wasActive) {
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			foreach (GameObject g in ActiveSelfTree(go, new List<GameObject>())) {
				if (now) { if (g.activeInHierarchy) Wake(g); continue; }
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); Disable(mb); }
			}
		}
		internal static void EnabledChanged(MonoBehaviour mb) {
			if (mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy || !mb.m_Awoken) return;
			if (mb.m_Enabled) { if (!mb.m_OnEnabled) Enable(mb); }
			else Disable(mb);
		}

		// --- Destroy ---
		internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		internal static void ProcessDestroys() {
			if (pendingDestroy.Count == 0) return;
			var due = pendingDestroy.Where(p => p.Value <= Time.time).ToList();
			pendingDestroy.RemoveAll(p => p.Value <= Time.time);
			foreach (var p in due) if (!p.Key.m_Destroyed) DestroyNow(p.Key);
		}
		internal static void DestroyNow(Object obj) {
			if (obj.m_Destroyed) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			else if (obj is Component c) { DestroyComponent(c, true); c.m_GameObject?.m_Components.Remove(c); }
			else obj.m_Destroyed = true;
		}
		static void DestroyGameObject(GameObject go) {
			var tree = new List<GameObject>(go.Tree(true));
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb) Disable(mb);
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components.ToArray())
					DestroyComponent(c, false);
			foreach (GameObject g in tree) {
				g.m_Destroyed = true;
				objects.Remove(g);
			}
			go.transform.m_Parent?.m_Children.Remove(go.transform);
		}
		static void DestroyComponent(Component c, bool disable) {
			if (c.m_Destroyed) return;
			if (c is MonoBehaviour mb) {
				if (disable) Disable(mb);
				StopCoroutines(mb, x => true);
				CancelInvoke(mb, null);
				if (mb.m_Awoken) Send(mb, "OnDestroy", null);
				behaviours.Remove(mb);
			}
			c.m_Destroyed = true;
		}
		internal static void DestroyAll() {
			foreach (GameObject go in objects.ToArray())
				if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
		}

		// --- Scenes ---
		internal static AsyncOperation QueueLoad(object level, bool additive) {
			var op = new AsyncOperation();
			pendingLoads.Add(Tuple.Create(level, additive, op));
			return op;
		}
		internal static void ProcessLoads() {
			while (pendingLoads.Count > 0) {
				var load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				LoadNow(load.Item1, load.Item2);
				load.Item3.m_Done = true;
			}
		}
		static void LoadNow(object level, bool additive) {
			int index = level is int i ? i : scenes.FindIndex(s => s.Key == (string)level);
			string name = level as string ?? (index >= 0 && index < scenes.Count ? scenes[index].Key : "");
			Action create = index >= 0 && index < scenes.Count ? scenes[index].Value : null;
			if (!additive) {
				foreach (GameObject go in objects.ToArray())
					if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
				Application.loadedLevel = index;
				Application.loadedLevelName = name;
				Time.levelLoadTime = Time.time;
			}
			if (create == null)
				Debug.Log("Scene '" + (level as string ?? index.ToString()) + "' is not registered; it loads empty.");
			else {
				SuspendAwake();
				try { create(); } catch (Exception e) { Debug.LogException(e); } finally { ResumeAwake(); }
			}
			Broadcast("OnLevelWasLoaded", index);
		}

		// --- Messages ---
		// The method the script declares for a message: the most derived one, taking one argument if given one.
		internal static MethodInfo FindMethod(Type type, string name, bool withArgument) {
			var key = (type, name, withArgument);
			if (methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && t.Assembly != typeof(Engine).Assembly && found == null; t = t.BaseType) {
				MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
				found = candidates.FirstOrDefault(m => m.GetParameters().Length == (withArgument ? 1 : 0)) ?? candidates.FirstOrDefault();
			}
			methods[key] = found;
			return found;
		}
		internal static object Call(object target, MethodInfo m, object arg) {
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
				args = new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try {
				object result = m.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.m_Destroyed)
					StartCoroutine(mb, routine, m.Name);
				return result;
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			} catch (ArgumentException e) {
				Debug.LogError("Failed to call function " + m.Name + " of class " + target.GetType().Name + ": " + e.Message);
			}
			return null;
		}
		internal static bool Send(object target, string name, object arg) {
			MethodInfo m = FindMethod(target.GetType(), name, arg != null);
			if (m == null) return false;
			Call(target, m, arg);
			return true;
		}
		internal static void SendMessage(Object target, string name, object arg) => Send(target, name, arg);
		internal static bool SendToObject(GameObject go, string name, object arg) {
			bool any = false;
			foreach (Component c in go.m_Components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_Destroyed) any |= Send(mb, name, arg);
			return any;
		}
		// Calls a method by name (StartCoroutine(string), Invoke); the result is returned, not started.
		internal static object CallByName(MonoBehaviour mb, string name, object arg) {
			MethodInfo m = FindMethod(mb.GetType(), name, arg != null);
			if (m == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called."); return null; }
			ParameterInfo[] ps = m.GetParameters();
			try {
				return m.Invoke(mb, ps.Length == 0 ? null : new[] { arg });
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
		internal static void Broadcast(string name, object arg) {
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Send(mb, name, arg);
		}
		internal static void RunStarts() {
			for (int i = 0; i < pendingStart.Count; i++) {
				MonoBehaviour mb = pendingStart[i];
				if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnabled) continue;
				mb.m_Started = true;
				Send(mb, "Start", null);
			}
			pendingStart.Clear();
		}
		internal static void RunMessage(string name) {
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (mb.m_Destroyed || !mb.m_Started || !mb.m_OnEnabled) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, false);
				if (m != null && m.GetParameters().Length == 0) Call(mb, m, null);
			}
		}

		// --- Coroutines ---
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.m_GameObject != null && !owner.m_GameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = name };
			c.m_Stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}
		static void Step(Coroutine c) {
			while (!c.m_Done) {
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.m_Done = true; return; }
				if (c.m_Done) return;
				if (!more) {
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) c.m_Done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
				c.m_Wait = y;
				c.m_StepFrame = Time.frameCount;
				if (y is WaitForSeconds w) c.m_ResumeAt = Time.time + w.m_Seconds;
				return;
			}
		}
		static bool Ready(Coroutine c, Phase phase) {
			object w = c.m_Wait;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed && c.m_StepFrame < Time.frameCount;
			if (phase != Phase.Update || c.m_StepFrame >= Time.frameCount) return false;
			switch (w) {
			case WaitForSeconds _: return Time.time >= c.m_ResumeAt;
			case Coroutine other: return other.m_Done;
			case AsyncOperation op: return op.isDone;
			case WWW www: return www.isDone;
			default: return true;
			}
		}
		internal static void RunCoroutines(Phase phase) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.m_Done) continue;
				GameObject go = c.m_Owner.m_GameObject;
				if (c.m_Owner.m_Destroyed || (go != null && !go.activeInHierarchy)) { c.m_Done = true; continue; }
				if (Ready(c, phase)) Step(c);
			}
			coroutines.RemoveAll(c => c.m_Done);
		}
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
			foreach (Coroutine c in coroutines)
				if (c.m_Owner == (object)owner && !c.m_Done && which(c)) c.m_Done = true;
		}

		// --- Invoke ---
		internal static void AddInvoke(MonoBehaviour mb, string method, float delay, float repeat) =>
			invokes.Add(new Invocation { owner = mb, method = method, time = Time.time + delay, repeat = repeat });
		internal static void CancelInvoke(MonoBehaviour mb, string method) {
			foreach (Invocation i in invokes)
				if (i.owner == (object)mb && (method == null || i.method == method)) i.done = true;
		}
		internal static void RunInvokes() {
			foreach (Invocation i in invokes.ToArray()) {
				if (i.done) continue;
				if (i.owner.m_Destroyed) { i.done = true; continue; }
				if (Time.time < i.time || !i.owner.m_GameObject.activeInHierarchy) continue;
				if (i.repeat > 0) i.time += i.repeat; else i.done = true;
				CallByName(i.owner, i.method, null);
			}
			invokes.RemoveAll(i => i.done);
		}
	}
}
