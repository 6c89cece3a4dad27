// Stand-in for Unity's renderers, text, lights, audio, camera, animator and assets (UnityEngine, UnityEngine.UI):
// they keep their values and draw or play nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object { }

	public sealed class Texture2D : Texture { }

	public sealed class Mesh : Object { }

	public sealed class Shader : Object
	{
		/// <summary>
		/// This stub always returns a new shader with the requested name, unlike Unity, which
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Color GetColor(string name) { object v; return props.TryGetValue(name, out v) ? (Color)v : Color.white; }
		public void SetColor(string name, Color value) { props[name] = value; }
		public void SetVector(string name, Vector4 value) { props[name] = value; }
		public void SetFloat(string name, float value) { props[name] = value; }
		public float GetFloat(string name) { object v; return props.TryGetValue(name, out v) ? (float)v : 0f; }
	}

	public sealed class Sprite : Object
	{
		/// <summary>
		/// Every sprite here is 16 by 16 pixels at 100 pixels per unit, so its bounds are 0.16
		/// units square; in Unity, rect and pixelsPerUnit come from the imported texture.
		/// </summary>
		public Rect rect = new Rect(0, 0, 16, 16);
		public float pixelsPerUnit = 100f;
		public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
		public static Sprite Blank(string name) { return new Sprite { name = name }; }
	}

	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
	}

	public sealed class AudioClip : Object
	{
		/// <summary>
		/// Every clip lasts one second unless lengthValue is set, unlike Unity, where length is the
		/// clip's real duration.
		/// </summary>
		public float lengthValue = 1f;
		public float length { get { return lengthValue; } }
	}

	public class RuntimeAnimatorController : Object
	{
		/// <summary>State table: the clips are engine data, so the host fills this (not a Unity API).</summary>
		public readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public string defaultState;

		public RuntimeAnimatorController State(string state, float length, string next = null, bool loop = false, params AnimationEventInfo[] events)
		{
			return State(state, length, next, loop, null, events);
		}

		public RuntimeAnimatorController State(string state, float length, string next, bool loop, Action<Animator> enter, params AnimationEventInfo[] events)
		{
			states[state] = new AnimationState { length = length, next = next, loop = loop, enter = enter, events = events.ToList() };
			if (defaultState == null) defaultState = state;
			return this;
		}
	}

	/// <summary>One clip of the host's table (not a Unity API).</summary>
	public sealed class AnimationState
	{
		public float length = 1f;
		public bool loop;
		public string next;
		/// <summary>What the clip's curves set when it starts (scale, colour, ...).</summary>
		public Action<Animator> enter;
		public List<AnimationEventInfo> events = new List<AnimationEventInfo>();
	}

	/// <summary>An animation event: at this time, send this method with an optional argument.</summary>
	public sealed class AnimationEventInfo
	{
		public float time;
		public string method;
		public object argument;
		public AnimationEventInfo(float time, string method, object argument = null) { this.time = time; this.method = method; this.argument = argument; }
	}

	public struct AnimatorStateInfo
	{
		internal string state;
		internal float time, clipLength;
		public bool IsName(string name) { return name == state || name == "Base Layer." + state; }
		public float normalizedTime { get { return clipLength <= 0f ? 1f : time / clipLength; } }
		public float length { get { return clipLength; } }
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController controller;
		public float speedValue = 1f;
		public string state;
		public float stateTime;
		public Dictionary<string, object> parameters = new Dictionary<string, object>();
		/// <summary>Parameter-driven transitions, as the host's table gives them (not a Unity API).</summary>
		public Func<Animator, string> transitions;
		/// <summary>Length of a state that the table does not hold.</summary>
		public static float UnknownStateLength = 0.5f;
		bool fresh;

		public RuntimeAnimatorController runtimeAnimatorController { get { return controller; } set { controller = value; state = null; } }
		public float speed { get { return speedValue; } set { speedValue = value; } }
		public bool isInitialized { get { return gameObject.activeInHierarchy; } }

		AnimationState Clip(string s)
		{
			AnimationState clip;
			if (s != null && controller != null && controller.states.TryGetValue(s, out clip)) return clip;
			return new AnimationState { length = UnknownStateLength };
		}

		/// <summary>As Unity's Play without a time: the state already playing (or ended) goes on, it does not restart.</summary>
		public void Play(string stateName) { if (stateName != state) Play(stateName, -1, 0f); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = stateName;
			AnimationState clip = Clip(stateName);
			stateTime = Math.Max(0f, normalizedTime) * clip.length;
			fresh = true;
			if (clip.enter != null) clip.enter(this);
		}

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) ? (float)v : 0f; }
		public void SetInteger(string name, int value) { parameters[name] = value; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (state == null && controller != null) Play(controller.defaultState);
			return new AnimatorStateInfo { state = state, time = stateTime, clipLength = Clip(state).length };
		}

		internal void Advance(float dt)
		{
			if (state == null && controller != null && controller.defaultState != null) Play(controller.defaultState);
			if (transitions != null)
			{
				string next = transitions(this);
				if (next != null && next != state) Play(next);
			}
			if (state == null) return;
			AnimationState clip = Clip(state);
			float from = stateTime;
			bool includeStart = fresh;
			fresh = false;
			stateTime += dt * speedValue;
			string current = state;
			foreach (AnimationEventInfo e in clip.events)
				if ((e.time > from || (includeStart && e.time >= from)) && e.time <= stateTime)
				{
					Engine.Send(gameObject, e.method, e.argument);
					if (state != current || destroyed) return;
				}
			if (stateTime < clip.length) return;
			if (clip.next != null) { Play(clip.next, -1, 0f); return; }
			if (clip.loop && clip.length > 0f)
			{
				stateTime -= clip.length;
				fresh = true;
			}
		}
	}

	public class Renderer : Component
	{
		public bool enabledValue = true;
		public Material materialValue;
		public int sortingLayerID;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
		public Material material
		{
			// Here material and sharedMaterial are one object, created on first read without a
			// shader; Unity's material getter returns a copy of the shared material for this
			// renderer alone.
			get { if (materialValue == null) materialValue = new Material((Shader)null) { name = "Default" }; return materialValue; }
			set { materialValue = value; }
		}
		public Material sharedMaterial { get { return material; } set { material = value; } }
		/// <summary>
		/// Any renderer other than SpriteRenderer reports a zero-size box at its position, unlike
		/// Unity, which bounds the drawn geometry.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = sprite == null ? Vector3.zero : sprite.bounds.size;
				Vector3 l = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x * l.x), Math.Abs(s.y * l.y), 0));
			}
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class GUIText : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public float lineSpacing = 1f;
		public Vector2 pixelOffset;
	}

	public sealed class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}

	public sealed class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
		public Color color = Color.white;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool mute, loop, ignoreListenerVolume, playOnAwake;
		public bool isPlaying;
		public bool paused;
		public AudioClip lastOneShot;
		public void Play() { isPlaying = clip != null; paused = false; }
		public void Stop() { isPlaying = false; paused = false; }
		public void Pause() { if (isPlaying) { isPlaying = false; paused = true; } }
		public void UnPause() { if (paused) { isPlaying = true; paused = false; } }
		public void PlayOneShot(AudioClip clip) { lastOneShot = clip; }
		/// <summary>
		/// volumeScale is ignored and nothing plays; Unity plays the clip once at that volume.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public bool orthographic = true;
		public Color backgroundColor = Color.black;
		public int cullingMask = -1;
		public float depth;

		internal static void Reset() { }

		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
		}

		float UnitsPerPixel { get { return orthographicSize * 2f / Screen.height; } }

		/// <summary>
		/// Every camera is treated as orthographic and unrotated, whatever orthographic holds,
		/// unlike Unity, which applies the camera's real projection.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, p.z + c.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		public float lineSpacing = 1f;
		/// <summary>
		/// Only explicit line breaks are counted, with no font metrics or wrapping, unlike Unity's
		/// layout: two lines at size 14 and spacing 1 give 28.
		/// </summary>
		public float preferredHeight { get { return (text ?? "").Split('\n').Length * fontSize * lineSpacing; } }
	}
}
