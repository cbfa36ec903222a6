// Stand-in for the Unity engine, not the real one: objects, game objects, components and
// transforms, with the engine rules the game relies on (fake null after Destroy, deferred
// Destroy, Instantiate copying serialized fields, messages reaching private methods).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine {
	public class Object {
		private static int nextId;
		private readonly int id = ++nextId;
		private string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return id; }

		private static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) {
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		/// <summary>
		/// Reference equality only, so a destroyed object's Equals(null) is false here; Unity's
		/// Equals treats a destroyed object as null, as == does.
		/// </summary>
		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return id; }
		/// <summary>
		/// Only the name here; Unity's ToString adds the type name in parentheses.
		/// </summary>
		public override string ToString() { return name; }

		public static void Destroy(Object obj, float t = 0f) { Host.Destroy(obj, t); }
		public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }

		public static T Instantiate<T>(T original) where T : Object {
			return Host.Instantiate(original, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return Host.Instantiate(original, t => { t.position = position; t.rotation = rotation; });
		}

		public static T FindObjectOfType<T>() where T : Object {
			return Host.SceneObjects().SelectMany(go => go.components).OfType<T>().FirstOrDefault();
		}

		public static void DontDestroyOnLoad(Object target) {
			var go = target as GameObject ?? ((Component)target).gameObject;
			// Marks the root of the target's hierarchy here; Unity applies DontDestroyOnLoad only
			// to root objects and warns for any other object.
			go.transform.Root().gameObject.keptOnLoad = true;
		}
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject {
			// No Awake or OnEnable runs on the new instance here, unlike Unity's
			// ScriptableObject.CreateInstance.
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool prefab;
		internal bool keptOnLoad;

		public int layer { get; set; }
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components) {
			this.name = name;
			transform = new Transform { gameObject = this };
			this.components.Add(transform);
			Host.Register(this);
			foreach (var type in components) {
				AddComponent(type);
			}
		}

		internal bool InScene { get { return !destroyed && !transform.Root().gameObject.prefab; } }

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public static GameObject Find(string name) {
			return Host.SceneObjects().FirstOrDefault(go => go.name == name);
		}

		/// <summary>
		/// Required components come first; Awake and OnEnable run at once, as in Unity, unless the
		/// host is building a scene or the object is not in the running scene.
		/// </summary>
		public Component AddComponent(Type type) {
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (var required in require.Types) {
					if (GetComponent(required) == null) {
						AddComponent(required);
					}
				}
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			Host.Wake(this);
			return component;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public T GetComponentInParent<T>() {
			for (var t = transform; t != null; t = t.parent) {
				var found = t.gameObject.GetComponent<T>();
				if (found != null) {
					return found;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() {
			if (!activeInHierarchy) {
				return new T[0];
			}
			return components.OfType<T>()
				.Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

		public void SetActive(bool value) {
			if (activeSelf == value) {
				return;
			}
			var wasActive = activeInHierarchy;
			activeSelf = value;
			if (wasActive && !activeInHierarchy) {
				Host.Disable(this);
			} else if (!wasActive && activeInHierarchy) {
				Host.Wake(this, true);
			}
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options) {
			var received = false;
			for (var t = transform; t != null; t = t.parent) {
				received |= t.gameObject.Send(methodName, null);
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		private bool Send(string methodName, object value) {
			if (!activeInHierarchy) {
				return false;
			}
			var received = false;
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) {
				received |= Host.Call(behaviour, methodName, value);
			}
			return received;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component {
		[SerializeField] private bool m_Enabled = true;
		internal bool awoken;

		public bool enabled {
			get { return m_Enabled; }
			set {
				if (m_Enabled == value) {
					return;
				}
				m_Enabled = value;
				if (awoken && gameObject.activeInHierarchy && this is MonoBehaviour) {
					Host.Call((MonoBehaviour)this, value ? "OnEnable" : "OnDisable", null);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		/// <summary>
		/// Runs the routine up to its first yield now; the host resumes it after what it yields.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			var coroutine = new Coroutine { Owner = this, Routine = routine };
			// The routine runs up to its first yield even when the object is inactive, and the
			// host drops it at the next resume; Unity refuses to start a coroutine on an inactive
			// object and logs an error.
			Host.Resume(coroutine);
			return coroutine;
		}
	}

	public sealed class Coroutine {
		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal object Wait;
		internal double ResumeAt;
		internal int Tick;
	}

	public sealed class WaitForSeconds {
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) { Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate { }

	public sealed class WaitForEndOfFrame { }

	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;

		public Vector3 position {
			get { return parent != null ? parent.TransformPoint(localPosition) : localPosition; }
			set { localPosition = parent != null ? parent.InverseTransformPoint(value) : value; }
		}

		public Quaternion rotation {
			get { return parent != null ? parent.rotation * localRotation : localRotation; }
			set { localRotation = parent != null ? Quaternion.Inverse(parent.rotation) * value : value; }
		}

		/// <summary>
		/// Setting the parent keeps the world position and rotation.
		/// </summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				var worldPosition = position;
				var worldRotation = rotation;
				if (parentTransform != null) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null) {
					value.children.Add(this);
				}
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public int childCount { get { return children.Count; } }

		public Vector3 TransformPoint(Vector3 point) { return rotation * point + position; }
		public Vector3 InverseTransformPoint(Vector3 point) { return Quaternion.Inverse(rotation) * (point - position); }
		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public Transform GetChild(int index) { return children[index]; }
		public Transform FindChild(string name) { return children.FirstOrDefault(c => c.name == name); }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		internal Transform Root() { return parentTransform == null ? this : parentTransform.Root(); }
	}
}
