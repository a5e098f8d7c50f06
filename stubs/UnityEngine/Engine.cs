// Stand-in for the game engine's player loop and its services (time, input, screen, application,
// saved preferences, resources). No engine runs here: a host (the example or a test) builds the
// scene's objects, registers prefabs, sets input and screen, and runs frames through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();
		internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		static string levelToLoad;

		// What the scripts asked of the engine, in order.
		public static readonly List<string> ScenesRequested = new List<string>();
		public static readonly List<string> UrlsOpened = new List<string>();
		public static readonly List<string> Screenshots = new List<string>();
		public static readonly List<string> Labels = new List<string>();
		public static readonly List<string> Errors = new List<string>();

		/// <summary>Takes a built object out of the scene as a prefab, loadable by path when one is given.</summary>
		public static GameObject Prefab (GameObject go, string path = null) {
			go.asset = true;
			Refresh(go);
			if (path != null) prefabs[path] = go;
			return go;
		}

		/// <summary>Clears the scene, prefabs, saved preferences, time, input and screen.</summary>
		public static void Reset () {
			foreach (GameObject g in objects.Where(g => g.transform.parent == null).ToArray()) Kill(g);
			objects.Clear(); coroutines.Clear(); doomed.Clear(); prefabs.Clear();
			ScenesRequested.Clear(); UrlsOpened.Clear(); Screenshots.Clear(); Labels.Clear(); Errors.Clear();
			levelToLoad = null;
			PlayerPrefs.DeleteAll();
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0; Time.timeScale = 1; Time.frameCount = 0;
			Input.Reset();
			Screen.SetResolution(1080, 1920, true);
			Application.platform = RuntimePlatform.Android;
		}

		public static void Frames (int count, float deltaTime = 1 / 60f) { for (int i = 0; i < count; i++) Frame(deltaTime); }

		/// <summary>One frame of the player loop, deltaTime seconds of real time long.</summary>
		public static void Frame (float deltaTime = 1 / 60f) {
			KillDoomed();
			Time.frameCount++;
			Time.realtimeSinceStartup += deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && Runs(b)) { b.started = true; Call(b, "Start", null); }
			// FixedUpdate runs exactly once every frame, whatever deltaTime is; Unity runs it on a
			// fixed timestep, so zero, one or several times in a frame.
			Each("FixedUpdate");
			Each("Update");
			RunCoroutines(false);
			foreach (Animation a in Live().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Animation>())) a.Tick();
			Each("LateUpdate");
			foreach (Renderer r in Live().SelectMany(g => g.GetComponents<Renderer>())) {
				bool visible = r.isVisible;
				if (visible != r.wasVisible) r.gameObject.SendMessage(visible ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
				r.wasVisible = visible;
			}
			Labels.Clear();
			Each("OnGUI");
			RunCoroutines(true);
			KillDoomed();
			// A non-additive load only destroys the root objects not marked keep, at the end of
			// the frame it was asked in; nothing of the named scene is built, so the host must
			// build it, whereas Unity puts the scene's own objects in their place.
			if (levelToLoad != null) {
				levelToLoad = null;
				foreach (GameObject g in Live().Where(g => g.transform.parent == null && !g.keep).ToArray()) Kill(g);
			}
			Input.EndFrame();
		}

		// Destroys asked for between frames happen before the next frame starts its scripts.
		static void KillDoomed () {
			foreach (KeyValuePair<Object, float> d in doomed.ToArray())
				if (d.Value <= Time.time) { doomed.Remove(d); Kill(d.Key); }
		}

		internal static IEnumerable<GameObject> Live () { return objects.Where(g => !g.destroyed && !g.asset).ToArray(); }
		static MonoBehaviour[] Behaviours () { return Live().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray(); }
		static bool Runs (MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }
		static void Each (string message) {
			foreach (MonoBehaviour b in Behaviours()) if (b.started && Runs(b)) Call(b, message, null);
		}

		internal static void LogError (string message) {
			Errors.Add(message);
			Console.Error.WriteLine(message);
		}

		/// <summary>Calls a script's method by name, private ones included; false when it has none.</summary>
		internal static bool Call (MonoBehaviour b, string name, object value) {
			string key = b.GetType().FullName + "." + name;
			MethodInfo[] found;
			if (!methods.TryGetValue(key, out found)) {
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1));
				methods[key] = found = list.ToArray();
			}
			MethodInfo withValue = found.FirstOrDefault(m => m.GetParameters().Length == 1
				&& (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
			MethodInfo plain = found.FirstOrDefault(m => m.GetParameters().Length == 0);
			MethodInfo method = value != null ? withValue ?? plain : plain ?? withValue;
			if (method == null) return false;
			try {
				object result = method.Invoke(b, method.GetParameters().Length == 1 ? new[] { value } : null);
				if (result is IEnumerator) b.StartCoroutine((IEnumerator)result);
			} catch (TargetInvocationException e) {
				LogError(e.InnerException.ToString());
			}
			return true;
		}

		/// <summary>Runs Awake, OnEnable and OnDisable for what an activation change under go started or stopped.</summary>
		internal static void Refresh (GameObject go) {
			if (go.destroyed) return;
			foreach (GameObject g in go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray())
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray()) {
					if (b.destroyed) continue;
					if (!b.awoken && g.activeInHierarchy) { b.awoken = true; Call(b, "Awake", null); }
					bool on = Runs(b);
					if (on && !b.onEnabled) { b.onEnabled = true; Call(b, "OnEnable", null); }
					if (!on && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable", null); }
					if (!g.activeInHierarchy) foreach (Coroutine c in coroutines.Where(c => c.owner == b)) c.done = true;
				}
		}

		internal static void Destroy (Object o, float delay) { doomed.Add(new KeyValuePair<Object, float>(o, Time.time + delay)); }

		static void Kill (Object o) {
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			Component c = o as Component;
			if (go != null) {
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
				foreach (Component part in go.components.ToArray()) if (part is Transform) part.destroyed = true; else Kill(part);
				objects.Remove(go);
			} else if (c is Transform) {
				return;
			} else if (c != null) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable", null); }
				if (b != null && b.awoken) Call(b, "OnDestroy", null);
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		internal static void LoadLevel (string name, bool additive) {
			ScenesRequested.Add(name);
			if (!additive) levelToLoad = name;
		}

		/// <summary>Copies a hierarchy with its components; references inside it point at the copy.</summary>
		internal static GameObject Clone (GameObject original, Vector3 position, Quaternion rotation) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(original, null, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToArray()) {
				if (!(pair.Key is Component) || pair.Key is Transform) continue;
				for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType) {
					if (t == typeof(MonoBehaviour)) continue;
					bool engine = t.Assembly == typeof(Object).Assembly;
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						// Of a script's own fields only public ones and those marked
						// SerializeField are copied, and for any component, lists, dictionaries
						// and other class objects are not copied, so the clone keeps its own
						// initial values there; Unity also copies serializable lists and classes.
						if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
						object value = f.GetValue(pair.Key);
						if (value is Object) f.SetValue(pair.Value, map.TryGetValue((Object)value, out Object mapped) ? mapped : value);
						else if (value is Array) {
							Array a = (Array)((Array)value).Clone();
							for (int i = 0; i < a.Length; i++)
								if (a.GetValue(i) is Object && map.ContainsKey((Object)a.GetValue(i))) a.SetValue(map[(Object)a.GetValue(i)], i);
							f.SetValue(pair.Value, a);
						} else if (value == null || value is string || value.GetType().IsValueType) f.SetValue(pair.Value, value);
					}
				}
			}
			copy.name = original.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Refresh(copy);
			return copy;
		}

		static GameObject CloneTree (GameObject original, Transform parent, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
			if (!original.activeSelf) copy.SetActive(false);
			Transform from = original.transform, to = copy.transform;
			if (parent != null) to.parent = parent;
			to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
			map[original] = copy;
			map[from] = to;
			foreach (Component c in original.components.Skip(1)) {
				Component part = (Component)Activator.CreateInstance(c.GetType());
				part.gameObject = copy;
				copy.components.Add(part);
				map[c] = part;
			}
			foreach (Transform child in from.children) CloneTree(child.gameObject, to, map);
			return copy;
		}

		internal static void Step (Coroutine c) {
			c.steppedFrame = Time.frameCount;
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				LogError(e.ToString());
				more = false;
			}
			if (!more) { c.done = true; return; }
			c.wait = c.routine.Current;
			if (c.wait is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)c.wait).seconds;
		}

		static void RunCoroutines (bool endOfFrame) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done || !c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
				if (endOfFrame != c.wait is WaitForEndOfFrame || !endOfFrame && c.steppedFrame == Time.frameCount) continue;
				WWW www = c.wait as WWW;
				Coroutine inner = c.wait as Coroutine;
				if (c.wait is WaitForSeconds && Time.time < c.resumeAt || www != null && !www.isDone || inner != null && !inner.done) continue;
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
	}

	public enum KeyCode { C, Space, Escape, LeftShift, LeftControl, LeftAlt, F9 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public Vector2 position;
		public TouchPhase phase;
		public Touch (Vector2 position, TouchPhase phase) { this.position = position; this.phase = phase; }
	}

	public static class Input {
		static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touches = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }

		// Host side: a press counts as down until the end of the frame it happens before or in.
		public static void SetKey (KeyCode key, bool pressed) { Set(key.ToString(), pressed); }
		public static void SetMouseButton (int button, bool pressed) { Set("mouse" + button, pressed); }
		public static void SetAxis (string name, float value) { axes[name] = value; }
		public static void SetTouches (params Touch[] current) { touches = current; }
		static void Set (string name, bool pressed) {
			if (pressed && held.Add(name)) down.Add(name);
			if (!pressed && held.Remove(name)) up.Add(name);
		}
		internal static void EndFrame () { down.Clear(); up.Clear(); }
		internal static void Reset () {
			held.Clear(); down.Clear(); up.Clear(); axes.Clear(); touches = new Touch[0];
			mousePosition = acceleration = Vector3.zero;
		}

		public static bool GetKey (KeyCode key) { return held.Contains(key.ToString()); }
		public static bool GetKeyDown (KeyCode key) { return down.Contains(key.ToString()); }
		public static bool GetMouseButtonDown (int button) { return down.Contains("mouse" + button); }
		public static bool GetMouseButtonUp (int button) { return up.Contains("mouse" + button); }
		public static float GetAxis (string name) { float v; return axes.TryGetValue(name, out v) ? v : 0; }
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch (int index) { return touches[index]; }
	}

	public enum ScreenOrientation { Portrait, LandscapeLeft, AutoRotation }
	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Screen {
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static ScreenOrientation orientation { get; set; }
		public static int sleepTimeout { get; set; }
		public static void SetResolution (int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public enum RuntimePlatform { WindowsEditor, Android }

	public static class Application {
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static int targetFrameRate { get; set; }
		public static string persistentDataPath {
			// A folder under the system temp path, named by the process id, so files saved in one
			// run are not found in the next; Unity's path stays the same for the app across runs.
			get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "persistent-" + Environment.ProcessId)).FullName; }
		}
		public static void LoadLevel (string name) { Engine.LoadLevel(name, false); }
		/// <summary>
		/// Behaves as LoadLevel and returns nothing; Unity's returns an AsyncOperation to wait on.
		/// </summary>
		public static void LoadLevelAsync (string name) { Engine.LoadLevel(name, false); }
		/// <summary>
		/// Only records the name; no objects are added, unlike Unity, which adds the scene's
		/// objects to the current ones.
		/// </summary>
		public static void LoadLevelAdditive (string name) { Engine.LoadLevel(name, true); }
		public static void OpenURL (string url) { Engine.UrlsOpened.Add(url); }
		public static void CaptureScreenshot (string file) { Engine.Screenshots.Add(file); }
	}

	public static class PlayerPrefs {
		/// <summary>
		/// Preferences live only in this dictionary for the life of the process and are gone at
		/// exit, unlike Unity, which keeps them in the device's storage.
		/// </summary>
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public static int GetInt (string key, int defaultValue = 0) { object v; return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static void SetInt (string key, int value) { values[key] = value; }
		public static string GetString (string key, string defaultValue = "") { object v; return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetString (string key, string value) { values[key] = value; }
		public static bool HasKey (string key) { return values.ContainsKey(key); }
		public static void DeleteKey (string key) { values.Remove(key); }
		public static void DeleteAll () { values.Clear(); }
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
		public override string ToString () { return text; }
	}

	public static class Resources {
		/// <summary>A registered prefab, or the file of that name under Resources beside the build.</summary>
		public static Object Load (string path) {
			Object prefab;
			if (Engine.prefabs.TryGetValue(path, out prefab)) return prefab;
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			if (file.EndsWith(".wav")) return new AudioClip(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			// Every file that is not .wav, an image included, is read as text into a TextAsset;
			// Unity gives a Texture2D for an image.
			return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
		}
		public static T Load<T> (string path) where T : Object { return Load(path) as T; }
	}

	public class GUIStyle { public int fontSize; }
	public class GUISkin { public GUIStyle label = new GUIStyle(); }
	public static class GUI {
		public static GUISkin skin { get; } = new GUISkin();
		/// <summary>
		/// Nothing is drawn: the text only joins Engine.Labels, which Frame empties before each
		/// OnGUI pass, so it holds the latest frame's labels.
		/// </summary>
		public static void Label (Rect position, string text) { Engine.Labels.Add(text); }
	}
}
