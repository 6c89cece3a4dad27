// Items, hats and the shop: what the hero's item effects and hats instantiate (magic shield ghosts,
// Project East's organ, Heaven's light with its halo, the anti magic field), the hats' colliders, the
// item prefabs (Mega Magnet, Ninghio, DistortionEffect), the shop with its price balloon, and the
// colour templates the effects load by name.
using System.Linq;
using UnityEngine;
using static Host.Build;

namespace Host
{
	public static class ItemPrefabs
	{
		static readonly string[] Templates = { "MagicShieldEdgeTemplate", "PowerDrinkEdgeTemplate", "SwiftDrinkEdgeTemplate",
			"HerbicideEdgeTemplate", "BurningEdgeTemplate", "TeleportEdgeTemplate", "MagicSparksTemplate", "GoblinSparksTemplate",
			"HolySparksTemplate", "JugglerSparksTemplate", "WelderSparksTemplate", "ThunderSparksTemplate" };

		static readonly string[] Helmets = { "Lord's Helmet", "Viking Helmet", "Rugby Helmet", "Fast Helmet" };

		public static void Register()
		{
			Engine.Prefabs["Prefabs/Shop"] = Shop;
			Engine.Prefabs["Prefabs/Mega Magnet"] = Magnet;
			Engine.Prefabs["Prefabs/Ninghio"] = Ninghio;
			Engine.Prefabs["Prefabs/DistortionEffect"] = () => { GameObject d = Obj("DistortionEffect"); Show(d, "distortion"); Add<DistortionEffect>(d); return d; };
			foreach (string t in Templates) Resources.Assets[t] = new Material((Shader)null) { name = t };
		}

		/// <summary>A copy that shows for a moment and removes itself (MagicEffect's OnAnimationEnd).</summary>
		static Transform Fade(string name, float length, Color? tint = null)
		{
			GameObject f = Obj(name);
			Show(f, name.ToLower(), tint);
			Animator(f).State("fade", length, null, true, Ev(length, "OnAnimationEnd"));
			Add<MagicEffect>(f);
			return f.transform;
		}

		/// <summary>The hero's effect parts and each hat's collider and power parts.</summary>
		public static void Hero(GameObject hero)
		{
			GameObject halo = Obj("Halo");
			Show(halo, "halo");
			Animator(halo).State("start", 0.2f, "idle").State("idle", 0.4f, null, true).State("end", 0.2f, null, false, Ev(0.2f, "OnEndVanish"));
			Add<HaloController>(halo);
			GameObject light = Obj("Heavens Light");
			Add<AudioSource>(light);
			GameObject[] rays = Enumerable.Range(0, 3).Select(i => { GameObject r = Obj("LightRay", light, 0f, 0.5f * i); Show(r, "light_ray"); return r; }).ToArray();
			Add<HeavensLightController>(light, h => { h.LightRays = rays; h.HaloPrefab = halo.transform; });
			GameObject organ = Obj("Small Organ");
			Show(organ, "small_organ");
			BraveLordEffects e = hero.GetComponent<BraveLordEffects>();
			e.MagicShield_Effect = Fade("Magic Shield", 0.3f, new Color(0.8f, 0.4f, 1f)); e.ProjectEast_Effect = organ.transform; e.HeavensLight = light.transform;
			foreach (HatInternal h in hero.GetComponentsInChildren<HatInternal>().Where(h => h.name != "No Hat"))
			{
				Box(h.gameObject, 0.08f, 0.05f, true);
				h.Removes = true;
				h.BreaksBullets = Helmets.Contains(h.name);
				if (h.name == "Viking Helmet") Add<HatCollision>(h.gameObject);
				if (h.name == "Anti Magic Device") AntiMagicField(h.gameObject, hero.GetComponent<SpriteRenderer>());
			}
		}

		static void AntiMagicField(GameObject hat, SpriteRenderer hero)
		{
			GameObject f = Obj("Anti Magic Field", hat, tag: "anti_magic_field");
			Show(f, null);
			CircleCollider2D c = Add<CircleCollider2D>(f, k => { k.radius = 0.05f; k.isTrigger = true; });
			Add<AntiMagic_Field>(f, a =>
			{
				a.BraveLordRenderer = hero; a.FieldCollider = c; a.ZapsFrames = Arts("zaps", 3); a.WaveFrames = Arts("wave", 4);
				a.FieldSizes = new[] { 0.1f, 0.2f, 0.3f, 0.4f };
			});
		}

		/// <summary>The magnet the hero throws: falls, rests on a block, pulls metal bullets, then fades.</summary>
		static GameObject Magnet()
		{
			GameObject m = Obj("Mega Magnet");
			Show(m, "mega_magnet");
			Add<Rigidbody2D>(m, r => r.gravityScale = 0.5f);
			Add<CircleCollider2D>(m, c => c.radius = 0.03f);
			Add<MegaMagnet>(m, g => g.WaterSplashEmitter = Engine.Prefab("Prefabs/Emitters/Water Splash"));
			return m;
		}

		/// <summary>The helper summoned over the hero's head (tag ninghio, takes bullets for it).</summary>
		static GameObject Ninghio()
		{
			GameObject root = Obj("Ninghio");
			GameObject body = Obj("NinghioBody", root, tag: "ninghio");
			Show(body, "ninghio");
			Box(body, 0.08f, 0.08f, true);
			Transform aura = Fade("Ninghio Aura", 0.2f);
			Add<NinghioController>(body, n => n.Cast_Effect = aura);
			return root;
		}

		static void Scale(Animator balloon, float s) { balloon.transform.localScale = balloon.transform.Find("BuyButton").localScale = Vector3.one * s; }

		/// <summary>
		/// The shop stand (tag shop): six product slots with hat holders and the price balloon; the
		/// stand's clips "open" and "switch" move the balloon (SwitchPosition) and rest in "hold".
		/// </summary>
		static GameObject Shop()
		{
			GameObject shop = Obj("Shop", tag: "shop");
			Show(shop, "shop_0");
			string[] names = { "A", "B", "C", "D", "E", "F" };
			SpriteRenderer[] slots = names.Select(n => Show(Obj("Slot" + n, shop), null)).ToArray();
			GameObject[] holders = names.Select((n, i) => { GameObject h = Obj("HatHolder" + n, shop, -0.15f + 0.15f * (i % 3), i < 3 ? 0.07f : 0.37f); Show(h, "hat_holder"); return h; }).ToArray();
			GameObject balloon = Obj("PriceBaloon", shop, 0f, 0.17f);
			Show(balloon, "price_baloon");
			SpriteRenderer icon = Show(Obj("Icon", balloon, -0.04f, 0.01f), null);
			SpriteRenderer d0 = Show(Obj("Position_00", balloon, 0.04f, 0.01f), null), d1 = Show(Obj("Position_01", balloon, 0.01f, 0.01f), null);
			GameObject buy = Obj("BuyButton", balloon, 0f, -0.04f);
			Sprite on = Show(buy, "buy_on").sprite;
			balloon.transform.localScale = buy.transform.localScale = Vector3.zero;
			Animator(balloon).State("hidden", 0.1f, null, true, a => Scale(a, 0f)).State("open", 0.2f, "hold", false, a => Scale(a, 1f))
				.State("hold", 0.1f, null, true, a => Scale(a, 1f)).State("close", 0.2f, "hidden");
			ShopPriceBaloon price = Add<ShopPriceBaloon>(balloon, p =>
			{
				p.Icon = icon; p.Position_00 = d0; p.Position_01 = d1; p.BuyButton = buy;
				p.BuyButton_SpriteOn = on; p.BuyButton_SpriteOff = Art("buy_off"); p.BuyButton_SpriteSold = Art("buy_sold");
				p.CoinSprite = Art("price_coin"); p.GemSprite = Art("price_gem"); p.CoinFontSprites = Arts("coin_font", 10); p.GemFontSprites = Arts("gem_font", 10);
			});
			Animator(shop).State("hidden", 0.1f, null, true).State("open", 0.3f, "hold", false, Ev(0.3f, "SwitchPosition")).State("hold", 0.1f, null, true)
				.State("switch", 0.2f, "hold", false, Ev(0.1f, "SwitchPosition")).State("close", 0.2f, "hidden").State("pulse", 0.3f, "hold");
			shop.GetComponent<Animator>().transitions = a => a.state == "hold" && a.GetBool("Queued") ? "switch" : null;
			Add<ShopController>(shop, c =>
			{
				c.ShopSprites = Arts("shop", 2); c.SlotPrefab = Hud.Slot(); c.PriceBaloon = price;
				c.SlotA = slots[0]; c.SlotB = slots[1]; c.SlotC = slots[2]; c.SlotD = slots[3]; c.SlotE = slots[4]; c.SlotF = slots[5];
				c.HatHolderA = holders[0]; c.HatHolderB = holders[1]; c.HatHolderC = holders[2]; c.HatHolderD = holders[3]; c.HatHolderE = holders[4]; c.HatHolderF = holders[5];
			});
			return shop;
		}
	}
}
