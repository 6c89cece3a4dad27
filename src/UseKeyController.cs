/*
 * Holds inspector references to an arrow object and its target door.
 */
using UnityEngine;

public class UseKeyController : MonoBehaviour
{
	public GameObject Arrow;

	public DoorController Target_Door;
}
