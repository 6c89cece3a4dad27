/*
 * Maps a click or drop position over the slot-grid sprite to a slot number and passes it to
 * InventoryController. Update raycasts for either mouse button from the highest UI camera.
 * MouseAction closes the info panel and stops, or closes the dialog, then selects the slot under
 * the cursor and completes any pending move. Start measures the sprite's pixel size, which
 * CurrentSlotByMousePosition relies on.
 */
using UnityEngine;

public class InventorySlotsArea : MonoBehaviour // simple script that detects if somewhere at the slot area was clicked.
{
    private int                         SpriteWidth;
    private int                         SpriteHeight;
    private int                         SpriteCenterX;
    private int                         SpriteCenterY;

    private InventoryController         Inventory;

    private int                         CalculatedCurrentSlot;

    public Camera UICameraHighest;

    void Awake()
    {
        UICameraHighest = GameObject.FindWithTag("UICameraHighest").GetComponent<Camera>();
    }

	void Update ()
    {
        if(Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(0)) // Right or Left mouse button
        {
            RaycastHit2D hit = Physics2D.Raycast(UICameraHighest.ScreenToWorldPoint(Input.mousePosition), -Vector2.up);
            if(hit && hit.collider != null && hit.collider.gameObject == this.gameObject)
            {
                MouseAction();
            }
        }
	}

    public void MouseAction()
    {
        if(Inventory.InfoPanel.Opened)
        {
            Inventory.InfoPanel.Close();
            return;
        }
        if(Inventory.Dialog.Opened)
        {
            Inventory.Dialog.Close();
        }
        CurrentSlotByMousePosition();
        if(Inventory.BeginMove)
        {
            Inventory.DoMove();
        }
    }

    public void CurrentSlotByMousePosition() // Caution: hardcoded
    {
        SpriteCenterX = (int)Mathf.Ceil(Camera.main.WorldToScreenPoint(this.transform.position).x);
        SpriteCenterY = (int)Mathf.Ceil(Camera.main.WorldToScreenPoint(this.transform.position).y);

        // The camera offset uses round(1 / UnitsPerPixel) as its multiplier.
        float offset_x = Camera.main.transform.position.x * Mathf.Round(1/CamerasInit.UnitsPerPixel);
        float offset_y = Camera.main.transform.position.y * Mathf.Round(1/CamerasInit.UnitsPerPixel);
        // pos_x and pos_y are the cursor's position measured from the area's bottom-left corner,
        // then divided by 3.
        int pos_x = (int)Mathf.Round((Input.mousePosition.x 
            - (SpriteCenterX + offset_x - SpriteWidth*3 / 2)
        )/3);
        int pos_y = (int)Mathf.Round((Input.mousePosition.y 
            - (SpriteCenterY + offset_y - SpriteHeight*3 / 2)
        )/3);
        // Columns are SpriteWidth/SlotsX + 1 wide, and rows are SpriteHeight/3 + 1 tall, counted
        // from the top. For example, width 120 with SlotsX 4 gives columns 31 wide, so pos_x 70
        // gives x = 3; height 90 gives rows 31 tall, so pos_y 80 gives y = 1, which makes slot 3.
        int x = pos_x / (SpriteWidth/Inventory.SlotsX+1) + 1;
        int y = (SpriteHeight-pos_y) / ((SpriteHeight/3)+1) + 1;

        bool outside_area = pos_x < 0 || pos_x > SpriteWidth || pos_y < 0 || pos_y > SpriteHeight;

        // A position outside the area keeps the previous CalculatedCurrentSlot, which starts at 0,
        // and the inventory is still updated with it.
        if(!outside_area) // if it clicked inside the area
        {
            CalculatedCurrentSlot = (y-1) * Inventory.SlotsX + x;
        }

        Inventory.CurrentSlot = CalculatedCurrentSlot;
        Inventory.UpdateMarkerPosition();
    }

    void Start ()
    {
        Inventory = transform.root.GetComponent<InventoryController>();
        Sprite sprite = GetComponent<SpriteRenderer>().sprite;
        float pixelsToUnits = sprite.rect.width / sprite.bounds.size.x;
        float mult = CamerasInit.Multiplier;
        SpriteWidth = (int)(sprite.bounds.size.x * (pixelsToUnits*mult));
        SpriteHeight = (int)(sprite.bounds.size.y * (pixelsToUnits*mult));
	}
}
