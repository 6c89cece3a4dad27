/*
 * Title-screen tests on fresh sessions: the splash and the title song, menu moves by keys and
 * mouse, credits, options, the version line, and LevelManager across scene loads. Most tests wait
 * six seconds to get past the splash before acting. Options tests read back both PlayerPrefs and
 * live state such as AudioSource volume and screen width. Two tests seed prefs through the
 * session's callback to reach the map or a room.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void J1_SplashLoadsTheMusicAndGoesToTitleWithItsSong()
	{
		// A session made with no arguments starts on Splash.
		using (Session s = new Session())
		{
			Assert.Equal("Splash", s.Scene);
			s.Do("wait 6");
			Assert.Equal("Title", s.Scene);
			Assert.True(BGM.StreamingAssetsLoaded);
			AudioSource music = GameObject.FindWithTag("bgm").GetComponent<AudioSource>();
			Assert.True(music.isPlaying);
			Assert.Equal("Title", music.clip.name);
		}
	}

	[Fact]
	public void J2_VerticalMovesTheTitleSelectionAndConfirmActs()
	{
		using (Session s = new Session())
		{
			s.Do("wait 6");
			Assert.Contains("New Game (0, -0.38) sprite=New Game selected", s.Screen());
			// With no saved game the title has no Continue item.
			Assert.DoesNotContain("Continue", s.Screen());
			// One Up press from New Game selects Exit.
			s.Do("press Vertical 1", "wait 0.3");
			Assert.Contains("sprite=Exit selected", s.Screen());
			s.Do("press Jump/Confirm", "frames 2");
			// Exit sets QuitRequested instead of closing the process.
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void J6_CreditsShowTheSecondPageThenReturnToTitle()
	{
		using (Session s = new Session())
		{
			// Two Down presses from New Game reach the Credits item.
			s.Do("wait 6", "press Vertical -1", "wait 0.3", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 1");
			Assert.Equal("Credits", s.Scene);
			s.Do("key Space", "wait 1");
			Assert.Contains("SOUNDS", s.Screen());
			s.Do("key Space", "wait 1");
			Assert.Equal("Title", s.Scene);
		}
	}

	[Fact]
	public void J3_OptionsWriteVolumesAndWindowSizeAndRefreshTheScreen()
	{
		using (Session s = new Session())
		{
			s.Do("wait 6", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 1");
			for (int i = 0; i < 3; i++) s.Do("press Vertical -1", "wait 0.3");
			s.Do("press Horizontal -1", "wait 0.1", "press Horizontal -1", "wait 0.3");
			// The pref is 0.9 after two Left presses, and the live source plays at 0.9 × 0.8 =
			// 0.72.
			Assert.Equal(0.9f, PlayerPrefs.GetFloat("MusicVolume"), 3);
			Assert.Equal(0.9f * 0.8f, GameObject.FindWithTag("bgm").GetComponent<AudioSource>().volume, 3);
			for (int i = 0; i < 2; i++) s.Do("press Vertical 1", "wait 0.3");
			s.Do("press Horizontal 1", "wait 0.3", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 2");
			// Window size 1 gives a 1280-pixel-wide screen and the medium units-per-pixel scale.
			Assert.Equal(1, PlayerPrefs.GetInt("Option_WindowSize"));
			Assert.Equal(1280, UnityEngine.Screen.width);
			Assert.Equal(CamerasInit.UnitsPerPixel_Medium, CamerasInit.UnitsPerPixel);
		}
	}

	[Fact]
	public void J32_TitleShowsTheVersionAndTheSteamUser()
	{
		using (Session s = new Session())
		{
			s.Do("wait 6");
			// Four escaped backslashes in C# become a regex that matches a literal backslash and
			// n, so the line reads 1.0.2. plus four digits, then Steam User and the OS user name.
			Assert.Matches("Version \\(.*\\) text=\"1\\.0\\.2\\.\\d{4}\\\\nSteam User: " + System.Environment.UserName + "\"", s.Screen());
		}
	}

	[Fact]
	public void AClickOnATitleItemRunsItsAction()
	{
		using (Session s = new Session())
		{
			// A click at pixel (479, 95) lands on the Credits item.
			s.Do("wait 6", "click 479 95", "wait 1");
			Assert.Equal("Credits", s.Scene);
		}
	}

	[Fact]
	public void TheFirstLevelManagerSurvivesSceneLoadsAndLoadsTheDescriptionsOnce()
	{
		using (Session s = new Session())
		{
			s.Do("wait 6", "click 479 95", "wait 1");
			// Loading Credits must leave exactly one LevelManager, and each description table
			// holds 16 entries.
			Assert.Single(Object.FindObjectsOfType<LevelManager>());
			Assert.Equal(16, LevelManager.ItemInfoData.Count);
			Assert.Equal(16, LevelManager.HatInfoData.Count);
		}
	}

	[Fact]
	public void TheOverworldSongPlaysAtItsOwnVolume()
	{
		using (Session s = new Session(before: _ => { PlayerPrefs.SetFloat("ChibiPositionX", -0.75f); PlayerPrefs.SetInt("CurrentWorld", 1); }))
		{
			s.Do("wait 6", "press Jump/Confirm", "wait 4");
			AudioSource music = GameObject.FindWithTag("bgm").GetComponent<AudioSource>();
			Assert.Equal("World_001", s.Scene);
			Assert.Equal("Overworld", music.clip.name);
			// The overworld song plays at 0.6, not the title's scaled volume.
			Assert.Equal(0.6f, music.volume, 3);
		}
	}

	[Fact]
	public void J3_ADragFromTheLeftOfTheSoundsBarToItsMiddleSetsHalfVolume()
	{
		using (Session s = new Session())
		{
			// The two-decimal tolerance accepts 0.495 to 0.505 for a 54-pixel drag from the bar's
			// left end.
			s.Do("wait 6", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 1", "drag 515 284 569 284");
			Assert.Equal(0.5f, PlayerPrefs.GetFloat("SoundVolume"), 2);
		}
	}

	[Fact]
	public void J3_FullscreenAppliedIsKeptOnTheNextStart()
	{
		using (Session s = new Session())
		{
			s.Do("wait 6", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 1", "click 479 419", "wait 0.3", "click 479 329", "wait 3");
			// Restarts the game on Title inside the same session, so fullscreen must come back
			// from the saved pref.
			Host.Game.Start("Title");
			s.Do("wait 1");
			Assert.True(UnityEngine.Screen.fullScreen);
			Assert.Equal(1, PlayerPrefs.GetInt("Option_Fullscreen"));
		}
	}

	[Fact]
	public void J3_WithSkipDialoguesTickedAReadOpeningIsNotPlayedAgain()
	{
		using (Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", -0.25f);
			PlayerPrefs.SetInt("CurrentWorld", 1);
			PlayerPrefs.SetInt("TipsRead", 1);
			PlayerPrefs.SetString("World_001_Read_OPs", "OP_1_2_B_REGULAR");
			PlayerPrefs.SetInt("Option_SkipDiags", 1);
		}))
		{
			// With the opening already read and Option_SkipDiags set, entering room 1_2 shows no
			// DialogueText.
			s.Do("wait 1", "press Jump/Confirm", "wait 2", "press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 3.5");
			Assert.Equal("Generic_Room", s.Scene);
			Assert.DoesNotContain("DialogueText", s.Screen());
		}
	}
}
