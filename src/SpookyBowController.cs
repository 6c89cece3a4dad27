/*
 * Bow that drops arrows and surrounds itself with ghost copies of its sprite. ReadyToShoot arms it
 * and fires at once unless WaitForTarget is true, in which case Update fires once BraveLord is
 * within Underneath_Range in x, or at once if none is assigned. Two repeating invokes add the
 * copies as children, and Vanish cancels them before destroying the bow. The animator and the
 * copies pause while time is frozen.
 */
using UnityEngine;
using System.Collections;

public class SpookyBowController : MonoBehaviour {

	public Transform Arrow;
	public Transform CurrentArrow;
	public Transform Ghost_Effect;
	
	[HideInInspector]
	public BraveLordController BraveLord;

	Animator anim;

	private bool ShootReady;
	public AudioClip load_sound;
	public AudioClip shoot_sound;
	private bool WaitForTarget;
	float Underneath_Range = 0.05f;

	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
		ShootReady = false;
		// The invokes run every 0.07 s and 0.04 s, and each call adds one child copy while the
		// renderer is visible.
		InvokeRepeating("Ghost_Aura", 0.01f, 0.07f);
		InvokeRepeating("Ghost_Aura_Glow", 0.01f, 0.04f);

		if (!MainSetup.BossBeaten) {
			LevelManager.PlaySoundAt(load_sound, transform.position, 1.6f);
		}
	}
	
	public void ReadyToShoot() {
		ShootReady = true;
		if (!WaitForTarget) {
			Shoot();
		}
		
	}
	
	void Shoot () {
		StartCoroutine(CoShoot());
	}

	IEnumerator CoShoot () {
		// Clearing ShootReady before the delay stops Update from starting a second shot while this
		// coroutine waits.
		ShootReady = false;

		if (!MainSetup.BossBeaten) {
			LevelManager.PlaySoundAt(shoot_sound, transform.position, 1.6f);
		}

		yield return new WaitForSeconds(0.05f);

		anim.Play("shoot");
		// The arrow spawns at the bow with physics switched on and a y velocity of -6.5, keeping
		// whatever x velocity the prefab had.
		CurrentArrow = Instantiate(Arrow, transform.position, Quaternion.identity);
		Rigidbody2D CurrentArrowRigidBody = CurrentArrow.gameObject.GetComponent<Rigidbody2D>();
		CurrentArrowRigidBody.isKinematic = false;
		CurrentArrowRigidBody.velocity = new Vector2(CurrentArrowRigidBody.velocity.x, -6.5f);
	}

	void Vanish () {
		CancelInvoke("Ghost_Aura");
		CancelInvoke("Ghost_Aura_Glow");
		Destroy(this.gameObject);
	}

	void Update () {
		
		if (MainSetup.FrozenTime && anim.enabled) {
			anim.enabled = false;
		} else if (!MainSetup.FrozenTime && anim.enabled == false) {
			anim.enabled = true;
		} 
		
		if (ShootReady && WaitForTarget) {
			
			if (BraveLord == null) {
				Shoot();
				
			} else {
				
				// Example: the bow at x 2.00 and BraveLord at 2.03 give 0.03, which is within
				// 0.05, so the bow fires.
				float difference = transform.position.x - BraveLord.transform.position.x;
				
				if (Mathf.Abs(difference) < Underneath_Range) {
					Shoot();
				}
				
			}
		}

	}

	void Ghost_Aura() {

		if (GetComponent<Renderer>().enabled == false || MainSetup.FrozenTime == true) {
			return;
		}

		Transform new_aura = Instantiate (Ghost_Effect, Vector3.zero, Quaternion.identity);
		new_aura.transform.parent = transform;
		float aura_offset = 0.015f;
		// Copies jitter up to 0.015 units in x and y; local z is -0.01 when the bow has any
		// rotation and 0.01 otherwise.
		new_aura.transform.localPosition = new Vector3(Random.Range(-aura_offset, aura_offset), Random.Range(-aura_offset, aura_offset), transform.eulerAngles != Vector3.zero ? -0.01f : 0.01f);
		new_aura.transform.eulerAngles = transform.eulerAngles;
		// Each copy is scaled to 1.15 times the bow's x and y scale, on top of the prefab's own
		// scale.
		new_aura.transform.localScale = new Vector3(new_aura.transform.localScale.x * transform.localScale.x * 1.15f, new_aura.transform.localScale.y * transform.localScale.y * 1.15f, new_aura.transform.localScale.z);
		new_aura.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
		new_aura.GetComponent<SpriteRenderer>().sortingOrder = 3;

	}

	void Ghost_Aura_Glow() {

		if (GetComponent<Renderer>().enabled == false || MainSetup.FrozenTime == true) {
			return;
		}

		Transform new_aura = Instantiate (Ghost_Effect, Vector3.zero, Quaternion.identity);
		new_aura.transform.parent = transform;
		float aura_offset = 0.018f;
		new_aura.transform.localPosition = new Vector3(Random.Range(-aura_offset, aura_offset), Random.Range(-aura_offset, aura_offset), transform.eulerAngles != Vector3.zero ? -0.01f : 0.01f);
		new_aura.transform.eulerAngles = transform.eulerAngles;
		// Unlike Ghost_Aura, only x takes the bow's scale, with no 1.15 factor, and y keeps the
		// prefab's value.
		new_aura.transform.localScale = new Vector3(new_aura.transform.localScale.x * transform.localScale.x, new_aura.transform.localScale.y, new_aura.transform.localScale.z);
		new_aura.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
		new_aura.GetComponent<SpriteRenderer>().sortingOrder = 3;
	}
}
