/*
 * Tracks which area the player's hitbox is in. Entering a trigger writes its Area onto the player.
 * Leaving it while the player is killable there and not already dying resets
 * TrapController.currentArea and kills the player after 0.2 seconds.
 */
using UnityEngine;
using System.Collections;

public class AreaSwitcher : MonoBehaviour {

	public int Area;

	void OnTriggerExit2D (Collider2D other)
	{
		if( other.tag == "player_hitbox" )
		{
			BraveLordController BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();

			if( !BraveLord.Dying && BraveLord.AreaKillable )
			{
				TrapController.currentArea = 0;
				StartCoroutine(TimedKill(BraveLord));
			}
		}
	}

	void OnTriggerEnter2D (Collider2D other)
	{
		if( other.tag == "player_hitbox" )
		{
			BraveLordController BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();

			BraveLord.Area = Area;
		}
	}

	IEnumerator TimedKill (BraveLordController BraveLord)
	{
		yield return new WaitForSeconds(.2f);

		BraveLord.Kill(false);
	}

}
