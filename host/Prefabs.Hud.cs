// The room's screen furniture the scripts look up: equip slots, inventory, loot counters with the
// curse bar, hourglass, dialogue box with its actors, and the system menus driven by MainSetup.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	/// <summary>
	/// Builds the HUD objects on the UI layer and wires each to its controller script; the equip
	/// slots, info panel and inventory all fetch the registered "Prefabs/Inventory Slot" through
	/// Slot().
	/// </summary>
	public static class Hud
	{
		/// <summary>
		/// Ten sprites from the named art, used as the digit font by the slot, equip and loot
		/// counters.
		/// </summary>
		static Sprite[] Font(string name) { return Arts(name, 10); }

		/// <summary>A state table: "closed" (scale 0, the default), "open" (scale 1) and "close" sending its event at the end.</summary>
		public static RuntimeAnimatorController OpenClose(GameObject go, string closeEvent = null)
		{
			// "open" hands over to "opened" after 0.2; both "closed" and "opened" loop, so the
			// object stays at scale 0 or 1 until another state is played.
			RuntimeAnimatorController t = Animator(go)
				.State("closed", 0.1f, null, true, a => a.transform.localScale = Vector3.zero)
				.State("open", 0.2f, "opened", false, a => a.transform.localScale = Vector3.one)
				.State("opened", 0.1f, null, true);
			// "close" always goes back to "closed"; with an event name it fires that event at 0.2,
			// the end of the clip. The inventory passes "OnClose", while its dialog and info panel
			// pass nothing.
			if (closeEvent == null) t.State("close", 0.2f, "closed", false);
			else t.State("close", 0.2f, "closed", false, Ev(0.2f, closeEvent));
			return t;
		}

		/// <summary>The inventory slot the equip slots and the inventory copy from (an asset).</summary>
		public static InventorySlot Slot()
		{
			// Looks the prefab up by name on every call, so it must already be registered when
			// Equip, Inventory or the shop is built.
			return Engine.Prefab("Prefabs/Inventory Slot").GetComponent<InventorySlot>();
		}

		public static GameObject BuildSlot()
		{
			// The slot object itself, a 0.14 by 0.14 trigger box with a count badge and equip mark
			// as children.
			GameObject slot = Obj("Inventory Slot", layer: UILayer);
			Show(slot, "slot");
			Box(slot, 0.14f, 0.14f, true);
			Animator(slot).State("hold", 0.1f, null, true).State("pulse", 0.5f, null, true).State("single pulse", 0.3f, "hold");
			GameObject icon = Obj("EquipIcon", slot, 0.05f, 0.05f);
			Show(icon, "equip_icon");
			// Position_00 sits 0.03 right of Position_01, and the two get the SecondDigit and
			// FirstDigit roles below.
			GameObject p0 = Obj("Position_00", slot, 0.04f, -0.05f), p1 = Obj("Position_01", slot, 0.01f, -0.05f);
			Show(p0, "digit"); Show(p1, "digit");
			// The count badge and equip mark sit in the slot's corners, by the sizes of their art (NumPositionFix).
			Sprite box = slot.GetComponent<SpriteRenderer>().sprite;
			// These pixel rects are what NumPositionFix measures: a 14 by 14 box with a 5 by 5
			// icon.
			box.rect = new Rect(0, 0, 14, 14);
			icon.GetComponent<SpriteRenderer>().sprite.rect = new Rect(0, 0, 5, 5);
			Sprite[] font = Font("slot_font");
			// Every sprite of the ten-sprite font and the current "digit" sprite of both positions
			// gets the same 4 by 6 rect, so any digit shown lines up the same.
			foreach (Sprite d in font.Concat(new[] { p0, p1 }.Select(p => p.GetComponent<SpriteRenderer>().sprite))) d.rect = new Rect(0, 0, 4, 6);
			Add<NumPositionFix>(icon, n => { n.IconType = SlotIconType.EquipIcon; n.ContainerSpriteSample = box; });
			Add<NumPositionFix>(p0, n => { n.IconType = SlotIconType.SecondDigit; n.ContainerSpriteSample = box; });
			Add<NumPositionFix>(p1, n => { n.IconType = SlotIconType.FirstDigit; n.ContainerSpriteSample = box; });
			Add<InventorySlot>(slot, s =>
			{
				s.EquipIcon = icon; s.Position_00 = p0; s.Position_01 = p1;
				s.FontSprites = font; s.ItemSprites = Arts("item", 16); s.HatSprites = Arts("hat", 17);
				// One zero offset per hat sprite: 17 vectors for the 17 hat sprites.
				s.BonusSprites = Arts("bonus", 2); s.HatPositionFixes = new Vector2[17];
			});
			return slot;
		}

		/// <summary>An equip slot (item: tag item_slot, usable; hat: tag hat_slot).</summary>
		public static EquipSlot Equip(bool item, float x, float y)
		{
			// The item flag picks the name and tag here, and later ItemType and Activable; only an
			// item slot shows digits.
			GameObject go = Obj(item ? "Item Slot" : "Hat Slot", x: x, y: y, tag: item ? "item_slot" : "hat_slot", layer: UILayer);
			Show(go, "equip_empty");
			Box(go, 0.16f, 0.16f, true);
			GameObject thumb = Obj("Thumbnail", go);
			SpriteRenderer t = Show(thumb, null);
			Animator(thumb).State("hold", 0.1f, null, true).State("single pulse", 0.3f, "hold");
			GameObject pad = Obj("Button", go, 0f, -0.1f);
			Show(pad, "button_key");
			GameObject p0 = Obj("Position_00", go, 0.05f, -0.05f), p1 = Obj("Position_01", go, 0.02f, -0.05f);
			// A hat slot's digit positions get no art.
			Show(p0, item ? "digit" : null); Show(p1, item ? "digit" : null);
			return Add<EquipSlot>(go, s =>
			{
				// Slot() runs when the EquipSlot is set up, so the slot prefab must be registered
				// first.
				s.ItemType = item; s.Activable = item; s.SlotPrefab = Slot(); s.Thumbnail = t; s.JoypadButton = pad;
				s.ControlHelpSprites = Arts("control_help", 2); s.EmptySprite = Art("equip_empty"); s.FullSprite = Art("equip_full");
				s.Position_00 = p0; s.Position_01 = p1; s.FontSprites = Font("slot_font"); s.explosion_sound = Sound("explosion");
			});
		}

		/// <summary>The backpack (tag inventory) with its blanket, pack, tabs, dialog, info panel and marker.</summary>
		public static InventoryController Inventory()
		{
			GameObject inv = Obj("Inventory", tag: "inventory", layer: UILayer);
			OpenClose(inv, "OnClose");
			// The blanket (stretched to the screen by InventoryController) lies behind the pack: a click on it closes.
			GameObject blanket = Obj("Blanket", inv);
			blanket.transform.localPosition = new Vector3(0f, 0f, 0.1f);
			Show(blanket, "blanket", new Color(0f, 0f, 0f, 0.5f));
			Box(blanket, 0.16f, 0.16f, true);
			Add<InventoryBlanket>(blanket);
			GameObject pack = Obj("Pack", inv);
			Show(pack, "backpack");
			Add<InventoryPack>(pack);
			// The pack's trigger is a thin 0.8 by 0.06 strip raised 0.38 above its centre.
			Box(pack, 0.8f, 0.06f, true).offset = new Vector2(0f, 0.38f);
			GameObject area = Obj("SlotsArea", pack);
			// The 75 by 45 pixel rect matches the 0.75 by 0.45 box below.
			Show(area, "slots_area").sprite.rect = new Rect(0, 0, 75, 45);
			Box(area, 0.75f, 0.45f, true);
			Add<InventorySlotsArea>(area);
			GameObject marker = Obj("SelectionMarker", pack, -0.3f, 0.145f);
			Show(marker, "marker");
			// Tabs sit 0.2 apart: ItemsTab at x -0.3, HatsTab at -0.1. SpriteOff keeps the "_off"
			// sprite that Show just set.
			InventoryTab[] tabs = new[] { "ItemsTab", "HatsTab" }.Select((n, i) =>
			{
				GameObject tab = Obj(n, pack, -0.3f + 0.2f * i, 0.3f);
				Show(tab, n + "_off");
				Box(tab, 0.18f, 0.06f, true);
				return Add<InventoryTab>(tab, t => { t.SpriteOn = Art(n + "_on"); t.SpriteOff = tab.GetComponent<SpriteRenderer>().sprite; });
			}).ToArray();
			// The dialog opens 0.06 right of its slot's centre; its buttons lie right of the slot's box.
			GameObject dialog = Obj("Dialog", pack);
			Show(Obj("Container", dialog, 0.12f), "dialog");
			OpenClose(dialog);
			GameObject[] buttons = new[] { "EquipButton", "RemButton", "InfoButton", "MoveButton", "DropButton" }.Select((n, i) =>
			{
				// EquipButton and RemButton share row 0; Info, Move and Drop take rows 1 to 3. The
				// y values are 0.045, -0.065, -0.175 and -0.285, and the row number is also each
				// button's SelectionValue.
				int v = i < 2 ? 0 : i - 1;
				GameObject b = Obj(n, dialog, 0.12f, 0.045f - 0.11f * v);
				Show(b, n);
				Box(b, 0.2f, 0.1f, true);
				Add<InventoryDialogButton>(b, d => d.SelectionValue = v);
				return b;
			}).ToArray();
			GameObject arrow = Obj("Arrow", dialog, 0.02f, 0.045f);
			Show(arrow, "dialog_arrow");
			InventoryDialog dlg = Add<InventoryDialog>(dialog, d =>
			{
				// Only three of the five buttons are assigned to the dialog: indices 0, 1 and 4.
				d.EquipButton = buttons[0]; d.RemButton = buttons[1]; d.DropButton = buttons[4]; d.Arrow = arrow;
				d.DefaultSprite = Art("dialog"); d.ShortSprite = Art("dialog_short"); d.curse_potion_sound = Sound("curse_potion");
			});
			GameObject info = Obj("InfoPanel", pack);
			OpenClose(info);
			Show(Obj("Container", info), "info_panel");
			GameObject thumb = Obj("Thumbnail", info, -0.2f, 0f);
			SpriteRenderer th = Show(thumb, null);
			GUIText name = Add<GUIText>(Obj("Name", info)), desc = Add<GUIText>(Obj("Description", info));
			InventoryInfoPanel panel = Add<InventoryInfoPanel>(info, p =>
			{
				p.DefaultSprite = Art("info_panel"); p.LargeSprite = Art("info_panel_large"); p.Thumbnail = th; p.SlotPrefab = Slot();
				p.NameGUI = name; p.DescGUI = desc;
			});
			return Add<InventoryController>(inv, c =>
			{
				// F8 is the key set as FillInventoryButton.
				c.FillInventoryButton = KeyCode.F8; c.Pack = pack.transform; c.ItemsTab = tabs[0]; c.HatsTab = tabs[1]; c.Dialog = dlg;
				c.InfoPanel = panel; c.SlotsArea = area.GetComponent<InventorySlotsArea>(); c.SelectionMarker = marker;
				c.backpack_sound = Sound("backpack"); c.SlotPrefab = Slot().transform;
				// Both lists start empty.
				c.Items = new List<InventorySlot>(); c.Hats = new List<InventorySlot>();
			});
		}

		/// <summary>The backpack button (tag backpack_icon) that pulses when something is added.</summary>
		public static void BackpackButton(float x, float y)
		{
			GameObject b = Obj("BackPack Button", x: x, y: y, tag: "backpack_icon", layer: UILayer);
			Show(b, "backpack_icon");
			Box(b, 0.16f, 0.16f, true);
			// "pulse" runs 0.3 and falls back to the looping "idle".
			Animator(b).State("idle", 0.1f, null, true).State("pulse", 0.3f, "idle");
			GameObject help = Obj("ControlHelp", b, 0f, -0.1f);
			Show(help, "control_help_0");
			Add<BackPack_Button>(b, p => { p.ControlHelpSprites = Arts("control_help", 2); p.ControlHelp = help; });
		}

		/// <summary>Keys, coins and gems counters and the curse bar (CurseController, tag curse).</summary>
		public static LootMenu Loot(float x, float y)
		{
			GameObject loot = Obj("Loot Menu", x: x, y: y, layer: UILayer);
			Animator(loot).State("cursebar_hold", 0.1f, null, true).State("cursebar_start", 0.5f, "cursebar_hold");
			GameObject[] counters = new[] { "Keys", "Coins", "Gems" }.Select((n, i) =>
			{
				// Counters stack 0.08 apart: Keys at 0, Coins at -0.08, Gems at -0.16.
				GameObject c = Obj(n, loot, 0f, -0.08f * i);
				Show(c, n.ToLower() + "_icon");
				Animator(c).State("idle", 0.1f, null, true).State("blink", 0.4f, "idle");
				// Three digits at x 0.12, 0.09 and 0.06, so Position_00 is the rightmost.
				GameObject[] digits = Enumerable.Range(0, 3).Select(d => { GameObject p = Obj("Position_0" + d, c, 0.12f - 0.03f * d, 0f); Show(p, "digit"); return p; }).ToArray();
				Add<LootMenuItem>(c, l => { l.Position_00 = digits[0]; l.Position_01 = digits[1]; l.Position_02 = digits[2]; l.FontSprites = Font("loot_font"); });
				return c;
			}).ToArray();
			// The curse bar sits at -0.26, below the last counter at -0.16.
			GameObject bar = Obj("CurseBar", loot, 0f, -0.26f, tag: "curse");
			Show(bar, "curse_bar");
			GameObject fill = Obj("Fill", bar), start = Obj("FillStart", bar), end = Obj("FillEnd", bar);
			Show(fill, "curse_fill"); Show(start, "curse_fill_start"); Show(end, "curse_fill_end");
			GameObject message = Obj("CursedMessage", bar);
			Show(message, "cursed_message");
			// The message object is set up by CurseParts before CurseController is given it.
			CurseParts.Message(message);
			Add<CurseController>(bar, c => { c.Fill = fill; c.FillStart = start; c.FillEnd = end; c.CursedMessage = message; c.curse_sound = Sound("curse"); c.CurseEffect = CurseParts.Effect(); });
			// F7 is the key set as FillLootButton.
			return Add<LootMenu>(loot, l => { l.Keys = counters[0]; l.Coins = counters[1]; l.Gems = counters[2]; l.CurseBar = bar; l.FillLootButton = KeyCode.F7; });
		}

		/// <summary>The hourglass with its dust animator (hold/fall), repeat plate and cover.</summary>
		public static Hourglass HourglassMenu(EquipSlot slot, float x, float y)
		{
			GameObject root = Obj("Hourglass Menu", x: x, y: y, tag: "menu_hourglass", layer: UILayer);
			SpriteRenderer cover = Show(Obj("HourglassCover", root), "hourglass_cover");
			GameObject glass = Obj("Hourglass", root);
			GameObject gfx = Obj("HourglassGFX", glass);
			Show(gfx, "hourglass_0");
			GameObject dust = Obj("Dust", glass);
			Show(dust, "dust");
			// Both dust states loop, so the dust stays in either until the script plays the other.
			Animator(dust).State("hold", 0.1f, null, true).State("fall", 0.4f, null, true);
			GameObject plate = Obj("RepeatPlate", glass, 0.35f, 0f);
			Show(plate, "repeat_plate");
			// The repeat plate starts inactive.
			plate.SetActive(false);
			// global:: picks the top-level Hourglass component type; the script goes on the inner
			// glass, not on the tagged root.
			return Add<global::Hourglass>(glass, h =>
			{
				h.HourglassGFX = gfx; h.Dust = dust; h.RepeatPlate = plate; h.EquipSlot = slot; h.HourglassCover = cover;
				// Seven hourglass sprites, four reload sprites and one endless cover.
				h.Hourglass_Sprites = Arts("hourglass", 7); h.HourglassReload_Sprites = Arts("hourglass_reload", 4); h.EndlessCover = Art("hourglass_endless");
				h.reload_sound = Sound("hourglass_reload"); h.end_sound = Sound("hourglass_end");
			});
		}

		/// <summary>The dialogue box: text, arrow, backgrounds, balloon and four actors with their animators.</summary>
		public static DialogueController DialogueBox()
		{
			GameObject root = Obj("Dialogue", layer: UILayer);
			// The blip clip sits on the root's AudioSource.
			Add<AudioSource>(root, a => a.clip = Sound("blip"));
			GUIText text = Add<GUIText>(Obj("DialogueText", root));
			// The text, arrow, both backgrounds and the balloon all start hidden or inactive until
			// the controller shows them.
			text.enabled = false;
			GameObject arrow = Obj("DialogueArrow", root);
			Show(arrow, "dialogue_arrow");
			arrow.SetActive(false);
			GameObject[] bgs = new[] { "DialogueBG", "ShopDialogueBG" }.Select(n =>
			{
				GameObject bg = Obj(n, root);
				Show(bg, n.ToLower());
				// Each background opens through "start" to "shown" and returns through "end" to
				// "closed" at scale 0.
				Animator(bg).State("closed", 0.1f, null, true, a => a.transform.localScale = Vector3.zero)
					.State("start", 0.3f, "shown", false, a => a.transform.localScale = Vector3.one).State("shown", 0.1f, null, true)
					.State("end", 0.3f, "closed", false);
				bg.SetActive(false);
				return bg;
			}).ToArray();
			GameObject balloon = Obj("DialogueBaloon", root);
			Show(balloon, "baloon_dark");
			balloon.SetActive(false);
			GameObject[] actors = Enumerable.Range(0, 4).Select(i =>
			{
				GameObject actor = Obj("Actor_0" + i, root);
				GameObject ch = Obj("Character", actor);
				// "idle" holds a character at scale 0; "enter" loops at scale 1; "exit" returns to
				// "idle".
				Animator(ch).State("idle", 0.1f, null, true, a => a.transform.localScale = Vector3.zero)
					.State("enter", 0.3f, null, true, a => a.transform.localScale = Vector3.one).State("exit", 0.3f, "idle");
				foreach (string part in new[] { "Head", "Body", "Eyes", "Mouth" })
				{
					GameObject p = Obj(part, ch);
					// The art name joins index and part, for example actor_2_eyes for actor 2's
					// Eyes.
					Show(p, "actor_" + i + "_" + part.ToLower());
					// Head gets no Animator; Body, Eyes and Mouth each get a looping "normal"
					// state.
					if (part != "Head") Animator(p).State("normal", 0.1f, null, true);
				}
				return actor;
			}).ToArray();
			return Add<DialogueController>(root, d =>
			{
				d.DialogueGUIText = text; d.DialogueArrow = arrow; d.DialogueBG = bgs[0]; d.ShopDialogueBG = bgs[1]; d.DialogueBaloon = balloon;
				d.Actors = actors; d.lg_spawn_sound = Sound("lg_spawn"); d.CrownedHeadSprite = Art("crowned_head");
				// Both balloon sprites are kept so the controller can switch the balloon between
				// its light and dark looks.
				d.DialogueBaloonSpriteLight = Art("baloon_light"); d.DialogueBaloonSpriteDark = Art("baloon_dark");
			});
		}
	}
}
