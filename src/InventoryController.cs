/*
 * Runs the backpack inventory. Each frame Update reads input axes, turns them into single presses
 * with the *Pressed flags, and routes them to the slot cursor, the InventoryDialog, the InfoPanel
 * or the open and close animation. Items and hats are two lists of InventorySlot objects numbered
 * 1 to SlotsX*3, and every buy, consume or move writes both lists to PlayerPrefs through Save.
 * Start must run first: it reads the sprite counts, finds the equip slot and the backpack icon,
 * loads the saved slots and shows the saved tab. A move has two steps: MoveRoutine_Start begins it
 * from the dialog, and DoMove finishes it on the next confirm.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InventoryController : MonoBehaviour
{
	// Const.
	public int SlotsX = 5;

	// Inspector vars.
	public bool DisableDropButton;
	/// <summary>
	/// True from Open until OnClose runs. During the close animation Closing is also true, and most
	/// handlers need Opened &amp;&amp; !Closing.
	/// </summary>
	public bool Opened;
	public bool Closing;
	/// <summary>
	/// The 1-based slot under the selection marker, from 1 to SlotsX*3; with SlotsX 5, slot 7 is
	/// the second column of the second row.
	/// </summary>
	public int CurrentSlot;
	public KeyCode FillInventoryButton;
	public Transform Pack;
	public InventoryTab ItemsTab;
	public InventoryTab HatsTab;
	public InventoryDialog Dialog;
	public InventoryInfoPanel InfoPanel;
	public InventorySlotsArea SlotsArea;
	public GameObject SelectionMarker;

	/// <summary>
	/// The marker's local x at slot 1, captured in Start; the dialog also offsets from it to place
	/// itself beside the selected slot.
	/// </summary>
	[HideInInspector]
	public float MarkerStartingX;

	public AudioClip backpack_sound;

	// Vars.
	private EquipSlot EquippedItemSlot;
	/// <summary>
	/// Stays null when no object has the tag, so each pulse is guarded.
	/// </summary>
	private GameObject BackpackIcon;
	public Transform SlotPrefab;
	public bool ItemsTabSelected;
	/// <summary>
	/// The slots of each tab. An InventorySlot's Num is its grid position, and ids repeat across
	/// the two lists, so every lookup picks a list by is_hat.
	/// </summary>
	public List<InventorySlot> Items;
	public List<InventorySlot> Hats;
	/// <summary>
	/// True between MoveRoutine_Start and MoveRoutine_Stop; while it is set, confirm finishes a
	/// move instead of opening the dialog.
	/// </summary>
	public bool BeginMove;
	public InventorySlot SlotToMove;
	/// <summary>
	/// Countdown in timer ticks before a held direction repeats; HoldInputTimer lowers it every
	/// 0.05 s, so HoldDelay 4 gives about 0.2 s between steps.
	/// </summary>
	public int HoldHorizontalInput;
	public int HoldVerticalInput;
	private int HoldDelay = 4;
	/// <summary>
	/// Each flag is set on the frame its axis becomes nonzero and cleared when the axis returns to
	/// zero, so a held button fires its action once.
	/// </summary>
	public bool JumpPressed;
	public bool CancelPressed;
	public bool InventoryPressed;
	public bool UsePressed;
	public bool ExitPressed;
	/// <summary>
	/// Set in Start to the prefab's ItemSprites length minus one; integer Random.Range excludes its
	/// upper bound, so the dev key draws ids from 0 to TotalItems-1.
	/// </summary>
	public int TotalItems;
	public int TotalHats;

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void HoldInputTimer()
	{
		// Only a positive value is counted down; Update sets it straight to 0 when the axis is
		// released.
		if (HoldHorizontalInput > 0)
		{
			HoldHorizontalInput--;
			if (HoldHorizontalInput < 0)
				HoldHorizontalInput = 0;
		}

		if (HoldVerticalInput > 0)
		{
			HoldVerticalInput--;
			if (HoldVerticalInput < 0)
				HoldVerticalInput = 0;
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void Update()
	{
		// While a system menu or tip is open or animating, all input is ignored, including
		// releases, so the pressed flags keep their last state until the menu closes.
		if (MainSetup.AnySystemMenuOpened || MainSetup.TipsOpened || MainSetup.AnySystemMenuAnimating)
			return;

		// If steam overlay is activated, shut the inventory.
		if (LevelManager.SteamOverlayActivated)
		{
			// ForceClose starts the close animation at once, without CoClose's wait or its closing
			// of the info panel and dialog one step at a time.
			if (Opened && !Closing)
				ForceClose();

			// Returns even when the backpack is already closed, so no input is handled while the
			// overlay is up.
			return;
		}

		// Dev mode, gain 5 items + 1 hat.
		if (LevelManager.DevMode && Input.GetKeyUp(FillInventoryButton))
		{
			// Each call adds 10 of a random item; drawing the same id twice stacks it to 20 in one
			// slot.
			BuyItem(UnityEngine.Random.Range(0, TotalItems), 10);
			BuyItem(UnityEngine.Random.Range(0, TotalItems), 10);
			BuyItem(UnityEngine.Random.Range(0, TotalItems), 10);
			BuyItem(UnityEngine.Random.Range(0, TotalItems), 10);
			BuyItem(UnityEngine.Random.Range(0, TotalItems), 10);
			// BuyHat on a hat already owned only saves again, since hats don't stack.
			BuyHat(UnityEngine.Random.Range(0, TotalHats));
		}

		// Move slot cursor.
		float horizontal_input = Input.GetAxis("Horizontal");
		// A deflection past 0.5 moves the cursor one step and arms HoldHorizontalInput, so a held
		// stick repeats each time the timer reaches zero.
		if (Mathf.Abs(horizontal_input) > 0.5f && HoldHorizontalInput == 0)
		{
			// An open info panel or a dragged slot swallows the press, but the delay below is
			// still armed.
			if ((InfoPanel.Opened)||(SlotToMove != null && SlotToMove.Dragged)){}
			else if (Opened && !Closing && !Dialog.Opened)
			{
				if (horizontal_input > 0f)
					SelectNext(true);
				else
					SelectPrev(true);
			}
			HoldHorizontalInput = HoldDelay;
		}
		else if (horizontal_input == 0f)
			HoldHorizontalInput = 0;

		// Choose dialog options.
		float vertical_input = Input.GetAxis("Vertical");
		// Up (positive) moves the dialog arrow or the cursor to the previous row, and down moves
		// to the next.
		if (Mathf.Abs(vertical_input) > 0.5f && HoldVerticalInput == 0)
		{
			if ((InfoPanel.Opened)||(SlotToMove != null && SlotToMove.Dragged)){}
			else if (Dialog.Opened)
			{
				if (vertical_input > 0f)
					Dialog.SelectPrev();
				else
					Dialog.SelectNext();
			}
			else if (Opened && !Closing)
			{
				if (vertical_input > 0f)
					SelectPrev(false);
				else
					SelectNext(false);
			}
			HoldVerticalInput = HoldDelay;
		}
		else if (vertical_input == 0f)
			HoldVerticalInput = 0;

		// Dialog handler.
		float jump_input = Input.GetAxis("Jump/Confirm");
		// Confirm runs one action per press, in this order of priority: close the info panel,
		// finish a pending move, open the dialog on a filled slot, or run the selected dialog
		// option. On an empty slot with no move pending nothing happens.
		if (jump_input != 0f && !JumpPressed && Opened)
		{
			if (Opened && !Closing)
			{
				if (InfoPanel.Opened)
					InfoPanel.Close();
				else if (BeginMove)
					DoMove();
				else if (!CurrentSlotIsEmpty() && !Dialog.Opened)
					Dialog.Open(CurrentSlot);
				else if (Dialog.Opened)
					Dialog.Exec();
			}
			JumpPressed = true;
		}
		else if (jump_input == 0f && JumpPressed)
			JumpPressed = false;

		// Dialog cancel handler.
		float cancel_input = Input.GetAxis("Cancel");
		// Cancel closes the innermost open layer: the info panel, then the dialog, then the
		// backpack itself.
		if (cancel_input != 0f && !CancelPressed)
		{
			if (Opened && !Closing)
			{
				if (InfoPanel.Opened)
					InfoPanel.Close();
				else if (Dialog.Opened)
					Dialog.Close();
				else
					Close();
			}
			CancelPressed = true;
		}
		else if (cancel_input == 0f && CancelPressed)
			CancelPressed = false;

		// Open/close inventory handler.
		float inventory_input = Input.GetAxis("Inventory");
		// The toggle is blocked while the curse message shows. It also works during the close
		// animation: Opened is still true, so Close is called again.
		if (inventory_input != 0f && !InventoryPressed && !CurseController.CursedMessageVisible)
		{
			if (!Opened)
				Open();
			else
				Close();

			InventoryPressed = true;
		}
		else if (inventory_input == 0f && InventoryPressed)
			InventoryPressed = false;

		// Switch tab handler. Can only switch tab on idle.
		float use_input = Input.GetAxis("Use/SwitchTab");
		// SwitchTab runs as a coroutine, so open panels close with a pause before the tab changes.
		if (use_input != 0f && !UsePressed)
		{
			if (Opened && !Closing)
				SwitchTab();
			UsePressed = true;
		}
		else if (use_input == 0f && UsePressed)
			UsePressed = false;

		// Exit pausing action.
		if (Opened)
		{
			// Exit is read only while the backpack is open; otherwise these flags are left as they
			// are.
			float exit_input = Input.GetAxis("Exit");
			if (exit_input != 0f && !ExitPressed)
			{
				// Close all windows.
				if (Opened && !Closing)
				{
					if (InfoPanel.Opened)
						InfoPanel.Close();
					else if (Dialog.Opened)
						Dialog.Close();
					else
						Close();
				}

				// Set all pause buttons to pressed.
				ExitPressed = true;
				// The press is copied into the MainSetup and OverWorld_MainSetup flags, and all
				// three are cleared together on release.
				MainSetup.ExitPressed = true;
				OverWorld_MainSetup.ExitPressed = true;
			}
			else if (exit_input == 0f && ExitPressed)
			{
				// Set all pause buttons to not pressed.
				ExitPressed = false;
				MainSetup.ExitPressed = false;
				OverWorld_MainSetup.ExitPressed = false;
			}
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void Start()
	{
		// Total Items.
		TotalItems = SlotPrefab.GetComponent<InventorySlot>().ItemSprites.Length - 1;
		TotalHats = SlotPrefab.GetComponent<InventorySlot>().HatSprites.Length - 1;

		// Start with the selector at the first item.
		CurrentSlot = 1;
		// Captured before any UpdateMarkerPosition call, because that method offsets from this
		// value.
		MarkerStartingX = SelectionMarker.transform.localPosition.x;
		BeginMove = false;

		// Initial position. Comes from root object.
		transform.position = Vector3.zero;

		// Fix blanket size.
		GameObject blanket = transform.Find("Blanket").gameObject;
		// Scales the blanket to the screen size plus 10 pixels. With a screen 1920 pixels wide,
		// UnitsPerPixel 0.01 and a sprite 1 unit wide, the x scale is 1930*0.01/1 = 19.3.
		Sprite blanket_sprite = blanket.GetComponent<SpriteRenderer> ().sprite;
		blanket.transform.localScale = new Vector3 (
			((Screen.width + 10) * CamerasInit.UnitsPerPixel) / blanket_sprite.bounds.size.x,
			((Screen.height + 10) * CamerasInit.UnitsPerPixel) / blanket_sprite.bounds.size.y,
			blanket.transform.localScale.z);

		// Get Equip Slot.
		EquippedItemSlot = GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>();

		// Get backpack icon.
		BackpackIcon = GameObject.FindWithTag("backpack_icon");

		// Now load the contents of the inventory. You need to load them BEFORE checking for slot existance.
		LoadSave();

		// Give a default wooden cap. If there's no slot with the hard hat, give it.
		if (FindSlotByID(0, true) == null)
			BuyHat(0);

		// Check previous selected tab on the save. Setup which tab must show.
		if (!PlayerPrefs.HasKey("ItemsTabSelected"))
			PlayerPrefs.SetInt("ItemsTabSelected", 1);
		// The first run stores 1, so the items tab shows by default. OpenTab then hides the other
		// tab's slots, and since the backpack is closed, UpdateTab plays no sound.
		ItemsTabSelected = (PlayerPrefs.GetInt("ItemsTabSelected") == 1) ? true : false;
		OpenTab(ItemsTabSelected ? ItemsTab : HatsTab);

		// Hold input timer.
		InvokeRepeating("HoldInputTimer", 0.01f, 0.05f);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public InventorySlot FindSlotByNum(int index, bool is_hat)
	{
		// Linear search of the chosen list by grid position. Callers use the null it returns as
		// the test for an empty slot.
		List<InventorySlot> WorkingList = (is_hat) ? Hats : Items;

		foreach (InventorySlot Slot in WorkingList)
			if (Slot.Num == index)
				return Slot;

		return null;
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public Transform FindSlotByID(int item_id, bool is_hat)
	{
		// Returns the slot's Transform rather than the component, so callers fetch InventorySlot
		// again with GetComponent.
		List<InventorySlot> WorkingList = (is_hat) ? Hats : Items;

		foreach (InventorySlot Slot in WorkingList)
			if (Slot.ItemID == item_id)
				return Slot.transform;

		return null;
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public int SlotAmountByID(int item_id, bool is_hat)
	{
		// Found Slot?
		Transform Slot = this.FindSlotByID(item_id, is_hat);
		// A missing slot counts as 0, so callers need no null check.
		if (Slot != null)
		{
			InventorySlot script = Slot.GetComponent<InventorySlot>();
			return script.Amount;
		}

		// If not, amount is 0.
		return 0;
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private int FindEmptySlot(bool is_hat)
	{
		// Scans grid positions 1 to 15 (with SlotsX 5) and returns the lowest free one; 0 means
		// every position is taken.
		for (int i = 1; i <= (SlotsX * 3); i++)
			if (FindSlotByNum(i, is_hat) == null)
				return i;

		// No empty slots each row * 3.
		return 0;
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private bool CurrentSlotIsEmpty()
	{
		// !ItemsTabSelected serves as the is_hat flag, mapping the visible tab to its list.
		return (FindSlotByNum(CurrentSlot, !ItemsTabSelected) == null);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public int CurrentSlotItemID()
	{
		// The current slot must be filled, because the slot FindSlotByNum returns is dereferenced
		// directly.
		return FindSlotByNum(CurrentSlot, !ItemsTabSelected).ItemID;
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void BuyHat(int item_id)
	{
		BuyItem(item_id, true);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void BuyItem(int item_id, int amount=1)
	{
		BuyItem(item_id, false, amount);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void BuyItem(int item_id, bool is_hat, int amount=1)
	{
		// Here you need to check for hats.
		List<InventorySlot> WorkingList = (is_hat) ? Hats : Items;

		// Found this Item slot in currently listed slots?
		Transform Slot = this.FindSlotByID(item_id, is_hat);
		// A new id takes the lowest free grid position. The last argument hides the slot when it
		// belongs to the tab that is not showing; for example, buying a hat while the items tab
		// shows passes true.
		if (Slot == null)
		{
			// No items/hats of this type, generate a new slot.
			Slot = SlotPrefab.GetComponent<InventorySlot>().GenerateNew(
				item_id, this.FindEmptySlot(is_hat), amount, Pack, is_hat,
				((ItemsTabSelected && is_hat) || ((!ItemsTabSelected && !is_hat))));

			// GenerateNew can return null because FindEmptySlot fails.
			if (Slot != null)
			{
				WorkingList.Add(Slot.GetComponent<InventorySlot>());

				// Backpack pulse animation.
				if (BackpackIcon != null)
					BackpackIcon.GetComponent<Animator>().Play("pulse");
			}
		}
		else
		{
			// An owned hat is left unchanged, but the save below still runs.
			if (!is_hat)
			{
				// Items can stack.
				InventorySlot script = Slot.GetComponent<InventorySlot>();
				// Stacks onto the existing slot: owning 3 and buying 10 gives 13.
				script.AddAmount(amount);

				// Backpack pulse animation.
				if (BackpackIcon != null)
					BackpackIcon.GetComponent<Animator>().Play("pulse");
			}
		}

		// Save Contents.
		Save();
		// Refreshes the equip slot's shown amount. EquippedItemSlot must already be set, which is
		// why Start looks it up before buying the default hat.
		EquippedItemSlot.GetAmount();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void ConsumeObjectOnCurrentSlot()
	{
		// Can only consume items!
		InventorySlot Slot = this.FindSlotByNum(CurrentSlot, !ItemsTabSelected);

		// Consume Item.
		this.ConsumeItem(Slot.GetComponent<InventorySlot>().ItemID);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void OnEquipSlotConsumption()
	{
		// Found this Item slot in currently listed slots?
		Transform Slot = this.FindSlotByID(EquippedItemSlot.ItemID, false);
		// The equipped id needs a slot here. At an amount of 1 or less the slot is removed and
		// destroyed; otherwise its amount drops by one.
		int amount = Slot.GetComponent<InventorySlot>().Amount;

		// Last one?
		if (amount <= 1)
		{
			Items.Remove(Slot.GetComponent<InventorySlot>());
			Destroy(Slot.gameObject);
		}
		else
		{
			// Just minus 1!
			InventorySlot script = Slot.GetComponent<InventorySlot>();
			script.AddAmount(-1);
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void ConsumeItem(int item_id)
	{
		// Found this Item slot in currently listed slots?
		Transform Slot = this.FindSlotByID(item_id, false);
		// An id with no slot does nothing, not even a save.
		if (Slot != null)
		{
			// Last one?
			int amount = Slot.GetComponent<InventorySlot>().Amount;
			// With 3 of an item the slot drops to 2; with 1 the slot is removed.
			if (amount <= 1)
			{
				Items.Remove(Slot.GetComponent<InventorySlot>());
				// Unity's Destroy takes effect at the end of the frame, so the component is still
				// readable in the check below.
				Destroy(Slot.gameObject);

				// Was there an equipped item here?
				if (Slot.GetComponent<InventorySlot>().ItemID == LevelManager.EquippedItem)
				{
					// The equip slot, LevelManager and the stored EquippedItem are all cleared to
					// -1 together, so the three agree.
					EquippedItemSlot.Equip(-1, false);
					LevelManager.EquippedItem = -1;
					PlayerPrefs.SetInt("EquippedItem", -1);
				}

				// Close dialog if it is open.
				if (Dialog.Opened)
					Dialog.Close();
			}
			else
			{
				// Just minus 1!
				InventorySlot script = Slot.GetComponent<InventorySlot>();
				script.AddAmount(-1);
			}

			// Save Contents.
			Save();
			EquippedItemSlot.GetAmount();
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void Save()
	{
		// Both lists are written out in full each time, so the stored keys hold the complete
		// current state.
		SaveContents("Items", Items);
		SaveContents("Hats", Hats);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void LoadSave()
	{
		// Items load visible and hats hidden; Start's OpenTab then sets the real visibility for
		// each tab.
		LoadContents("Items", Items, false, false);
		LoadContents("Hats", Hats, true, true);	// Stop hats to show on the items tab!
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void ClearSave()
	{
		PlayerPrefs.DeleteKey("Items");
		PlayerPrefs.DeleteKey("Hats");
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void SaveContents(string PrefName, List<InventorySlot> SelectedList)
	{
		List<string> Packet = new List<string>();

		foreach (InventorySlot Slot in SelectedList)
		{
			InventorySlot script = Slot.GetComponent<InventorySlot>();
			// Each slot becomes Num:ItemID:Amount, and the entries are joined with commas. For
			// example, slot 3 holding 2 of id 7 and slot 1 holding 1 of id 4 give 3:7:2,1:4:1.
			Packet.Add(script.Num + ":" + script.ItemID + ":" + script.Amount);
		}

		PlayerPrefs.SetString(PrefName, String.Join(",", Packet.ToArray()));
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void LoadContents(string PrefName, List<InventorySlot> SelectedList, bool is_hat, bool hidden)
	{
		// A missing or empty entry loads no slots.
		string Pref = PlayerPrefs.GetString(PrefName);
		if (Pref.Length > 0)
		{
			string[] SplitCode = Pref.Split(new[]{ ',' });
			foreach (string ItemCode in SplitCode)
			{
				// Fields are read back in saved order: index 1 is the id, 0 the grid position and
				// 2 the amount. int.Parse throws on a field that is not a number.
				string[] SplitData = ItemCode.Split(new[]{ ':' });
				Transform Slot = SlotPrefab.GetComponent<InventorySlot>().GenerateNew(
					int.Parse(SplitData[1]), int.Parse(SplitData[0]), int.Parse(SplitData[2]),
					Pack, is_hat, hidden);

				// Add it to the list!
				SelectedList.Add(Slot.GetComponent<InventorySlot>());
			}
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void UpdateMarkerPosition()
	{
		// Marker Position.
		float MarkerX = (MarkerStartingX + (0.15f * ((CurrentSlot - 1) % SlotsX)));
		// Integer division picks the row and % the column. For slot 7 with SlotsX 5 that is column
		// 1, row 1, so x = start + 0.15 and y = 0.145 - 0.15 = -0.005.
		float MarkerY = (0.145f - (0.15f * ((CurrentSlot - 1) / SlotsX)));
		SelectionMarker.transform.localPosition = new Vector3(
			MarkerX, MarkerY, SelectionMarker.transform.localPosition.z);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void SelectNext(bool horizontal)
	{
		if (horizontal)
		{
			// Horizontal steps wrap within the row: slot 5 (5 % 5 == 0) goes to 5 - 4 = 1 instead
			// of 6.
			if ((CurrentSlot % SlotsX) != 0)
				CurrentSlot++;
			else
				CurrentSlot -= (SlotsX - 1);
		}
		else
		{
			// Vertical steps wrap across the three rows: slot 12 is past 10, so it goes to 12 - 10
			// = 2.
			if (CurrentSlot <= (SlotsX * 2))
				CurrentSlot += SlotsX;
			else
				CurrentSlot -= (SlotsX * 2);
		}

		// Marker.
		UpdateMarkerPosition();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void SelectPrev(bool horizontal)
	{
		if (horizontal)
		{
			// Slot 6 starts a row ((6-1) % 5 == 0), so it wraps to 6 + 4 = 10.
			if (((CurrentSlot - 1) % SlotsX) != 0)
				CurrentSlot--;
			else
				CurrentSlot += (SlotsX - 1);
		}
		else
		{
			// Slot 3 on the top row wraps to 3 + 10 = 13 on the bottom row.
			if (CurrentSlot > SlotsX)
				CurrentSlot -= SlotsX;
			else
				CurrentSlot += (SlotsX * 2);
		}

		// Marker.
		UpdateMarkerPosition();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void SwitchTab()
	{
		// A coroutine is used so that CoSwitchTab can wait for panels to finish closing.
		StartCoroutine(CoSwitchTab());
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	IEnumerator CoSwitchTab()
	{
		// If item is being moved, don't switch the tab!
		if (SlotToMove != null && SlotToMove.Dragged)
			yield break;
		
		// If we are switching, we need to close the info first.
		if (InfoPanel.Opened)
		{
			// OpenTab returns early while the info panel or the dialog is open, so each one is
			// closed and given 0.15 s before the switch.
			InfoPanel.Close();
			yield return new WaitForSeconds(0.15f);
		}

		// If we are switching, we need to close the dialog first.
		if (Dialog.Opened)
		{
			Dialog.Close();
			yield return new WaitForSeconds(0.15f);
		}

		// Especial case for not too much steps, reverse to open tab.
		OpenTab(ItemsTabSelected ? HatsTab : ItemsTab);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void OpenTab(InventoryTab tab)
	{
		// Called directly while a panel is open, this only closes that panel, and the tab stays as
		// it was.
		if (InfoPanel.Opened)
		{
			InfoPanel.Close();
			return;
		}

		if (Dialog.Opened)
		{
			Dialog.Close();
			return;
		}

		// Update tab data.
		if (tab == ItemsTab)
		{
			ItemsTabSelected = true;
			ItemsTab.On();
			HatsTab.Off();

			// Set visible tab every time is changed!
			PlayerPrefs.SetInt("ItemsTabSelected", 1);
		}
		else if (tab == HatsTab)
		{
			ItemsTabSelected = false;
			ItemsTab.Off();
			HatsTab.On();

			// Set visible tab every time is changed!
			PlayerPrefs.SetInt("ItemsTabSelected", 0);
		}
		// Slot visibility is refreshed from the current flag, even if the tab argument matched
		// neither tab.
		UpdateTab();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void UpdateTab()
	{
		// Clip here!
		if (Opened)
			LevelManager.PlaySoundAt(backpack_sound, transform.position, 1.2f);

		// Items.
		foreach (InventorySlot Slot in Items)
			Slot.gameObject.SetActive(ItemsTabSelected);

		// Hats.
		foreach (InventorySlot Slot in Hats)
			Slot.gameObject.SetActive(!ItemsTabSelected);
		
		// Stop the move routine if opening a new tab!
		MoveRoutine_Stop();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void Open()
	{
		// Don't open during pausing dialogues or in some scenes.
		if((DialogueController.Running && !DialogueController.NoPause && !DialogueController.ShopTextRunning) ||
			LevelManager.SceneNameContains("Palace_Lab") || LevelManager.SceneNameContains("Intro"))
			return;

		// Reached only when no pausing dialogue (shop text excepted) runs and the scene is not one
		// of the named ones. Clearing Closing lets a reopen during the close animation take
		// effect.
		Opened = true;
		Closing = false;
		GetComponent<Animator>().Play("open");
		LevelManager.PlaySoundAt(backpack_sound, transform.position);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void ForceClose()
	{
		// Sets Closing, but Opened stays true until OnClose runs.
		GetComponent<Animator>().Play("close");
		LevelManager.PlaySoundAt(backpack_sound, transform.position, 0.9f);
		Closing = true;
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void Close()
	{
		StartCoroutine (CoClose());
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	IEnumerator CoClose()
	{
		// If we are in move routine, stop it.
		if (BeginMove)
		{
			// During a move, a close request only ends the move, and the backpack stays open.
			MoveRoutine_Stop();
		}
		else
		{
			// Wait until the backpack is open.
			Animator anim = GetComponent<Animator>();
			// Polls every 0.15 s while the open animation state plays, so the close animation is
			// not started over it.
			while (anim.GetCurrentAnimatorStateInfo(0).IsName("open"))
				yield return new WaitForSeconds(0.15f);

			// Close info first.
			if (InfoPanel.Opened)
			{
				InfoPanel.Close();
				// Closing the info panel or the dialog ends this request; another close is needed
				// for the backpack.
				yield break;
			}

			// Close dialog first.
			if (Dialog.Opened)
			{
				Dialog.Close();
				yield break;
			}

			// Now close the inventory.
			GetComponent<Animator>().Play("close");
			LevelManager.PlaySoundAt(backpack_sound, transform.position, 0.9f);
			// Opened stays true until OnClose, and Closing blocks the input handlers meanwhile.
			Closing = true;
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void OnClose()
	{
		// Clears Opened and ends any move, so the next open starts with no move pending.
		Opened = false;
		MoveRoutine_Stop();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void MoveRoutine_Start()
	{
		BeginMove = true;
		// The slot under the cursor becomes SlotToMove. CheckMoveRoutine is called after BeginMove
		// is set, so the slot sees the new state.
		SlotToMove = FindSlotByNum(CurrentSlot, !ItemsTabSelected);

		// You must check every slot that BeginMove is true for every one
		// of them, including SlotToMove! And update it's icon material.
		if (SlotToMove != null)
			SlotToMove.CheckMoveRoutine();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void MoveRoutine_Stop()
	{
		// BeginMove is cleared before CheckMoveRoutine so the slot sees the move as over; then
		// SlotToMove is dropped.
		BeginMove = false;
		if (SlotToMove != null)
		{
			SlotToMove.CheckMoveRoutine();
			SlotToMove = null;
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void DoMove()
	{
		// Check new slot.
		InventorySlot NewCurrentItemSlot = FindSlotByNum(CurrentSlot, !ItemsTabSelected);

		// Empty.
		if (NewCurrentItemSlot == null || NewCurrentItemSlot.Num == SlotToMove.Num)
		{
			// Dropping on an empty slot, or back on the slot's own position, just moves it, and
			// its old position becomes free.
			SlotToMove.MoveTo(CurrentSlot);

			// Stop move routine.
			MoveRoutine_Stop ();

			// Save changes.
			Save();
		}
		else
		{
			// Full, swap.
			NewCurrentItemSlot.MoveTo(SlotToMove.Num);
			// SlotToMove.Num was read before SlotToMove moves, so the occupant lands in the
			// mover's old place. Moving slot 2 onto an occupied slot 7 puts the occupant at 2 and
			// the mover at 7.
			SlotToMove.MoveTo(CurrentSlot);

			// Stop move routine.
			MoveRoutine_Stop ();

			// Save changes.
			Save();
		}
	}

}
