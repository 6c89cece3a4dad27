// Boss fights J26 (Siren) and J27 (Lord Grave's curse in room 1_4 and his vault fight), played from the map.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests2
{
	/// <summary>A saved game continued from Title onto the room at (x, y) of a world, entered on rank B.</summary>
	static Session Enter(float x, float y, string ranks = "", int world = 1, bool dev = false)
	{
		Session s = new Session("Title", _ =>
		{
			if (dev) PlayerPrefs.SetInt("DevMode", 1);
			PlayerPrefs.SetFloat("ChibiPositionX", x);
			PlayerPrefs.SetFloat("ChibiPositionY", y);
			PlayerPrefs.SetInt("CurrentWorld", world);
			PlayerPrefs.SetInt("TipsRead", 1);
			PlayerPrefs.SetString("World_00" + world + "_Unlocked_Ranks", ranks);
			PlayerPrefs.Save();
		});
		s.Do("wait 1", "press Jump/Confirm", "wait 2", "press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 1");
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
			int dropped = 0;
			for (int i = 0; i < 30; i++) { s.Do("frames 10"); dropped = Mathf.Max(dropped, GameObject.FindGameObjectsWithTag("reward").Length); }
			Assert.Equal(18, dropped);
			int landed = GameObject.FindGameObjectsWithTag("reward").Length;
			RoomTests.Collect(s, 8f);
			RoomTests.Play(s, 3f);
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
	/// Plays Lord Grave's vault as a player would: runs to and fro over both levers, keeping out of the
	/// way of bows about to shoot and of fish bones about to leap or coming down, and jumping the ghost
	/// blocks that charge along the floor.
	/// </summary>
	static void FightLordGrave(Session s, float seconds, System.Func<bool> done, bool jumps = true)
	{
		float goal = 0.5f;
		bool jumped = false;
		for (int f = 0; f < seconds / 0.04f && !done(); f++)
		{
			GameObject hero = Hero;
			if (hero == null) { Walk(s, 0f); continue; }
			float x = hero.transform.position.x;
			if (Mathf.Abs(x - goal) < 0.04f) goal = -goal;
			List<float> danger = new List<float>();
			foreach (Transform t in Object.FindObjectsOfType<Transform>())
			{
				Vector3 p = t.position;
				if (t.name.StartsWith("SpookyBow") || t.name.StartsWith("Summon_Effect(") || t.name.StartsWith("SpookyArrow")) danger.Add(p.x);
				if (!t.name.StartsWith("SpookyFishbone")) continue;
				Vector2 v = t.tag == "piranha" ? new Vector2(p.x < 0f ? 1f : -1f, 1.6f) : t.GetComponent<Rigidbody2D>().velocity;
				for (float k = 0f; k < 0.5f; k += 0.03f)
					if (Mathf.Abs(p.y + v.y * k - 1.47f * k * k + 0.41f) < 0.19f) danger.Add(p.x + v.x * k);
			}
			System.Func<float, bool> safe = px => danger.All(d => Mathf.Abs(px - d) > 0.1f);
			float target = goal;
			for (float px = x; Mathf.Abs(px - x) < 0.3f; px += Mathf.Sign(goal - x) * 0.02f)
				if (!safe(px)) { target = Enumerable.Range(-25, 51).Select(i => i * 0.02f).Where(safe).OrderBy(c => Mathf.Abs(c - x)).DefaultIfEmpty(x).First(); break; }
			bool charge = Object.FindObjectsOfType<SpookyMascarinoController>().Any(m => m.transform.position.y < -0.3f && Mathf.Abs(m.transform.position.x) > 0.75f);
			s.Do("axis Horizontal " + (Mathf.Abs(target - x) < 0.02f ? 0f : Mathf.Sign(target - x)));
			s.Do(charge && !jumped && jumps ? "press Jump/Confirm" : "frames 2");
			jumped = charge;
		}
		s.Do("axis Horizontal 0");
	}

	[Fact]
	public void J27_APatternsLgs3CastsSpookySkullsThatRattleAndBurnAfterTheSummonsGhosts()
	{
		using (Session s = Enter(0.25f, -0.5f, world: 5, dev: true))
		{
			s.Do("wait 1.5", "press Cancel", "wait 3", "key F1", "key F2", "type lgs3", "key Escape", "key F3");
			string seen = "";
			for (int f = 0; f < 150 && !seen.Contains("Spooky Flames"); f++) seen += s.Do("frames 5", "screen");
			for (int f = 0; f < 4; f++) seen += s.Do("frames 5", "screen");
			Assert.Contains("Pentacle_Ghost(Clone)", seen);
			Assert.Contains("SpookySkull(Clone)", seen);
			Assert.Contains("sprite=spooky_skull_1", seen);
		}
	}

	[Fact]
	public void J27_LordGraveCastsHisSpellsWhileTheVaultOpensAndTheCrownEndsTheFight()
	{
		using (Session s = Enter(0.25f, -0.5f, world: 5))
		{
			string seen = Read(s, 2);
			Assert.Contains("Lord Grave(Clone) (0.56, 0.24) sprite=lord_grave", seen);
			Assert.Contains("royal_skull_open", seen);
			bool bows = false, ghosts = false;
			FightLordGrave(s, 40f, () =>
			{
				bows |= Object.FindObjectOfType<SpookyBowController>() != null;
				ghosts |= Object.FindObjectOfType<SpookyMascarinoController>() != null;
				return LevelManager.DeathsInLevel > 0;
			}, false);
			Assert.True(bows && ghosts);
			Palace_Vault vault = Object.FindObjectOfType<Palace_Vault>();
			Assert.True(vault.KnobAngle < -30f);
			s.Do("wait 1.5");
			Assert.Equal(0f, vault.KnobAngle);
			FightLordGrave(s, 70f, () => MainSetup.BossBeaten);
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
