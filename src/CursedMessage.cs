/*
 * Shows the cursed message at the screen center. Start closes an open inventory, then after 0.01 s
 * fades in whichever of the two blankets is inactive. CoCurseAuraBurst waits 0.1 s, then spawns 41
 * aura effects 0.02 s apart, each at a random spot over the message.
 */
using UnityEngine;
using System.Collections;

public class CursedMessage : MonoBehaviour
{
	public Transform CurseEffect;
	public GameObject Blanket;
	public GameObject Blanket_02;
	
	private void Awake()
	{
		GetComponent<Animator>().speed = 1.0f;
	}
	
	private IEnumerator Start()
	{
		//Close Inventory and Map
		InventoryController Inventory = GameObject.FindWithTag("inventory").GetComponent<InventoryController>();
		if (Inventory.Opened)
		{
			Inventory.ForceClose();
		}
		
		//Set to center of screen
		transform.position = new Vector3(0, 0, transform.position.z);
		
		yield return new WaitForSeconds(0.01f);
		
		if (!Blanket.activeSelf)
		{
			//Fix Position of Blanket
			Blanket.transform.position = new Vector3(0, 0, Blanket.transform.position.z);
			// Each blanket is moved to the screen center, keeping its own depth, before it fades
			// in.
			Blanket.GetComponent<SystemMenuBlanket>().FadeIn(0.01f);
		}
		
		if (!Blanket_02.activeSelf)
		{
			//Fix Position for Blanket 02
			Blanket_02.transform.position = new Vector3(0, 0, Blanket_02.transform.position.z);
			Blanket_02.GetComponent<SystemMenuBlanket>().FadeIn(0.01f);
		}
	}
	
	private void CurseAuraBurst()
	{
		StartCoroutine(CoCurseAuraBurst());
	}
	
	private IEnumerator CoCurseAuraBurst()
	{
		yield return new WaitForSeconds(0.1f);
		for (var i = 0; i <= 40; i++)
		{
			CurseAura();
			yield return new WaitForSeconds(0.02f);
		}
	}
	
	private void CurseAura()
	{
		Transform effect = Instantiate(CurseEffect, Vector3.zero, Quaternion.identity);
		effect.transform.parent = transform;
		effect.transform.localPosition = new Vector3(Random.Range(-0.175f, 0.175f), Random.Range(-0.065f, 0.065f), -0.04f);
		// Each effect copies this renderer's sorting layer and object layer and takes a sorting
		// order one lower, so it draws behind the message on the same layer.
		effect.GetComponent<Renderer>().sortingLayerID = GetComponent<Renderer>().sortingLayerID;
		effect.gameObject.layer = gameObject.layer;
		effect.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder - 1;
	}
}
