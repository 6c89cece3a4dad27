// Lord Grave (J27): the ghost lord for his cameo in room 1_4 and his fight in the vault room (the vault
// and crown are the ending's prefabs), his spells (bows and their arrows, ghost blocks, fish bones,
// skulls), the summon, cast and ghost effects, and the royal skulls.
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class LordGravePrefabs
	{
		public static void Register()
		{
			Engine.Prefabs["Prefabs/Lord Grave"] = LordGrave;
			Engine.Prefabs["Prefabs/Royal_Skull"] = RoyalSkull;
			Resources.Assets["SpookyGibEdgeTemplate"] = new Material((Shader)null) { name = "SpookyGibEdgeTemplate" };
			foreach (string e in new[] { "Spooky Leftovers", "SpookyMascarinoGibs", "Spooky Flames", "Spooky Sparks" }) { string n = e; Engine.Prefabs["Prefabs/Emitters/" + n] = () => SirenPrefabs.Emitter(n); }
		}

		/// <summary>A fading copy of a ghost's sprite (MagicEffect), gone when its clip ends.</summary>
		static Transform Ghost()
		{
			GameObject g = Obj("Ghost_Effect");
			Show(g, "ghost", new Color(0.6f, 0.8f, 1f, 0.4f));
			Animator(g).State("fade", 0.3f, null, false, Ev(0.3f, "OnAnimationEnd"));
			Add<MagicEffect>(g);
			return g.transform;
		}

		/// <summary>
		/// A one-shot effect that fades out and removes itself: the puff, or a summon circle whose pentacle
		/// parts (hidden) throw fading copies of their sprite (SummonPentaclePartEffect).
		/// </summary>
		static GameObject Effect(string name, float opacity)
		{
			GameObject e = Obj(name);
			Show(e, name.ToLower());
			if (opacity > 0f)
			{
				Add<SummonEffect>(e, s => s.MaxOpacity = opacity);
				GameObject copy = Obj("Pentacle_Ghost");
				Show(copy, null);
				Add<SummonEffect>(copy);
				foreach (string part in new[] { "Pentacle_Circle", "Pentacle_Star" })
				{
					GameObject p = Obj(part, e);
					Show(p, part.ToLower(), new Color(1f, 1f, 1f, 0f));
					Add<SummonPentaclePartEffect>(p, s => { s.Ghost_Effect = copy.transform; s.Opacity = opacity * 0.5f; });
				}
			}
			else { Animator(e).State("puff", 0.4f, null, false, Ev(0.4f, "OnAnimationEnd")); Add<MagicEffect>(e); }
			return e;
		}

		/// <summary>
		/// Lord Grave (tag LordGrave): hidden until he spawns ("start" into "float"); "end" hides him
		/// through OnDisappeared; in his fight the room's patterns cast his spells (TrapPatternControlled):
		/// lgs0 ghost blocks, lgs1 bows, lgs2 fish bones, lgs3 skulls.
		/// </summary>
		static GameObject LordGrave()
		{
			GameObject lg = Obj("Lord Grave", tag: "LordGrave");
			Show(lg, "lord_grave");
			Animator(lg).State("hidden", 0.1f, null, true).State("start", 0.5f, "float").State("float", 0.8f, null, true)
				.State("cast", 0.6f, null, true).State("end", 0.4f, null, false, Ev(0.4f, "OnDisappeared"));
			GameObject cast = Obj("Cast_Effect");
			Show(cast, "cast_effect");
			Animator(cast).State("start", 0.3f, "hold").State("hold", 0.3f, null, true).State("end", 0.3f, null, false, Ev(0.3f, "Vanish"));
			Add<SpookySummonEffect>(cast, s => s.EndTime = 1.2f);
			Add<LordGraveController>(lg, c =>
			{
				c.SpookyBow = Bow(); c.SpookyMascarino = Mascarino(); c.SpookyFishbone = Fishbone(); c.SpookySkull = Skull();
				c.Ghost_Effect = Ghost(); c.Ghost_Puff = Effect("Ghost_Puff", 0f);
				c.Summon_Effect = Effect("Summon_Effect", 0.8f); c.Summon_Effect_Small = Effect("Summon_Effect_Small", 0.8f);
				c.Cast_Effect = cast; c.TrapPatternControlled = true; c.cast_sound = Sound("lg_cast");
			});
			return lg;
		}

		/// <summary>A ghost bow over the hero: loaded on "appear" (ReadyToShoot), it shoots its arrow down and vanishes.</summary>
		static GameObject Bow()
		{
			GameObject bow = Obj("SpookyBow");
			Show(bow, "spooky_bow");
			Animator(bow).State("appear", 0.3f, "aim", false, Ev(0.3f, "ReadyToShoot")).State("aim", 0.2f, null, true).State("shoot", 0.3f, null, false, Ev(0.3f, "Vanish"));
			GameObject arrow = Obj("SpookyArrow", tag: "bullet");
			Show(arrow, "spooky_arrow");
			Add<Rigidbody2D>(arrow, r => { r.gravityScale = 0f; r.isKinematic = true; r.freezeRotation = true; });
			Animator(arrow).State("appear", 0.05f, "fly").State("fly", 0.2f, null, true, a => a.GetComponent<SpriteRenderer>().color = Color.white)
				.State("vanish", 0.2f, null, false, Ev(0.2f, "Vanish"));
			GameObject tip = Obj("HitBox", arrow, 0f, -0.04f);
			Box(tip, 0.02f, 0.08f, true);
			Add<BossArcher_Weapon_Collision>(tip);
			Add<BossArcher_Weapon_Controller>(arrow, w => { w.Ghost_Effect = Ghost(); w.hit_sound = Sound("arrow_hit"); });
			Add<SpookyBowController>(bow, b => { b.Arrow = arrow.transform; b.Ghost_Effect = Ghost(); b.load_sound = Sound("bow_load"); b.shoot_sound = Sound("bow_shoot"); });
			return bow;
		}

		/// <summary>A ghost block: solid while it stomps ("spawn" ends in EndSpawn), then it charges across and breaks.</summary>
		static GameObject Mascarino()
		{
			GameObject m = Obj("SpookyMascarino");
			SpriteRenderer r = Show(m, "spooky_mascarino");
			Box(m, 0.16f, 0.16f);
			Box(m, 0.14f, 0.14f, true);
			Animator(m).State("spawn", 0.5f, "idle", false, Ev(0.5f, "EndSpawn")).State("idle", 0.4f, null, true);
			Add<SpookyMascarinoController>(m, c => { c.Ghost_Effect = Ghost(); c.BlockRenderer = r; c.hit_sound = Sound("mascarino_hit"); c.stomp_sound = Sound("stomp"); });
			return m;
		}

		/// <summary>A fish skeleton (tag piranha): it rises from under the floor and leaps across the room.</summary>
		static GameObject Fishbone()
		{
			GameObject fish = SirenPrefabs.Fish("SpookyFishbone", "fishbone");
			fish.GetComponent<Piranha_Controller>().Ghost_Effect = Ghost();
			return fish;
		}

		/// <summary>A spooky skull (tag bullet): a Fireball_Controller that drifts at the hero and bounces off blocks.</summary>
		static GameObject Skull()
		{
			GameObject s = Obj("SpookySkull", tag: "bullet");
			Show(s, "spooky_skull_0");
			Add<Rigidbody2D>(s, r => { r.gravityScale = 0f; r.freezeRotation = true; });
			Add<CircleCollider2D>(s, c => { c.radius = 0.04f; c.isTrigger = true; });
			Animator(s).State("fly", 0.3f, null, true).State("bounce_h", 0.2f, "fly").State("bounce_v", 0.2f, "fly").State("destroy", 0.3f, null, false, Ev(0.3f, "OnDiedOff"));
			Add<Fireball_Controller>(s, f => { f.AnimFrames = Arts("spooky_skull", 2); f.FireAura_Effect = Ghost(); });
			return s;
		}

		/// <summary>A royal skull on the wall (tag decoration): {spawn_boss} pops it off, and the traps wait for it.</summary>
		static GameObject RoyalSkull()
		{
			GameObject s = Obj("Royal_Skull", tag: "decoration");
			Show(s, "royal_skull", new Color(0.5f, 0.5f, 0.5f, 1f));
			Add<Rigidbody2D>(s, r => r.isKinematic = true);
			Box(s, 0.1f, 0.1f);
			Add<Royal_Skull>(s, k => { k.SkullOpen = Art("royal_skull_open"); k.rattle_01_sound = Sound("rattle_1"); k.rattle_02_sound = Sound("rattle_2"); k.break_sound = Sound("skull_break"); });
			return s;
		}
	}
}
