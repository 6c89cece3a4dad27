// Small helpers that the scene and prefab builders share: objects, components, blank art, animator
// tables, the cameras and the persistent objects every scene holds, and the system menus.
using System;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class Build
	{
		public const int UILayer = 5;

		/// <summary>A named object, optionally under a parent, at a local position, with a tag and layer.</summary>
		public static GameObject Obj(string name, GameObject parent = null, float x = 0f, float y = 0f, string tag = null, int layer = -1)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent.transform, false);
				go.layer = parent.layer;
			}
			go.transform.localPosition = new Vector3(x, y, 0f);
			if (tag != null) go.tag = tag;
			if (layer >= 0) go.layer = layer;
			return go;
		}

		/// <summary>Adds a component and sets its inspector values before it wakes.</summary>
		public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
		{
			T c = go.AddComponent<T>();
			if (init != null) init(c);
			return c;
		}

		/// <summary>A blank sprite named after its art.</summary>
		public static Sprite Art(string name) { return Sprite.Blank(name); }

		public static Sprite[] Arts(string prefix, int count) { return Enumerable.Range(0, count).Select(i => Art(prefix + "_" + i)).ToArray(); }

		public static AudioClip Sound(string name) { return new AudioClip { name = name }; }

		public static Texture2D Tex(string name) { return new Texture2D { name = name }; }

		/// <summary>A SpriteRenderer showing blank art with that name.</summary>
		public static SpriteRenderer Show(GameObject go, string sprite, Color? color = null)
		{
			return Add<SpriteRenderer>(go, r => { r.sprite = sprite == null ? null : Art(sprite); r.color = color ?? Color.white; });
		}

		public static BoxCollider2D Box(GameObject go, float w, float h, bool trigger = false)
		{
			return Add<BoxCollider2D>(go, b => { b.size = new Vector2(w, h); b.isTrigger = trigger; });
		}

		public static AnimationEventInfo Ev(float time, string method, object argument = null) { return new AnimationEventInfo(time, method, argument); }

		/// <summary>An Animator whose clip table the builder fills.</summary>
		public static RuntimeAnimatorController Animator(GameObject go)
		{
			RuntimeAnimatorController table = new RuntimeAnimatorController { name = go.name };
			Add<Animator>(go, a => a.controller = table);
			return table;
		}

		/// <summary>
		/// The cameras, the scene's fade and wipe, StaticCoroutine, and the objects that persist from the
		/// first scene that holds them (LevelManager and BGM: the splash holds neither).
		/// </summary>
		public static GameObject Common(bool levelManager = true, bool enterPlace = true)
		{
			GameObject main = Obj("Main Camera", tag: "MainCamera");
			Add<Camera>(main, c => c.cullingMask = ~(1 << UILayer));
			Add<AudioListener>(main);
			GameObject lowest = Obj("UICameraLowest", tag: "UICameraLowest");
			Camera low = Add<Camera>(lowest, c => { c.cullingMask = 0; c.depth = 1; });
			GameObject highest = Obj("UICameraHighest", tag: "UICameraHighest");
			Camera high = Add<Camera>(highest, c => { c.cullingMask = 1 << UILayer; c.depth = 2; });
			GameObject cameras = Obj("Cameras");
			Add<CamerasInit>(cameras, c =>
			{
				c.MainCamera = main;
				c.UICameraLowest = low;
				c.UICameraHighest = high;
				c.FPSLimiterButton = KeyCode.F9;
				c.HideUIButton = KeyCode.F10;
			});
			GameObject routines = Obj("StaticCoroutine");
			Add<StaticCoroutine>(routines);
			if (levelManager)
			{
				Add<LevelManager>(Obj("LevelManager"));
				GameObject bgm = Obj("BGM", tag: "bgm");
				Add<AudioSource>(bgm);
				Add<BGM>(bgm, b =>
				{
					b.Volume = 1f;
					b.Title_Volume = 0.8f;
					b.Overworld_Volume = 0.6f;
					b.Boss_Volume = 0.9f;
					b.Intro_Volume = b.Cellars_Volume = b.Castle_Volume = b.Garden_Volume = 0.7f;
					b.Forge_Volume = b.Forge_Lava_Volume = b.Palace_Volume = b.Curse_Volume = 0.7f;
				});
			}
			GameObject steam = Obj("SteamAchievements");
			Add<SteamAchievements>(steam);
			GameObject cursor = Obj("Cursor");
			Add<CursorController>(cursor, c => c.cursorTexture = Tex("cursor"));
			GameObject place = Obj("EnterPlace");
			Add<ScreenWipe>(place);
			Add<FadeInOut>(place, f => { f.fadeOutTexture = Tex("black"); f.first_fadeOutTexture = Tex("black"); f.FirstFadeOutColor = Color.black; });
			if (enterPlace)
				Add<EnterPlace>(place, e => { e.camera1 = main.GetComponent<Camera>(); e.camera2 = low; e.shapeMesh = new[] { new Mesh { name = "wipe" } }; });
			return place;
		}

		/// <summary>The dimming blanket behind the system menus (tag system_blanket).</summary>
		public static void Blanket()
		{
			GameObject blanket = Obj("SystemMenuBlanket", tag: "system_blanket", layer: UILayer);
			Show(blanket, "blanket", new Color(0f, 0f, 0f, 0.7f));
			Box(blanket, 1f, 1f, true);
			Add<SystemMenuBlanket>(blanket);
		}

		/// <summary>
		/// A system menu (SystemMenuController) with its items under a container child and its framed
		/// panel (NineSlice_Rectangle) under a frame, as both look up their controller two levels up;
		/// its animator sends SetAnimationRunning/SetOpened on "open" and SetClosed on "close".
		/// </summary>
		public static SystemMenuController Menu(string name, string tag, SystemMenuTypes type, params string[] items)
		{
			GameObject menu = Obj(name, tag: tag, layer: UILayer);
			menu.transform.localPosition = new Vector3(0f, 0f, -1f);
			Animator(menu)
				.State("closed", 0.1f, null, true, a => a.transform.localScale = Vector3.zero)
				.State("open", 0.2f, "opened", false, a => a.transform.localScale = Vector3.one, Ev(0f, "SetAnimationRunning"), Ev(0.2f, "SetOpened"))
				.State("opened", 0.1f, loop: true)
				.State("close", 0.2f, "closed", false, Ev(0.2f, "SetClosed"));
			GameObject container = Obj("Items", menu);
			GameObject frame = Obj("Frame", menu, 0f, 0.4f - 0.075f * Math.Max(items.Length - 1, 0));
			frame.transform.localPosition += new Vector3(0f, 0f, 0.01f);
			Sprite[] parts = new[] { "top_left", "top", "top_right", "right", "bottom_right", "bottom", "bottom_left", "left", "inside" }.Select(p => Art("panel_" + p)).ToArray();
			Add<NineSlice_Rectangle>(Obj("Panel", frame), n =>
			{
				n.BGType = BGTypes.SystemMenu; n.Width = 300; n.Height = 120 + 45 * items.Length;
				n.TopLeft_Sprite = parts[0]; n.Top_Sprite = parts[1]; n.TopRight_Sprite = parts[2]; n.Right_Sprite = parts[3]; n.BottomRight_Sprite = parts[4];
				n.Bottom_Sprite = parts[5]; n.BottomLeft_Sprite = parts[6]; n.Left_Sprite = parts[7]; n.Inside_Sprite = parts[8];
			});
			GameObject[] objects = new GameObject[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				GameObject item = Obj(items[i], container, 0f, 0.4f - 0.15f * i);
				Show(item, null);
				Box(item, 0.8f, 0.12f, true);
				int index = i;
				Add<SystemMenuItem>(item, s => { s.SelectionValue = index; s.MenuType = type == SystemMenuTypes.Options ? MenuTypes.Option : MenuTypes.System; });
				objects[i] = item;
			}
			return Add<SystemMenuController>(menu, m =>
			{
				m.SystemMenuType = type;
				m.Menu_Items = objects;
				m.Menu_Items_SpriteSelected = items.Select(i => Art(name + " " + i + " selected")).ToArray();
				m.Menu_Items_SpriteDeselected = items.Select(i => Art(name + " " + i)).ToArray();
				m.menu_sel_sound = Sound("menu_sel");
			});
		}

		/// <summary>The options menu: fullscreen, window size, Apply, three volumes, Back, and the skip-dialogues box.</summary>
		public static SystemMenuController OptionsMenu()
		{
			SystemMenuController menu = Menu("Options Menu", "options_menu", SystemMenuTypes.Options,
				"Fullscreen", "Window Size", "Apply", "Sounds", "Music", "Dialogue Blips", "Back");
			GameObject[] items = menu.Menu_Items;
			ValueItem(items[0], Arts("fullscreen", 2));
			ValueItem(items[1], Arts("window_size", 5));
			Option_Progressbar.VolumeTypes[] volumes = { Option_Progressbar.VolumeTypes.Sounds, Option_Progressbar.VolumeTypes.Music, Option_Progressbar.VolumeTypes.Blips };
			for (int i = 0; i < 3; i++)
			{
				GameObject item = items[3 + i];
				item.GetComponent<SystemMenuItem>().MenuType = MenuTypes.Option_Perc;
				// The bar's origin is its left end (FillByMousePosition measures from it), its sprite 40 px wide
				// (0.4 units at 3 screen pixels a sprite pixel), and it lies in front of its item's box.
				GameObject bar = Obj("Bar", item);
				bar.transform.localPosition = new Vector3(0.1f, 0f, -0.1f);
				Show(bar, "progressbar").sprite.rect = new Rect(0, 0, 40, 10);
				Box(bar, 0.4f, 0.1f, true).offset = new Vector2(0.2f, 0f);
				GameObject fill = Obj("Fill", bar);
				Show(fill, "progressbar_fill");
				Option_Progressbar.VolumeTypes type = volumes[i];
				if (type == Option_Progressbar.VolumeTypes.Blips) Add<AudioSource>(bar);
				Add<Option_Progressbar>(bar, p => { p.VolumeType = type; p.Fill = fill; p.test_sound = Sound("test_" + type); });
				item.GetComponent<SystemMenuItem>().Value_Item = bar;
			}
			GameObject box = Obj("Skip Dialogues", menu.gameObject, 0.6f, -0.6f);
			Show(box, "checkbox");
			Box(box, 0.1f, 0.1f, true);
			Add<Option_Checkbox>(box, c => { c.Type = OptionTypes.SkipDiags; c.CheckedSprite = Art("checkbox_checked"); c.UncheckedSprite = Art("checkbox_unchecked"); });
			return menu;
		}

		static void ValueItem(GameObject item, Sprite[] values)
		{
			SystemMenuItem s = item.GetComponent<SystemMenuItem>();
			s.MenuType = MenuTypes.Option_Values;
			s.ValueSprites = values;
			GameObject value = Obj("Value", item, 0.3f, 0f);
			Show(value, values[0].name);
			s.Value_Item = value;
		}

		/// <summary>The blanket and the system (pause), options and help menus.</summary>
		public static void PauseMenus(out SystemMenuController system, out SystemMenuController options, out SystemMenuController help)
		{
			Blanket();
			system = Menu("System Menu", "system_menu", SystemMenuTypes.System, "Help", "Options", "To Title", "Continue");
			options = OptionsMenu();
			help = Menu("Help Menu", "help_menu", SystemMenuTypes.Help);
			Show(Obj("Help Page", help.gameObject), "help_page");
		}

		/// <summary>System (pause), options, help and reset menus with the blanket and OverWorld_MainSetup.</summary>
		public static void SystemMenus(bool reset)
		{
			PauseMenus(out SystemMenuController system, out SystemMenuController options, out SystemMenuController help);
			SystemMenuController resetMenu = reset ? Menu("Reset Menu", "reset_menu", SystemMenuTypes.Reset, "Yes", "No") : null;
			Add<OverWorld_MainSetup>(Obj("OverWorld_MainSetup"), m => { m.SystemMenu = system; m.OptionsMenu = options; m.HelpMenu = help; m.ResetMenu = resetMenu; });
		}
	}
}
