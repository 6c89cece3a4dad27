/*
 * Controls a boss-fired weapon projectile through its flight, landing and removal, driven by the
 * global flags in MainSetup. Update pauses and resumes the rigidbody when traps are paused, and
 * destroys the object once it leaves the screen. Bounce and Floppy knock the weapon aside, and
 * Plunge embeds it in the collider it hit and later plays the vanish animation. A repeating invoke
 * spawns ghost trail copies of the sprite until the renderer is disabled.
 */
using System.Collections;
using UnityEngine;

public class BossArcher_Weapon_Controller : MonoBehaviour {
	public Transform Ghost_Effect;
	public bool Plunged;
	public bool Bouncing = false;
	public AudioClip hit_sound;
	[HideInInspector]
	public bool Frozen;

	/// <summary>
	/// Velocities stored when traps pause, so they can be restored on resume.
	/// </summary>
	private Vector2 savedVelocity;
	private float savedAngularVelocity;

	private Animator anim;
	private Rigidbody2D WeaponRigidbody;
	private int spark_counter = 0;


	private void Start() {
		anim = GetComponent<Animator>();
		WeaponRigidbody = gameObject.GetComponent<Rigidbody2D>();
		Plunged = false;
		Bouncing = false;


		EnableAura();

		var sr = GetComponent<SpriteRenderer>();
		// Only alpha is zeroed, so the sprite starts fully transparent while keeping its RGB tint.
		sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 0.0f);
	}

	private void Update() {
		// Checked every frame before anything else, so once the boss is beaten the vanish
		// animation is replayed each frame and the off-screen check below no longer runs.
		if(MainSetup.BossBeaten) {
			Plunged = true;
			WeaponRigidbody.simulated = false;
			transform.GetChild(0).GetComponent<Collider2D>().enabled = false;
			// Integer Random.Range excludes its upper bound, so this picks -1 or 0.
			gameObject.GetComponent<Renderer>().sortingOrder = Random.Range(-1, 1);

			GetComponent<Animator>().Play("vanish");
			return;
		}

		// Save velocity to pause and unpause the arrow
		if(!Frozen && GetComponent<Rigidbody2D>().simulated && MainSetup.PauseTraps) {
			// Just got frozen. Save velocity and freeze.
			savedVelocity = GetComponent<Rigidbody2D>().velocity;
			savedAngularVelocity = GetComponent<Rigidbody2D>().angularVelocity;

			// Freezing happens only while the vertical speed is nonzero; otherwise Frozen stays
			// false and the velocity is saved again on the next frame.
			if(Mathf.Abs(savedVelocity.y) > 0.0f) {
				GetComponent<Rigidbody2D>().simulated = false;
				Frozen = true;
			}
		}
		else if(Frozen && !MainSetup.PauseTraps) {
			// Just got unfrozen. Restore velocity.
			Frozen = false;
			GetComponent<Rigidbody2D>().simulated = true;
			GetComponent<Rigidbody2D>().velocity = savedVelocity;
			GetComponent<Rigidbody2D>().angularVelocity = savedAngularVelocity;			
		}


		// The animator is toggled only when its state differs from FrozenTime, so each switch is
		// made once.
		if(MainSetup.FrozenTime && anim.enabled) {
			anim.enabled = false;
		}
		else if(!MainSetup.FrozenTime && !anim.enabled) {
			anim.enabled = true;
		}

		// Destroy
		Vector2 point = Camera.main.WorldToScreenPoint(transform.position);
		// Screen-space test: any coordinate outside 0 to width or 0 to height destroys the weapon.
		if(point.y > Screen.height || point.y < 0 || point.x > Screen.width || point.x < 0) {
			Destroy(gameObject);
		}

		// Sparks
		if(name.Contains("Spooky")) {
			if(WeaponRigidbody.simulated) {
				// Effects
				if(spark_counter > 3) {
					EmitSparks(transform.position);
					spark_counter = 0;
				}
				spark_counter ++;
			}
		}
	}

	private void EmitSparks(Vector3 effect_pos) {
		// The prefab is loaded from Resources on each call.
		Particles2D endSpark = ((GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Spooky Leftovers", typeof(GameObject)), effect_pos, Quaternion.identity)).GetComponent<Particles2D>();

		endSpark.radius = 0.01f;
		endSpark.radius_y = 0.07f;

		endSpark.Begin();
	}

	// Glow aura
	private void EnableAura() {
		// Starts after 0.01 s and repeats every 0.02 s until DisableAura cancels it.
		InvokeRepeating("Ghost_Aura_Glow", 0.01f, 0.02f);
	}

	private void DisableAura() {
		CancelInvoke("Ghost_Aura_Glow");
	}

	// Bounce
	public void Bounce() {
		StartCoroutine(CoBounce());
	}

	public IEnumerator CoBounce() {

		Bouncing = true;

		LevelManager.PlaySoundAt(hit_sound, transform.position, Random.Range(0.65f, 0.75f), 0.6f);
		MainSetup.CameraShake(0.08f, 0.0013f, false);

		yield return new WaitForSeconds(0.05f);

		// The child collider is disabled after the short delay, so the weapon stops hitting
		// anything while it tumbles in front.
		transform.GetChild(0).GetComponent<Collider2D>().enabled = false;
		gameObject.GetComponent<Renderer>().sortingOrder = 5;

		WeaponRigidbody.gravityScale = 1.0f;
		WeaponRigidbody.angularVelocity = 1500.0f;

		WeaponRigidbody.AddForce(Vector3.up * 400);
		// Random.Range(0,2) returns 0 or 1, which picks left or right.
		WeaponRigidbody.AddForce((Random.Range(0,2) == 0 ? Vector3.left : Vector3.right) * 30);
	}

	// Floppy
	public void Floppy() {
		transform.GetChild(0).GetComponent<Collider2D>().enabled = false;
		gameObject.GetComponent<Renderer>().sortingOrder = 5;

		WeaponRigidbody.gravityScale = 1.0f;
		WeaponRigidbody.angularVelocity = 1500.0f;

		// Same as Bounce but with a quarter of the upward force and no sound, shake or delay.
		WeaponRigidbody.AddForce(Vector3.up * 100);
		WeaponRigidbody.AddForce((Random.Range(0,2) == 0 ? Vector3.left : Vector3.right) * 30);
	}

	// Plunge
	public void Plunge(Collider2D other) {
		StartCoroutine(CoPlunge(other));
	}

	public IEnumerator CoPlunge(Collider2D other) {
		Plunged = true;

		WeaponRigidbody.simulated = false;
		transform.GetChild(0).GetComponent<Collider2D>().enabled = false;
		gameObject.GetComponent<Renderer>().sortingOrder = Random.Range(-1, 1);

		// The weapon is placed just above the other collider's y, by 0.06 to 0.09 for Spooky names
		// and 0.075 to 0.145 otherwise.
		gameObject.transform.position = new Vector3(gameObject.transform.position.x, name.Contains("Spooky") ? other.transform.position.y + Random.Range(0.06f, 0.09f) : other.transform.position.y + Random.Range(0.075f, 0.145f), gameObject.transform.position.z);	// Embed the arrow into the ground
		yield return new WaitForSeconds(0.03f);

		LevelManager.PlaySoundAt(hit_sound, transform.position, Random.Range(0.8f, 1.0f), 0.6f);
		if(name.Contains("Spooky")) {
			MainSetup.CameraShake(0.055f, 0.0013f, false);
		} 
		else {
			MainSetup.CameraShake(0.08f, 0.0013f, false);
		}

		// Spooky weapons vanish after 0.1 to 0.25 s, and others stay embedded for 10 to 20 s.
		yield return new WaitForSeconds(name.Contains("Spooky") ? Random.Range(0.1f, 0.25f) : Random.Range(10.0f, 20.0f));
		GetComponent<Animator>().Play("vanish");

		if(name.Contains("Spooky")) {
			EmitSparks(new Vector3(transform.position.x, other.transform.position.y + 0.09f, transform.position.z));
		}
	}

	public void BeginVanish() {
		GetComponent<Animator>().Play("vanish");
	}

	private void Vanish() {
		Destroy(gameObject);
	}

	private void Ghost_Aura_Glow () {

		// The repeating invoke stops once the renderer is disabled.
		if(GetComponent<Renderer>().enabled == false) {
			DisableAura();
		}
		else {

			var ghost_trail = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
			ghost_trail.transform.parent = transform;
			float scatter = 0.018f;
			ghost_trail.transform.localPosition = new Vector3(Random.Range(-scatter, scatter), Random.Range(-scatter, scatter), 0.01f);
			// Multiplying by the parent's x scale copies its horizontal flip onto the trail.
			ghost_trail.transform.localScale = new Vector3(ghost_trail.transform.localScale.x * transform.localScale.x, ghost_trail.transform.localScale.y, ghost_trail.transform.localScale.z);

			// Only the y scale is capped, at 3.
			if(ghost_trail.transform.localScale.y > 3) {
				ghost_trail.transform.localScale = new Vector3(ghost_trail.transform.localScale.x, 3, ghost_trail.transform.localScale.z);
			}

			ghost_trail.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
		}
	}
}
