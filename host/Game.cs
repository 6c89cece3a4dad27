// The host's game session: registers the scenes and prefabs, starts in Splash, and carries out the
// typed commands (wait, frames, axis, press, key, type, mouse, click, drag, screen, prefs, quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Game
	{
		/// <summary>Fresh engine, scenes and prefabs registered, the first scene loaded.</summary>
		public static void Start(string firstScene = "Splash")
		{
			Statics.Restore();
			Engine.Reset();
			PlayerPrefs.Reload();
			Steamworks.SteamUserStats.ResetAllStats(true);
			Scenes.Register();
			Engine.LoadSceneNow(firstScene);
		}

		static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		/// <summary>The mouse button a click or drag names after its points: left (0) unless "right" (1).</summary>
		static int Button(string[] w, int i) { return w.Length > i && w[i] == "right" ? 1 : 0; }

		/// <summary>Carries out one command; returns what it prints, or null to quit.</summary>
		public static string Command(string line)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) return "";
			switch (w[0])
			{
				case "wait": Engine.Run(Num(w[1])); return "";
				case "frames": Engine.Frames(int.Parse(w[1])); return "";
				case "axis": Input.SetAxis(w[1], w.Length > 2 ? Num(w[2]) : 1f); return "";
				case "press": Input.Press(w[1], w.Length > 2 ? Num(w[2]) : 1f); Engine.Frame(); return "";
				case "key": Input.Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Engine.Frames(2); return "";
				case "type": Input.Type(line.Trim().Substring(4).TrimStart()); Engine.Frame(); return "";
				case "mouse": Input.MoveMouse(Num(w[1]), Num(w[2])); Engine.Frame(); return "";
				case "click": Input.MoveMouse(Num(w[1]), Num(w[2])); Engine.Frames(2); Input.Click(Num(w[1]), Num(w[2]), Button(w, 3)); Engine.Frames(2); return "";
				case "drag": Input.Hold(Num(w[1]), Num(w[2]), Button(w, 5)); Engine.Frames(2); Input.MoveMouse(Num(w[3]), Num(w[4])); Engine.Frames(2); Input.Release(Button(w, 5)); Engine.Frames(2); return "";
				case "screen": return Screen();
				case "prefs": return string.Join("\n", PlayerPrefs.All().Select(p => p.Key + " = " + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
				case "quit": return null;
				default: return "unknown command: " + w[0];
			}
		}

		/// <summary>The scene name and every active object that shows something.</summary>
		public static string Screen()
		{
			StringBuilder sb = new StringBuilder("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
			{
				string shown = Shown(c);
				if (shown == null) continue;
				Vector3 scale = c.transform.lossyScale;
				if (scale.x == 0f || scale.y == 0f) continue;
				Vector3 p = c.transform.position;
				sb.Append("\n").Append(c.gameObject.name).Append(string.Format(CultureInfo.InvariantCulture, " ({0:0.##}, {1:0.##})", p.x, p.y)).Append(shown).Append(Clickable(c.gameObject));
			}
			foreach (string s in Engine.GuiText) sb.Append("\ngui: ").Append(s);
			return sb.ToString();
		}

		/// <summary>Where to click an object that takes the mouse: the screen pixel of its collider's centre through the camera that renders it.</summary>
		static string Clickable(GameObject go)
		{
			Collider2D box = go.GetComponent<Collider2D>();
			if (box == null && go.GetComponent<BoxCollider>() == null) return "";
			Camera cam = Camera.allCameras.OrderByDescending(c => c.depth).FirstOrDefault(c => (c.cullingMask & (1 << go.layer)) != 0);
			if (cam == null) return "";
			Vector3 px = cam.WorldToScreenPoint(box == null ? go.transform.position : go.transform.TransformPoint(box.offset));
			return string.Format(CultureInfo.InvariantCulture, " click={0:0} {1:0}", px.x, px.y);
		}

		static string ColorText(Color c) { return c == Color.white ? "" : string.Format(CultureInfo.InvariantCulture, " color=({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", c.r, c.g, c.b, c.a); }

		static string Shown(Component c)
		{
			SpriteRenderer sr = c as SpriteRenderer;
			if (sr != null) return sr.enabled && sr.sprite != null && sr.color.a > 0f ? " sprite=" + sr.sprite.name + ColorText(sr.color) : null;
			GUIText gt = c as GUIText;
			if (gt != null) return gt.enabled && !string.IsNullOrEmpty(gt.text) ? " text=\"" + gt.text.Replace("\n", "\\n") + "\"" + ColorText(gt.color) : null;
			Text t = c as Text;
			if (t != null) return t.enabled && !string.IsNullOrEmpty(t.text) ? " text=\"" + t.text.Replace("\n", "\\n") + "\"" + ColorText(t.color) : null;
			TextMesh tm = c as TextMesh;
			if (tm != null) return !string.IsNullOrEmpty(tm.text) ? " text=\"" + tm.text.Replace("\n", "\\n") + "\"" + ColorText(tm.color) : null;
			return null;
		}
	}
}
