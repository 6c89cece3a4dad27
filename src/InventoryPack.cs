/*
 * Lets the player drag the inventory window by this object and remembers where it was dropped.
 * Start restores the position from the PlayerPrefs keys InventoryX and InventoryY, which give 0 if
 * never saved. Mouse-down closes the info panel if it is open, or else the dialog, and records the
 * grab offset; dragging follows the cursor at the original z, and mouse-up saves x and y.
 */
using UnityEngine;

public class InventoryPack : MonoBehaviour
{
    private Vector3 DragScreenPoint;
    private Vector3 DragOffset;
    private InventoryController Inventory;

    // Use this for initialization
    void Start()
    {
        Inventory = transform.root.GetComponent<InventoryController>();
        transform.localPosition = new Vector3(PlayerPrefs.GetFloat("InventoryX"),PlayerPrefs.GetFloat("InventoryY"),transform.localPosition.z);
    }

    void OnMouseDown()
    {
        if(Inventory.InfoPanel.Opened)
        {
            Inventory.InfoPanel.Close();
        }
        else if(Inventory.Dialog.Opened)
        {
            Inventory.Dialog.Close();
        }

        DragScreenPoint = Camera.main.WorldToScreenPoint(transform.localPosition);
        // The offset between the object and the cursor keeps the window from jumping so that its
        // origin sits under the pointer.
        DragOffset = transform.localPosition - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,DragScreenPoint.z));
    }

    void OnMouseDrag()
    {
        Vector3 currentPos = Camera.main.ScreenToWorldPoint(Input.mousePosition) + DragOffset;
        currentPos.z = gameObject.transform.localPosition.z;
        transform.localPosition = currentPos;
    }

    void OnMouseUp()
    {
        PlayerPrefs.SetFloat("InventoryX", transform.localPosition.x);
        PlayerPrefs.SetFloat("InventoryY", transform.localPosition.y);
    }
}
