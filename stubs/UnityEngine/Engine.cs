// Stands in for the part of Unity that loads a scene and runs its frames; the host program drives it.
// Every GameObject made with `new` is in the scene. The host builds the scene's objects, marks the
// templates it hands to the game with Prefab(), calls Load() once, then RunFrame()/Run().
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Coroutine }

		class Invocation
		{
			internal MonoBehaviour owner;
			internal string name;
			internal MethodInfo method;
			internal double at;
			internal int frame;
		}

		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static List<GameObject> objects = new List<GameObject>();
		static List<Object> doomed = new List<Object>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Invocation> invokes = new List<Invocation>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static int frame;

		public static bool loaded { get; private set; }

		// Takes a template out of the scene, as a prefab asset; with a path, Resources.Load finds it there.
		public static GameObject Prefab(GameObject go, string resourcePath = null)
		{
			go.transform.SetParent(null, false);
			SetInScene(go, false);
			if (resourcePath != null)
				Resources.assets[resourcePath] = go;
			if (loaded)
				Bind(g => g.transform.root == go.transform);
			return go;
		}

		static void SetInScene(GameObject go, bool value)
		{
			go.inScene = value;
			foreach (Transform child in go.transform.children)
				SetInScene(child.gameObject, value);
		}

		// Binds the serialized fields still null, then wakes every active object (Awake, OnEnable).
		public static void Load()
		{
			Bind(g => true);
			loaded = true;
			foreach (GameObject go in objects.ToArray())
				if (go.inScene && Object.Alive(go) && go.transform.parent == null && go.activeSelf)
					Awaken(go);
			FlushDestroys();
		}

		// Runs frames of frameLength seconds until that much game time has passed.
		public static void Run(float seconds, float frameLength)
		{
			for (float left = seconds; left > 1e-6f; left -= frameLength)
				RunFrame(Math.Min(frameLength, left));
		}

		// One frame in Unity's order: Start, Update, coroutines, invokes, LateUpdate, end of frame, destroys.
		public static void RunFrame(float seconds)
		{
			frame++;
			// The frame length is used as given; Unity caps Time.deltaTime at
			// Time.maximumDeltaTime.
			Time.deltaTime = seconds;
			Time.now += seconds;
			// No FixedUpdate message is ever sent. Coroutines waiting on WaitForFixedUpdate resume
			// once, at the start of each frame. Unity runs FixedUpdate and those waits on a fixed
			// timestep, which can be zero, one or several times a frame.
			Resume(co => co.wait == Wait.FixedUpdate && co.steppedFrame < frame);
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.live && !mb.started && Object.Alive(mb))
				{
					mb.started = true;
					object r = Send(mb, "Start");
					if (r is IEnumerator routine)
						StartCoroutine(mb, routine);
				}
			}
			Message("Update");
			Resume(co => co.steppedFrame < frame && (co.wait == Wait.NextFrame || co.wait == Wait.Seconds && co.until <= Time.now + 1e-6));
			Resume(co => co.wait == Wait.Coroutine && co.awaited.done);
			foreach (Invocation inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv) || inv.at > Time.now + 1e-6 || inv.frame >= frame)
					continue;
				invokes.Remove(inv);
				if (Object.Alive(inv.owner))
					Call(inv.owner, inv.method);
			}
			Message("LateUpdate");
			Resume(co => co.wait == Wait.EndOfFrame);
			FlushDestroys();
		}

		// Empties the scene and the clock, for a new start in the same process.
		public static void Reset()
		{
			objects.Clear();
			doomed.Clear();
			coroutines.Clear();
			invokes.Clear();
			Resources.assets.Clear();
			none.Clear();
			blanks.Clear();
			loaded = false;
			frame = 0;
			Time.now = 0;
			Time.deltaTime = 0f;
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.inScene && Object.Alive(go))
					yield return go;
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects())
				foreach (Component c in go.components)
					if (c is MonoBehaviour mb && Object.Alive(mb))
						list.Add(mb);
			return list;
		}

		static void Message(string message)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.live && mb.started && Object.Alive(mb))
					Send(mb, message);
		}

		// ---- messages ----

		internal static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methods.TryGetValue(type, out byName))
				methods[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (!byName.TryGetValue(name, out m))
			{
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(name, Members, null, Type.EmptyTypes, null);
				byName[name] = m;
			}
			return m;
		}

		static object Send(Component c, string message)
		{
			if (!(c is MonoBehaviour))
				return null;
			MethodInfo m = FindMethod(c.GetType(), message);
			return m == null ? null : Call(c, m);
		}

		static object Call(Component c, MethodInfo m)
		{
			try
			{
				return m.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// ---- activation ----

		internal static void Added(Component c)
		{
			if (loaded && c.owner.inScene && c.owner.activeInHierarchy)
				Wake(c);
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (!loaded || !go.inScene)
				return;
			if (nowActive)
				Awaken(go);
			else
				Sleep(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (!loaded || b.owner == null || !b.owner.inScene)
				return;
			if (!b.enabled)
				Disable(b);
			else if (b.awoken)
				Enable(b);
		}

		static void Awaken(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!go.activeInHierarchy)
					return;
				Wake(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeInHierarchy)
					Awaken(child.gameObject);
		}

		static void Wake(Component c)
		{
			if (!Object.Alive(c))
				return;
			if (!c.awoken)
			{
				c.awoken = true;
				Send(c, "Awake");
			}
			Enable(c);
		}

		static void Enable(Component c)
		{
			if (c.live || !Object.Alive(c) || !c.owner.activeInHierarchy || c is Behaviour b && !b.enabled)
				return;
			c.live = true;
			Send(c, "OnEnable");
		}

		static void Disable(Component c)
		{
			if (!c.live)
				return;
			c.live = false;
			Send(c, "OnDisable");
		}

		static void Sleep(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Disable(c);
				if (c is MonoBehaviour mb)
					StopCoroutines(mb);
			}
			foreach (Transform child in go.transform.children.ToArray())
				Sleep(child.gameObject);
		}

		internal static void Instantiated(GameObject go)
		{
			if (loaded && go.activeSelf)
				Awaken(go);
		}

		// ---- destroy ----

		internal static void Destroy(Object obj)
		{
			if (Object.Alive(obj) && !doomed.Contains(obj))
				doomed.Add(obj);
		}

		static void FlushDestroys()
		{
			while (doomed.Count > 0)
			{
				Object o = doomed[0];
				doomed.RemoveAt(0);
				if (!Object.Alive(o))
					continue;
				if (o is GameObject go)
				{
					Transform parent = go.transform.parentT;
					Teardown(go);
					if (parent != null)
						parent.children.Remove(go.transform);
				}
				else if (o is Component c)
				{
					// A Transform is silently kept, without the error Unity logs when one is
					// destroyed.
					if (c is Transform)
						continue;
					Kill(c);
					c.owner.components.Remove(c);
				}
				else
					o.destroyed = true;
			}
		}

		static void Teardown(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				Kill(c);
			foreach (Transform child in go.transform.children.ToArray())
				Teardown(child.gameObject);
			go.destroyed = true;
			objects.Remove(go);
		}

		static void Kill(Component c)
		{
			if (c.destroyed)
				return;
			Disable(c);
			if (c.awoken)
				Send(c, "OnDestroy");
			c.destroyed = true;
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb);
				invokes.RemoveAll(i => i.owner == (object)mb);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (!Object.Alive(owner) || !owner.owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutine(Coroutine co)
		{
			if (co != null)
				co.done = true;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in coroutines)
				if (co.owner == (object)owner)
					co.done = true;
		}

		static void Resume(Predicate<Coroutine> due)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || !due(co))
					continue;
				if (Object.Alive(co.owner))
					Step(co);
				else
					co.done = true;
			}
			coroutines.RemoveAll(co => co.done);
		}

		// Runs the coroutine to its next yield; a yielded IEnumerator runs nested in it.
		static void Step(Coroutine co)
		{
			co.steppedFrame = frame;
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (co.done)
					return;
				if (!more)
				{
					co.stack.Pop();
					co.done = co.stack.Count == 0;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					co.stack.Push(nested);
					continue;
				}
				// Any other yielded value waits just one frame, an AsyncOperation included; Unity
				// holds a coroutine on an AsyncOperation until it completes.
				co.wait = Wait.NextFrame;
				if (y is WaitForSeconds s)
				{
					co.wait = Wait.Seconds;
					co.until = Time.now + s.seconds;
				}
				else if (y is WaitForEndOfFrame)
					co.wait = Wait.EndOfFrame;
				else if (y is WaitForFixedUpdate)
					co.wait = Wait.FixedUpdate;
				else if (y is Coroutine other)
				{
					if (other.done)
						continue;
					co.wait = Wait.Coroutine;
					co.awaited = other;
				}
				return;
			}
		}

		// ---- invokes ----

		internal static void Invoke(MonoBehaviour owner, string name, float delay)
		{
			MethodInfo m = FindMethod(owner.GetType(), name);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			Invocation inv = new Invocation();
			inv.owner = owner;
			inv.name = name;
			inv.method = m;
			inv.at = Time.now + delay;
			inv.frame = frame;
			invokes.Add(inv);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			invokes.RemoveAll(i => i.owner == (object)owner && i.name == name);
		}

		// ---- binding serialized fields, as the editor would have set them ----

		static void Bind(Predicate<GameObject> include)
		{
			HashSet<Component> done = new HashSet<Component>();
			bool more = true;
			while (more)
			{
				more = false;
				foreach (GameObject go in objects.ToArray())
				{
					if (!Object.Alive(go) || !include(go))
						continue;
					foreach (Component c in go.components.ToArray())
					{
						if (done.Add(c))
						{
							more = true;
							BindFields(c);
						}
					}
				}
			}
		}

		internal static bool Serialized(FieldInfo f)
		{
			return !f.IsStatic && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}

		static HashSet<(Component, string)> none = new HashSet<(Component, string)>();
		static HashSet<GameObject> blanks = new HashSet<GameObject>();

		// Leaves these serialized fields at None, as the editor can.
		public static void None(Component c, params string[] fields)
		{
			foreach (string f in fields)
				none.Add((c, f));
		}

		static void BindFields(Component c)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Members))
				{
					Type type = f.FieldType;
					if (!Serialized(f) || f.IsDefined(typeof(HideInInspector), false) || none.Contains((c, f.Name)) || type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
						continue;
					if (Object.Alive(f.GetValue(c) as Object))
						continue;
					// A field that no object matches gets a new child GameObject made for it, with
					// a component of the field's type where the type is not abstract or open
					// generic. Unity would leave that reference at None.
					Object target = Match(c, f.Name, type) ?? Blank(c, f.Name, type);
					if (target != null)
						f.SetValue(c, target);
				}
			}
		}

		// In the field's own object and its children, then its whole hierarchy, then the scene: the object named like
		// the field, else the only one of the type (a GameObject field wants the name). A field never binds to its own component, nor to a blank made for another field. Fields the
		// editor can't set ([HideInInspector]) and those the host leaves at None stay null.
		static Object Match(Component c, string fieldName, Type type)
		{
			List<Object> near = new List<Object>(), own = new List<Object>(), scene = new List<Object>();
			Collect(c.gameObject, type, near);
			Collect(c.transform.root.gameObject, type, own);
			foreach (GameObject go in SceneObjects())
				Candidates(go, type, scene);
			string key = Key(fieldName);
			foreach (List<Object> list in new[] { near, own, scene })
			{
				list.Remove(c);
				Object found = list.Find(o => Key(o.name) == key);
				if (found == null && list.Count == 1 && type != typeof(GameObject))
					found = list[0];
				if (found != null)
					return found;
			}
			// A blank's field of a type above it (a cycle of types) takes the nearest one, rather than a blank again.
			if (blanks.Contains(c.gameObject) && type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type))
				for (Transform t = c.transform.parentT; t != null; t = t.parentT)
					if (t.gameObject.GetComponent(type) is Component parent)
						return parent;
			return null;
		}

		static void Collect(GameObject go, Type type, List<Object> list)
		{
			Candidates(go, type, list);
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, type, list);
		}

		static void Candidates(GameObject go, Type type, List<Object> list)
		{
			if (!Object.Alive(go) || blanks.Contains(go))
				return;
			if (type == typeof(GameObject))
				list.Add(go);
			else
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c) && Object.Alive(c))
						list.Add(c);
		}

		static string Key(string name)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (char ch in name)
				if (char.IsLetterOrDigit(ch))
					sb.Append(char.ToLowerInvariant(ch));
			return sb.ToString();
		}

		static Object Blank(Component c, string fieldName, Type type)
		{
			if (type != typeof(GameObject) && (type.IsAbstract || type.ContainsGenericParameters))
				return null;
			GameObject child = new GameObject(fieldName);
			blanks.Add(child);
			child.inScene = c.owner.inScene;
			child.transform.SetParent(c.transform, false);
			if (type == typeof(GameObject))
				return child;
			return child.AddComponent(type);
		}
	}
}
