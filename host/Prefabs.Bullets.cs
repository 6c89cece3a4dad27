// Prefabs the shots load beside the Bullet prefab: the seeds a fruit breaks into and the zaps a magic
// sphere sends along a wall (free bullets), the fire arrow's flame head, the death ray and its parts,
// the level key a room design places in its rewards section, and the colour templates of the gibs a
// magic shot leaves of the hero.
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class BulletPrefabs
	{
		public static void Register()
		{
			Engine.Prefabs["Prefabs/Bullets/SeedNormal"] = () => Free("SeedNormal", FreeBulletTypes.Seed, 80f);
			Engine.Prefabs["Prefabs/Bullets/MagicSphereZap"] = () => Free("MagicSphereZap", FreeBulletTypes.MagicSphereZap, 120f);
			Engine.Prefabs["Prefabs/FlameHead"] = FlameHead;
			Engine.Prefabs["Prefabs/Static_LevelKey"] = StaticKey;
			foreach (string g in new[] { "CurseBoltSlow", "MagicSphere", "MagicArrow", "DeathRay", "HomingPrism" }) Resources.Assets[g + "GibEdgeTemplate"] = new Material((Shader)null) { name = g + "GibEdgeTemplate" };
		}

		/// <summary>A free bullet (tag bullet): a weightless body pushed by Speed, its hit box child breaking it on a block and killing the hero.</summary>
		static GameObject Free(string name, FreeBulletTypes type, float speed)
		{
			GameObject f = Obj(name, tag: "bullet");
			Show(f, name.ToLower());
			Add<Rigidbody2D>(f, r => r.gravityScale = 0f);
			GameObject hit = Obj("HitBox", f);
			Box(hit, 0.03f, 0.03f, true);
			Add<FreeBulletCollision>(hit);
			Add<FreeBullet>(f, b => { b.FreeBulletType = type; b.Speed = speed; });
			return f;
		}

		/// <summary>The flame on a fire arrow's tip (its animator stops while time is frozen).</summary>
		static GameObject FlameHead()
		{
			GameObject f = Obj("FlameHead");
			Show(f, "flame_head");
			Animator(f).State("burn", 0.3f, null, true);
			Add<FlameHead>(f);
			return f;
		}

		/// <summary>A key resting in the room: touching it takes it (Static_LevelKey).</summary>
		static GameObject StaticKey()
		{
			GameObject k = Obj("Static_LevelKey");
			Show(k, "levelkey");
			Box(k, 0.08f, 0.08f, true);
			Add<Static_LevelKey>(k, s => s.pickup_sound = Sound("pickup"));
			return k;
		}

		/// <summary>
		/// The death ray a trap's DeathRay shot leaves: one killing segment (DeathRayCollision) at its start
		/// and one part per free 0.14 step; "end" ends in OnEnded, which removes them all.
		/// </summary>
		public static Transform DeathRay()
		{
			GameObject r = Segment("DeathRay"), part = Segment("DeathRayPart");
			r.GetComponent<Animator>().controller.State("shot", 0.15f, "beam", false, Ev(0f, "DeathRayShotSound")).State("beam", 0.1f, null, true).State("end", 0.2f, null, false, Ev(0.2f, "OnEnded"));
			part.GetComponent<Animator>().controller.State("beam", 0.1f, null, true).State("end", 0.2f);
			Add<DeathRayPartController>(part);
			Add<DeathRayController>(r, c => { c.DeathRayPartPrefab = part; c.shot_sound = Sound("death_ray_shot"); });
			return r.transform;
		}

		static GameObject Segment(string name)
		{
			GameObject s = Obj(name);
			Show(s, name.ToLower());
			Add<CircleCollider2D>(s, c => { c.radius = 0.05f; c.isTrigger = true; });
			Animator(s);
			Add<DeathRayCollision>(s);
			return s;
		}
	}
}
