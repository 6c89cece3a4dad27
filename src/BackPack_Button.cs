/*
 * Toggles the inventory when this button is clicked, and swaps a control-help sprite and its
 * position based on whether a gamepad is connected, polling every two seconds.
 */
using UnityEngine;

public class BackPack_Button : MonoBehaviour {

	InventoryController Inventory;

    public Sprite[] ControlHelpSprites;
    public GameObject ControlHelp;
    bool PadConnected;

	void Start () {
        // Starting as true means the first poll changes nothing if a pad is present, so the
        // initial sprite and position stay; with no pad it switches to sprite 1.
        PadConnected = true;

		GameObject inventory = GameObject.FindWithTag("inventory");

		if( inventory != null )
			Inventory = GameObject.FindWithTag("inventory").GetComponent<InventoryController>();

        InvokeRepeating("DetectJoypad", 0.001F, 2);
	}

    void DetectJoypad ()
    {
        if( CheckJoypad() )
        {
            if( !PadConnected )
            {
                PadConnected = true;
                ControlHelp.transform.localPosition = new Vector3(0.175F, -0.175F, -0.03F);
                ControlHelp.GetComponent<SpriteRenderer>().sprite = ControlHelpSprites[0];
            }
        }

        else
        {
            if( PadConnected )
            {
                PadConnected = false;
                ControlHelp.transform.localPosition = new Vector3(0.175F, -0.185F, -0.03F);
                ControlHelp.GetComponent<SpriteRenderer>().sprite = ControlHelpSprites[1];
            }
        }
    }

    bool CheckJoypad()
    {
        string[] names = Input.GetJoystickNames();
        if (names.Length > 0) {
            for (int x = 0; x < names.Length; x++) {
                // Empty entries in the joystick list don't count; any single non-empty name means
                // a pad is connected.
                if (!string.IsNullOrEmpty (names [x])) {
                    return true;
                }
            }
        }
        return false;
    }

    void OnMouseDown ()
	{
		// Start allows a scene with no inventory; the click then does nothing.
		if( Inventory == null )
			return;

		if( !Inventory.Opened )
		{
			Inventory.Open();
		}

		else
		{
			Inventory.Close();
		}
	}
}
