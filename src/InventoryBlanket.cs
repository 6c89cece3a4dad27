/*
 * Clicking this object's collider closes the InventoryController on its root.
 */
using UnityEngine;

public class InventoryBlanket : MonoBehaviour {

	void OnMouseDown() {
		transform.root.GetComponent<InventoryController>().Close();
	}
}
