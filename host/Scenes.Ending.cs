// The end of the game: World_005, the palace, with the vault 5_9 and the stair "ending" to the lab;
// Ending_Intro (the weeks-later card, GameEnd_Dialogue) and EndCredits; the vault, crown and lab exit
// prefabs that the Palace designs list.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		static partial void RegisterEnding()
		{
			Scene("World_005", Overworld.World005);
			Scene("Ending_Intro", EndingIntro);
			Scene("EndCredits", EndingCredits);
			Engine.Prefabs["Prefabs/Palace_Vault"] = Vault;
			Engine.Prefabs["Prefabs/Palace_Crown"] = Crown;
			Engine.Prefabs["Prefabs/LabExitArea"] = () => { GameObject a = Obj("LabExitArea"); Box(a, 0.2f, 0.6f, true); Add<LabExitArea>(a); return a; };
		}

		/// <summary>The vault with its knob and lid, and the two levers it waits on.</summary>
		static GameObject Vault()
		{
			GameObject v = Obj("Palace_Vault");
			Show(v, "vault");
			Add<AudioSource>(v, a => { a.clip = Sound("vault_knob"); a.loop = true; });
			GameObject knob = Obj("Knob", v, 0f, 0.04f), lid = Obj("Lid", v);
			Show(knob, "vault_knob");
			Show(lid, "vault_lid");
			PalaceLever[] levers = new[] { -0.48f, 0.48f }.Select(x =>
			{
				GameObject l = Obj(x < 0f ? "LeverLX" : "LeverRX", v, x, -0.14f);
				Show(l, "lever_off");
				Box(l, 0.08f, 0.08f, true);
				return Add<PalaceLever>(l, p => { p.SpriteOn = Art("lever_on"); p.SpriteOff = Art("lever_off"); p.ColorOn = new Color(1f, 0.85f, 0.4f); p.on_sound = Sound("lever_on"); p.off_sound = Sound("lever_off"); });
			}).ToArray();
			Palace_Vault vault = Add<Palace_Vault>(v, p => { p.Knob = knob; p.Lid = lid; p.LeverLX = levers[0]; p.LeverRX = levers[1]; p.rewind_sound = Sound("vault_rewind"); p.lock_sound = Sound("vault_lock"); });
			foreach (PalaceLever l in levers) l.Vault = vault;
			return v;
		}

		static GameObject Crown()
		{
			GameObject c = Obj("Palace_Crown");
			Show(c, "crown");
			Box(c, 0.08f, 0.08f, true);
			Add<CrownCollision>(c, k => k.pick_sound = Sound("crown"));
			return c;
		}

		/// <summary>The dialogue after the lab, behind a card (tag weeks_later) that fades away first.</summary>
		static void EndingIntro()
		{
			Common();
			IntroSetup();
			Hud.DialogueBox();
			Show(Obj("Ending Background"), "ending_background");
			GameObject card = Obj("WeeksLater", tag: "weeks_later", layer: UILayer);
			Image bg = Add<Image>(card, i => i.color = Color.black);
			Text text = Add<Text>(Obj("WeeksLaterText", card), t => t.text = "Some weeks later...");
			Add<WeeksLater>(card, w => { w.BGComponent = bg; w.TextComponent = text; });
		}

		/// <summary>The closing credits, a UI text that EndCredits scrolls up and then leaves to Title.</summary>
		static void EndingCredits()
		{
			Common();
			IntroSetup();
			GameObject roll = new GameObject("EndCredits", typeof(RectTransform)) { layer = UILayer };
			Add<Text>(roll, t => t.text = "THE END\n\nA game by its team\n\nYou played for {playtime}\nand fell {total_deaths} times.\n\nThank you for playing!");
			Add<EndCredits>(roll, e => e.EaseInOutCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 0.1f), new Keyframe(0.8f, 0.9f), new Keyframe(1f, 1f)));
		}
	}

	static partial class Overworld
	{
		/// <summary>The palace: rooms 5_1 to 5_7, Lord Grave's room 5_8, the vault 5_9 behind it and the stair "ending" that the vault's win opens.</summary>
		public static void World005()
		{
			RoomController vault = World(5, Tilesets.Palace)[8];
			vault.AutoOpenDoors = new[] { Stair("S_5_E", 0.98f, -0.5f, Tilesets.Palace, false, "ending", true) };
		}
	}
}
