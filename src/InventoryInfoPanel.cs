/*
 * Shows details for the inventory slot selected in InventoryController. Open copies that slot's
 * sprite into Thumbnail, fills the name and description labels from LevelManager, places both
 * labels in screen pixels over the panel, fades them in and plays the "open" animation. Close
 * fades the labels out and plays "close". The panel's pixel size is measured once in Start, so
 * Start must have run before Open. Fades run through InvokeRepeating on per-label wrapper methods,
 * and each fade cancels the opposite fade for the same label; Opened is the flag the other
 * inventory scripts check before handling a click.
 */
using UnityEngine;

public class InventoryInfoPanel : MonoBehaviour
{
    public bool                 Opened;
    public Sprite               DefaultSprite;
    public Sprite               LargeSprite;
    public SpriteRenderer       Thumbnail;
    public InventorySlot        SlotPrefab;
    public GUIText              NameGUI;
    public GUIText              DescGUI;

    private int                 SpriteWidth;
    private int                 SpriteHeight;
    private int                 SpriteCenterX;
    private int                 SpriteCenterY;

    void Start()
    {
        // The Container sprite's rect width divided by its world width gives pixels per unit, so
        // bounds times that is its pixel size, scaled by CamerasInit.Multiplier; e.g. a
        // 100-pixel-wide sprite with Multiplier 2 gives SpriteWidth 200 + 2 = 202, while the
        // height gets no extra pixels.
        Sprite sprite = transform.Find("Container").GetComponent<SpriteRenderer>().sprite;
        float pixelsToUnits = sprite.rect.width / sprite.bounds.size.x;
        SpriteWidth = (int)(sprite.bounds.size.x * pixelsToUnits * CamerasInit.Multiplier) + 2;
        SpriteHeight = (int)(sprite.bounds.size.y * pixelsToUnits * CamerasInit.Multiplier);

        // The panel starts closed and snapped to its parent's origin.
        Opened = false;
        transform.localPosition = Vector3.zero;
    }

    private void InitTexts(int item_ID, bool is_hat)
    {
        // These placeholder texts stay if no ItemInfos is found for the ID.
        NameGUI.text = "TITLE";
        DescGUI.text = "Description here.";

        // The name font scales with GetUPP()/100; for example, a GetUPP() of 300 gives (int)(8 ×
        // 3) = 24. The description font comes from a fixed table instead, and if UnitsPerPixel
        // matches no entry its size is left unchanged.
        NameGUI.fontSize = (int)(8f * (CamerasInit.GetUPP() / 100f));
        if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Base)
            DescGUI.fontSize = 16;
        else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium)
            DescGUI.fontSize = 24;
        else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large)
            DescGUI.fontSize = 32;
        else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XL)
            DescGUI.fontSize = 40;
        else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XXL)
            DescGUI.fontSize = 56;

        // is_hat picks the hat table or the item table; callers pass !ItemsTabSelected, so any tab
        // other than the items tab is looked up as hats.
        ItemInfos info = LevelManager.FindItemInfoByID(item_ID, is_hat);
        if(info != null)
        {
            NameGUI.text = info.Name;
            DescGUI.text = info.Description;
        }
    }

    public void Open()
    {
        var inventory = transform.root.GetComponent<InventoryController>();
        InventorySlot current_slot = inventory.FindSlotByNum(inventory.CurrentSlot, !inventory.ItemsTabSelected);
        Thumbnail.sprite = current_slot.GetComponent<SpriteRenderer>().sprite;
        InitTexts(current_slot.ItemID, !inventory.ItemsTabSelected);

        // Panel centre in screen pixels, rounded up; together with SpriteWidth and SpriteHeight it
        // gives the panel's edges.
        SpriteCenterX = (int)Mathf.Ceil(Camera.main.WorldToScreenPoint(transform.position).x);
        SpriteCenterY = (int)Mathf.Ceil(Camera.main.WorldToScreenPoint(transform.position).y);
        // These defaults serve UnitsPerPixel_Base and any setting that matches no branch below:
        // camera offset ×300, the DefaultSprite background and the thumbnail left where it is.
        // Each larger setting swaps in its own multiplier, text anchors, LargeSprite and thumbnail
        // position.
        float offset_x = Camera.main.transform.position.x * 300;
        float offset_y = Camera.main.transform.position.y * 300;
        float npos_x = 83;
        float npos_y = 44;
        float dpos_x = 33;
        float dpos_y = 113;
        transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = DefaultSprite;

        if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium)
        {
            offset_x = Camera.main.transform.position.x * 400;
            offset_y = Camera.main.transform.position.y * 400;
            npos_x = 73;
            // Medium keeps the default dpos_y of 113.
            npos_y = 85-43;
            dpos_x = 46-21;
            transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = LargeSprite;
            Thumbnail.transform.localPosition = new Vector3(-0.275f,0.155f,Thumbnail.transform.localPosition.z);
        }
        else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large)
        {
            offset_x = Camera.main.transform.position.x * 500;
            offset_y = Camera.main.transform.position.y * 500;
            npos_x = 73;
            npos_y = 40;
            dpos_x = 25;
            dpos_y = 110;
            transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = LargeSprite;
            Thumbnail.transform.localPosition = new Vector3(-0.275f,0.155f,Thumbnail.transform.localPosition.z);
        }
        else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XL)
        {
            offset_x = Camera.main.transform.position.x * 700;
            offset_y = Camera.main.transform.position.y * 700;
            npos_x = 73;
            npos_y = 40;
            dpos_x = 45;
            dpos_y = 113;
            transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = LargeSprite;
            Thumbnail.transform.localPosition = new Vector3(-0.275f,0.155f,Thumbnail.transform.localPosition.z);
        }
        else if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XXL)
        {
            offset_x = Camera.main.transform.position.x * 1000;
            offset_y = Camera.main.transform.position.y * 1000;
            npos_x = 73;
            npos_y = 40;
            dpos_x = 65;
            dpos_y = 113;
            transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = LargeSprite;
            Thumbnail.transform.localPosition = new Vector3(-0.275f,0.155f,Thumbnail.transform.localPosition.z);
        }
        // The x coordinate starts from the panel's left edge (centre minus 1.5 × SpriteWidth) plus
        // the scaled name anchor. The y coordinate starts from the top edge (centre plus 1.5 ×
        // SpriteHeight) and moves down; e.g. centre y 400, SpriteHeight 100, npos_y 44 and
        // Multiplier 1 give 300 + (400 − 150) − 44 = 506, before the camera offset is added.
        NameGUI.pixelOffset = new Vector2(
              
                SpriteCenterX - SpriteWidth *3 / 2 + npos_x * CamerasInit.Multiplier
                + offset_x
            ,
                SpriteHeight*3
                + (SpriteCenterY - SpriteHeight *3 / 2) - npos_y * CamerasInit.Multiplier
                + offset_y
        );
        TextFadeIn(NameGUI);

        // dpos_x is added as is, while dpos_y is scaled by Multiplier, the same way as the name
        // anchors.
        DescGUI.pixelOffset = new Vector2(
              
                SpriteCenterX - SpriteWidth *3 / 2 + dpos_x
                + offset_x
            ,
                SpriteHeight*3
                + (SpriteCenterY - SpriteHeight *3 / 2) - dpos_y * CamerasInit.Multiplier
                + offset_y
        );
        TextFadeIn(DescGUI);

        Opened = true;
        GetComponent<Animator>().Play("open");

        // Opening the panel also closes an open Dialog.
        if(inventory.Dialog.Opened)
        {
            inventory.Dialog.Close();
        }
    }

    public void Close()
    {
        TextFadeOut(NameGUI);
        TextFadeOut(DescGUI);

        Opened = false;
        GetComponent<Animator>().Play("close");
    }

    private void TextFadeIn(GUIText gui)
    {
        // A fade-out still running from a close is stopped, or it would hide the label again.
        CancelInvoke(gui == NameGUI ? "CoNameFadeOut" : "CoDescFadeOut");
        // The label is reactivated, because a finished fade-out deactivates it, and its alpha is
        // zeroed so the fade always starts from fully transparent.
        gui.gameObject.SetActive(true);
        gui.color = new Color(gui.color.r, gui.color.g, gui.color.b, 0); // 0 alpha

        // The first step runs after 0.08 s, and further steps are requested every 0.001 s until
        // CoTextFadeIn cancels them.
        if(gui == NameGUI)
            InvokeRepeating("CoNameFadeIn",0.08f,0.001f);
        else if(gui == DescGUI)
            InvokeRepeating("CoDescFadeIn",0.08f,0.001f);
    }

    private void CoNameFadeIn()
    {
        CoTextFadeIn(NameGUI);
    }

    private void CoDescFadeIn()
    {
        CoTextFadeIn(DescGUI);
    }

    private void CoTextFadeIn(GUIText gui)
    {
        // Each step adds 0.05 alpha, so about 20 steps take the label from 0 to 1. Once alpha
        // reaches 1 the repeat is cancelled and alpha is set to exactly 1.
        if(gui.color.a < 1)
        {
            gui.color = new Color(gui.color.r, gui.color.g, gui.color.b, gui.color.a+0.05f);
        }
        else
        {
            if(gui == NameGUI)
                CancelInvoke("CoNameFadeIn");
            else if(gui == DescGUI)
                CancelInvoke("CoDescFadeIn");

            gui.color = new Color(gui.color.r, gui.color.g, gui.color.b, 1); // 1 alpha
        }
    }

    private void TextFadeOut(GUIText gui)
    {
        // A fade-in still running from an open is stopped, so the two do not cancel each other
        // out.
        CancelInvoke(gui == NameGUI ? "CoNameFadeIn" : "CoDescFadeIn");
        // The fade-out starts after 0.05 s, slightly sooner than the fade-in.
        if(gui == NameGUI)
            InvokeRepeating("CoNameFadeOut",0.05f,0.001f);
        else if(gui == DescGUI)
            InvokeRepeating("CoDescFadeOut",0.05f,0.001f);
    }

    private void CoNameFadeOut()
    {
        CoTextFadeOut(NameGUI);
    }

    private void CoDescFadeOut()
    {
        CoTextFadeOut(DescGUI);
    }

    private void CoTextFadeOut(GUIText gui)
    {
        // Each step removes 0.05 alpha. At 0 or below, the repeat stops, alpha is pinned to 0 and
        // the label object is deactivated until TextFadeIn turns it back on.
        if(gui.color.a > 0)
        {
            gui.color = new Color(gui.color.r, gui.color.g, gui.color.b, gui.color.a-0.05f);
        }
        else
        {
            if(gui == NameGUI)
                CancelInvoke("CoNameFadeOut");
            else if(gui == DescGUI)
                CancelInvoke("CoDescFadeOut");

            gui.color = new Color(gui.color.r, gui.color.g, gui.color.b, 0); // 0 alpha
            gui.gameObject.SetActive(false);
        }
    }
}
