// Stand-in for the game engine's object model: objects, game objects, components, behaviours and
// transforms, written from what the game's scripts call. Lifecycle calls go through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }

	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute (string tooltip) { } }

	public class Object {
		string objectName;
		internal bool destroyed;
		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool Dead (Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool (Object o) { return !Dead(o); }
		public static bool operator == (Object a, Object b) {
			if (Dead(a) || Dead(b)) return Dead(a) && Dead(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator != (Object a, Object b) { return !(a == b); }
		public override bool Equals (object o) { return (o == null || o is Object) && this == (Object)o; }
		public override int GetHashCode () { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString () { return name; }

		public static void Destroy (Object o) { Destroy(o, 0); }
		public static void Destroy (Object o, float delay) { if (o) Engine.Destroy(o, delay); }
		/// <summary>
		/// Unity only honours this on root objects and warns for a child. This stub instead marks
		/// the child's root object to be kept.
		/// </summary>
		public static void DontDestroyOnLoad (Object o) {
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keep = true;
		}

		/// <summary>
		/// Unity also accepts a component here: it clones that component's game object and returns
		/// the matching component on the copy. This stub throws for anything but a game object.
		/// </summary>
		public static Object Instantiate (Object original) {
			GameObject go = original as GameObject;
			if (go == null) throw new ArgumentException("only game objects are cloned here");
			return Engine.Clone(go, go.transform.position, go.transform.rotation);
		}
		/// <summary>
		/// Unlike Unity, this overload casts to GameObject, so passing a component throws an
		/// InvalidCastException.
		/// </summary>
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			return Engine.Clone((GameObject)original, position, rotation);
		}

		public static T FindObjectOfType<T> () where T : Object { return (T)FindObjectsOfType(typeof(T)).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T> () where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		/// <summary>
		/// Only components are searched here, so asking for GameObject returns an empty array.
		/// Unity returns the active game objects for that type.
		/// </summary>
		public static Object[] FindObjectsOfType (Type type) {
			return Engine.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components)
				.Where(c => type.IsInstanceOfType(c)).Cast<Object>().ToArray();
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool keep, asset;
		bool active = true;
		string tagName = "Untagged";
		// The engine refuses a tag its tag list does not hold, and an empty one never is.
		public string tag {
			get { return tagName; }
			// Any non-empty string is accepted here. Unity rejects every tag missing from its tag
			// list, and it raises a UnityException rather than an ArgumentException.
			set { if (string.IsNullOrEmpty(value)) throw new ArgumentException("Tag: " + value + " is not defined."); tagName = value; }
		}
		public int layer;

		public GameObject () : this("New Game Object") { }
		public GameObject (string name, params Type[] components) {
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
			foreach (Type type in components) AddComponent(type);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get { return active && !asset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public void SetActive (bool value) {
			active = value;
			Engine.Refresh(this);
		}
		public bool CompareTag (string t) { return tag == t; }

		public T AddComponent<T> () where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent (Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			Engine.Refresh(this);
			return c;
		}
		public T GetComponent<T> () where T : class { return components.OfType<T>().FirstOrDefault(); }
		public T[] GetComponents<T> () where T : class { return components.OfType<T>().ToArray(); }
		public T GetComponentInParent<T> () where T : class {
			for (Transform t = transform; t != null; t = t.parent) {
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return null;
		}
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) where T : class {
			List<T> found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}
		static void Collect<T> (GameObject go, bool includeInactive, List<T> found) where T : class {
			if (!includeInactive && !go.activeInHierarchy) return;
			found.AddRange(go.components.OfType<T>());
			foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, found);
		}

		public void SendMessage (string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string method, SendMessageOptions options) { SendMessage(method, null, options); }
		public void SendMessage (string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string method, object value, SendMessageOptions options) {
			bool received = false;
			if (activeInHierarchy)
				foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
					received |= Engine.Call(b, method, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Engine.LogError("SendMessage " + method + " has no receiver on " + name);
		}

		/// <summary>
		/// Only an exact name match is found here. Unity also accepts a slash-separated path
		/// through the hierarchy.
		/// </summary>
		public static GameObject Find (string name) { return Engine.Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
		public static GameObject FindGameObjectWithTag (string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag (string tag) {
			return Engine.Live().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag (string t) { return gameObject.tag == t; }

		public T GetComponent<T> () where T : class { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T> () where T : class { return gameObject.GetComponents<T>(); }
		public T GetComponentInParent<T> () where T : class { return gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage (string method) { gameObject.SendMessage(method); }
		public void SendMessage (string method, SendMessageOptions options) { gameObject.SendMessage(method, options); }
		public void SendMessage (string method, object value) { gameObject.SendMessage(method, value); }
		public void SendMessage (string method, object value, SendMessageOptions options) { gameObject.SendMessage(method, value, options); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
	}

	public class Behaviour : Component {
		bool isEnabled = true;
		public bool enabled {
			get { return isEnabled; }
			set { isEnabled = value; if (gameObject != null) Engine.Refresh(gameObject); }
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal object wait;
		internal float resumeAt;
		internal int steppedFrame;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started, onEnabled;

		public Coroutine StartCoroutine (IEnumerator routine) {
			Coroutine c = new Coroutine { routine = routine, owner = this };
			Engine.coroutines.Add(c);
			Engine.Step(c);
			return c;
		}
		public void StopCoroutine (IEnumerator routine) {
			foreach (Coroutine c in Engine.coroutines.Where(c => c.routine == routine)) c.done = true;
		}
	}

	public sealed class Transform : Component {
		Vector3 localPos, scale = Vector3.one;
		Quaternion localRot = Quaternion.identity;
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
				Vector3 ps = value != null ? value.lossyScale : Vector3.one;
				scale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
				Engine.Refresh(gameObject);
			}
		}
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild (int index) { return children[index]; }
		public Transform FindChild (string name) { return children.FirstOrDefault(c => c.name == name); }

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return scale; } set { scale = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint (Vector3 p) {
			Vector3 local = localPos + localRot * Vector3.Scale(scale, p);
			return parentTransform == null ? local : parentTransform.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint (Vector3 p) {
			Vector3 q = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRot) * (q - localPos);
			return new Vector3(v.x / scale.x, v.y / scale.y, v.z / scale.z);
		}
		public Vector3 TransformDirection (Vector3 d) { return rotation * d; }

		public void Translate (Vector3 v) { Translate(v, Space.Self); }
		public void Translate (Vector3 v, Space space) { position += space == Space.Self ? TransformDirection(v) : v; }
		public void Translate (float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate (float x, float y, float z, Space space) { Translate(new Vector3(x, y, z), space); }

		public void Rotate (float x, float y, float z) { Rotate(x, y, z, Space.Self); }
		public void Rotate (float x, float y, float z, Space space) {
			Quaternion e = Quaternion.Euler(x, y, z);
			if (space == Space.Self) localRot = localRot * e;
			else rotation = e * rotation;
		}

		public void LookAt (Transform target) { LookAt(target.position); }
		public void LookAt (Vector3 point) {
			Vector3 d = point - position;
			if (d != Vector3.zero) rotation = Quaternion.LookRotation(d);
		}
	}
}
