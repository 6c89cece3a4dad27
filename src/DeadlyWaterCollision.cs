using UnityEngine;
using System.Collections;

public class DeadlyWaterCollision : MonoBehaviour
{
	private BraveLordController BraveLord;
	public bool DisableCollisions;
	
	private void HitEvent(Collider2D other, bool trigger_exit)
	{
		//Disable multi collisions
		if (DisableCollisions) return;
		
		//Player hitbox
		if (other.tag == "player_hitbox")
		{
			BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();
			
			//Not dead yet
			if (BraveLord.GetComponent<Renderer>().enabled)
			{
				DisableCollisions = true;
				StartCoroutine(WaterKill());
			}
		}
	}
	
	private IEnumerator WaterKill()
	{
		//Water splash
		BraveLord.ItemEffects.DeadlyWaterSplash(gameObject);
		
		//Half-flying (8% gravity)
		BraveLord.bravelord_rigidbody.velocity = new Vector2(0, -0.3f);
		BraveLord.bravelord_rigidbody.gravityScale = 0.08f;
		BraveLord.WaterDeath = true;
		
		//If not Boss fight
		if (!MainSetup.BossBeaten)
		{
			//Kill (a full health bar takes the first, the second kills unless the first did)
			if (BraveLord.HealthBar.activeSelf)
			{
				yield return new WaitForSeconds(0.05f);
				BraveLord.Kill(Random.Range(0, 2) == 0 ? true : false);
			}
			yield return new WaitForSeconds(0.3f);
			if (!BraveLord.Dying)
				BraveLord.Kill(Random.Range(0, 2) == 0 ? true : false);
		}
		else
		{
			//Reposition
			yield return new WaitForSeconds(0.2f);
			BraveLord.Reposition();
		}
		
		//Active collisions again
		DisableCollisions = false;
	}
	
	private void OnTriggerEnter2D(Collider2D other)
	{
		HitEvent(other, false);
	}
}
