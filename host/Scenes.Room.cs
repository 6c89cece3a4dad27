// Generic_Room: the scene every room plays in. RoomDesignImporter builds the room from
// Room Designs/<scheme>; the rest is the room's machinery and screen furniture. The persistent
// LevelManager comes along from the world scene.
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		static partial void RegisterRooms()
		{
			Scene("Generic_Room", GenericRoom);
			RoomPrefabs.Register();
			DecorPrefabs.Register();
			BossPrefabs.Register();
			SirenPrefabs.Register(); LordGravePrefabs.Register();
		}

		static void GenericRoom()
		{
			// The object Common returns is reused below to carry this room's ExitRoom.
			GameObject place = Common(levelManager: false);
			GameObject main = GameObject.FindWithTag("MainCamera");
			// Grayscale is added switched off, so the room renders in normal colour until
			// something enables it.
			Add<Grayscale>(main, g => g.enabled = false);
			Add<CameraAdjustments>(main);
			Add<SmoothCameraFollow>(main);
			GameObject timeless = Obj("TimelessCamera", tag: "TimelessCamera");
			// The mask 1 << 4 makes this camera draw layer 4 alone, and depth 0.5 makes it draw
			// after any camera of lower depth.
			Camera tc = Add<Camera>(timeless, c => { c.cullingMask = 1 << 4; c.depth = 0.5f; });
			// This needs an active object named Cameras that already holds CamerasInit, so it has
			// to run after Common.
			GameObject.Find("Cameras").GetComponent<CamerasInit>().TimelessCamera = tc;
			Add<ExitRoom>(place, e => { e.camera1 = main.GetComponent<Camera>(); e.camera2 = GameObject.FindWithTag("UICameraLowest").GetComponent<Camera>(); e.shapeMesh = new[] { new Mesh { name = "wipe" } }; });

			PauseMenus(out SystemMenuController system, out SystemMenuController options, out SystemMenuController help);

			GameObject setup = Obj("MainSetup");
			// Only the pause display goes on the UI layer; the debugger and FPS text keep the
			// default layer.
			GameObject debug = Obj("TextDebugger", setup), fps = Obj("FpsDisplay", setup), pause = Obj("PauseDisplay", setup, layer: UILayer);
			Add<GUIText>(debug); Add<GUIText>(fps, t => t.text = "FPS");
			Show(pause, "pause");
			// All three start inactive, and MainSetup receives references to them.
			debug.SetActive(false); fps.SetActive(false); pause.SetActive(false);
			Add<MainSetup>(setup, m =>
			{
				m.SystemButton = KeyCode.F1; m.StopTrapsButton = KeyCode.F5; m.BenchmarkButton = KeyCode.F6;
				m.TextDebugger = debug; m.FpsDisplay = fps; m.PauseDisplay = pause; m.SystemMenu = system; m.OptionsMenu = options; m.HelpMenu = help;
			});
			Add<GUISetup>(setup, g =>
			{
				// GUISetup starts disabled; its editor keys F2 and F3 sit beside MainSetup's F1,
				// F5 and F6.
				g.enabled = false; g.base_style = new GUIStyle(); g.EditorButton = KeyCode.F2; g.RunEditorButton = KeyCode.F3;
				g.PauseButton_05 = KeyCode.Minus; g.PauseButton_025 = KeyCode.Period; g.PauseButton_01 = KeyCode.Comma;
			});
			Add<GUITraps>(setup, g => g.enabled = false);
			DevTools.Room(setup);

			// The slot made with true is kept so that HourglassMenu and TrapController's ItemSlot
			// both work on this same slot.
			EquipSlot item = Hud.Equip(true, -1.3f, 0.85f);
			Hud.Equip(false, -1.1f, 0.85f);
			// The inventory is built but scaled to zero, so it stays invisible here.
			Hud.Inventory().transform.localScale = Vector3.zero;
			Hud.BackpackButton(-0.9f, 0.85f);
			Hud.Loot(1.3f, 0.85f);
			Hud.HourglassMenu(item, 0f, 0.85f);
			Hud.DialogueBox();
			TutorialSign();

			GameObject traps = Obj("TrapController");
			// The names give the order of the texts, so indices 0, 1 and 2 on the next line are
			// PatternName, its shadow and BenchmarkTimer.
			GUIText[] texts = new[] { "PatternName", "PatternName_Shadow", "BenchmarkTimer" }.Select(n => Add<GUIText>(Obj(n, traps))).ToArray();
			Add<TrapController>(traps, t => { t.PatternName = texts[0].gameObject; t.PatternName_Shadow = texts[1].gameObject; t.BenchmarkTimer = texts[2].gameObject; t.ItemSlot = item; });

			// The importer is added last, after the cameras, HUD and trap controller are in place.
			Add<RoomDesignImporter>(Obj("RoomDesignImporter"));
		}

		/// <summary>
		/// The tutorial's sign (tag decoration, a name with "Tutorial"): hidden until DialogueController
		/// plays "fadein" in room 1_1 on rank B, "fadeout" at its end; Tutorial_Sign drops it in other rooms.
		/// </summary>
		static void TutorialSign()
		{
			GameObject sign = Obj("Tutorial_Sign", tag: "decoration");
			// The sign starts fully transparent and turns visible only when fadein sets it to
			// white.
			Show(sign, "tutorial_sign", Color.clear);
			// hidden is declared first, so it becomes the default state. fadein moves on to the
			// looping shown state after 0.5 s, and fadeout returns to hidden.
			Animator(sign)
				.State("hidden", 0.1f, null, true)
				.State("fadein", 0.5f, "shown", false, a => a.GetComponent<SpriteRenderer>().color = Color.white)
				.State("shown", 0.1f, null, true)
				.State("fadeout", 0.5f, "hidden", false, a => a.GetComponent<SpriteRenderer>().color = Color.clear);
			Add<Tutorial_Sign>(sign);
		}
	}
}
