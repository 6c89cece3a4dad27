/*
 * Sets this object's GUIText font size from the GetUPP value.
 */
using UnityEngine;

public class FontScaleFix : MonoBehaviour {

	void Start () {
		GetComponent<GUIText>().fontSize = (int) (8 * ((CamerasInit.GetUPP() / 100) - 1));
	}
}
