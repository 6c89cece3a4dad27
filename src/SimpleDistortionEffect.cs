/*
 * Applies the inspector's distortion settings to the renderer's material once at start, then keeps
 * this object centred on the main camera in x and y while a follow target exists.
 */
using UnityEngine;

public class SimpleDistortionEffect : MonoBehaviour
{
	
	public int sortingOrder = 4;
	public Vector4 IntensityAndScrolling = new Vector4(
			.04f,
			.04f,
			.5f,
			.5f
		);
	public Vector4 DistanceFade = new Vector4 (
			5,
			11,
			0,
			0
		);
	
	void Start ()
	{

		Renderer r = GetComponent<Renderer>();

 		r.sortingOrder = sortingOrder;
 		r.enabled = true;
 
 		r.material.SetVector("_IntensityAndScrolling", IntensityAndScrolling);
 		r.material.SetVector("_DistanceFade", DistanceFade);

	}

	void Update () {

		// With no target the object stays wherever it was last placed.
		if (SmoothCameraFollow.Target) {
			transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, transform.position.z);
		}
		
	}


}
