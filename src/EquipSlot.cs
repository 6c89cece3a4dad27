/*
 * Shows one equipment slot, which holds either an item (ItemType true) or a hat, with its
 * thumbnail and a two-digit count. On Start it takes the equipped id from LevelManager or from
 * PlayerPrefs, then Equip sets the sprites and GetAmount reads the count from the comma-separated
 * "Items" PlayerPrefs string. Activable item slots watch the "Use/SwitchTab" axis, fire the item's
 * effect on the player, take one unit off the saved count and disable themselves. Disable and
 * GreyOutEquipSlot switch the slot between greyscale and default shaders, and item 14 has a
 * special second-use state marked by a bonus sprite.
 */
using UnityEngine;
using System.Collections.Generic;

public class EquipSlot : EditorUpdater
{
	/// <summary>
	/// -1 means the slot is empty.
	/// </summary>
	public int ItemID = -1;
	public bool ItemType, Activable;
	public int Amount;
	public bool Disabled;
	public InventorySlot SlotPrefab;
	public SpriteRenderer Thumbnail;
	public GameObject JoypadButton;
	public Sprite[] ControlHelpSprites;
	public Sprite EmptySprite, FullSprite;
	/// <summary>
	/// Latches a press so that holding the axis fires only once.
	/// </summary>
	public bool UsePressed;
	public GameObject Position_00, Position_01;
	public Sprite[] FontSprites;
	public AudioClip explosion_sound;

	private InventoryController Inventory;
	private bool PadConnected;

	void Start ()
	{
		if (!Application.isPlaying) return;
		PadConnected = true;
		// In the room scene an activable slot starts disabled; Disable may force this anyway for
		// some rooms.
		if (Application.loadedLevelName == "Generic_Room")
			Disable(Activable);
		int the_item = -1;
		if (LevelManager.Initialized)
			the_item  = ItemType ? LevelManager.EquippedItem : LevelManager.EquippedHat;
		else {
			// With LevelManager not initialized, the saved item id is also copied into
			// LevelManager, but the saved hat id is only read.
			if (ItemType && PlayerPrefs.HasKey("EquippedItem")) 
			{
				the_item = PlayerPrefs.GetInt("EquippedItem");
				LevelManager.EquippedItem = the_item;
			}
			else if (!ItemType && PlayerPrefs.HasKey("EquippedHat")) the_item = PlayerPrefs.GetInt("EquippedHat");
		}
		Equip(the_item, !ItemType, false, false);
		Init();
		GameObject inventory = GameObject.FindWithTag("inventory");
		if (inventory != null) Inventory = inventory.GetComponent<InventoryController>();
		TrapController.RepeatMode = false;
		// Checks for a pad every 2 seconds, starting almost at once.
		if (Activable) InvokeRepeating("DetectJoypad", 0.001f, 2f);
	}

	void DetectJoypad ()
	{
		if (CheckJoypad())
		{
			// The help sprite changes only when the connection state changes; PadConnected starts
			// true, so with no pad the first poll switches to sprite 1.
			if (!PadConnected)
			{
				PadConnected = true;
				JoypadButton.GetComponent<SpriteRenderer>().sprite = ControlHelpSprites[0];
			}
		}
		else if (PadConnected)
		{
			PadConnected = false;
			JoypadButton.GetComponent<SpriteRenderer>().sprite = ControlHelpSprites[1];
		}
	}
	
	bool CheckJoypad ()
	{
		string [] names = Input.GetJoystickNames();
		// Empty names are not counted, so only a named joystick counts as connected.
		if (names.Length > 0) for (int x = 0; x < names.Length; x ++) if (!string.IsNullOrEmpty(names[x])) return true;
		return false;
	}
	
	public override void Init ()
	{
		// The button is shown only outside shop and intro rooms, on an activable slot that holds
		// an item; a slot with no button stops being activable.
		if (JoypadButton != null) JoypadButton.SetActive(LevelManager.CurrentRoomType != RoomTypes.Shop && LevelManager.CurrentRoomType != RoomTypes.Intro && Activable && ItemID != -1);
		else Activable = false;
	}
	
	void OnMouseDown () 
	{
		Inventory.OpenTab(!ItemType ? Inventory.HatsTab : Inventory.ItemsTab);
		if (!Inventory.Opened) Inventory.Open();
	}

	public void Equip (int item_id, bool is_hat)
	{
		Equip(item_id, is_hat, true, false);
	}

	/// <summary>
	/// Sets the id and thumbnail. Hat sprites are indexed by the id, but the hat controller gets
	/// the id plus one, and 0 for no hat. The count is refreshed at the end.
	/// </summary>
	public void Equip (int item_id, bool is_hat, bool animate, bool manual = false)
	{
		ItemID = item_id;
		if (item_id >= 0)
		{
			if (TrapController.RepeatMode && ItemType) 
			{
				Disable(ItemID != 14);
				if (ItemID == 14) EnableAmountSprites(false);
			}
			// Item 14 shows the bonus sprite while repeat mode is on, and is always greyed out in
			// boss rooms.
			if (ItemID == 14 && ItemType) // Universal Remote Switch
			{
				Thumbnail.sprite = TrapController.RepeatMode ? SlotPrefab.BonusSprites[1] : SlotPrefab.ItemSprites[14];
				if (LevelManager.CurrentRoomType == RoomTypes.Boss) GreyOutEquipSlot(true);
			}
			else
			{
				Sprite[] the_sprite = !is_hat ? SlotPrefab.ItemSprites : SlotPrefab.HatSprites;
				Thumbnail.sprite = the_sprite[item_id];
				if (!Disabled && ItemType) GreyOutEquipSlot(false);
			}
			if (animate) Thumbnail.gameObject.GetComponent<Animator>().Play("single pulse");
			GetComponent<SpriteRenderer>().sprite = item_id != -1 ? FullSprite : EmptySprite;
			if (!is_hat)
			{
				// Counts are shown when repeat mode is off, or when an item slot holds anything
				// but item 14.
				if (
					!TrapController.RepeatMode || 
					ItemID != 14 && ItemType
				) EnableAmountSprites(true);
			}
			else HatEquip(item_id + 1, manual);
		}
		else
		{
			Thumbnail.sprite = null;
			GetComponent<SpriteRenderer>().sprite = EmptySprite;
			if (!is_hat) EnableAmountSprites(false);
			else HatEquip(0, manual);
		}
		GetAmount();
	}

	public void HatEquip (int item_id, bool manual = false)
	{
		// Hat visuals change only outside World scenes, and only when an object tagged "hat" has a
		// HatController.
		if (!Application.loadedLevelName.Contains("World"))
		{
			GameObject Hats = GameObject.FindWithTag("hat");
			if (Hats != null && Hats.GetComponent<HatController>() != null) Hats.GetComponent<HatController>().SetHat(item_id, manual);
		}
	}

	public void Disable (bool disable)
	{
		// Passage rooms, and room "1_1" at rank "B", always disable the slot whatever is asked.
		if (LevelManager.CurrentRoomType == RoomTypes.Passage || LevelManager.CurrentRoomID == "1_1" && LevelManager.CurrentRoomSelectedRank == "B") disable = true;
		if (disable)
		{
			Disabled = true;
			if (Activable && LevelManager.CurrentRoomType != RoomTypes.Intro) GreyOutEquipSlot(true);
			if (ItemID == 14) Thumbnail.sprite = SlotPrefab.ItemSprites[14];
		}
		else if (Amount > 0)
		{
			Disabled = false;
			if (Activable)
			{
				if (ItemID == 14 && LevelManager.CurrentRoomType == RoomTypes.Boss) GreyOutEquipSlot(true);
				else GreyOutEquipSlot(false);
			}
			if (ItemID == 14) EnableAmountSprites(true);
		}
		if (ItemID == 14 && !disable && Amount <= 0) EnableAmountSprites(true);
	}

	/// <summary>
	/// Re-enables item 14 with the bonus sprite and hides its count; Update checks that sprite to
	/// skip consumption on this use.
	/// </summary>
	public void EnableRemoteSecondUse ()
	{
		if (ItemID != 14) return;
		Disabled = false;
		GreyOutEquipSlot(false);
		Thumbnail.sprite = SlotPrefab.BonusSprites[1];
		EnableAmountSprites(false);
	}

	void EnableAmountSprites (bool enable)
	{
		Position_00.GetComponent<SpriteRenderer>().enabled = enable;
		Position_01.GetComponent<SpriteRenderer>().enabled = enable;
	}

	void GreyOutEquipSlot(bool greyout)
	{
		JoypadButton.GetComponent<SpriteRenderer>().material.shader = Shader.Find(greyout ? "Custom/Greyscale" : "Sprites/Default");
		Thumbnail.GetComponent<SpriteRenderer>().material.shader = Shader.Find(greyout ? "Custom/Greyscale" : "Sprites/Default");
		Position_00.GetComponent<SpriteRenderer>().material.shader = Shader.Find(greyout ? "Custom/Greyscale" : "Sprites/Default");
		Position_01.GetComponent<SpriteRenderer>().material.shader = Shader.Find(greyout ? "Custom/Greyscale" : "Sprites/Default");
	}
	
	void Update ()
	{
		if (!Application.isPlaying) return;
		// Input is ignored while traps are paused, the overlay is active or a pausing dialogue
		// runs; item 14 cannot be used in boss rooms.
		if (!(MainSetup.PauseTraps || LevelManager.SteamOverlayActivated))
		{
			if (!(DialogueController.Running && !DialogueController.NoPause))
			{
				if (Activable && ItemID >= 0)
				{
					if (ItemID == 14 && LevelManager.CurrentRoomType == RoomTypes.Boss) return;
					float PressUse = Input.GetAxis("Use/SwitchTab");
					// Fires on the first frame the axis is non-zero. The latch is set even when
					// the slot is disabled or the inventory is open, so holding the input never
					// fires later; it clears when the axis returns to 0.
					if (PressUse != 0 && !UsePressed)
					{
						if (!Disabled && !Inventory.Opened)
						{
							GameObject Player = GameObject.FindWithTag("Player");
							if (Player != null)
							{
								BraveLordController chibi = Player.GetComponent<BraveLordController>();
								// Items work only while the player is alive and visible.
								if (!chibi.Dying && chibi.GetComponent<Renderer>().enabled)
								{
									switch (ItemID)
									{
										case 0:
											MainSetup.CameraShake(0.15f, 0.0012f, true);
											LevelManager.PlaySoundAt(explosion_sound, transform.position);
											chibi.OnItemEffectEnded(1.3f);
											break;
										case 1:
											chibi.WizardHatPower();
											chibi.ItemEffects.MagicShield_Enabled = true;
											break;
										case 2:
											chibi.WizardHatPower();
											chibi.ItemEffects.PauseAreaKill();
											chibi.ItemEffects.ProjectEast_Enabled = true;
											break;
										case 3:
											chibi.ItemEffects.SlimeSplash();
											break;
										case 6:
											chibi.ThrowMagnet();
											break;
										case 7:
											chibi.ActivateHealthBar();
											break;
										case 8:
											chibi.WizardHatPower();
											chibi.FreezeTime();
											break;
										case 9:
											chibi.ItemEffects.HerbicideEffect();
											break;
										case 10:
											chibi.ItemEffects.WaterSplash();
											break;
										case 11:
											chibi.WizardHatPower();
											Instantiate(Resources.Load("Prefabs/Ninghio") as GameObject, new Vector3(chibi.transform.position.x, chibi.transform.position.y + 0.19f, 0), Quaternion.identity);
											break;
										case 12:
											chibi.WizardHatPower();
											chibi.ItemEffects.PowerDrinkEffect();
											break;
										case 13:
											chibi.WizardHatPower();
											chibi.ItemEffects.SwiftDrinkEffect();
											break;
										case 14:
											chibi.ItemEffects.UniversalRemoteSwitch();
											break;
									}
									// One unit is used unless item 14 is showing its second-use
									// sprite; either way the slot is disabled afterwards.
									if (!(Thumbnail.sprite == SlotPrefab.BonusSprites[1] && ItemID == 14)) ConsumeEquippedItem();
									Disable(true);
								}
							}
						}
						UsePressed = true;
					}
					else if (PressUse == 0 && UsePressed) UsePressed = false;
				}
			}
		}
	}

	void RefreshAmount ()
	{
		// Clamped to 0–99 because only two digits are drawn.
		if (Amount > 99) Amount = 99;
		if (Amount < 0) Amount = 0;
		if (Amount == 0)
		{
			if (Activable) Disable(true);
			else 
			{
				Thumbnail.sprite = null;
				GetComponent<SpriteRenderer>().sprite = EmptySprite;
				EnableAmountSprites(false);
			}
		}
		// Division by the float power gives digits: for 57, 57 % 10 gives 7 and 5.7 % 10 floors to
		// 5.
		Position_00.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor(Amount / Mathf.Pow(10, 0) % 10)];
		Position_01.GetComponent<SpriteRenderer>().sprite = FontSprites[(int)Mathf.Floor(Amount / Mathf.Pow(10, 1) % 10)];
	}

	public void GetAmount ()
	{
		if (!ItemType) return;
		// Entries are "type:id:amount", and the last entry that matches wins; without a match
		// Amount keeps its old value. A non-activable slot with zero items is unequipped and saved
		// as -1.
		string Items = PlayerPrefs.GetString("Items");
		if (Items.Length > 0) 
		{
			string[] item_split = Items.Split(","[0]);
			foreach (string i in item_split)
			{
				string[] attrib = i.Split(":"[0]);
				string id = attrib[1], amount = attrib[2];
				if (int.Parse(id) == ItemID) Amount = int.Parse(amount);
			}
		}
		if (!Activable && Amount == 0)
		{
			LevelManager.EquippedItem = -1;
			PlayerPrefs.SetInt("EquippedItem", -1);
		}
		RefreshAmount();
	}

	/// <summary>
	/// Takes one from the matching entry and rebuilds the list without entries at zero or below,
	/// calling Disable for each one dropped; for example, "0:3:1,0:5:2" with ItemID 3 saves
	/// "0:5:2". The inventory is told only when the list was not empty.
	/// </summary>
	void ConsumeEquippedItem ()
	{
		string Items = PlayerPrefs.GetString("Items");
		List<string> items_list = new List<string>();
		if (Items.Length > 0)
		{
			string[] item_split = Items.Split(","[0]);
			foreach (string i in item_split)
			{
				string[] attrib = i.Split(":"[0]);
				string type = attrib[0], id = attrib[1], amount = attrib[2];
				if (int.Parse(id) == ItemID)
				{
					amount = (int.Parse(amount) - 1).ToString();
					Amount = int.Parse(amount);
					RefreshAmount();
				}
				if (int.Parse(amount) > 0) items_list.Add(type + ":" + id + ":" + amount);
				else Disable(true);
			}
			PlayerPrefs.SetString("Items", string.Join(",", items_list.ToArray()));
			Inventory.OnEquipSlotConsumption();
		}
	}
}
