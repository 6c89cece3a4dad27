// The overworld scenes World_001 to World_004 (World_005 with the ending in Scenes.Ending.cs): rooms
// (RoomController, data from Resources "Room Data/<id>") on the map grid, doors and stairs (DoorController)
// between them, the Chibi hero, the menus each room opens, and the HUD the map scripts look up (Hud's loot
// counters, equip slots and inventory; tips).
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static partial class Scenes
	{
		static partial void RegisterWorld()
		{
			Scene("Start_Intro", StartIntro);
			Scene("World_001", Overworld.World001);
			Scene("World_002", () => Overworld.World(2, Tilesets.Castle));
			Scene("World_003", () => Overworld.World(3, Tilesets.Garden));
			Scene("World_004", () => Overworld.World(4, Tilesets.Forge));
			CurseParts.Register();
		}
	}

	static partial class Overworld
	{
		/// <summary>
		/// The cellars: the intro and the tutorial (both 1_1, regular 1_1 to 1_7 as the
		/// world's achievement reads them), the shop 1_8 and the boss 1_9 whose win opens the stair to 2_1.
		/// </summary>
		public static void World001()
		{
			Map();
			RoomController intro = Room("1_1", RoomTypes.Intro, Tilesets.Cellars, -0.75f, 0f, data: "1_1_Intro");
			Room("1_1", RoomTypes.Regular, Tilesets.Cellars, -0.75f, 0.5f);
			Room("1_2", RoomTypes.Regular, Tilesets.Cellars, -0.25f, 0f, 1);
			Room("1_3", RoomTypes.Regular, Tilesets.Cellars, 0.25f, 0f);
			Room("1_4", RoomTypes.Regular, Tilesets.Cellars, 0.75f, 0f);
			Room("1_5", RoomTypes.Regular, Tilesets.Cellars, 0.75f, 0.5f);
			Room("1_6", RoomTypes.Regular, Tilesets.Cellars, 0.25f, 0.5f);
			Room("1_7", RoomTypes.Regular, Tilesets.Cellars, 0.25f, -0.5f);
			Room("1_8", RoomTypes.Shop, Tilesets.Cellars, -0.25f, 0.5f);
			RoomController boss = Room("1_9", RoomTypes.Boss, Tilesets.Cellars, 0.75f, -0.5f);
			intro.AutoOpenDoors = new[] { Door("D_1_1", -0.5f, 0f, Tilesets.Cellars, true, true), Door("D_1_T", -0.75f, 0.25f, Tilesets.Cellars, true, true) };
			Door("D_1_2", 0f, 0f, Tilesets.Cellars);
			Door("D_1_3", 0.5f, 0f, Tilesets.Cellars, true);
			Door("D_1_4", 0.75f, 0.25f, Tilesets.Cellars);
			Door("D_1_5", 0.5f, 0.5f, Tilesets.Cellars);
			Door("D_1_6", 0f, 0.5f, Tilesets.Cellars);
			Door("D_1_7", 0.25f, -0.25f, Tilesets.Cellars, true);
			Door("D_1_8", -0.25f, 0.25f, Tilesets.Cellars);
			Door("D_1_9", 0.5f, -0.5f, Tilesets.Cellars);
			boss.AutoOpenDoors = new[] { Stair("S_1_9", 0.98f, -0.5f, Tilesets.Cellars, false, "2_1", true) };
			Chibi(-0.75f, 0f);
		}

		/// <summary>The grid cells that rooms N_1 to N_9 of worlds 2 to 5 take, each joined to the next by a door.</summary>
		static readonly float[] PathX = { -0.75f, -0.75f, -0.25f, -0.25f, -0.25f, 0.25f, 0.25f, 0.25f, 0.75f };
		static readonly float[] PathY = { 0f, -0.5f, -0.5f, 0f, 0.5f, 0.5f, 0f, -0.5f, -0.5f };

		/// <summary>
		/// Worlds 2 to 5: regular rooms N_1 to N_8 with the passage N_7 (worlds 2 to 4), as the world's
		/// achievement reads them, and the boss N_9 whose win opens the stair to the next world; the stair
		/// back leads to the previous world's boss. World 5 has no passage: its boss 5_8 opens the door to
		/// the vault 5_9 instead.
		/// </summary>
		public static RoomController[] World(int w, Tilesets set)
		{
			Map();
			RoomController[] rooms = new RoomController[9];
			for (int i = 0; i < 9; i++)
			{
				bool vault = w == 5 && i == 8;
				RoomTypes type = i == 8 || w == 5 && i == 7 ? RoomTypes.Boss : i == 6 && w < 5 ? RoomTypes.Passage : RoomTypes.Regular;
				rooms[i] = Room(w + "_" + (i + 1), type, set, PathX[i], PathY[i]);
				if (i == 0) continue;
				DoorController door = Door("D_" + w + "_" + i, (PathX[i - 1] + PathX[i]) / 2f, (PathY[i - 1] + PathY[i]) / 2f, set, vault, vault);
				if (vault) rooms[7].AutoOpenDoors = new[] { door };
			}
			Stair("S_" + w + "_1", -0.98f, 0f, set, true, (w - 1) + "_9", false);
			if (w < 5) rooms[8].AutoOpenDoors = new[] { Stair("S_" + w + "_9", 0.98f, -0.5f, set, false, (w + 1) + "_1", true) };
			Chibi(-0.75f, 0f);
			return rooms;
		}

		/// <summary>What every map holds besides rooms and doors: cameras, menus, sign, HUD, tips.</summary>
		static void Map()
		{
			Common();
			SystemMenus(false);
			Show(Obj("Map Background"), "map_background");
			GameObject sign = Obj("LevelNumberSign", null, 0f, 0.85f, "level_number_sign");
			Show(sign, null);
			Add<SubPixelScaled>(sign);
			Add<LevelNumberSign>(sign, s =>
			{
				s.RomanSprites = Enumerable.Range(1, 50).Select(i => Art("roman_" + i)).ToArray();
				s.IntroSprite = Art("sign_intro"); s.ShopSprite = Art("sign_shop"); s.CurseSprite = Art("sign_curse"); s.BossSprite = Art("sign_boss");
			});
			Hud.Equip(true, 0.55f, 0.85f).Activable = false;
			Hud.Equip(false, 0.75f, 0.85f);
			Hud.Inventory();
			Hud.BackpackButton(0.95f, 0.85f);
			Hud.Loot(-0.9f, 0.85f);
			Tips();
			DevTools.Console();
			DevTools.Layout();
		}

		static Sprite[] TileArts(Tilesets set, string part, int count) { return Arts(set.ToString().ToLower() + "_" + part, count); }

		/// <summary>
		/// A room tile (tag room) with its data (Room Data/<id>, or the named file where two rooms share
		/// an id), children Shop, Rank, boss overlay and two lights, and
		/// the menus the Chibi opens on it.
		/// </summary>
		static RoomController Room(string id, RoomTypes type, Tilesets set, float x, float y, int tip = 0, string data = null)
		{
			GameObject room = Obj("Room " + (data ?? id), null, x, y, "room");
			Show(room, null);
			Box(room, 0.4f, 0.4f, true);
			Animator(room).State("idle", 1f, null, true);
			GameObject cursed = CurseParts.Room(room);
			Show(Obj("Shop", room, 0f, 0.1f), "shop_sign");
			GameObject rank = Obj("Rank", room, 0f, -0.12f);
			GameObject[] badges = Badges(rank);
			Add<RoomRankController>(rank, r => { r.RankB = badges[0]; r.RankS = badges[1]; r.RankG = badges[2]; });
			GameObject overlay = Obj("Boss Overlay", room);
			Show(overlay, "boss_overlay");
			GameObject[] lights = new[] { -0.1f, 0.1f }.Select(lx =>
			{
				GameObject light = Obj("Light", room, lx, 0.15f);
				Show(light, "light", new Color(1f, 0.8f, 0.5f, 0.8f));
				Add<SimpleLight>(light);
				return light;
			}).ToArray();
			GameObject difficulty = Popup("Difficulty Menu", room);
			GameObject[] ranks = Badges(difficulty);
			GameObject darrow = Obj("Arrow", difficulty, -0.11f, -0.05f);
			Show(darrow, "menu_arrow");
			Add<DifficultyMenuController>(difficulty, d => { d.RankB = ranks[0]; d.RankS = ranks[1]; d.RankG = ranks[2]; d.Arrow = darrow; });
			GameObject usekey = Popup("Use Key Menu", room);
			GameObject karrow = Obj("Arrow", usekey, -0.09f, -0.05f);
			Show(karrow, "menu_arrow");
			Add<UseKeyController>(usekey, u => u.Arrow = karrow);
			GameObject curse = Popup("Curse Menu", room), introMenu = Popup("Intro Menu", room), bossMenu = Popup("Boss Menu", room), passage = Popup("Passage Menu", room);
			return Add<RoomController>(room, r =>
			{
				r.RoomData = Resources.Load("Room Data/" + (data ?? id)) as TextAsset;
				r.RoomID = id;
				r.RoomType = type;
				r.Tileset = set;
				r.TipID = tip;
				r.GenericDiags = new string[0];
				r.CellarsSprites = r.CastleSprites = r.GardenSprites = r.ForgeSprites = r.PalaceSprites = TileArts(set, "room", 3);
				r.RoomRank = rank;
				r.DifficultyMenu = difficulty; r.UseKeyMenu = usekey; r.CurseMenu = curse; r.IntroMenu = introMenu; r.BossMenu = bossMenu; r.PassageMenu = passage;
				r.AutoOpenDoors = new DoorController[0];
				r.Lights = lights;
				r.CustomLightColors = new Color[0];
				r.BossRoom_Overlay = overlay;
				r.CurseRoom = cursed; r.CurseRoom_Eyes = CurseParts.Eyes(cursed);
				r.test_room_sound = Sound("test_room");
				r.curse_room_sound = Sound("curse_room");
			});
		}

		/// <summary>The B, S and G badges under a rank display.</summary>
		static GameObject[] Badges(GameObject parent)
		{
			return new[] { "B", "S", "G" }.Select((n, i) =>
			{
				GameObject badge = Obj("Rank" + n, parent, -0.11f + 0.11f * i, 0f);
				Show(badge, "rank_" + n);
				return badge;
			}).ToArray();
		}

		/// <summary>A room menu: hidden until its animator plays "open", which it holds until "close".</summary>
		static GameObject Popup(string name, GameObject room)
		{
			GameObject menu = Obj(name, room, 0f, 0.2f);
			Show(menu, name.Replace(' ', '_').ToLower());
			Animator(menu)
				.State("closed", 0.1f, null, true, a => a.transform.localScale = Vector3.zero)
				.State("open", 0.2f, null, false, a => a.transform.localScale = Vector3.one)
				.State("close", 0.2f, "closed");
			return menu;
		}

		static DoorController Door(string id, float x, float y, Tilesets set, bool locked = false, bool unlockable = false)
		{
			return Gate("Door " + id, id, x, y, set, locked, unlockable);
		}

		static DoorController Stair(string id, float x, float y, Tilesets set, bool west, string destination, bool locked)
		{
			DoorController stair = Gate("Stair " + id, id, x, y, set, locked, true);
			stair.HasStairs = true;
			stair.goWest = west;
			stair.StairDestination = destination;
			GameObject steps = Obj("Steps " + id, null, x, y);
			Sprite up = Show(steps, "steps_up").sprite;
			Add<StairController>(steps, s => { s.Destination = destination; s.goesWest = west; s.SpriteUp = up; s.SpriteDown = Art("steps_down"); });
			return stair;
		}

		static DoorController Gate(string name, string id, float x, float y, Tilesets set, bool locked, bool unlockable)
		{
			GameObject door = Obj(name, null, x, y);
			Show(door, null);
			Box(door, 0.1f, 0.1f, true);
			Animator(door).State("idle", 0.1f, null, true).State("popup", 0.3f, "idle");
			GameObject panel = Obj("Panel", door);
			Show(panel, null);
			return Add<DoorController>(door, d =>
			{
				d.ID = id;
				d.locked = locked;
				d.unlockable = unlockable;
				d.Tileset = set;
				d.CellarsSprites = d.CastleSprites = d.GardenSprites = d.ForgeSprites = d.PalaceSprites = TileArts(set, "door", 10);
				d.Panel = panel;
				d.MiniKey = Obj("MiniKey", door);
				d.locked_sound = d.metal_locked_sound = Sound("locked");
				d.unlock_sound = d.metal_unlock_sound = Sound("unlock");
			});
		}

		static void Chibi(float x, float y)
		{
			GameObject chibi = Obj("ChibiBraveLord", null, x, y, "Player");
			Show(chibi, "chibi");
			Add<ChibiBraveLordController>(chibi, c => { c.LoadTestRoomKey = KeyCode.T; c.PreviousWorldKey = KeyCode.PageDown; c.NextWorldKey = KeyCode.PageUp; });
		}

		static void Tips()
		{
			GameObject tips = Obj("Tips Menu", null, 0f, 0f, "tip_menu", UILayer);
			Hud.OpenClose(tips).State("open", 0.2f, "opened", false, a => a.transform.localScale = Vector3.one, Ev(0.2f, "CanClose"));
			GameObject blanket = Obj("Tips Blanket", tips);
			Show(blanket, "blanket", new Color(0f, 0f, 0f, 0.7f));
			GameObject tip = Obj("Tip", tips);
			GameObject close = Obj("Close Button", tips);
			Show(close, "tip_close");
			Add<TipsController>(tips, t => { t.Blanket = blanket; t.CloseButton = close; t.TipSprites = Arts("tip", 3); t.TipSprite = Show(tip, null); });
		}
	}
}
