/*
 * One spawned particle, such as a gib, blood or water drop. Start randomizes gravity, flip, sort
 * order and size by flag and can schedule a fade. Each frame the particle is removed once off
 * screen, its body and animator are paused during frozen time, and drift is applied. Collisions
 * choose its end: lava destroys it, blocks and platforms start a fade, blood and slime also splat
 * onto a Block, and a particle resting on top of a block is pinned by dropping its colliders.
 * Disappear schedules CoDisappear, which lowers alpha each tick and destroys the object at zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class Particle2D : MonoBehaviour {

	public float Life = 0.1f;
	/// <summary>
	/// Upper spread of random seconds added to each fade delay; zero keeps delays exact.
	/// </summary>
	public float LifeVariation=1.5f;
	private SpriteRenderer Renderer;
	
	public bool DieOnStart;
	public bool GravityVariations;
	public bool FlipVariations;
	public bool OrderVariations;
	public bool SizeVariations;
	public Vector3 DriftForce = Vector3.zero;
	/// <summary>
	/// Each of the two sort orders is picked with equal chance.
	/// </summary>
	public int[] OrderValues = new int[2]{1,3};
	public float[] SizeValues = new float[2]{0.5f,1f};
	/// <summary>
	/// Particles2D assigns its own shared list here; a non-empty list also raises the sort order to
	/// 6.
	/// </summary>
	public List<Collider2D> CollidersToIgnore=new List<Collider2D>();
	
	private float BaseAlpha;
	/// <summary>
	/// Set on the first fade tick; after that, block and platform hits start no new fade.
	/// </summary>
	private bool Disappearing;

	[HideInInspector]
	public bool Frozen;
	private Vector2 savedVelocity;
	private float savedAngularVelocity;
	[HideInInspector]
	public Rigidbody2D Current_Rigidbody;

	// Use this for initialization
	void Start () {
		Current_Rigidbody=GetComponent<Rigidbody2D>();
		Renderer = GetComponent<SpriteRenderer>();
		BaseAlpha = Renderer.color.a;
		// Maple particles are drawn a little grey in world 5 and in Palace or LordGrave scenes,
		// except in Curse rooms, and keep their alpha.
		if (name.Contains("Maple")){
			if ((LevelManager.CurrentRoomType!=RoomTypes.Curse)){
				if ((LevelManager.CurrentWorldNumber==5)||(LevelManager.SceneNameContains("Palace"))||(LevelManager.SceneNameContains("LordGrave"))){
					Renderer.color=new Color(0.9f,0.9f,0.9f,BaseAlpha);
				}
			}
		}
		if ((GravityVariations)&&(Current_Rigidbody!=null))
			Current_Rigidbody.gravityScale*=Random.Range(0f,1.2f);
		if (FlipVariations)
			transform.localScale=new Vector3((Random.Range(0,2)==1)? transform.localScale.x*-1f: transform.localScale.x, transform.localScale.y,transform.localScale.z);
		if (OrderVariations)
			GetComponent<Renderer>().sortingOrder=(Random.Range(0,2)==1)? OrderValues[0]: OrderValues[1];
		if (SizeVariations){
			float size=Random.Range(SizeValues[0],SizeValues[1]);
			// The uniform positive scale replaces the current one, including a flip made above.
			transform.localScale=new Vector3(size,size,size);
		}
		if (DieOnStart){
			Disappear(Life);
		}
		if (CollidersToIgnore.Count>0){
			GetComponent<Renderer>().sortingOrder=6;
			foreach (Collider2D ignore_collider in CollidersToIgnore){
				Physics2D.IgnoreCollision(ignore_collider,GetComponent<Collider2D>());	
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		Vector2 screenPos = Camera.main.WorldToScreenPoint( transform.position );
		if (screenPos.y > Screen.height || screenPos.y < 0 || screenPos.x > Screen.width || screenPos.x < 0){
			Destroy(gameObject);
		}
		
		if (Current_Rigidbody!=null){
			// Velocity is saved once on entering frozen time and restored once on leaving, so the
			// particle resumes its motion.
			if ((!Frozen)&&(Current_Rigidbody.simulated)&&(MainSetup.FrozenTime)){
				if (GetComponent<Animator>()!=null)
					GetComponent<Animator>().enabled=false;
				savedVelocity=Current_Rigidbody.velocity;
				savedAngularVelocity=Current_Rigidbody.angularVelocity;
				Current_Rigidbody.simulated=false;
				Frozen=true;
			}else if ((Frozen)&&(!MainSetup.FrozenTime)){
				if (GetComponent<Animator>()!=null)
					GetComponent<Animator>().enabled=true;
				Frozen=false;
				Current_Rigidbody.simulated=true;
				Current_Rigidbody.velocity=savedVelocity;
				Current_Rigidbody.angularVelocity=savedAngularVelocity;
			}
		}
		if ((DriftForce!=Vector3.zero)&&(!MainSetup.FrozenTime)){
			// Parented particles drift in local space, so they also follow the parent.
			if (transform.parent!=null)
				transform.localPosition=transform.localPosition+Time.deltaTime * DriftForce;
			else
				transform.position=transform.position+Time.deltaTime * DriftForce;
		}
	}
	
	// WATER SYSTEM
	
	private void WaterCollisions(GameObject other){
		if (gameObject.tag=="water"){
			if (other.tag=="flame"){
				Destroy(other.gameObject);
			}
			if (other.tag=="flame_area"){
				Destroy(other.gameObject);
			}
			if ((other.tag=="bullet")&&(other.name.Contains("Fireball"))){
				other.gameObject.GetComponent<Fireball_Controller>().DieOff();
			}
			if ((other.tag=="Boss")&&(other.name.Contains("FireChild"))){
				BossFireChildController fire_child = other.gameObject.GetComponent<BossFireChildController>();
				if (!fire_child.Trapped && !fire_child.DeSpawning)
				{
					fire_child.DoMove=false;
					fire_child.UnSpawnByWater();
				}
			}
		}
	}
	
	private void OnTriggerEnter2D(Collider2D other){
		// GENERAL RULES: BLOOD & GIBS & WATER
		if (other.gameObject.name.Contains("WaterArea")){
			if ((gameObject.tag=="water")||(gameObject.tag=="gib")||(gameObject.tag=="egg_gib")||(gameObject.tag=="fruit_gib")||(gameObject.tag=="blood")||(gameObject.tag=="slime")){
				if (Current_Rigidbody!=null){
					// Only a drop that is falling or barely rising floats; with LifeVariation at
					// 0.4, its fade starts between 0.2 and 0.6 s later.
					if (Current_Rigidbody.velocity.y<0.05f){
						GetComponent<Renderer>().sortingOrder=3;
						LifeVariation=0.4f;
						Disappear(0.2f);
						Current_Rigidbody.velocity=Vector2.zero;
						Current_Rigidbody.angularVelocity=Current_Rigidbody.angularVelocity/3f;
						Current_Rigidbody.gravityScale=0.05f;
					}
				}
			}
		}
		WaterCollisions(other.gameObject);
	}
	
	private void OnCollisionStay2D(Collision2D other){
		if (Current_Rigidbody!=null){
			if (Mathf.Abs(Current_Rigidbody.velocity.y)<=0.01f){
				if ((other.gameObject.tag=="block")||(other.gameObject.tag=="platform")){
					Vector3 extent = other.transform.root.gameObject.GetComponent<SpriteRenderer>().bounds.extents;
					Vector3 pos=transform.position;
					Vector3 b=other.transform.position;
					// The particle counts as resting on top when its centre is above the block's
					// top edge and within its width; for a block at y 1 with half height 0.5, that
					// means above 1.5.
					if ((pos.y > b.y + extent.y)){
						if ((pos.x>=b.x-extent.x)&&(pos.x<=b.x+extent.x)){
							Current_Rigidbody.simulated=false;
							foreach (Collider2D col in GetComponents<Collider2D>()){
								Destroy(col);
							}
						}
					}
				}
			}
		}
	}
	
	private void OnCollisionEnter2D(Collision2D other){
		WaterCollisions(other.gameObject);
		
		if (other.gameObject.tag=="lava"){
			Die();
		}else if ((other.gameObject.tag=="block")&&(!Disappearing)){
			if (gameObject.tag=="blood"){
				if (other.gameObject.GetComponent<Block>()!=null){
					other.gameObject.GetComponent<Block>().BloodSplat.Splat(transform.position);
				}
				Disappear(Life);
			}else if (gameObject.tag=="slime"){
				if (other.gameObject.GetComponent<Block>()!=null){
					other.gameObject.GetComponent<Block>().SlimeSplat.Splat(transform.position);
				}
				Disappear(Life);
			}else if (gameObject.tag=="gib"){
				Disappear(Life);
			}else if (gameObject.tag=="fruit_gib"){
				Disappear(Life);
			}else if (gameObject.name.Contains("Royal_Skull")){
				Disappear(Life);
			}else{
				Disappear(0.1f);
			}
		}else if ((other.gameObject.tag=="platform")&&(!Disappearing)){
			Disappear(Life);
		}
	}
	
	private void Die(){
		Destroy(gameObject);
	}
	
	private void Disappear(float delay){
		// Example: Life 0.1 with LifeVariation 1.5 starts the fade at a random time between 0.1
		// and 1.6 s.
		delay=(LifeVariation>0f)? Random.Range(delay, delay+LifeVariation): delay;
		// A later call replaces a pending fade, so fades never stack.
		CancelInvoke("CoDisappear");
		InvokeRepeating("CoDisappear",delay,0.015f);
	}
	
	private void CoDisappear(){
		Disappearing= true;
		// Frozen time skips ticks without cancelling the repeat.
		if (MainSetup.FrozenTime)
			return;
		if (Renderer.color.a>0f){
			Renderer.color=new Color(Renderer.color.r,Renderer.color.g,Renderer.color.b,Renderer.color.a-0.05f);
			
			if (gameObject.tag=="egg_gib"){
				// The child fades by 0.03 a tick against 0.05 here, so from full alpha it is still
				// at 0.4 when the object is destroyed after about 20 ticks.
				transform.GetChild(0).GetComponent<SpriteRenderer>().color-= new Color(0f,0f,0f,0.03f);
			}
		}else{
			Renderer.color=new Color(Renderer.color.r,Renderer.color.g,Renderer.color.b,0f);
			Destroy(gameObject);
		}
	}
}
