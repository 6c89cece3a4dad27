/*
 * A clickable inventory tab. On click it closes an open dialog, waits 0.15 s, and then asks
 * InventoryController to open this tab. On and Off swap only between SpriteOn and SpriteOff and
 * leave any other sprite unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InventoryTab : MonoBehaviour
{
    public Sprite               SpriteOn;
    public Sprite               SpriteOff;

    private SpriteRenderer      sprite_renderer;

    void Start ()
    {
        sprite_renderer = GetComponent<SpriteRenderer>();
    }

    void OnMouseDown()
    {
        StartCoroutine(CoOnMouseDown());
    }

    private IEnumerator CoOnMouseDown()
    {
        InventoryController Inventory = this.transform.root.GetComponent<InventoryController>();
        if(Inventory.Dialog.Opened)
        {
            Inventory.Dialog.Close();
            // The tab switch waits here only when a dialog had to be closed.
            yield return new WaitForSeconds(0.15f);
        }
        Inventory.OpenTab(this);
    }

    public void Off()
    {
        if(sprite_renderer.sprite == SpriteOn)
        {
            sprite_renderer.sprite = SpriteOff;
        }
    }

    public void On()
    {
        if(sprite_renderer.sprite == SpriteOff)
        {
            sprite_renderer.sprite = SpriteOn;
        }
    }
}
