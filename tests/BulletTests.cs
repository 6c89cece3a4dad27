using System.Linq;
using UnityEngine;
using Xunit;

public class BulletTests
{
	/// <summary>A saved game on a world (in developer mode if asked) continued from Title onto the room at (x, y) of its map, entered on rank B.</summary>
	static Session Room(int world, float x, float y, bool dev = true)
	{
		Session s = new Session("Title", _ =>
		{
			if (dev) PlayerPrefs.SetInt("DevMode", 1);
			PlayerPrefs.SetInt("CurrentWorld", world);
			PlayerPrefs.SetFloat("ChibiPositionX", x);
			PlayerPrefs.SetFloat("ChibiPositionY", y);
			PlayerPrefs.SetInt("TipsRead", 1);
		});
		s.Do("wait 1", "press Jump/Confirm", "wait 2", "press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 1");
		Assert.Equal("Generic_Room", s.Scene);
		return s;
	}

	/// <summary>Runs a pattern typed in the editor (F2, text, Escape, F3) for some seconds; what the screen showed.</summary>
	static string Run(Session s, string pattern, float seconds)
	{
		s.Do("key F2", "frames 1", "type " + pattern, "frames 1", "key Escape", "key F3");
		string seen = "";
		for (int f = 0; f < seconds / 0.1f; f++) { seen += s.Screen(); s.Do("frames 5"); }
		return seen + s.Screen();
	}

	[Fact]
	public void J14_EveryBulletTypeFromThePatternEditorFliesAndLeavesNothingBehind()
	{
		// Shots from the upper traps fly over the standing hero (a death would start the pattern again); the homing prism turns to him last.
		int[] order = Enumerable.Range(0, 20).Where(t => t < 3 || t > 5).Concat(new[] { 3, 4, 5, 20 }).ToArray();
		string pattern = "[All] " + string.Join(" ", order.Select((t, i) => (3 + i % 2) + ":" + t + (t == 13 ? " - rs" : "") + " -"));
		using (Session s = Room(3, -0.75f, -0.5f))
		{
			Assert.Equal("Garden_Regular_B", LevelManager.CurrentRoomScheme); // room 3_2: shots that fly up meet its ceiling
			string seen = Run(s, pattern, 16f);
			s.Do("key F3", "wait 5");
			foreach (string part in order.Select(t => ((BulletTypes)t).ToString()).Concat(new[] { "SeedNormal", "MagicSphereZap", "FlameHead", "DeathRayPart" }))
				Assert.Contains(part + "(Clone)", seen);
			Assert.Empty(Engine.Errors);
			Assert.Empty(new[] { "bullet", "spike", "flame_area" }.SelectMany(GameObject.FindGameObjectsWithTag));
			Assert.NotNull(GameObject.FindWithTag("Player"));
		}
	}

	[Fact]
	public void J14_ASpikeStaysOutAtItsTrapKillsTheHeroWhoWalksIntoItAndRsRetractsIt()
	{
		using (Session s = Room(3, -0.75f, -0.5f))
		{
			Run(s, "[S] 1:13 - - - - rs -", 1f);
			Assert.Equal(-0.72f, GameObject.FindWithTag("spike").transform.position.x, 3);
			s.Do("wait 1.5");
			Assert.Null(GameObject.FindWithTag("spike"));
			Assert.NotNull(GameObject.FindWithTag("Player"));
			for (int f = 0; f < 100 && GameObject.FindWithTag("spike") == null; f++) s.Do("frames 5");
			s.Do("wait 0.5", "axis Horizontal -1", "wait 1", "axis Horizontal 0");
			GameObject spike = GameObject.FindWithTag("spike");
			Assert.Equal(1, LevelManager.DeathsInLevel);
			Assert.Equal(-0.72f, spike.transform.position.x, 3);
			s.Do("wait 2");
			Assert.True(spike == null);
			Assert.NotNull(GameObject.FindWithTag("Player"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void J15_ThePassageKeyGivesTheKeyAndRankBWhileItsPlatformOpensAndCloses()
	{
		using (Session s = Room(2, 0.25f, 0f, false))
		{
			Assert.Equal("Castle_Passage_Key_Nx", LevelManager.CurrentRoomScheme); // room 2_7
			Bullet_Trap platform = GameObject.Find("Trap_01_05").GetComponent<Bullet_Trap>();
			for (int f = 0; f < 50 && !platform.PlatformIsOpen(); f++) RoomTests.Play(s, 0.1f);
			Assert.False(platform.Platform.GetComponent<Collider2D>().enabled);
			for (int f = 0; f < 50 && platform.PlatformIsOpen(); f++) RoomTests.Play(s, 0.1f);
			Assert.True(platform.Platform.GetComponent<Collider2D>().enabled);
			s.Do("axis Horizontal 1");
			RoomTests.Play(s, 1.5f);
			s.Do("axis Horizontal 0", "wait 3");
			Assert.Equal("World_002", s.Scene);
			Assert.Equal(1, PlayerPrefs.GetInt("Keys"));
			Assert.Equal("2_7_B_PASSAGE", PlayerPrefs.GetString("World_002_Unlocked_Ranks"));
			Assert.Equal(0, PlayerPrefs.GetInt("TotalDeaths"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Theory]
	[InlineData(3)]
	[InlineData(4)]
	public void J15_AGardenOrForgePassageRespawnsTheHeroAfterADeathAndEndsOnItsKey(int world)
	{
		using (Session s = Room(world, 0.25f, 0f, false))
		{
			Assert.Contains("_Passage_Nx", LevelManager.CurrentRoomScheme); // a side-scrolling camera, whose damp time lets the hero respawn
			for (int f = 0; f < 200 && PlayerPrefs.GetInt("TotalDeaths") == 0; f++) s.Do("frames 5");
			for (int f = 0; f < 30 && GameObject.FindWithTag("reward") == null; f++) RoomTests.Play(s, 0.2f);
			RoomTests.Collect(s, 2f);
			s.Do("wait 3");
			Assert.Equal("World_00" + world, s.Scene);
			Assert.Equal(world + "_7_B_PASSAGE", PlayerPrefs.GetString("World_00" + world + "_Unlocked_Ranks"));
			Assert.Empty(Engine.Errors);
		}
	}
}
