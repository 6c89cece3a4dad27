/*
 * Drives the curse from a saved game continued from Title onto the world 1 map, with prefs seeded
 * before the game reads them. Each test then enters a room, dies, reads dialogue or uses potions,
 * and checks the Curse, CurseSeed and CurseRoom prefs along with what the screen shows. Die keeps
 * the hero standing in a room and confirms any dialogue arrow so that the deaths keep coming and
 * an opening never holds the loop.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CurseTests
{
	/// <summary>A saved game continued from Title onto the map at (x, 0), with these prefs (int or string).</summary>
	static Session Map(float x, params (string key, object value)[] prefs)
	{
		Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", x);
			PlayerPrefs.SetFloat("ChibiPositionY", 0f);
			PlayerPrefs.SetInt("CurrentWorld", 1);
			PlayerPrefs.SetInt("TipsRead", 1);
			// Each tuple is set by its runtime type: a boxed int becomes an int pref, and anything
			// else is cast to string, so a float value would throw InvalidCastException here.
			foreach (var p in prefs)
				if (p.value is int i) PlayerPrefs.SetInt(p.key, i);
				else PlayerPrefs.SetString(p.key, (string)p.value);
		});
		// No room is entered yet, so each test chooses how to step in from the map.
		s.Do("wait 1", "press Jump/Confirm", "wait 2");
		Assert.Equal("World_001", s.Scene);
		return s;
	}

	/// <summary>Stands still in the room, reading on through dialogues, until the hero has died n more times.</summary>
	static void Die(Session s, int n)
	{
		// The target counts from the current total, so earlier deaths are left out. For example,
		// with 4 deaths already, Die(s, 1) waits for 5.
		int deaths = PlayerPrefs.GetInt("TotalDeaths") + n;
		// Runs at most 1000 steps of five frames each; the assert after it fails if the target is
		// overshot or never reached.
		for (int f = 0; f < 1000 && PlayerPrefs.GetInt("TotalDeaths") < deaths; f++)
			s.Do(GameObject.Find("DialogueArrow") != null ? "press Jump/Confirm" : "frames 5");
		Assert.Equal(deaths, PlayerPrefs.GetInt("TotalDeaths"));
	}

	[Fact]
	public void J22_TheCurseFillsWithDeathsTurnsTheRoomAndClearingItLiftsTheCurse()
	{
		using (Session s = Map(-0.25f))
		{
			// Opens the room under the hero on rank B, waits for its opening and skips it with
			// Cancel.
			s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 2.5", "press Cancel", "wait 0.5");
			Assert.DoesNotContain("CurseBar", s.Screen());
			LootMenu.Bring_TheCurse = true; // as a dialogue reaching {the_curse} does
			s.Do("wait 0.5");
			Assert.Equal(1, PlayerPrefs.GetInt("TheCurse"));
			Assert.Equal(190, PlayerPrefs.GetInt("Curse"));
			Assert.Contains("CurseBar (1.3, 0.59) sprite=curse_bar", s.Screen());
			Assert.Contains("Curse Effect(Clone)", s.Screen());
			// The bar starts at 190, and four deaths bring it to 198, two points each, which stays
			// short of full, so no cursed message appears yet.
			Die(s, 4);
			Assert.Equal(198, PlayerPrefs.GetInt("Curse"));
			Assert.DoesNotContain("CursedMessage", s.Screen());
			// The fifth death takes 198 to 200, the full mark, which brings up the message and the
			// filled bar end.
			Die(s, 1);
			Assert.Contains("CursedMessage (0, 0) sprite=cursed_message", s.Screen());
			Assert.Contains("FillEnd (1.3, 0.59)", s.Screen());
			Assert.Equal(1, PlayerPrefs.GetInt("CurseSeed"));
			s.Do("wait 4");
			Assert.Equal("World_001", s.Scene);
			s.Do("wait 3");
			Assert.Contains("CurseEye", s.Screen());
			EyeFollowMouse eye = Object.FindObjectsOfType<EyeFollowMouse>().First(e => e.transform.lossyScale.x > 0f);
			Vector3 above = Camera.main.WorldToScreenPoint(eye.transform.position + new Vector3(0f, 0.1f, 0f));
			// The mouse sits 0.1 straight above the eye's centre, so after a second the pupil
			// should rest a full eyeRadius straight up, within 0.004 sideways and 0.001 in height.
			s.Do("mouse " + (int)above.x + " " + (int)above.y, "wait 1");
			Vector3 look = eye.Pupil.transform.position - eye.transform.position;
			Assert.True(Mathf.Abs(look.x) < 0.004f && Mathf.Abs(look.y - eye.eyeRadius) < 0.001f);
			Assert.Contains("LevelNumberSign (0, 0.85) sprite=sign_curse", s.Screen());
			s.Do("press Jump/Confirm", "frames 2");
			Assert.Contains("Curse Menu (-0.25, 0.2)", s.Screen());
			s.Do("press Jump/Confirm", "wait 1");
			Assert.Equal("Curse_Room", LevelManager.CurrentRoomScheme);
			s.Do("wait 2");
			Assert.Contains("Eyes in the walls", s.Screen());
			Assert.Contains("RoomTentacle_L (-0.4, -0.3) sprite=tentacle_", s.Screen());
			string seen = "";
			// Screens are gathered while the room still plays, so the closing line can still be
			// checked once the scene has gone back to the map.
			for (int i = 0; i < 20 && s.Scene == "Generic_Room"; i++) seen += RoomTests.Play(s, 1f);
			Assert.Contains("The eyes shut", seen);
			Assert.Equal("World_001", s.Scene);
			s.Do("wait 1");
			Assert.Equal(0, PlayerPrefs.GetInt("Curse"));
			Assert.Equal("1", PlayerPrefs.GetString("CurseRoomsCleared"));
			Assert.False(PlayerPrefs.HasKey("CurseRemove"));
			Assert.DoesNotContain("CurseEye", s.Screen());
			Assert.Equal(RoomTypes.Regular, LevelManager.CurrentRoomType);
		}
	}

	[Fact]
	public void AFullCurseTurnsTheRoomTheHeroStandsOnButNotAnIntroOrAShop()
	{
		// A full bar, with only the intro rank of the room at x -0.75 unlocked; that room shows no
		// eye because an intro is never turned.
		using (Session s = Map(-0.75f, ("TheCurse", 1), ("Curse", 200), ("CurseSeed", 3), ("World_001_Unlocked_Ranks", "1_1_B_INTRO")))
		{
			s.Do("wait 1");
			Assert.DoesNotContain("CurseEye", s.Screen());
			s.Do("press Horizontal 1", "wait 3");
			Assert.Equal(RoomTypes.Curse, LevelManager.CurrentRoomType);
			s.Do("press Jump/Confirm", "frames 2", "press Cancel", "frames 2");
			// The turned room 1_2 runs the curse's own patterns, and its name is saved under
			// CurseRoom.
			Assert.Equal("[Blink] 3:6 4:6 - - - 1:7 - - - 2:7 - - -", LevelManager.CurrentPatterns[0]);
			Assert.Equal("1_2_Regular", PlayerPrefs.GetString("CurseRoom"));
			Assert.Contains("CurseEye (-0.25, 0.03)", s.Screen());
			// Moving onto a shop clears the CurseRoom key, and room 1_2's own RoomType stays
			// Regular, so the turn lives only in the current room.
			s.Do("press Vertical 1", "wait 1");
			Assert.Equal(RoomTypes.Shop, LevelManager.CurrentRoomType);
			Assert.DoesNotContain("CurseEye", s.Screen());
			Assert.False(PlayerPrefs.HasKey("CurseRoom"));
			Assert.Equal(RoomTypes.Regular, GameObject.Find("Room 1_2").GetComponent<RoomController>().RoomType);
		}
	}

	[Fact]
	public void PotionFourAddsOrTakesTenPotionFiveLiftsOrFillsTheCurse()
	{
		using (Session s = Map(-0.25f, ("TheCurse", 1), ("Curse", 0), ("CurseSeed", 6), ("Items", "1:4:1,2:5:2")))
		{
			// Using the first potion raises an empty curse by ten, from 0 to 10.
			s.Do("press Inventory", "wait 0.5", "press Jump/Confirm", "wait 0.5", "press Jump/Confirm", "wait 0.5");
			Assert.Equal(10, PlayerPrefs.GetInt("Curse"));
			// The next potion takes the 10 back to 0.
			s.Do("press Horizontal 1", "wait 0.3", "press Jump/Confirm", "wait 0.5", "press Jump/Confirm", "wait 0.5");
			Assert.Equal(0, PlayerPrefs.GetInt("Curse"));
			// The last potion fills the bar to 200, resets the seed to 1, uses up every item and
			// sends the hero into a curse room.
			s.Do("press Jump/Confirm", "wait 0.5", "press Jump/Confirm", "wait 0.5", "press Inventory", "wait 2");
			Assert.Equal(200, PlayerPrefs.GetInt("Curse"));
			Assert.Equal(1, PlayerPrefs.GetInt("CurseSeed"));
			Assert.Equal("", PlayerPrefs.GetString("Items"));
			Assert.Equal("Curse_Room", LevelManager.CurrentRoomScheme);
			Assert.Contains("CurseEye (-0.25, 0.03)", s.Screen());
		}
	}

	[Fact]
	public void OnceTheCurseIsKnownAnOpeningThatBringsItPlaysTheAlternativeOne()
	{
		using (Session s = Map(0.75f, ("TheCurse", 1), ("Curse", 100)))
		{
			// The curse is already known at 100, so the opening plays its other line and leaves
			// the bar at 100 rather than setting 190.
			s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 4");
			Assert.Contains("DialogueText (0, 0) text=\"This is the hall where I was cursed.\"", s.Screen());
			Assert.Equal(100, PlayerPrefs.GetInt("Curse"));
		}
	}
}
