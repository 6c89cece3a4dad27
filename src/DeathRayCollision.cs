/*
 * Makes a death ray harmful. An anti-magic field ends a ray part. A removable hat touching the ray
 * is knocked off unless a shield or ProjectEast effect is on. The player's hitbox kills the player
 * unless a shield or herbicide effect, benchmark mode or god mode is on. Only the first
 * player-hitbox entry reaches HitEvent, counted by collisions, and the animator pauses during
 * frozen time.
 */
using UnityEngine;

public class DeathRayCollision : MonoBehaviour
{
	private int collisions;
	private BraveLordController BraveLord;
	private bool DisableCollisions;
	
	private Animator CurrentAnimator;
	
	private void Start()
	{
		collisions = 0;
		
		//Find animator
		CurrentAnimator = GetComponent<Animator>();
	}
	
	private void Update()
	{
		//Freeze animation (while Freeze Time)
		if (MainSetup.FrozenTime && CurrentAnimator.enabled)
		{
			CurrentAnimator.enabled = false;
		}
		else if (!MainSetup.FrozenTime && !CurrentAnimator.enabled)
		{
			CurrentAnimator.enabled = true;
		}
	}
	
	private void HitEvent(Collider2D other, bool trigger_exit)
	{
		//Disable multi collisions
		if (DisableCollisions || MainSetup.FrozenTime) return;
		
		//Get hat
		HatInternal hat = other.transform.gameObject.GetComponent<HatInternal>();
		
		//Hat from Player
		if (other.tag == "anti_magic_field" && !trigger_exit && gameObject.name.Contains("DeathRayPart"))
		{
			//Remove death ray
			GetComponent<DeathRayPartController>().ParentDeathRay.End();
		}
		
		if (hat != null && hat.Removes && !trigger_exit)
		{
			BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();
			
			if (!BraveLord.ItemEffects.MagicShield_Enabled && !BraveLord.ItemEffects.ProjectEast_Enabled)
			{
				// The break sound plays only when LoseHat returns true.
				if (BraveLord.LoseHat())
				{
					//Play breaking hat sound
					hat.BreakSound();
				}
				if (hat.BreaksBullets)
				{
					//Gold star sparkle or golden star sparkle
					hat.OnBreak();
				}
			}
			else if (BraveLord.ItemEffects.MagicShield_Enabled)
			{
				LevelManager.PlaySoundAt(BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f);
			}
		}
		
		//Player
		if (other.tag == "player_hitbox" && !TrapController.BenchmarkMode && !LevelManager.GodMode)
		{
			BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();
			
			//Not dead yet
			if (BraveLord.GetComponent<Renderer>().enabled)
			{
				// This is set before the kill so that any later call returns at the check at the
				// top of HitEvent instead of killing again.
				DisableCollisions = true;
				
				// Herbicide alone absorbs the hit silently; only the shield branch plays the hit
				// sound.
				if (!BraveLord.ItemEffects.MagicShield_Enabled && !BraveLord.ItemEffects.Herbicide_Enabled)
				{
					BraveLord.KillerBullet = BulletTypes.DeathRay;
					// Kill gets true or false with even odds.
					BraveLord.Kill(Random.Range(0, 2) == 0 ? true : false);
				}
				else if (BraveLord.ItemEffects.MagicShield_Enabled)
				{
					LevelManager.PlaySoundAt(BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f);
				}
			}
		}
	}
	
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (other.tag == "player_hitbox")
		{
			if (collisions >= 1) return;
			collisions++;
		}
		
		HitEvent(other, false);
	}
}
