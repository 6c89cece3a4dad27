using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-slot menu. Entries are 0 equip/remove/use, 1 info, 2 move, 3 drop. Drop is items only.
/// </summary>
public class InventoryDialog : MonoBehaviour
{
	/// <summary>
	/// True for equippable entries. False for potion IDs 4 and 5, which are used instead.
	/// </summary>
	public bool EquipType;
	public bool Opened;
	public GameObject DropButton;
	public GameObject EquipButton;
	public GameObject RemButton;
	public GameObject Arrow;
	public Sprite DefaultSprite;
	public Sprite ShortSprite;
	public int CurrentSelection;
	public InventoryController Inventory;
	private ShopController Shop;
	public AudioClip curse_potion_sound;

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void Start()
	{
		CurrentSelection = 0;
		Arrow.transform.localPosition = new Vector3(
			Arrow.transform.localPosition.x, 0.045f, Arrow.transform.localPosition.z);
		Opened = false;

		// Get shop controller if it exists.
		GameObject shop = GameObject.FindWithTag("shop");
		if (shop != null)
			Shop = shop.GetComponent<ShopController>();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void Exec()
	{
		List<InventorySlot> WorkingList = (
			Inventory.ItemsTabSelected) ? Inventory.Items : Inventory.Hats;
		int ItemID = Inventory.CurrentSlotItemID();
			
		// Selection system.
		switch (CurrentSelection)
		{
		// Equip/Used/Remove.
		case 0:
			// Equip Item.
			if (EquipType && (!RemButton.activeSelf))
			{
				LevelManager.ManualEquipObject(ItemID, !Inventory.ItemsTabSelected);

				// Switch buttons.
				EquipButton.SetActive(false);
				RemButton.SetActive (true);

				// Equipped items has an special icon.
				foreach (InventorySlot Slot in WorkingList)
					Slot.EquipIcon.SetActive (Slot.ItemID == ItemID);
			}
			// Remove Item.
			else if (EquipType && (RemButton.activeSelf))
			{
				LevelManager.ManualEquipObject(-1, !Inventory.ItemsTabSelected);

				// Switch buttons.
				EquipButton.SetActive(true);
				RemButton.SetActive(false);

				InventorySlot Slot = Inventory.FindSlotByNum(Inventory.CurrentSlot, !Inventory.ItemsTabSelected);
				Slot.EquipIcon.SetActive (false);
			}
			// Use potion.
			else if (!EquipType)
			{
				CurseController Curse = null;
				ChibiBraveLordController Brave = null;

				// Get Curse Controller.
				GameObject cObj = GameObject.FindWithTag("curse");
				if (cObj != null)
					Curse = cObj.GetComponent<CurseController>();

				// Get Brave Lord Controller.
				GameObject bObj = GameObject.FindWithTag("Player");
				if (bObj != null)
					Brave = bObj.GetComponent<ChibiBraveLordController>();

				switch (ItemID)
				{
				// Increase Curse.
				case 4:
					if (Curse != null && Curse.gameObject.activeSelf)
					{
						// Audio.
						LevelManager.PlaySoundAt(curse_potion_sound, transform.position);

						// Special case for the curse amount being negative
						if (Curse.Amount > 0)
							Curse.AddCurse(-10);
						else
							Curse.AddCurse(10);

						// Recalculate if the hero receives the damage or it is free.
						if (Brave != null)
						{
							Brave.CheckCurseRoom(true);
							Brave.InspectRoom(true, true, false);
						}

						// Remove amount one from this item.
						Inventory.ConsumeObjectOnCurrentSlot();
					}
					break;

				// Full restore curse.
				case 5:
					if (Curse != null && Curse.gameObject.activeSelf)
					{
						// Audio.
						LevelManager.PlaySoundAt(curse_potion_sound, transform.position);

						// Special case for the curse amount being negative
						if (Curse.Amount > 0)
							Curse.RemoveCurse();
						else
							Curse.AddCurse(200);

						// Recalculate if the hero receives the damage or it is free.
						if (Brave != null)
						{
							Brave.CheckCurseRoom(true);
							Brave.InspectRoom(true, true, false);
						}

						// Remove amount one from this item.
						Inventory.ConsumeObjectOnCurrentSlot();
					}
					break;
				}

				// Put out on sale every time a potion is used.
				if ((ItemID == 4 || ItemID == 5) && Shop != null)
					Shop.UpdateBuyButton(false);
			}
			break;

		// Info.
		case 1:
			if (!Inventory.InfoPanel.Opened)
				Inventory.InfoPanel.Open();
			break;

		// Move.
		case 2:
			// Start the move before closing, since closing uses Opened only.
			Inventory.MoveRoutine_Start();
			if (Inventory.Dialog.Opened)
				Inventory.Dialog.Close();
			break;

		// Backpack Drop (Only Items).
		case 3:
			if (Inventory.ItemsTabSelected)
				Inventory.ConsumeObjectOnCurrentSlot();
			break;
		}
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void Select(int selection)
	{
		CurrentSelection = selection;
		UpdateArrowPosition();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void SelectNext()
	{
		// Highest index: 3 for items with drop enabled, otherwise 2. Navigation wraps past it.
		int CurrentMaxSelect = Inventory.ItemsTabSelected ? (Inventory.DisableDropButton ? 2 : 3) : 2;
		if (CurrentSelection < CurrentMaxSelect)
			CurrentSelection++;
		else
			CurrentSelection = 0;

		UpdateArrowPosition();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void SelectPrev()
	{
		int CurrentMaxSelect = Inventory.ItemsTabSelected ? (Inventory.DisableDropButton ? 2 : 3) : 2;
		if (CurrentSelection > 0)
			CurrentSelection--;
		else
			CurrentSelection = CurrentMaxSelect;

		UpdateArrowPosition();
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void UpdateArrowPosition()
	{
		// 0 Equip/Remove, 1 Info, 2 Move, 3 Drop.
		Arrow.transform.localPosition = new Vector3(
			Arrow.transform.localPosition.x,(0.045f - (CurrentSelection % 4) * 0.11f),
			Arrow.transform.localPosition.z);
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void Open(int CurrentSlot)
	{
		EquipType = true;
		// Resolved from the root each time, which overrides the inspector value.
		Inventory = transform.root.GetComponent<InventoryController>();

		InventorySlot CurrentSlotRecipient = Inventory.FindSlotByNum(CurrentSlot, !Inventory.ItemsTabSelected);

		// For items, check the special ones first.
		if (Inventory.ItemsTabSelected)
		{
			// Assumes the slot is filled. The caller checks CurrentSlotIsEmpty first.
			switch (CurrentSlotRecipient.ItemID)
			{
				case 4:	// Increase Curse.
				case 5:	// Remove Curse.
				EquipType = false;
				break;
			}
		}

		// For hats, you can't drop them!
		if (!Inventory.DisableDropButton)
		{
			DropButton.SetActive(Inventory.ItemsTabSelected);
			transform.Find("Container").gameObject.GetComponent<SpriteRenderer>().sprite =
				(Inventory.ItemsTabSelected) ? DefaultSprite : ShortSprite;
		}
		else
		{
			// Menu that does NOT allow the user for drop the item.
			DropButton.SetActive(false);
			transform.Find ("Container").gameObject.GetComponent<SpriteRenderer>().sprite = ShortSprite;
		}

		// Hats, and items while drop is disabled, have no drop option, so move the cursor from
		// drop to move.
		if ((!Inventory.ItemsTabSelected || Inventory.DisableDropButton) && (CurrentSelection == 3))
			Select(2);

		// Check for info, move, or drop, since any of these option is
		// available without use/equip.
		EquipButton.SetActive(EquipType);
		RemButton.SetActive(false);
		if (EquipType)
		{
			int Selection = Inventory.ItemsTabSelected ?
				LevelManager.EquippedItem : LevelManager.EquippedHat;
			// Show remove instead of equip when this entry is the equipped one.
			EquipButton.SetActive(!(CurrentSlotRecipient.ItemID == Selection));
			RemButton.SetActive(CurrentSlotRecipient.ItemID == Selection);
		}

		// Move dialog below/on top of the main chosen index.
		float MarkerX = Inventory.MarkerStartingX + (0.15f * ((CurrentSlot - 1) % Inventory.SlotsX));
		float MarkerY = 0.145f - (0.15f * ((CurrentSlot - 1) / Inventory.SlotsX));
		// Same grid formula as the marker, offset 0.06 right and drawn in front.
		this.transform.localPosition = new Vector3(MarkerX + 0.06f, MarkerY, -0.07f);

		Opened = true;
		GetComponent<Animator>().Play("open");
	}

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	public void Close()
	{
		Opened = false;
		GetComponent<Animator>().Play("close");
	}
}
