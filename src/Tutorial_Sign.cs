/*
 * Keeps the sign only in room "1_1", then positions and scales it for the camera's units-per-pixel
 * setting.
 */
using System;
using UnityEngine;

public class Tutorial_Sign : MonoBehaviour
{
	private void Start()
	{
		if (LevelManager.CurrentRoomID != "1_1")
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		// These defaults stay when no named setting matches; Medium, XL and XXL change only the
		// scale, to 0.5.
		float scale = 1f;
		float x = -0.775f;
		float y = 0.05f;
		if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Base)
		{
			x = -0.955f;
			y = 0.15f;
			scale = 0.666f;
		}
		else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium)
		{
			scale = 0.5f;
		}
		else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large)
		{
			x = -0.845f;
			y = 0.13f;
			scale = 0.6f;
		}
		else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XL)
		{
			scale = 0.5f;
		}
		else if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_XXL)
		{
			scale = 0.5f;
		}
		// The z of 1 is fixed for every setting.
		base.transform.position = new Vector3(x, y, 1f);
		base.transform.localScale = new Vector3(scale, scale, scale);
	}
}
