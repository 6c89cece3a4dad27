// Boss fights J26 (Siren) and J27 (Lord Grave's curse in room 1_4 and his vault fight), played from the map.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests2
{
	/// <summary>A saved game continued from Title onto the room at (x, y) of a world, entered on rank B.</summary>
	static Session Enter(float x, float y, string ranks = "", int world = 1)
	{
		Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", x);
			PlayerPrefs.SetFloat("ChibiPositionY", y);
			PlayerPrefs.SetInt("CurrentWorld", world);
			PlayerPrefs.SetInt("TipsRead", 1);
			PlayerPrefs.SetString("World_00" + world + "_Unlocked_Ranks", ranks);
			PlayerPrefs.Save();
		});
		s.Do("wait 1", "press Jump/Confirm", "wait 2", "press Jump/Confirm", "frames 2", "press Jump/Confirm");
		BossTests.Seed(s);
		s.Do("wait 1");
		Assert.Equal("Generic_Room", s.Scene);
		return s;
	}

	static GameObject Hero { get { return GameObject.FindWithTag("Player"); } }

	/// <summary>Reads on: waits for each page's arrow and confirms it; returns the screens seen.</summary>
	static string Read(Session s, int pages, float seconds = 4f)
	{
		string seen = "";
		for (int p = 0; p < pages; p++)
			for (int f = 0; f < seconds / 0.1f; f++)
			{
				string screen = s.Do("frames 5", "screen");
				seen += screen;
				if (screen.Contains("DialogueArrow")) { s.Do("wait 0.8", "press Jump/Confirm"); break; }
			}
		return seen;
	}

	static void Walk(Session s, float dx) { s.Do("axis Horizontal " + (Mathf.Abs(dx) < 0.02f ? 0f : Mathf.Sign(dx)), "frames 2"); }

	/// <summary>
	/// Plays the Siren as a player would: keeps to the back of the pier while a piranha bites or leaps,
	/// otherwise walks into the heavy fruit resting on the pier so it tumbles off into the Siren.
	/// </summary>
	static void FightSiren(Session s, float seconds, System.Func<bool> done)
	{
		for (int f = 0; f < seconds / 0.04f && !done(); f++)
		{
			GameObject hero = Hero;
			if (hero == null) { Walk(s, 0f); continue; }
			bool fish = GameObject.FindGameObjectsWithTag("piranha").Any(p => p.GetComponent<Piranha_Controller>().PiranhaBody.GetComponent<SpriteRenderer>().sprite.name.Contains("bite"))
				|| GameObject.FindGameObjectsWithTag("broken_bullet").Any(p => p.name.StartsWith("Piranha"));
			BulletController fruit = GameObject.FindGameObjectsWithTag("bullet").Where(b => b.name.StartsWith("FruitHeavy")).Select(b => b.transform.parent.GetComponent<BulletController>())
				.FirstOrDefault(b => b.Stopped_RestingBullet && b.GetComponent<Rigidbody2D>().isKinematic);
			float x = hero.transform.position.x;
			Walk(s, (fish ? -0.6f : fruit != null ? fruit.transform.position.x : -0.1f) - x);
		}
		s.Do("axis Horizontal 0");
	}

	static SpriteRenderer SirenBody { get { return Object.FindObjectOfType<BossSirenController>().Siren.GetComponent<SpriteRenderer>(); } }

	[Fact]
	public void J26_TheSirenLaysEggsTakesHeavyFruitHealsOnADeathAndIsBeaten()
	{
		using (Session s = Enter(0.75f, -0.5f, world: 3))
		{
			Assert.Contains("Siren (0.56, ", s.Screen());
			s.Do("wait 1.5", "press Cancel");
			FightSiren(s, 15f, () => SirenBody.color.g < 0.95f);
			Assert.True(SirenBody.color.g < 0.95f);
			for (int f = 0; f < 100 && Hero != null; f++) Walk(s, 1f);
			s.Do("axis Horizontal 0", "wait 0.5");
			Assert.Equal(1, PlayerPrefs.GetInt("TotalDeaths"));
			Assert.True(SirenBody.color.g > 0.99f);
			bool hatched = false, leapt = false;
			FightSiren(s, 60f, () =>
			{
				hatched |= GameObject.FindGameObjectsWithTag("piranha").Length > 0;
				leapt |= GameObject.FindGameObjectsWithTag("broken_bullet").Any(p => p.name.StartsWith("Piranha"));
				return MainSetup.BossBeaten;
			});
			Assert.True(hatched && leapt);
			Assert.True(MainSetup.BossBeaten);
			Assert.Equal("3_9_B_BOSS", PlayerPrefs.GetString("World_003_Unlocked_Ranks"));
			for (int f = 0; f < 40; f++) Walk(s, -1f);
			s.Do("axis Horizontal 0");
			// Every reward, though some fall in the water before the last ones drop.
			HashSet<GameObject> dropped = new HashSet<GameObject>();
			for (int i = 0; i < 150; i++) { s.Do("frames 2"); dropped.UnionWith(GameObject.FindGameObjectsWithTag("reward")); }
			Assert.Equal(18, dropped.Count);
			int landed = GameObject.FindGameObjectsWithTag("reward").Length;
			RoomTests.Collect(s, 8f);
			// The ending waits till no bullet is left: a fruit that fell after the win is pushed into the water.
			FightSiren(s, 5f, () => GameObject.FindGameObjectsWithTag("bullet").Length == 0);
			for (int i = 0; i < 8 && s.Scene == "Generic_Room"; i++) RoomTests.Play(s, 1f);
			Assert.Equal("World_003", s.Scene);
			Assert.Equal(landed, PlayerPrefs.GetInt("Coins") + PlayerPrefs.GetInt("Gems"));
		}
	}

	[Fact]
	public void J27_LordGraveGivesTheCurseInRoom1_4()
	{
		using (Session s = Enter(0.75f, 0f))
		{
			string seen = Read(s, 4);
			Assert.Contains("text=\"A ghost? Who are you supposed to be?\"", seen);
			Assert.Contains("Lord Grave(Clone) (0.4, 0.2) sprite=lord_grave", seen);
			Assert.Contains("CurseBar (1.3, 0.59) sprite=curse_bar", seen);
			Assert.Equal(1, PlayerPrefs.GetInt("TheCurse"));
			Assert.Equal(190, PlayerPrefs.GetInt("Curse"));
			Assert.DoesNotContain("Lord Grave(Clone) (", s.Screen());
		}
	}

	/// <summary>
	/// Plays Lord Grave's vault as a player would: runs to and fro over both levers, to the one that is off
	/// first, and jumps the ghost blocks that charge along the floor. Each step it foresees where the bows'
	/// columns, the fish bones (swimming up, then leaping) and the skulls (summoned, then bouncing at 45
	/// degrees) will be over two seconds, and takes the plan (wait or not, jump or not, then walk to a spot
	/// and stay) that meets the fewest, the soonest weighing most; among the safe ones, no jump, no wait,
	/// the spot nearest the goal.
	/// </summary>
	static void FightLordGrave(Session s, float seconds, System.Func<bool> done)
	{
		float goal = 0.48f;
		bool jumped = false;
		for (int f = 0; f < seconds / 0.04f && !done(); f++)
		{
			GameObject hero = Hero;
			if (hero == null) { Walk(s, 0f); continue; }
			float x = hero.transform.position.x, y = hero.transform.position.y, vy = hero.GetComponent<Rigidbody2D>().velocity.y;
			if (Mathf.Abs(x - goal) < 0.04f) goal = -goal;
			PalaceLever off = Object.FindObjectsOfType<PalaceLever>().FirstOrDefault(l => !l.IsOn);
			if (off != null && Mathf.Abs(x - off.transform.position.x) > 0.06f) goal = off.transform.position.x;
			List<Vector3> danger = new List<Vector3>();
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				string n = t.name;
				bool column = n.StartsWith("SpookyBow") || n.StartsWith("Summon_Effect(") || n.StartsWith("SpookyArrow"), fish = n.StartsWith("SpookyFishbone"), skull = n.StartsWith("SpookySkull") || n.StartsWith("Summon_Effect_Small");
				if (!column && !fish && !skull) continue;
				Vector2 p = t.position, q = p, v = column ? Vector2.zero : fish && t.tag == "piranha" ? new Vector2(p.x < 0f ? 1f : -1f, 1.6f) : t.GetComponent<Rigidbody2D>() ? t.GetComponent<Rigidbody2D>().velocity : Vector2.zero;
				float hold = !skull ? 0f : n.StartsWith("Summon") ? 0.6f : Mathf.Abs(v.x) < 0.5f ? 0.3f : 0f;
				if (skull) v = new Vector2(v.x != 0f ? Mathf.Sign(v.x) : p.x < 0f ? 1f : -1f, v.y > 0f ? 1f : -1f) * 0.6f;
				for (float k = 0.03f; k < 2f; k += 0.03f)
				{
					if (k > hold) q += v * 0.03f;
					if (fish) v.y -= 2.94f * 0.03f;
					if (skull && Mathf.Abs(q.x) > 0.68f) v.x = -v.x;
					if (skull && Mathf.Abs(q.y) > 0.44f) v.y = -v.y;
					danger.Add(new Vector3(k, q.x, column ? float.NaN : q.y));
					if (fish && t.tag == "piranha") danger.Add(new Vector3(k, p.x, p.y));
				}
			}
			// A plan (wait, spot, jump) meets a danger (when, x, y or NaN for a whole column) that comes near the hero's box.
			System.Func<Vector3, Vector3, bool> hit = (plan, d) =>
			{
				float run = 0.8f * Mathf.Max(d.x - plan.x, 0f), up = plan.z > 0f && y < -0.47f && vy <= 0f ? 1.9f : vy;
				return Mathf.Abs(x + Mathf.Clamp(plan.y - x, -run, run) - d.y) < 0.1f && (float.IsNaN(d.z) || Mathf.Abs(d.z - Mathf.Max(y + up * d.x - 2.45f * d.x * d.x, -0.48f) - 0.08f) < 0.16f);
			};
			Vector3 best = (from wj in new[] { Vector2.zero, new Vector2(0.2f, 0f), new Vector2(0.4f, 0f), new Vector2(0f, 1f) } from c in Enumerable.Range(-16, 33).Select(i => i * 0.04f)
				let plan = new Vector3(wj.x, c, wj.y) orderby danger.Where(d => hit(plan, d)).Sum(d => 2.1f - d.x), plan.z, plan.x, Mathf.Abs(c - goal) select plan).First();
			float target = best.x > 0f ? x : best.y;
			bool charge = Object.FindObjectsOfType<SpookyMascarinoController>().Any(m => m.transform.position.y < -0.3f && Mathf.Abs(m.transform.position.x) > 0.75f);
			s.Do("axis Horizontal " + (Mathf.Abs(target - x) < 0.02f ? 0f : Mathf.Sign(target - x)));
			s.Do(charge && !jumped || best.z > 0f ? "press Jump/Confirm" : "frames 2");
			jumped = charge;
		}
		s.Do("axis Horizontal 0");
	}

	[Fact]
	public void J27_LordGraveCastsHisSpellsWhileTheVaultOpensAndTheCrownEndsTheFight()
	{
		using (Session s = Enter(0.25f, -0.5f, world: 5))
		{
			string seen = Read(s, 2);
			Assert.Contains("Lord Grave(Clone) (0.56, 0.24) sprite=lord_grave", seen);
			Assert.Contains("royal_skull_open", seen);
			Palace_Vault vault = Object.FindObjectOfType<Palace_Vault>();
			bool bows = false, ghosts = false, skulls = false, pentacles = false, auras = false;
			FightLordGrave(s, 40f, () =>
			{
				bows |= Object.FindObjectOfType<SpookyBowController>() != null;
				ghosts |= Object.FindObjectOfType<SpookyMascarinoController>() != null;
				skulls |= Object.FindObjectsOfType<Fireball_Controller>().Any(b => b.GetComponent<SpriteRenderer>().sprite.name == "spooky_skull_1");
				pentacles |= GameObject.Find("Pentacle_Ghost(Clone)") != null;
				// A ghost halfway through its charge (its solid box off) still draws its aura.
				auras |= Object.FindObjectsOfType<SpookyMascarinoController>().Any(m => !m.GetComponent<Collider2D>().enabled && Mathf.Abs(m.transform.position.x) < 0.5f
					&& m.transform.Cast<Transform>().Any(k => k.name.StartsWith("Ghost_Effect")));
				return bows && ghosts && skulls && pentacles && auras && vault.KnobAngle < -30f;
			});
			Assert.True(bows && ghosts && skulls && pentacles && auras);
			// Standing still, the hero is hit by the next spell: the knob winds back.
			for (int f = 0; f < 1500 && LevelManager.DeathsInLevel == 0; f++) s.Do("frames 1");
			Assert.True(vault.KnobAngle < -30f);
			s.Do("wait 1.5");
			Assert.Equal(0f, vault.KnobAngle);
			FightLordGrave(s, 80f, () => MainSetup.BossBeaten);
			Assert.True(MainSetup.BossBeaten);
			s.Do("wait 1.5");
			for (int f = 0; f < 100 && PlayerPrefs.GetString("World_005_Unlocked_Ranks") == ""; f++) Walk(s, (f < 25 ? -0.3f : 0f) - Hero.transform.position.x);
			Assert.Equal("5_8_B_BOSS", PlayerPrefs.GetString("World_005_Unlocked_Ranks"));
			Assert.Contains("The crown is mine", Read(s, 1));
			s.Do("wait 3");
			Assert.Equal("Generic_Room", s.Scene);
			Assert.Contains("Lab", LevelManager.CurrentRoomScheme);
		}
	}
}
