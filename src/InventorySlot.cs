/*
 * One inventory cell: it holds its slot number, item ID and count, draws the count with two digit
 * sprites, and turns clicks, right-clicks and drags into InventoryController actions. A template
 * slot creates filled copies through GenerateNew, which also gives each copy its Inventory
 * reference. Mouse-down either prepares a drag or, when a move is already pending, completes the
 * move at once. Mouse-up runs as a coroutine so it can wait for the dialog to close before
 * reopening it. LockMouseUp carries a decision to ignore the next release from mouse-down to
 * mouse-up, and IsRightMouse marks right-clicks found in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InventorySlot : MonoBehaviour
{
    public int                  Num;
    public int                  ItemID;
    public int                  Amount; // NOTE: This is valid only if it's on the 'components' tab! else, it doesn't matter at all!

    public GameObject           EquipIcon;
    public GameObject           Position_00; // Texts
    public GameObject           Position_01; // Texts

    public Sprite[]             FontSprites;
    public Sprite[]             ItemSprites;
    public Sprite[]             HatSprites;
    public Sprite[]             BonusSprites;
    public Vector2[]            HatPositionFixes;

    public bool                 Dragged;
    private bool                CanDrag;
    private Vector3             DragScreenPoint;
    private Vector3             DragOffset;
    private Vector3             DragFirstClick;
    private float               DragStartingZ;
    private bool                LockMouseUp;

    private bool                IsRightMouse;

    private InventoryController Inventory;

    public Camera UICameraHighest;

	/// <summary>
	/// OnMouse events react only to the left button, so right-clicks are found here by raycasting
	/// from the cursor's position in the highest UI camera. When the first hit is this slot, the
	/// right-click is handled as a release with IsRightMouse set.
	/// </summary>
	void Update ()
    {
        if(Input.GetMouseButtonDown(1)) // Right mouse button
        {
            RaycastHit2D hit = Physics2D.Raycast(UICameraHighest.ScreenToWorldPoint(Input.mousePosition), -Vector2.up);
            if(hit && hit.collider != null && hit.collider.gameObject == this.gameObject)
            {
                IsRightMouse = true;
                OnMouseUp();
            }
        }
	}

    void Awake()
    {
        // The equip icon and digits start hidden; RefreshAmount enables the digits once Amount is
        // above 0.
        Dragged = false;
        CanDrag = false;
        LockMouseUp = false;
        IsRightMouse = false;

        EquipIcon.SetActive(false);
        Position_00.transform.GetComponent<SpriteRenderer>().enabled = false;
        Position_01.transform.GetComponent<SpriteRenderer>().enabled = false;

        UICameraHighest = GameObject.FindWithTag("UICameraHighest").GetComponent<Camera>();
    }

    void OnMouseDown()
    {
        // A click while the info panel is open only closes it, and LockMouseUp makes the matching
        // release do nothing.
        if(Inventory.InfoPanel.Opened)
        {
            Inventory.InfoPanel.Close();
            CanDrag = false;
            LockMouseUp = true;
            return;
        }

        CanDrag = false;
        
        if(!Inventory.BeginMove) // If player wasn't clicked at the destination slot yet
        {
            CanDrag = true;
            // Drag setup records the grab offset, the press position (a drag starts only after the
            // cursor leaves it) and the original z, which is restored on release.
            DragScreenPoint = Camera.main.WorldToScreenPoint(transform.localPosition);
            DragOffset = transform.localPosition - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,DragScreenPoint.z));
            DragFirstClick = Input.mousePosition;
            DragStartingZ = gameObject.transform.localPosition.z;
        }
        else
        {
            // With a move pending, this press is the destination, so it is handled as a release
            // right away and the real release is ignored.
            OnMouseUp();
            LockMouseUp = true;
        }
    }

    void OnMouseDrag()
    {
        // The drag begins only once the cursor has moved from the press point. On each drag frame
        // this slot is selected, the move routine starts, the slot is placed 0.05 lower in z than
        // where it started, and the slot under the cursor is recalculated.
        if(Input.mousePosition != DragFirstClick && CanDrag)
        {
            if(Inventory.Dialog.Opened)
            { 
                Inventory.Dialog.Close();
            }

            Inventory.CurrentSlot = Num;
            Inventory.UpdateMarkerPosition();
            Dragged = true;
            Inventory.MoveRoutine_Start();
            Vector3 currentPos = Camera.main.ScreenToWorldPoint(Input.mousePosition) + DragOffset;
            currentPos.z = DragStartingZ-0.05f;
            transform.localPosition = currentPos;
            Inventory.SlotsArea.CurrentSlotByMousePosition();
        }
    }

    void OnMouseUp()
    {
        StartCoroutine(CoOnMouseUp());
    }

    private IEnumerator CoOnMouseUp()
    {
        // A right-click while the info panel is open only closes the panel.
        if(Inventory.InfoPanel.Opened && IsRightMouse) 
        {
            Inventory.InfoPanel.Close();
            yield break;
        }

        if (LockMouseUp)
        {
            LockMouseUp = false;
            yield break;
        }

        // At the end of a drag, z is raised by the 0.05 taken off during the drag. The slot area
        // then resolves the drop target and completes the move.
        if(Dragged)
        {
            this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, this.transform.localPosition.z+0.05f);
            Dragged = false;
            Inventory.SlotsArea.MouseAction();
        }
        else
        {
            if(!Inventory.Dialog.Opened && Inventory.CurrentSlot == Num && !Inventory.BeginMove) // If you're clicking again at the same slot and not moving, just open the dialog.
            {
                Inventory.Dialog.Open(Inventory.CurrentSlot);
            }
            else
            {
                // only_close is true for a left-click or a re-click on the current slot, so only a
                // right-click on a different slot reopens the dialog there. For example, with slot
                // 3 current, a right-click on slot 5 closes the dialog, waits 0.1 s and opens it
                // for 5; a left-click on 5 only selects it.
                bool only_close = (Inventory.CurrentSlot == Num || !IsRightMouse);
                Inventory.CurrentSlot = Num; // Routines depends on that value.
                Inventory.UpdateMarkerPosition();

                if(Inventory.Dialog.Opened)
                {
                    Inventory.Dialog.Close();
                    yield return new WaitForSeconds((only_close == true) ? 0 : 0.1f);
                }

                if(!only_close)
                {
                    IsRightMouse = false;
                    Inventory.Dialog.Open(Inventory.CurrentSlot);
                }

                // A pending move uses this slot as its destination.
                if(Inventory.BeginMove)
                {
                    Inventory.DoMove();
                }
            }
        }
    }

    public void CheckMoveRoutine()
    {
        // While a move is pending or this slot is dragged, the count and equip icon are hidden,
        // and the slot pulses unless it is the one being dragged. Otherwise the slot is restored,
        // and the equip icon is checked against the equipped item or hat, depending on the open
        // tab.
        if(Inventory.BeginMove || Dragged) // Mark the slot as the user selected for moving.
        {
            Position_00.GetComponent<SpriteRenderer>().enabled = false;
            Position_01.GetComponent<SpriteRenderer>().enabled = false;
            EquipIcon.SetActive(false);
            if(!Dragged)
                GetComponent<Animator>().Play("pulse");
        }
        else
        {
            GetComponent<Animator>().Play("hold"); // Stop the animation and reset the color of the sprite.
            RefreshAmount();
            if(Inventory.ItemsTabSelected)
                EquipIcon.SetActive(LevelManager.EquippedItem == ItemID);
            else
                EquipIcon.SetActive(LevelManager.EquippedHat == ItemID);
        }
    }

    public void AddAmount(int amount)
    {
        // Negative amounts subtract. The pulse plays only for gains while the slot is active and
        // the inventory is open.
        Amount += amount;
        RefreshAmount();
        InventoryController inventory = transform.root.GetComponent<InventoryController>();
        if(amount > 0 && gameObject.activeSelf == true && inventory.Opened == true)
            GetComponent<Animator>().Play("single pulse");
    }

    private void RefreshAmount()
    {
        // The count is clamped to 0–99 because only two digits are drawn.
        if (Amount > 99) Amount = 99;
        if (Amount < 0) Amount = 0;

        if(Amount > 0)
        {
            Position_00.GetComponent<SpriteRenderer>().enabled = true;
            Position_01.GetComponent<SpriteRenderer>().enabled = true;
        }

        // Amount divided by a float power of ten gives float division; e.g. 47 gives 47 % 10 = 7
        // for Position_00, and 4.7 % 10 floored to 4 for Position_01.
        Position_00.GetComponent<SpriteRenderer>().sprite = FontSprites[((int)(Mathf.Floor(Amount / Mathf.Pow(10,0) % 10)))]; // from right to left: x1-x10
        Position_01.GetComponent<SpriteRenderer>().sprite = FontSprites[((int)(Mathf.Floor(Amount / Mathf.Pow(10,1) % 10)))]; // from right to left: x10-x100
    }

    /// <summary>
    /// Slots are numbered from 1, row by row, with SlotsX columns spaced 0.15 units apart. For
    /// example, SlotsX 4 and Num 6 give column 5 % 4 = 1, so x = MarkerStartingX + 0.15, and row 5
    /// / 4 = 1, so y = 0.145 − 0.15 = −0.005.
    /// </summary>
    public void MoveTo(int slot_num)
    {
        Num = slot_num;
        float start_x = Inventory.MarkerStartingX + 0.15f * ((Num-1) % Inventory.SlotsX);
        float start_y = 0.145f - 0.15f * ((Num-1) / Inventory.SlotsX);
        transform.localPosition = new Vector3(start_x,start_y,-0.05f);
    }
    
    public Transform GenerateNew(int item_id, int slot_num, int amount, Transform Parent, bool is_hat, bool hidden) // returns the newly created slot
    {
        // IDs beyond the matching sprite array give null instead of a slot.
        if(!is_hat && item_id > ItemSprites.Length-1)
            return null;
        if(is_hat && item_id > HatSprites.Length-1)
            return null;

        // GenerateNew is called on a template, and the copy carries over all of the template's
        // settings and sprite arrays.
        Transform new_slot = (Transform)(Object.Instantiate(this.transform, Vector3.zero, Quaternion.identity));
        new_slot.gameObject.SetActive(!hidden);
        new_slot.transform.parent = Parent;

        InventorySlot script = new_slot.GetComponent<InventorySlot>();
        // The Inventory reference is found through the new parent's root, so it has to come after
        // the parent is set.
        script.Inventory = new_slot.transform.root.GetComponent<InventoryController>();

        script.ItemID = item_id;
        script.MoveTo(slot_num);

        if(!is_hat)
        {
            script.Amount = amount;
            script.RefreshAmount();
            new_slot.GetComponent<SpriteRenderer>().sprite = ItemSprites[item_id];
            script.EquipIcon.SetActive(LevelManager.EquippedItem == item_id);
        }
        else // HATS: has no number and uses different sprites
        {
            // With Amount 0, RefreshAmount does not enable the digit renderers, so hats show no
            // number.
            script.Amount = 0;
            script.RefreshAmount();
            new_slot.GetComponent<SpriteRenderer>().sprite = HatSprites[item_id];
            script.EquipIcon.SetActive(LevelManager.EquippedHat == item_id);
        }

        if(script.Inventory.Opened == true && new_slot.gameObject.activeSelf == true)
            new_slot.GetComponent<Animator>().Play("single pulse");

        return new_slot;
    }
}
