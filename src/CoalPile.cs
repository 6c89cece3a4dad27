/*
 * Holds the pile still for 0.1 s, then lets it fall under physics. On landing on a block, lava or
 * platform, it freezes, turns off its collider and flings each coal upward at random. Once every
 * coal in Coals is destroyed, the pile destroys itself.
 */
using UnityEngine;
using System.Collections;

public class CoalPile : MonoBehaviour
{
	public GameObject[] Coals;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(0.1f);
		GetComponent<Rigidbody2D>().isKinematic = false;
	}

	private void Update()
	{
		var allDestroyed = true;
		foreach (var coal in Coals)
		{
			if (coal != null)
			{
				allDestroyed = false;
				break;
			}
		}
		
		if (allDestroyed) Destroy(gameObject);
	}
	
	private void OnCollisionEnter2D(Collision2D other)
	{
		if (other.gameObject.tag == "block" || other.gameObject.tag == "lava" || other.gameObject.tag == "platform")
		{
			GetComponent<Rigidbody2D>().isKinematic = true;
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			GetComponent<Collider2D>().enabled = false;
			
			foreach (var coal in Coals)
			{
				coal.GetComponent<Rigidbody2D>().isKinematic = false;
				coal.GetComponent<Rigidbody2D>().AddForce(new Vector2(UnityEngine.Random.Range(-200f, 200f), UnityEngine.Random.Range(250f, 500f)));
			}
		}
	}
}
