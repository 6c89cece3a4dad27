/*
 * An emitter that spawns Particle2D prefabs. Begin repeats Emit every Duration/rate seconds, and
 * each call shoots one particle, or ten when that interval is at most 1 ms, until maxParticles are
 * counted; then the emitter destroys itself after its sound. Each shot gets a start position,
 * optional color or recolor material, and a random upward force biased by the facing set through
 * Flip or FlipGround. In Siren scenes, water and egg gib particles ignore submerged blocks through
 * one shared collider list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Particles2D : MonoBehaviour {

	public GameObject[] Particles;
	public float startSpeed_A=50f;
	public float startSpeed_B=100f;
	public bool multiSpritesRandom=true;
	public Sprite FirstParticleSprite;
	public float radius=0.05f;
	public bool FixedStartPositions;
	public Vector3[] ParticlePositions;
	public float spread=10f;
	public float facingSpeed=30f;
	/// <summary>
	/// With the defaults, 3 / 200 gives a shot every 0.015 s, so 30 particles take about 0.45 s.
	/// </summary>
	public float rate=200f;
	public int maxParticles=30;
	public bool FixedSpeeds;
	public Vector2[] ParticleSpeeds;
	public float Duration=3f;
	public bool UntaggedParticles;
	public EffectTypes EffectType;
	public float particles_z;
	public AudioClip emitter_sound;
	public float radius_y;
	public float spin;
	/// <summary>
	/// Endless emitters never stop on the count and end only through StopAndDestroy.
	/// </summary>
	public bool Endless;
	public bool ParentParticles;
	public bool OrientToParentSpeed;
	public bool noFacing;
	[HideInInspector]
	public bool isGround;
	
	private bool facingRight;
	private bool facingDown;
	private int emittedParticles;
	private int sprite_index;
	/// <summary>
	/// Once set, Emit shoots nothing more.
	/// </summary>
	private bool destroying;
	
	[HideInInspector]
	public bool ForceColor;
	[HideInInspector]
	public Color CustomColor;
	
	private List<Collider2D> CollidersToIgnore=new List<Collider2D>();

	// Use this for initialization
	void Start () {
		
		if (Particles.Length>0){
			if ((Particles[0].tag=="water")||(Particles[0].tag=="egg_gib")){
				if (LevelManager.SceneNameContains("Siren")){
					GameObject[] submerged_blocks=GameObject.FindGameObjectsWithTag("block");
					foreach (GameObject submerged_block in submerged_blocks){
						if (submerged_block.name.Contains("Submerged")){
							CollidersToIgnore.Add(submerged_block.GetComponent<Collider2D>());
						}
					}
				}
			}
		}
	}
	
	public void Begin(){
		InvokeRepeating("Emit",0.01f,Duration/rate);
	}
	
	private void Emit(){
		if (MainSetup.FrozenTime)
			return;
			
		// Emit keeps being called while the emitter sound plays, but destroying stops any further
		// shots.
		if ((emittedParticles>=maxParticles)&&(!destroying)&&(!Endless)){
			destroying=true;
			DestroyEmitter();
		}else if (!destroying){
			if (Particles.Length>1)
				sprite_index=(multiSpritesRandom)? Random.Range(0,Particles.Length): emittedParticles;
			if (Duration/rate>0.001){
				ShootParticle();
			}else{
				// Each of the ten shots counts, so the total can pass maxParticles by up to nine.
				for (int p=0;p<10;p++){
					ShootParticle();
				}
			}
		}
	}
	
	private void DestroyEmitter(){
		if (emitter_sound!=null){
			GetComponent<AudioSource>().PlayOneShot(emitter_sound);
			Destroy(gameObject,emitter_sound.length);
		}else{
			Destroy(gameObject);
		}
	}
	
	private void ShootParticle(){
		// A prefab with no sprite and no replacement is skipped but still counts toward
		// maxParticles.
		if ((Particles[sprite_index].GetComponent<SpriteRenderer>().sprite==null)&&(FirstParticleSprite==null)){
			emittedParticles+=1;
			return;
		}
		Vector3 position=transform.position + (Vector3)(Random.insideUnitCircle * radius);
		if (FixedStartPositions){
			position=transform.position + ParticlePositions[sprite_index];
		}else if (radius_y>0f){
			// A positive radius_y turns the start area into a rectangle, ±radius wide and
			// ±radius_y high, at the emitter's depth.
			position=new Vector3(transform.position.x+Random.Range(-radius,radius),transform.position.y+Random.Range(-radius_y,radius_y),transform.position.z);
		}
		if (particles_z!=0f){
			position=new Vector3(position.x,position.y,particles_z);
		}
		GameObject shot = Instantiate(Particles[sprite_index],position,Quaternion.identity);
		shot.GetComponent<Particle2D>().CollidersToIgnore=CollidersToIgnore;
		if (EffectType!=EffectTypes.None){
			
			string template="none";
			string spark_prefab="none";
			if (EffectType==EffectTypes.CurseBoltSlow){
				template="CurseBoltSlowGibEdgeTemplate";
				spark_prefab="Prefabs/Emitters/Curse Bolt Slow Sparks";
			}else if (EffectType==EffectTypes.MagicSphere){
				template="MagicSphereGibEdgeTemplate";
				spark_prefab="Prefabs/Emitters/Magic Sphere Sparks";
			}else if (EffectType==EffectTypes.MagicArrow){
				template="MagicArrowGibEdgeTemplate";
				spark_prefab="Prefabs/Emitters/Magic Arrow Sparks";
			}else if (EffectType==EffectTypes.DeathRay){
				template="DeathRayGibEdgeTemplate";
				spark_prefab="Prefabs/Emitters/Death Ray Sparks";
			}else if ((EffectType==EffectTypes.HomingPrism)||(EffectType==EffectTypes.CurseBolt)){
				template="HomingPrismGibEdgeTemplate";
				spark_prefab="Prefabs/Emitters/Homing Prism Sparks";
			}else if (EffectType==EffectTypes.Spooky){
				template="SpookyGibEdgeTemplate";
				spark_prefab="Prefabs/Emitters/Spooky Sparks";
			}
			if (template!="none"){
				// A fresh material per particle leaves the loaded template unchanged; only its
				// five colors are copied.
				Material newMat = new Material(Shader.Find("Custom/PixelColorReplaceAdditive"));
				Material templateMat=Resources.Load(template) as Material;
				newMat.SetColor("_ColorTint", templateMat.GetColor("_ColorTint"));
				newMat.SetColor("_Color1in", templateMat.GetColor("_Color1in"));
				newMat.SetColor("_Color1out", templateMat.GetColor("_Color1out"));
				newMat.SetColor("_Color2in", templateMat.GetColor("_Color2in"));
				newMat.SetColor("_Color2out", templateMat.GetColor("_Color2out"));
				shot.GetComponent<SpriteRenderer>().material=newMat;
				// The spark emitter is parented to the particle so it moves with it, and
				// MagicGibSparks starts it.
				Particles2D spark_particles=((GameObject)Instantiate(Resources.Load(spark_prefab,typeof(GameObject)),transform.position,Quaternion.identity)).GetComponent<Particles2D>();
				spark_particles.transform.parent=shot.transform;
				StartCoroutine(MagicGibSparks(spark_particles));
			}
		}else if (ForceColor){
			shot.GetComponent<SpriteRenderer>().color=CustomColor;
		}
		if (ParentParticles)
			shot.transform.parent=transform;
		if ((OrientToParentSpeed)&&(transform.parent!=null)&&(transform.parent.GetComponent<Rigidbody2D>()!=null)){
			float angle = Mathf.Atan2(transform.parent.GetComponent<Rigidbody2D>().velocity.x, transform.parent.GetComponent<Rigidbody2D>().velocity.y) * Mathf.Rad2Deg;
			// Atan2 of x over y measures from straight up: a parent moving right gives 90, so the
			// particle turns to 90 degrees, and one moving straight down gives 0.
			shot.transform.localEulerAngles= new Vector3(shot.transform.localEulerAngles.x, shot.transform.localEulerAngles.y, 180f-angle);
		}
		if ((FirstParticleSprite!=null)&&(sprite_index==0)){
			shot.GetComponent<SpriteRenderer>().sprite=FirstParticleSprite;
		}
		if (UntaggedParticles)
			shot.tag="Untagged";
		if (shot.GetComponent<Rigidbody2D>()!=null){
			// Rotation is free only for a positive spin, which becomes an angular velocity of spin
			// times 10 in a random direction.
			shot.GetComponent<Rigidbody2D>().freezeRotation=(spin>0f)? false: true;
			shot.GetComponent<Rigidbody2D>().angularVelocity=spin*10f*((Random.Range(0,2)==1)? -1: 1);
			if (FixedSpeeds){
				shot.GetComponent<Rigidbody2D>().AddForce(ParticleSpeeds[sprite_index]);
			}else{
				// In the air, the facing adds sideways force: with the defaults, a left-facing
				// emitter pushes between -40 and -20 across and 50 to 100 up. On the ground, the
				// facing instead adds twice facingSpeed upward, or facingSpeed downward once
				// FlipGround has set facingDown.
				if (!isGround)
					shot.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-spread,spread)+((!noFacing)? (facingSpeed*((facingRight)? 1: -1)): 0f),Random.Range(startSpeed_A,startSpeed_B)));
				else
					shot.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-spread,spread), Random.Range(startSpeed_A,startSpeed_B)+((!noFacing)? (facingSpeed*((!facingDown)? 2: -1)): 0f)));
			}
			
		}
		
		emittedParticles+=1;
	}
	
	public void SetColor(Color custom_color){
		ForceColor=true;
		CustomColor=custom_color;
	}
	
	private IEnumerator MagicGibSparks(Particles2D spark_particles){
		// The sparks come 10 in all, one every 0.2 / 3 ≈ 0.067 s, and their emitter ends on the
		// following call.
		yield return new WaitForSeconds(0.025f);
		spark_particles.Endless=false;
		spark_particles.rate=3f;
		spark_particles.Duration=0.2f;
		spark_particles.maxParticles=10;
		spark_particles.Begin();
	}
	
	public void StopAndDestroy(){
		StartCoroutine(CoStopAndDestroy());
	}
	
	private IEnumerator CoStopAndDestroy(){
		destroying=true;
		if (ParentParticles){
			// The wait ends once every parented particle has destroyed itself, by fading or by
			// leaving the screen.
			while(transform.childCount>0){
				yield return new WaitForSeconds(0.01f);
			}
		}
		DestroyEmitter();
	}
	
	public void Flip(bool beRight){
		if (beRight){
			// Only ever sets facing right; passing false leaves the current facing.
			facingRight=true;
		}
	}
	public void FlipGround(bool beDown){
		if (beDown){
			facingDown=true;
		}
	}
}
