/*
 * Collects the crown when the player's hitbox touches it while time is not frozen, the boss is
 * beaten and the vault is open. It then plays the pickup animation and sound, saves progress,
 * unlocks an achievement, schedules the room exit and destroys the crown's root object.
 */
using UnityEngine;

public class CrownCollision : MonoBehaviour
{
	public AudioClip pick_sound;
	
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.tag == "player_hitbox" && !MainSetup.FrozenTime && MainSetup.BossBeaten && Palace_Vault.VaultOpen)
		{
			//Collected
			BraveLordController BraveLord = other.transform.parent.gameObject.GetComponent<BraveLordController>();
			BraveLord.GetComponent<Animator>().Play("got crown");
			BraveLord.GetComponent<Renderer>().sortingOrder = 4;
			BraveLord.CurrentHat.GetComponent<Renderer>().sortingOrder = 4;
			BraveLord.Hands.GetComponent<Renderer>().sortingOrder = 6;
			
			LevelManager.PlaySoundAt(pick_sound, transform.position, 0.75f);
			
			//Unlock achievement
			MainSetup.GotKey = true;
			LevelManager.SaveRank();
			SteamAchievements.UnlockSteamAchievement("ACH_2SPOOKY4ME", 0.85f);
			
			//Exit palace
			MainSetup.DoExitRoomDelayed = 2.5f;
			Destroy(transform.root.gameObject);
		}
	}
}
