using UnityEngine;

/// <summary>
/// Trigger handler on a child of a boss arrow. It handles bounce, plunge and vanish effects, hat
/// breaking, and killing the player.
/// </summary>
public class BossArcher_Weapon_Collision : MonoBehaviour {

	int collisions;

	// brave lord
	BraveLordController BraveLord;

	// "this" boss weapon
	BossArcher_Weapon_Controller Weapon;

	void Start() {

		collisions = 0;

		// Requires a parent; without the controller the parent is destroyed, and HitEvent would
		// throw on a null Weapon.
		Weapon = transform.parent.gameObject.GetComponent<BossArcher_Weapon_Controller>();

		// if there is no parent, destroy object instead
		if (Weapon == null)
			Destroy(transform.parent.gameObject);
	}

	void HitEvent(Collider2D other, bool trigger_exit) {

		// look for hats
		HatInternal hatInternal = other.transform.gameObject.GetComponent<HatInternal>();

		// The bounce hitbox is matched by both the "helper" tag and a name substring, and only on
		// enter.
		if (other.tag == "helper" && other.gameObject.name.Contains("SloppyHitArea") && !trigger_exit) {
			
			if (!Weapon.GetComponent<Rigidbody2D>().isKinematic) {
				// bounce
				Weapon.Bounce ();
			}
			
		} else {

			if (other.tag == "block" && !trigger_exit && !Weapon.GetComponent<Rigidbody2D>().isKinematic && !Weapon.Bouncing) {

				// Spooky arrows plunge only into blocks below y 0.28.
				if (!Weapon.name.Contains("Spooky") || other.transform.position.y < 0.28f)
					// plunge into block
					Weapon.Plunge (other);

			}

		}

		// spooky arrow, kill and vanish
		if (other.tag == "anti_magic_field" && Weapon.name.Contains("Spooky") && !trigger_exit) {
			Weapon.Plunged = true;
			Weapon.BeginVanish();
		}

		// cancel if collided with a hat
		if (hatInternal != null) {
			if (!trigger_exit && hatInternal.Removes && !Weapon.Plunged && !Weapon.Frozen) {

				// get brave lord
				BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();

				// Either shield item stops the hat loss. Only MagicShield also plays a hit sound.
				if ( ! ( BraveLord.ItemEffects.MagicShield_Enabled || BraveLord.ItemEffects.ProjectEast_Enabled) ) {

	                if (BraveLord.LoseHat())
	                    hatInternal.BreakSound();

	                if (hatInternal.BreaksBullets)
	                    hatInternal.OnBreak();

				} else if (BraveLord.ItemEffects.MagicShield_Enabled) {
                        
                    LevelManager.PlaySoundAt(BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f);

				}

            }

		}

		// kill
		if (other.tag == "player_hitbox" && !trigger_exit && !TrapController.BenchmarkMode && !LevelManager.GodMode && !Weapon.Plunged && !Weapon.Frozen) {
			
			BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();
			
			// A hidden player renderer blocks the kill.
			if (BraveLord.GetComponent<Renderer>().enabled) {
				
				if (!BraveLord.ItemEffects.MagicShield_Enabled) {
					
           			BraveLord.SpookyKilled = Weapon.name.Contains("Spooky");
					
                    BraveLord.Kill(UnityEngine.Random.Range( 0, 2 ) == 0 ? true : false );
                
            	} else {

                    LevelManager.PlaySoundAt(BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f);

				}
			}
		}			

	}
	
	void OnTriggerEnter2D(Collider2D other)
	{

		// kill invoke
		if (other.tag == "player_hitbox") {
			// Every player_hitbox entry is counted, and only the first passes until the exits bring
			// the count back to 0, preventing repeat kills while overlapping.
			collisions += 1;
			if (collisions > 1)
				return;
		}


		HitEvent (other, false);
	
	}

	void OnTriggerExit2D(Collider2D other)
	{

		// kill invoke
		if (other.tag == "player_hitbox")
			collisions -= 1;


		HitEvent (other, true);

	}
}
