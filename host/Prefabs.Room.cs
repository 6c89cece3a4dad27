// Prefabs the room designs and the room scripts load by Resources path: the hero, blocks, back walls,
// areas, traps with their bullets and pick-ups, emitters and particles, smoke puff, counters, coal pile.
using System;
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class RoomPrefabs
	{
		const int Blocks = 8, Player = 11, PlayerHitbox = 12;

		/// <summary>
		/// A hat's index in this array picks its sprites ("hat_" + index + "_right", "_front",
		/// "_3_4", "_gib"). For example, "Straw Hat" at index 2 uses hat_2_*. BraveLord also starts
		/// the hero in hats[1], so reordering or inserting entries changes both the art and the
		/// starting hat.
		/// </summary>
		static readonly string[] Hats = { "No Hat", "Lord's Helmet", "Straw Hat", "Tengu Mask", "Kids Cap", "Heaven Mask", "Wizard Hat", "Goblin Hat",
			"Holy Hat", "Welding Mask", "Juggler Hat", "Top Hat", "Viking Helmet", "Rugby Helmet", "Anti Magic Device", "Fast Helmet", "Royal Crown" };

		/// <summary>
		/// Each name is registered as "Prefabs/Emitters/" + name. When an emitter is built, it
		/// looks for a registered "Prefabs/Particles/" + name + " Particle" and builds a plain
		/// particle of that name if none is registered.
		/// </summary>
		static readonly string[] Emitters = { "Blood Spray", "Blood Splash", "Gibs", "Coal Embers", "Glint Sparks", "Gem Glittering", "Leaves",
			"Maple Leaves", "Burning Mini Smoke", "Burning Flames", "Burning Smoke", "Juice Splash", "FruitGibs Normal", "FruitGibs Seeds90",
			"FruitGibs Seeds45", "FruitGibs Heavy", "Damaging Flames", "Lava Particles", "Slime Splash", "Water Splash", "Herbicide Gas",
			"Power Drink", "Swift Drink", "Splat Remove", "Mega Dust", "Side Dust", "Rock Debris", "Fireball Flames", "Magic Arrow Sparks",
			"Magic Sphere Sparks", "Homing Prism Sparks", "Death Ray Hit Sparks", "Death Ray Leftovers", "Death Ray Sparks", "Curse Bolt Slow Sparks" };

		/// <summary>
		/// Only builder delegates are stored here. The builders look up other prefabs through Asset
		/// when they run, not while Register runs. Because keys are set by indexer, a later
		/// registration of the same path replaces an earlier one.
		/// </summary>
		public static void Register()
		{
			Engine.Prefabs["Prefabs/Inventory Slot"] = Hud.BuildSlot;
			Engine.Prefabs["Prefabs/BraveLord"] = BraveLord;
			Engine.Prefabs["Prefabs/Block"] = Block;
			Engine.Prefabs["Prefabs/Lava Block"] = LavaPrefab.Build;
			Engine.Prefabs["Prefabs/BackWall"] = BackWall;
			Engine.Prefabs["Prefabs/Area"] = Area;
			Engine.Prefabs["Prefabs/Trap"] = Trap;
			Engine.Prefabs["Prefabs/Bullet"] = Bullet;
			ItemPrefabs.Register();
			BulletPrefabs.Register();
			Engine.Prefabs["Prefabs/SmokePuff"] = SmokePuff;
			Engine.Prefabs["Prefabs/ActionCounter"] = ActionCounter;
			Engine.Prefabs["Prefabs/CoalPile"] = CoalPile;
			// Each lambda captures its own copy of the name and builds a new emitter on every
			// call.
			foreach (string e in Emitters) { string n = e; Engine.Prefabs["Prefabs/Emitters/" + n] = () => Emitter(n); }
			// Only these two particles get their own registered paths. The particles of every
			// other emitter come from the fallback inside Emitter.
			foreach (string p in new[] { "Jump Dust Particle", "Double Jump Dust Particle" }) { string n = p; Engine.Prefabs["Prefabs/Particles/" + n] = () => Particle(n); }
			// There is one path per BulletTypes value, named by the value's ToString, e.g.
			// "Prefabs/Bullets/Internal/Coin". Bullet rebuilds the same names to look these up, so
			// the two spellings must stay in step.
			foreach (BulletTypes t in Enum.GetValues(typeof(BulletTypes))) { BulletTypes b = t; Engine.Prefabs["Prefabs/Bullets/Internal/" + b] = () => Internal(b); }
		}

		/// <summary>
		/// Emitter treats a null result from this lookup as an unregistered path and builds the
		/// particle itself.
		/// </summary>
		static GameObject Asset(string path) { return Engine.Prefab(path); }

		/// <summary>
		/// The collider is centred y units above the object's origin with no sideways offset.
		/// </summary>
		static CircleCollider2D Circle(GameObject go, float r, float y, bool trigger = false)
		{
			return Add<CircleCollider2D>(go, c => { c.radius = r; c.offset = new Vector2(0f, y); c.isTrigger = trigger; });
		}

		/// <summary>
		/// The hero: body colliders, a player_hitbox child, ground/jump/wall checks, the hat holder with
		/// every hat, hands, health bar, and an animator whose transitions follow the controller's parameters.
		/// </summary>
		static GameObject BraveLord()
		{
			GameObject hero = Obj("BraveLord", tag: "Player", layer: Player);
			Show(hero, "bravelord");
			Add<Rigidbody2D>(hero, r => { r.gravityScale = 0.5f; r.freezeRotation = true; });
			// The solid body is four stacked circles: three of radius 0.04 at heights 0.04, 0.1
			// and 0.16, plus a 0.03 head at 0.2. The controller gets each circle separately, not
			// as one shape.
			CircleCollider2D bottom = Circle(hero, 0.04f, 0.04f), middle = Circle(hero, 0.04f, 0.1f), top = Circle(hero, 0.04f, 0.16f), head = Circle(hero, 0.03f, 0.2f);
			// Two trigger edges keep their default points; the controller receives them as the
			// feet and vertical feet colliders.
			EdgeCollider2D feet = Add<EdgeCollider2D>(hero, e => e.isTrigger = true), feetV = Add<EdgeCollider2D>(hero, e => e.isTrigger = true);
			// The hit area sits on a child with its own tag and layer, apart from the body circles
			// on the Player layer.
			GameObject hitbox = Obj("Hitbox", hero, tag: "player_hitbox", layer: PlayerHitbox);
			Add<BoxCollider2D>(hitbox, b => { b.size = new Vector2(0.06f, 0.14f); b.offset = new Vector2(0f, 0.1f); b.isTrigger = true; });
			Transform ground = Obj("GroundCheck", hero).transform, jump = Obj("JumpCheck", hero).transform;
			// The wall checks sit 0.05 ahead of and behind the origin, at the middle circle's
			// height of 0.1.
			Transform wall = Obj("HitWallCheck", hero, 0.05f, 0.1f).transform, back = Obj("HitWallBackCheck", hero, -0.05f, 0.1f).transform;
			GameObject hands = Obj("Hands", hero);
			Show(hands, "bravelord_hands");
			GameObject bar = Obj("HealthBar", hero, 0f, 0.3f);
			Show(bar, "health_bar_0");
			// The bar's "hit" clip falls back to "idle" after 0.3. The bar starts hidden, and its
			// first sprite is the one Show set here.
			Animator(bar).State("idle", 0.1f, null, true).State("hit", 0.3f, "idle");
			bar.SetActive(false);
			GameObject hat = Obj("Hat", hero, 0f, 0.17f, tag: "hat");
			// One child is built under the Hat holder for each name. Its lambda index i names the
			// sprites, so the array order and the art stay aligned.
			GameObject[] hats = Hats.Select((n, i) =>
			{
				GameObject h = Obj(n, hat);
				Show(h, "hat_" + i + "_right");
				Add<HatInternal>(h, s => { s.SpriteRight = Art("hat_" + i + "_right"); s.SpriteFront = Art("hat_" + i + "_front"); s.Sprite3_4 = Art("hat_" + i + "_3_4"); s.SpriteGib = Art("hat_" + i + "_gib"); s.break_sound = Sound("hat_break"); });
				return h;
			}).ToArray();
			Add<HatController>(hat, h => h.Hats = hats);
			// The looped clips hold until HeroState picks another one. "jump start" moves on to
			// "jump midair" by itself, and the two flips fall back to "idle" or "crouched" after
			// 0.06.
			Animator(hero).State("idle", 0.4f, null, true, Ev(0f, "HatToRight"))
				.State("walk", 0.4f, null, true).State("jump start", 0.1f, "jump midair").State("jump midair", 0.2f, null, true)
				.State("crouched", 0.2f, null, true, Ev(0f, "HatToFront")).State("crouch walk", 0.4f, null, true)
				.State("flip", 0.06f, "idle", false, Ev(0.06f, "Flip")).State("crouch flip", 0.06f, "crouched", false, Ev(0.06f, "Flip"))
				.State("got key", 1f, null, true, Ev(0f, "HatGotKey_Fixes")).State("got crown", 1f, null, true);
			// From here on, HeroState chooses each clip change, reading the animator's parameters
			// each time it is asked.
			hero.GetComponent<Animator>().transitions = HeroState;
			Add<BraveLordController>(hero, c =>
			{
				// HealthBar_Sprites[0] is the sprite Show already put on the bar, so the bar's
				// normal look and index 0 match.
				c.Hat = hat; c.CurrentHat = hats[1]; c.Hitbox = hitbox; c.Hands = hands; c.HealthBar = bar; c.HealthBar_Sprites = new[] { bar.GetComponent<SpriteRenderer>().sprite, Art("health_bar_1") };
				c.hearts_sound = Sound("hearts"); c.hearts_hit_sound = Sound("hearts_hit"); c.time_stop_sound = Sound("time_stop"); c.horns_stuck_sound = Sound("horns_stuck");
				c.spawn_sound = Sound("spawn"); c.footstep_sound_A = Sound("footstep_a"); c.footstep_sound_B = Sound("footstep_b"); c.die_sound = Sound("die"); c.burning_die_sound = Sound("burning_die");
				c.SmokePuff = Asset("Prefabs/SmokePuff"); c.BloodSprayEmitter = Asset("Prefabs/Emitters/Blood Spray"); c.BloodSplashEmitter = Asset("Prefabs/Emitters/Blood Splash");
				c.GibsEmitter = Asset("Prefabs/Emitters/Gibs"); c.CoalEmitter = Asset("Prefabs/Emitters/Coal Embers");
				// With Blocks at 8, whatIsGround is 1 << 8 = 256, a mask holding only the Blocks
				// layer. Both blocks and trap platforms count as ground.
				c.groundCheck = ground; c.jumpCheck = jump; c.hitwallCheck = wall; c.hitwallbackCheck = back; c.whatIsGround = 1 << Blocks;
				c.head_collider = head; c.top_collider = top; c.middle_collider = middle; c.bottom_collider = bottom; c.feet_collider = feet; c.feet_collider_vertical = feetV;
				c.SuicideButton = KeyCode.K; c.EnableItemButton = KeyCode.L;
			});
			Add<BraveLordEffects>(hero, e =>
			{
				e.spark_sound = Sound("spark"); e.magic_shield_sound = Sound("magic_shield"); e.magic_shield_hit = Sound("magic_shield_hit");
				e.Sparks_Effect = DevTools.Sparks();
				e.SlimeSplashEmitter = Asset("Prefabs/Emitters/Slime Splash"); e.WaterSplashEmitter = Asset("Prefabs/Emitters/Water Splash");
				e.BurningFlamesEmitter = Asset("Prefabs/Emitters/Burning Flames"); e.BurningSmokeEmitter = Asset("Prefabs/Emitters/Burning Smoke");
				e.HerbicideGasEmitter = Asset("Prefabs/Emitters/Herbicide Gas"); e.PowerDrinkEmitter = Asset("Prefabs/Emitters/Power Drink"); e.SwiftDrinkEmitter = Asset("Prefabs/Emitters/Swift Drink");
			});
			ItemPrefabs.Hero(hero);
			return hero;
		}

		/// <summary>What the hero's clips switch to from the Ground, Speed, Crouch and Flip parameters.</summary>
		static string HeroState(Animator a)
		{
			// While one of these clips plays, the method returns null and never cuts it short.
			// Flip and jump start then leave through their own next clip.
			string s = a.state;
			if (s == "got key" || s == "got crown" || s == "flip" || s == "crouch flip" || s == "jump start") return null;
			// Only a Speed above 0.01 counts as moving, so a tiny drift still reads as idle or
			// crouched.
			bool crouch = a.GetBool("Crouch"), moving = a.GetFloat("Speed") > 0.01f;
			// Flip outranks leaving the ground, which outranks crouching. For example, Flip true,
			// Ground false and Crouch true gives "crouch flip"; with Flip false the same inputs
			// give "jump midair".
			if (a.GetBool("Flip")) return crouch ? "crouch flip" : "flip";
			if (!a.GetBool("Ground")) return "jump midair";
			if (crouch) return moving ? "crouch walk" : "crouched";
			return moving ? "walk" : "idle";
		}

		/// <summary>
		/// Builds one holder child with four hidden side children, all showing the splat's
		/// lower-case name as art (e.g. "bloodsplat").
		/// </summary>
		static BlockSplat Splat(GameObject block, string name)
		{
			GameObject s = Obj(name, block);
			GameObject[] sides = new[] { "SplatLeft", "SplatRight", "SplatTop", "SplatBottom" }.Select(n => { GameObject g = Obj(n, s); Show(g, name.ToLower()); g.SetActive(false); return g; }).ToArray();
			return Add<BlockSplat>(s, b =>
			{
				b.SplatLeft = sides[0]; b.SplatRight = sides[1]; b.SplatTop = sides[2]; b.SplatBottom = sides[3]; b.remove_sound = Sound("splat_remove");
				// One Arts result of six sprites is assigned to all four sprite fields, so
				// vertical, horizontal, normal and double fills use the same frames.
				b.Splats_V_Sprites_NormalFill = b.Splats_V_Sprites_DoubleFill = b.Splats_H_Sprites_NormalFill = b.Splats_H_Sprites_DoubleFill = Arts(name.ToLower(), 6);
				b.RemoveEmitter = Asset("Prefabs/Emitters/Splat Remove");
			});
		}

		/// <summary>A 0.16 unit solid block (tag block, layer Blocks) with its tile sets, borders and splats.</summary>
		static GameObject Block()
		{
			GameObject b = Obj("Block", tag: "block", layer: Blocks);
			Show(b, "block");
			// The solid square is 0.16 on a side, the same size as the trap and its platform.
			Box(b, 0.16f, 0.16f);
			GameObject borders = Obj("Borders", b);
			// Adds one border child per side, showing "border_top", "border_right", and so on.
			foreach (string side in new[] { "Top", "Right", "Bottom", "Left" }) Show(Obj("Border_" + side, borders), "border_" + side.ToLower());
			BlockSplat blood = Splat(b, "BloodSplat"), slime = Splat(b, "SlimeSplat");
			Add<Block>(b, k =>
			{
				k.CellarsTiles = Arts("cellars_block", 3); k.CastleTiles = Arts("castle_block", 3); k.CurseTiles = Arts("curse_block", 3);
				k.GardenFloorTiles = Arts("garden_floor", 3); k.GardenBushHTiles = Arts("garden_bush_h", 2); k.GardenBushVTiles = Arts("garden_bush_v", 2);
				k.GardenWaterTiles = Arts("garden_water", 2); k.GardenDirtTiles = Arts("garden_dirt", 2); k.ForgeTiles = Arts("forge_block", 3); k.PalaceTiles = Arts("palace_block", 3);
				k.GardenFloorBorders = Arts("garden_border", 4); k.GardenBushBorders = Arts("bush_border", 6); k.PalaceBorders = Arts("palace_border", 4);
				k.BloodSplat = blood; k.SlimeSplat = slime;
			});
			return b;
		}

		static GameObject BackWall()
		{
			GameObject w = Obj("BackWall");
			Show(w, "backwall");
			Add<BackWall>(w, k =>
			{
				k.CellarsTiles = Arts("cellars_wall", 3); k.CastleTiles = Arts("castle_wall", 3); k.CurseTiles = Arts("curse_wall", 2);
				// The broken-left, broken-right and hollow fields all get the same Arts result.
				// Likewise, the four water and broken-top fields share one.
				k.GardenTiles = Arts("garden_wall", 3); k.GardenBrokenLeftTiles = k.GardenBrokenRightTiles = k.GardenHollowTiles = Arts("garden_wall_broken", 2);
				k.GardenWaterTilesUpper = k.GardenWaterTilesLower = k.GardenBrokenLeftTopTiles = k.GardenBrokenRightTopTiles = Arts("garden_wall_water", 2);
				k.ForgeTiles = Arts("forge_wall", 2); k.PalaceTiles = Arts("palace_wall", 2); k.CursedPalaceTiles = Arts("cursed_palace_wall", 2);
			});
			return w;
		}

		/// <summary>Area 1: a trigger box (size and centre from the design); leaving it kills the hero.</summary>
		static GameObject Area()
		{
			GameObject a = Obj("Area", tag: "area_switcher");
			// The 1x1 trigger box is only a starting size; the design sets the real size and
			// centre.
			Box(a, 1f, 1f, true);
			Add<AreaSwitcher>(a, s => s.Area = 1);
			return a;
		}

		/// <summary>A trap (tag trap) that fires the Bullet prefab; the platform and magic gem children are removed unless used.</summary>
		static GameObject Trap()
		{
			GameObject t = Obj("Trap", tag: "trap");
			Show(t, "trap_arrow");
			Add<BoxCollider>(t, c => c.size = new Vector3(0.16f, 0.16f, 0.16f));
			Animator(t).State("idle", 0.1f, null, true).State("load_curse", 0.3f, null, true).State("unload_curse", 0.3f, "idle");
			// The platform is put on the Blocks layer so that it matches the hero's ground mask.
			// It stays inactive until the trap uses it.
			GameObject platform = Obj("Platform", t, tag: "platform", layer: Blocks);
			Box(platform, 0.16f, 0.16f);
			platform.SetActive(false);
			GameObject gem = Obj("MagicGem", t);
			Show(gem, "magic_gem");
			gem.SetActive(false);
			Add<Bullet_Trap>(t, b =>
			{
				b.CellarsTypeSprite = Art("trap_cellars"); b.ArrowTypeSprite = Art("trap_arrow"); b.CurseTypeSprite = Art("trap_curse");
				b.ForgeTypeSprite = Arts("trap_forge", 2); b.PlatformTypeSprite = Arts("trap_platform", 2); b.MagicTypeSprite = Arts("trap_magic", 6);
				// The Bullet prefab is fetched when a trap is built, so "Prefabs/Bullet" must be
				// registered by then; Register does this first.
				b.Bullet = Asset("Prefabs/Bullet").transform; b.Platform = platform; b.MagicGem = gem;
				b.platform_shake = Sound("platform_shake"); b.platform_move = Sound("platform_move");
			});
			return t;
		}

		/// <summary>The shot a trap fires: a body that creates its visible part from Bullets by bullet type.</summary>
		static GameObject Bullet()
		{
			GameObject b = Obj("Bullet");
			Add<Rigidbody2D>(b, r => r.gravityScale = 0f);
			Add<BulletController>(b, c =>
			{
				// Bullets follows the enum's value order, and BossRewards indexes it by (int)Coin
				// and (int)Gem. This only finds the right entries if the BulletTypes values run
				// from 0 with no gaps.
				c.Bullets = Enum.GetValues(typeof(BulletTypes)).Cast<BulletTypes>().Select(t => Asset("Prefabs/Bullets/Internal/" + t).transform).ToArray();
				c.BossRewards = new[] { c.Bullets[(int)BulletTypes.Coin], c.Bullets[(int)BulletTypes.Gem] };
				c.WaterSplashEmitter = Asset("Prefabs/Emitters/Water Splash"); c.water_sound = Sound("water"); c.DeathRay = BulletPrefabs.DeathRay();
			});
			return b;
		}

		/// <summary>
		/// The visible part of a shot (tag bullet, or reward for key, coin and gem, or spike for thorns) with its hit box child.
		/// Arrows break and bounce away; pick-ups and heavy fruit fall and rest on a block (pick-ups are taken on touch).
		/// Thorns stay out in front of their trap: harmless in pre_start, out from start (EffectFromAnim) until "end".
		/// </summary>
		static GameObject Internal(BulletTypes type)
		{
			// The rewards are LevelKey, Coin and Gem. "rests" adds FruitHeavy to these; those
			// types get a solid box, gravity, and no breaking.
			bool reward = type == BulletTypes.LevelKey || type == BulletTypes.Coin || type == BulletTypes.Gem, rests = reward || type == BulletTypes.FruitHeavy;
			bool spike = type == BulletTypes.Thorns;
			// ArrowSlow and CurseBoltSlow get 60, ArrowFast 150 and rewards 50. Every other type,
			// including FruitHeavy and Thorns, gets 100.
			float speed = type == BulletTypes.ArrowSlow || type == BulletTypes.CurseBoltSlow ? 60f : type == BulletTypes.ArrowFast ? 150f : reward ? 50f : 100f;
			GameObject b = Obj(type.ToString(), tag: reward ? "reward" : spike ? "spike" : "bullet");
			Show(b, type.ToString().ToLower());
			// The spike chain is pre_start (0.3) → start (0.1, whose event fires at its first
			// moment) → looped out. "end" has no next clip.
			if (spike) Animator(b).State("pre_start", 0.3f, "start").State("start", 0.1f, "out", false, Ev(0f, "EffectFromAnim")).State("out", 0.2f, null, true).State("end", 0.2f);
			else Animator(b).State("load", 0.3f, null, true).State("moving", 0.2f, null, true).State("go", 0.2f, null, true)
				.State("break", 0.3f, "broken", false, Ev(0f, "OnStartBreak"), Ev(0.3f, "OnEndBreak")).State("broken", 0.1f, null, true);
			// The resting box starts disabled and is 0.08 square, smaller than the 0.1 hit box
			// that resting types get.
			if (rests) Add<BoxCollider2D>(b, c => { c.size = new Vector2(0.08f, 0.08f); c.enabled = false; });
			// Spikes have their hit box lowered by 0.06; every other type keeps it centred.
			GameObject hit = Obj("HitBox", b, spike ? -0.06f : 0f);
			// Hit box sizes: resting types 0.1 x 0.1, thorns 0.08 x 0.08, and every other shot a
			// thin 0.08 x 0.03.
			Box(hit, rests ? 0.1f : 0.08f, rests ? 0.1f : spike ? 0.08f : 0.03f, true);
			Add<BulletCollision>(hit);
			Add<BulletInternal>(b, i =>
			{
				// Rewards fire at once; every other type waits 0.3. Breaks and BounceBreaks are
				// true only for types that neither rest nor are spikes.
				i.BulletType = type; i.Speed = speed; i.ShootDelay = reward ? 0f : 0.3f; i.Breaks = !rests && !spike; i.BounceBreaks = !rests && !spike; i.Spike = spike;
				// Magic covers every enum value from MagicArrow to HomingPrism inclusive, so it
				// depends on the enum's order.
				i.Magic = type >= BulletTypes.MagicArrow && type <= BulletTypes.HomingPrism;
				i.Rests = rests; i.GravityAffected = rests; i.load_sound = Sound("load"); i.shot_sound = Sound("shot"); i.hit_sound = Sound("hit");
				i.custom_sound = Sound(reward ? "pickup" : "custom");
			});
			return b;
		}

		/// <summary>An emitter (Particles2D) throwing a few short-lived particles.</summary>
		static GameObject Emitter(string name)
		{
			GameObject e = Obj(name);
			Add<AudioSource>(e);
			// Caps the emitter at 4 particles, spawned at a rate of 40 over 0.4. If no particle is
			// registered under name + " Particle", one is built with that name.
			Add<Particles2D>(e, p => { p.Particles = new[] { Asset("Prefabs/Particles/" + name + " Particle") ?? Particle(name + " Particle") }; p.maxParticles = 4; p.rate = 40f; p.Duration = 0.4f; });
			return e;
		}

		static GameObject Particle(string name)
		{
			GameObject p = Obj(name);
			Show(p, name.ToLower());
			// The life is 0.1 with a variation of 0.2. Names containing "Dust" (the jump dusts,
			// "Mega Dust Particle", "Side Dust Particle") drift by (0.1, 0.05); all others have no
			// drift.
			Add<Particle2D>(p, q => { q.DieOnStart = true; q.Life = 0.1f; q.LifeVariation = 0.2f; q.DriftForce = name.Contains("Dust") ? new Vector3(0.1f, 0.05f, 0f) : Vector3.zero; });
			return p;
		}

		static GameObject SmokePuff()
		{
			GameObject s = Obj("SmokePuff");
			Show(s, "smoke_puff");
			// "puff" fires Die at its own end, at 0.4, after a looping "wait" clip.
			Animator(s).State("wait", 1f, null, true).State("puff", 0.4f, null, true, Ev(0.4f, "Die"));
			Add<SmokePuff>(s);
			return s;
		}

		static GameObject ActionCounter()
		{
			GameObject c = Obj("ActionCounter");
			// Each part's array index matches the field it is assigned to below: Label 0, XCount
			// 1, then the three positions.
			GameObject[] parts = new[] { "Label", "XCount", "Position_00", "Position_01", "Position_02" }.Select(n => { GameObject g = Obj(n, c); Show(g, "counter_font"); return g; }).ToArray();
			// "start" lasts 1 and fires Clear at its end.
			Animator(c).State("idle", 0.1f, null, true).State("start", 1f, null, true, Ev(1f, "Clear"));
			Add<ActionCounter>(c, a =>
			{
				a.Label = parts[0]; a.XCount = parts[1]; a.Position_00 = parts[2]; a.Position_01 = parts[3]; a.Position_02 = parts[4];
				// There are ten digit sprites for each font and two label sprites for each font.
				a.DarkNumFontSprites = Arts("dark_num", 10); a.DarkLabelFontSprites = Arts("dark_label", 2); a.DarkXCountFontSprite = Art("dark_x");
				a.BrightNumFontSprites = Arts("bright_num", 10); a.BrightLabelFontSprites = Arts("bright_label", 2); a.BrightXCountFontSprite = Art("bright_x");
			});
			return c;
		}

		/// <summary>The coal left by a burning death: a pile that lands on a block and throws its coals.</summary>
		static GameObject CoalPile()
		{
			GameObject pile = Obj("CoalPile");
			Show(pile, "coal_pile");
			// Kinematic bodies are not moved by gravity or forces, so the pile and its coals stay
			// where they are placed until code moves them.
			Add<Rigidbody2D>(pile, r => r.isKinematic = true);
			Box(pile, 0.08f, 0.04f);
			// Three coal children are built, each kinematic, carrying a Particle2D with a life of
			// 1. They are handed to CoalPile as its Coals.
			GameObject[] coals = Enumerable.Range(0, 3).Select(i =>
			{
				GameObject c = Obj("Coal", pile);
				Show(c, "coal");
				Add<Rigidbody2D>(c, r => r.isKinematic = true);
				Add<Particle2D>(c, q => { q.DieOnStart = true; q.Life = 1f; });
				return c;
			}).ToArray();
			Add<CoalPile>(pile, p => p.Coals = coals);
			return pile;
		}
	}
}
