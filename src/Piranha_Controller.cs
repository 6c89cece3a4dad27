/*
 * Drives a piranha enemy that spawns at zero scale, grows in, and swims back and forth around a
 * water line before biting in place and leaping out. The Grow and PiranhaAnimator coroutines run
 * alongside Update and share CurrentAction, LifeCycles, current_frame and the speed fields. On a
 * timer, the animator moves the state from Swim to Bite to Jump, while Update applies per-frame
 * velocity changes for whichever state is current. While MainSetup.FrozenTime is set, the animator
 * states, growth and ghost effects pause, and Update disables the rigidbody after saving its
 * velocities. Objects whose name contains "Spooky" use their own jump rule and spawn ghost sprites
 * instead of an opening splash.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/*
	Action 0 = Swim, 
	Action 1 = Bite, 
	Action 2 = Jump, 
	Action 3 = Die
*/
public class Piranha_Controller : MonoBehaviour {

	public bool GoFish;
	public Transform Ghost_Effect;
	public GameObject PiranhaBody;
	public Sprite[] SwimFrames;
	public Sprite[] BiteFrames;
	public GameObject WaterSplashEmitter;
	public AudioClip water_sound;
	public AudioClip chomp_sound;
	public AudioClip jump_sound;
	private enum Action{Swim, Bite, Jump, Die};
	private Action CurrentAction;
	private Rigidbody2D Current_Rigidbody;
	private SpriteRenderer PiranhaBodyRenderer;
	private SpriteRenderer LightRenderer;
	private bool isTurning;
	private bool isDead;
	/// <summary>
	/// Starts true and is cleared on leaving a WaterArea trigger, so the re-entry splash and the
	/// block or falling deaths can only happen after the fish has left the water.
	/// </summary>
	private bool inWater = true;
	private bool PiranhaAnimatorEnabled;
	/// <summary>
	/// Shared index into SwimFrames and BiteFrames; it is reset to 0 on switching to Bite or Jump,
	/// so it stays inside the shorter array.
	/// </summary>
	private int current_frame;
	/// <summary>
	/// Counts animator ticks during Bite: bite frames play while it is at most 6, and the jump may
	/// start once it exceeds 8.
	/// </summary>
	private int anger;
	/// <summary>
	/// Update pushes vertical velocity down above this y and up below it, so the fish bobs around
	/// it.
	/// </summary>
	public float water_line = -0.495f;
	/// <summary>
	/// Beyond plus or minus this x, Update accelerates the fish back toward the centre.
	/// </summary>
	public float turn_limit = 0.5f;
	/// <summary>
	/// Minimum distance from x = 0 at which a non-Spooky fish may start an attack.
	/// </summary>
	public float anger_limit = 0.3f;
	private float turn_speed = 0.04f;
	private float float_speed = 0.2f;
	private float float_max_speed = 0.15f;
	/// <summary>
	/// Seconds between animator ticks; it is halved on entering Bite, together with the two float
	/// speeds.
	/// </summary>
	private float anim_speed = 0.3f;
	[HideInInspector]
	public bool Frozen;
	/// <summary>
	/// Velocities held while time is frozen and restored when it resumes.
	/// </summary>
	private Vector2 savedVelocity;
	private float savedAngularVelocity;
	private bool willJumpRight;

	/// <summary>
	/// Incremented on every animator tick, including ticks spent frozen.
	/// </summary>
	public int LifeCycles;

	// Use this for initialization
	void Start () {
		
		GoFish = false;
		// Zero scale lets Grow scale the fish in from nothing.
		transform.localScale = Vector3.zero;
		LifeCycles = 0;
		Current_Rigidbody = GetComponent<Rigidbody2D>();
		PiranhaBodyRenderer = PiranhaBody.GetComponent<SpriteRenderer>();
		CurrentAction = Action.Swim;
		StartCoroutine(Grow());
		StartCoroutine(PiranhaAnimator());
		Current_Rigidbody.isKinematic = false;
		// Picks a random direction: horizontal speed of either -0.115 or +0.115.
		Current_Rigidbody.velocity += new Vector2(Random.Range(0, 2) == 1 ? -0.115f : 0.115f, 0);
		// A y rotation of 0 faces right and 180 faces left, matching the sign of the starting
		// velocity.
		transform.localEulerAngles = new Vector3(0, Current_Rigidbody.velocity.x > 0 ? 0 : 180, 0);
		if(name.Contains("Spooky")){
			InvokeRepeating("Ghost_Trail", 0.01f, 0.17f );
			InvokeRepeating("Ghost_Aura_Glow", 0.01f, 0.03f );
		}
		else{
			WaterSplash(transform.position);
		}
	}

	/// <summary>
	/// Jumps toward the centre: a fish at x &lt; 0 jumps right; at exactly 0 it keeps its current
	/// facing.
	/// </summary>
	private bool getJumpRight(){
		if(transform.position.x == 0)
			return transform.localEulerAngles.y == 0;
		return transform.position.x < 0;
	}

	/// <summary>
	/// When moving left the fish is already turned 180 around y, so the z angle uses swapped Atan2
	/// arguments plus 90. Example: velocity (-1, 1) gives -45 + 90 = 45, the same tilt as (1, 1). A
	/// zero x velocity leaves the rotation unchanged.
	/// </summary>
	private void SetOrientation(float vel_x, float vel_y){
		if(vel_x > 0){
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, Mathf.Atan2(vel_y,vel_x) * 180 / Mathf.PI);
			return;
		}
		else if(vel_x < 0){
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, Mathf.Atan2(vel_x,vel_y) * 180 / Mathf.PI + 90);
			return;
		}
	}

	/// <summary>
	/// A Spooky fish attacks once 5 ticks have passed. Others need a 1-in-20 roll or 50 ticks, plus
	/// |x| of at least anger_limit and GoFish set.
	/// </summary>
	private bool JumpConditions(){
		if(name.Contains("Spooky")){
			if(LifeCycles >= 5)
				return true;
		}
		else{
			if((Random.Range(0, 20) == 1 || LifeCycles >= 50) && Mathf.Abs(transform.position.x) >= anger_limit && GoFish)
				return true;
		}
		return false;
	}

	IEnumerator PiranhaAnimator(){

		PiranhaAnimatorEnabled = true;

		while(PiranhaAnimatorEnabled){
			if(!MainSetup.FrozenTime){
			switch(CurrentAction){
				case Action.Swim:

					PiranhaBodyRenderer.sprite = SwimFrames[current_frame];
					current_frame = current_frame == SwimFrames.Length - 1 ? 0 : current_frame + 1;
					// No attack starts in the first ticks, while turning at an edge, or during
					// dialogue.
					if(LifeCycles > 1 && JumpConditions() && !isTurning && !DialogueController.Running){
						anger = 0;
						// Halving slows the bobbing and doubles the tick rate: 0.3 s becomes 0.15
						// s.
						float_speed /= 2;
						float_max_speed /= 2;
						anim_speed /= 2;
						current_frame = 0;
						willJumpRight = getJumpRight();
						transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, willJumpRight ? 0 : 180, transform.localEulerAngles.z);
						CurrentAction = Action.Bite;
					}
					break;
				case Action.Bite:
					// Seven bite frames are shown (anger 0 to 6); the sprite is then held until
					// the jump.
					if(anger <= 6){
						PiranhaBodyRenderer.sprite = BiteFrames[current_frame];
						current_frame = current_frame == BiteFrames.Length - 1 ? 0 : current_frame + 1;
						// The chomp sound is tied to the bite sprite whose name contains "04".
						if(PiranhaBodyRenderer.sprite.name.Contains("04")){
							LevelManager.PlaySoundAt(chomp_sound, transform.position, Random.Range(1.5f, 2f), 1f, 1);
						}
					}
					anger++;
					if(anger > 8){
						// Waits for Update's Bite braking to bring horizontal speed to zero before
						// launching.
						if(Current_Rigidbody.velocity.x == 0){
							tag = "broken_bullet";
							// With gravity 0.3, this force sends the fish up and toward the centre
							// in an arc.
							Vector2 force_vector= new Vector2(willJumpRight ? 50 : -50, 80);
							PiranhaBodyRenderer.sprite = BiteFrames[1];
							Current_Rigidbody.velocity = Vector2.zero;
							Current_Rigidbody.gravityScale = 0.3f;
							Current_Rigidbody.AddForce(force_vector);
							current_frame = 0;
							CurrentAction = Action.Jump;
							if(name.Contains("Spooky")){
								LevelManager.PlaySoundAt(jump_sound, transform.position, 1.2f);
								CancelInvoke("Ghost_Trail");
								// Spawns trail copies more densely during the jump.
								InvokeRepeating("Ghost_Trail", 0.01f, 0.055f );
							}
						}
					}
					break;
			}
			}
				LifeCycles++;
			yield return new WaitForSeconds(anim_speed);
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Screen-space check: the fish is destroyed as soon as its position leaves the camera
		// view.
		Vector2 viewPos = Camera.main.WorldToScreenPoint(transform.position);
		if(viewPos.y > Screen.height || viewPos.y < 0 || viewPos.x > Screen.width || viewPos.x < 0)
			Destroy(gameObject);

		if(MainSetup.BossBeaten){
			// Die is guarded by isDead, so calling it every frame is harmless.
			Die();
			return;
		}

		// Saves velocities on the first frozen frame and restores them on the first frame after
		// the freeze ends.
		if(!Frozen && Current_Rigidbody.simulated && MainSetup.FrozenTime){
			savedVelocity = Current_Rigidbody.velocity;
			savedAngularVelocity = Current_Rigidbody.angularVelocity;
			Current_Rigidbody.simulated = false;
			Frozen = true;
		}
		else if(Frozen && !MainSetup.FrozenTime){
			Frozen = false;
			Current_Rigidbody.simulated = true;
			Current_Rigidbody.velocity = savedVelocity;
			Current_Rigidbody.angularVelocity = savedAngularVelocity;
		}

		if(!Frozen){
			if(CurrentAction == Action.Bite){
				if(Mathf.Abs(Current_Rigidbody.velocity.x) > 0){
					if(Current_Rigidbody.velocity.x >= 0){
						// Braking of Time.deltaTime / 0.003 per frame halts the 0.115 swim speed
						// within about one frame. The clamp stops the velocity from overshooting
						// into reverse.
						Current_Rigidbody.velocity -= new Vector2(Time.deltaTime/0.003f, 0);
						if(Current_Rigidbody.velocity.x < 0)
							Current_Rigidbody.velocity = new Vector3(0, Current_Rigidbody.velocity.y);
					}
					else{
						Current_Rigidbody.velocity += new Vector2(Time.deltaTime/0.003f, 0);
						if(Current_Rigidbody.velocity.x > 0)
							Current_Rigidbody.velocity = new Vector3(0, Current_Rigidbody.velocity.y);
					}
				}
			}
			if(CurrentAction != Action.Jump){
				// Vertical speed is only changed while below float_max_speed in the pushing
				// direction, which caps the bob speed.
				if(transform.position.y >= water_line && Current_Rigidbody.velocity.y > float_max_speed * -1)
					Current_Rigidbody.velocity -= new Vector2(0, float_speed * Time.deltaTime);
				else if(transform.position.y < water_line && Current_Rigidbody.velocity.y < float_max_speed)
					Current_Rigidbody.velocity += new Vector2(0, float_speed * Time.deltaTime);

				if(CurrentAction != Action.Bite){
					if(transform.position.x > turn_limit)
						Current_Rigidbody.velocity -= new Vector2(turn_speed * Time.deltaTime, 0);
					else if(transform.position.x < turn_limit * -1)
						Current_Rigidbody.velocity += new Vector2(turn_speed * Time.deltaTime, 0);
					// True while past a limit and still facing outward; it blocks an attack from
					// starting mid-turn.
					isTurning = transform.position.x > turn_limit && transform.localEulerAngles.y == 0 || transform.position.x < turn_limit * -1 && transform.localEulerAngles.y != 0;

					// Flips the facing to match the horizontal velocity once the turn reverses it.
					if(Current_Rigidbody.velocity.x > 0 && transform.localEulerAngles.y != 0)
						transform.localEulerAngles = new Vector3(0, 0, 0);
					else if(Current_Rigidbody.velocity.x < 0 && transform.localEulerAngles.y == 0)
						transform.localEulerAngles = new Vector3(0, 180, 0);
				}
			}
			else if(CurrentAction == Action.Jump && !isDead){
				// Skipped after death, so the spin set in Die is not overwritten.
				SetOrientation(Current_Rigidbody.velocity.x, Current_Rigidbody.velocity.y);
			}
		}
	}

	/// <summary>
	/// Grows in 0.1 steps past 1.2, shrinks in 0.05 steps to 1, then snaps to exactly 1. Each step
	/// waits while time is frozen.
	/// </summary>
	IEnumerator Grow(){
		while(transform.localScale.x < 1.2f){
			while(MainSetup.FrozenTime)
				yield return new WaitForSeconds(0.1f);
			transform.localScale += new Vector3(0.1f, 0.1f, 0.1f);
			yield return new WaitForSeconds(0.015f);
		}
		while(transform.localScale.x > 1){
			while(MainSetup.FrozenTime)
				yield return new WaitForSeconds(0.1f);
			transform.localScale -= new Vector3(0.05f, 0.05f, 0.05f);
			yield return new WaitForSeconds(0.015f);
		}
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Only a fish in Bite is killed; swimming or jumping fish ignore this call.
	/// </summary>
	public void InterruptAttack(){
		if(CurrentAction == Action.Bite)
			Die();
	}

	/// <summary>
	/// Clearing PiranhaAnimatorEnabled ends the animator loop at its next tick. The collider is
	/// disabled, and the fish is flung up and toward the centre with spin; Update removes it once
	/// it leaves the screen.
	/// </summary>
	public void Die(){
		if(!isDead){
			isDead = true;
			PiranhaAnimatorEnabled = false;
			PiranhaBodyRenderer.sprite = SwimFrames[0];
			PiranhaBodyRenderer.sortingOrder = 5;
			Current_Rigidbody.velocity = Vector2.zero;
			GetComponent<Collider2D>().enabled = false;
			Current_Rigidbody.gravityScale = 0.8f;
			Current_Rigidbody.AddForce(new Vector2(transform.position.x > 0 ? -15 : 15 , 150) );
			Current_Rigidbody.angularVelocity = 1500;

		}
	}

	private void WaterSplash(Vector3 splash_position){
		// The sound plays at the fish, while the particles appear at splash_position.
		LevelManager.PlaySoundAt(water_sound, transform.position, Random.Range(1, 1.5f), 0.8f);
		GameObject new_splashEmitter = Instantiate(WaterSplashEmitter, splash_position, Quaternion.identity);
		Particles2D new_splash = new_splashEmitter.GetComponent<Particles2D>();
		new_splash.maxParticles = 30;
		new_splash.spread = 50;
		new_splash.radius = 0.03f;
		new_splash.radius_y = 0.01f;
		new_splash.Begin();
	}

	void OnTriggerExit2D(Collider2D other){
		if(MainSetup.FrozenTime)
			return;
		if(other.gameObject.name.Contains("WaterArea")){
			inWater = false;
			// The splash is placed 0.13 above the water object's origin.
			WaterSplash(new Vector3(transform.position.x, other.transform.position.y + 0.13f, transform.position.z) );
		}
	}

	void OnTriggerEnter2D(Collider2D other){

		// These checks run before the freeze return, so they still apply while time is frozen.
		if(other.gameObject.name.Contains("WaterArea") && !inWater){
			WaterSplash(new Vector3(transform.position.x, other.transform.position.y + 0.13f, transform.position.z) );
			// Landing back in the water while falling kills the fish.
			if(Current_Rigidbody.velocity.y < 0)
				Die();	
		}
		if(other.tag == "block" && !other.gameObject.name.Contains("Submerged") && !inWater)
			Die();

		if(MainSetup.FrozenTime)
			return;

		// Only a Spooky fish that is jumping dies in an anti-magic field.
		if(other.tag == "anti_magic_field")
			if(name.Contains("Spooky") && CurrentAction == Action.Jump)
				Die();

		if(other.tag == "ninghio"){
			NinghioController ninghioController = other.transform.gameObject.GetComponent<NinghioController>();
			ninghioController.OnHit();
			Die();
		}

		if(other.tag == "player_hitbox"){
			// 1init
			BraveLordController _player = other.transform.root.gameObject.GetComponent<BraveLordController>();
			// 2verify
			if(_player != null && _player.GetComponent<Renderer>().enabled && !_player.Temp_Invulnerability){
				// 3check effects
				if(!_player.ItemEffects.MagicShield_Enabled)
					if(!_player.ItemEffects.Herbicide_Enabled || name.Contains("Spooky")){
						// The player is hit only without a magic shield. Herbicide protects only
						// against non-Spooky fish. Either way, the fish dies when it reaches a
						// visible, vulnerable player.
						_player.SpookyKilled = name.Contains("Spooky") ? true : false;
						_player.Kill(false);
					}
				Die();
			}
		}
	}

	private void Ghost_Trail(){
		if(MainSetup.FrozenTime)
			return;

		Transform ghost_trail = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
		// Trail copies use AnimationSpeed 0.65 during the jump and 0.2 otherwise.
		ghost_trail.GetComponent<MagicEffect>().AnimationSpeed = CurrentAction == Action.Jump ? 0.65f : 0.2f;
		ghost_trail.transform.position = transform.position;
		ghost_trail.transform.eulerAngles = transform.eulerAngles;

		// Each copy takes the fish's current sprite and pose at 1.05 times its scale, and stays
		// behind in world space.
		ghost_trail.transform.localScale = new Vector3(ghost_trail.transform.localScale.x * transform.localScale.x * 1.05f, ghost_trail.transform.localScale.y * transform.localScale.y * 1.05f, ghost_trail.transform.localScale.z );

		ghost_trail.GetComponent<SpriteRenderer>().sprite = PiranhaBody.GetComponent<SpriteRenderer>().sprite;
		ghost_trail.GetComponent<SpriteRenderer>().sortingOrder = 3;
	}

	private void Ghost_Aura_Glow(){
		if(MainSetup.FrozenTime)
			return;

		Transform ghost_trail = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
		// Parenting keeps the aura copy moving with the fish.
		ghost_trail.transform.parent = transform;
		float random_pos = .018f;
		// Random offset of up to 0.018 on each axis; the z offset depends on whether the fish is
		// rotated.
		ghost_trail.transform.localPosition = new Vector3(Random.Range(random_pos * -1, random_pos), Random.Range(random_pos * -1, random_pos), transform.eulerAngles != Vector3.zero ? -0.01f : 0.01f);
		ghost_trail.transform.eulerAngles = transform.eulerAngles;
		ghost_trail.transform.localScale = new Vector3(ghost_trail.transform.localScale.x * transform.localScale.x * 1.25f, ghost_trail.transform.localScale.y * transform.localScale.y * 1.25f, ghost_trail.transform.localScale.z );
		ghost_trail.GetComponent<SpriteRenderer>().sprite = PiranhaBody.GetComponent<SpriteRenderer>().sprite;
		ghost_trail.GetComponent<SpriteRenderer>().sortingOrder = 3;
	}

}
