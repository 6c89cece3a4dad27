/*
 * Inventory, item use, hat and shop tests, each starting from a saved game on the World_001 map
 * that Map sets up. Map seeds the position, the world and TipsRead plus any extra prefs, then
 * continues from Title. EnterRoom takes the hero from there into Generic_Room. Item and hat prefs
 * are comma-separated entries of three colon-separated numbers. The tests show the first moving
 * with the slot, the second matching the item_ sprite and the equipped id, and the third falling
 * by one on a drop or a use. Plain strips angle-bracket tags so coloured shop text can be matched.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class ItemTests
{
	/// <summary>A saved game continued from Title onto the map with the hero at (x, y) and these prefs.</summary>
	static Session Map(float x, float y, params (string key, object value)[] prefs)
	{
		Session s = new Session("Title", _ =>
		{
			PlayerPrefs.SetFloat("ChibiPositionX", x);
			PlayerPrefs.SetFloat("ChibiPositionY", y);
			PlayerPrefs.SetInt("CurrentWorld", 1);
			PlayerPrefs.SetInt("TipsRead", 1);
			foreach (var p in prefs)
				if (p.value is int) PlayerPrefs.SetInt(p.key, (int)p.value); else PlayerPrefs.SetString(p.key, (string)p.value);
			PlayerPrefs.Save();
		});
		// Waits out Title, continues the saved game and waits for the map to load.
		s.Do("wait 1", "press Jump/Confirm", "wait 2");
		Assert.Equal("World_001", s.Scene);
		return s;
	}

	/// <summary>Enters room 1_2 on rank B from the map and skips its opening.</summary>
	static void EnterRoom(Session s)
	{
		s.Do("press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 2.5", "press Cancel", "wait 0.5");
		Assert.Equal("Generic_Room", s.Scene);
	}

	/// <summary>The screen with the dialogue's colour markup taken out.</summary>
	static string Plain(Session s) { return Regex.Replace(s.Screen(), "<[^>]*>", ""); }

	[Fact]
	public void J18_TheInventoryEquipsShowsInfoMovesDropsSwitchesTabsAndIsReadBackInARoom()
	{
		// Slot 1 holds two of item 3 and slot 2 one of item 6.
		using (Session s = Map(-0.25f, 0f, ("Items", "1:3:2,2:6:1")))
		{
			s.Do("press Inventory", "wait 0.5");
			Assert.Contains("Inventory Slot(Clone) (-0.3, 0.15) sprite=item_3", s.Screen());
			Assert.Contains("Position_00 (-0.25, 0.11) sprite=slot_font_2", s.Screen());
			// Right selects slot 2, and two confirms, one to open the slot's dialog and one to
			// accept, equip its item, 6.
			s.Do("press Horizontal 1", "wait 0.3", "press Jump/Confirm", "wait 0.3", "press Jump/Confirm", "wait 0.3");
			Assert.Equal(6, PlayerPrefs.GetInt("EquippedItem"));
			Assert.Contains("Thumbnail (0.55, 0.85) sprite=item_6", s.Screen());
			s.Do("press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 0.5");
			Assert.Contains("Name (0, 0) text=\"Mega Magnet\"", s.Screen());
			// Moves item 6 one slot right, so its entry changes from 2:6:1 to 3:6:1.
			s.Do("press Cancel", "wait 0.3", "press Jump/Confirm", "wait 0.3", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 0.3",
				"press Horizontal 1", "wait 0.3", "press Jump/Confirm", "wait 0.3");
			Assert.Equal("1:3:2,3:6:1", PlayerPrefs.GetString("Items"));
			// Back to slot 1 and drops one there: 1:3:2 becomes 1:3:1.
			s.Do("press Horizontal -1", "wait 0.3", "press Horizontal -1", "wait 0.3", "press Jump/Confirm", "wait 0.3", "press Vertical -1", "wait 0.3",
				"press Jump/Confirm", "wait 0.3");
			Assert.Equal("1:3:1,3:6:1", PlayerPrefs.GetString("Items"));
			// After the tab switch and the pixel drag, closing the inventory must leave
			// ItemsTabSelected at 0 and no SlotsArea on screen.
			s.Do("press Cancel", "wait 0.3", "press Use/SwitchTab", "wait 0.5", "drag 479 410 579 410", "press Cancel", "wait 0.5");
			Assert.Equal(0, PlayerPrefs.GetInt("ItemsTabSelected"));
			Assert.DoesNotContain("SlotsArea", s.Screen());
			EnterRoom(s);
			s.Do("press Inventory", "wait 0.5");
			string screen = s.Screen();
			Assert.Contains("HatsTab (0.23, 0.3) sprite=HatsTab_on", screen);
			Assert.Contains("Inventory Slot(Clone) (0.03, 0.15) sprite=hat_0", screen);
			Assert.Contains("Thumbnail (-1.3, 0.85) sprite=item_6", screen);
		}
		using (Session s = Map(-0.25f, 0f, ("Items", "1:3:2")))
		{
			// Taken before the panel is used, since GameObject.Find does not return inactive
			// objects and the check below needs this one while it is deactivated.
			GUIText name = Object.FindObjectOfType<InventoryInfoPanel>().NameGUI;
			// Info closed while its text still fades in: the text fades out and goes.
			s.Do("press Inventory", "wait 0.5", "press Jump/Confirm", "wait 0.3", "press Vertical -1", "wait 0.3", "press Jump/Confirm", "wait 0.15", "press Cancel", "wait 1");
			Assert.False(name.gameObject.activeSelf);
			// Info opened again while its text still fades out: the text fades in and stays.
			s.Do("press Jump/Confirm", "wait 0.3", "press Jump/Confirm", "wait 0.6", "press Cancel", "frames 4", "press Jump/Confirm", "frames 2", "press Jump/Confirm", "wait 1");
			Assert.True(name.gameObject.activeSelf);
			// An alpha of exactly 1 means the fade-in ran to its end.
			Assert.Equal(1f, name.color.a);
		}
	}

	[Fact]
	public void J19_UseTheEquippedStopwatchFreezesTimeInGreyAndConsumesOne()
	{
		// Two of item 8 in slot 1, already equipped.
		using (Session s = Map(-0.25f, 0f, ("Items", "1:8:2"), ("EquippedItem", 8)))
		{
			EnterRoom(s);
			s.Do("wait 1.2", "press Use/SwitchTab", "wait 0.2");
			Assert.True(Camera.main.GetComponent<Grayscale>().enabled);
			Assert.True(MainSetup.FrozenTime);
			Assert.False(GameObject.Find("TorchFlame").GetComponent<Animator>().enabled);
			Assert.Equal(1, PlayerPrefs.GetInt("ZA_WARUDO"));
			// Using it takes the count from 2 to 1, and the HUD slot number switches to
			// slot_font_1.
			Assert.Equal("1:8:1", PlayerPrefs.GetString("Items"));
			Assert.Contains("Position_00 (-1.25, 0.8) sprite=slot_font_1", s.Screen());
			// The grey effect is off again within two seconds.
			s.Do("wait 2");
			Assert.False(Camera.main.GetComponent<Grayscale>().enabled);
		}
	}

	[Fact]
	public void J20_TheStrawHatEquippedOnTheMapIsWornInTheRoomAndTeleports()
	{
		// Hat 1 sits in slot 2 and is equipped from the hats tab below.
		using (Session s = Map(-0.25f, 0f, ("Hats", "1:0:0,2:1:0")))
		{
			s.Do("press Inventory", "wait 0.5", "press Use/SwitchTab", "wait 0.3", "press Horizontal 1", "wait 0.3", "press Jump/Confirm", "wait 0.3",
				"press Jump/Confirm", "wait 0.3", "press Cancel", "wait 0.3", "press Inventory", "wait 0.5");
			Assert.Equal(1, PlayerPrefs.GetInt("EquippedHat"));
			EnterRoom(s);
			s.Do("wait 0.5", "axis Horizontal 1", "wait 0.25", "axis Horizontal 0");
			Assert.Contains("Straw Hat (0.21, -0.23) sprite=hat_2_right", s.Screen());
			// Down then Up, three frames each, puts the hero at -0.21, the mirror of the 0.21 he
			// walked to.
			s.Do("axis Vertical -1", "frames 3", "axis Vertical 1", "frames 3", "axis Vertical 0", "frames 6");
			Assert.Contains("BraveLord(Clone) (-0.21, -0.4) sprite=bravelord", s.Screen());
		}
	}

	[Fact]
	public void J21_TheShopSellsForCoinsAndGemsRefusesWhenShortHalvesPricesForTheGoblinHatAndLets()
	{
		// The hero starts on the shop's map spot with 12 coins, 1 gem and hat 6 in slot 2.
		using (Session s = Map(-0.25f, 0.5f, ("Coins", 12), ("Gems", 1), ("Hats", "1:0:0,2:6:0")))
		{
			s.Do("press Jump/Confirm", "wait 3", "press Cancel", "wait 2");
			// Buying two Slimes for 5 coins: 12 becomes 7 and slot 1 gets two of item 3.
			Assert.Contains("Slime (x2) [5 COINS]", Plain(s));
			s.Do("press Jump/Confirm", "wait 0.5", "press Jump/Confirm", "wait 0.5");
			Assert.Equal(7, PlayerPrefs.GetInt("Coins"));
			Assert.Equal("1:3:2", PlayerPrefs.GetString("Items"));
			s.Do("press Horizontal 1", "wait 0.6", "press Jump/Confirm", "wait 0.5");
			// The next item shows buy_off, and confirming it leaves the coins at 7.
			Assert.Contains("BuyButton (0.3, -0.17) sprite=buy_off", s.Screen());
			s.Do("press Jump/Confirm", "wait 0.5");
			Assert.Equal(7, PlayerPrefs.GetInt("Coins"));
			s.Do("press Inventory", "wait 0.5", "press Use/SwitchTab", "wait 0.3", "press Horizontal 1", "wait 0.3", "press Jump/Confirm", "wait 0.3",
				"press Jump/Confirm", "wait 0.3", "press Cancel", "wait 0.3", "press Inventory", "wait 1");
			// With hat 6 equipped, the Mega Magnet's price reads 5 coins: 7 becomes 2 after buying
			// it.
			Assert.Contains("Mega Magnet [5 COINS]", Plain(s));
			s.Do("press Jump/Confirm", "wait 0.5");
			Assert.Equal(2, PlayerPrefs.GetInt("Coins"));
			Assert.Equal("1:3:2,2:6:1", PlayerPrefs.GetString("Items"));
			// Trading the one gem brings 50 coins: 2 becomes 52 and the gems drop to 0.
			s.Do("press Vertical -1", "wait 0.6", "press Horizontal 1", "wait 0.6", "press Jump/Confirm", "wait 0.5", "press Jump/Confirm", "wait 0.5");
			Assert.Equal(52, PlayerPrefs.GetInt("Coins"));
			Assert.Equal(0, PlayerPrefs.GetInt("Gems"));
			s.Do("press Cancel", "wait 0.5", "press Cancel", "wait 3.5");
			Assert.Contains("Come back when your purse is heavier.", Plain(s));
			s.Do("press Jump/Confirm", "wait 1", "press Jump/Confirm", "wait 2");
			Assert.Equal("World_001", s.Scene);
		}
	}

	[Fact]
	public void TheMagicShieldsFrontCopiesAreItsOwnColourDarkened()
	{
		using (Session s = Map(-0.25f, 0f, ("Items", "1:1:2"), ("EquippedItem", 1)))
		{
			EnterRoom(s);
			s.Do("wait 1.2", "press Use/SwitchTab", "wait 0.3");
			// The front copies are the Magic Shield renderers whose local z is below zero.
			SpriteRenderer[] front = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("Magic Shield") && r.transform.localPosition.z < 0f).ToArray();
			Assert.NotEmpty(front);
			// Color equality is exact, so every front copy must carry these channel values.
			Assert.All(front, r => Assert.Equal(new Color(0.5f, 0.25f, 0.625f), r.color));
		}
	}

	[Fact]
	public void J18_TheMouseDragsToASlotOpensTheDialogShowsInfoAndTheBlanketCloses()
	{
		using (Session s = Map(-0.25f, 0f, ("Items", "1:3:2,2:6:1")))
		{
			// Screen-pixel drag from slot 2 to slot 4 rewrites 2:6:1 as 4:6:1.
			s.Do("press Inventory", "wait 0.5", "drag 434 343 524 343", "wait 0.3");
			Assert.Equal("1:3:2,4:6:1", PlayerPrefs.GetString("Items"));
			s.Do("click 389 343", "wait 0.3", "click 389 343", "wait 0.3", "click 443 323", "wait 0.5");
			Assert.Contains("Name (0, 0) text=\"Slime\"", s.Screen());
			// A click at (300, 500), away from the slots, closes the inventory.
			s.Do("click 479 299", "wait 0.3", "click 300 500", "wait 0.5");
			Assert.DoesNotContain("SlotsArea", s.Screen());
		}
	}
}
