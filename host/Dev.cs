// Developer furniture the world and room scenes hold: the developer console (opens only when the
// program's first argument is -dev), the pattern editor's buttons that GUISetup places beside the
// traps, the debug readouts MainSetup shows in developer mode, the map's edge menus, the hat's sparks.
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class DevTools
	{
		/// <summary>DevConsole, opened with the back-quote key.</summary>
		public static void Console()
		{
			Add<DevConsole>(Obj("DevConsole"), d =>
			{
				d.ConsoleButton = KeyCode.BackQuote;
				d.InputStyle = new GUIStyle { fontSize = 18 };
				d.ConsoleStyle = new GUIStyle { fontSize = 16 };
			});
		}

		/// <summary>A room's console, GUISetup's skin and editor buttons, and the FPS and debug readouts under MainSetup.</summary>
		public static void Room(GameObject setup)
		{
			Console();
			GUISetup g = setup.GetComponent<GUISetup>();
			g.customSkin = new GUISkin();
			g.EditorPauseButton_01 = Pause("EditorPauseButton_01", ',');
			g.EditorPauseButton_025 = Pause("EditorPauseButton_025", '.');
			g.EditorPauseButton_05 = Pause("EditorPauseButton_05", '-');
			g.EditorPauseButton_Type = Button("EditorTypeButton");
			Show(Obj("Icon", g.EditorPauseButton_Type), "editor_type_0");
			Add<EditorTypeButton>(g.EditorPauseButton_Type, t => t.TypeSprites = Arts("editor_type", 22));
			g.EditorPauseButton_Play = Button("EditorPlayButton");
			Add<EditorPlayButton>(g.EditorPauseButton_Play, p => p.PlaySprites = new[] { Art("editor_play"), Art("editor_stop") });
			GameObject fps = setup.transform.Find("FpsDisplay").gameObject, debug = setup.transform.Find("TextDebugger").gameObject;
			Add<ShowFPS>(fps, s => s.labelfps = fps.GetComponent<GUIText>());
			Add<FontScaleFix>(fps);
			Add<Debugger>(debug);
			Add<FontScaleFix>(debug);
		}

		/// <summary>
		/// The map's top menu frames (MenuTop: tags menu_loot at the left and menu_inventory at the right,
		/// which the hide-UI key looks up) and the controls legend (MenuBottom), placed by units per pixel.
		/// </summary>
		public static void Layout()
		{
			Top("Loot Menu Top", "menu_loot", true);
			Top("Inventory Menu Top", "menu_inventory", false);
			GameObject legend = Obj("Map Controls", layer: UILayer);
			Show(legend, "map_controls").sprite.rect = new Rect(0, 0, 80, 20);
			Add<MenuBottom>(legend);
		}

		static void Top(string name, string tag, bool left)
		{
			GameObject top = Obj(name, tag: tag, layer: UILayer);
			GameObject c = Obj("Container", top);
			Show(c, name.Replace(' ', '_').ToLower()).sprite.rect = new Rect(0, 0, 60, 30);
			Animator(c).State("start", 0.3f, "hold").State("hold", 0.1f, null, true);
			Add<MenuTop>(top, m => m.isLeft = left);
		}

		/// <summary>The hat's sparks (an asset when built inside a prefab): a short clip that removes itself.</summary>
		public static Transform Sparks()
		{
			GameObject s = Obj("Sparks");
			Show(s, "sparks");
			Animator(s).State("sparks", 0.4f, null, true, Ev(0.4f, "OnAnimEnd"));
			Add<RewardMagicSpark>(s);
			return s.transform;
		}

		/// <summary>A hidden clickable button (a 3D box, so it takes the mouse without touching 2D physics).</summary>
		static GameObject Button(string name)
		{
			GameObject b = Obj(name);
			Show(b, name.ToLower());
			Add<BoxCollider>(b, c => c.size = new Vector3(0.1f, 0.1f, 0.1f));
			b.SetActive(false);
			return b;
		}

		static GameObject Pause(string name, char note)
		{
			GameObject b = Button(name);
			Add<EditorPauseButton>(b, p => p.PatternCharacter = note);
			return b;
		}
	}
}
