/*
 * Plays the game end to end through Session: each test seeds PlayerPrefs before the game starts,
 * sends typed commands (press, wait, frames, click, key, screen) and then checks the active scene
 * name, LevelManager's static room data, saved PlayerPrefs and the Screen text dump. Map is the
 * shared entry point: it writes a save and continues from Title into a world map. Because the
 * environment variable, PlayerPrefs and LevelManager statics are shared process state, the tests
 * depend on the serial runs the assembly attribute in Setup.cs sets up.
 */
using System;
using Steamworks;
using UnityEngine;
using Xunit;

public class WorldTests
{
	/// <summary>A saved game on a world (World_001 unless told) with the hero at (x, y), continued from Title.</summary>
	static Session Map(float x, float y, string ranks = "", int keys = 0, int world = 1, bool dev = false)
	{
		// The before callback runs after PlayerPrefs.Reload on the fresh prefs file and before
		// Game.Start, so the game reads these values at startup; Save writes them to that file.
		Session s = new Session(before: _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", x);
			PlayerPrefs.SetFloat("ChibiPositionY", y);
			PlayerPrefs.SetInt("CurrentWorld", world);
			PlayerPrefs.SetInt("TipsRead", 1);
			PlayerPrefs.SetInt("Keys", keys);
			if (dev) PlayerPrefs.SetInt("DevMode", 1);
			// The key is built from the world number, so world 1 gives "World_001_Unlocked_Ranks";
			// this zero padding matches only single-digit worlds. The default ranks text is empty.
			PlayerPrefs.SetString("World_00" + world + "_Unlocked_Ranks", ranks);
			PlayerPrefs.Save();
		});
		// The session starts on Splash: wait 6 reaches Title, confirm continues the save, and wait
		// 2 lets the world scene load.
		s.Do("wait 6", "press Jump/Confirm", "wait 2");
		// Fails inside the helper, before the test body runs, if continuing did not reach the
		// expected world scene.
		Assert.Equal("World_00" + world, s.Scene);
		return s;
	}

	[Fact]
	public void J4_ExitOpensTheSystemMenuCancelClosesItToTitleLeaves()
	{
		using (Session s = Map(-0.75f, 0f))
		{
			// Exit opens the system menu with To Title preselected. Cancel closes it without
			// leaving. A second Exit followed by confirm goes to Title.
			s.Do("press Exit", "wait 0.5");
			Assert.Contains("sprite=System Menu To Title selected", s.Screen());
			s.Do("press Cancel", "wait 1");
			Assert.DoesNotContain("System Menu", s.Screen());
			s.Do("press Exit", "wait 0.5", "press Jump/Confirm", "wait 1.5");
			Assert.Equal("Title", s.Scene);
		}
	}

	[Fact]
	public void J5_NewGameWipesProgressPlaysTheOpeningAndStartsOnTheFirstRoom()
	{
		// Builds a session without Map, so this save has a position, keys and a volume but starts
		// on Splash rather than on a world map.
		using (Session s = new Session(before: _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", 0.25f);
			PlayerPrefs.SetInt("Keys", 3);
			PlayerPrefs.SetFloat("SoundVolume", 0.4f);
			PlayerPrefs.Save();
		}))
		{
			// Vertical -1 moves the Title cursor, and confirming opens the reset prompt with No
			// preselected. Horizontal -1 then picks the other answer.
			s.Do("wait 6", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 0.5");
			Assert.Contains("sprite=Reset Menu No selected", s.Screen());
			s.Do("press Horizontal -1", "wait 0.3", "press Jump/Confirm", "wait 3");
			Assert.Equal("Start_Intro", s.Scene);
			Assert.Contains("Another quiet morning", s.Screen());
			s.Do("press Cancel", "wait 2");
			Assert.Equal("World_001", s.Scene);
			// The wipe removes Keys but keeps SoundVolume. The hero then restarts in room 1_1 with
			// saved X -0.75.
			Assert.False(PlayerPrefs.HasKey("Keys"));
			Assert.Equal(0.4f, PlayerPrefs.GetFloat("SoundVolume"));
			Assert.Equal("1_1", LevelManager.CurrentRoomID);
			Assert.Equal(-0.75f, PlayerPrefs.GetFloat("ChibiPositionX"));
		}
	}

	[Fact]
	public void J5_TheNarrationComesUpOnTheOpeningsLastPageGoesOnWithConfirmAndLeavesForTheWorld()
	{
		using (Session s = new Session("Title"))
		{
			// With fresh prefs, confirming on Title leads straight to the opening scene.
			s.Do("wait 1", "press Jump/Confirm", "wait 1");
			Assert.Equal("Start_Intro", s.Scene);
			// Runs at most 300 rounds of 5 frames until IntroText exists. Each time the dialogue
			// arrow shows, the loop waits 0.8 s and confirms to turn the page.
			for (int f = 0; f < 300 && GameObject.Find("IntroText") == null; f++)
				if (s.Do("frames 5", "screen").Contains("DialogueArrow")) s.Do("wait 0.8", "press Jump/Confirm");
			s.Do("wait 1");
			Assert.Contains("IntroText (0, 0) text=\"The lord took his lantern and went down into the cellars.\"", s.Screen());
			Assert.Contains("DialogueArrow", s.Screen());
			s.Do("press Jump/Confirm", "wait 0.5");
			Assert.Contains("IntroText (0, 0) text=\"Somewhere below, the keys were waiting.\"", s.Screen());
			// A click goes on at once; the world comes before the opening's own exit would (1.1 s).
			s.Do("click 479 299", "wait 0.4");
			Assert.Equal("World_001", s.Scene);
		}
	}

	[Fact]
	public void J7_WalkingThroughOpenDoorsLoadsEachRoomAndSavesThePosition()
	{
		using (Session s = Map(-0.25f, 0f))
		{
			// On the map, rooms sit 0.5 apart: from room 1_2 at X -0.25, walking right enters 1_3
			// at 0.25 with its scheme, sign and light.
			s.Do("press Horizontal 1", "wait 1");
			Assert.Equal("1_3", LevelManager.CurrentRoomID);
			Assert.Equal("Cellars_Regular_B", LevelManager.CurrentRoomScheme);
			Assert.Contains("LevelNumberSign (0, 0.85) sprite=roman_3", s.Screen());
			Assert.Contains("Light (0.15, 0.15)", s.Screen());
			// Walking back left and then up reaches the shop. The saved position (-0.25, 0.5)
			// shows that each move is written to PlayerPrefs.
			s.Do("press Horizontal -1", "wait 1", "press Vertical 1", "wait 1");
			Assert.Equal(RoomTypes.Shop, LevelManager.CurrentRoomType);
			Assert.Equal(-0.25f, PlayerPrefs.GetFloat("ChibiPositionX"));
			Assert.Equal(0.5f, PlayerPrefs.GetFloat("ChibiPositionY"));
		}
	}

	[Fact]
	public void J8_AKeyOpensTheLockedDoorWithoutOneItShakes()
	{
		using (Session s = Map(0.25f, 0f))
		{
			// With no keys, walking into the locked door makes the Keys HUD play blink, and after
			// a second the hero is still in 1_3.
			s.Do("press Horizontal 1", "frames 2");
			Assert.True(GameObject.Find("Keys").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("blink"));
			s.Do("wait 1");
			Assert.Equal("1_3", LevelManager.CurrentRoomID);
		}
		// With one key, the use-key menu appears. Confirming spends the key, records the door as
		// D_1_3, and lets the next walk reach 1_4.
		using (Session s = Map(0.25f, 0f, keys: 1))
		{
			s.Do("press Horizontal 1", "frames 2");
			Assert.Contains("Use Key Menu", s.Screen());
			s.Do("press Jump/Confirm", "wait 1");
			Assert.Equal(0, PlayerPrefs.GetInt("Keys"));
			Assert.Equal("D_1_3", PlayerPrefs.GetString("World_001_Unlocked_Doors"));
			s.Do("press Horizontal 1", "wait 1");
			Assert.Equal("1_4", LevelManager.CurrentRoomID);
		}
	}

	[Fact]
	public void J9_TheStairLeadsToTheNextWorldsRoom()
	{
		// A boss rank on 1_9 lets the stair at (0.75, -0.5) lead on. CurrentWorld becomes 2, and
		// the hero starts in room 2_1 at (-0.75, 0).
		using (Session s = Map(0.75f, -0.5f, "1_9_B_BOSS"))
		{
			s.Do("press Horizontal 1", "wait 2");
			Assert.Equal("World_002", s.Scene);
			Assert.Equal(2, PlayerPrefs.GetInt("CurrentWorld"));
			Assert.Equal("2_1", LevelManager.CurrentRoomID);
			Assert.Contains("ChibiBraveLord (-0.75, 0)", s.Screen());
		}
	}

	[Fact]
	public void J10_TheChosenRankEntersTheRoomWithItsData()
	{
		using (Session s = Map(-0.25f, 0f, "1_2_B_REGULAR"))
		{
			// The first confirm opens the rank choice with S selected and an 8 s time. Horizontal
			// -1 moves to B, whose 6 s time and room data are loaded on entry.
			s.Do("press Jump/Confirm", "frames 2");
			Assert.Equal("S", LevelManager.CurrentRoomSelectedRank);
			Assert.Equal(8f, LevelManager.CurrentRoomTime);
			s.Do("press Horizontal -1", "frames 2", "press Jump/Confirm", "wait 1");
			Assert.Equal("Generic_Room", s.Scene);
			Assert.Equal("B", LevelManager.CurrentRoomSelectedRank);
			Assert.Equal("Cellars_Regular_A", LevelManager.CurrentRoomScheme);
			Assert.Equal(new[] { "[First+Steps] 1 - 2 - d1 - 3 -", "[Both+Sides] 1 . 4 - 2:1 . 3:1 - 4:4" }, LevelManager.CurrentPatterns);
			Assert.Equal(6f, LevelManager.CurrentRoomTime);
			Assert.Contains("How welcoming", LevelManager.CurrentRoomStartDiag);
			Assert.Contains("next hall", LevelManager.CurrentRoomEndDiag);
			Assert.Single(LevelManager.CurrentRoomGenericDiags);
		}
	}

	[Fact]
	public void J11_SavedRanksShowOnTheMapAndOpenTheIntroDoor()
	{
		// Room 1_2 holds B, S and G but shows only the G badge; 1_3 holds only B and shows the B
		// badge and a darker color. The intro rank on 1_1 opens door D_1_1 and saves the door list
		// "D_1_1,D_1_T".
		using (Session s = Map(-0.25f, 0f, "1_1_B_INTRO,1_2_B_REGULAR,1_2_S_REGULAR,1_2_G_REGULAR,1_3_B_REGULAR"))
		{
			string screen = s.Screen();
			Assert.Contains("Room 1_2 (-0.25, 0) sprite=cellars_room_0 color=(0.84, 0.84, 0.84, 1)", screen);
			Assert.Contains("RankG (-0.14, -0.12) sprite=rank_G", screen);
			Assert.Contains("Room 1_3 (0.25, 0) sprite=cellars_room_0 color=(0.57, 0.57, 0.57, 1)", screen);
			Assert.Contains("RankB (0.14, -0.12) sprite=rank_B", screen);
			Assert.DoesNotContain("RankS (0.25", screen);
			Assert.Contains("Door D_1_1 (-0.5, 0) sprite=cellars_door_0 color=(0.84, 0.84, 0.84, 1)", screen);
			Assert.Equal("D_1_1,D_1_T", PlayerPrefs.GetString("World_001_Unlocked_Doors"));
			Assert.False(GameObject.Find("Door D_1_1").GetComponent<DoorController>().locked);
		}
	}

	/// <summary>Room 4_1 plays the Forge song; world 1's and world 5's regular rooms their own world's song and tiles.</summary>
	[Theory]
	[InlineData(4, -0.75f, "04.Forge", "forge_block_")]
	[InlineData(1, -0.25f, "01.Cellars", "cellars_block_")]
	[InlineData(5, -0.75f, "05.Palace", "palace_block_")]
	public void J1_ARoomPlaysItsWorldsSong(int world, float x, string song, string block)
	{
		using (Session s = Map(x, 0f, world: world))
		{
			// Two confirms open the rank choice and enter the room with the preselected rank. The
			// bgm clip and the block sprite prefix then identify the world.
			s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 1");
			Assert.Equal(song, GameObject.FindWithTag("bgm").GetComponent<AudioSource>().clip.name);
			Assert.Contains("Block(Clone) (0, -0.48) sprite=" + block, s.Screen());
		}
	}

	[Fact]
	public void J14_TheTutorialRoomShowsItsSignPlaysItsNumberedDialoguesAndADeathSkipsThoseSeen()
	{
		using (Session s = Map(-0.75f, 0.5f))
		{
			s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 1");
			Assert.Contains("TutorialIntro (0, 0) sprite=tutorial_intro\n", s.Screen());
			string seen = "";
			// Plays 0.5 s slices, at most 40, and collects the returned text until the last
			// tutorial line appears.
			for (int i = 0; i < 40 && !seen.Contains("I look before I leap"); i++) seen += RoomTests.Play(s, 0.5f);
			Assert.DoesNotContain("TutorialIntro", s.Screen());
			Assert.Contains("Tutorial_Sign (", seen);
			Assert.Contains("I jump over the low ones", seen);
			Assert.Contains("I stay on the ground", seen);
			Assert.True(GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>().Disabled);
			// Runs at most 500 rounds until TotalDeaths becomes nonzero, confirming whenever the
			// dialogue arrow shows and otherwise stepping 5 frames.
			for (int f = 0; f < 500 && PlayerPrefs.GetInt("TotalDeaths") == 0; f++) s.Do(s.Screen().Contains("DialogueArrow") ? "press Jump/Confirm" : "frames 5");
			// After the death, the seen dialogues are replaced by one short line. The timer is 24
			// - 6.1 - 6.11 = 11.79, compared to 3 decimal places.
			seen = RoomTests.Play(s, 8f);
			Assert.Contains("Low ones, jump; high ones, stay.", seen);
			Assert.DoesNotContain("I jump over the low ones", seen);
			Assert.DoesNotContain("Under the high ones", seen);
			Assert.Equal(24f - 6.1f - 6.11f, Hourglass.max_time, 3);
		}
	}

	[Fact]
	public void J31_RankingEveryRoomOfWorld2AsItsAchievementReadsThemUnlocksIt()
	{
		using (Session s = Map(-0.75f, 0f, world: 2, dev: true))
		{
			bool done;
			// Walks eight rooms of world 2. Before each step the achievement must still be unset.
			// Three Use/SwitchTab presses with dev mode on run in each room, then the next move
			// follows; the null step sends no move after the last room.
			foreach (string step in new[] { "Vertical -1", "Horizontal 1", "Vertical 1", "Vertical 1", "Horizontal 1", "Vertical -1", "Vertical -1", null })
			{
				SteamUserStats.GetAchievement("ACH_KING_COURT", out done);
				Assert.False(done);
				s.Do("press Use/SwitchTab", "wait 0.3", "press Use/SwitchTab", "wait 0.3", "press Use/SwitchTab", "wait 0.3", step == null ? "" : "press " + step, "wait 1");
			}
			SteamUserStats.GetAchievement("ACH_KING_COURT", out done);
			Assert.True(done);
		}
	}

	[Fact]
	public void J30_TheDevKeysWrapToWorld5ThenWorld4AndContinueGoesBackThere()
	{
		using (Session s = Map(-0.25f, 0f, dev: true))
		{
			// PageDown from world 1 wraps down to World_005 and then to World_004. Leaving to
			// Title and continuing returns to World_004 at (-0.75, 0).
			s.Do("key PageDown", "wait 1.5");
			Assert.Equal("World_005", s.Scene);
			s.Do("key PageDown", "wait 1.5");
			Assert.Equal("World_004", s.Scene);
			Assert.Equal("4_1", LevelManager.CurrentRoomID);
			s.Do("press Exit", "wait 0.5", "press Jump/Confirm", "wait 1.5", "press Jump/Confirm", "wait 2");
			Assert.Equal("World_004", s.Scene);
			Assert.Contains("ChibiBraveLord (-0.75, 0)", s.Screen());
		}
	}
}
