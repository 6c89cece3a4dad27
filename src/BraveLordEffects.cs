/*
 * Runs the Brave Lord's item effects: particle emitters, sounds, sprite shader tints and the timed
 * states that come with them. Most public entry points start coroutines that run an effect through
 * its timeline. Magic Shield and Project East work differently: other code sets their public
 * flags, and Update starts or tears the effect down on the frame the flag changes. Body, current
 * hat and hands are always switched together onto effect materials and later set back to the base
 * materials captured in Start, so Start must run before any effect. Many timed effects report
 * their end through BraveLord.OnItemEffectEnded or OnStrawHatEnded.
 */
using UnityEngine;
using System.Collections;

public class BraveLordEffects : MonoBehaviour {

	/// <summary>
	/// Taken in Start from the same GameObject; nearly every method dereferences it.
	/// </summary>
	private BraveLordController BraveLord;
	/// <summary>
	/// Found by the "curse" tag, and looked up again in ApplyCurse while still null.
	/// </summary>
	[HideInInspector]
	public CurseController Curse;

	/* This script controls all of the Brave Lord's effects sprites and pickup effects */

	// Initialization
	private Material base_bravelord_material;
	/// <summary>
	/// Captured once in Start and reassigned whenever an effect ends. The hat one comes from
	/// whichever hat was current at Start, and that is what the current hat receives on every
	/// restore.
	/// </summary>
	private Material base_hat_material;
	private Material base_hands_material;
	/// <summary>
	/// Only the body renderer is cached for good; the hat and hands renderers are re-read through
	/// the helpers because the current hat can change.
	/// </summary>
	private Renderer bravelord_renderer;
	private Renderer currenthat_renderer;
	private Renderer hands_renderer;

	/*
	### General Variables ###
	*/

	public int CurseIncrement = 2;


	/*
	### Sparks ###
	*/

	public Transform Sparks_Effect;
	public AudioClip spark_sound;

	/*
	### Magic Shield ###
	*/

	public bool MagicShield_Enabled;
	public Transform MagicShield_Effect;
	/// <summary>
	/// Set when the shield starts: 6 seconds with the Wizard Hat, otherwise 3. The shader holds its
	/// colour one second less.
	/// </summary>
	private float MagicShield_Duration;
	public AudioClip magic_shield_sound;
	public AudioClip magic_shield_hit;

	/*
	### Project East ###
	*/

	public bool ProjectEast_Enabled;
	public Transform ProjectEast_Effect;
	[HideInInspector]
	public GameObject ProjectEast_SmallOrgan;
	public AudioClip project_east_sound;
	public AudioClip project_east_end_sound;

	/*
	### Slime Pickup ###
	*/

	public GameObject SlimeSplashEmitter;
	public AudioClip slime_sound;

	/*
	### Water Pickup ###
	*/

	public GameObject WaterSplashEmitter;
	public AudioClip water_sound;

	/*
	### Burning Flames ###
	*/

	public bool IsBurning;
	public AudioClip burning_sound;
	public GameObject BurningFlamesEmitter;
	public GameObject BurningSmokeEmitter;

	/*
	### Herbicide Gas ###
	*/

	public GameObject HerbicideGasEmitter;
	public bool Herbicide_Enabled;
	public AudioClip spray_sound;

	/*
	### Power Drink ###
	*/

	public GameObject PowerDrinkEmitter;
	public bool PowerDrink_Enabled;
	/// <summary>
	/// Kept so CoPowerDrinkEffect_Stop can stop the emitter that CoPowerDrinkEffect parented to the
	/// Brave Lord.
	/// </summary>
	private GameObject PowerParticles;
	public AudioClip powerdrink_swallow_sound;
	public AudioClip powerdrink_start_sound;
	public AudioClip powerdrink_end_sound;
	public AudioClip powerjump_sound;

	/*
	### Swift Drink ###
	*/

	public GameObject SwiftDrinkEmitter;
	public bool SwiftDrink_Enabled;
	private GameObject SwiftParticles;

	/*
	### Straw Hat ###
	*/

	public AudioClip teleport_sound;
	public AudioClip maple_leaves_sound;

	/*
	### Wizard Hat ###
	*/

	// Heaven's Light
	public Transform HeavensLight;
	[HideInInspector]
	public HeavensLightController Current_HeavensLight;

	/*
	### Holy Hat ###
	*/

	public AudioClip universal_remote_sound;

	// Use this for initialization
	void Start () {
		// Initialization
		IsBurning = false;
		// Flags start off, so Update's start branches wait until other code sets them to true.
		MagicShield_Enabled = false;
		ProjectEast_Enabled = false;
		Herbicide_Enabled = false;

		// Get Components
		BraveLord = GetComponent<BraveLordController>();
		bravelord_renderer = BraveLord.GetComponent<Renderer>();

		// Base Material Setup
		base_bravelord_material = BraveLord.GetComponent<Renderer>().material;
		// Reading Renderer.material gives each renderer its own material instance; these instances
		// are what every effect restores.
		base_hat_material = BraveLord.CurrentHat.GetComponent<Renderer>().material;
		base_hands_material = BraveLord.Hands.GetComponent<Renderer>().material;

		// Find Curse
		CurseInit();
	}

	/// <summary>
	/// Takes the first object tagged "curse". If none exists, Curse stays null and ApplyCurse
	/// retries later.
	/// </summary>
	void CurseInit() {
		GameObject CurseObject = GameObject.FindWithTag("curse");
		if(CurseObject != null)
			Curse = CurseObject.GetComponent<CurseController>();
	}

	/// <summary>
	/// Adds 1 curse with the Holy Hat, otherwise CurseIncrement (2 by default). Nothing is added
	/// when no curse object is found or when it is inactive.
	/// </summary>
	public void ApplyCurse() {
		if(Curse == null)
			CurseInit();
		
		if(Curse != null && Curse.gameObject.activeSelf)
			Curse.AddCurse(BraveLord.HasHat("Holy Hat") ? 1 : CurseIncrement);
	}
	
	// Update is called once per frame
	void Update () {
	
		// Magic Shield Effect
		if(MagicShield_Enabled && !IsInvoking("MagicShield_Aura")) {
			// IsInvoking doubles as the "shield running" marker, so this branch runs only on the
			// first frame after the flag is turned on.
			MagicShield_Duration = BraveLord.HasHat("Wizard Hat") ? 6f : 3f; // Extended duration for wizard hat

			LevelManager.PlaySoundAt(magic_shield_sound, transform.position);

			// Spawns two afterimages every 0.03 seconds, about 33 per second each for body and
			// hat, until the invoke is cancelled.
			InvokeRepeating("MagicShield_Aura", 0.01f, 0.03f);
			// The timed coroutine clears the flag; the else branch below then cancels the aura on
			// the next frame.
			MagicShield_TimedDisable();
			StartCoroutine(MagicShieldShader());
		} else if(!MagicShield_Enabled && IsInvoking("MagicShield_Aura")) {


			// Replays the start sound at 0.8 pitch as the shield's end cue.
			LevelManager.PlaySoundAt(magic_shield_sound, transform.position, 0.8f);

			CancelInvoke("MagicShield_Aura");
		}

		// ProjectEast Effect
		if(ProjectEast_Enabled && ProjectEast_SmallOrgan == null) {

			// Initialize Body Parts
			currenthat_renderer = CurrentHat_Renderer();
			hands_renderer = Hands_Renderer();

			// Set Standard Material
			bravelord_renderer.material = base_bravelord_material;
			currenthat_renderer.material = base_hat_material;
			hands_renderer.material = base_hands_material;

			// See through effect (sprite)
			bravelord_renderer.material.color = new Color(bravelord_renderer.material.color.r,
			                                              bravelord_renderer.material.color.g,
			                                              bravelord_renderer.material.color.b, 0.5f);
			
			// Body and hat are made half transparent, while the hands are hidden entirely with
			// alpha 0.
			currenthat_renderer.material.color = new Color(currenthat_renderer.material.color.r,
			                                               currenthat_renderer.material.color.g,
			                                               currenthat_renderer.material.color.b, 0.5f);
			
			hands_renderer.material.color = new Color(hands_renderer.material.color.r,
			                                          hands_renderer.material.color.g,
			                                          hands_renderer.material.color.b, 0f);

			// Disable hit-box
			BraveLord.Hitbox.SetActive(false);

			// Cool effects woooh
			LevelManager.PlaySoundAt(project_east_sound, transform.position, 1.2f);
			// If the body renderer is disabled, nothing is spawned and ProjectEast_SmallOrgan
			// stays null.
			ProjectEast_Instantiate(transform);
			ProjectEast_TimedDisable();

			// Disable torch fading
			GameObject[] torches = GameObject.FindGameObjectsWithTag("torch");
			// Every torch found by tag must carry a TorchFlicker component, or GetComponent
			// returns null here.
			foreach(GameObject torch in torches)
				torch.GetComponent<TorchFlicker>().Covered = false;
		} else if(!ProjectEast_Enabled && ProjectEast_SmallOrgan != null) {
			// End branch: base materials and full alpha come back, and the hitbox is re-enabled.
			currenthat_renderer = CurrentHat_Renderer();
			hands_renderer = Hands_Renderer();
			
			bravelord_renderer.material = base_bravelord_material;
			currenthat_renderer.material = base_hat_material;
			hands_renderer.material = base_hands_material;
			
			Destroy(ProjectEast_SmallOrgan);

			LevelManager.PlaySoundAt(project_east_end_sound, transform.position, 1.1f);

			bravelord_renderer.material.color = new Color(bravelord_renderer.material.color.r,
			                                               bravelord_renderer.material.color.g,
			                                               bravelord_renderer.material.color.b, 1.0f);
			
			currenthat_renderer.material.color = new Color(currenthat_renderer.material.color.r,
			                                               currenthat_renderer.material.color.g,
			                                               currenthat_renderer.material.color.b, 1.0f);
			
			hands_renderer.material.color = new Color(hands_renderer.material.color.r,
			                                          hands_renderer.material.color.g,
			                                          hands_renderer.material.color.b, 1f);
			
			BraveLord.Hitbox.SetActive(true);
		} else if(ProjectEast_Enabled && ProjectEast_SmallOrgan != null) {
			// Each frame the small object follows the hat's height minus 0.11, keeping its own x
			// and z.
			ProjectEast_SmallOrgan.transform.localPosition = new Vector3(ProjectEast_SmallOrgan.transform.localPosition.x, BraveLord.Hat.transform.localPosition.y - 0.11f, ProjectEast_SmallOrgan.transform.localPosition.z);
		}
	} // End Update()
	
	/// <summary>
	/// Re-read on every call so the hat worn at that moment is used.
	/// </summary>
	Renderer CurrentHat_Renderer() {
		return BraveLord.CurrentHat.GetComponent<Renderer>();
	}
	
	Renderer Hands_Renderer() {
		return BraveLord.Hands.GetComponent<Renderer>();
	}
	
	/// <summary>
	/// One afterimage copies the body sprite, the other copies the current hat sprite.
	/// </summary>
	void MagicShield_Aura() {
		MagicShield_Instantiate(transform);
		MagicShield_Instantiate(BraveLord.CurrentHat.transform);
	}
	
	void MagicShield_TimedDisable() {
		StartCoroutine(CoMagicShield_TimedDisable());
	}
	
	IEnumerator CoMagicShield_TimedDisable() {
		// Wait for specified duration
		yield return new WaitForSeconds(MagicShield_Duration);
		
		// Turn off magic shield
		MagicShield_Enabled = false;
		// Reports the end to the controller with 1.3 as its argument; that value's use lies in
		// BraveLordController.
		BraveLord.OnItemEffectEnded(1.3f);
	} // End CoMagicShield_TimedDisable()
	
	/// <summary>
	/// Returns without spawning anything while this object's renderer is disabled.
	/// </summary>
	void MagicShield_Instantiate(Transform Parent) {
		// Check for renderer
		if(!GetComponent<Renderer>().enabled) {
			return;
		}
		
		// Instantiate effect
		Transform effect = (Transform) Instantiate(MagicShield_Effect, Vector3.zero, Quaternion.identity);
		
		// Parent transform to bottom left
		effect.transform.parent = Parent;
		
		// Set Position
		int randnum = Random.Range(0, 2);
		effect.transform.localPosition = new Vector3(Random.Range(-0.02f, 0.02f), Random.Range(-0.02f, 0.02f), randnum == 1 ? -0.03f : 0.01f);
		
		// Check for positive local scale
		effect.transform.localScale = new Vector3(effect.transform.localScale.x * transform.localScale.x, effect.transform.localScale.y * transform.localScale.y, effect.transform.localScale.z);
		
		// Set Sprite
		effect.GetComponent<SpriteRenderer>().sprite = Parent.GetComponent<SpriteRenderer>().sprite;

		// Set Color
		Color sprite_color = effect.GetComponent<SpriteRenderer>().color;
		float reduction = 1.6f;
		// For darkened copies, each RGB channel is divided by 1.6 and alpha is kept; for example,
		// red 0.8 becomes 0.5.
		effect.GetComponent<SpriteRenderer>().color = randnum == 1 ? new Color(sprite_color.r / reduction, sprite_color.g / reduction, sprite_color.b / reduction, sprite_color.a) : sprite_color;
	}
	
	IEnumerator MagicShieldShader() {
		// For example, a 3 second shield holds for 2 seconds, plus a 0.4 second fade in and a 0.5
		// second fade out.
		return EffectShader("MagicShieldEdgeTemplate", MagicShield_Duration - 1f);
	}
	
	/// <summary>
	/// Loads the named template material, puts one new PixelColorReplace material on body, hat and
	/// hands, and fades its edge and tint colours toward the template. It holds for Duration
	/// seconds, fades back to white tint and black edge, then restores the base materials.
	/// </summary>
	IEnumerator EffectShader(string ColorTemplate, float Duration) {
		//Load PixelColorReplace;
		Material effect_material_template = Resources.Load(ColorTemplate) as Material;
		
		//Create a temporary material on this game object;
		Material effect_material = new Material(Shader.Find("Custom/PixelColorReplace"));
		
		//get the template colors;
		Color template_tint = effect_material_template.GetColor("_ColorTint");
		Color template_in = effect_material_template.GetColor("_Color1in");
		Color template_out = effect_material_template.GetColor("_Color1out");
		
		//Replace this material with our new material;
		effect_material.SetColor("_ColorTint", Color.white);
		effect_material.SetColor("_Color1in", template_in);
		effect_material.SetColor("_Color1out", Color.black);
		// All three renderers receive the same material, and every frame all three are given the
		// same colours.
		bravelord_renderer.material = effect_material;
		CurrentHat_Renderer().material = effect_material;
		Hands_Renderer().material = effect_material;
		
		//declare color change variables;
		Color edge_color = new Color();
		Color tint_color = new Color();
		
		//declare default base colors;
		Color base_edge_color = bravelord_renderer.material.GetColor("_Color1out");
		Color base_tint_color = bravelord_renderer.material.GetColor("_ColorTint");
		
		float timer = 0;
		float timeInterval = 1;
		float speed = 2.5f;
		
		//early color fade stage;
		while(timer < timeInterval)
		{
			// Color.Lerp clamps t to 1. At speed 2.5 the fade in takes about 0.4 seconds; at speed
			// 2 the fade out takes about 0.5 seconds.
			timer += Time.deltaTime * speed;
			//update the colors;
			edge_color = Color.Lerp(base_edge_color, template_out, timer);
			tint_color = Color.Lerp(base_tint_color, template_tint, timer);
			//set color for current sprite;
			bravelord_renderer.material.SetColor("_Color1out", edge_color);
			CurrentHat_Renderer().material.SetColor("_Color1out", edge_color);
			Hands_Renderer().material.SetColor("_Color1out", edge_color);
			bravelord_renderer.material.SetColor("_ColorTint", tint_color);
			CurrentHat_Renderer().material.SetColor("_ColorTint", tint_color);
			Hands_Renderer().material.SetColor("_ColorTint", tint_color);
			
			yield return null;
		}
		
		yield return new WaitForSeconds(Duration);
		
		//final fade back to original color;
		//reset original colors;
		base_edge_color = template_out;
		base_tint_color = template_tint;
		
		timer = 0;
		speed = 2;
		while(timer < timeInterval)
		{
			timer += Time.deltaTime * speed;
			//update the colors;
			edge_color = Color.Lerp(base_edge_color, Color.black, timer);
			tint_color = Color.Lerp(base_tint_color, Color.white, timer);
			//set color for current sprite;
			bravelord_renderer.material.SetColor("_Color1out", edge_color);
			CurrentHat_Renderer().material.SetColor("_Color1out", edge_color);
			Hands_Renderer().material.SetColor("_Color1out", edge_color);
			bravelord_renderer.material.SetColor("_ColorTint", tint_color);
			CurrentHat_Renderer().material.SetColor("_ColorTint", tint_color);
			Hands_Renderer().material.SetColor("_ColorTint", tint_color);
			
			yield return null;
		}
		
		// Base materials are set back without checking whether another effect is still running.
		bravelord_renderer.material = base_bravelord_material;
		CurrentHat_Renderer().material = base_hat_material;
		Hands_Renderer().material = base_hands_material;
	} // End EffectShader()

	void ProjectEast_TimedDisable() {
		StartCoroutine(CoProjectEast_TimedDisable());
	}
	
	IEnumerator CoProjectEast_TimedDisable() {
		// Wait the duration
		yield return new WaitForSeconds(BraveLord.HasHat("Wizard Hat") ? 10f : 5f);
		
		// Area-kill immunity starts before the flag clears. Update turns the hitbox back on only
		// on the next frame, so the immunity covers that moment.
		PauseAreaKill();
		
		// Turn off project East
		ProjectEast_Enabled = false;
		BraveLord.OnItemEffectEnded(1.3f);
	} // End CoProjectEast_TimedDisable()

	public void PauseAreaKill() {
		StartCoroutine(CoPauseAreaKill());
	}

	/// <summary>
	/// Area kills are off for half a second, then turned back on unconditionally.
	/// </summary>
	IEnumerator CoPauseAreaKill() {
		// Briefly make the Brave Lord immune to area kills
		BraveLord.AreaKillable = false;
		yield return new WaitForSeconds(0.50f);
		BraveLord.AreaKillable = true;
	}

	/// <summary>
	/// Returns while this object's renderer is disabled, leaving ProjectEast_SmallOrgan null.
	/// </summary>
	void ProjectEast_Instantiate(Transform Parent) {
		// Check for renderer
		if(!GetComponent<Renderer>().enabled) {
			return;
		}
		
		// Instantiate effect
		ProjectEast_SmallOrgan = ((Transform) Instantiate(ProjectEast_Effect, Vector3.zero, Quaternion.identity)).gameObject;
		
		// Parent transform to bottom left
		ProjectEast_SmallOrgan.transform.parent = Parent;
		
		// Set Position
		ProjectEast_SmallOrgan.transform.localPosition = new Vector3(0f,
		                                                             BraveLord.Hat.transform.localPosition.y - 0.11f,
		                                                             -0.03f);
	}
	
	/// <summary>
	/// The type picks a sparks material template. Any type not listed, including "regular", keeps
	/// the prefab's own material.
	/// </summary>
	public void Sparks_Instantiate(Transform Parent, string type = "regular") {
		// Check for renderer
		if(!GetComponent<Renderer>().enabled) {
			return;
		}
		
		// Instantiate effect
		Transform effect = (Transform) Instantiate(Sparks_Effect, Vector3.zero, Quaternion.identity);

		Vector3 effect_position = new Vector3(0f, 0.01f, effect.transform.localPosition.z);

		// Load Material Template Colors
		if(type == "magic") {
			effect.gameObject.GetComponent<Renderer>().material = Resources.Load("MagicSparksTemplate") as Material;
		}
		else if(type == "goblin") {
			effect.gameObject.GetComponent<Renderer>().material = Resources.Load("GoblinSparksTemplate") as Material;
		}
		else if(type == "holy") {
			effect.gameObject.GetComponent<Renderer>().material = Resources.Load("HolySparksTemplate") as Material;
		}
		else if(type == "juggler") {
			effect.gameObject.GetComponent<Renderer>().material = Resources.Load("JugglerSparksTemplate") as Material;
		}
		else if(type == "welder") {
			effect.gameObject.GetComponent<Renderer>().material = Resources.Load("WelderSparksTemplate") as Material;
			// "welder" also moves the sparks to -0.01, -0.03 instead of 0, 0.01.
			effect_position = new Vector3(-0.01f, -0.03f, effect.transform.localPosition.z); //hacky af;
		}
		else if(type == "thunder") {
			effect.gameObject.GetComponent<Renderer>().material = Resources.Load("ThunderSparksTemplate") as Material;
		}

		if(Parent != null)
		{
			// Parent transform to bottom left
			effect.transform.parent = Parent;
		}
		else
		{
			// With no parent, localPosition is the world position, so the sparks appear 0.13 above
			// the Brave Lord's origin.
			effect_position = BraveLord.transform.position + new Vector3(0, 0.13f, 0);
		}
		
		// Position Change
		effect.transform.localScale = new Vector3(0.666f, 0.666f, 1f);
		// Camera_Y_Fix is subtracted in both the parented and the world-space case.
		effect.transform.localPosition = new Vector3(effect_position.x, effect_position.y - CameraAdjustments.Camera_Y_Fix, effect_position.z);
	}
	
	public void SlimeSplash() {
		LevelManager.PlaySoundAt(slime_sound, transform.position, 0.85f);
		// The emitter is not parented, so it stays in world space 0.18 above the Brave Lord.
		GameObject effect = (GameObject) Instantiate(SlimeSplashEmitter, new Vector3(BraveLord.transform.position.x, BraveLord.transform.position.y + 0.18f), Quaternion.identity);
		effect.GetComponent<Particles2D>().Begin();
		BraveLord.OnItemEffectEnded(1.3f);
	}

	public void WaterSplash() {
		// Clearing IsBurning cuts CoBurningEffect's delay short and makes it destroy its flame and
		// smoke.
		IsBurning = false;
		LevelManager.PlaySoundAt(water_sound, transform.position, 0.85f);
		GameObject effect = (GameObject) Instantiate(WaterSplashEmitter, new Vector3(BraveLord.transform.position.x, BraveLord.transform.position.y + 0.18f), Quaternion.identity);
		effect.GetComponent<Particles2D>().Begin();
		BraveLord.OnItemEffectEnded(1.3f);
	}

	public void DeadlyWaterSplash(GameObject other) {
		IsBurning = false;
		LevelManager.PlaySoundAt(water_sound, transform.position, 0.85f);
		// Height comes from the other object (plus 0.13) rather than from the Brave Lord. The
		// emitter is reshaped to be wider and flatter before Begin.
		Particles2D effect = ((GameObject) Instantiate(WaterSplashEmitter, new Vector3(BraveLord.transform.position.x, other.transform.position.y + 0.13f), Quaternion.identity)).GetComponent<Particles2D>();
		
		effect.maxParticles = 110;
		effect.spread = 50;
		effect.radius = 0.09f;
		effect.radius_y = 0.01f;
		effect.Begin();
	}

	public void PowerDrinkEffect() {
		StartCoroutine(CoPowerDrinkEffect());
	}

	/// <summary>
	/// Timeline: swallow sound at 0 seconds, shader and shake at 0.3, then particles and power
	/// jumps at 0.5. There are 6 power jumps with the Wizard Hat, otherwise 3.
	/// </summary>
	IEnumerator CoPowerDrinkEffect() {
		PowerDrink_Enabled = true;

		LevelManager.PlaySoundAt(powerdrink_swallow_sound, transform.position, 1.2f);
		yield return new WaitForSeconds(0.3f);

		StartCoroutine(PowerDrinkShader());

		LevelManager.PlaySoundAt(powerdrink_start_sound, transform.position);
		
		//Intense shaking;
		BraveLord.Shake(6f, 0.09f, true);
		
		yield return new WaitForSeconds(0.2f);

		// Set in motion effects;
		PowerParticles = (GameObject) Instantiate(PowerDrinkEmitter, new Vector3(transform.position.x, transform.position.y + 0.09f), Quaternion.identity);
		PowerParticles.transform.parent = transform;
		PowerParticles.GetComponent<Particles2D>().Begin();
		BraveLord.PowerJumpsRemaining = BraveLord.HasHat("Wizard Hat") ? 6 : 3;
	} // End CoPowerDrinkEffect()

	public void PowerDrinkEffect_Stop() {
		StartCoroutine(CoPowerDrinkEffect_Stop());
	} // End PowerDrinkEffect_Stop

	IEnumerator CoPowerDrinkEffect_Stop() {
		// Jumps are zeroed at once, but PowerDrink_Enabled stays true for one more second.
		BraveLord.PowerJumpsRemaining = 0;
		yield return new WaitForSeconds(1f);
		PowerDrink_Enabled = false;
		LevelManager.PlaySoundAt(powerdrink_end_sound, transform.position);
		PowerParticles.GetComponent<Particles2D>().StopAndDestroy();
		BraveLord.OnItemEffectEnded(1.3f);
	} // End CoPowerDrinkEffect_Stop

	IEnumerator PowerDrinkShader() {
		// Total tint time is about 0.4 + 0.1 + 0.5 = 1 second.
		return EffectShader("PowerDrinkEdgeTemplate", 0.1f);
	}

	public void SwiftDrinkEffect() {
		StartCoroutine(CoSwiftDrinkEffect());
	}
	
	/// <summary>
	/// Same timeline as the power drink, with start and end sounds at 1.5 pitch. It grants double
	/// jumps instead.
	/// </summary>
	IEnumerator CoSwiftDrinkEffect() {
		SwiftDrink_Enabled = true;
		
		LevelManager.PlaySoundAt(powerdrink_swallow_sound, transform.position, 1.2f);
		yield return new WaitForSeconds(0.3f);
		
		StartCoroutine(SwiftDrinkShader());
		
		LevelManager.PlaySoundAt(powerdrink_start_sound, transform.position, 1.5f);
		
		//Intense shaking;
		BraveLord.Shake(6f, 0.09f, true);
		
		yield return new WaitForSeconds(0.2f);
		
		// Set in motion effects;
		SwiftParticles = (GameObject) Instantiate(SwiftDrinkEmitter, new Vector3(transform.position.x, transform.position.y + 0.09f), Quaternion.identity);
		SwiftParticles.transform.parent = transform;
		SwiftParticles.GetComponent<Particles2D>().Begin();
		BraveLord.DoubleJumpsRemaining = BraveLord.HasHat("Wizard Hat") ? 6 : 3;
	} // End CoSwiftDrinkEffect()
	
	public void SwiftDrinkEffect_Stop() {
		StartCoroutine(CoSwiftDrinkEffect_Stop());
	} // End SwiftDrinkEffect_Stop
	
	IEnumerator CoSwiftDrinkEffect_Stop() {
		BraveLord.DoubleJumpsRemaining = 0;
		yield return new WaitForSeconds(1f);
		SwiftDrink_Enabled = false;
		LevelManager.PlaySoundAt(powerdrink_end_sound, transform.position, 1.5f);
		SwiftParticles.GetComponent<Particles2D>().StopAndDestroy();
		BraveLord.OnItemEffectEnded(1.3f);
	} // End CoSwiftDrinkEffect_Stop
	
	IEnumerator SwiftDrinkShader() {
		return EffectShader("SwiftDrinkEdgeTemplate", 0.1f);
	}
	
	public void HerbicideEffect() {
		StartCoroutine(CoHerbicideEffect());
	}
	
	/// <summary>
	/// Herbicide_Enabled stays true for 10 seconds. The shader holds for 10 seconds as well, so the
	/// tint ends about 0.9 seconds later because of its fades.
	/// </summary>
	IEnumerator CoHerbicideEffect() {
		LevelManager.PlaySoundAt(spray_sound, transform.position);
		
		Herbicide_Enabled = true;
		GameObject gas_particles = (GameObject) Instantiate(HerbicideGasEmitter, new Vector3(transform.position.x, transform.position.y + 0.09f), Quaternion.identity);
		gas_particles.transform.parent = transform;
		gas_particles.GetComponent<Particles2D>().rate = 200;
		gas_particles.GetComponent<Particles2D>().maxParticles = 55;
		gas_particles.GetComponent<Particles2D>().Duration = 38;
		gas_particles.GetComponent<Particles2D>().Begin();
		StartCoroutine(HerbicideShader());
		yield return new WaitForSeconds(10f);
		Herbicide_Enabled = false;
		BraveLord.OnItemEffectEnded(1.3f);
	} // End CoHerbicideEffect()
	
	IEnumerator HerbicideShader() {
		return EffectShader("HerbicideEdgeTemplate", 10f);
	}

	public void BurningEffect() {
		StartCoroutine(CoBurningEffect());
	}

	/// <summary>
	/// Does nothing while Magic Shield or Project East is on. A second call while already burning
	/// kills the Brave Lord. Otherwise it starts flames, smoke and a burning tint, waits, then
	/// fades the tint out.
	/// </summary>
	public IEnumerator CoBurningEffect() {
		if(MagicShield_Enabled || ProjectEast_Enabled)
			yield break;

		// BurningDeath is set before Kill is called.
		if(IsBurning) {
			BraveLord.BurningDeath = true;
			BraveLord.Kill(false);
			yield break;
		}

		IsBurning = true;
		GameObject flame_particles = (GameObject) Instantiate(BurningFlamesEmitter, new Vector3(transform.position.x, transform.position.y + 0.09f), Quaternion.identity);
		flame_particles.transform.parent = transform;
		flame_particles.GetComponent<Particles2D>().Begin();

		GameObject smoke_particles = (GameObject) Instantiate(BurningSmokeEmitter, new Vector3(transform.position.x, transform.position.y + 0.09f), Quaternion.identity);
		smoke_particles.transform.parent = transform;
		smoke_particles.GetComponent<Particles2D>().Begin();

		LevelManager.PlaySoundAt(burning_sound, transform.position);

		//Load Burning Material Template
		Material burning_material_template = Resources.Load("BurningEdgeTemplate") as Material;
		
		//Create a temporary material on this game object
		Material burning_material = new Material(Shader.Find("Custom/PixelColorReplace"));
		
		//Apply Burning Material template colors to temporary material
		Color template_tint = burning_material_template.GetColor("_ColorTint");
		Color template_in = burning_material_template.GetColor("_Color1in");
		Color template_out = burning_material_template.GetColor("_Color1out");
		
		//Replace this material with our new material
		burning_material.SetColor("_ColorTint", Color.white);
		burning_material.SetColor("_Color1in", template_in);
		burning_material.SetColor("_Color1out", Color.black);
		bravelord_renderer.material = burning_material;
		CurrentHat_Renderer().material = burning_material;
		Hands_Renderer().material = burning_material;
		
		//declare color change variables
		Color edge_color = new Color();
		Color tint_color = new Color();
		
		//declare default base colors
		Color base_edge_color = bravelord_renderer.material.GetColor("_Color1out");
		Color base_tint_color = bravelord_renderer.material.GetColor("_ColorTint");
		
		
		float timer = 0;
		float timeInterval = 1;
		float speed = 2.5f;
		
		// Both fade loops stop early if Magic Shield or Project East turns on mid-fade.
		while(timer < timeInterval && !MagicShield_Enabled && !ProjectEast_Enabled)
		{
			timer += Time.deltaTime * speed;
			//update the colors
			edge_color = Color.Lerp(base_edge_color, template_out, timer);
			tint_color = Color.Lerp(base_tint_color, template_tint, timer);
			//set color for current sprite
			bravelord_renderer.material.SetColor("_Color1out", edge_color);
			CurrentHat_Renderer().material.SetColor("_Color1out", edge_color);
			Hands_Renderer().material.SetColor("_Color1out", edge_color);
			bravelord_renderer.material.SetColor("_ColorTint", tint_color);
			CurrentHat_Renderer().material.SetColor("_ColorTint", tint_color);
			Hands_Renderer().material.SetColor("_ColorTint", tint_color);
			
			yield return null;
		}
		
		//delayed start
		float delayPeriod = 2f;
		
		//score modifier, extrapolate;
		bool WeldingMaskOn = BraveLord.HasHat("Welding Mask");
		
		if(WeldingMaskOn)
		{
			// With the Welding Mask the wait drops from 2 seconds to 0.8, and WeldingMaskPower is
			// called once.
			delayPeriod = 0.8f;

			BraveLord.WeldingMaskPower();
		}
		
		float currentTime = Time.time + delayPeriod;
		// Waits in real time and ends early once IsBurning is cleared, for example by WaterSplash.
		while(Time.time < currentTime && IsBurning) {
			yield return null;
		}

		// Particles are destroyed only when the fire was put out or the mask is worn; otherwise
		// this coroutine leaves them in place.
		if(!IsBurning || WeldingMaskOn) {
			Destroy(flame_particles);
			Destroy(smoke_particles);
		}
		
		//fade out stage
		//reset original colors
		base_edge_color = template_out;
		base_tint_color = template_tint;
		timer = 0;
		speed = 2;
		
		while(timer < timeInterval && !MagicShield_Enabled && !ProjectEast_Enabled)
		{
			timer += Time.deltaTime * speed;
			//update the colors
			edge_color = Color.Lerp(base_edge_color, Color.black, timer);
			tint_color = Color.Lerp(base_tint_color, Color.white, timer);
			//set color for current sprite
			bravelord_renderer.material.SetColor("_Color1out", edge_color);
			CurrentHat_Renderer().material.SetColor("_Color1out", edge_color);
			Hands_Renderer().material.SetColor("_Color1out", edge_color);
			bravelord_renderer.material.SetColor("_ColorTint", tint_color);
			CurrentHat_Renderer().material.SetColor("_ColorTint", tint_color);
			Hands_Renderer().material.SetColor("_ColorTint", tint_color);
			
			yield return null;
		}

		// Restoring is skipped while Magic Shield or Project East is on, so their materials are
		// kept.
		if(!MagicShield_Enabled && !ProjectEast_Enabled) {
			bravelord_renderer.material = base_bravelord_material;
			CurrentHat_Renderer().material = base_hat_material;
			Hands_Renderer().material = base_hands_material;
		}
		// A second burn kills only while IsBurning is set: about 0.4 + 2 + 0.5 seconds without the
		// mask.
		IsBurning = false;
	} // End

	public void TeleportEffect() {
		StartCoroutine(CoTeleportEffect());
	}
	
	/// <summary>
	/// Physics is frozen, the sprite is squashed to zero height, mirrored across x = 0, and
	/// stretched back. Then counters are updated and materials and colours restored.
	/// </summary>
	IEnumerator CoTeleportEffect() {
		LevelManager.PlaySoundAt(teleport_sound, transform.position);
		
		// Prepare for down scaling
		GetComponent<Rigidbody2D>().isKinematic = true;
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;

		// Remember base color
		Color bravelord_base_color = GetComponent<SpriteRenderer>().color;
		Color currenthat_base_color = BraveLord.CurrentHat.GetComponent<SpriteRenderer>().color;

		// White Out
		GetComponent<SpriteRenderer>().color = Color.white;
		BraveLord.CurrentHat.GetComponent<SpriteRenderer>().color = Color.white;

		// Repalce renderer material templates
		Material effect_material = Resources.Load("TeleportEdgeTemplate") as Material;
		bravelord_renderer.material = effect_material;
		CurrentHat_Renderer().material = effect_material;
        Hands_Renderer().material = effect_material;
        
        // Scale Down
        float speed = 9.8f;
        // At speed 9.8, timer drops from 1 to 0 or below in about 0.1 seconds. The y scale is set
        // to timer each frame.
        float timer = 1f, timeInterval = 0f;
        while(timer > timeInterval) {
            timer -= Time.deltaTime * speed;
            transform.localScale = new Vector3(transform.localScale.x, timer, transform.localScale.z);
            yield return null;
        }

        // Teleport
        transform.position = new Vector3(transform.position.x * -1, transform.position.y, transform.position.z);

        // Scale Up
        timer = 0f;
        timeInterval = 1f;
        while(timer < timeInterval) {
        	timer += Time.deltaTime * speed;
            transform.localScale = new Vector3(transform.localScale.x, timer, transform.localScale.z);
            yield return null;
        }

        // Teleport Done
        transform.localScale = new Vector3(transform.localScale.x, 1f, transform.localScale.z);

        // Teleports are counted only while trap patterns have not ended. TeaBagCount goes down but
        // never below 0.
        if(!TrapController.PatternsEnded) {
        	BraveLord.ThunderTeleports++;

        	if(BraveLord.TeaBagCount > 0)
        		BraveLord.TeaBagCount--;

        	if(BraveLord.ThunderTeleports >= 20) {
        		// Runs on every counted teleport once the count reaches 20 or more.
        		SteamAchievements.UnlockSteamAchievement("ACH_GOD_THUNDER");
        	}
        }

        // Restore physics
        GetComponent<Rigidbody2D>().isKinematic = false;

        // Return to base material and sprite color
        bravelord_renderer.material = base_bravelord_material;
        CurrentHat_Renderer().material = base_hat_material;
		Hands_Renderer().material = base_hands_material;
        GetComponent<SpriteRenderer>().color = bravelord_base_color;
        BraveLord.CurrentHat.GetComponent<SpriteRenderer>().color = currenthat_base_color;

        // Done!
        BraveLord.BlockOverlapTest();
        BraveLord.OnStrawHatEnded(0.5f);
	}

	public void Dash_Leaves() {
		LevelManager.PlaySoundAt(powerjump_sound, transform.position);
		LevelManager.PlaySoundAt(maple_leaves_sound, transform.position);
		// Leaves spawn 0.08 behind the direction the Brave Lord faces and 0.08 up, flipped when
		// facing left.
		Particles2D leaves = ((GameObject) Instantiate(Resources.Load("Prefabs/Emitters/Maple Leaves", typeof(GameObject)), BraveLord.transform.position + new Vector3(BraveLord.facingRight ? -0.08f : 0.08f, 0.08f), Quaternion.identity)).GetComponent<Particles2D>();
		leaves.Flip(!BraveLord.facingRight);
		leaves.Begin();

		// Crouched, one dust puff spawns at 0.08; standing, two spawn at 0.05 and 0.15. Each has
		// its drift x sign flipped when facing right.
		if(BraveLord.IsCrouched()) {
			GameObject Copy = (GameObject) Instantiate(Resources.Load("Prefabs/Particles/Jump Dust Particle", typeof(GameObject)), BraveLord.transform.position + new Vector3(0, 0.08f), Quaternion.identity);
			Copy.GetComponent<Particle2D>().DriftForce.x *= BraveLord.facingRight ? -1 : 1;
		} else {
			GameObject Copy = (GameObject) Instantiate(Resources.Load("Prefabs/Particles/Jump Dust Particle", typeof(GameObject)), BraveLord.transform.position + new Vector3(0, 0.05f), Quaternion.identity);
			GameObject Copy2 = (GameObject) Instantiate(Resources.Load("Prefabs/Particles/Jump Dust Particle", typeof(GameObject)), BraveLord.transform.position + new Vector3(0, 0.15f), Quaternion.identity);

			Copy.GetComponent<Particle2D>().DriftForce.x *= BraveLord.facingRight ? -1 : 1;
			Copy2.GetComponent<Particle2D>().DriftForce.x *= BraveLord.facingRight ? -1 : 1;
		}
	}

	public void BringHeavensLight() {
		// Spawned at the world origin; the controller is given the Brave Lord before LightOn is
		// called.
		Current_HeavensLight = ((Transform) Instantiate(HeavensLight, Vector3.zero, Quaternion.identity)).gameObject.GetComponent<HeavensLightController>();
		Current_HeavensLight.BraveLord = BraveLord;
		Current_HeavensLight.LightOn();
	}

	/// <summary>
	/// First use turns trap repeat mode on and IsOn off. Once repeat mode is on, it acts only if
	/// the hourglass repeat plate is enabled, turning it off with a lower-pitched sound. Otherwise
	/// it does nothing.
	/// </summary>
	public void UniversalRemoteSwitch() {
		if(!TrapController.RepeatMode) {
			TrapController.IsOn = false;
			TrapController.RepeatMode = true;
			LevelManager.PlaySoundAt(universal_remote_sound, transform.position);
		}
		else if(Hourglass.RepeatPlateEnabled) {
			TrapController.IsOn = false;
			Hourglass.RepeatPlateEnabled = false;
			LevelManager.PlaySoundAt(universal_remote_sound, transform.position, 0.9f);
		}
	}
}
