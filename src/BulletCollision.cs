/*
 * Routes a bullet's trigger contacts into one handler, HitEvent, which looks at the other
 * collider's tag, name and components and then makes the root BulletController hit, break, sink or
 * be picked up, or damages bosses, enemies, hats and the player. Start has to run first, because
 * it caches that controller from the transform root and destroys the parent object when the root
 * has none. Enter calls HitEvent with trigger_exit false and Exit calls it with true, while Stay
 * does so only for heavy fruit touching the player. Some sections act only on entry and others
 * only on exit, and the collisions, EnteredHat and PauseCollisions fields carry state between
 * these events.
 */
using UnityEngine;
using System.Collections;

public class BulletCollision : MonoBehaviour
{
	int collisions;
	BraveLordController BraveLord;
	BulletController Bullet;
	/// <summary>
	/// Set for 0.15 s by DoPauseCollisions after a heavy fruit is kicked off the player, so the
	/// freeze and kick branches do not fire again at once.
	/// </summary>
	bool PauseCollisions;
	/// <summary>
	/// Set once a hat is handled, so a later exit from the same hat does not handle it again; Start
	/// is the only place that clears it.
	/// </summary>
	bool EnteredHat;
	
	void Start()
	{
		collisions = 0;
		PauseCollisions = false;
		EnteredHat = false;
		// The controller is read from the root, so this collider can sit anywhere below it in the
		// bullet hierarchy.
		Bullet = this.transform.root.gameObject.GetComponent<BulletController>();
		if(Bullet == null){
			Destroy(this.transform.parent.gameObject);
		}
	}
	
	/// <summary>
	/// The sections below are separate ifs, not else-ifs, so one contact can run several of them;
	/// for example, a block entry can both stop the bullet and shake a bush.
	/// </summary>
	void HitEvent(Collider2D other, bool trigger_exit){
		HatInternal hat = other.transform.gameObject.GetComponent<HatInternal>();
		Rigidbody2D B_Rigid = Bullet.GetComponent<Rigidbody2D>();
		
		// Solid terrain (blocks, lava, platforms and objects whose name contains "Mascarone")
		// stops the bullet, but only on entry.
		if(other.tag == "block" || other.tag == "lava" || other.tag == "platform" || other.gameObject.name.Contains("Mascarone")){
			if(!trigger_exit){
				if(other.tag == "block" && other.gameObject.GetComponent<Block>() != null)
				{
					var blk = other.gameObject.GetComponent<Block>();
					bool sameblock = false;
					// The lookup throws when the bullet has no parent trap or that trap has no
					// Bullet_Trap; the empty catch then leaves sameblock false, so the block
					// counts as foreign.
					try
					{
						sameblock = Bullet.ParentTrap.GetComponent<Bullet_Trap>().CurrentBlock.GetInstanceID() == other.gameObject.GetInstanceID();
					}
					catch (System.Exception)
					{
					}
					
					// A bullet passes through the block its own trap sits in, while key, coin and
					// gem bullets stop on any block.
					if(!sameblock || Bullet.BulletType == BulletTypes.LevelKey || Bullet.BulletType == BulletTypes.Coin || Bullet.BulletType == BulletTypes.Gem)
					{
						// A shaking block is ignored until the bullet has flown more than ten
						// times sensible_distance; with a sensible_distance of 0.5 that is past 5
						// units.
						if(!blk.Shaking || Bullet.distance_traveled > Bullet.sensible_distance*10){
							Bullet.Hit(true, other);
						}
					}
					
				}
				else
				{
					Bullet.Hit(true, other);
				}
			}
		}

		// While the bullet is still within sensible_distance of its launch point, touching the
		// bush block of its own trap shakes that bush.
		if(other.tag == "block" && !trigger_exit && Bullet.distance_traveled < Bullet.sensible_distance){
			Block BLK = other.gameObject.GetComponent<Block>();
			if(BLK != null && (BLK.TileType == BlockTileset.GardenBushH || BLK.TileType == BlockTileset.GardenBushV)){
				
				try
				{
					if(Bullet.ParentTrap.GetComponent<Bullet_Trap>().CurrentBlock.GetInstanceID() == other.gameObject.GetInstanceID())
					{
						BLK.Shake();
					}
				}
				catch (System.Exception)
				{
				}
				
			}
		}
		
		if(other.tag == "anti_magic_field" && Bullet.CurrentBullet.Magic && !Bullet.broken && !trigger_exit)
		{
			Bullet.Hit(true);
		}
		if(other.tag == "helper" && other.gameObject.name.Contains("WaterArea") && !Bullet.broken && !trigger_exit)
		{
			// The splash is placed at the bullet's x and 0.13 above the water object's y.
			Particles2D Par = GameObject.Instantiate(Bullet.WaterSplashEmitter,
				new Vector3(Bullet.transform.position.x, other.transform.position.y + 0.13f, Bullet.transform.position.z),
				Quaternion.identity).GetComponent<Particles2D>();
			Par.maxParticles = 30;
			Par.spread = 50;
			Par.radius = 0.03f;
			Par.radius_y = 0.01f;
			Par.Begin();
			
			// Magic bullets break in water; any other bullet sinks, with its collider disabled so
			// that it makes no further contacts.
			if(Bullet.CurrentBullet.Magic)
			{
				Bullet.Hit(true);
			}
			else
			{
				LevelManager.PlaySoundAt( Bullet.water_sound, transform.position, Random.Range(1f,1.5f), 0.8f );
				Collider2D Col = Bullet.CurrentBullet.GetComponent<Collider2D>();
				if(Col != null)
				{
					Col.enabled = false;
				}
				B_Rigid.angularVelocity = 0;
				// A falling bullet gets a sixth of its gravity and a twentieth of its speed and
				// vanishes after 0.08 s; a bullet with no positive gravity keeps a third of its
				// speed and lasts 0.4 s.
				if(B_Rigid.gravityScale > 0){
					B_Rigid.gravityScale /= 6f;
					B_Rigid.velocity /= 20f;
					Bullet.Disappear(0.08f);
				}else{
					B_Rigid.velocity /= 3f;
					Bullet.Disappear(0.4f);
				}
			
			}
		}
		
		// Only non-reward bullets past sensible_distance hurt bosses, and the boss kind is picked
		// by a substring of the collider's name.
		if(other.tag == "Boss" && !Bullet.IsBossReward && Bullet.distance_traveled > Bullet.sensible_distance && !Bullet.broken){
			if(other.gameObject.name.Contains("Archer")){
				BossArcherController AC = other.transform.root.gameObject.GetComponent<BossArcherController>();
				// The bullet breaks only when Damage returns true; otherwise it flies on.
				if(AC.Damage()){
					Bullet.Hit(true);
				}
			}else if(other.gameObject.name.Contains("Child")){
				BossFireChildController BC = other.transform.root.gameObject.GetComponent<BossFireChildController>();
				if(!BC.DeSpawning && !BC.Trapped && BC.FireChildRenderer.enabled && !BC.Immortal){
					BC.OnBulletHit();
					// The fire child is pushed along the bullet's travel: vertically for ground
					// bullets, by facingDown, and horizontally for the others, by facingRight.
					if(Bullet.isGround){
						BC.Move(Bullet.facingDown ? Vector3.down : Vector3.up, BC.DoMove);
					}else{
						BC.Move(Bullet.facingRight ? Vector3.right : Vector3.left, BC.DoMove);
					}
					Bullet.Hit(true, other);
				}
			}else if(other.gameObject.name.Contains("Siren") && Bullet.BulletType == BulletTypes.FruitHeavy){
				LevelManager.PlaySoundAt(Bullet.CurrentBullet.hit_sound, Bullet.CurrentBullet.transform.position, Random.Range(0.8f, 0.95f));
				Bullet.CurrentBullet.Breaks = true;
				Bullet.Hit(false, other);
				other.gameObject.GetComponent<BossSirenController>().Damage();
			}
		}
		
		// On leaving a block while moving, or for a spike, a slime splat on the side that matches
		// the bullet's direction is removed and the bullet breaks.
		if(other.tag == "block" && trigger_exit && !Bullet.broken && (Bullet.GetComponent<Rigidbody2D>().velocity.magnitude != 0 || this.transform.parent.tag == "spike"))
		{
			if(other.gameObject.GetComponent<Block>() != null && other.gameObject.GetComponent<Block>().SlimeSplat.CurrentlySplatted(Bullet.facingRight, Bullet.facingDown, Bullet.isGround))
			{
				other.gameObject.GetComponent<Block>().SlimeSplat.RemoveSplat(Bullet.facingRight, Bullet.facingDown, Bullet.isGround);
				Bullet.distance_traveled = 100;
				Bullet.Hit(true);
			}
		}
		
		// A hat is hit only by an unfrozen bullet that is not resting (heavy fruit also needs a
		// speed of at least 1.5) and that is either a bullet past sensible_distance or a spike.
		if(!Bullet.Frozen && hat != null && hat.Removes && !Bullet.Stopped_RestingBullet && (Bullet.BulletType != BulletTypes.FruitHeavy || B_Rigid.velocity.magnitude >= 1.5f) && ((this.transform.parent.tag == "bullet" && Bullet.distance_traveled > Bullet.sensible_distance) || this.transform.parent.tag == "spike")){
			// An exit counts only when no entry was handled before, so an entry followed by an
			// exit handles the hat once.
			if(!trigger_exit || (trigger_exit && !EnteredHat))
			{
				EnteredHat = true;
				// The hat's collider sits two levels below the object that carries
				// BraveLordController.
				BraveLord = other.transform.parent.transform.parent.gameObject.GetComponent<BraveLordController>();
				if(!BraveLord.ItemEffects.MagicShield_Enabled && !BraveLord.ItemEffects.ProjectEast_Enabled)
				{
					// Ground bullets take the hat only when they face down.
					if(!Bullet.isGround || Bullet.facingDown)
					{
						if(Bullet.BulletType == BulletTypes.ArrowRottenStake)
						{
							LevelManager.PlaySoundAt(Bullet.CurrentBullet.custom_sound, Bullet.transform.position);
							Bullet.Hit(true);
						}else{
							if(BraveLord.LoseHat())
							{
								hat.BreakSound();
							}
							// Without BreaksBullets the hat is still lost but the bullet keeps
							// going.
							if(hat.BreaksBullets)
							{
								hat.OnBreak();
								Bullet.Hit(true);
							}
						}
					}
				}
				// The magic shield breaks bullets but not spikes.
				if(BraveLord.ItemEffects.MagicShield_Enabled && this.transform.parent.tag != "spike")
				{
					LevelManager.PlaySoundAt( BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f );
					Bullet.Hit(true);
				}
			}
		}
		
		if(other.tag == "ninghio" && !Bullet.broken && Bullet.distance_traveled > Bullet.sensible_distance)
		{
			NinghioController NH = other.transform.gameObject.GetComponent<NinghioController>();
			if(!Bullet.Frozen)
			{
				NH.OnHit();
				Bullet.Hit(true, other);
			}
		}
		
		if(	other.tag == "player_hitbox"){
		if(!MainSetup.GotKey && !Bullet.broken
			&& (Bullet.distance_traveled > Bullet.sensible_distance || this.transform.parent.tag == "spike")){
		 	// The player is spared in benchmark or god mode, while not rendered, or during
		 	// temporary invulnerability.
		 	if(!TrapController.BenchmarkMode && !LevelManager.GodMode) {
				BraveLord = other.transform.parent.gameObject.GetComponent<BraveLordController>();
				if(BraveLord != null && BraveLord.GetComponent<Renderer>().enabled && !BraveLord.Temp_Invulnerability) {
				if(Bullet.BulletType == BulletTypes.LevelKey && !Bullet.Frozen){
					// Checking for the "got key" state stops a second pickup while that animation
					// plays; the raised sorting orders draw the player, hat and hands in front.
					if(!BraveLord.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("got key")){
						LevelManager.PlaySoundAt(Bullet.CurrentBullet.custom_sound, Bullet.transform.position);
						BraveLord.GetComponent<Animator>().Play("got key");
						BraveLord.GetComponent<Renderer>().sortingOrder = 4;
						BraveLord.CurrentHat.GetComponent<Renderer>().sortingOrder = 4;
						BraveLord.Hands.GetComponent<Renderer>().sortingOrder = 6;
						LootMenu.PickupKey();
						MainSetup.GotKey = true;
						SteamAchievements.UnlockSteamAchievement("ACH_BE_GENTLE");
						// The rank is saved only for rank "B" outside the editor, and a Passage
						// room is exited after 0.5 s.
						if(LevelManager.CurrentRoomSelectedRank == "B" && !GUISetup.editor_enabled)
						{
							LevelManager.SaveRank();
						}
						// Unity's Destroy takes effect at the end of the frame, so the lines after
						// it still run.
						Destroy(this.transform.root.gameObject);
						if(LevelManager.CurrentRoomType == RoomTypes.Passage)
						{
							MainSetup.DoExitRoomDelayed = 0.5f;
						}
					}
				}else if(Bullet.BulletType == BulletTypes.Coin && !Bullet.Frozen){
						LevelManager.PlaySoundAt(Bullet.CurrentBullet.custom_sound, Bullet.transform.position);
						LootMenu.PickupCoin();
						Destroy(this.transform.root.gameObject);
						SteamAchievements.UnlockSteamAchievement("ACH_HEART_GOLD");
						GameObject Part = GameObject.Instantiate(Resources.Load("Prefabs/Emitters/Glint Sparks",
						typeof(GameObject)),new Vector3(this.transform.position.x, this.transform.position.y),
						Quaternion.identity) as GameObject;
						Part.GetComponent<Particles2D>().Begin();
				}else if(Bullet.BulletType == BulletTypes.Gem && !Bullet.Frozen){
						LevelManager.PlaySoundAt(Bullet.CurrentBullet.custom_sound, Bullet.transform.position);
						LootMenu.PickupGem();
						Destroy(this.transform.root.gameObject);
						SteamAchievements.UnlockSteamAchievement("ACH_DIAM_UNBREAK");
						GameObject Part = GameObject.Instantiate(Resources.Load("Prefabs/Emitters/Gem Glittering",
						typeof(GameObject)),new Vector3(this.transform.position.x, this.transform.position.y),
						Quaternion.identity) as GameObject;
						Part.GetComponent<Particles2D>().Begin();
				}else{
					// Heavy fruit that is resting, or slower than 1.5 after ten times
					// sensible_distance, acts as an obstacle: a fruit still moving faster than
					// 0.01 is made kinematic, harmless and still.
					if(Bullet.BulletType == BulletTypes.FruitHeavy &&
						(Bullet.Stopped_RestingBullet || 
						(Bullet.distance_traveled > Bullet.sensible_distance*10 && Mathf.Abs(B_Rigid.velocity.magnitude) < 1.5f))){
						if(!Bullet.Frozen){
							if(Mathf.Abs(B_Rigid.velocity.magnitude) > 0.01f && !B_Rigid.isKinematic && !PauseCollisions){
								Bullet.Harmless = true;
								B_Rigid.isKinematic = true;
								B_Rigid.velocity = Vector2.zero;
							}
							// A player falling onto the fruit (y velocity below -0.1 and not
							// grounded) breaks it.
							if (BraveLord.GetComponent<Rigidbody2D>().velocity.y < -0.1f && !BraveLord.grounded) {
								LevelManager.PlaySoundAt(Bullet.CurrentBullet.hit_sound, Bullet.CurrentBullet.transform.position, Random.Range(0.8f, 0.95f));
								Bullet.CurrentBullet.Breaks = true;
								Bullet.Hit(false, other);
							} else {
									// Otherwise the fruit is kicked: 60 up and 25 away from the
									// player, so a player at x 2 pushes a fruit at x 3 by +25.
									if(B_Rigid.isKinematic && !PauseCollisions){
										StartCoroutine(DoPauseCollisions());
										B_Rigid.isKinematic = false;
										Bullet.CurrentBullet.gameObject.GetComponent<Collider2D>().enabled = true;
										B_Rigid.AddForce(new Vector2((BraveLord.transform.position.x <= Bullet.CurrentBullet.transform.position.x) ? 25f : -25f, 60));
										LevelManager.PlaySoundAt(Bullet.CurrentBullet.custom_sound, Bullet.transform.position,Random.Range(1.2f,1.5f), 1, 1);
										BraveLord.Shake(10f, 0.4f, true);
									}
								}
						}
					} else if(!Bullet.Frozen){
						// Heavy fruit that is still moving fast is deadly and breaks on contact.
						if(Bullet.BulletType == BulletTypes.FruitHeavy)
						{
							Bullet.CurrentBullet.Breaks = true;
						}
						// A kill needs no magic shield and either a non-spike bullet or
						// DeadlySpikeCollision returning true.
						if(!BraveLord.ItemEffects.MagicShield_Enabled && (this.transform.parent.tag != "spike" || DeadlySpikeCollision()))
						{
							if(Bullet.BulletType != BulletTypes.ArrowRottenStake && !Bullet.Harmless)
							{
								Bullet.Hit(false, other);
								// A fire arrow causes a burning death when its first child has
								// more than one child of its own.
								if(Bullet.BulletType == BulletTypes.ArrowFire && Bullet.transform.GetChild(0).transform.childCount > 1)
								{
									BraveLord.BurningDeath = true;
								}
								BraveLord.KillerBullet = Bullet.BulletType;
								BraveLord.Kill(Bullet.facingRight);
							}else{
								LevelManager.PlaySoundAt(Bullet.CurrentBullet.custom_sound, Bullet.transform.position);
								Bullet.Hit(true, other);
							}
						}else if(this.transform.parent.tag != "spike"){
							LevelManager.PlaySoundAt( BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f );
							Bullet.Hit(true, other);
						}
					}
				 }
				}
			}
		}
		}
	}
	
	IEnumerator DoPauseCollisions()
	{
		PauseCollisions = true;
		yield return new WaitForSeconds(0.15f);
		PauseCollisions = false;
	}
	
	/// <summary>
	/// The checks run in order and the first match wins; Herbicide retracts the spike as a side
	/// effect. This relies on BraveLord having just been set by the player_hitbox branch.
	/// </summary>
	bool DeadlySpikeCollision()
	{
		if(this.transform.parent.tag != "spike"){ return false; }
		if(MainSetup.FrozenTime){ return false; }
		if(BraveLord.ItemEffects.Herbicide_Enabled)
		{
			Bullet.GetComponent<BulletController>().RetractSpike();
			return false;
		}
		// A spike is harmless during "pre_start" and deadly during "start".
		if(Bullet.CurrentBullet.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("pre_start"))
		{
			return false;
		}
		if(Bullet.CurrentBullet.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("start"))
		{
			return true;
		}
		// A grounded upward spike kills a player falling faster than 0.1, a downward one kills any
		// player not falling that fast, and non-ground spikes are always deadly.
		if(Bullet.isGround){
			if(!Bullet.facingDown && BraveLord.GetComponent<Rigidbody2D>().velocity.y < -0.1f){ return true; }
			if(Bullet.facingDown && BraveLord.GetComponent<Rigidbody2D>().velocity.y > -0.1f){ return true; }
		}else{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The collisions counter is skipped here, so a heavy fruit re-runs the player logic on every
	/// step of contact, which lets it freeze and then be kicked.
	/// </summary>
	void OnTriggerStay2D(Collider2D other){
		if(Bullet.BulletType == BulletTypes.FruitHeavy && other.tag == "player_hitbox"){
			HitEvent(other, false);
		}
	}
	
	void OnTriggerEnter2D(Collider2D other){
		// Every player_hitbox entry counts, but only the first is handled until the exits bring the
		// count back to zero, so overlapping hitbox colliders cannot run HitEvent twice for a touch.
		if(other.tag == "player_hitbox"){collisions++; if(collisions > 1){ return; }}
		
		HitEvent(other, false);
	}
	
	void OnTriggerExit2D(Collider2D other){
		// Every hitbox exit decrements, matching the increment of its entry; the exit still
		// reaches HitEvent with trigger_exit set.
		if(other.tag == "player_hitbox"){ collisions--; }
		HitEvent(other, true);
	}
}
