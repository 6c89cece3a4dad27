/*
 * On start, raises the GUI text and resizes its font when CamerasInit.GetUPP() returns 700 or
 * 1000; for any other value both are left as set.
 */
using UnityEngine;

public class Copy : MonoBehaviour
{
	private void Start()
	{
		//Ultra wide screens
		if (CamerasInit.GetUPP() == 700)
		{
			GetComponent<GUIText>().pixelOffset = new Vector2(0, 25); GetComponent<GUIText>().fontSize = 16;
		}
		else if (CamerasInit.GetUPP() == 1000)
		{
			GetComponent<GUIText>().pixelOffset = new Vector2(0, 30);
			GetComponent<GUIText>().fontSize = 24;
		}
	}
}
