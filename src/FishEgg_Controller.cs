/*
 * Runs a fish egg in one of two modes. Resting eggs randomly play a short fidget sprite cycle.
 * Hatching eggs are pushed, wobble twice, spawn a piranha and burst into gibs. An optional light
 * fades in while the egg and fish sprites brighten. On entering water the rigidbody's gravity is
 * halved and inverted, and Update keeps flipping gravity at the water line so the egg bobs.
 * Physics pauses while MainSetup.FrozenTime is set.
 */
using UnityEngine;
using System.Collections;

public class FishEgg_Controller : MonoBehaviour {

	public bool Hatching = false;
	public GameObject Egg;
	public GameObject BabyFish;
	public Sprite[] BabyFishSprites;
	public GameObject WaterSplashEmitter;
	public AudioClip water_sound;
	public GameObject GibsEmitter;
	public Transform PiranhaPrefab;
	public GameObject Light;
	private float target_light_alpha;
	private SpriteRenderer EggRenderer;
	private SpriteRenderer BabyFishRenderer;
	private SpriteRenderer LightRenderer;
	private Rigidbody2D Current_Rigidbody;
	private bool Fidgeting = false;
	private bool inWater = false;
	private bool floatingUp = false;
	/// <summary>
	/// World-space height around which the egg bobs.
	/// </summary>
	private float water_line = -0.385f;
	[HideInInspector]
	public bool Frozen = false;
	private Vector2 savedVelocity;
	private float savedAngularVelocity;

	void Start () {
		EggRenderer = Egg.GetComponent<SpriteRenderer>();
		BabyFishRenderer = BabyFish.GetComponent<SpriteRenderer>();
		if (Light != null) {
			LightRenderer = Light.GetComponent<SpriteRenderer>();
			target_light_alpha = LightRenderer.color.a;
			LightRenderer.color = new Color(LightRenderer.color.r, LightRenderer.color.g, LightRenderer.color.b, 0);
			StartCoroutine(EnableGlow());
		}
		// Only hatching eggs fetch the Rigidbody2D, so freezing, bobbing and water slowdown apply
		// only to them; resting eggs still play the splash.
		if (Hatching) {
			Current_Rigidbody = GetComponent<Rigidbody2D>();
			Current_Rigidbody.AddForce(new Vector2(-15, 5));
			StartCoroutine(Hatch());
		} else {
			InvokeRepeating("TryFidget", 0.01f, 0.5f);
		}
	}

	void Update () {
		// Freeze movement when interactions are frozen (i.e. when viewing gallery images).
		if (Current_Rigidbody != null) {
			if (!Frozen && Current_Rigidbody.simulated && MainSetup.FrozenTime) {
				savedVelocity = Current_Rigidbody.velocity;
				savedAngularVelocity = Current_Rigidbody.angularVelocity;
				Current_Rigidbody.simulated = false;
				Frozen = true;
			} else if (Frozen && !MainSetup.FrozenTime) {
				Frozen = false;
				Current_Rigidbody.simulated = true;
				Current_Rigidbody.velocity = savedVelocity;
				Current_Rigidbody.angularVelocity = savedAngularVelocity;
			}
		}
		// Animate the bobbing bouyancy.
		if (inWater) {
			// Gravity flips only when the line is crossed in the current floating direction, so
			// each crossing flips once.
			if (transform.position.y >= water_line && Current_Rigidbody.velocity.y > 0 && floatingUp) {
				floatingUp = false;
				// Each flip divides by 1.1 and reverses sign: -0.5 becomes 0.4545 and then -0.413,
				// so the bobbing slowly weakens.
				Current_Rigidbody.gravityScale = (Current_Rigidbody.gravityScale / 1.1f) * -1;
			} else if (transform.position.y <= water_line && Current_Rigidbody.velocity.y < 0 && !floatingUp) {
				floatingUp = true;
				Current_Rigidbody.gravityScale = (Current_Rigidbody.gravityScale / 1.1f) * -1;
			}
		}
	}

	public void TryFidget () {
		if (!gameObject.activeSelf) {
			// CancelInvoke with no arguments stops every pending invoke on this behaviour,
			// DoHatchFidget included.
			CancelInvoke();
		} else if (Random.Range(0, 5) == 1 && !Fidgeting) {
			StartCoroutine(Fidget());
		}
	}

	IEnumerator Fidget () {
		Fidgeting = true;
		for (int i = 0; i < BabyFishSprites.Length; i++) {
			while (MainSetup.FrozenTime) {
				yield return new WaitForSeconds(0.1f);
			}
			BabyFishRenderer.sprite = BabyFishSprites[i];
			if (Random.Range(0, 10) == 1) {
				// One frame in ten also turns the fish 90°, and the turn is kept afterward.
				BabyFish.transform.localEulerAngles += new Vector3(0, 0, 90);
			}
			yield return new WaitForSeconds(0.03f);
		}
		Fidgeting = false;
	}

	private float shake_decay;
	private float shake_intensity = 0;
	private Vector3 shake_original_scale;
	public void HatchFidget(float intensity = 0.4f, float decay = 0.045f) {
		// Start effect (only one at a time).
		if (shake_intensity == 0) {
			// Set fields.
			shake_original_scale = Egg.transform.localScale;
			shake_intensity = intensity;
			shake_decay = decay;
			InvokeRepeating("DoHatchFidget", 0.001f, 0.05f);
		}
	}
	private void DoHatchFidget () {
		if (shake_intensity > 0 && !MainSetup.FrozenTime) {
			Egg.transform.localScale = shake_original_scale + Random.insideUnitSphere * shake_intensity;
			// With the defaults, 0.4 drops by 0.045 per 0.05 s tick and passes zero on the ninth
			// tick, about 0.45 s, before the scale is reset.
			shake_intensity -= shake_decay;
			if (shake_intensity <= 0) {
				Egg.transform.localScale = shake_original_scale;
				shake_intensity = 0;
				CancelInvoke("DoHatchFidget");
			}
		}
	}

	IEnumerator Hatch () {
		yield return new WaitForSeconds(Random.Range(2f, 4f));
		StartCoroutine(Fidget());
		HatchFidget();
		yield return new WaitForSeconds(1);
		// The first shake has ended by now, so this second HatchFidget starts a new one.
		StartCoroutine(Fidget());
		HatchFidget();
		yield return new WaitForSeconds(0.4f);
		while (MainSetup.FrozenTime) {
			yield return new WaitForSeconds(0.1f);
		}
		// The piranha appears slightly above the egg; destroying the egg then stops its coroutines
		// and invokes.
		Instantiate(PiranhaPrefab, new Vector3(transform.position.x, transform.position.y + 0.02f, transform.position.z), Quaternion.identity);
		yield return new WaitForSeconds(0.1f);
		Particles2D egg_gibs = Instantiate(GibsEmitter, new Vector3(transform.position.x, transform.position.y + 0.08f), Quaternion.identity).GetComponent<Particles2D>();
		egg_gibs.Begin();
		Destroy(this.gameObject);
	}

	IEnumerator EnableGlow () {
		yield return new WaitForSeconds(0.3f);
		// Alpha rises 0.05 every 0.07 s, so a target of 0.5 takes ten steps, about 0.7 s.
		while (LightRenderer.color.a < target_light_alpha) {
			while (MainSetup.FrozenTime) {
				yield return new WaitForSeconds(0.1f);
			}
			LightRenderer.color = new Color(LightRenderer.color.r, LightRenderer.color.g, LightRenderer.color.b, LightRenderer.color.a + 0.05f);
			EggRenderer.color = EggRenderer.color + new Color(0.05f, 0.05f, 0.05f);
			BabyFishRenderer.color = BabyFishRenderer.color + new Color(0.05f, 0.05f, 0.05f);
			yield return new WaitForSeconds(0.07f);
		}
		// Afterwards both sprites are set to white and the light is pinned to the exact target,
		// which removes any overshoot from the 0.05 steps.
		EggRenderer.color = Color.white;
		BabyFishRenderer.color = Color.white;
		LightRenderer.color = new Color(LightRenderer.color.r, LightRenderer.color.g, LightRenderer.color.b, target_light_alpha);
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (other.gameObject.name.Contains("WaterArea") && !inWater) {
			if (Current_Rigidbody != null) {
				inWater = true;
				floatingUp = true;
				// On entry x is divided by 1.3 and y by 1.55; halving and inverting gravity makes
				// the egg rise, which matches floatingUp being true.
				Current_Rigidbody.velocity = new Vector2(Current_Rigidbody.velocity.x / 1.3f, Current_Rigidbody.velocity.y / 1.55f);
				Current_Rigidbody.gravityScale = (Current_Rigidbody.gravityScale / 2f) * -1;
			}
			LevelManager.PlaySoundAt(water_sound, transform.position, Random.Range(1f, 1.5f), 0.8f);
			// The splash appears at the water object's height plus 0.13, above the egg's
			// horizontal position.
			Particles2D water_accent = Instantiate(WaterSplashEmitter, new Vector3(transform.position.x, other.transform.position.y + 0.13f, transform.position.z), Quaternion.identity).GetComponent<Particles2D>();
			water_accent.maxParticles = 30;
			water_accent.spread = 50;
			water_accent.radius = 0.03f;
			water_accent.radius_y = 0.01f;
			water_accent.Begin();
		}
	}
}
