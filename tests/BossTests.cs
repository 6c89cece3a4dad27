using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BossTests
{
	/// <summary>A saved game continued from Title onto the boss room at (x, y), entered through its boss menu, the opening skipped.</summary>
	static Session Enter(int world, float x, float y, params (string key, object value)[] prefs)
	{
		Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", x);
			PlayerPrefs.SetFloat("ChibiPositionY", y);
			PlayerPrefs.SetInt("CurrentWorld", world);
			PlayerPrefs.SetInt("TipsRead", 1);
			foreach (var p in prefs)
				if (p.value is int) PlayerPrefs.SetInt(p.key, (int)p.value); else PlayerPrefs.SetString(p.key, (string)p.value);
			PlayerPrefs.Save();
		});
		s.Do("wait 1", "press Jump/Confirm", "wait 2", "press Jump/Confirm", "frames 2", "press Jump/Confirm");
		Seed(s);
		s.Do("wait 2");
		Assert.Equal("Generic_Room", s.Scene);
		Assert.Equal(RoomTypes.Boss, LevelManager.CurrentRoomType);
		s.Do("press Cancel", "wait 0.5");
		return s;
	}

	/// <summary>
	/// Seeds Random in the room being entered as soon as its blocks have started: they seed it from string
	/// hashes, which .NET varies from process to process, and the boss draws from it from the first frames.
	/// </summary>
	internal static void Seed(Session s)
	{
		for (int f = 0; f < 100 && s.Scene != "Generic_Room"; f++) s.Do("frames 1");
		s.Do("frames 1");
		UnityEngine.Random.InitState(3);
	}

	static GameObject Hero { get { return GameObject.FindWithTag("Player"); } }

	/// <summary>
	/// Plays for up to the given time (or until done), reading on through dialogues; each step the
	/// player picks where to stand (null: stay) and walks there. Returns everything the screen showed.
	/// </summary>
	static string Fight(Session s, float seconds, Func<float, float?> where, Func<bool> done = null)
	{
		System.Text.StringBuilder seen = new System.Text.StringBuilder();
		for (int f = 0; f < seconds / 0.06f && (done == null || !done()); f++)
		{
			string screen = s.Screen();
			seen.Append(screen);
			if (screen.Contains("DialogueArrow")) s.Do("press Jump/Confirm");
			GameObject hero = Hero;
			float? x = hero == null ? null : where(hero.transform.position.x);
			float dx = x == null ? 0f : x.Value - hero.transform.position.x;
			s.Do("axis Horizontal " + (Mathf.Abs(dx) < 0.02f ? 0f : Mathf.Sign(dx)), "frames 3");
		}
		s.Do("axis Horizontal 0");
		return seen.ToString();
	}

	/// <summary>Picks up the rewards, reads the ending and is back on the map with the rank and the loot saved.</summary>
	static void Leave(Session s, string world, string rank)
	{
		RoomTests.Collect(s, 8f);
		// A reward that fell on the hero before it could be taken is picked up on walking off and back.
		s.Do("axis Horizontal " + (Hero.transform.position.x < 0f ? 1 : -1), "wait 0.5");
		RoomTests.Collect(s, 4f);
		Fight(s, 6f, x => null, () => s.Scene != "Generic_Room");
		Assert.Equal(world, s.Scene);
		Assert.Contains(rank, PlayerPrefs.GetString(world + "_Unlocked_Ranks"));
		Assert.Equal(10, PlayerPrefs.GetInt("Coins"));
		Assert.Equal(8, PlayerPrefs.GetInt("Gems"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Keeps out from under the archer while it holds a loaded weapon over the hero: steps 0.35 away, then stays.</summary>
	static Func<float, float?> Dodge()
	{
		float? away = null;
		return x =>
		{
			BossArcherController archer = UnityEngine.Object.FindObjectOfType<BossArcherController>();
			if (away == null && archer.LoadedWeapons.Any(w => w.activeSelf) && Mathf.Abs(archer.transform.position.x - x) < 0.08f) away = x + (x < 0f ? 0.35f : -0.35f);
			else if (away != null && Mathf.Abs(away.Value - x) < 0.02f) away = null;
			return away;
		};
	}

	[Fact]
	public void J23_TheArcherComesWithLordGraveDropsItsWeaponsHealsWhenTheHeroDiesAndBreaksUnderTheArrows()
	{
		using (Session s = Enter(1, 0.75f, -0.5f))
		{
			string seen = Fight(s, 10f, x => null, () => PlayerPrefs.GetInt("TotalDeaths") > 0);
			Assert.Contains("Lord Grave(Clone)", seen);
			Assert.Contains("Cast_Effect(Clone)", seen);
			Assert.Contains("Archer Body (", seen);
			Assert.Contains("BossArcher_Weapon_Sword(Clone)", seen);
			Assert.Contains("sprite=archer_body color=(0.65, 0.45", seen);
			seen = Fight(s, 1.5f, x => null);
			Assert.Contains("sprite=archer_body color=(0.65, 0.65, 0.65, 1)", seen);
			seen = Fight(s, 30f, Dodge(), () => MainSetup.BossBeaten);
			Assert.True(MainSetup.BossBeaten);
			seen = Fight(s, 8f, x => null);
			Assert.Contains("sprite=archer_broken_3", seen);
			Leave(s, "World_001", "1_9_B_BOSS");
		}
	}

	[Fact]
	public void J23_TheArcherStillBreaksWhenTimeIsFrozenRightAfterTheKillingHit()
	{
		using (Session s = Enter(1, 0.75f, -0.5f, ("Items", "1:8:1"), ("EquippedItem", 8)))
		{
			Fight(s, 60f, Dodge(), () => MainSetup.BossBeaten);
			Assert.True(MainSetup.BossBeaten);
			s.Do("press Use/SwitchTab", "wait 0.2");
			Assert.True(MainSetup.FrozenTime);
			Assert.Contains("sprite=archer_broken_3", Fight(s, 12f, x => null));
		}
	}

	[Fact]
	public void J24_TheFireChildIsPushedIntoTheFurnaceTrappedByThePlateAndBurnsOutAt100()
	{
		using (Session s = Enter(4, 0.75f, -0.5f))
		{
			Furnace furnace = UnityEngine.Object.FindObjectOfType<Furnace>();
			Func<float, float?> stoke = x =>
			{
				BossFireChildController child = UnityEngine.Object.FindObjectOfType<BossFireChildController>();
				bool inside = child != null && child.FireChildRenderer.enabled && Vector2.Distance(child.transform.position, furnace.transform.position) < 0.02f;
				return inside ? 0.64f : 0.72f;
			};
			Fight(s, 30f, stoke, () => furnace.Temperature == 25);
			s.Do("frames 1");
			Vector3 smoke = GameObject.Find("Burning Smoke(Clone)").transform.position;
			Assert.Equal(furnace.transform.position.y + 0.02f, smoke.y, 3);
			Assert.Equal(4, UnityEngine.Object.FindObjectOfType<BossFireChildController>().Health);
			string seen = Fight(s, 30f, x => GameObject.FindGameObjectsWithTag("bullet").Where(b => b.name.StartsWith("Fireball")).Select(b => (float?)b.transform.position.x).FirstOrDefault() ?? 0.3f,
				() => PlayerPrefs.GetInt("TotalDeaths") > 0);
			Assert.Contains("Fireball(Clone)", seen);
			s.Do("wait 0.5");
			Assert.Equal(0, furnace.Temperature);
			Assert.Equal(5, UnityEngine.Object.FindObjectOfType<BossFireChildController>().Health);
			Fight(s, 90f, stoke, () => MainSetup.BossBeaten);
			Assert.True(MainSetup.BossBeaten);
			Assert.Equal(100, furnace.Temperature);
			Fight(s, 9f, x => null);
			Leave(s, "World_004", "4_9_B_BOSS");
		}
	}

	[Fact]
	public void J25_MascaroneSlamsTowardsTheHerosZoneCracksOnEachSlamHealsOnADeathAndBreaks()
	{
		using (Session s = Enter(2, 0.75f, -0.5f))
		{
			BossMascaroneController boss = UnityEngine.Object.FindObjectOfType<BossMascaroneController>();
			string seen = Fight(s, 15f, x => -0.35f, () => boss.Sections[0].sprite == boss.BrokenSections[0]);
			Assert.Contains("Mascarone(Clone) (-0.49, 0.07) sprite=mascarone_face_", seen);
			Fight(s, 15f, x => 0f, () => PlayerPrefs.GetInt("TotalDeaths") > 0);
			seen = Fight(s, 4f, x => null);
			Assert.Contains("Mascarone(Clone) (0, -0.35)", seen);
			Assert.Contains("Section 0 (0.08, -0.01) sprite=mascarone_section_0", seen);
			Fight(s, 60f, x => -0.35f, () => MainSetup.BossBeaten);
			Assert.True(MainSetup.BossBeaten);
			seen = Fight(s, 12f, x => null);
			Assert.Contains("sprite=mascarone_destroyed", seen);
			Leave(s, "World_002", "2_9_B_BOSS");
		}
	}
}
