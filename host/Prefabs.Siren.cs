// The Siren's boss room (J26): the Siren on her egg bed, the eggs she lays, the piranhas that hatch,
// the water they swim in (it drowns the hero), and the emitters they throw.
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class SirenPrefabs
	{
		public static void Register()
		{
			Engine.Prefabs["Prefabs/BossSiren"] = Siren;
			Engine.Prefabs["Prefabs/WaterArea"] = Water;
			foreach (string e in new[] { "Egg Gibs", "Bubbles" }) { string n = e; Engine.Prefabs["Prefabs/Emitters/" + n] = () => Emitter(n); }
		}

		static GameObject Asset(string path) { return Engine.Prefab(path); }

		/// <summary>An emitter throwing a few short-lived blank particles.</summary>
		internal static GameObject Emitter(string name)
		{
			GameObject p = Obj(name + " Particle");
			Show(p, name.ToLower());
			Add<Particle2D>(p, q => { q.DieOnStart = true; q.Life = 0.1f; q.LifeVariation = 0.2f; });
			GameObject e = Obj(name);
			Add<AudioSource>(e);
			Add<Particles2D>(e, s => { s.Particles = new[] { p }; s.maxParticles = 4; s.rate = 40f; s.Duration = 0.4f; });
			return e;
		}

		/// <summary>
		/// The Siren (tag Boss, named for the fruit's hit test): a trigger that kills on touch and
		/// takes heavy fruit, her sprite child and the four bed eggs her animator bobs.
		/// </summary>
		static GameObject Siren()
		{
			GameObject boss = Obj("BossSiren", tag: "Boss");
			Add<BoxCollider2D>(boss, b => { b.size = new Vector2(0.36f, 0.6f); b.offset = new Vector2(0.04f, 0f); b.isTrigger = true; });
			GameObject body = Obj("Siren", boss);
			Show(body, "siren_idle_0");
			GameObject[] eggs = Enumerable.Range(0, 4).Select(i => { GameObject g = Obj("Egg0" + (i + 1), boss, -0.12f + 0.08f * i, -0.1f); Show(g, "bed_egg"); return g; }).ToArray();
			Add<BossSirenController>(boss, s =>
			{
				s.Siren = body; s.IdleFrames = Arts("siren_idle", 6); s.PopOutEggFrames = Arts("siren_pop_egg", 12); s.DieFrames = Arts("siren_die", 12);
				s.Egg01 = eggs[0]; s.Egg02 = eggs[1]; s.Egg03 = eggs[2]; s.Egg04 = eggs[3];
				s.EggPrefab = Egg().transform; s.GibsEmitter = Asset("Prefabs/Emitters/Egg Gibs"); s.BubblesEmitter = Asset("Prefabs/Emitters/Bubbles");
				s.Reward = Asset("Prefabs/Bullet").transform;
				s.moan_01_sound = Sound("siren_moan_1"); s.moan_02_sound = Sound("siren_moan_2"); s.fizz_sound = Sound("fizz"); s.pop_sound = Sound("egg_pop");
			});
			return boss;
		}

		/// <summary>A laid egg: it falls, floats on the water, fidgets and hatches a piranha.</summary>
		static GameObject Egg()
		{
			GameObject egg = Obj("FishEgg", tag: "fish_egg");
			Add<Rigidbody2D>(egg, r => { r.gravityScale = 0.5f; r.drag = 1f; r.freezeRotation = true; });
			Add<CircleCollider2D>(egg, c => { c.radius = 0.03f; c.isTrigger = true; });
			GameObject shell = Obj("Egg", egg), fish = Obj("BabyFish", egg), light = Obj("Light", egg);
			Show(shell, "fish_egg", Color.gray); Show(fish, "baby_fish_0", Color.gray); Show(light, "egg_light", new Color(1f, 1f, 0.8f, 0.5f));
			Add<FishEgg_Controller>(egg, f =>
			{
				f.Hatching = true; f.Egg = shell; f.BabyFish = fish; f.BabyFishSprites = Arts("baby_fish", 4); f.Light = light;
				f.WaterSplashEmitter = Asset("Prefabs/Emitters/Water Splash"); f.water_sound = Sound("water"); f.GibsEmitter = Asset("Prefabs/Emitters/Egg Gibs");
				f.PiranhaPrefab = Fish("Piranha", "piranha").transform;
			});
			return egg;
		}

		/// <summary>A fish (tag piranha): swims under the water line and leaps at the hero when told to go fish; art names its frames.</summary>
		internal static GameObject Fish(string name, string art)
		{
			GameObject fish = Obj(name, tag: "piranha");
			Add<Rigidbody2D>(fish, r => r.gravityScale = 0f);
			Add<CircleCollider2D>(fish, c => { c.radius = 0.03f; c.isTrigger = true; });
			GameObject body = Obj("PiranhaBody", fish);
			Show(body, art + "_swim_00");
			Add<Piranha_Controller>(fish, p =>
			{
				p.PiranhaBody = body; p.SwimFrames = Frames(art + "_swim", 4); p.BiteFrames = Frames(art + "_bite", 6);
				p.WaterSplashEmitter = Asset("Prefabs/Emitters/Water Splash"); p.water_sound = Sound("water"); p.chomp_sound = Sound("chomp"); p.jump_sound = Sound("fish_jump");
			});
			return fish;
		}

		/// <summary>Frames named with two digits ("_04"), as the piranha's chomp looks for.</summary>
		internal static Sprite[] Frames(string prefix, int count) { return Enumerable.Range(0, count).Select(i => Art(prefix + "_" + i.ToString("D2"))).ToArray(); }

		/// <summary>The pool (tag helper, named WaterArea): 1x1 at scale 1, its top 0.13 above its centre at the design's size.</summary>
		static GameObject Water()
		{
			GameObject w = Obj("WaterArea", tag: "helper");
			Show(w, "garden_water", new Color(0.4f, 0.6f, 1f, 0.6f));
			Box(w, 1f, 1f, true);
			Add<DeadlyWaterCollision>(w);
			return w;
		}
	}
}
