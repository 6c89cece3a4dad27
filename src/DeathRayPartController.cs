/*
 * Marks a ray segment and links it back to the DeathRayController that spawned it.
 */
using UnityEngine;

public class DeathRayPartController : MonoBehaviour {

	[HideInInspector] public DeathRayController ParentDeathRay;
	
}
