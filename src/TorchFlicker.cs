/*
 * Fades a torch's light sprites in and out and makes them flicker while lit, and drives a hanging
 * lantern's loose parts with physics. Awake records where the moving parts start and freezes them.
 * Start reads each light's authored alpha as its full brightness and then zeroes it. FixedUpdate
 * then steps the alphas toward that brightness or toward zero, depending on whether the lit
 * conditions hold and whether a player hitbox sits in the trigger. Global frozen time pauses the
 * torch animator and the parts; player contact shakes a lantern, and it snaps back once still.
 */
using System;
using System.Collections;
using UnityEngine;

public class TorchFlicker : MonoBehaviour
{
	private void Awake()
	{
		this.StartOn = false;
		this.PhysicsHalted = true;
		// StartOn holds in shop rooms and in scenes whose names contain the intro, ending-intro or
		// lab markers; such lights ignore area and root-animator checks.
		if ((LevelManager.Initialized && LevelManager.CurrentRoomType == RoomTypes.Shop) || LevelManager.SceneNameContains("Start_Intro") || LevelManager.SceneNameContains("Ending_Intro") || LevelManager.SceneNameContains("Lab"))
		{
			this.StartOn = true;
		}
		this.CoreLight.SetActive(false);
		this.SpotLight01.SetActive(false);
		if (this.SpotLight02 != null)
		{
			this.SpotLight02.SetActive(false);
		}
		// If no CircleCollider2D is found, setting enabled throws, the exception is swallowed, and
		// the light can't be covered.
		try
		{
			this.cover_collider = base.GetComponent<CircleCollider2D>();
			this.cover_collider.enabled = !this.StartOn;
		}
		catch (Exception)
		{
		}
		if (this.Torch != null)
		{
			this.BaseTorchColor = this.Torch.GetComponent<SpriteRenderer>().color;
		}
		// Must be sized before the collect call below, which writes into it by index.
		this.init_positions = new Vector3[this.MovingElements.Length];
		this.CollectMovingPartsInitPositions();
	}

	/// <summary>
	/// Runs after Awake, so the lights are already inactive; their SpriteRenderer alphas can still
	/// be read and zeroed, so every light fades in from nothing.
	/// </summary>
	private IEnumerator Start()
	{
		this.Covered = false;
		this.ForceUncover = false;
		try
		{
			this.anim = this.Torch.GetComponent<Animator>();
		}
		catch (Exception)
		{
		}
		this.BaseCoreIntensity = this.CoreLight.GetComponent<SpriteRenderer>().color.a;
		this.BaseSpot01Intensity = this.SpotLight01.GetComponent<SpriteRenderer>().color.a;
		if (this.SpotLight02 != null)
		{
			this.BaseSpot02Intensity = this.SpotLight02.GetComponent<SpriteRenderer>().color.a;
		}
		this.SetLightOpacity(this.CoreLight, 0f);
		this.SetLightOpacity(this.SpotLight01, 0f);
		if (this.SpotLight02 != null)
		{
			this.SetLightOpacity(this.SpotLight02, 0f);
		}
		if (this.DarkSpot != null)
		{
			this.DarkSpotIntensity = this.DarkSpot.GetComponent<SpriteRenderer>().color.a;
			this.SetLightOpacity(this.DarkSpot, 0f);
		}
		if (this.StartOn)
		{
			// A StartOn light gets its cover collider back only after 2.5 s, so it can't be
			// covered during that time.
			yield return new WaitForSeconds(2.5f);
			if (this.cover_collider != null)
			{
				this.cover_collider.enabled = true;
			}
		}
	}

	private void FixedUpdate()
	{
		// The Frozen flag makes each freeze and unfreeze transition run once; both need Torch set.
		if (!this.Frozen && MainSetup.FrozenTime && this.Torch != null)
		{
			if (this.Torch.GetComponent<Animator>() != null)
			{
				this.Torch.GetComponent<Animator>().enabled = false;
			}
			foreach (GameObject part in this.MovingElements)
			{
				part.GetComponent<Rigidbody2D>().isKinematic = true;
				part.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				part.GetComponent<Rigidbody2D>().angularVelocity = 0f;
			}
			this.Frozen = true;
		}
		else if (this.Frozen && !MainSetup.FrozenTime && this.Torch != null)
		{
			if (this.Torch.GetComponent<Animator>() != null)
			{
				this.Torch.GetComponent<Animator>().enabled = true;
			}
			// Parts that were halted before the freeze stay kinematic after it.
			if (!this.PhysicsHalted)
			{
				this.UnlockMovingPartsKinematics();
				// Each physics step subtracts 3.33, so 25 drops to 0 or below after eight steps (25 -
				// 8 × 3.33 = -1.64); the idle-reset check below runs once the cooldown is no longer
				// above 0.
				this.TimeFreezeCooldown = 25f;
			}
			this.Frozen = false;
		}
		if (MainSetup.FrozenTime)
		{
			return;
		}
		// A lantern whose parent body is dynamic, not shaking and has come to rest after the
		// cooldown gets its parts snapped back and halted.
		if (this.TimeFreezeCooldown <= 0f && base.name == "lantern" && base.transform.parent.GetComponent<Rigidbody2D>() != null && !base.transform.parent.GetComponent<Rigidbody2D>().isKinematic && !this.Shaking)
		{
			Rigidbody2D lamp_rigidbody = base.transform.parent.GetComponent<Rigidbody2D>();
			float lamp_speed = Mathf.Abs(lamp_rigidbody.velocity.magnitude);
			if (lamp_speed <= 0.0002f)
			{
				this.ResetMovingPartsPosition();
			}
		}
		if (this.TimeFreezeCooldown > 0f)
		{
			this.TimeFreezeCooldown -= 3.33f;
		}
		// The fade-out branch only returns while IsLit is set, or while a light is still showing
		// once the lit conditions end; an unlit light falls through to the checks below, which do
		// nothing while it stays covered.
		if (!this.LitConditionsMet() || this.Covered)
		{
			if (this.IsLit || (!this.LitConditionsMet() && this.CoreLight.activeSelf))
			{
				// Once core alpha is 0.5 or less, IsLit clears; this step still fades, but
				// afterwards neither fade branch applies while covered, so a covered light holds
				// dimmed instead of going out.
				if (this.Covered && this.CoreLight.GetComponent<SpriteRenderer>().color.a <= 0.5f)
				{
					this.IsLit = false;
				}
				this.AddLightOpacity(this.CoreLight, -this.CoverStep);
				this.AddLightOpacity(this.SpotLight01, -this.CoverStep);
				if (this.SpotLight02 != null)
				{
					this.AddLightOpacity(this.SpotLight02, -this.CoverStep);
					if (this.DarkSpot != null)
					{
						this.AddLightOpacity(this.DarkSpot, -this.CoverStep);
					}
				}
				if (this.Torch != null)
				{
					// Only when the lit conditions have ended does the torch sprite brighten back
					// by 0.1666 per step, clamped to the colour saved in Awake; only red is
					// compared.
					if (!this.Covered && this.Torch.GetComponent<SpriteRenderer>().color.r < this.BaseTorchColor.r && this.ChangesSpriteIntensity)
					{
						this.Torch.GetComponent<SpriteRenderer>().color = new Color(this.Torch.GetComponent<SpriteRenderer>().color.r + 0.1666f, this.Torch.GetComponent<SpriteRenderer>().color.g + 0.1666f, this.Torch.GetComponent<SpriteRenderer>().color.b + 0.1666f, this.Torch.GetComponent<SpriteRenderer>().color.a);
						if (this.Torch.GetComponent<SpriteRenderer>().color.r > this.BaseTorchColor.r)
						{
							this.Torch.GetComponent<SpriteRenderer>().color = this.BaseTorchColor;
						}
					}
					// The animator's Lit flag drops once core alpha is 0.08 or less.
					if (this.CoreLight.GetComponent<SpriteRenderer>().color.a <= 0.08f)
					{
						this.anim.SetBool("Lit", false);
					}
				}
				if (this.CoreLight.GetComponent<SpriteRenderer>().color.a <= 0f)
				{
					this.IsLit = false;
					// The flicker starts again from offset 0 when the light is lit again.
					this.FlickerStarted = false;
					this.CoreLight.SetActive(false);
					this.SpotLight01.SetActive(false);
					if (this.SpotLight02 != null)
					{
						this.SpotLight02.SetActive(false);
					}
				}
				return;
			}
		}
		// ForceUncover lets the fade-in run even while covered, and is consumed on its first step.
		if (this.LitConditionsMet() && ((!this.Covered && !this.IsLit) || this.ForceUncover))
		{
			this.ForceUncover = false;
			if (!this.CoreLight.activeSelf)
			{
				this.CoreLight.SetActive(true);
				this.SpotLight01.SetActive(true);
				if (this.SpotLight02 != null)
				{
					this.SpotLight02.SetActive(true);
				}
			}
			this.LightOn(this.CoreLight, this.BaseCoreIntensity, this.StartInterval);
			this.LightOn(this.SpotLight01, this.BaseSpot01Intensity, this.StartInterval);
			if (this.SpotLight02 != null)
			{
				this.LightOn(this.SpotLight02, this.BaseSpot02Intensity, this.StartInterval);
				if (this.DarkSpot != null)
				{
					this.LightOn(this.DarkSpot, this.DarkSpotIntensity, this.StartInterval);
				}
			}
			if (this.Torch != null)
			{
				// Darkens the torch sprite while lighting. A lantern gets fixed grey 106/255
				// (about 0.416). Others lose 0.1666 per step while red is above 0.195: red 1 goes
				// 0.8334, 0.6668, 0.5002, 0.3336, 0.167, then stops.
				if (this.Torch.GetComponent<SpriteRenderer>().color.r > 0.195f && this.ChangesSpriteIntensity)
				{
					if (base.name == "lantern")
					{
						this.Torch.GetComponent<SpriteRenderer>().color = new Color32(106, 106, 106, byte.MaxValue);
					}
					else
					{
						this.Torch.GetComponent<SpriteRenderer>().color = new Color(this.Torch.GetComponent<SpriteRenderer>().color.r - 0.1666f, this.Torch.GetComponent<SpriteRenderer>().color.g - 0.1666f, this.Torch.GetComponent<SpriteRenderer>().color.b - 0.1666f, this.Torch.GetComponent<SpriteRenderer>().color.a);
					}
				}
			}
			// The light counts as lit only when core alpha reaches its base; until then this
			// branch repeats each step.
			if (this.CoreLight.GetComponent<SpriteRenderer>().color.a >= this.BaseCoreIntensity)
			{
				if (this.Torch != null)
				{
					this.anim.SetBool("Lit", true);
				}
				this.IsLit = true;
				return;
			}
		}
		else if (this.LitConditionsMet() && this.IsLit)
		{
			if (!this.FlickerStarted)
			{
				this.FlickerTimeOffset = Time.time;
				this.FlickerStarted = true;
			}
			// With defaults, PingPong swings 0 to 0.09 and back over 0.18 s; times 0.8 gives at
			// most 0.072, rounded to 0.07 below each base alpha.
			float flicker = Mathf.Round(Mathf.PingPong(Time.time - this.FlickerTimeOffset, this.FlickerFrequency) * this.FlickerStrenght * 100f) / 100f;
			this.SetLightOpacity(this.CoreLight, this.BaseCoreIntensity - flicker);
			this.SetLightOpacity(this.SpotLight01, this.BaseSpot01Intensity - flicker);
			if (this.SpotLight02 != null)
			{
				this.SetLightOpacity(this.SpotLight02, this.BaseSpot02Intensity - flicker);
				if (this.DarkSpot != null)
				{
					this.SetLightOpacity(this.DarkSpot, this.DarkSpotIntensity - flicker);
				}
			}
		}
	}

	/// <summary>
	/// StartOn wins first. A light under a root whose name contains "Archer" is lit while that
	/// root's Animator is enabled; any other light only while TrapController's current area equals
	/// AreaToLight.
	/// </summary>
	private bool LitConditionsMet()
	{
		if (this.StartOn)
		{
			return true;
		}
		if (base.transform.root.name.Contains("Archer"))
		{
			return base.transform.root.GetComponent<Animator>().enabled;
		}
		return TrapController.currentArea == this.AreaToLight;
	}

	/// <summary>
	/// Dividing by 3.33 gives a step count, then the step is base/count. With the default 0.02 the
	/// step is about 166.5 times base_opacity, so a light at 0 reaches base in one call. Overshoot
	/// is clamped to base.
	/// </summary>
	private void LightOn(GameObject light, float base_opacity, float interval)
	{
		interval /= 3.33f;
		float step = base_opacity / interval;
		SpriteRenderer sprite_renderer = light.GetComponent<SpriteRenderer>();
		if (sprite_renderer.color.a + step >= base_opacity)
		{
			this.SetLightOpacity(light, base_opacity);
			return;
		}
		this.AddLightOpacity(light, step);
	}

	/// <summary>
	/// No clamping, so fading can push alpha below 0, which the zero check in FixedUpdate accepts.
	/// </summary>
	private void AddLightOpacity(GameObject light, float opacity)
	{
		SpriteRenderer sprite_renderer = light.GetComponent<SpriteRenderer>();
		sprite_renderer.color = new Color(sprite_renderer.color.r, sprite_renderer.color.g, sprite_renderer.color.b, sprite_renderer.color.a + opacity);
	}

	private void SetLightOpacity(GameObject light, float opacity)
	{
		SpriteRenderer sprite_renderer = light.GetComponent<SpriteRenderer>();
		sprite_renderer.color = new Color(sprite_renderer.color.r, sprite_renderer.color.g, sprite_renderer.color.b, opacity);
	}

	/// <summary>
	/// Parts are matched to init_positions by index. PhysicsHalted keeps an unfreeze from
	/// re-enabling physics.
	/// </summary>
	private void ResetMovingPartsPosition()
	{
		for (int i = 0; i < this.MovingElements.Length; i++)
		{
			Rigidbody2D part_rigidbody = this.MovingElements[i].GetComponent<Rigidbody2D>();
			if (part_rigidbody != null)
			{
				part_rigidbody.isKinematic = true;
				part_rigidbody.velocity = Vector2.zero;
				part_rigidbody.angularVelocity = 0f;
			}
			this.MovingElements[i].transform.eulerAngles = Vector3.zero;
			this.MovingElements[i].transform.position = this.init_positions[i];
		}
		this.PhysicsHalted = true;
	}

	/// <summary>
	/// Stores world positions and starts every part kinematic and still, matching PhysicsHalted set
	/// in Awake.
	/// </summary>
	private void CollectMovingPartsInitPositions()
	{
		for (int i = 0; i < this.MovingElements.Length; i++)
		{
			this.init_positions[i] = this.MovingElements[i].transform.position;
			Rigidbody2D part_rigidbody = this.MovingElements[i].GetComponent<Rigidbody2D>();
			if (part_rigidbody != null)
			{
				part_rigidbody.isKinematic = true;
				part_rigidbody.velocity = Vector2.zero;
				part_rigidbody.angularVelocity = 0f;
			}
		}
	}

	/// <summary>
	/// Clearing PhysicsHalted lets an unfreeze restore physics on these parts.
	/// </summary>
	private void UnlockMovingPartsKinematics()
	{
		for (int i = 0; i < this.MovingElements.Length; i++)
		{
			Rigidbody2D part_rigidbody = this.MovingElements[i].GetComponent<Rigidbody2D>();
			if (part_rigidbody != null)
			{
				part_rigidbody.isKinematic = false;
			}
		}
		this.PhysicsHalted = false;
	}

	private void ChainShake(Collider2D other)
	{
		base.StartCoroutine(this.CoChainShake(other));
	}

	/// <summary>
	/// Without a parent, the parent lookup throws and the coroutine ends. The other collider's root
	/// must carry a BraveLordController.
	/// </summary>
	private IEnumerator CoChainShake(Collider2D other)
	{
		Rigidbody2D lamp_rigidbody = null;
		try
		{
			lamp_rigidbody = base.transform.parent.GetComponent<Rigidbody2D>();
		}
		catch (Exception)
		{
			yield break;
		}
		BraveLordController BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();
		bool OnRightSide = other.transform.position.x > base.transform.position.x;
		float lamp_speed = Mathf.Abs(lamp_rigidbody.velocity.magnitude);
		float player_speed = Mathf.Abs(BraveLord.GetComponent<Rigidbody2D>().velocity.magnitude);
		float player_x_speed = Mathf.Abs(BraveLord.GetComponent<Rigidbody2D>().velocity.x);
		bool player_jumping = BraveLord.GetComponent<Rigidbody2D>().velocity.y > 0.01f;
		// Shakes only when not already shaking, the lamp is nearly still (0.09 or less) and the
		// player moves faster than 1.
		if (!this.Shaking && lamp_speed <= 0.09f && player_speed > 1f)
		{
			this.Shaking = true;
			this.UnlockMovingPartsKinematics();
			LevelManager.PlaySoundAt(this.shake_sound, base.transform.position, 
                UnityEngine.Random.Range(0.8f, 1f), 0.4f);
			// Pushes away from the player's side. A fast walker (x speed above 0.5) on the right
			// gives (-20000, 20000); a slow jumper on the left gives (24000, 50000).
			lamp_rigidbody.AddForce(new Vector2(((!player_jumping) ? 20f : 40f) * ((player_x_speed <= 0.5f) ? 600f : 1000f) * ((!OnRightSide) ? 1f : -1f), ((!player_jumping) ? 20f : 50f) * 1000f));
			// Shaking stays set for 0.3 s, blocking repeat shakes and the idle reset.
			yield return new WaitForSeconds(0.3f);
			this.Shaking = false;
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		// Only a player hitbox whose parent renderer is enabled counts, and not during frozen time
		// or while ForceUncover is pending.
		if (other.tag == "player_hitbox" && other.transform.parent.transform.gameObject.GetComponent<Renderer>().enabled && !MainSetup.FrozenTime && !this.ForceUncover)
		{
			this.Covered = true;
			if (base.name == "lantern")
			{
				this.ChainShake(other);
			}
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		if (other.tag == "player_hitbox" && other.transform.parent.transform.gameObject.GetComponent<Renderer>().enabled && !MainSetup.FrozenTime)
		{
			this.Covered = false;
			if (base.name == "lantern")
			{
				this.ChainShake(other);
			}
		}
	}
    public GameObject CoreLight;
    public GameObject SpotLight01;
    public GameObject SpotLight02;
    public GameObject DarkSpot;
    public GameObject Torch;
    public GameObject[] MovingElements;
    /// <summary>
    /// Start positions, parallel to MovingElements.
    /// </summary>
    private Vector3[] init_positions;
    /// <summary>
    /// Set to 25 on unfreeze; the idle reset waits until it is 0 or below.
    /// </summary>
    private float TimeFreezeCooldown;
    public bool StartOn;
    private bool PhysicsHalted;
    public int AreaToLight;
    public bool IsLit;
    private Color BaseTorchColor;
    private float BaseCoreIntensity;
    private float BaseSpot01Intensity;
    private float BaseSpot02Intensity;
    private float DarkSpotIntensity;
    /// <summary>
    /// Alpha removed per physics step while fading out.
    /// </summary>
    public float CoverStep;
    public bool Covered;
    public bool ForceUncover;
    private Animator anim;
    public CircleCollider2D cover_collider;
    private bool Shaking;
    public AudioClip shake_sound;
    /// <summary>
    /// Whether this component has already applied the global time freeze.
    /// </summary>
    private bool Frozen;
    public bool ChangesSpriteIntensity = true;
    public float StartInterval = 0.02f;
    public bool FlickerStarted;
    public float FlickerFrequency = 0.09f;
    public float FlickerStrenght = 0.8f;
    /// <summary>
    /// Time.time at the first lit step, so each flicker starts at offset 0.
    /// </summary>
    public float FlickerTimeOffset;
}
