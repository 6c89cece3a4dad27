/*
 * Shrinks an object by a scale derived from the camera's pixel density, with fixed values for two
 * density settings.
 */
using UnityEngine;

//Subpixel scaled objects to their desired size
public class SubPixelScaled : MonoBehaviour 
{
    void Start ()
    {      
        // For example, UnitsPerPixel 0.005 gives 200 pixels per unit, so (200 - 100) / 200 = 0.5.
        float Scale = (Mathf.Round(1f / CamerasInit.UnitsPerPixel) - 100f) / Mathf.Round(1f / CamerasInit.UnitsPerPixel);
        // GetUPP results of 700 or 1000 override the formula.
        if (CamerasInit.GetUPP() == 700) Scale = 0.71f;
        else if (CamerasInit.GetUPP() == 1000) Scale = 0.7f;
        gameObject.transform.localScale = new Vector3(Scale, Scale, Scale);
    }
}
