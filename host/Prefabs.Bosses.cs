// Boss prefabs (J23-J25) the designs and DialogueController.SpawnBoss load: the Archer with its
// weapons and broken parts, the Fire Child with its fireball and the furnace, Mascarone with its
// danger zones; their effects and the animator events they wait for.
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class BossPrefabs
	{
		static readonly string[] Weapons = { "Sword", "Axe", "Spear" };

		public static void Register()
		{
			Engine.Prefabs["Prefabs/BossArcher"] = Archer;
			Engine.Prefabs["Prefabs/FireChild"] = FireChild;
			Engine.Prefabs["Prefabs/Furnace"] = Furnace;
			Engine.Prefabs["Prefabs/Mascarone"] = Mascarone;
			Engine.Prefabs["Prefabs/BossMascarone_DangerZones"] = DangerZones;
			Engine.Prefabs["Prefabs/FlameArea"] = () => { GameObject f = Obj("FlameArea", tag: "flame_area"); Add<CircleCollider2D>(f, c => { c.radius = 0.05f; c.isTrigger = true; }); Add<FlameAreaCollision>(f); return f; };
		}

		static Transform Reward { get { return Engine.Prefab("Prefabs/Bullet").transform; } }

		/// <summary>A short-lived copy of a sprite (aura, puff): a particle that fades at once.</summary>
		static Transform Fx(string name)
		{
			GameObject f = Obj(name);
			Show(f, name.ToLower());
			Add<Particle2D>(f, p => { p.DieOnStart = true; p.Life = 0f; p.LifeVariation = 0f; });
			return f.transform;
		}

		static SpriteRenderer Part(GameObject parent, string name, float x, float y, Color? color = null)
		{
			return Show(Obj(name, parent, x, y), name.ToLower().Replace(' ', '_'), color);
		}

		/// <summary>
		/// The Archer (tag Boss): a hovering body on a trigger box that trap shots hit, frame, gears,
		/// one loaded weapon per weapon, and the clips: summon (OnSummonDone), summon_weapon
		/// (SummonWeapon, EnableLoadedWeapon), load_weapon (SetNocked 1, held), shoot_weapon and
		/// rest_weapon (SetNocked 0).
		/// </summary>
		static GameObject Archer()
		{
			GameObject a = Obj("BossArcher", tag: "Boss");
			Add<AudioSource>(a);
			Add<Rigidbody2D>(a, r => { r.gravityScale = 0f; r.freezeRotation = true; });
			Box(a, 0.24f, 0.2f, true);
			Color body = new Color32(165, 165, 165, 255), frame = new Color32(145, 145, 145, 255);
			SpriteRenderer b = Part(a, "Archer Body", 0f, 0f, body), f = Part(a, "Archer Frame", 0f, 0f, frame);
			GameObject[] gears = { Part(a, "Archer Gear", -0.07f, -0.08f, frame).gameObject, Part(a, "Archer Gear", 0.07f, -0.08f, frame).gameObject };
			GameObject[] loaded = Weapons.Select(w => { GameObject g = Part(a, "Loaded " + w, -0.02f, -0.12f).gameObject; g.SetActive(false); return g; }).ToArray();
			Animator(a).State("summon", 2f, "idle", false, Ev(2f, "OnSummonDone")).State("idle", 0.5f, null, true)
				.State("summon_weapon", 0.6f, "idle", false, Ev(0f, "SummonWeapon"), Ev(0.5f, "EnableLoadedWeapon"))
				.State("load_weapon", 0.5f, null, false, Ev(0.5f, "SetNocked", 1)).State("shoot_weapon", 0.3f, "idle", false, Ev(0f, "SetNocked", 0))
				.State("rest_weapon", 0.4f, null, false, Ev(0f, "SetNocked", 0));
			Add<BossArcherController>(a, c =>
			{
				c.Body = b.gameObject; c.Frame = f.gameObject; c.Gears = gears; c.LoadedWeapons = loaded;
				c.Weapons = Weapons.Select(Weapon).ToArray();
				c.BrokenSprites = Arts("archer_broken", 4);
				c.ArcherParts = Enumerable.Range(0, 4).Select(i =>
				{
					GameObject p = Obj("Archer Part");
					Show(p, "archer_part_" + i);
					Add<Rigidbody2D>(p);
					Add<BossArcher_Part>(p);
					return p.transform;
				}).ToArray();
				c.GhostPuff = Fx("Ghost Puff").gameObject; c.Reward = Reward;
				c.shot_sound = Sound("archer_shot"); c.self_summon_sound = Sound("archer_self_summon"); c.summon_sound = Sound("archer_summon"); c.bow_sound = Sound("archer_bow");
				c.damage_sound = Sound("archer_damage"); c.break_sound_01 = Sound("archer_break_1"); c.break_sound_02 = Sound("archer_break_2");
			});
			return a;
		}

		/// <summary>A weapon the Archer drops: a body with a killing trigger child; "vanish" ends in Vanish.</summary>
		static Transform Weapon(string kind)
		{
			GameObject w = Obj("BossArcher_Weapon_" + kind);
			Show(w, "weapon_" + kind.ToLower());
			Add<Rigidbody2D>(w, r => r.isKinematic = true);
			Animator(w).State("appear", 0.1f, "idle").State("idle", 0.1f, null, true, a => a.GetComponent<SpriteRenderer>().color = Color.white)
				.State("vanish", 0.3f, null, false, Ev(0.3f, "Vanish"));
			GameObject hit = Obj("HitBox", w, 0f, -0.03f);
			Box(hit, 0.03f, 0.1f, true);
			Add<BossArcher_Weapon_Collision>(hit);
			Add<BossArcher_Weapon_Controller>(w, c => { c.Ghost_Effect = Fx("Ghost_Effect"); c.hit_sound = Sound("weapon_hit"); });
			return w.transform;
		}

		/// <summary>The Fire Child (tag Boss, name holding "Child"): "attack" sends ShootFireball.</summary>
		static GameObject FireChild()
		{
			GameObject c = Obj("FireChild", tag: "Boss");
			Show(c, "fire_child");
			Add<Rigidbody2D>(c, r => { r.gravityScale = 0f; r.freezeRotation = true; });
			Add<CircleCollider2D>(c, k => { k.radius = 0.05f; k.isTrigger = true; });
			Animator(c).State("spawn", 0.4f, "idle").State("idle", 0.5f, null, true).State("attack", 0.5f, "idle", false, Ev(0.3f, "ShootFireball"));
			Add<BossFireChildController>(c, b => { b.FireAura_Effect = Fx("Fire Aura"); b.FireballPrefab = Fireball(); b.flame_sound = Sound("flame"); });
			return c;
		}

		/// <summary>A bouncing fireball (tag bullet): "destroy" ends in OnDiedOff.</summary>
		static Transform Fireball()
		{
			GameObject f = Obj("Fireball", tag: "bullet");
			Show(f, "fireball");
			Add<Rigidbody2D>(f, r => { r.gravityScale = 0f; r.freezeRotation = true; });
			Add<CircleCollider2D>(f, k => { k.radius = 0.03f; k.isTrigger = true; });
			Animator(f).State("idle", 0.3f, null, true).State("bounce_h", 0.2f, "idle").State("bounce_v", 0.2f, "idle")
				.State("destroy", 0.3f, null, false, Ev(0.3f, "OnDiedOff"));
			Add<Fireball_Controller>(f, k => { k.FireAura_Effect = Fx("Fire Aura"); k.AnimFrames = Arts("fireball", 2); });
			return f.transform;
		}

		/// <summary>
		/// The furnace: hatch, body, temperature needle and monitor, the glow inside, flickering lights,
		/// and the pressure plate (its child) 0.62 to its right and 0.52 below.
		/// </summary>
		static GameObject Furnace()
		{
			GameObject f = Obj("Furnace");
			GameObject hatch = Obj("Hatch", f);
			Show(hatch, "furnace_hatch_0");
			FurnaceHatch h = Add<FurnaceHatch>(hatch, k => { k.Sprites = Arts("furnace_hatch", 4); k.open_sound = Sound("hatch_open"); k.close_sound = Sound("hatch_close"); });
			GameObject body = Obj("Body", f, 0f, -0.04f);
			Show(body, "furnace_body_0");
			FurnaceBody b = Add<FurnaceBody>(body, k => { k.Sprites = Arts("furnace_body", 2); k.Hatch = hatch; k.shake_sound = Sound("furnace_shake"); });
			GameObject needle = Obj("Needle", f, 0f, 0.14f);
			Show(needle, "furnace_needle");
			needle.transform.rotation = Quaternion.Euler(0f, 0f, 65f);
			GameObject monitor = Obj("Monitor", f, 0f, 0.14f);
			Show(monitor, "furnace_monitor");
			Animator(monitor).State("idle", 0.5f, null, true);
			GameObject inside = Obj("Inside", f);
			Show(inside, "furnace_inside");
			GameObject light = Obj("Light", f);
			Show(light, "furnace_light", new Color(1f, 0.6f, 0.3f, 0.5f));
			SimpleFlicker[] lights = new[] { -0.3f, 0.3f }.Select(x => Add<SimpleFlicker>(Part(f, "Forge Light", x, 0f, new Color(1f, 0.5f, 0.2f, 0.8f)).gameObject)).ToArray();
			GameObject plate = Obj("FurnacePressurePlate", f, 0.62f, -0.52f);
			Show(plate, "pressure_plate");
			Box(plate, 0.06f, 0.04f, true);
			Add<FurnacePressurePlate>(plate, p => { p.pressed_sound = Sound("plate_down"); p.unpressed_sound = Sound("plate_up"); });
			Add<Furnace>(f, k =>
			{
				k.Hatch = h; k.Body = b; k.Needle = needle; k.Monitor = monitor.GetComponent<Animator>(); k.Inside = inside; k.Light = light; k.Lights = lights;
				k.Reward = Reward; k.flame_sound = Sound("flame");
			});
			return f;
		}

		/// <summary>
		/// Mascarone (tag Boss, layer Mascarone): a solid 0.3 stone face the hero can stand on, its
		/// overlay, shadow, four cracking sections and eight blood splats.
		/// </summary>
		static GameObject Mascarone()
		{
			GameObject m = Obj("Mascarone", tag: "Boss", layer: 10);
			Show(m, "mascarone_face_0");
			Add<AudioSource>(m);
			Add<Rigidbody2D>(m, r => r.isKinematic = true);
			Box(m, 0.3f, 0.3f);
			SpriteRenderer overlay = Part(m, "Face Overlay", 0f, 0f), shadow = Part(m, "Shadow", 0f, -0.02f, new Color(0f, 0f, 0f, 0.5f));
			float[] sx = { 0.075f, -0.075f, -0.075f, 0.075f }, sy = { -0.075f, 0.075f, -0.075f, 0.075f };
			Sprite[] whole = Arts("mascarone_section", 4);
			SpriteRenderer[] sections = Enumerable.Range(0, 4).Select(i => { SpriteRenderer r = Part(m, "Section " + i, sx[i], sy[i]); r.sprite = whole[i]; return r; }).ToArray();
			string[] sides = { "Bottom", "Bottom", "Left", "Left", "Top", "Top", "Right", "Right" };
			GameObject[] blood = sides.Select((s, i) => { GameObject g = Part(m, "Blood " + s + " " + i % 2, 0f, 0f).gameObject; g.SetActive(false); return g; }).ToArray();
			Add<BossMascaroneController>(m, c =>
			{
				c.Faces = Arts("mascarone_face", 4); c.FaceOverlays = Arts("mascarone_overlay", 4); c.FaceOverlay = overlay; c.Shadow = shadow; c.Sections = sections;
				c.WholeSections = whole; c.BrokenSections = Arts("mascarone_cracked", 4); c.DestroyedFace = Art("mascarone_destroyed"); c.BaseShadow = shadow.sprite;
				c.BloodSpritesLess = Arts("mascarone_blood_less", 4); c.BloodSpritesMore = Arts("mascarone_blood_more", 4); c.BloodSplats = blood;
				c.Reward = Reward; c.FragmentsEmitter = Engine.Prefab("Prefabs/Emitters/Rock Debris");
				c.slide_sound = Sound("slide"); c.fast_slide_sound = Sound("fast_slide"); c.return_stomp_sound = Sound("stomp"); c.crack_sound = Sound("crack");
			});
			return m;
		}

		/// <summary>Four trigger zones around Mascarone's start: left and right bands, above and below it.</summary>
		static GameObject DangerZones()
		{
			GameObject z = Obj("BossMascarone_DangerZones");
			System.Func<float, float, float, float, BoxCollider2D> zone = (x, y, w, h) => Add<BoxCollider2D>(z, b => { b.isTrigger = true; b.offset = new Vector2(x, y); b.size = new Vector2(w, h); });
			BoxCollider2D left = zone(-0.395f, 0f, 0.49f, 1.14f), right = zone(0.395f, 0f, 0.49f, 1.14f), top = zone(0f, 0.36f, 0.3f, 0.42f), bottom = zone(0f, -0.36f, 0.3f, 0.42f);
			Add<BossMascarone_DangerZones>(z, d => { d.left_collider = left; d.right_collider = right; d.top_collider = top; d.bottom_collider = bottom; });
			return z;
		}
	}
}
