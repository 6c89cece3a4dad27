// The room designs' <torches> and <decorations>: wall torches and a swinging lantern (TorchFlicker), a
// garden torch with real lights (DynamicTorchFlicker), plates and cobwebs seeded per room and position,
// a background group snapped to pixels (PosFixDecoBG), the curse room's tentacle, the lab's warp
// backgrounds (WarpBG) and its distortion (SimpleDistortionEffect); the tutorial's opening card (TutorialIntro).
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class DecorPrefabs
	{
		public static void Register()
		{
			Engine.Prefabs["Prefabs/Torch"] = Torch;
			Engine.Prefabs["Prefabs/Lantern"] = Lantern;
			Engine.Prefabs["Prefabs/DynamicTorch"] = DynamicTorch;
			Engine.Prefabs["Prefabs/Decoration_Plates"] = () => { GameObject d = Obj("Decoration_Plates"); Show(d, "plates_0"); Add<Decoration_Plates>(d, p => p.Sprites = Arts("plates", 2)); return d; };
			Engine.Prefabs["Prefabs/Decoration_Spiderweb"] = () => { GameObject d = Obj("Decoration_Spiderweb"); Show(d, "spiderweb_0"); Add<Decoration_Spiderweb>(d, w => w.Sprites = Arts("spiderweb", 2)); return d; };
			Engine.Prefabs["Prefabs/DecoBG"] = DecoBG;
			Engine.Prefabs["Prefabs/RoomTentacle"] = Tentacle;
			Engine.Prefabs["Prefabs/Distortion"] = () => { GameObject d = Obj("Distortion"); Show(d, "distortion", new Color(1f, 1f, 1f, 0.3f)); Add<SimpleDistortionEffect>(d); return d; };
			Engine.Prefabs["Prefabs/Palace_WarpBG"] = () => Warp("Palace_WarpBG", new Color32(39, 47, 50, 255), 1f);
			Engine.Prefabs["Prefabs/Curse_WarpBG"] = () => Warp("Curse_WarpBG", new Color32(11, 0, 20, 255), -1f);
			Engine.Prefabs["Prefabs/TutorialIntro"] = TutorialIntro;
		}

		/// <summary>A sprite whose Animator shows "name" or "name_lit" by the Lit parameter the torch scripts set.</summary>
		static GameObject Flame(GameObject parent, string name)
		{
			GameObject f = Obj(name, parent);
			Show(f, name.ToLower());
			Animator(f).State("unlit", 0.1f, null, true, a => a.GetComponent<SpriteRenderer>().sprite = Art(name.ToLower()))
				.State("lit", 0.3f, null, true, a => a.GetComponent<SpriteRenderer>().sprite = Art(name.ToLower() + "_lit"));
			f.GetComponent<Animator>().transitions = a => a.GetBool("Lit") ? "lit" : "unlit";
			return f;
		}

		/// <summary>The lit glow (core and spot, their alpha the full brightness) and the cover circle the hero dims by passing in front.</summary>
		static TorchFlicker Light(GameObject torch, GameObject flame, params GameObject[] moving)
		{
			Add<CircleCollider2D>(torch, c => { c.radius = 0.06f; c.isTrigger = true; });
			GameObject core = Obj("CoreLight", torch), spot = Obj("SpotLight01", torch);
			Show(core, "torch_core", new Color(1f, 0.8f, 0.5f, 0.6f));
			Show(spot, "torch_spot", new Color(1f, 0.7f, 0.4f, 0.3f));
			return Add<TorchFlicker>(torch, t => { t.CoreLight = core; t.SpotLight01 = spot; t.Torch = flame; t.MovingElements = moving; t.AreaToLight = 1; t.CoverStep = 0.05f; t.shake_sound = Sound("lantern_shake"); });
		}

		/// <summary>A wall torch (tag torch) of area 1.</summary>
		static GameObject Torch()
		{
			GameObject t = Obj("Torch", tag: "torch");
			Light(t, Flame(t, "TorchFlame"));
			return t;
		}

		/// <summary>A lantern hanging from its chain: the body (kinematic until brushed) swings and comes back to rest; its "lantern" child is the light.</summary>
		static GameObject Lantern()
		{
			GameObject body = Obj("Lantern");
			Add<Rigidbody2D>(body, r => { r.isKinematic = true; r.gravityScale = 0f; r.mass = 5000f; r.drag = 5f; r.freezeRotation = true; });
			Show(Obj("Chain", body, 0f, 0.06f), "lantern_chain");
			GameObject lamp = Obj("lantern", body, tag: "torch");
			Light(lamp, Flame(lamp, "LanternBody"), body);
			return body;
		}

		/// <summary>A torch lit by its lights' intensity (DynamicTorchFlicker) for area 1.</summary>
		static GameObject DynamicTorch()
		{
			GameObject t = Obj("DynamicTorch");
			GameObject core = Obj("CoreLight", t), spot = Obj("SpotLight", t);
			Add<Light>(core, l => l.intensity = 1.5f);
			Add<Light>(spot, l => l.intensity = 1f);
			GameObject flame = Flame(t, "DynamicTorchFlame");
			Add<DynamicTorchFlicker>(t, d => { d.CoreLight = core; d.SpotLight = spot; d.TorchSprite = flame; d.AreaToLight = 1; });
			return t;
		}

		/// <summary>A background group (banner, window) whose children the editor's pass (PosFixDecoBG.Init) snapped to pixel centres when placed.</summary>
		static GameObject DecoBG()
		{
			GameObject bg = Obj("DecoBG");
			GameObject banner = Obj("Banner", bg), window = Obj("Window", bg);
			Show(banner, "banner");
			Show(window, "window");
			PosFixDecoBG fix = Add<PosFixDecoBG>(bg, p => p.LastChildPosition = new Vector3[0]);
			fix.Init();
			banner.transform.localPosition = new Vector3(-0.2312f, 0.1047f, 0f);
			window.transform.localPosition = new Vector3(0.1783f, 0.0968f, 0f);
			fix.Init();
			return bg;
		}

		/// <summary>A tentacle waving through two frames; RoomTentacle stops its Animator while time is frozen.</summary>
		static GameObject Tentacle()
		{
			GameObject t = Obj("RoomTentacle");
			Show(t, "tentacle_0");
			Animator(t).State("wave", 0.4f, "wave_back", false, a => a.GetComponent<SpriteRenderer>().sprite = Art("tentacle_0"))
				.State("wave_back", 0.4f, "wave", false, a => a.GetComponent<SpriteRenderer>().sprite = Art("tentacle_1"));
			Add<RoomTentacle>(t);
			return t;
		}

		/// <summary>The card over the tutorial room (untagged, so the sign's fades leave it alone): shown until Confirm plays "fadeout", which ends in SelfDestruct.</summary>
		static GameObject TutorialIntro()
		{
			GameObject t = Obj("TutorialIntro");
			Show(t, "tutorial_intro");
			Animator(t).State("shown", 0.1f, null, true)
				.State("fadeout", 0.5f, null, false, a => a.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f), Ev(0.5f, "SelfDestruct"));
			Add<TutorialIntro>(t);
			return t;
		}

		/// <summary>A warp background (hidden until WarpBG starts) under a parent whose name tells WarpBG which one it is.</summary>
		static GameObject Warp(string name, Color color, float speed)
		{
			GameObject root = Obj(name);
			GameObject warp = Obj("WarpBG", root);
			Show(warp, "warp_bg", color).enabled = false;
			Add<WarpBG>(warp, w => w.Speed = speed);
			return root;
		}
	}
}
