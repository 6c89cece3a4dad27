// Stand-in for Unity's static services: Input, Event, GUI, PlayerPrefs, Resources, SceneManager,
// Application, Screen, Cursor, Debug, QualitySettings, WWW. Plain values; input is set by the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public sealed class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> pressedAxes = new HashSet<string>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), releaseNext = new HashSet<KeyCode>();
		static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3], mouseReleaseNext = new bool[3], mouseKept = new bool[3];
		internal static string typed = "";
		public static Vector3 mousePosition { get; private set; }

		internal static void Reset()
		{
			axes.Clear(); pressedAxes.Clear(); down.Clear(); up.Clear(); releaseNext.Clear(); typed = "";
			for (int i = 0; i < 3; i++) mouseHeld[i] = mouseDown[i] = mouseUp[i] = mouseReleaseNext[i] = mouseKept[i] = false;
			mousePosition = Vector3.zero;
		}

		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return mouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
		public static bool anyKey { get { return down.Count > 0 || axes.Values.Any(v => v != 0f) || mouseHeld.Any(b => b); } }
		/// <summary>
		/// Always an empty array in this stub, as if no joystick were connected; Unity lists the
		/// names of the joysticks it has detected.
		/// </summary>
		public static string[] GetJoystickNames() { return new string[0]; }

		// ---- set by the host or a test (not Unity API) ----

		/// <summary>Holds an axis or button at a value until changed (0 releases).</summary>
		public static void SetAxis(string name, float value) { axes[name] = value; pressedAxes.Remove(name); }

		/// <summary>An axis or button at 1 for one frame, then 0.</summary>
		public static void Press(string name, float value = 1f) { axes[name] = value; pressedAxes.Add(name); }

		/// <summary>A key down this frame and up the next.</summary>
		public static void Key(KeyCode key) { down.Add(key); }

		/// <summary>Characters typed this frame.</summary>
		public static void Type(string text) { typed += text; }

		public static void MoveMouse(float x, float y) { mousePosition = new Vector3(x, y, 0); }

		/// <summary>Mouse button pressed this frame and released the next.</summary>
		public static void Click(float x, float y, int button = 0)
		{
			MoveMouse(x, y);
			mouseHeld[button] = mouseDown[button] = true;
		}

		/// <summary>Mouse button pressed this frame and held (a drag) until Release.</summary>
		public static void Hold(float x, float y, int button = 0) { Click(x, y, button); mouseKept[button] = true; }

		public static void Release(int button = 0) { mouseKept[button] = mouseHeld[button] = false; mouseUp[button] = true; }

		internal static IEnumerable<Event> GuiEvents()
		{
			Vector2 gm = new Vector2(mousePosition.x, Screen.height - mousePosition.y);
			yield return new Event { type = EventType.Layout, mousePosition = gm };
			foreach (KeyCode k in down.ToList()) yield return new Event { type = EventType.KeyDown, keyCode = k, mousePosition = gm };
			foreach (KeyCode k in up.ToList()) yield return new Event { type = EventType.KeyUp, keyCode = k, mousePosition = gm };
			GUI.repaint = true;
			yield return new Event { type = EventType.Repaint, mousePosition = gm };
			GUI.repaint = false;
		}

		internal static void EndFrame()
		{
			foreach (string a in pressedAxes) axes[a] = 0f;
			pressedAxes.Clear();
			up.Clear();
			foreach (KeyCode k in down) up.Add(k);
			down.Clear();
			typed = "";
			for (int i = 0; i < 3; i++)
			{
				mouseUp[i] = mouseReleaseNext[i];
				mouseReleaseNext[i] = mouseDown[i] && !mouseKept[i];
				if (mouseReleaseNext[i]) mouseHeld[i] = false;
				mouseDown[i] = false;
			}
		}

		internal static bool MouseReleasedThisFrame(int button) { return mouseUp[button]; }
	}

	public sealed class Event
	{
		public static Event current { get; set; } = new Event();
		public EventType type { get; set; } = EventType.Layout;
		public KeyCode keyCode { get; set; }
		public Vector2 mousePosition { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
	}

	public sealed class GUIStyle
	{
		public int fontSize { get; set; }
		public GUIStyle() { }
		/// <summary>
		/// Copies only fontSize from the other style, unlike Unity's copy constructor, which copies
		/// every setting of the style.
		/// </summary>
		public GUIStyle(GUIStyle other) { if (other != null) fontSize = other.fontSize; }
	}

	public sealed class GUISettings
	{
		public Color cursorColor { get; set; } = Color.white;
		public Color selectionColor { get; set; } = Color.white;
	}

	public sealed class GUISkin : Object
	{
		readonly GUISettings settingsValue = new GUISettings();
		public GUISettings settings { get { return settingsValue; } }
	}

	public class TextEditor
	{
		public int cursorIndex { get; set; }
		public int selectIndex { get; set; }
	}

	public class GUIUtility
	{
		static readonly Dictionary<int, object> state = new Dictionary<int, object>();
		public static int keyboardControl { get; set; }
		public static object GetStateObject(Type t, int controlID)
		{
			object o;
			if (!state.TryGetValue(controlID, out o) || o.GetType() != t) state[controlID] = o = Activator.CreateInstance(t);
			return o;
		}
	}

	public class GUI
	{
		internal static bool repaint;
		static string nextName, focused = "";
		public static Color color { get; set; } = Color.white;
		public static int depth { get; set; }
		public static GUISkin skin { get; set; } = new GUISkin();

		internal static void Reset() { focused = ""; nextName = null; Engine.GuiText.Clear(); }

		internal static void BeginFrame() { Engine.GuiText.Clear(); }

		static bool Clicked(Rect r)
		{
			Vector3 m = Input.mousePosition;
			return Input.GetMouseButtonDown(0) && !repaint && Event.current.type == EventType.Layout && r.Contains(new Vector2(m.x, Screen.height - m.y));
		}

		/// <summary>
		/// Draws nothing: in the repaint pass the text is only added to Engine.GuiText, whereas
		/// Unity renders the label on screen.
		/// </summary>
		public static void Label(Rect position, string text) { if (repaint) Engine.GuiText.Add(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
		/// <summary>
		/// An empty body here, unlike Unity, which draws the texture into the rectangle.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image) { }
		public static void SetNextControlName(string name) { nextName = name; }
		public static void FocusControl(string name) { focused = name ?? ""; }
		public static string GetNameOfFocusedControl() { return focused; }

		static string Edit(Rect position, string text, int maxLength)
		{
			string name = nextName;
			nextName = null;
			if (name != null && Clicked(position)) focused = name;
			if (Event.current.type == EventType.Layout && Input.typed.Length > 0 && (name == null || name == focused))
			{
				text = (text ?? "") + Input.typed;
				Input.typed = "";
				if (text.Length > maxLength) text = text.Substring(0, maxLength);
				TextEditor te = (TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
				te.cursorIndex = te.selectIndex = text.Length;
			}
			if (repaint) Engine.GuiText.Add(text);
			return text;
		}

		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return Edit(position, text, maxLength); }
		public static string TextField(Rect position, string text, int maxLength) { return Edit(position, text, maxLength); }
		public static string TextArea(Rect position, string text, int maxLength) { return Edit(position, text, maxLength); }
		public static bool Toggle(Rect position, bool value, string text)
		{
			if (repaint) Engine.GuiText.Add((value ? "[x] " : "[ ] ") + text);
			return Clicked(position) ? !value : value;
		}
	}

	public class PlayerPrefs
	{
		static Dictionary<string, object> prefs;
		static string loadedFrom;

		/// <summary>The prefs file: GAME_PREFS, else under the user's home.</summary>
		public static string FilePath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("GAME_PREFS");
				return string.IsNullOrEmpty(p) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game", "prefs.txt") : p;
			}
		}

		static Dictionary<string, object> Prefs
		{
			get
			{
				string path = FilePath;
				if (prefs != null && loadedFrom == path) return prefs;
				prefs = new Dictionary<string, object>();
				loadedFrom = path;
				if (!File.Exists(path)) return prefs;
				foreach (string line in File.ReadAllLines(path))
				{
					string[] p = line.Split(new[] { '\t' }, 3);
					if (p.Length < 3) continue;
					string v = Uri.UnescapeDataString(p[2]);
					prefs[Uri.UnescapeDataString(p[0])] = p[1] == "i" ? (object)int.Parse(v, CultureInfo.InvariantCulture) : p[1] == "f" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
				}
				return prefs;
			}
		}

		/// <summary>Drops what was read, so the next read comes from the file again.</summary>
		public static void Reload() { prefs = null; }

		public static void Save()
		{
			string path = FilePath;
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllLines(path, Prefs.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p =>
				Uri.EscapeDataString(p.Key) + "\t" + (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" +
				Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
		}

		public static IEnumerable<KeyValuePair<string, object>> All() { return Prefs.OrderBy(p => p.Key, StringComparer.Ordinal).ToList(); }

		/// <summary>
		/// Each set writes the whole file through Save at once, whereas Unity keeps changes in
		/// memory until Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		/// <summary>The game's keys; the screen's own stay, as Unity writes them again when it quits.</summary>
		public static void DeleteAll()
		{
			foreach (string key in Prefs.Keys.Where(k => !k.StartsWith("Screenmanager ", StringComparison.Ordinal)).ToList()) Prefs.Remove(key);
			Save();
		}
	}

	public sealed class Resources
	{
		/// <summary>Folder of the text assets: Resources beside the build.</summary>
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
		/// <summary>Assets that are neither text nor prefab (materials), by path, as the host declares them.</summary>
		public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)))
			{
				GameObject prefab = Engine.Prefab(path);
				if (prefab != null || systemTypeInstance == typeof(GameObject)) return prefab;
			}
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in new[] { ".xml", ".txt", "" })
				{
					string file = Path.Combine(Root, path + ext);
					if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
			Object a;
			if (Assets.TryGetValue(path, out a) && systemTypeInstance.IsInstanceOfType(a)) return a;
			if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset)) return null;
			Object o;
			string key = systemTypeInstance.Name + ":" + path;
			if (!placeholders.TryGetValue(key, out o))
			{
				// A path with no asset gives a placeholder, cached per type and path, in this
				// stub; Unity's Resources.Load returns null when nothing is found.
				o = systemTypeInstance == typeof(Material) ? new Material((Shader)null) : (Object)Activator.CreateInstance(systemTypeInstance);
				o.name = Path.GetFileName(path);
				placeholders[key] = o;
			}
			return o;
		}
	}

	public class Application
	{
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string buildGUID { get { return "00000000000000000000000000000000"; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}
		public static void Quit() { Engine.QuitRequested = true; }
	}

	public sealed class Screen
	{
		public static int width { get; private set; } = 960;
		public static int height { get; private set; } = 600;
		public static bool fullScreen { get; set; }
		public static Resolution[] resolutions
		{
			get
			{
				// A fixed list of three sizes in this stub; Unity reports the modes the monitor
				// supports.
				return new[] { new Resolution { width = 960, height = 600 }, new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
			}
		}
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Resolution max = resolutions[resolutions.Length - 1];
			Screen.width = Math.Min(width, max.width);
			Screen.height = Math.Min(height, max.height);
			fullScreen = fullscreen;
			PlayerPrefs.SetInt(WidthKey, Screen.width);
			PlayerPrefs.SetInt(HeightKey, Screen.height);
			PlayerPrefs.SetInt(FullScreenKey, fullscreen ? 1 : 0);
		}

		// As Unity's player, the mode and size are kept in the prefs under keys of their own, and the next run starts in them.
		internal const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", FullScreenKey = "Screenmanager Is Fullscreen mode";

		internal static void Load()
		{
			width = PlayerPrefs.GetInt(WidthKey, 960);
			height = PlayerPrefs.GetInt(HeightKey, 600);
			fullScreen = PlayerPrefs.GetInt(FullScreenKey) == 1;
		}
	}

	public class Cursor
	{
		public static bool visible { get; set; } = true;
		public static Texture2D texture { get; private set; }
		/// <summary>
		/// Only stores the texture: hotspot and mode are ignored and nothing changes on screen,
		/// unlike Unity, which replaces the mouse cursor.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; }
	}

	public class Debug
	{
		static void Write(string kind, object message)
		{
			// Writes to standard error only while GAME_TRACE is set, whereas Unity always writes
			// log messages to the player log.
			if (Environment.GetEnvironmentVariable("GAME_TRACE") != null) Console.Error.WriteLine("[" + kind + "] " + message);
		}
		public static void Log(object message) { Write("log", message); }
		public static void LogWarning(object message) { Write("warning", message); }
	}

	public sealed class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public class WWW
	{
		readonly string path;
		public WWW(string url) { this.url = url; path = url.StartsWith("file://") ? url.Substring(7) : url; }
		public string url { get; private set; }
		/// <summary>
		/// Always done at once, with no request made; Unity's WWW runs the download in the
		/// background and sets isDone only when it ends.
		/// </summary>
		public bool isDone { get { return true; } }
		public string error { get { return File.Exists(path) ? null : "not found: " + path; } }
		/// <summary>
		/// Returns a new clip named after the file without reading it, so the clip holds no audio,
		/// unlike Unity, which decodes the downloaded data.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream) { return new AudioClip { name = Path.GetFileNameWithoutExtension(path) }; }
		public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
		public void Dispose() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
	}

	public class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveScene, buildIndex = Engine.ActiveSceneIndex }; }
		public static void LoadScene(int sceneBuildIndex) { Engine.LoadScene(sceneBuildIndex); }
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
	}
}
