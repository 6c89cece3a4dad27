// Stand-in for the Unity engine's player loop: not a Unity API. It calls the scripts' messages by
// reflection in Unity's order, runs coroutines, invokes, animators, physics and scene loads, and is
// the small surface through which the host (and the tests) run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Keeps every live scene object and component in static lists and drives them one frame at a
	/// time; Reset clears that shared state between runs. A component that reaches ComponentAdded
	/// gets Awake and OnEnable at once, or at EndBatch while a scene build or Instantiate is open,
	/// and gets Start at the top of the next Frame. Frame advances Time by the fixed FrameTime and
	/// runs as many fixed steps as the accumulated time holds. It then runs Update, invokes,
	/// coroutines, animators, LateUpdate, one OnGUI per queued GUI event, timed destroys and last
	/// any requested scene load. Message methods are looked up by name on the script's class chain
	/// and cached per type, and Clone rebuilds a hierarchy before copying fields, so references
	/// inside it point to the copies.
	/// </summary>
	public static class Engine
	{
		internal sealed class Invocation
		{
			public readonly string method;
			public float time;
			public readonly float repeat;
			public Invocation(string method, float time, float repeat) { this.method = method; this.time = time; this.repeat = repeat; }
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Component> components = new List<Component>();
		static readonly HashSet<Component> awoken = new HashSet<Component>();
		static readonly HashSet<Component> started = new HashSet<Component>();
		static readonly List<Component> pendingAwake = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
		static int batch;
		static float fixedAccumulator;
		static object pendingScene;

		/// <summary>Scenes in build order: name and the builder that creates its objects.</summary>
		public static readonly List<KeyValuePair<string, System.Action>> Scenes = new List<KeyValuePair<string, System.Action>>();
		/// <summary>Prefab builders by Resources path ("Prefabs/...").</summary>
		public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
		static readonly Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();
		/// <summary>Length of one frame in seconds of game time.</summary>
		public static float FrameTime = 0.02f;
		/// <summary>Errors thrown by scripts, logged as Unity would and kept for the host.</summary>
		public static readonly List<string> Errors = new List<string>();
		/// <summary>Text drawn by OnGUI during the last frame.</summary>
		public static readonly List<string> GuiText = new List<string>();
		public static bool QuitRequested;
		public static int FrameCount;
		internal static bool BuildingAsset;
		internal static string ActiveScene = "";
		internal static int ActiveSceneIndex = -1;

		/// <summary>Clears every object and all state, for a fresh run.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects) go.destroyed = true;
			objects.Clear(); components.Clear(); awoken.Clear(); started.Clear(); pendingAwake.Clear();
			coroutines.Clear(); pendingDestroy.Clear(); prefabCache.Clear(); Errors.Clear(); GuiText.Clear();
			batch = 0; fixedAccumulator = 0f; pendingScene = null; QuitRequested = false; FrameCount = 0;
			ActiveScene = ""; ActiveSceneIndex = -1;
			Screen.Load(); AudioListener.volume = 1f;
			Time.Reset(); Input.Reset(); Physics2D.Reset(); Camera.Reset(); GUI.Reset();
		}

		internal static void Register(GameObject go) { if (!go.isAsset) objects.Add(go); }

		internal static List<GameObject> LiveObjects() { return objects.Where(o => !o.destroyed).ToList(); }

		/// <summary>Builds a prefab once (outside the scene) and keeps it.</summary>
		public static GameObject Prefab(string path)
		{
			GameObject go;
			if (prefabCache.TryGetValue(path, out go)) return go;
			Func<GameObject> builder;
			if (!Prefabs.TryGetValue(path, out builder)) return null;
			bool was = BuildingAsset;
			BuildingAsset = true;
			try { go = builder(); }
			finally { BuildingAsset = was; }
			prefabCache[path] = go;
			return go;
		}

		// ---- lifecycle ----

		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.isAsset) return;
			components.Add(c);
			if (!(c is MonoBehaviour)) return;
			if (batch > 0) pendingAwake.Add(c);
			else Wake(c);
		}

		/// <summary>Defers Awake of everything created until EndBatch, as a scene load or Instantiate does.</summary>
		public static void BeginBatch() { batch++; }

		public static void EndBatch()
		{
			if (--batch > 0) return;
			List<Component> list = pendingAwake.ToList();
			pendingAwake.Clear();
			foreach (Component c in list) Wake(c);
		}

		static void Wake(Component c)
		{
			if (c.destroyed || awoken.Contains(c) || !c.gameObject.activeInHierarchy) return;
			awoken.Add(c);
			if (c is MonoBehaviour)
			{
				Call(c, "Awake", null);
				if (((Behaviour)c).enabled && !c.destroyed) Call(c, "OnEnable", null);
			}
		}

		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Transform t in go.transform.Walk())
			{
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components.ToList())
				{
					if (!awoken.Contains(c)) Wake(c);
					else if (c is MonoBehaviour && ((Behaviour)c).enabled) Call(c, "OnEnable", null);
				}
			}
		}

		internal static List<Behaviour> ActiveBehaviours(GameObject go)
		{
			if (!go.activeInHierarchy) return new List<Behaviour>();
			return go.transform.Walk().Where(t => t.gameObject.activeInHierarchy)
				.SelectMany(t => t.gameObject.components.OfType<Behaviour>()).Where(b => b.enabled).ToList();
		}

		internal static void Deactivate(List<Behaviour> wereActive)
		{
			foreach (Behaviour b in wereActive)
			{
				if (b.gameObject.activeInHierarchy) continue;
				if (b is MonoBehaviour)
				{
					Call(b, "OnDisable", null);
					((MonoBehaviour)b).StopAllCoroutines();
				}
			}
		}

		internal static void EnabledChanged(Behaviour b, bool value)
		{
			if (!(b is MonoBehaviour) || !awoken.Contains(b)) return;
			Call(b, value ? "OnEnable" : "OnDisable", null);
		}

		static bool Runs(Component c) { return !c.destroyed && ((Behaviour)c).enabled && c.gameObject.activeInHierarchy; }

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<Component> list = components.Where(c => c is MonoBehaviour && awoken.Contains(c) && !started.Contains(c) && Runs(c)).ToList();
				if (list.Count == 0) return;
				foreach (Component c in list)
				{
					if (!Runs(c) || !started.Add(c)) continue;
					object r = Call(c, "Start", null);
					if (r is IEnumerator) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
				}
			}
		}

		static void Broadcast(string message)
		{
			foreach (Component c in components.ToList())
				if (c is MonoBehaviour && started.Contains(c) && Runs(c)) Call(c, message, null);
		}

		// ---- messages ----

		internal static MethodInfo Find(Type type, string name)
		{
			Tuple<Type, string> key = Tuple.Create(type, name);
			MethodInfo mi;
			if (methods.TryGetValue(key, out mi)) return mi;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && mi == null; t = t.BaseType)
				mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			methods[key] = mi;
			return mi;
		}

		/// <summary>Calls a message on one component as Unity does: by name, public or private, errors logged.</summary>
		public static object Call(Component c, string name, object arg)
		{
			MethodInfo mi = Find(c.GetType(), name);
			if (mi == null) return null;
			try
			{
				ParameterInfo[] ps = mi.GetParameters();
				return mi.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
			}
			catch (TargetInvocationException e) { Report(c.GetType().Name + "." + name, e.InnerException); }
			return null;
		}

		internal static void Report(string where, Exception e)
		{
			string msg = where + ": " + e.GetType().Name + ": " + e.Message;
			Errors.Add(msg + "\n" + e.StackTrace);
			if (Environment.GetEnvironmentVariable("GAME_TRACE") != null) Console.Error.WriteLine("[error] " + msg + "\n" + e.StackTrace);
		}

		/// <summary>SendMessage / animation event: every component of the object with that method.</summary>
		public static void Send(GameObject go, string name, object arg)
		{
			// An object with no component that has the method is passed over silently here,
			// whereas Unity's SendMessage with its default RequireReceiver option logs an error
			// when nothing receives the message.
			foreach (Component c in go.components.ToList())
				if (c is MonoBehaviour && !c.destroyed) Call(c, name, arg);
		}

		// ---- coroutines and invokes ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			// A routine started on an inactive or destroyed owner comes back already finished and
			// nothing is logged, whereas Unity logs an error when a coroutine is started on an
			// inactive object.
			if (routine == null || owner.destroyed || !owner.gameObject.activeInHierarchy) { co.done = true; return co; }
			owner.coroutines.Add(co);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		static void ResumeCoroutines(int kind)
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done) continue;
				if (co.owner.destroyed) { co.Stop(); continue; }
				if (co.Ready(kind)) co.Step();
			}
			coroutines.RemoveAll(c => c.done);
		}

		static void RunInvokes()
		{
			foreach (Component c in components.ToList())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || mb.invocations.Count == 0) continue;
				foreach (Invocation inv in mb.invocations.ToList())
				{
					if (inv.time > Time.time || !mb.invocations.Contains(inv)) continue;
					if (inv.repeat > 0f) inv.time += inv.repeat;
					else mb.invocations.Remove(inv);
					Call(mb, inv.method, null);
				}
			}
		}

		// ---- destroy, clone, scenes ----

		internal static void ScheduleDestroy(Object obj, float t) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Behaviour b in ActiveBehaviours(go)) if (b is MonoBehaviour) Call(b, "OnDisable", null);
				foreach (Transform t in go.transform.Walk().ToList())
					foreach (Component c in t.gameObject.components.ToList())
					{
						if (c is MonoBehaviour && awoken.Contains(c)) Call(c, "OnDestroy", null);
						Forget(c);
					}
				foreach (Transform t in go.transform.Walk().ToList()) t.gameObject.destroyed = true;
				if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
				objects.RemoveAll(o => o.destroyed);
				return;
			}
			Component comp = (Component)obj;
			if (comp is MonoBehaviour && awoken.Contains(comp))
			{
				if (((Behaviour)comp).enabled && comp.gameObject.activeInHierarchy) Call(comp, "OnDisable", null);
				Call(comp, "OnDestroy", null);
			}
			Forget(comp);
			comp.gameObject.components.Remove(comp);
		}

		static void Forget(Component c)
		{
			c.destroyed = true;
			components.Remove(c);
			awoken.Remove(c);
			started.Remove(c);
			if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			BeginBatch();
			try
			{
				GameObject copy = CloneTree(source, null, map);
				copy.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map.ToList())
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
				if (parent != null) copy.transform.SetParent(parent, position.HasValue);
				if (position.HasValue) copy.transform.position = position.Value;
				if (rotation.HasValue) copy.transform.rotation = rotation.Value;
				foreach (Object o in map.Values)
					if (o is Component && !(o is Transform)) ComponentAdded((Component)o);
				return map[original];
			}
			finally { EndBatch(); }
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			Type[] tt = source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
			GameObject go = new GameObject(source.name, tt);
			go.tag = source.tag;
			go.layer = source.layer;
			go.activeSelfValue = source.activeSelfValue;
			Transform t = go.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			if (parent != null) { t.parentValue = parent; parent.children.Add(t); }
			map[source] = go;
			map[source.transform] = t;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObjectValue = go;
				go.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children)
				if (!child.destroyed) CloneTree(child.gameObject, t, map);
			return go;
		}

		static readonly Assembly stubs = typeof(Engine).Assembly;

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
			{
				bool engineType = t.Assembly == stubs;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly && !engineType) continue;
					if (!engineType && (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType))) continue;
					if (engineType && (f.Name == "coroutines" || f.Name == "invocations")) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == stubs && t.IsValueType) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsValueType || v is string || v is Delegate) return v;
			if (t.IsArray)
			{
				Array a = (Array)v, b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), map), i);
				return b;
			}
			if (v is IList && t.IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) l.Add(CopyValue(e, map));
				return l;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return Activator.CreateInstance(t, v);
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != stubs && t.Assembly != typeof(object).Assembly)
				return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
			return v;
		}

		internal static void LoadScene(object nameOrIndex) { pendingScene = nameOrIndex; }

		/// <summary>Loads a scene now: destroys what is not kept, builds the scene, wakes its objects.</summary>
		public static void LoadSceneNow(object nameOrIndex)
		{
			int index = nameOrIndex is int ? (int)nameOrIndex : Scenes.FindIndex(s => s.Key == (string)nameOrIndex);
			// An unknown scene name or an out-of-range index only prints a console line and keeps
			// the current scene, whereas Unity logs an error for a scene that is not in the build
			// settings.
			if (index < 0 || index >= Scenes.Count)
			{
				Console.WriteLine("(scene " + nameOrIndex + " is not built yet)");
				return;
			}
			foreach (GameObject go in LiveObjects())
				if (go.transform.parentValue == null && !go.persistent) DestroyNow(go);
			pendingDestroy.RemoveAll(p => p.Key.destroyed);
			ActiveScene = Scenes[index].Key;
			ActiveSceneIndex = index;
			BeginBatch();
			try { Scenes[index].Value(); }
			catch (Exception e) { Report("scene " + ActiveScene, e); }
			finally { EndBatch(); }
		}

		// ---- the frame ----

		/// <summary>Runs one frame as Unity's player loop does.</summary>
		public static void Frame()
		{
			RunStarts();
			Time.BeginFrame(FrameTime);
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f && Time.fixedDeltaTime > 0f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				Time.fixedTime += Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
				ResumeCoroutines(Coroutine.Fixed);
				Time.inFixedStep = false;
			}
			Physics2D.MouseMessages();
			Broadcast("Update");
			RunInvokes();
			ResumeCoroutines(Coroutine.NextFrame);
			foreach (Component c in components.ToList())
				if (c is Animator && !c.destroyed && c.gameObject.activeInHierarchy && ((Animator)c).enabled) ((Animator)c).Advance(Time.deltaTime);
			Broadcast("LateUpdate");
			GUI.BeginFrame();
			foreach (Event e in Input.GuiEvents())
			{
				Event.current = e;
				Broadcast("OnGUI");
			}
			Event.current = new Event();
			ResumeCoroutines(Coroutine.EndOfFrame);
			Input.EndFrame();
			foreach (KeyValuePair<Object, float> p in pendingDestroy.ToList())
				if (p.Value <= Time.time) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
			if (pendingScene != null)
			{
				object s = pendingScene;
				pendingScene = null;
				LoadSceneNow(s);
			}
			FrameCount++;
		}

		public static void Frames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }

		public static void Run(float seconds) { Frames(Mathf.CeilToInt(seconds / FrameTime - 1e-4f)); }

		/// <summary>Calls OnApplicationQuit on every script, as Unity does before it quits.</summary>
		public static void Quit() { Broadcast("OnApplicationQuit"); PlayerPrefs.Save(); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal const int NextFrame = 0, Fixed = 1, EndOfFrame = 2;
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		int kind;
		float resumeAt;
		Coroutine waitingFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; if (routine != null) stack.Push(routine); }

		internal void Stop() { done = true; owner.coroutines.Remove(this); }

		internal bool Ready(int phase)
		{
			if (waitingFor != null) return phase == NextFrame && waitingFor.done;
			if (kind == NextFrame && resumeAt > 0f) return phase == NextFrame && Time.time >= resumeAt - 1e-5f;
			return kind == phase;
		}

		internal void Step()
		{
			waitingFor = null;
			resumeAt = 0f;
			kind = NextFrame;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Engine.Report(owner.GetType().Name + " coroutine", e); Stop(); return; }
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) { Stop(); return; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator) { stack.Push((IEnumerator)cur); continue; }
				if (cur is Coroutine) { if (((Coroutine)cur).done) continue; waitingFor = (Coroutine)cur; return; }
				if (cur is WaitForSeconds) { resumeAt = Time.time + ((WaitForSeconds)cur).seconds; if (resumeAt <= 0f) resumeAt = 1e-6f; return; }
				if (cur is WaitForFixedUpdate) { kind = Fixed; return; }
				if (cur is WaitForEndOfFrame) { kind = EndOfFrame; return; }
				return;
			}
		}
	}

	public class Time
	{
		static float frameDelta;
		internal static bool inFixedStep;
		/// <summary>
		/// This value does not change inside a fixed step here, whereas Unity's Time.time read
		/// during FixedUpdate returns fixedTime.
		/// </summary>
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float fixedTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This value is the same as unscaledTime, so it grows by FrameTime each frame, whereas in
		/// Unity it follows the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }

		internal static void BeginFrame(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			frameDelta = dt * timeScale;
			time += frameDelta;
		}

		internal static void Reset() { time = 0f; unscaledTime = 0f; fixedTime = 0f; timeScale = 1f; fixedDeltaTime = 0.02f; frameDelta = 0f; inFixedStep = false; }
	}
}
