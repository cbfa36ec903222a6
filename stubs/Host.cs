// Stand-in for the Unity engine, not the real one: the host's handle on the running scene. A
// program that plays the engine's part registers scenes by name, loads one, presses keys and
// Rewired actions for a frame and advances frames; everything the engine would print goes to
// the console and to Log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn {
	public static class Host {
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
		private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		private static readonly HashSet<string> keys = new HashSet<string>();
		private static readonly HashSet<string> actions = new HashSet<string>();
		private static string pendingScene;
		private static bool building;
		private static double fixedBudget;
		private static int tick;

		public static readonly List<string> Log = new List<string>();
		/// <summary>
		/// Every frame here lasts exactly 0.02 s, the same as the fixed step, so each frame runs
		/// exactly one FixedUpdate round; in Unity the frame time varies with the frame rate, and a
		/// frame can run zero or several fixed steps.
		/// </summary>
		internal const float DeltaTime = 0.02f;
		internal const float FixedDeltaTime = 0.02f;
		internal static double Time { get; private set; }
		public static bool QuitRequested { get; internal set; }

		/// <summary>
		/// Empties the running scene, the registered scenes, prefabs, input, time and the log.
		/// </summary>
		public static void Reset() {
			foreach (var go in objects) {
				go.destroyed = true;
			}
			objects.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			scenes.Clear();
			keys.Clear();
			actions.Clear();
			Log.Clear();
			Physics2D.Reset();
			pendingScene = null;
			building = false;
			fixedBudget = 0;
			Time = 0;
			QuitRequested = false;
		}

		/// <summary>
		/// The build runs when the scene loads; its objects wake once all of them are built.
		/// </summary>
		public static void AddScene(string name, Action build) { scenes[name] = build; }

		public static void LoadScene(string name) {
			pendingScene = null;
			Load(name);
		}

		/// <summary>
		/// Takes the object out of the running scene; Instantiate puts copies of it back.
		/// </summary>
		public static T Prefab<T>(T obj) where T : Object {
			var go = obj as GameObject ?? ((Component)(Object)obj).gameObject;
			go.prefab = true;
			return obj;
		}

		public static void Press(string key) { keys.Add(key); }
		public static void Press(int playerId, string action) { actions.Add(playerId + "/" + action); }

		public static void Run(float seconds) {
			var end = Time + seconds;
			while (Time < end - 1e-6 && !QuitRequested) {
				Frame();
			}
		}

		public static void Frame() {
			Time += DeltaTime;
			RunStarts();
			for (fixedBudget += DeltaTime; fixedBudget >= FixedDeltaTime - 1e-6; fixedBudget -= FixedDeltaTime) {
				RunStarts();
				Each("FixedUpdate", go => true);
				Physics2D.Step(FixedDeltaTime);
				ResumeAll(c => c.Wait is WaitForFixedUpdate);
			}
			RunStarts();
			var updateTick = ++tick;
			Each("Update", go => true);
			ResumeAll(c => c.Wait is WaitForSeconds ? Time >= c.ResumeAt - 1e-6 : !(c.Wait is WaitForFixedUpdate || c.Wait is WaitForEndOfFrame) && c.Tick < updateTick);
			// OnWillRenderObject reaches every object with an enabled renderer once a frame here;
			// Unity calls it once for each camera that sees the object, and not at all when no
			// camera does.
			Each("OnWillRenderObject", go => go.GetComponents<Renderer>().Any(r => r.enabled));
			ResumeAll(c => c.Wait is WaitForEndOfFrame);
			foreach (var pending in pendingDestroys.ToArray()) {
				if (pending.Value <= Time + 1e-6) {
					pendingDestroys.Remove(pending);
					DestroyNow(pending.Key);
				}
			}
			if (pendingScene != null) {
				var scene = pendingScene;
				pendingScene = null;
				Load(scene);
			}
			keys.Clear();
			actions.Clear();
		}

		internal static void Print(string line) {
			Log.Add(line);
			Console.WriteLine(line);
		}

		internal static bool KeyDown(string key) { return keys.Contains(key); }
		internal static bool ActionDown(int playerId, string action) { return actions.Contains(playerId + "/" + action); }
		internal static void RequestScene(string name) { pendingScene = name; }

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static GameObject[] SceneObjects() {
			return objects.Where(go => go.InScene && go.activeInHierarchy).ToArray();
		}

		private static void Load(string name) {
			foreach (var go in objects.ToArray()) {
				if (go.transform.parent == null && !go.prefab && !go.keptOnLoad) {
					DestroyNow(go);
				}
			}
			Print("Loaded scene " + name);
			building = true;
			try {
				Action build;
				if (scenes.TryGetValue(name, out build)) {
					build();
				}
			} finally {
				building = false;
			}
			foreach (var go in objects.ToArray()) {
				Wake(go);
			}
		}

		/// <summary>
		/// Awake and OnEnable for the components that have not woken yet, on active objects of the
		/// running scene; with reenable, OnEnable for the others too.
		/// </summary>
		internal static void Wake(GameObject go, bool reenable = false) {
			if (building || !go.InScene || !go.activeInHierarchy) {
				return;
			}
			foreach (var behaviour in go.components.OfType<Behaviour>().ToArray()) {
				var woken = behaviour.awoken;
				behaviour.awoken = true;
				var mono = behaviour as MonoBehaviour;
				if (mono == null || (woken && !reenable)) {
					continue;
				}
				if (!woken) {
					Call(mono, "Awake", null);
				}
				if (mono && mono.enabled) {
					Call(mono, "OnEnable", null);
				}
			}
			foreach (var child in go.transform.children.ToArray()) {
				Wake(child.gameObject, reenable);
			}
		}

		internal static void Disable(GameObject go) {
			foreach (var mono in go.components.OfType<MonoBehaviour>().ToArray()) {
				coroutines.RemoveAll(c => c.Owner == mono);
				if (mono.awoken && mono.enabled) {
					Call(mono, "OnDisable", null);
				}
			}
			foreach (var child in go.transform.children.ToArray()) {
				if (child.gameObject.activeSelf) {
					Disable(child.gameObject);
				}
			}
		}

		/// <summary>
		/// Calls the message on the behaviour, private methods and base classes' included; one
		/// that returns IEnumerator runs as a coroutine. False when there is no such method.
		/// </summary>
		internal static bool Call(MonoBehaviour behaviour, string message, object argument) {
			var type = behaviour.GetType();
			var key = new KeyValuePair<Type, string>(type, message);
			MethodInfo method;
			if (!methods.TryGetValue(key, out method)) {
				for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
				}
				methods[key] = method;
			}
			if (method == null) {
				return false;
			}
			object result;
			try {
				result = method.Invoke(behaviour, method.GetParameters().Length == 1 ? new[] { argument } : null);
			} catch (TargetInvocationException e) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			if (result is IEnumerator) {
				behaviour.StartCoroutine((IEnumerator)result);
			}
			return true;
		}

		private static void Each(string message, Func<GameObject, bool> filter) {
			foreach (var go in SceneObjects().Where(filter)) {
				foreach (var mono in go.components.OfType<MonoBehaviour>().ToArray()) {
					if (mono && mono.enabled && mono.started && go.activeInHierarchy) {
						Call(mono, message, null);
					}
				}
			}
		}

		private static void RunStarts() {
			for (var round = 0; round < 100; round++) {
				var pending = SceneObjects().SelectMany(go => go.components.OfType<MonoBehaviour>())
					.Where(m => m.awoken && !m.started && m.enabled).ToArray();
				if (pending.Length == 0) {
					return;
				}
				foreach (var mono in pending) {
					if (mono && !mono.started && mono.gameObject.activeInHierarchy) {
						mono.started = true;
						Call(mono, "Start", null);
					}
				}
			}
		}

		internal static void Resume(Coroutine coroutine) {
			if (!coroutine.Routine.MoveNext()) {
				coroutines.Remove(coroutine);
				return;
			}
			coroutine.Wait = coroutine.Routine.Current;
			coroutine.Tick = tick;
			var wait = coroutine.Wait as WaitForSeconds;
			if (wait != null) {
				coroutine.ResumeAt = Time + wait.Seconds;
			}
			if (!coroutines.Contains(coroutine)) {
				coroutines.Add(coroutine);
			}
		}

		private static void ResumeAll(Func<Coroutine, bool> due) {
			foreach (var coroutine in coroutines.ToArray()) {
				var owner = coroutine.Owner;
				if (!owner || !owner.gameObject.InScene || !owner.gameObject.activeInHierarchy) {
					coroutines.Remove(coroutine);
				} else if (coroutines.Contains(coroutine) && due(coroutine)) {
					Resume(coroutine);
				}
			}
		}

		internal static void Destroy(Object obj, float delay) {
			if (obj) {
				pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time + delay));
			}
		}

		/// <summary>
		/// OnDisable and OnDestroy for the woken behaviours, then the object and its children
		/// compare equal to null.
		/// </summary>
		internal static void DestroyNow(Object obj) {
			// Destroying a Transform does nothing here; Unity refuses it and logs an error.
			if (!obj || obj is Transform) {
				return;
			}
			var go = obj as GameObject;
			var component = obj as Component;
			if (go != null) {
				foreach (var c in go.components.ToArray()) {
					if (!(c is Transform)) {
						DestroyNow(c);
					}
				}
				foreach (var child in go.transform.children.ToArray()) {
					DestroyNow(child.gameObject);
				}
				go.transform.parent?.children.Remove(go.transform);
				go.transform.destroyed = true;
				objects.Remove(go);
			} else if (component != null) {
				var mono = component as MonoBehaviour;
				if (mono != null && mono.awoken) {
					if (mono.enabled && mono.gameObject.activeInHierarchy) {
						Call(mono, "OnDisable", null);
					}
					Call(mono, "OnDestroy", null);
				}
				coroutines.RemoveAll(c => c.Owner == mono);
				component.gameObject.components.Remove(component);
			}
			obj.destroyed = true;
		}

		internal static T Instantiate<T>(T original, Action<Transform> place) where T : Object {
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var copy = CopyTree(source, map);
			foreach (var pair in map.ToArray()) {
				if (pair.Key is Component && !(pair.Key is Transform)) {
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
				}
			}
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = source.transform.position;
			copy.transform.localRotation = source.transform.rotation;
			if (place != null) {
				place(copy.transform);
			}
			Wake(copy);
			return (T)map[original];
		}

		private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name) {
				layer = source.layer,
				hideFlags = source.hideFlags,
				activeSelf = source.activeSelf
			};
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (var component in source.components.Where(c => !(c is Transform))) {
				var clone = (Component)Activator.CreateInstance(component.GetType(), true);
				clone.gameObject = copy;
				copy.components.Add(clone);
				map[component] = clone;
			}
			foreach (var child in source.transform.children) {
				var childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.parentTransform = copy.transform;
				copy.transform.children.Add(childCopy.transform);
				childCopy.transform.localPosition = child.localPosition;
				childCopy.transform.localRotation = child.localRotation;
			}
			return copy;
		}

		private static readonly object skip = new object();

		/// <summary>
		/// Copies what Unity serializes: public and [SerializeField] fields, with references into
		/// the copied tree pointing into the copy.
		/// </summary>
		private static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map) {
			for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Public fields marked NonSerialized are still copied here, while Unity's
					// serializer leaves them out of the copy.
					if (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false))) {
						continue;
					}
					var value = Clone(field.GetValue(source), map);
					if (value != skip) {
						field.SetValue(target, value);
					}
				}
			}
		}

		private static object Clone(object value, Dictionary<Object, Object> map) {
			// A null reference to a Serializable class stays null in the copy here; Unity's
			// serializer never keeps such fields null and fills them with a new empty instance.
			if (value == null || value is string || value.GetType().IsValueType) {
				return value;
			}
			var obj = value as Object;
			if (obj != null) {
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			var type = value.GetType();
			var array = value as Array;
			if (array != null) {
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (var i = 0; i < array.Length; i++) {
					var item = Clone(array.GetValue(i), map);
					copy.SetValue(item == skip ? null : item, i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value) {
					var clone = Clone(item, map);
					list.Add(clone == skip ? null : clone);
				}
				return list;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is Delegate)) {
				var copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, type, map);
				return copy;
			}
			return skip;
		}
	}
}
