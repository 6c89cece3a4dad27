// Start_Intro: a new game's opening. DialogueController wipes the progress, plays GameStart_Dialogue
// with its actors, balloon and text, and its end leaves through MainSetup and ExitRoom to World_001.
// When the peasant leaves (the last page) the narration (IntroText, Intro_Text) comes up: Confirm for its
// next sentence and, after the last, the world (World_001, set by the dialogue); Exit or Cancel to Title.
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		static void StartIntro()
		{
			Common();
			IntroSetup();
			Hud.DialogueBox();
			Show(Obj("Intro Background"), "intro_background");
			GameObject door = Obj("IntroDoor", null, 0.5f, 0f);
			Show(door, "intro_door_0");
			Add<IntroDoor>(door, d => { d.DoorSprites = Arts("intro_door", 2); d.open_sound = Sound("door_open"); d.close_sound = Sound("door_close"); });
			GameObject text = Obj("IntroText", layer: UILayer);
			Add<GUIText>(text);
			Add<IntroText>(text, t => t.TextFile = Resources.Load("Intro_Text") as TextAsset);
			text.SetActive(false);
			GameObject paesant = Obj("IntroPaesant", null, 0.5f, 0f);
			Show(paesant, "paesant");
			Animator(paesant)
				.State("away", 0.1f, null, true, a => a.transform.localScale = Vector3.zero)
				.State("enter", 0.5f, null, false, a => a.transform.localScale = Vector3.one)
				.State("exit", 0.5f, "away", false, a => text.SetActive(true));
		}

		/// <summary>MainSetup (with GUISetup, its debug displays and the system, options and help menus) and ExitRoom.</summary>
		static void IntroSetup()
		{
			PauseMenus(out SystemMenuController system, out SystemMenuController options, out SystemMenuController help);
			GameObject setup = Obj("MainSetup");
			Add<GUISetup>(setup, g => g.enabled = false);
			Add<GUITraps>(setup, g => g.enabled = false);
			GameObject[] displays = new[] { "TextDebugger", "FpsDisplay", "PauseDisplay" }.Select(n => Obj(n, setup)).ToArray();
			foreach (GameObject d in displays) d.SetActive(false);
			Show(displays[2], "pause");
			Add<GUIText>(displays[1], t => t.text = "FPS");
			Add<ShowFPS>(displays[1], s => s.labelfps = displays[1].GetComponent<GUIText>());
			Add<FontScaleFix>(displays[1]);
			GameObject exit = Obj("ExitRoom");
			Add<ExitRoom>(exit, e =>
			{
				e.camera1 = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
				e.camera2 = GameObject.FindWithTag("UICameraLowest").GetComponent<Camera>();
				e.shapeMesh = new[] { new Mesh { name = "wipe" } };
			});
			Add<MainSetup>(setup, m =>
			{
				m.SystemButton = KeyCode.F1; m.SystemMenu = system; m.OptionsMenu = options; m.HelpMenu = help;
				m.TextDebugger = displays[0]; m.FpsDisplay = displays[1]; m.PauseDisplay = displays[2];
			});
		}
	}
}
