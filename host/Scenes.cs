// The scenes the engine would load from scene files, built in code: the game's real components on named,
// tagged objects with the inspector values the code reads. Shared by the start program and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		static void Scene(string name, Action build) { Engine.Scenes.Add(new KeyValuePair<string, Action>(name, build)); }

		/// <summary>Scene names in build order, with their builders; prefabs by Resources path.</summary>
		public static void Register()
		{
			Engine.Scenes.Clear();
			Engine.Prefabs.Clear();
			Scene("Splash", Splash);
			Scene("Title", Title);
			Scene("Credits", Credits);
			RegisterMore();
		}

		/// <summary>The scenes and prefabs of the later parts (world, rooms, ending), each in its own file.</summary>
		static partial void RegisterWorld();
		static partial void RegisterRooms();
		static partial void RegisterEnding();

		static void RegisterMore()
		{
			RegisterWorld();
			RegisterRooms();
			RegisterEnding();
		}

		static void Splash()
		{
			Common(levelManager: false);
			GameObject logo = Obj("Splash Logo");
			Show(logo, "logo");
			Add<AudioSource>(logo, a => a.clip = Sound("splash"));
			Animator(logo)
				.State("logo_in", 1f, "logo_wait", false, Ev(0.5f, "StartSplashSound"), Ev(1f, "LoadMusicFiles"))
				.State("logo_wait", 1f, null, true)
				.State("logo_out", 0.5f, "logo_gone", false, Ev(0.5f, "GoToTitle"))
				.State("logo_gone", 1f, null, true, a => a.GetComponent<SpriteRenderer>().enabled = false);
			Add<SplashLogo>(logo, s => { s.LogoSprites = Arts("logo", 3); s.DoSound = true; });
		}

		static void Title()
		{
			Common();
			SystemMenus(true);
			Show(Obj("Title Background"), "title_background");
			string[] names = { "Continue", "New Game", "Options", "Credits", "Exit" };
			GameObject root = Obj("Title Menu", layer: UILayer);
			GameObject[] items = new GameObject[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				items[i] = Obj(names[i], root, 0f, 0.6f - 0.15f * i);
				Show(items[i], null);
				Box(items[i], 0.8f, 0.12f, true);
				int index = i;
				Add<SystemMenuItem>(items[i], s => { s.MenuType = MenuTypes.Title; s.SelectionValue = index; });
			}
			Add<TitleMenuController>(root, t =>
			{
				t.Menu_Items = items;
				t.Menu_Items_SpriteSelected = names.Select(n => Art(n + " selected")).ToArray();
				t.Menu_Items_SpriteDeselected = names.Select(n => Art(n)).ToArray();
				t.menu_sel_sound = Sound("menu_sel");
			});
			GameObject version = Obj("Version");
			Add<GUIText>(version);
			Add<Version>(version, v => { v.Major = 1; v.Minor = 0; v.Archive = 2; });
		}

		static void Credits()
		{
			Common();
			GameObject text = Obj("Credits", layer: UILayer);
			Add<Text>(text);
			Add<global::Credits>(text, c =>
			{
				c.fadeTexture = Tex("black");
				c.MainCredits_Text = "CREDITS\nGame design, code and art: the game's team\nThank you for playing!";
				c.SoundsCredits_Text = "SOUNDS\nMusic and sound effects: the game's composers";
			});
		}
	}
}
