// Stand-in for the game engine's rendering, text, light, sound and animation components. Nothing is
// drawn or played: each keeps the values and states the game's scripts set and read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Shader : Object { }
	public enum TextureFormat { RGB24 }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object {
		public int width, height;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture {
		Color[] pixels;
		public Texture2D (int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		public Texture2D (int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		// The image's pixels are not decoded.
		public bool LoadImage (byte[] data) { return data != null && data.Length > 0; }
		public void Apply () { }
		/// <summary>
		/// Takes the single nearest pixel with no blending between neighbours, unlike Unity's
		/// bilinear sample; nothing here writes the pixels, so each sample is the default Color.
		/// </summary>
		public Color GetPixelBilinear (float u, float v) {
			int x = Mathf.Clamp((int)(Mathf.Repeat(u, 1) * width), 0, width - 1), y = Mathf.Clamp((int)(Mathf.Repeat(v, 1) * height), 0, height - 1);
			return pixels[y * width + x];
		}
	}

	public class Material : Object {
		internal Renderer owner;
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Color color = Color.white;
		public Material (Shader shader) { this.shader = shader; }
		public Material (Material source) {
			shader = source.shader; mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset; color = source.color;
			properties = new Dictionary<string, object>(source.properties);
		}
		public void SetColor (string property, Color value) { properties[property] = value; }
		public void SetFloat (string property, float value) { properties[property] = value; }
	}

	public class Renderer : Component {
		Material shared = new Material((Shader)null);
		public bool enabled = true;
		public int lightmapIndex = 255;
		public Material[] materials = new Material[0];
		internal bool wasVisible;
		/// <summary>
		/// True whenever the renderer is enabled and its object active; Unity's isVisible is true
		/// only while some camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		// Reading material gives this renderer its own copy, as the engine does.
		public Material material {
			get { if (shared.owner != this) shared = new Material(shared) { owner = this }; return shared; }
			set { shared = value; }
		}
		// A text is measured plainly: every character advances half its character size.
		public Bounds bounds {
			get {
				Vector3 size = transform.lossyScale;
				TextMesh text = GetComponent<TextMesh>();
				if (text != null) {
					string[] lines = (text.text ?? "").Split('\n');
					size = Vector3.Scale(size, new Vector3(lines.Max(l => l.Length) * text.characterSize / 2, lines.Length * text.characterSize, 0));
				}
				return new Bounds(transform.position, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
			}
		}
	}

	public class TextMesh : Component {
		public string text = "";
		public Color color = Color.white;
		public float characterSize = 1;
	}

	public class Light : Behaviour {
		public Color color = Color.white;
	}

	public class AudioClip : Object {
		public float length { get; private set; }
		// A PCM wave file: its length follows from the data size and the byte rate in its header.
		internal AudioClip (byte[] wav) {
			int byteRate = BitConverter.ToInt32(wav, 28);
			length = byteRate > 0 ? (wav.Length - 44) / (float)byteRate : 0;
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1, pitch = 1;
		public bool isPlaying { get; private set; }
		public void Play () { isPlaying = true; }
		public void PlayDelayed (float seconds) { isPlaying = true; }
		public void Stop () { isPlaying = false; }
		public void Pause () { isPlaying = false; }
		// A one-shot sound plays on an object of its own, removed when the clip ends.
		public static void PlayClipAtPoint (AudioClip clip, Vector3 position) {
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.Play();
			Object.Destroy(go, clip ? clip.length : 0);
		}
	}

	public enum PlayMode { StopSameLayer, StopAll }

	public class AnimationClip : Object { public float length = 1; }

	public class AnimationState {
		public AnimationClip clip = new AnimationClip();
		public float speed = 1, time;
		public bool enabled;
		public float normalizedTime { get { return time / clip.length; } set { time = value * clip.length; } }
	}

	public class Animation : Behaviour {
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationState this[string name] {
			get { AnimationState s; if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState(); return s; }
		}
		public bool Play (string name) { return Play(name, PlayMode.StopSameLayer); }
		/// <summary>
		/// The mode is ignored and every state is stopped; with StopSameLayer Unity stops only
		/// states on the same layer.
		/// </summary>
		public bool Play (string name, PlayMode mode) {
			foreach (AnimationState s in states.Values) s.enabled = false;
			this[name].enabled = true;
			this[name].time = 0;
			return true;
		}
		public bool IsPlaying (string name) { AnimationState s; return states.TryGetValue(name, out s) && s.enabled; }
		internal void Tick () {
			if (enabled) foreach (AnimationState s in states.Values.Where(s => s.enabled)) s.time += Time.deltaTime * s.speed;
		}
	}

	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour {
		readonly HashSet<string> triggers = new HashSet<string>();
		public RuntimeAnimatorController runtimeAnimatorController;
		public void SetTrigger (string name) { triggers.Add(name); }
		/// <summary>
		/// Answers whether SetTrigger was ever called with that name, since triggers are never
		/// cleared; Unity's GetBool reads a bool parameter of the controller.
		/// </summary>
		public bool GetBool (string name) { return triggers.Contains(name); }
	}

	public class LightmapData { public Texture2D lightmapFar; }
	public static class LightmapSettings { public static LightmapData[] lightmaps = new LightmapData[0]; }
	public static class RenderSettings { public static bool fog; }
}
