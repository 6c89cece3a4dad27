// Stand-in for the ScreenWipe community transition script (built into the game's library, as the game's
// own ZoomType sits in Enums.cs): ShapeWipe lasts its time and draws nothing.
using System.Collections;
using UnityEngine;

public class ScreenWipe : MonoBehaviour
{
	public static ScreenWipe use;

	void Awake()
	{
		use = this;
	}

	public IEnumerator ShapeWipe(Camera cam1, Camera cam2, float time, ZoomType zoom, Mesh mesh, float rotateAmount)
	{
		yield return new WaitForSeconds(time);
	}
}
