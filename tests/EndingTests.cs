/*
 * Drives a saved game in world 5 from Title through the final rooms and the credits back to Title,
 * checking the scene, the prefs and the screen text at each stage. Step moves the hero one
 * two-frame tick towards a target x, and Read advances dialogue while keeping every screen
 * snapshot. The single test calls both inside loops capped by pass counts, so a state that never
 * arrives fails an assertion instead of hanging. Hero looks the player up by tag on every access,
 * so a replaced player object is still found.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EndingTests
{
	static Transform Hero { get { return GameObject.FindWithTag("Player").transform; } }

	/// <summary>Holds Horizontal towards x for two frames; standing on x already, steps off towards the middle if told to.</summary>
	static void Step(Session s, float x, bool stepOff = false)
	{
		// Within 0.03 of the target counts as arrived. The hero then stands still, or with stepOff
		// walks against the sign of x, towards the middle: for x = 0.5 with the hero at 0.49, dx =
		// 0.01, so the axis is -1.
		float dx = x - Hero.position.x;
		s.Do("axis Horizontal " + (Mathf.Abs(dx) > 0.03f ? Mathf.Sign(dx) : stepOff ? -Mathf.Sign(x) : 0f), "frames 2");
	}

	/// <summary>Reads on through dialogues for a while; returns what was on screen.</summary>
	static string Read(Session s, float seconds)
	{
		string seen = "";
		// One pass per 0.1 seconds asked for: Read(s, 5) takes 50 snapshots.
		for (int f = 0; f < seconds / 0.1f; f++)
		{
			string screen = s.Screen();
			seen += screen;
			// Confirm is pressed only while a DialogueArrow is on screen; otherwise the pass idles
			// one frame, then four more either way.
			s.Do(screen.Contains("DialogueArrow") ? "press Jump/Confirm" : "frames 1", "frames 4");
		}
		return seen;
	}

	[Fact]
	public void J28_BothLeversOpenTheVaultTheCrownOpensTheStairAndTheEndingRollsBackToTitle()
	{
		using (Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetInt("CurrentWorld", 5);
			PlayerPrefs.SetFloat("ChibiPositionX", 0.75f);
			PlayerPrefs.SetFloat("ChibiPositionY", -0.5f);
			PlayerPrefs.SetInt("TipsRead", 1);
			// These two counts come back in the ending text: 3725 as 1 HOUR and 7 as the falls and
			// times fallen.
			PlayerPrefs.SetInt("PlayedTime", 3725);
			PlayerPrefs.SetInt("TotalDeaths", 7);
			PlayerPrefs.Save();
		}))
		{
			s.Do("wait 1", "press Jump/Confirm", "wait 2");
			Assert.Contains("Panel (0.98, -0.5) sprite=palace_door_9", s.Screen());
			// Enters the room from the map and skips its opening with Cancel, the same sequence
			// EnterRoom uses in the item tests.
			s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 2.5", "press Cancel", "wait 1.5");
			Palace_Vault vault = Object.FindObjectOfType<Palace_Vault>();
			PalaceLever[] levers = { vault.LeverLX, vault.LeverRX };
			// Each pass walks to the first lever that is not on. Once both are on, the target is
			// the hero's own x, so stepOff keeps him moving towards the middle. 2000 passes cap
			// the loop if Unlocked never turns true.
			for (int f = 0; f < 2000 && !vault.Unlocked; f++)
			{
				PalaceLever off = levers.FirstOrDefault(l => !l.IsOn);
				Step(s, off == null ? Hero.position.x : off.transform.position.x, true);
			}
			s.Do("axis Horizontal 0", "wait 1.5");
			Assert.True(Palace_Vault.VaultOpen);
			Assert.InRange(vault.Lid.transform.localPosition.y, 0.13f, 0.17f);
			for (int f = 0; f < 50; f++) Step(s, 0.3f);
			// Steps towards x = 0 until no active object named Crown is found, at most 50 times.
			for (int f = 0; f < 50 && GameObject.Find("Crown") != null; f++) Step(s, 0f);
			float x = Hero.position.x;
			// Half a second of holding right must leave x unchanged to three decimals, so the hero
			// cannot move here.
			s.Do("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
			Assert.Equal(x, Hero.position.x, 3);
			Assert.Contains("It is mine again", Read(s, 5));
			Assert.Equal("World_005", s.Scene);
			Assert.Equal("5_9_B_BOSS", PlayerPrefs.GetString("World_005_Unlocked_Ranks"));
			s.Do("wait 1");
			// The doors pref is only checked after one more second, while the ranks pref is
			// checked at once.
			Assert.Equal("S_5_E", PlayerPrefs.GetString("World_005_Unlocked_Doors"));
			s.Do("press Horizontal 1", "wait 2");
			Assert.Equal("Palace_Lab_Nx", LevelManager.CurrentRoomScheme);
			string seen = Read(s, 5);
			Assert.Contains("A hidden hall", seen);
			Assert.Contains("Head (1, -0.63) sprite=actor_1_head", seen);
			s.Do("axis Horizontal 1", "wait 4");
			string lab = s.Screen();
			Assert.Contains("WarpBG (", lab);
			Assert.DoesNotContain("sprite=warp_bg color=(0.15, 0.18, 0.2", lab);
			// The Distortion object sits on the camera's x, and the LordGrave object 0.6 to its
			// right.
			Assert.Equal(Camera.main.transform.position.x, GameObject.Find("Distortion").transform.position.x, 3);
			Assert.Equal(Camera.main.transform.position.x + 0.6f, GameObject.FindWithTag("LordGrave").transform.position.x, 3);
			Assert.Equal("06.Curse", GameObject.FindWithTag("bgm").GetComponent<AudioSource>().clip.name);
			s.Do("axis Horizontal 0");
			Assert.Contains("Daylight!", Read(s, 4));

			Assert.Equal("Ending_Intro", s.Scene);
			Assert.Contains("WeeksLaterText (0, 0) text=\"Some weeks later...\"", s.Screen());
			seen = Read(s, 12);
			// The doubled backslash matches a literal backslash and n in the screen dump, not a
			// line break.
			Assert.Contains("Time on the road: 1 HOUR\\n", seen);
			Assert.Contains("Falls along the way: 7", seen);

			Assert.Equal("EndCredits", s.Scene);
			s.Do("wait 2");
			Assert.Contains("You played for 1 HOUR AND ", s.Screen());
			Assert.Contains("MINUTES\\nand fell 7 times.", s.Screen());
			s.Do("wait 40");
			Assert.Equal("Title", s.Scene);
			// After the credits the saved map x is back to 0 and the world to 1.
			Assert.Equal(0f, PlayerPrefs.GetFloat("ChibiPositionX"));
			Assert.Equal(1, PlayerPrefs.GetInt("CurrentWorld"));
			Assert.Empty(Engine.Errors);
		}
	}
}
