/*
 * Room tests that enter room 1_2 of World_001 from a saved game, with helpers other test classes
 * reuse. Enter seeds the prefs, continues from Title onto the map, runs an optional map callback
 * and then enters the room. With tipsRead 0 it stops on the map. Play acts like a player polling
 * the screen every two frames: it reads on through dialogues and jumps over arrows that close in.
 * Collect walks to rewards. Hero is looked up by tag on each use, so it is null while the hero is
 * dead.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoomTests
{
	/// <summary>A saved game continued from Title onto room 1_2 of World_001, entered on the chosen rank.</summary>
	internal static Session Enter(string ranks = "", int tipsRead = 1, System.Action<Session> onMap = null)
	{
		Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", -0.25f);
			PlayerPrefs.SetFloat("ChibiPositionY", 0f);
			PlayerPrefs.SetInt("CurrentWorld", 1);
			// Only a positive count is written, so 0 leaves TipsRead unset.
			if (tipsRead > 0) PlayerPrefs.SetInt("TipsRead", tipsRead);
			PlayerPrefs.SetString("World_001_Unlocked_Ranks", ranks);
			PlayerPrefs.Save();
		});
		s.Do("wait 1", "press Jump/Confirm", "wait 2");
		Assert.Equal("World_001", s.Scene);
		if (tipsRead == 0) return s;
		// Runs on the map before the room is entered, such as switching the room to its test
		// version.
		if (onMap != null) onMap(s);
		s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 1");
		Assert.Equal("Generic_Room", s.Scene);
		return s;
	}

	static GameObject Hero { get { return GameObject.FindWithTag("Player"); } }

	/// <summary>Plays as a player watching the screen: jumps over arrows at body height and reads on through dialogues.</summary>
	internal static string Play(Session s, float seconds)
	{
		string seen = "";
		// One pass per 0.04 seconds asked for: Play(s, 2.5f) runs passes 0 to 62, so 63 of them.
		for (int f = 0; f < seconds / 0.04f; f++)
		{
			string screen = s.Screen();
			seen += screen;
			if (screen.Contains("DialogueArrow")) s.Do("press Jump/Confirm");
			GameObject hero = Hero;
			if (hero != null && GameObject.FindGameObjectsWithTag("bullet").Any(b =>
			{
				float dx = b.transform.position.x - hero.transform.position.x;
				// A bullet is a threat when it is within 0.3 horizontally, moving towards the
				// hero, and lower than 0.2 above his y. Moving towards him means dx and velocity.x
				// have opposite signs: a bullet at x 0.2 with velocity -1 gives -0.2. Velocity
				// comes from the parent's Rigidbody2D when there is a parent.
				return Mathf.Abs(dx) < 0.3f && dx * (b.transform.parent ?? b.transform).GetComponent<Rigidbody2D>().velocity.x < 0f && b.transform.position.y < hero.transform.position.y + 0.2f;
			})) s.Do("press Jump/Confirm");
			s.Do("frames 2");
		}
		return seen;
	}

	/// <summary>Walks to the pick-ups until none is left.</summary>
	internal static void Collect(Session s, float seconds)
	{
		// Stops early once the hero is gone.
		for (int f = 0; f < seconds / 0.04f && Hero != null; f++)
		{
			GameObject r = GameObject.FindGameObjectsWithTag("reward").FirstOrDefault();
			float dx = r == null ? 0f : r.transform.position.x - Hero.transform.position.x;
			// With no reward left dx is 0, and within 0.02 counts as arrived, so the axis is
			// released.
			s.Do("axis Horizontal " + (Mathf.Abs(dx) < 0.02f ? 0f : Mathf.Sign(dx)), "frames 2");
		}
		// Releases the axis so the hero does not keep walking after the loop.
		s.Do("axis Horizontal 0");
	}

	[Fact]
	public void J4_InARoomExitOpensTheSystemMenuAndToTitleLeavesTheRoom()
	{
		using (Session s = Enter())
		{
			s.Do("wait 1", "press Exit", "wait 0.5");
			Assert.Contains("sprite=System Menu To Title selected", s.Screen());
			s.Do("press Cancel", "wait 0.5");
			Assert.DoesNotContain("System Menu", s.Screen());
			s.Do("press Exit", "wait 0.5", "press Jump/Confirm", "wait 2");
			Assert.Equal("World_001", s.Scene);
			// Leaving through the system menu records no rank.
			Assert.Equal("", PlayerPrefs.GetString("World_001_Unlocked_Ranks"));
		}
	}

	[Fact]
	public void J12_TheRoomIsBuiltFromItsDesign()
	{
		using (Session s = Enter())
		{
			string screen = s.Screen();
			// The built room has 18 objects tagged block.
			Assert.Equal(18, GameObject.FindGameObjectsWithTag("block").Length);
			Assert.Contains("Lava Block(Clone) (0.64, 0.32) sprite=lava_", screen);
			Assert.Contains("Block(Clone) (0, -0.48) sprite=cellars_block_", screen);
			Assert.Contains("BackWall(Clone) (-0.16, -0.32) sprite=cellars_wall_", screen);
			Assert.Contains("Trap_01_01 (-0.56, -0.32) sprite=trap_cellars", screen);
			Assert.Contains("Trap_01_04 (0.56, -0.16) sprite=trap_cellars", screen);
			Assert.Equal(1, GameObject.Find("Area(Clone)").GetComponent<AreaSwitcher>().Area);
			// Waits, then skips the opening with Cancel before the hero appears.
			s.Do("wait 1.5", "press Cancel", "wait 1.5");
			Assert.Contains("BraveLord(Clone) (0, -0.4) sprite=bravelord", s.Screen());
			Assert.Equal(1, TrapController.currentArea);
			screen = s.Screen();
			Assert.Contains("TorchFlame (-0.32, -0.2) sprite=torchflame_lit", screen);
			Assert.Contains("Plates_01 (0, 0) sprite=plates_", screen);
			Vector3 banner = GameObject.Find("Banner").transform.localPosition;
			Assert.Equal(-0.225f, banner.x, 4);
			Assert.Equal(0.105f, banner.y, 4);
			Vector3 window = GameObject.Find("Window").transform.localPosition;
			Assert.Equal(0.185f, window.x, 4);
			Assert.Equal(0.105f, window.y, 4);
			PosFixDecoBG deco = Object.FindObjectOfType<PosFixDecoBG>();
			Transform lamp = new GameObject("Lamp").transform;
			lamp.parent = deco.transform;
			// Init runs once with the new Lamp at the origin and again after the lamp is placed.
			// The second call must move it from (0.0312, 0.0047) to (0.035, 0.005).
			deco.Init();
			lamp.localPosition = new Vector3(0.0312f, 0.0047f, 0f);
			deco.Init();
			Assert.Equal(0.035f, lamp.localPosition.x, 4);
			Assert.Equal(0.005f, lamp.localPosition.y, 4);
			// The core light of the torch left of x = 0 starts above half alpha and must fall
			// below it after the hero walks left for 0.4 seconds.
			SpriteRenderer core = Object.FindObjectsOfType<TorchFlicker>().First(t => t.transform.position.x < 0f).CoreLight.GetComponent<SpriteRenderer>();
			Assert.True(core.color.a > 0.5f);
			s.Do("axis Horizontal -1", "wait 0.4", "axis Horizontal 0");
			Assert.True(core.color.a < 0.5f);
		}
	}

	[Fact]
	public void J13_TheHeroWalksCrouchesJumpsLandsDiesAndRespawns()
	{
		using (Session s = Enter())
		{
			// A quarter second of holding right puts the hero between 0.15 and 0.25.
			s.Do("wait 1.5", "press Cancel", "wait 1.5", "axis Horizontal 1", "wait 0.25", "axis Horizontal 0");
			Assert.InRange(Hero.transform.position.x, 0.15f, 0.25f);
			s.Do("axis Vertical -1", "wait 0.2");
			Assert.True(Hero.GetComponent<BraveLordController>().IsCrouched());
			s.Do("axis Vertical 0", "press Jump/Confirm", "wait 0.3");
			Assert.True(Hero.transform.position.y > -0.2f);
			s.Do("wait 0.6");
			Assert.Equal(-0.4f, Hero.transform.position.y, 2);
			Assert.True(Hero.GetComponent<BraveLordController>().grounded);
			// The hero stands idle, reading on through dialogues, for at most 100 passes of five
			// frames until the traps kill him.
			for (int f = 0; f < 100 && Hero != null; f++) s.Do(s.Screen().Contains("DialogueArrow") ? "press Jump/Confirm" : "frames 5");
			Assert.Null(Hero);
			// One death is counted both in the saved total and in the level count, and the hero
			// respawns at (0, -0.4) two seconds later.
			Assert.Equal(1, PlayerPrefs.GetInt("TotalDeaths"));
			Assert.Equal(1, LevelManager.DeathsInLevel);
			s.Do("wait 2");
			Assert.Contains("BraveLord(Clone) (0, -0.4) sprite=bravelord", s.Screen());
		}
	}

	[Fact]
	public void J14_PatternsFireTheTrapsShowTheirNamePlayDialoguesAndTheHourglassRuns()
	{
		using (Session s = Enter())
		{
			s.Do("wait 1.5", "press Cancel", "wait 1");
			// Play dodges the arrows, so the total deaths stays 0 across all three stretches.
			string seen = Play(s, 2.5f);
			Assert.Contains("PatternName (0, 0) text=\"First Steps\"", seen);
			Assert.Contains("ArrowNormal(Clone)", seen);
			Assert.Contains("HourglassGFX (0, 0.85) sprite=hourglass_2", seen);
			seen = Play(s, 3f);
			Assert.Contains("They shoot a little faster", seen);
			seen = Play(s, 5f);
			Assert.Contains("PatternName (0, 0) text=\"Both Sides\"", seen);
			Assert.Contains("ArrowSlow(Clone)", seen);
			Assert.Contains("Coin(Clone)", seen);
			Assert.Equal(0, PlayerPrefs.GetInt("TotalDeaths"));
		}
	}

	[Fact]
	public void J15_TheKeyRewardSavesTheRankAndTheBadgeShowsBackOnTheMap()
	{
		using (Session s = Enter())
		{
			s.Do("wait 1.5", "press Cancel", "wait 1");
			string seen = Play(s, 12f);
			Assert.Contains("LevelKey(Clone)", seen);
			// The key appears within 12 seconds of play, and Collect walks to it before the
			// closing dialogue.
			Collect(s, 3f);
			seen = Play(s, 2f);
			Assert.Contains("Not a scratch", seen);
			s.Do("wait 2");
			Assert.Equal("World_001", s.Scene);
			Assert.Equal(1, PlayerPrefs.GetInt("Keys"));
			Assert.Equal("1_2_B_REGULAR", PlayerPrefs.GetString("World_001_Unlocked_Ranks"));
			Assert.Equal("ED_1_2_B_REGULAR", PlayerPrefs.GetString("World_001_Read_EDs"));
			Assert.Contains("RankB (-0.36, -0.12) sprite=rank_B", s.Screen());
		}
	}

	[Fact]
	public void J16_TheOpeningPlaysWithItsMarkupOnceReadAndCancelSkipsIt()
	{
		using (Session s = Enter())
		{
			s.Do("wait 2.5");
			string screen = s.Screen();
			Assert.Contains("DialogueText (0, 0) text=\"Arrows in the walls?", screen);
			Assert.Contains("Head (-1, -0.63) sprite=actor_0_head", screen);
			Assert.Contains("DialogueBaloon (-0.66, -0.64) sprite=baloon_dark", screen);
			s.Do("wait 1", "press Jump/Confirm", "wait 0.5");
			Assert.DoesNotContain("DialogueText", s.Screen());
			// Reading the opening to its end records its id in the read list.
			Assert.Equal("OP_1_2_B_REGULAR", PlayerPrefs.GetString("World_001_Read_OPs"));
		}
		using (Session s = Enter())
		{
			s.Do("wait 1.8", "press Cancel", "wait 0.5");
			Assert.DoesNotContain("DialogueText", s.Screen());
			// Skipping with Cancel sets the manual-skip flag and leaves the read list empty.
			Assert.True(DialogueController.OP_Manual_Skipped);
			Assert.Equal("", PlayerPrefs.GetString("World_001_Read_OPs"));
		}
		// A test room whose opening lets its one actor go with the plain {exit}.
		Session.OnDesktop("<room><scheme>Castle_Regular_B</scheme><type>test</type><easy><time>20</time>" +
			"<random>false</random><pattern name=\"Run\">1 -</pattern></easy></room><dialogues><easy><opening>{enterL_00}{left}Alone.{exit}{hold}</opening></easy></dialogues>", _ =>
		{
			// Switches Room 1_2 to its test version on the map before entering.
			using (Session s = Enter(onMap: m => { GameObject.Find("Room 1_2").GetComponent<RoomController>().ToggleTestRoom(true); m.Do("wait 0.5"); }))
			{
				s.Do("wait 3");
				Assert.Contains("DialogueArrow", s.Screen());
				s.Do("press Jump/Confirm", "wait 0.5");
				Assert.DoesNotContain("DialogueText", s.Screen());
				// Reading past the {exit} must log no engine errors.
				Assert.Empty(Engine.Errors);
			}
		});
	}

	[Fact]
	public void J17_ARoomWithATipShowsItOnTheFirstVisitOnly()
	{
		using (Session s = Enter(tipsRead: 0))
		{
			s.Do("wait 1");
			Assert.Contains("Tip (0, 0) sprite=tip_0", s.Screen());
			s.Do("press Cancel", "wait 0.5");
			Assert.DoesNotContain("Tip (0, 0) sprite=tip_0", s.Screen());
			// Closing the tip with Cancel stores TipsRead as 1.
			Assert.Equal(1, PlayerPrefs.GetInt("TipsRead"));
			// Leaving the room and walking back in keeps CurrentRoomID at 1_2 and shows no tip.
			s.Do("press Horizontal 1", "wait 1", "press Horizontal -1", "wait 2.5");
			Assert.Equal("1_2", LevelManager.CurrentRoomID);
			Assert.DoesNotContain("Tip (0, 0) sprite=tip_0", s.Screen());
		}
	}

	[Fact]
	public void J12_LavaHardensAndItsCoreLightsGoOutWhenTheHourglassEnds()
	{
		using (Session s = Enter())
		{
			LavaBlock lava = Object.FindObjectOfType<LavaBlock>();
			Assert.Contains("CoreLight (0.64, 0.32) sprite=lava_core", s.Screen());
			// Plays in 0.2-second chunks, at most 100 of them, so at most 20 seconds, until the
			// lava reports Hardened.
			for (int f = 0; f < 100 && !lava.Hardened; f++) Play(s, 0.2f);
			s.Do("wait 1.5");
			Assert.True(lava.Hardened);
			Assert.True(lava.HardBlock.activeSelf);
			Assert.False(lava.CoreLight.activeSelf);
		}
	}
}
