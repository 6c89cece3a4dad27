/*
 * Moves a bouncing fireball: Start launches it diagonally downward, and spooky variants ease up to
 * full speed over eleven steps. OnTriggerEnter2D reflects it off the free sides of blocks and
 * counts bounces up to a random limit. Repeating invokes spawn flame, smoke and aura children.
 * Update pauses physics while MainSetup.FrozenTime is set and flips the sprite to face the
 * direction of travel. Ending cases go through DieOff, which plays the "destroy" animation whose
 * event OnDiedOff removes the object. Touching the player kills them unless a magic shield or
 * temporary invulnerability applies.
 */
using UnityEngine;
using System.Collections;

public class Fireball_Controller : MonoBehaviour {

	private SpriteRenderer Current_Renderer;
	private Rigidbody2D Current_Rigidbody;
	private Animator Current_Animator;
	private GameObject CurrentFlameParticles;
	private GameObject CurrentSmokeParticles;

	public Sprite[] AnimFrames;
	[HideInInspector]
	public bool Frozen = false;
	private Vector2 savedVelocity;
	public Transform FireAura_Effect;
	[HideInInspector]
	public bool DyingOff = false;
	public float Speed = 0.6f;
	/// <summary>
	/// Number of successful bounces so far, checked against MaxBounces before each new bounce.
	/// </summary>
	private int BounceCount;
	public int MinBounces = 5;
	/// <summary>
	/// Start replaces this with a rolled limit; Random.Range with ints excludes its maximum, so the
	/// +1 makes 5 and 15 give a value from 5 to 15 inclusive.
	/// </summary>
	public int MaxBounces = 15;
	/// <summary>
	/// Side of the previous bounce; another hit on the same side is ignored, so overlapping
	/// triggers on one face bounce only once.
	/// </summary>
	private string LastBounceDir = "none";
	[HideInInspector]
	public bool StartToRight = false;
	public BraveLordController BraveLord;

	IEnumerator Start () {
		Current_Renderer = GetComponent<SpriteRenderer>();
		Current_Rigidbody = GetComponent<Rigidbody2D>();
		Current_Animator = GetComponent<Animator>();
		// Start "burning up" particles.
		InvokeRepeating("Fire_Burst", 0.01f, 1.5f);
		// Start particles for fire glow/aura effect.
		InvokeRepeating("Fire_Aura_Glow", 0.01f, 0.025f);
		// Get a random number of bounces.
		MaxBounces = Random.Range(MinBounces, MaxBounces + 1);
		// Check if we're doing a spooky fireball.
		if (this.name.Contains("Spooky")) {
			// Update position to be behind enemies and scenary.
			transform.position = new Vector3 (transform.position.x, transform.position.y, -0.1f);
			// Update the facing direction.
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, (StartToRight ? 180 : 0), transform.localEulerAngles.z);
			// Start spooky rattle effect.
			InvokeRepeating("SpookyRattle", 0.01f, 0.15f);
			// Brief delay before following player.
			yield return new WaitForSeconds(0.015f);
			// Approach player.
			int angle_frames = 10;
			for (int i = 0; i <= angle_frames; i++) {
				// acc = 1 - cos(i/10 * 90°) rises from 0 at i=0, to about 0.29 at i=5, to 1 at
				// i=10, so speed eases up to Speed over about 0.55 s.
				float acc = (-1 * Mathf.Cos((float)i / angle_frames * 90 * Mathf.Deg2Rad) + 1);
				// Horizontal sign comes from StartToRight; vertical is always downward.
				Current_Rigidbody.velocity = new Vector2(Speed * acc * (StartToRight ? 1 : -1), (Speed * acc) * -1);
				yield return new WaitForSeconds(0.05f);
			}
		} else {
			// Do normal fly-off.
			Current_Rigidbody.velocity = new Vector2(Speed * (StartToRight ? 1 : -1), Speed * -1);
		}
	}

	void Update () {
		// Stop velocity and animations when interactions are frozen (i.e. when viewing gallery images).
		if (!Frozen && Current_Rigidbody.simulated && MainSetup.FrozenTime) {
			// Velocity is stored before simulation is switched off and is put back when frozen
			// time ends.
			savedVelocity = Current_Rigidbody.velocity;
			Current_Rigidbody.simulated = false;
			Frozen = true;
		} else if (Frozen && !MainSetup.FrozenTime) {
			Frozen = false;
			Current_Rigidbody.simulated = true;
			Current_Rigidbody.velocity = savedVelocity;
		}
		// Update flame facing direction to always match fire travel path.
		if (Current_Rigidbody.velocity.x < 0) {
			// Y rotation 0 faces left and 180 faces right; zero horizontal velocity keeps the
			// current facing.
			if (transform.localEulerAngles.y != 0) {
				transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0, transform.localEulerAngles.z);
			}
		} else if (Current_Rigidbody.velocity.x > 0) {
			if (transform.localEulerAngles.y != 180) {
				transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 180, transform.localEulerAngles.z);
			}
		}
		// Remove fireballs when BraveLord isn't alive.
		if (MainSetup.Explosion || BraveLord == null) {
			// DieOff acts only once because of the DyingOff guard, so calling it every frame here
			// is harmless.
			DieOff();
		}
	}

	public void DieOff () {
		if (!DyingOff) {
			DyingOff = true;
			// Stop burning particles.
			if (!this.name.Contains("Spooky")) {
				// Only the emitter from the latest Fire_Burst is referenced and destroyed.
				Destroy(CurrentFlameParticles);
			}
			// Stop velocity.
			Current_Rigidbody.velocity = Vector2.zero;
			// Play dying off animation.
			Current_Animator.GetComponent<Animator>().Play("destroy");
		}
	}

	// ANIMATION EVENT:
	void OnDiedOff () {
		Destroy(gameObject);
	}

	void SpookyRattle () {
		if (!MainSetup.FrozenTime) {
			// Alternates between the first two frames every 0.15 s, so AnimFrames needs at least
			// two entries.
			Current_Renderer.sprite = (Current_Renderer.sprite == AnimFrames[0] ? AnimFrames[1] : AnimFrames[0]);
		}
	}

	void Fire_Burst () {
		if (!MainSetup.FrozenTime) {
			// Flames.
			if (!this.name.Contains("Spooky")) {
				// A new emitter is made every 1.5 s and CurrentFlameParticles is overwritten each
				// time; parenting keeps it moving with the fireball.
				CurrentFlameParticles = (GameObject) Instantiate (Resources.Load("Prefabs/Emitters/Fireball Flames", typeof(GameObject)), Vector3.zero, Quaternion.identity);
				CurrentFlameParticles.transform.parent = this.transform;
				CurrentFlameParticles.transform.localScale = Vector3.one;
				CurrentFlameParticles.transform.localPosition = new Vector3(0, 0, 0);
				CurrentFlameParticles.GetComponent<Particles2D>().radius = 0.02f;
				CurrentFlameParticles.GetComponent<Particles2D>().rate = 60;
				CurrentFlameParticles.GetComponent<Particles2D>().maxParticles = 15;
				CurrentFlameParticles.GetComponent<Particles2D>().Begin();
				// Smoke.
				CurrentSmokeParticles = (GameObject) Instantiate (Resources.Load("Prefabs/Emitters/Burning Mini Smoke", typeof(GameObject)), Vector3.zero, Quaternion.identity);
				CurrentSmokeParticles.transform.parent = this.transform;
				CurrentSmokeParticles.transform.localScale = Vector3.one;
				CurrentSmokeParticles.transform.localPosition = new Vector3(0, 0, 0);
				CurrentSmokeParticles.GetComponent<Particles2D>().rate = 3;
				CurrentSmokeParticles.GetComponent<Particles2D>().maxParticles = 20;
				CurrentSmokeParticles.GetComponent<Particles2D>().Begin();
			} else {
				// Flames.
				CurrentFlameParticles = (GameObject) Instantiate (Resources.Load("Prefabs/Emitters/Spooky Flames", typeof(GameObject)), Vector3.zero, Quaternion.identity);
				CurrentFlameParticles.transform.parent = this.transform;
				CurrentFlameParticles.transform.localScale = Vector3.one;
				CurrentFlameParticles.transform.localPosition = new Vector3(0, 0, 0);
				CurrentFlameParticles.GetComponent<Particles2D>().Begin();
			}
		}
	}

	void Fire_Aura_Glow () {
		if (!MainSetup.FrozenTime) {
			// Every 0.025 s a copy of the current sprite is placed at a small random offset, drawn
			// behind it at sortingOrder -1 and scaled by the fireball's own scale.
			Transform fire_aura = Instantiate (FireAura_Effect, Vector3.zero, Quaternion.identity);
			fire_aura.transform.parent = this.transform;
			float slight_jitter = 0.015f;
			fire_aura.transform.localPosition = new Vector3(Random.Range(-slight_jitter, slight_jitter), Random.Range(-slight_jitter, slight_jitter), 0.01f);
			fire_aura.transform.localScale = new Vector3(fire_aura.transform.localScale.x * transform.localScale.x, fire_aura.transform.localScale.y * transform.localScale.y, fire_aura.transform.localScale.z);
			fire_aura.GetComponent<SpriteRenderer>().sortingOrder = -1;
			fire_aura.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		// Leaving an area-switcher trigger ends the fireball.
		if (other.tag == "area_switcher") {
			DieOff();
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (DyingOff) {
			return;
		}
		// Check for collisions on blocks.
		if (other.tag == "block") {
			// fade out and die after max bounces.
			if (BounceCount >= MaxBounces) {
				DieOff();
				return;
			}
			// invert the direction by firing off in the opposite direction of where it was hit on the block.
			Block hit_block = other.transform.root.gameObject.GetComponent<Block>();
			Vector2 box_extents = hit_block.GetComponent<SpriteRenderer>().bounds.extents;
			Vector3 fireball_pos = transform.position;
			Vector3 block_pos = other.transform.root.transform.position;
			// The side is found by comparing position with the block centre plus or minus its
			// sprite half-extents: a block at y=1 with extent 0.08 and a fireball at y=1.09 counts
			// as top. At corners several flags can be true, and the order top, bottom, right, left
			// decides.
			bool hit_on_top = fireball_pos.y >= block_pos.y + box_extents.y;
			bool hit_on_bottom = fireball_pos.y <= block_pos.y - box_extents.y;
			bool hit_on_right = fireball_pos.x >= block_pos.x + box_extents.x;
			bool hit_on_left =fireball_pos.x <= block_pos.x - box_extents.x;
			// Keeps the current travel sign on the axis not being reflected; zero velocity counts
			// as negative.
			float right_left_multiplier = (Current_Rigidbody.velocity.x > 0 ? 1 : -1);
			float top_bottom_multiplier = (Current_Rigidbody.velocity.y > 0 ? 1 : -1);
			// A bounce needs the block to mark that side free; a contact on a blocked side, or one
			// not outside any edge, ends the fireball.
			if (hit_on_top && hit_block.TopIsFree) {
				if (LastBounceDir == "top") {
					// Returning here also skips the player and field checks below for this
					// contact.
					return;
				}
				Current_Animator.GetComponent<Animator>().Play("bounce_h");
				Current_Rigidbody.velocity = new Vector2(Speed * right_left_multiplier, Speed);
				LastBounceDir = "top";
				BounceCount += 1;
			} else if (hit_on_bottom && hit_block.BottomIsFree) {
				if (LastBounceDir == "bottom") {
					return;
				}
				Current_Animator.GetComponent<Animator>().Play("bounce_h");
				Current_Rigidbody.velocity = new Vector2(Speed * right_left_multiplier, Speed * -1);
				LastBounceDir = "bottom";
				BounceCount += 1;
			} else if (hit_on_right && hit_block.RightIsFree) {
				if (LastBounceDir == "right") {
					return;
				}
				Current_Animator.GetComponent<Animator>().Play("bounce_v");
				Current_Rigidbody.velocity = new Vector2(Speed, Speed * top_bottom_multiplier);
				LastBounceDir = "right";
				BounceCount += 1;
			} else if (hit_on_left && hit_block.LeftIsFree) {
				if (LastBounceDir == "left") {
					return;
				}
				Current_Animator.GetComponent<Animator>().Play("bounce_v");
				Current_Rigidbody.velocity = new Vector2(Speed * -1, Speed * top_bottom_multiplier);
				LastBounceDir = "left";
				BounceCount += 1;
			} else {
				DieOff();
				return;
			}
		}
		// Don't do interactions when game is frozen (i.e. when viewing gallery images).
		if (!MainSetup.FrozenTime) {
			// Spooky flames die off in anti-magic fields.
			if (other.tag == "anti_magic_field" && this.name.Contains("Spooky")) {
				DieOff();
			}
			// Check for collision on players.
			if (other.tag == "ninghio") {
				NinghioController ninghio_controller = other.transform.gameObject.GetComponent<NinghioController>();
				ninghio_controller.OnHit();
				DieOff();
			}
			if (other.tag == "player_hitbox") {
				BraveLordController hit_brave_lord = other.transform.root.gameObject.GetComponent<BraveLordController>();
				// Only a visible, non-invulnerable BraveLord counts; the fireball dies even when
				// the magic shield stops the kill.
				if (hit_brave_lord != null && hit_brave_lord.GetComponent<Renderer>().enabled && !hit_brave_lord.Temp_Invulnerability) {
					if (!hit_brave_lord.ItemEffects.MagicShield_Enabled) {
						if (!this.name.Contains("Spooky")) {
							// The death-kind flag is set before Kill(false) is called.
							hit_brave_lord.BurningDeath = true;
						} else {
							hit_brave_lord.SpookyKilled = true;
						}
						hit_brave_lord.Kill(false);
					}
					DieOff();
				}
			}
		}
	}
}
