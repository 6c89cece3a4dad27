/*
 * Exercises the developer tools in two ways: a separate host process started with -dev that reads
 * commands on stdin, and in-process sessions seeded from the same tab-separated saved prefs.
 * RunDev writes those prefs to a temporary file named through GAME_PREFS, runs Host.dll and
 * returns everything it printed. Map parses the same lines into PlayerPrefs with DevMode on, and
 * Room builds on Map by entering room 1_2. The tests cover the console, the pattern editor, test
 * rooms, achievements read through SteamUserStats, menu placement by units per pixel, and the fps
 * and benchmark displays.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

public class DevTests
{
	/// <summary>
	/// Each line is a key, a type letter (i for int, f for float, anything else a string) and a
	/// value, separated by tabs; RunDev writes this text as it is and Map parses it.
	/// </summary>
	const string Saved = "CurrentWorld\ti\t1\nChibiPositionX\tf\t-0.25\nChibiPositionY\tf\t0\nTipsRead\ti\t1\n";

	/// <summary>The start program as a player starts it with -dev on a saved game, commands on stdin; what it printed.</summary>
	static string RunDev(params string[] commands)
	{
		// Each run gets its own directory, so runs never share a prefs file, and the finally block
		// deletes it even when the host fails.
		string dir = Path.Combine(Path.GetTempPath(), "game-dev-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		try
		{
			File.WriteAllText(Path.Combine(dir, "prefs.txt"), Saved);
			ProcessStartInfo p = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			p.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
			p.ArgumentList.Add("-dev");
			p.Environment["GAME_PREFS"] = Path.Combine(dir, "prefs.txt");
			using (Process host = Process.Start(p))
			{
				// All commands are written at once and stdin is then closed, so the host reaches
				// end of input after the last one; ReadToEnd blocks until the host closes its
				// output.
				host.StandardInput.Write(string.Join("\n", commands) + "\n");
				host.StandardInput.Close();
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				return output;
			}
		}
		finally { Directory.Delete(dir, true); }
	}

	/// <summary>A saved game with developer mode on, continued onto the map, standing on room 1_2.</summary>
	static Session Map(string extra = "")
	{
		Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetInt("DevMode", 1);
			// Because extra is appended after Saved, a key repeated in extra is set later and
			// wins; the blank piece left after the trailing newline is dropped.
			foreach (string line in (Saved + extra).Split('\n').Where(l => l.Length > 0))
			{
				string[] p = line.Split('\t');
				if (p[1] == "i") PlayerPrefs.SetInt(p[0], int.Parse(p[2]));
				else if (p[1] == "f") PlayerPrefs.SetFloat(p[0], float.Parse(p[2], System.Globalization.CultureInfo.InvariantCulture));
				else PlayerPrefs.SetString(p[0], p[2]);
			}
		});
		s.Do("wait 1", "press Jump/Confirm", "wait 2");
		Assert.Equal("World_001", s.Scene);
		return s;
	}

	/// <summary>Map() then into room 1_2 on rank B, its opening skipped.</summary>
	static Session Room(string extra = "")
	{
		Session s = Map(extra);
		s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 2.5", "press Cancel", "wait 1");
		Assert.Equal("Generic_Room", s.Scene);
		return s;
	}

	[Fact]
	public void J29_WithDevTheConsoleKeyOpensItAndTypedCommandsRunOnReturn()
	{
		string[] screens = RunDev("wait 6", "press Jump/Confirm", "wait 2", "key BackQuote", "screen",
			"type curse", "key Return", "screen", "type mira", "key Return", "type godisgod", "key Return", "screen",
			"type upp", "key Return", "screen", "type aunlock 2", "key Return", "screen", "type warp", "key Return", "screen",
			"key UpArrow", "screen", "key Escape", "screen", "key Return", "screen", "type upp 400", "key Return", "wait 1", "screen", "prefs",
			"key BackQuote", "key BackQuote", "screen")
			.Split(new[] { "scene " }, StringSplitOptions.RemoveEmptyEntries);
		// Splitting on "scene " gives one chunk per screen dump. That makes eleven here, and the
		// prefs dump lands in the tenth chunk, after the upp 400 screen.
		Assert.Equal(11, screens.Length);
		Assert.Contains("gui: <color=cyan>DEVELOPER CONSOLE</color>", screens[0]);
		Assert.Contains("gui: PERMISSION DENIED", screens[1]);
		Assert.Contains("gui: GOD_MODE: <color=green>ON</color>", screens[2]);
		Assert.Contains("gui: UNITS_PER_PIXEL: <color=cyan>300</color>", screens[3]);
		Assert.Contains("gui: unlocked: <color=cyan>ACH_HEART_GOLD</color>", screens[4]);
		Assert.Contains("gui: UNKNOWN COMMAND", screens[5]);
		// UpArrow brings "warp" back into the input; Escape clears it, so the bare Return after it
		// runs nothing and prints no UNKNOWN COMMAND.
		Assert.Contains("gui: warp\n", screens[6]);
		Assert.DoesNotContain("warp", screens[7]);
		Assert.DoesNotContain("UNKNOWN COMMAND", screens[8]);
		Assert.DoesNotContain("gui:", screens[9]);
		Assert.Contains("\nDevMode = 1\n", screens[9]);
		Assert.Contains("\nGodMode = 1\n", screens[9]);
		Assert.DoesNotContain("gui:", screens[10]);
		// DevMode is set in the prefs here, yet BackQuote opens no console, so the prefs flag
		// alone does not enable it.
		using (Session s = Map())
		{
			s.Do("key BackQuote");
			Assert.DoesNotContain("gui:", s.Screen());
		}
	}

	/// <summary>
	/// Gives the object's world position in whole screen pixels, formatted without culture, in the
	/// form the click command takes.
	/// </summary>
	static string Px(GameObject go)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
		return p.x.ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " " + p.y.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
	}

	[Fact]
	public void J30_DeveloperModeToolsOnTheMapTheTestRoomAndInARoom()
	{
		using (Session s = Map("Items\ts\t0:3:5\nEquippedItem\ti\t3\n"))
		{
			// With item 3 equipped in developer mode, two presses leave both ranks of room 1_2
			// unlocked.
			s.Do("press Use/SwitchTab", "wait 0.3", "press Use/SwitchTab", "wait 0.3");
			Assert.Equal("1_2_B_REGULAR,1_2_S_REGULAR", PlayerPrefs.GetString("World_001_Unlocked_Ranks"));
			s.Do("click " + Px(GameObject.Find("Door D_1_3")), "wait 0.5");
			Assert.Equal("D_1_3", PlayerPrefs.GetString("World_001_Unlocked_Doors"));
			s.Do("key T", "wait 0.5");
			Assert.False(PlayerPrefs.HasKey("TestRoom"));
			// Entering the room with test room mode on writes test_room.xml to the desktop.
			Session.OnDesktop(null, desktop =>
			{
				GameObject.Find("Room 1_2").GetComponent<RoomController>().ToggleTestRoom(true);
				s.Do("wait 0.5", "press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 2.5", "press Cancel", "wait 1");
				Assert.True(File.Exists(Path.Combine(desktop, "test_room.xml")));
			});
			Assert.Equal("Generic_Room", s.Scene);
			Assert.True(LevelManager.CurrentRoomTestRoomEnabled);
			Assert.Equal("Castle_Regular_B", LevelManager.CurrentRoomScheme);
			s.Do("key F1", "key F2", "type 3 -", "frames 1");
			s.Do("click " + Px(GameObject.Find("Trap_01_04")), "click " + Px(GameObject.Find("EditorPauseButton_01")), "key Period");
			// The typed "3 -", trap 04 clicked while paused, and Period build the line shown here,
			// with trap 04 highlighted.
			Assert.Contains("gui: 3 - 4 ,.", s.Screen());
			Assert.Contains("gui: <color=yellow>04</color>", s.Screen());
			// Right-clicking the type button sets EditorType to 1, so a right-click on the trap
			// fires an ArrowSlow; running the pattern afterwards fires ArrowNormal.
			s.Do("click " + Px(GameObject.Find("EditorTypeButton")) + " right", "click " + Px(GameObject.Find("Trap_01_04")) + " right");
			Assert.Equal(1, PlayerPrefs.GetInt("EditorType"));
			Assert.Contains("ArrowSlow(Clone)", s.Screen());
			s.Do("key Escape", "key F3", "wait 0.2");
			Assert.Contains("ArrowNormal(Clone)", s.Screen());
			EquipSlot item = GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>();
			s.Do("press Use/SwitchTab", "wait 0.3");
			Assert.True(item.Disabled);
			// After these four keys, the used item is usable again, one gem is counted, the
			// inventory holds more than one item, and no hero is left in the room.
			s.Do("key L", "key F7", "key F8", "key K", "wait 0.5");
			Assert.False(item.Disabled);
			Assert.Equal(1, PlayerPrefs.GetInt("Gems"));
			Assert.True(UnityEngine.Object.FindObjectOfType<InventoryController>().Items.Count > 1);
			Assert.Null(GameObject.FindWithTag("Player"));
			s.Do("click " + Px(GameObject.Find("EditorPlayButton")), "key F1", "key F1", "key F6", "wait 1");
			Assert.Contains("BenchmarkTimer (0, 0) text=\"00:00:", s.Screen());
			s.Do("key F5", "frames 1");
			Assert.Contains("PauseDisplay (0, 0) sprite=pause", s.Screen());
		}
		using (Session s = Map())
		{
			s.Do("key PageUp", "wait 1.5");
			Assert.Equal("World_002", s.Scene);
		}
		using (Session s = Room())
		{
			s.Do("key F1", "key F2", "type 1 - 2 -", "frames 1");
			// The caret put back behind the first trap, as a click in the text does; then RUN and a trap clicked.
			((TextEditor)GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl)).cursorIndex = 1;
			s.Do("frames 1", "key Escape", "key F3", "click " + Px(GameObject.Find("Trap_01_04")));
			// The caret was moved to index 1, yet the clicked trap's number still goes to the end
			// of the pattern.
			Assert.Equal("1 - 2 - 4", GUISetup.editor_pattern);
		}
	}

	[Fact]
	public void J30_TheTestRoomsTimeReadsAlikeWhereTheSystemWritesDecimalsWithAComma()
	{
		// The caller's culture is kept here and restored in finally, so later code is not left
		// parsing under de-DE.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		using (Session s = Map())
			Session.OnDesktop((Resources.Load("Test_Room_Template") as TextAsset).text.Replace("<time>20</time>", "<time>7.5</time>"), _ =>
			{
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				try
				{
					RoomController room = GameObject.Find("Room 1_2").GetComponent<RoomController>();
					room.ToggleTestRoom(true);
					s.Do("wait 0.5");
					Assert.Equal(7.5f, room.EasyTime);
				}
				finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
			});
	}

	/// <summary>
	/// Reads the achieved flag and ignores GetAchievement's return value.
	/// </summary>
	static bool Achieved(string id) { bool a; SteamUserStats.GetAchievement(id, out a); return a; }

	[Fact]
	public void J31_SavedProgressAndPickUpsUnlockAchievementsAndTheConsoleActsOnThem()
	{
		// Fifteen hats, written as "0:0:1" through "14:14:1".
		string hats = string.Join(",", Enumerable.Range(0, 15).Select(i => i + ":" + i + ":1"));
		using (Session s = Room("ZA_WARUDO\ti\t50\nCurseRoomsCleared\ts\t1_2\nHats\ts\t" + hats + "\n"))
		{
			// The three seeded prefs leave exactly these three achievements stored on entry, in
			// this order.
			Assert.Equal(new[] { "ACH_MAD_HATTER", "ACH_WAIT_DREAMING", "ACH_ZA_WARUDO" }, SteamUserStats.Stored);
			s.Do("key F1", "key F2", "type 3:4 4:5", "key Escape", "key F3", "wait 1.5");
			RoomTests.Collect(s, 3f);
			Assert.True(Achieved("ACH_HEART_GOLD") && Achieved("ACH_DIAM_UNBREAK"));
			// The console's -dev gate is J29's; here it is opened as that key would.
			DevConsole.console_enabled = DevConsole.force_focus = true;
			// alock 2 locks ACH_HEART_GOLD again (aunlock 2 unlocked that same achievement in
			// J29), and aunlock 19 unlocks ACH_TEA_BAG.
			s.Do("frames 1", "type alock 2", "key Return", "type aunlock 19", "key Return");
			Assert.False(Achieved("ACH_HEART_GOLD"));
			Assert.True(Achieved("ACH_TEA_BAG"));
			s.Do("type resetstats", "key Return");
			Assert.Empty(SteamUserStats.Stored);
			Assert.False(Achieved("ACH_ZA_WARUDO"));
		}
	}

	[Fact]
	public void J32_MenusSitAtTheScreenEdgesByUnitsPerPixelTheCursorFollowsTheMouseAndTheFpsShows()
	{
		using (Session s = Map())
		{
			string screen = s.Screen();
			// These positions are for the default 300 units per pixel, and the sign's scale
			// follows (upp - 100) / upp, so 200 / 300 gives 0.667.
			Assert.Contains("Container (-1.31, 0.83) sprite=loot_menu_top", screen);
			Assert.Contains("Container (1.32, 0.83) sprite=inventory_menu_top", screen);
			Assert.Contains("Map Controls (1.09, -0.82) sprite=map_controls", screen);
			Assert.Equal(0.667f, GameObject.Find("LevelNumberSign").transform.localScale.x, 3);
			// Moving the mouse shows the custom cursor, and a key press hides both it and the
			// system cursor.
			s.Do("mouse 300 200", "frames 1");
			Assert.True(CursorController.CustomCursorEnabled && Cursor.visible);
			s.Do("key Space");
			Assert.False(CursorController.CustomCursorEnabled || Cursor.visible);
			DevConsole.console_enabled = DevConsole.force_focus = true;
			s.Do("frames 1", "type upp 400", "key Return", "wait 1");
			screen = s.Screen();
			Assert.Contains("Container (-0.91, 0.58) sprite=loot_menu_top", screen);
			Assert.Contains("Map Controls (0.69, -0.57) sprite=map_controls", screen);
			// At 400 the scale becomes 300 / 400, which is 0.75, and the menus move inward to
			// match.
			Assert.Equal(0.75f, GameObject.Find("LevelNumberSign").transform.localScale.x, 3);
			s.Do("press Exit", "wait 0.5");
			Assert.Contains("panel_top_left (-0.46, 0.64) sprite=panel_top_left", s.Screen());
			// 1/(1/480f) is not a whole float; the sign still scales to (480 - 100) / 480.
			DevConsole.console_enabled = DevConsole.force_focus = true;
			s.Do("frames 1", "type upp 480", "key Return", "wait 1");
			Assert.Equal(0.792f, GameObject.Find("LevelNumberSign").transform.localScale.x, 3);
		}
		using (Session s = Room())
		{
			s.Do("key F1", "wait 0.6");
			GUIText fps = GameObject.Find("FpsDisplay").GetComponent<GUIText>();
			Assert.Equal("50.00 FPS", fps.text);
			Assert.Equal(-150f, fps.pixelOffset.x);
			Assert.Equal(16, fps.fontSize);
		}
	}

	[Fact]
	public void TheBenchmarkTimerShowsHundredthsOfASecond()
	{
		using (Session s = Room())
		{
			s.Do("key F1", "key F6", "wait 1.5");
			TrapController traps = UnityEngine.Object.FindObjectOfType<TrapController>();
			// The timer field is private, so it is read by reflection on every frame.
			System.Reflection.FieldInfo timer = typeof(TrapController).GetField("timer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			// Steps up to 200 frames until the fractional part lies in [0.01, 0.1), where the
			// hundredths need a leading zero; for example, 3.05 must read ":05".
			for (int i = 0; i < 200 && ((float)timer.GetValue(traps) % 1f < 0.01f || (float)timer.GetValue(traps) % 1f >= 0.1f); i++) s.Do("frames 1");
			float t = (float)timer.GetValue(traps);
			Assert.InRange(t % 1f, 0.01f, 0.1f);
			Assert.EndsWith(":" + ((int)(t % 1f * 100f)).ToString("D2"), GameObject.Find("BenchmarkTimer").GetComponent<GUIText>().text);
		}
	}
}
