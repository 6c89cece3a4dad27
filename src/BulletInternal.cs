/*
 * Runs on a child object of a bullet whose parent carries the BulletController it reads in Start.
 * For Thorns, Start may lower the sprite's sorting order. For ArrowFire it attaches a flame head,
 * and for the magic types it spawns a spark emitter after ShootDelay. OnStartBreak, OnEndBreak and
 * EffectFromAnim are not called by the code here and take no arguments. When breaking with an
 * Effect, a coroutine scatters six effect copies and then destroys the whole bullet, which is the
 * parent object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BulletInternal : MonoBehaviour
{
	public BulletTypes BulletType;
	public float ShootDelay;
	public float MagicTrapShootDelay;
	public RuntimeAnimatorController MagicTrapAnimator;
	public GameObject MagicSpark;
	public float Speed;
	public bool Breaks;
	public bool Rests;
	public bool Metallic;
	public bool Magic;
	public bool BounceBreaks;
	public bool LockAngle;
	public bool Floppy;
	public bool GravityAffected;
	public bool Spike;
	public AudioClip load_sound;
	public AudioClip gardens_load_sound;
	public AudioClip magic_load_sound;
	public AudioClip shot_sound;
	public AudioClip hit_sound;
	public AudioClip custom_sound;
	public Transform Effect;
	public Animator SecondaryAnimator;

	BulletController bullet_controller;

	void OnStartBreak()
	{
		if (Effect != null)
		{
			EffectAuraBurst();
		}
	}

	void OnEndBreak()
	{
		if (BulletType == BulletTypes.DeathRay)
		{
			// A DeathRay removes the parent object, and with it this child, once its break ends.
			Destroy(transform.parent.gameObject);
		}
	}

	void EffectAuraBurst()
	{
		StartCoroutine(CoEffectAuraBurst());
	}

	private IEnumerator CoEffectAuraBurst()
	{
		// The counter runs 0 through 5 inclusive, so six effects are spawned 0.03 seconds apart,
		// about 0.18 seconds in all, before the parent is destroyed.
		for (float i = 0.0f; i <= 5f; ++i)
		{
			EffectAura();
			yield return new WaitForSeconds(0.03f);
		}
		Destroy (transform.parent.gameObject);
	}

	void EffectAura()
	{
		// The copy has no parent, so setting localPosition places it in world space at this
		// bullet's position, jittered by up to 0.06 units on each axis.
		Transform newEffect = Transform.Instantiate(Effect, Vector3.zero, Quaternion.identity);
		newEffect.transform.localPosition = new Vector3(transform.position.x + Random.Range(-0.06f, 0.06f), transform.position.y + Random.Range(-0.06f, 0.06f), 0);
	}

	void EffectFromAnim()
	{
		if (BulletType == BulletTypes.Thorns)
		{
			// Needs bullet_controller from Start, a ParentTrap holding a Bullet_Trap, and that
			// trap's CurrentBlock holding a Block, or this throws.
			Bullet_Trap parent_trap = bullet_controller.ParentTrap.GetComponent<Bullet_Trap>();
			Block parent_block = parent_trap.CurrentBlock.GetComponent<Block>();
			parent_trap.LeavesBlow();
			LevelManager.PlaySoundAt(load_sound, transform.position, 0.8f);
	
			// Only horizontal or vertical garden bush tiles shake; other blocks just get the
			// leaves and the sound.
			if (parent_block.TileType == BlockTileset.GardenBushH || parent_block.TileType == BlockTileset.GardenBushV)
				parent_block.Shake();
		}
	}

	void Start()
	{
		bullet_controller = transform.parent.GetComponent<BulletController>();

		if (BulletType == BulletTypes.Thorns)
		{
			// Splits the trap's name on underscores and parses the third part, so a name like
			// Trap_A_3 gives 3, which is odd and moves this sprite to sorting order -1. Fewer than
			// three parts or a non-numeric part throws.
			int parent_trap_number = int.Parse(bullet_controller.ParentTrap.name.Split("_"[0])[2]);
			if (parent_trap_number % 2 != 0)
			{
				gameObject.GetComponent<Renderer>().sortingOrder = -1;
			}
		}
		else if (BulletType == BulletTypes.ArrowFire)
		{
			Vector3 prefab_position = Vector3.zero;
			// When not on ground the flame sits 0.05 units to the side given by facingRight; on
			// ground it sits 0.05 units up or down by facingDown.
			if (!bullet_controller.isGround)
			{
				if (bullet_controller.facingRight)
					prefab_position = new Vector3(transform.position.x + 0.05f, transform.position.y);
				else
					prefab_position = new Vector3(transform.position.x - 0.05f, transform.position.y);
			}
			else
			{
				if (bullet_controller.facingDown)
					prefab_position = new Vector3(transform.position.x, transform.position.y - 0.05f);
				else
					prefab_position = new Vector3(transform.position.x, transform.position.y + 0.05f);
			}
			GameObject flare = (GameObject)Instantiate(Resources.Load("Prefabs/FlameHead", typeof(GameObject)), prefab_position, Quaternion.identity);
			// Parenting makes the flame follow the bullet and be destroyed with it.
			flare.transform.parent = transform;
		}
		else if (BulletType == BulletTypes.MagicArrow)
		{
			StartCoroutine(MagicSparksInit("Prefabs/Emitters/Magic Arrow Sparks"));
		}
		else if (BulletType == BulletTypes.MagicSphere)
		{
			StartCoroutine(MagicSparksInit("Prefabs/Emitters/Magic Sphere Sparks"));
		}
		else if (BulletType == BulletTypes.HomingPrism)
		{
			StartCoroutine(MagicSparksInit("Prefabs/Emitters/Homing Prism Sparks"));
		}
	}

	IEnumerator MagicSparksInit(string emitter_prefab_name)
	{
		// The emitter only appears after ShootDelay has elapsed.
		yield return new WaitForSeconds(ShootDelay);
		GameObject spark_particles = (GameObject)Instantiate(Resources.Load(emitter_prefab_name, typeof(GameObject)), transform.position, Quaternion.identity);
		spark_particles.transform.parent = transform;
		spark_particles.GetComponent<Particles2D>().Begin();
	}
}
