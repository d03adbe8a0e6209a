// Stand-in for the Unity 5 engine's player loop: scene loading, activation and messages by name,
// coroutines, deferred destruction and prefab instantiation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	static class Engine
	{
		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
		internal static int loadedLevel, frame, suspended;
		internal static int? pendingLevel;
		static List<Coroutine> routines = new List<Coroutine>();
		static bool endOfFramePhase;
		static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();

		internal static IEnumerable<GameObject> Objects(bool activeOnly)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject root in roots.ToArray()) Collect(root, activeOnly, found);
			return found;
		}

		static void Collect(GameObject go, bool activeOnly, List<GameObject> found)
		{
			if (go.destroyed || (activeOnly && !go.activeInHierarchy)) return;
			found.Add(go);
			foreach (Transform child in go.transform.children) Collect(child.gameObject, activeOnly, found);
		}

		static List<MonoBehaviour> Behaviours()
		{
			return Objects(true).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
		}

		static bool Live(MonoBehaviour m)
		{
			return !m.destroyed && m.enabled && m.gameObject.notifiedActive;
		}

		internal static void Refresh(GameObject go)
		{
			if (suspended == 0) RefreshTree(go);
		}

		static void RefreshTree(GameObject go)
		{
			bool now = go.activeInHierarchy;
			if (now != go.notifiedActive)
			{
				go.notifiedActive = now;
				foreach (MonoBehaviour m in go.components.OfType<MonoBehaviour>().ToArray())
					if (now) Activate(m);
					else Deactivate(m);
			}
			foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
		}

		internal static void Activate(MonoBehaviour m)
		{
			if (!m.awakened)
			{
				m.awakened = true;
				Send(m, "Awake");
			}
			if (Live(m)) Send(m, "OnEnable");
		}

		static void Deactivate(MonoBehaviour m)
		{
			if (m.awakened && m.enabled) Send(m, "OnDisable");
			StopRoutines(m, null);
		}

		internal static void Send(MonoBehaviour target, string message, params object[] args)
		{
			Type type = target.GetType();
			MethodInfo method;
			if (!messages.TryGetValue((type, message), out method))
			{
				for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				messages[(type, message)] = method;
			}
			if (method == null) return;
			try
			{
				// A message method that returns IEnumerator, such as a Start written as a
				// coroutine, is invoked here and its result dropped, whereas Unity runs such a
				// method as a coroutine.
				method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
			}
		}

		internal static void LogException(Exception e)
		{
			Debug.LogError(e.GetType().Name + ": " + e.Message + " (in " + e.TargetSite?.DeclaringType?.Name + "." + e.TargetSite?.Name + ")");
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			routines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in routines.ToArray())
				if (c.owner == owner && (routine == null || c.routine == routine)) Finish(c);
		}

		static void Step(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				LogException(e);
				more = false;
			}
			if (c.done) return;
			if (!more)
			{
				Finish(c);
				return;
			}
			// resumed in the order of their yields, as Unity's delayed calls are
			routines.Remove(c);
			routines.Add(c);
			object yielded = c.routine.Current;
			c.frame = endOfFramePhase || !(yielded is WaitForEndOfFrame) ? frame + 1 : frame;
			c.endOfFrame = yielded is WaitForEndOfFrame;
			c.time = yielded is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
			if (yielded is Coroutine other && !other.done)
			{
				c.awaited = other;
				other.waiters.Add(c);
			}
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			routines.Remove(c);
			foreach (Coroutine waiter in c.waiters)
			{
				waiter.awaited = null;
				if (!waiter.done) Step(waiter);
			}
		}

		internal static void Frame(float deltaTime)
		{
			// The step is taken as given, whereas Unity caps Time.deltaTime at
			// Time.maximumDeltaTime, a third of a second by default.
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			frame++;
			List<MonoBehaviour> behaviours;
			do
			{
				behaviours = Behaviours().Where(m => !m.started && Live(m)).ToList();
				foreach (MonoBehaviour m in behaviours)
				{
					m.started = true;
					Send(m, "Start");
				}
			} while (behaviours.Count > 0);
			foreach (MonoBehaviour m in Behaviours())
				if (m.started && Live(m)) Send(m, "Update");
			foreach (Coroutine c in routines.ToArray())
				if (!c.done && !c.endOfFrame && c.awaited == null && c.frame <= frame && c.time <= Time.time) Step(c);
			FlushDestroyed();
			endOfFramePhase = true;
			foreach (Coroutine c in routines.ToArray())
				if (!c.done && c.endOfFrame && c.frame <= frame) Step(c);
			endOfFramePhase = false;
			FlushDestroyed();
			if (pendingLevel.HasValue) LoadLevel(pendingLevel.Value);
		}

		static void FlushDestroyed()
		{
			while (destroyQueue.Count > 0)
			{
				Object target = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(target);
			}
		}

		internal static void DestroyNow(Object target)
		{
			if (target.destroyed) return;
			GameObject go = target as GameObject;
			if (go == null)
			{
				Component c = (Component)target;
				if (c is MonoBehaviour m)
				{
					if (c.gameObject.notifiedActive) Deactivate(m);
					if (m.awakened) Send(m, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
				return;
			}
			go.destroying = true;
			RefreshTree(go);
			List<GameObject> tree = new List<GameObject>();
			Collect(go, false, tree);
			foreach (GameObject dying in tree)
				foreach (Component c in dying.components)
				{
					if (c is MonoBehaviour m && m.awakened) Send(m, "OnDestroy");
					c.destroyed = true;
				}
			foreach (GameObject dying in tree) dying.destroyed = true;
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			else roots.Remove(go);
		}

		internal static void LoadLevel(int index)
		{
			pendingLevel = null;
			foreach (GameObject go in roots.ToArray())
				if (!go.keep) DestroyNow(go);
			loadedLevel = index;
			suspended++;
			try
			{
				scenes[index].Value();
			}
			finally
			{
				suspended--;
			}
			foreach (GameObject go in roots.ToArray()) RefreshTree(go);
		}

		internal static int IndexOf(string scene)
		{
			return scenes.FindIndex(s => s.Key == scene);
		}

		internal static void Reset()
		{
			foreach (GameObject go in roots.ToArray()) DestroyNow(go);
			routines.Clear();
			destroyQueue.Clear();
			pendingLevel = null;
			loadedLevel = frame = 0;
			Time.time = 0f;
			Input.touches = new Touch[0];
			PlayerPrefs.DeleteAll();
		}

		/// <summary>
		/// Unlike Unity's Instantiate, which copies the original's component field values, this
		/// builds a fresh object from the prefab's text lines, a name and component type names
		/// indented two spaces per level, so every field starts at its initializer.
		/// </summary>
		internal static GameObject Build(GameObject prefab)
		{
			List<GameObject> path = new List<GameObject>();
			suspended++;
			try
			{
				foreach (string line in prefab.prefab.Where(l => l.Trim().Length > 0))
				{
					int depth = (line.Length - line.TrimStart(' ').Length) / 2;
					string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					GameObject go = new GameObject(words[0]);
					foreach (string typeName in words.Skip(1).Where(w => w != "RectTransform"))
						go.AddComponent(ComponentType(typeName));
					if (depth > 0) go.transform.SetParent(path[depth - 1].transform, false);
					path.RemoveRange(depth, path.Count - depth);
					path.Add(go);
				}
			}
			finally
			{
				suspended--;
			}
			path[0].name = prefab.name + "(Clone)";
			Refresh(path[0]);
			return path[0];
		}

		static Type ComponentType(string name)
		{
			Type type;
			if (!componentTypes.TryGetValue(name, out type))
			{
				type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(TypesOf)
					.First(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
				componentTypes[name] = type;
			}
			return type;
		}

		static Type[] TypesOf(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null).ToArray();
			}
		}

		internal static string ResourcePath(string path)
		{
			// Resources are read as files from a Resources folder beside the program, not from
			// assets built into the player.
			return Path.Combine(AppContext.BaseDirectory, "Resources", path);
		}
	}
}
