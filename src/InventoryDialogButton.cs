/*
 * Clicking this button's collider selects its SelectionValue in the open inventory dialog and runs
 * that option at once; nothing happens while the dialog is closed.
 */
using UnityEngine;

public class InventoryDialogButton : MonoBehaviour
{
	// Inspector.
	public int SelectionValue;

	// *********************************************************************
	// *********************************************************************
	// *********************************************************************
	private void OnMouseDown()
	{
		InventoryController Inventory = transform.root.GetComponent<InventoryController>();
		if (Inventory.Dialog.Opened)
		{
			Inventory.Dialog.Select(SelectionValue);
			Inventory.Dialog.Exec();
		}
	}
}
