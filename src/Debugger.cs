/*
 * Shows a debug overlay through a GUIText on the same object. It reads a player object and a log
 * string that any code can set through the static fields.
 */
using UnityEngine;

public class Debugger : MonoBehaviour {

	public static GameObject TestObject;
	public static GameObject TestObject2;
	public static string LogText = string.Empty;

	public static void Log(UnityEngine.Object value){
		LogText = value.ToString();
	}

	void Update () {
		GUIText guitext = GetComponent<GUIText>();
		// Keeps the x offset at 150 pixels scaled by the camera multiplier and leaves y unchanged.
		guitext.pixelOffset = new Vector2(150 * CamerasInit.Multiplier,guitext.pixelOffset.y);

		if(TestObject != null){
			guitext.text = 
				  "POSITION: "+TestObject.transform.position.ToString()
				+"\nVELOCITY: "+TestObject.GetComponent<Rigidbody2D>().velocity.ToString()
				+"\nINPUT LOCK: "+TestObject.GetComponent<BraveLordController>().lock_horizontal_input.ToString()
				+"\nGROUNDED: "+TestObject.GetComponent<BraveLordController>().grounded
				+"\nPATTERN TIME: "+TrapController.ExecutionTime.ToString("F2")
			;

			if(LogText != string.Empty){
				guitext.text += "\n<color=yellow>LOG: "+LogText+"</color>";
			}
		}
	}
}
