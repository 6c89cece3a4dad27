/*
 * Drives a thrown magnet. At start it spins, gets one push in its facing direction, emits
 * distortion waves every 0.45 s, and if SelfDie is set fades out after 12 s. Until it starts
 * disappearing, each physics step pulls metallic bullets within 2 units that have travelled over
 * 10 units toward it and turns them to face it. Update freezes the body after more than 10 frames
 * of near-zero vertical speed unless TouchingMascarone is set. Water damps its motion and
 * schedules Disappear 0.7 s later. Disappear fades it, tells the player the effect ended and
 * destroys it.
 */
using UnityEngine;
using System.Collections;

public class MegaMagnet : MonoBehaviour
{
	public bool SelfDie = true;
	private float pullRadius = 2.0f;
	private float pullForce = 250.0f;
	[HideInInspector] public bool facingRight;
	[HideInInspector] public bool Disappearing;
	public AudioClip hit_sound;
	public AudioClip water_sound;
	public GameObject WaterSplashEmitter;

	private bool CanStop;
	[HideInInspector] public Rigidbody2D magnet_rigidbody;
	/// <summary>
	/// Consecutive frames with near-zero vertical speed; any movement resets it to 0.
	/// </summary>
	[HideInInspector] public int idle_time;
	[HideInInspector] public bool TouchingMascarone;

	IEnumerator Start()
	{
		magnet_rigidbody = GetComponent<Rigidbody2D>();

		// Spins to 3600 × 0.35 = 1260 degrees over 0.8 s.
		DoSpin(new Vector3(0, 0, 3600 * 0.35f), 0.8f);

		magnet_rigidbody.AddForce(new Vector2(facingRight ? 45 : -45, 100));
		LevelManager.PlaySoundAt(hit_sound, transform.position,
			Random.Range(0.75f, 0.9f), 0.5f, 1);

		InvokeRepeating("DistortionWaves", 0.8f, 0.45f);

		// Idle counting starts 0.2 s in, so the first frames after launch are not counted as
		// resting.
		yield return new WaitForSeconds(0.2f);

		CanStop = true;

		if(SelfDie)
		{
			yield return new WaitForSeconds(12.0f);

			Disappear();
		}
	}

	void Update()
	{
		if(magnet_rigidbody.simulated && CanStop)
		{
			if(Mathf.Abs(magnet_rigidbody.velocity.y) <= 0.0001f)
			{
				idle_time += 1;
			}
			else if(Mathf.Abs(magnet_rigidbody.velocity.y) > 0.0001f)
			{
				idle_time = 0;
			}
		}

		// With the body no longer simulated, the counting branch above stops running.
		if(idle_time > 10 && magnet_rigidbody.simulated && !TouchingMascarone)
		{
			magnet_rigidbody.simulated = false;
		}
	}

	void FixedUpdate()
	{
		if(Disappearing)
			return;

		var colliders = Physics2D.OverlapCircleAll(transform.position, pullRadius);

		foreach(var collider in colliders)
		{
			try
			{
				// A collider with no parent, or a bullet missing either component, throws here,
				// and the empty catch skips it.
				if(collider.gameObject.transform.parent.tag == "bullet")
				{
					var bullet_comp = collider.gameObject.transform.parent.GetComponent<BulletInternal>();
					var bullet_controller = collider.gameObject.transform.root.GetComponent<BulletController>();

					if(bullet_comp.Metallic && bullet_controller.distance_traveled > 10.0f)
					{
						// The force is scaled by the step length; at a 0.02 s step that is 250 ×
						// 0.02 = 5 per step.
						Vector3 to_target = (transform.position - bullet_controller.transform.position);

						bullet_controller.GetComponent<Rigidbody2D>().AddForce((
							to_target.normalized * pullForce * Time.fixedDeltaTime));

						Vector3 diff = transform.position - bullet_controller.transform.position;

						// Only the z and w parts of the look rotation are kept; the bullet turns
						// toward it at a rate of fixedDeltaTime × 5 per step.
						Quaternion rot = Quaternion.LookRotation(diff);

						rot.x = 0;
						rot.y = 0;

						bullet_controller.transform.rotation = 
							Quaternion.Lerp(bullet_controller.transform.rotation, rot, Time.fixedDeltaTime * 5.0f);
					}
				}
			}

			catch(System.Exception)
			{
				
			}
		}
	}

	void DoSpin(Vector3 toAngle, float duration)
	{
		StartCoroutine(CoDoSpin(toAngle, duration));
	}

	IEnumerator CoDoSpin(Vector3 toAngle, float duration)
	{
		Quaternion fromAngle = transform.rotation;

		// t advances by deltaTime / duration, and the sine eases out; the last assignment snaps to
		// the exact target.
		for(float t = 0; t <= 1f; t += Time.deltaTime / duration)
		{
			transform.eulerAngles = new Vector3(0, 0, Mathf.Lerp(fromAngle.z, toAngle.z, Mathf.Sin(t * Mathf.PI * 0.5f)));
			yield return null;
		}

		transform.eulerAngles = toAngle;
	}

	public void Disappear()
	{
		StartCoroutine(CoDisappear());
	}

	IEnumerator CoDisappear()
	{
		Disappearing = true;

		var Renderer = GetComponent<SpriteRenderer>();

		// Alpha and scale drop together by 0.05 for about 20 steps, each waiting at least 0.008 s.
		for(float i = 1.0f; i >= 0.0f; i -= 0.05f)
		{
			Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, i);
			transform.localScale = new Vector3(i, i, 1);

			yield return new WaitForSeconds(0.008f);
		}

		Renderer.color = new Color(Renderer.color.r, Renderer.color.g, Renderer.color.b, 0.0f);
		transform.localScale = new Vector3(0.0f, 0.0f, 1);

		GameObject BraveLordGO = GameObject.FindWithTag("Player");

		if(BraveLordGO != null)
		{
			// Tells the player the item effect ended, passing 0.8.
			BraveLordGO.GetComponent<BraveLordController>().OnItemEffectEnded(0.8f);
		}

		Object.Destroy(gameObject);
	}

	void DistortionWaves()
	{
		GameObject DistortionEffect = 
			(GameObject) Instantiate(Resources.Load("Prefabs/DistortionEffect", typeof(GameObject)),
				transform.position + new Vector3(0, 0, 0.001f), Quaternion.identity);

		// Parented so the waves follow the magnet.
		DistortionEffect.transform.parent = transform;
		DistortionEffect.transform.eulerAngles = new Vector3(270, 0, 0);
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.gameObject.name.Contains("WaterArea"))
		{
			// Water stops the magnet's motion, cuts its spin to a third and sets gravity to 0.05
			// so it sinks slowly.
			magnet_rigidbody.velocity = Vector2.zero;

			magnet_rigidbody.angularVelocity /= 3.0f;

			magnet_rigidbody.gravityScale = 0.05f;

			LevelManager.PlaySoundAt(water_sound, transform.position,
				Random.Range(1f, 1.5f), 0.8f);

			var water_splash = 
				(GameObject) GameObject.Instantiate(WaterSplashEmitter, transform.position, Quaternion.identity);

			Particles2D part_controller = water_splash.GetComponent<Particles2D>();

			part_controller.maxParticles = 30;
			part_controller.spread = 50.0f;
			part_controller.radius = 0.03f;
			part_controller.radius_y = 0.01f;

			part_controller.Begin();

			StartCoroutine(TimedDisappear());
		}
	}

	IEnumerator TimedDisappear()
	{
		yield return new WaitForSeconds(0.7f);

		Disappear();
	}

	void OnCollisionEnter2D(Collision2D other)
	{
		if(other.gameObject.tag == "block")
		{
			LevelManager.PlaySoundAt(hit_sound, transform.position,
				Random.Range(0.75f, 0.9f), 0.5f, 1);
		}
	}
}
