/*
 * Drives a lava tile: it shows the chosen sprite variant, and in play mode it animates, flickers
 * two core lights, emits smoke every ten seconds and kills the player on contact. Once the
 * hourglass reports ending, Update hardens the block a single time: it stops animation and smoke,
 * shows the hard block and starts Harden, which fades the lights out. After the Hardened flag is
 * set, Update returns at the top, so flicker and freeze handling stop for good.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LavaBlock : EditorUpdater 
{
	public int Variant = 0;

	public Sprite[] SpriteVariants;
	public Sprite[] HardSprites;

	public bool Hardened = false;

	public GameObject CoreLight;
	public GameObject CoreLight2;
	public GameObject HardBlock;

	public float FlickerFrequency = 0.09f;
	public float FlickerStrenght = 0.8f; 

	private SpriteRenderer CoreLightRenderer;
	private SpriteRenderer CoreLight2Renderer;

	private float FlickerTimeOffset = 0f;

	private float BaseCoreIntensity;
	private float BaseCore2Intensity;

    private GameObject lava_particles, smoke_particles;

	public override void Init()
	{
		// Variant indexes SpriteVariants directly, so it must be a valid index into that array.
		GetComponent<SpriteRenderer>().sprite = SpriteVariants[Variant];
	}

	void Start()
	{
		if(!Application.isPlaying)
			return;
		
		Hardened = false;

		// Only variant 1 changes the animation and the hard sprite; other variants keep the
		// animator's default state and the hard block's own sprite.
		if(Variant == 1)
		{
			// Play the different kind of animation :3
			GetComponent<Animator>().Play("flow_B");

			HardBlock.GetComponent<SpriteRenderer>().sprite = HardSprites[Variant];
		}

		CoreLightRenderer = CoreLight.GetComponent<SpriteRenderer>();
		CoreLight2Renderer = CoreLight2.GetComponent<SpriteRenderer>();

		// The starting alpha of each light becomes the base that the flicker in Update subtracts
		// from.
		BaseCoreIntensity = CoreLightRenderer.color.a;
		BaseCore2Intensity = CoreLight2Renderer.color.a;

        // Clears every pending Invoke on this component, then schedules the first puff almost at
        // once and one every ten seconds after that.
        CancelInvoke();
        InvokeRepeating("EmitSmoke", 0.01f, 10f);
	}

    void EmitSmoke()
    {
        // Each call spawns a new emitter slightly above the tile; the field keeps only the latest
        // one, which is the one destroyed when the block hardens.
        smoke_particles = (GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Burning Mini Smoke", typeof(GameObject)), new Vector3(transform.position.x, transform.position.y + 0.02f), Quaternion.identity);
        
        smoke_particles.GetComponent<Particles2D>().Duration = 4f;
        smoke_particles.GetComponent<Particles2D>().radius = 0.07f;
        smoke_particles.GetComponent<Particles2D>().Begin();
    }

	IEnumerator Harden()
	{
		SpriteRenderer HardRenderer = HardBlock.GetComponent<SpriteRenderer>();

		// The lights are switched off once the hard block is fully opaque.
		while(HardRenderer.color.a < 1f)
		{
			// Each step raises the hard block's alpha and lowers both lights by 0.04, so from a
			// transparent start it takes about 25 steps; WaitForSeconds resumes no sooner than the
			// next frame, so this is roughly 25 frames.
			HardRenderer.color = new Color(HardRenderer.color.r, HardRenderer.color.g, HardRenderer.color.b , HardRenderer.color.a + 0.04f);
			CoreLightRenderer.color = new Color(CoreLightRenderer.color.r, CoreLightRenderer.color.g, CoreLightRenderer.color.b , CoreLightRenderer.color.a - 0.04f);
			CoreLight2Renderer.color = new Color(CoreLight2Renderer.color.r, CoreLight2Renderer.color.g, CoreLight2Renderer.color.b , CoreLight2Renderer.color.a - 0.04f);
			yield return new WaitForSeconds(0.005f);
		}

		CoreLight.SetActive(false);
		CoreLight2.SetActive(false);
	}

	void Update()
	{
		if (!Application.isPlaying)
			return;
		
		if (Hardened)
			return;

		// Pause or start the animator
		if(MainSetup.FrozenTime && GetComponent<Animator>().enabled)
			GetComponent<Animator>().enabled = false;
		else if(!MainSetup.FrozenTime && !GetComponent<Animator>().enabled)
			GetComponent<Animator>().enabled = true;

		// Hardening happens once: the flag set here makes every later Update return at the top,
		// and the return below skips this frame's flicker.
		if(Hourglass.Ended || Hourglass.Ending)
			if(!Hardened)
			{
				Hardened = true;

				GetComponent<Animator>().enabled = false;
                // Stops further puffs and removes the most recently spawned smoke emitter.
                CancelInvoke("EmitSmoke");
                Destroy(smoke_particles);

                HardBlock.SetActive(true);
				StartCoroutine(Harden());

				return;
			}
				
		// Core light
		if(FlickerTimeOffset == 0)
			FlickerTimeOffset = Time.time;

		// The start time is taken on the first flicker frame, and taken again next frame if
		// Time.time was still 0. PingPong runs the elapsed time from 0 to FlickerFrequency and
		// back, a 0.18 s cycle at 0.09; multiplied by 0.8 and rounded to two decimals, the dip
		// peaks at 0.07. At 0.05 s in: 0.05 × 0.8 = 0.04, so each light's alpha is its base minus
		// 0.04.
		float Offset = Mathf.Round( Mathf.PingPong(Time.time - FlickerTimeOffset, FlickerFrequency) * FlickerStrenght * 100) / 100;

		CoreLightRenderer.color = new Color(CoreLightRenderer.color.r, CoreLightRenderer.color.g, CoreLightRenderer.color.b, BaseCoreIntensity - Offset);
		CoreLight2Renderer.color = new Color(CoreLight2Renderer.color.r, CoreLight2Renderer.color.g, CoreLight2Renderer.color.b, BaseCore2Intensity - Offset);
	}

	void OnCollisionStay2D(Collision2D other)
	{
		// See if it's the Main Thing :P
		if(other.gameObject.tag == "Player")
		{
			// Check for Magic Shield thing
			BraveLordController BLC = other.transform.root.gameObject.GetComponent<BraveLordController>();

			// Runs on every physics step of contact, so the kill check repeats while the player
			// stays on the lava; the controller is looked up on the root of the touching object,
			// not on the collider's own object.
			if(!BLC.ItemEffects.MagicShield_Enabled && !MainSetup.FrozenTime)
			{
				BLC.BurningDeath = true;
				BLC.Kill(false);
			}
		}

        // At most one lava emitter is tracked at a time: a new one spawns only once the previous
        // is gone (Unity compares a destroyed object equal to null). None spawns for contact with
        // objects tagged lava_particle or while time is frozen.
        if(lava_particles == null && other.gameObject.tag != "lava_particle" && !MainSetup.FrozenTime)
        {
            lava_particles = (GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Lava Particles", typeof(GameObject)), new Vector3(transform.position.x, transform.position.y + 0.03f), Quaternion.identity);
            lava_particles.GetComponent<Particles2D>().Begin();
        }
	}
}
