/*
 * Runs the player character as a Unity MonoBehaviour: it spawns the character with a delayed
 * reveal, reads input each frame for ground sensing, crouching, jumping and hat skills, and tears
 * the character down with effects when it dies. Awake caches components and clears per-life flags.
 * The Start coroutine hides the sprite, waits for the passage camera and the spawn delay, restores
 * physics, then starts timers or endless mode by room type; Reposition reruns that same coroutine.
 * Update samples the ground, lava, Mascarone and wall probes and decides jumps, while FixedUpdate
 * reads the resulting grounded and lock flags to set horizontal velocity. Short cooldowns run
 * through Invoke or coroutines that flip a bool back after a delay, and Kill spends a health-bar
 * heart before the Dying-guarded death branch runs.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Most per-life flags are reset in Awake, but counters such as TeaBagCount, BunnyHopCount and
/// ThunderTeleports are zeroed in Start, so a Reposition also clears them.
/// </summary>
public class BraveLordController : MonoBehaviour
{
    /// <summary>
    /// Awake forces this to 0; once the character is revealed, Start copies it into
    /// TrapController.currentArea only if it is non-zero by then.
    /// </summary>
    public int Area;

	/// <summary>
	/// Holder object carrying the HatController; CurrentHat is the active hat object, read from
	/// HatController.CurrentHat in LoadHat.
	/// </summary>
	public GameObject Hat;
	public GameObject CurrentHat;

	public GameObject Hitbox;
    public GameObject Hands;
	public GameObject HealthBar;
	/// <summary>
	/// Static, so shared by every instance; Awake puts it back to 0.8 seconds, which is how long
	/// Start waits before revealing the character when not repositioning and not in a running intro
	/// dialogue.
	/// </summary>
	public static float spawn_delay = 0.8f;
	/// <summary>
	/// Kill compares the shown sprite with index 0: if they match, the hit is absorbed and the
	/// sprite becomes index 1; any other sprite lets the death go on. ActivateHealthBar sets index
	/// 0 again.
	/// </summary>
	public Sprite[] HealthBar_Sprites;

	/// <summary>
	/// Grows once per crouch entry while no jump has been counted; a counter pops up on every
	/// multiple of 10.
	/// </summary>
	public int TeaBagCount;
    public bool TeaBagging = false;

    /// <summary>
    /// Grows once per airtime for each reduced jump (crouched or mid jump); BunnyHopping is cleared
    /// in OnLanded.
    /// </summary>
    public int BunnyHopCount;
    public bool BunnyHopping = false;

    public int ThunderTeleports;

	public AudioClip hearts_sound;
	public AudioClip hearts_hit_sound;
	public AudioClip time_stop_sound;
    public AudioClip horns_stuck_sound;
    public AudioClip spawn_sound;

	public GameObject SmokePuff;
	public GameObject BloodSprayEmitter;
	public GameObject BloodSplashEmitter;
	public GameObject GibsEmitter;
    public GameObject CoalEmitter;

    /// <summary>
    /// Set by the first Kill that gets past the health bar; it keeps the death branch from running
    /// twice and makes LoseHat return false.
    /// </summary>
    public bool Dying = false;
    [HideInInspector] public BraveLordEffects ItemEffects;
    /// <summary>
    /// True for 0.6 seconds after each fresh press of Jump/Confirm; Update sets it and
    /// JumpSensorCooldown clears it.
    /// </summary>
    [HideInInspector] public bool JumpSensor = false;

	private Animator anim;
	/// <summary>
	/// Gravity scale restored after a dash or the heavens light. CoJump divides the jump force by 3
	/// whenever the current scale is below this value.
	/// </summary>
	public float BaseGravity = 0.5f;
    public bool AreaKillable = true;
	/// <summary>
	/// Horizontal walking speed. FixedUpdate derives 0.4 when crouched (0.72 with Kids Cap) and 1.2
	/// with Fast Helmet.
	/// </summary>
	private float maxSpeedbase = 0.8f;
	public bool facingRight = true;

	/// <summary>
	/// Refreshed each Update from groundCheck against whatIsGround, then widened to Mascarone
	/// ground, and to lava under magic shield or frozen time.
	/// </summary>
	public bool grounded = false;
    public bool mascarone_grounded = false;
	public Transform groundCheck;
    /// <summary>
    /// Value of grounded from the previous Update; a false-to-true change fires OnLanded.
    /// </summary>
    public bool last_grounded_status = false;
    /// <summary>
    /// Overlap of jumpCheck with ground; lets a jump start even when grounded is false, such as at
    /// a thin platform edge.
    /// </summary>
    public bool jump_grounded = false;
    public Transform jumpCheck;
    /// <summary>
    /// The jumpCheck position set in Awake; Update moves the probe to x 0 while falling or flipping
    /// in midair and puts it back here once grounded.
    /// </summary>
    private Vector3 jumpCheck_basePos;
    /// <summary>
    /// When true, Update clears both wall flags instead of casting for walls.
    /// </summary>
    public bool ignore_hitswall = false;
	public bool hitswall = false;
	public Transform hitwallCheck;
	public bool hitswallback = false;
	public Transform hitwallbackCheck;
    private float hitwall_coord;
    /// <summary>
    /// The wall probes are vertical line casts from 0.065 above to 0.065 below each check point,
    /// 0.13 units long.
    /// </summary>
    private float hitwall_half_height = 0.065f;
	/// <summary>
	/// Base upward force given to AddForce: 133 with a power jump, divided by 1.35 when crouched or
	/// mid jumping (95 gives about 70.4), and by 3 under low gravity.
	/// </summary>
	private float jumpForce = 95f;
    /// <summary>
    /// Force of the latest jump. FixedUpdate keeps the slower crouch speed in the air while this is
    /// below jumpForce, that is after a reduced jump.
    /// </summary>
    private float currentJumpForce;
    /// <summary>
    /// Jumps since the last reset; exactly 1 allows a double jump with the Swift Drink.
    /// CoResetJumpCount zeroes it 0.5 seconds after landing.
    /// </summary>
    private int jumpCount = 0;
    /// <summary>
    /// True while CoResetJumpCount waits; a jump started from the ground during that wait clears it
    /// and zeroes jumpCount at once.
    /// </summary>
    private bool jumpCountCooldownOn = false;
	public bool lock_horizontal_input = false;
    /// <summary>
    /// Needs Jump/Confirm released: it turns true only while the axis reads zero and the player is
    /// grounded or can double jump, and a jump clears it, so holding the button never repeats a
    /// jump.
    /// </summary>
    public bool permitJump;
	public LayerMask whatIsGround;
    /// <summary>
    /// Single-bit masks built from layer names in Awake, used with the same ground probe and the
    /// wall line casts.
    /// </summary>
    private int whatIsLava;
    private int whatIsMascarone;

	/// <summary>
	/// Turned back on by every jump and off whenever the light is put out, so the heavens light can
	/// be called at most once per jump.
	/// </summary>
	private bool CanBringTheLight = true;
	/// <summary>
	/// False from a Straw Hat teleport until CoOnStrawHatEnded; it also gates tea-bag counting.
	/// </summary>
	private bool TeleportCooldownReady = true;
	private bool CanPerformDash = true;

	[HideInInspector] public bool Dashing = false;
    [HideInInspector] public bool CanHornStuck = true;

    /// <summary>
    /// Grows by 16 every 0.1 seconds while airborne and goes back to 0 on landing. After four
    /// ticks, about 0.3 seconds, it reaches 64, past the heavens light threshold of 50.
    /// </summary>
    [HideInInspector] public int MidairInterval;

    public AudioClip footstep_sound_A;
    public AudioClip footstep_sound_B;
    public AudioClip die_sound;
    public AudioClip burning_die_sound;

    /// <summary>
    /// Drained by Time.deltaTime times the speed; at speed 0.8 a 0.13 countdown gives one step
    /// about every 0.16 seconds. Inside FixedUpdate, Time.deltaTime is the fixed step.
    /// </summary>
    private float footstep_countdown = 0f;
    private bool footstep_switcher = false;

    public CircleCollider2D head_collider;
    public CircleCollider2D top_collider;
    public CircleCollider2D middle_collider;
    public CircleCollider2D bottom_collider;
    /// <summary>
    /// Enabled in Update only when touching a wall, mid-flip, on lava or grounded.
    /// </summary>
    public EdgeCollider2D feet_collider;
    public EdgeCollider2D feet_collider_vertical;

    private bool IsInShop;
    private bool IsBoss;
    private bool IsPassage;
    private EquipSlot ItemSlot;

    [HideInInspector] public bool BurningDeath;
    [HideInInspector] public bool WaterDeath;
    [HideInInspector] public bool Temp_Invulnerability;
    [HideInInspector] public bool JesterSkillUsed;
    [HideInInspector] public bool HornsStuck;
    /// <summary>
    /// Y coordinate saved by StuckHorns; Update snaps the transform to it when the hanging pose
    /// starts.
    /// </summary>
    private float HornsYAxisFix;

    [HideInInspector] public Rigidbody2D bravelord_rigidbody; 
    private InventoryController Inventory;
    /// <summary>
    /// Last magnet thrown; Kill makes it disappear unless it is already disappearing.
    /// </summary>
    private MegaMagnet CurrentMagnet;
    /// <summary>
    /// During frozen time this camera draws the player layers, while the main camera with the
    /// Grayscale effect drops them, so the player stays in color.
    /// </summary>
    private Camera TimelessCamera;
	/// <summary>
	/// Sprite color read in Awake; Start swaps it for (225,225,225) in world 5 and in Palace or
	/// LordGrave scenes, and later white tints are undone back to it.
	/// </summary>
	private Color32 BaseColor;

	/// <summary>
	/// First half of the Straw Hat down-then-up combo; TeleportKeyComboTimeout clears it after 0.2
	/// seconds.
	/// </summary>
	private bool TeleportKeyComboBegin = false;

    // SHAKE
    private Vector3 original_position;
    private float shake_decay;
    /// <summary>
    /// Zero means no shake is running; Shake ignores new calls until it is zero again.
    /// </summary>
    private float shake_intensity;
    /// <summary>
    /// Picks the gibs effect type in Kill; SpookyKilled is read only when this matches none of the
    /// listed bullet types.
    /// </summary>
    [HideInInspector] public BulletTypes KillerBullet;
    [HideInInspector] public bool SpookyKilled;

    // Anti softlock system
    [HideInInspector] public bool Repositioning;
    // Power JUMP
    [HideInInspector] public int PowerJumpsRemaining;
    // Swift Jump
    [HideInInspector] public int DoubleJumpsRemaining;
    public KeyCode SuicideButton;
    public KeyCode EnableItemButton;

    /// <summary>
    /// Edge flags: a press is acted on only when the axis turns non-zero while the flag is false,
    /// and the flag clears once the axis returns to zero.
    /// </summary>
    private bool jumpPressed = false;
    private bool cancelPressed = false;

    /// <summary>
    /// Runs once per instance, before Start. It shapes the feet colliders, places the probes,
    /// caches the rigidbody, layer masks, timeless camera and base color, and clears flags.
    /// Reposition does not rerun it.
    /// </summary>
    void Awake()
	{
		Area = 0;

		// The horizontal feet edge runs from x -0.0037 to 0.005; the vertical one rises 0.008 from
		// the pivot.
		feet_collider.points = new Vector2[] { new Vector2(-0.0037f, 0f), new Vector2(0.005f, 0f) };
		feet_collider_vertical.points = new Vector2[] { new Vector2(0f, 0f), new Vector2(0f, 0.008f) };
		// Both probes sit 0.025 below the pivot; jumpCheck is also 0.06 along negative local x,
		// which mirrors when the scale flips.
		float jumpCheck_height = -0.025f;
        jumpCheck.localPosition = new Vector3(-0.06f, jumpCheck_height, 0f);
        groundCheck.localPosition = new Vector3(0f, jumpCheck_height, 0f);
        spawn_delay = 0.8f;

		JumpSensor = false;
		Temp_Invulnerability = false;
		TeleportKeyComboBegin = false;
		TeleportCooldownReady = true;
		CanPerformDash = true;
		Dashing = false;
		CanHornStuck = true;
		MidairInterval = 0;
		BurningDeath = false;
		WaterDeath = false;
        JesterSkillUsed = false;
        HornsStuck = false;
		CanBringTheLight = true;
		bravelord_rigidbody = GetComponent<Rigidbody2D>();
        whatIsLava = 1 << LayerMask.NameToLayer("LavaBlock");
        whatIsMascarone = 1 << LayerMask.NameToLayer("Mascarone");
        TimelessCamera = GameObject.FindWithTag("TimelessCamera").GetComponent<Camera>();
		BaseColor = GetComponent<SpriteRenderer>().color;
        // Read after the probe is placed above, so the saved base is (-0.06, -0.025).
        jumpCheck_basePos = jumpCheck.localPosition;

        // Anti softlock system vars
        Repositioning = false;
        SpookyKilled = false;

        // Swift Jump
        jumpCount = 0;
        jumpCountCooldownOn = false;
        PowerJumpsRemaining = 0;
        DoubleJumpsRemaining = 0;

        permitJump = false;
    }

    /// <summary>
    /// Coroutine that both spawns and respawns: Reposition calls it again with Repositioning set.
    /// Physics stays kinematic and renderers hidden until the wait ends, so nothing can hit the
    /// player before it appears.
    /// </summary>
    private IEnumerator Start()
    {        
        // Looked up by tag here rather than in Awake; FixedUpdate and Update use Inventory on the
        // first frame.
        Inventory = GameObject.FindWithTag("inventory").GetComponent<InventoryController>();
        ItemSlot = GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>();
        IsInShop = LevelManager.CurrentRoomType == RoomTypes.Shop;
        IsBoss = LevelManager.CurrentRoomType == RoomTypes.Boss;
        // Scenes whose name contains "xN" or "Nx" count as passages even when the room type says
        // otherwise.
        IsPassage = LevelManager.CurrentRoomType == RoomTypes.Passage || LevelManager.SceneNameContains("xN") || LevelManager.SceneNameContains("Nx");

        // Changing sprite color for non-curse levels
        if (LevelManager.CurrentRoomType != RoomTypes.Curse)
        {
            if (LevelManager.CurrentWorldNumber == 5 || LevelManager.SceneNameContains("Palace")
                || LevelManager.SceneNameContains("LordGrave"))
            {
                BaseColor = new Color32(225, 225, 225, 255);
                GetComponent<SpriteRenderer>().color = BaseColor;
                Hands.GetComponent<SpriteRenderer>().color = BaseColor;
            }
        }

        // Passage
        if (IsPassage)
        {
            // In passages the camera follows the player; Kill later stops this by resetting the
            // damp time.
            SmoothCameraFollow.Target = transform; // Camera following during passage
            
            // Flipper
            if(LevelManager.SceneNameContains("Castle_Corridor"))
            {
                // In Castle_Corridor the player starts facing left after a death, or when the
                // opening dialogue is both skipped and read.
                if (LevelManager.DeathsInLevel > 0 || (DialogueController.Skip_OP && DialogueController.OP_Read))
                {
                    transform.localScale = new Vector3(-1, transform.localScale.y, transform.localScale.z);
                    facingRight = false;
                }
            }
        }

        LoadHat();
        ItemEffects = GetComponent<BraveLordEffects>();
        Debugger.TestObject = this.gameObject;
        anim = GetComponent<Animator>();
        Hitbox.SetActive(true);
        // The same Rigidbody2D that Awake stored in bravelord_rigidbody.
        Rigidbody2D CurrentRigidbody = GetComponent<Rigidbody2D>();
		TeaBagCount = 0;
		TeaBagging = false;
        BunnyHopCount = 0;
        BunnyHopping = false;
		ThunderTeleports = 0;
		WaterDeath = false;
		Dying = false;
        AreaKillable = true;
        // Sprite and hat stay hidden and the body kinematic with zero velocity until the reveal;
        // FixedUpdate and Update also freeze movement while the renderer is off.
        GetComponent<Renderer>().enabled = false;
        CurrentHat.GetComponent<HatInternal>().RendererEnabled(false);
        CurrentRigidbody.isKinematic = true;
        CurrentRigidbody.velocity = Vector2.zero;
        CurrentRigidbody.gravityScale = BaseGravity;

        // Blocking rigidbody's velocity and positioning if player spawns during a passage and 
        // have to wait on camera position first
        if (IsPassage)
        {
            // Checks for position dampness
            while (SmoothCameraFollow.Current_DampTime != 0)
            {
                // A 0.001-second wait resumes on the next frame, so this checks about once per
                // frame until the camera damp time reaches zero. Setting Repositioning makes the
                // puff and the reveal below immediate.
                Repositioning = true;
                yield return new WaitForSeconds(0.001f);
            }
        }

        // Puff
        SmokePuff puff = Instantiate(
            SmokePuff,
            new Vector3(
                transform.position.x,
                transform.position.y + 0.11f),
            Quaternion.identity)
            .GetComponent<SmokePuff>();
        // A repositioned spawn gets an instant puff and only a 0.1 second wait instead of
        // spawn_delay.
        if (Repositioning) puff.StartInterval = 0f; // Starts immediately if repositioning
        // During a running intro dialogue there is no wait at all, and the spawn sound is played
        // here instead.
        if (LevelManager.CurrentRoomType == RoomTypes.Intro && DialogueController.Running)
        {
            puff.StartInterval = 0f;
            LevelManager.PlaySoundAt(spawn_sound, transform.position, 1.3f);
        }
        else yield return new WaitForSeconds(Repositioning ? 0.1f : spawn_delay);

        GetComponent<Renderer>().enabled = true;
        CurrentHat.GetComponent<HatInternal>().RendererEnabled(true);
        CurrentRigidbody.isKinematic = false;
        // Copied only after the reveal, so a zero Area leaves TrapController.currentArea
        // unchanged.
        if (Area != 0) TrapController.currentArea = Area;
        Hat.GetComponent<HatController>().IsFallen = false;

        // Normal rooms: shop, boss and passage rooms skip the timer reload and item handling.
        if (!IsInShop && !IsBoss && !IsPassage)
        {
            // Update current timer's max time
            if (!TrapController.RepeatMode)
            {
                // Last timer and last tutorial check
                if (LevelManager.CurrentRoomID == "1_1")
                {
                    // Subtracted per tutorial dialogue reached. With CurrentRoomTime 60 and
                    // last_tutorial_diag 3 the max time is 60 - 6.1 - 6.11 = 47.79; case 4 takes
                    // off 18.32 in all.
                    const float diconsiderTime_1 = 6.1f;
                    const float diconsiderTime_2 = 6.11f;
                    const float diconsiderTime_3 = 6.11f;

                    switch(TrapController.last_tutorial_diag)
                    {
                        case 2:
                            Hourglass.max_time = LevelManager.CurrentRoomTime - diconsiderTime_1;
                            break;

                        case 3:
                            Hourglass.max_time = LevelManager.CurrentRoomTime - diconsiderTime_1 - diconsiderTime_2;
                            break;

                        case 4:
                            Hourglass.max_time = LevelManager.CurrentRoomTime - diconsiderTime_1 - diconsiderTime_2 - diconsiderTime_3;
                            break;

                        default:
                            Hourglass.max_time = LevelManager.CurrentRoomTime;
                            break;
                    }
                }
                // Runs for every normal room outside repeat mode, not only room 1_1.
                Hourglass.DoReload();
            }
    		// In levels
    		if ((GUISetup.editor_pattern != string.Empty && GUISetup.run_editor && GUISetup.editor_enabled)
    			|| TrapController.RepeatMode)
    		{
    			// Giving back item for repeat mode
    			if (TrapController.RepeatMode)
    			{
                    // In repeat mode the item slot gets its second use back after 0.35 seconds.
                    yield return new WaitForSeconds(0.35f);
    				ItemSlot.EnableRemoteSecondUse();
    			}
                // Set for repeat mode and for a running editor pattern alike.
                TrapController.Init = true;
    		}
        }
        // In boss and passage, has NO DIFFERENCE
        else if (IsBoss || IsPassage)
        {
        	// Both branches wait 0.35 seconds, then start endless mode unless the boss is already
        	// beaten.
        	if (IsBoss)
        	{
                yield return new WaitForSeconds(0.35f);
        		if (!MainSetup.BossBeaten) TrapController.EndlessStart = true;
        	}
        	else if (IsPassage)
        	{
                yield return new WaitForSeconds(0.35f);
        		if (!MainSetup.BossBeaten) TrapController.EndlessStart = true;
        	}
        }

        // Weird Necessary Part
        Repositioning = false;
    }

    /// <summary>
    /// Hides hands, hat and sprite, moves the player back to the stored start position, scale and
    /// facing, then reruns Start with Repositioning set for the short respawn.
    /// </summary>
    public void Reposition() // Brings player at the beginning of the stage
    {
        Hands.SetActive(false);
        CurrentHat.GetComponent<HatInternal>().RendererEnabled(false);
        GetComponent<Renderer>().enabled = false;
        transform.position = MainSetup.StartPosition;
        transform.localScale = MainSetup.StartScale;
        facingRight = MainSetup.StartFacingRight;
        Repositioning = true;
        StartCoroutine(Start());
    }

	/// <summary>
	/// If the bar is already shown, it refills to sprite 0 and plays the hit animation; otherwise
	/// it only turns the bar on.
	/// </summary>
	public void ActivateHealthBar() // Method used by the brave and glitch lords
	{
		LevelManager.PlaySoundAt(hearts_sound, transform.position);
		if (HealthBar.activeSelf)
		{
			HealthBar.GetComponent<SpriteRenderer>().sprite = HealthBar_Sprites[0];
			HealthBar.GetComponent<Animator>().Play("hit");
		}
		else HealthBar.SetActive(true);
	}

    /// <summary>
    /// Tells the boss controller of the current scene that the player died, chosen by scene name;
    /// Kill calls it before the Dying check, so every Kill past the health bar triggers it.
    /// </summary>
    void OnDying()
    {
        // If Mascarone Mines
        if (LevelManager.SceneNameContains("Mascarone"))
        {
            BossMascaroneController Mascarone = null;
            GameObject BossObj = GameObject.FindWithTag("Boss");
            if (BossObj != null)
            {
                Mascarone = BossObj.GetComponent<BossMascaroneController>();
                Mascarone.OnBraveLordDead();
            }
        }

        // If Siren level
        else if (LevelManager.SceneNameContains("Siren"))
        {
            BossSirenController siren = null;
            GameObject BossObj = GameObject.FindWithTag("Boss");
            if (BossObj != null)
            {
                siren = BossObj.GetComponent<BossSirenController>();
                siren.OnBraveLordDead();
            }

            // Destroying fruits
            GameObject[] bullets = GameObject.FindGameObjectsWithTag("bullet");

            // Any exception for one bullet is swallowed, so a bullet without the expected parent
            // does not stop the loop over the rest.
            foreach (GameObject b in bullets)
                try
                { 
                    if (b.name.Contains("FruitHeavy"))
                    {
                        var bullet = b.transform.parent.GetComponent<BulletController>();
                        bullet.CurrentBullet.Breaks = true;
                        bullet.Hit(false);
                    }
                }
                catch (Exception) { }
        }
        else if (LevelManager.SceneNameContains("LordGrave"))
        {
            LordGraveController graveController = null;
            GameObject BossObj = GameObject.FindWithTag("LordGrave");
            if (BossObj != null)
            {
                graveController = BossObj.GetComponent<LordGraveController>();
                graveController.OnBraveLordDead();
            }
        }
        
    }

    /// <summary>
    /// In god mode nothing happens. bulletFacingRight only mirrors the blood spray.
    /// </summary>
    public void Kill(bool bulletFacingRight = false) // Actual death method
	{
        if (LevelManager.GodMode)
            return;
        
		if (HealthBar != null && HealthBar.activeSelf)
		{
			// A shown bar still on sprite 0 absorbs the hit: it moves to sprite 1 and gives the
			// Juggler Hat a chance to act after 0.8 seconds. With sprite 1 the quieter sound plays
			// and death goes on.
			if (HealthBar.GetComponent<SpriteRenderer>().sprite == HealthBar_Sprites[0])
			{
				LevelManager.PlaySoundAt(hearts_hit_sound, transform.position);
				HealthBar.GetComponent<SpriteRenderer>().sprite = HealthBar_Sprites[1];
				HealthBar.GetComponent<Animator>().Play("hit");
                OnItemEffectEnded(0.8f);
				return;
			}
			else LevelManager.PlaySoundAt(hearts_hit_sound, transform.position, 0.85f);
		}

        OnDying();

        // Dying only works if it has not be called already
        if (!Dying)
        {
            Dying = true;
            // The magnet is tracked so a death removes it.
            if (CurrentMagnet != null && !CurrentMagnet.Disappearing)
                CurrentMagnet.Disappear();
            // The curse is applied only outside the level editor.
            if (!GUISetup.editor_enabled)
                ItemEffects.ApplyCurse();
            // In boss and passage rooms a still-enabled item slot is turned off on death.
            if (LevelManager.CurrentRoomType == RoomTypes.Boss || LevelManager.CurrentRoomType == RoomTypes.Passage)
                if (!ItemSlot.Disabled) ItemSlot.Disable(true);
            if (IsPassage) SmoothCameraFollow.Current_DampTime = SmoothCameraFollow.Smooth_DampTime; // Stops camera from following
            // Outside the intro, traps stop, the hourglass holds except in repeat mode, and
            // MainSetup is told to spawn the player again.
            if (LevelManager.CurrentRoomType != RoomTypes.Intro) // Only if is in Mad LevelZ
            {
                TrapController.IsOn = false;
                if (!TrapController.RepeatMode)
                {
                    Hourglass.Hold = true;
                    Hourglass.DontStop_DustAnim = true;
                }
                DialogueController.Init = false;
                MainSetup.SpawnPlayer = true; // Respawn Player
            }

			// Timed platform disappearing
			GameObject[] timed_platforms = GameObject.FindGameObjectsWithTag("platform");
			// Each object tagged platform must sit under a parent with Bullet_Trap, since the call
			// has no null check.
			foreach(GameObject p in timed_platforms)
				p.transform.parent.GetComponent<Bullet_Trap>().TimedPlatformClose();

            // Blood and Gibs
            if (!BurningDeath)
            {
                // A water death skips the death sound and blood but still throws gibs.
                if (!WaterDeath)
                {
                    LevelManager.PlaySoundAt(die_sound, transform.position);
					// Blood Splash AKA "Blut"
					GameObject splash = Instantiate(
						BloodSplashEmitter,
						new Vector3(
                            transform.position.x,
							transform.position.y + 0.18f),
						Quaternion.identity);
					splash.GetComponent<Particles2D>().Begin();

					// Blood Spray
					GameObject bloodSpray = Instantiate(
						BloodSprayEmitter,
						new Vector3(
                            transform.position.x,
							transform.position.y + 0.18f), 
						Quaternion.identity);
					bloodSpray.GetComponent<Particles2D>().Flip(bulletFacingRight);
					bloodSpray.GetComponent<Particles2D>().Begin();
                }

				// Gibs
               Particles2D gibs = Instantiate(
					GibsEmitter,
					new Vector3(
                        transform.position.x,
						transform.position.y + 0.15f),
					Quaternion.identity)
					.GetComponent<Particles2D>();

				// The first gib shows the hat only while it is still worn.
				if (!Hat.GetComponent<HatController>().IsFallen)
					gibs.GetComponent<Particles2D>().FirstParticleSprite = CurrentHat.GetComponent<HatInternal>().SpriteGib;
				
                // The first matching bullet type wins; the spooky effect is used only when the
                // killer bullet is none of these.
                if (this.KillerBullet == BulletTypes.CurseBoltSlow) gibs.EffectType = EffectTypes.CurseBoltSlow;
				else if (this.KillerBullet == BulletTypes.CurseBolt) gibs.EffectType = EffectTypes.CurseBolt;
				else if (this.KillerBullet == BulletTypes.MagicArrow) gibs.EffectType = EffectTypes.MagicArrow;
                else if (this.KillerBullet == BulletTypes.MagicSphere) gibs.EffectType = EffectTypes.MagicSphere;
                else if (this.KillerBullet == BulletTypes.DeathRay) gibs.EffectType = EffectTypes.DeathRay;
                else if (this.KillerBullet == BulletTypes.HomingPrism) gibs.EffectType = EffectTypes.HomingPrism;
                else if (SpookyKilled) gibs.EffectType = EffectTypes.Spooky;
				gibs.SetColor(BaseColor);
				gibs.Begin();

                // Fires only if the Holy Hat is worn and the sprite is still visible.
                HolyHatPower(null);
            }
            // Burning death
            else
            {
                // A burning death leaves a coal pile with flames, smoke and embers instead of
                // blood and gibs.
                LevelManager.PlaySoundAt(burning_die_sound, transform.position, 1.6f);
                GameObject coalPile = (GameObject)Instantiate(
                    Resources.Load("Prefabs/CoalPile", typeof(GameObject)),
                    transform.position,
                    Quaternion.identity);

                // Flames
                Particles2D flames = Instantiate(
                    ItemEffects.BurningFlamesEmitter,
                    new Vector3(
                        coalPile.transform.position.x,
                        coalPile.transform.position.y + 0.09f),
                    Quaternion.identity)
                    .GetComponent<Particles2D>();
                // Flames and smoke are parented to the coal pile so they follow it.
                flames.transform.parent = coalPile.transform;
                flames.UntaggedParticles = true;
                flames.Duration = 2.5f;
                flames.maxParticles = 20;
                flames.radius = 0.1f;
                flames.Begin();

                // Smoke
                Particles2D smoke = Instantiate(
                    ItemEffects.BurningSmokeEmitter,
                    new Vector3(
                        coalPile.transform.position.x,
                        coalPile.transform.position.y + 0.09f),
                    Quaternion.identity)
                    .GetComponent<Particles2D>();
                smoke.transform.parent = coalPile.transform;
                smoke.Duration = 4f;
                smoke.radius = 0.1f;
                smoke.Begin();

                // Died Embers
                Particles2D diedEmbers = Instantiate(
                    this.CoalEmitter,
                    new Vector3(
                        transform.position.x,
                        transform.position.y + 0.15f),
                    Quaternion.identity)
                    .GetComponent<Particles2D>();
                diedEmbers.Begin();

                HolyHatPower(null);
            }

            // UNCOVER TORCHES
            Collider2D[] objectsInRange = Physics2D.OverlapCircleAll(transform.position, 0.25f);
            foreach (Collider2D col in objectsInRange)
            {
                TorchFlicker obj = col.GetComponent<TorchFlicker>();
                if (obj != null) obj.ForceUncover = true;
            }

			// Random.Range with int bounds excludes the upper one, so 1 to 4 gives a one-in-four
			// tip chance, and the tip index covers 1 to the number of generic dialogues.
			LevelManager.AddDeath(); // Adding death count

			// Tips
			if (UnityEngine.Random.Range(1, 5) == 1 && LevelManager.CurrentRoomType == RoomTypes.Boss 
                && LevelManager.CurrentRoomGenericDiags.Length > 0 && !DialogueController.Running)
				DialogueController.RunGenericNoPause(UnityEngine.Random.Range(1, LevelManager.CurrentRoomGenericDiags.Length + 1));

			// Stop timer freeze
			if (MainSetup.FrozenTime) UnFreezeTime();
			LevelManager.DeathsInLevel++;
            // The object is destroyed; the respawn is requested through MainSetup.SpawnPlayer
            // above.
            Destroy(gameObject);
        }
    }

	#region CONTROLS AND ACTIONS

	/// <summary>
	/// Applies horizontal velocity and walking animation each physics step from the flags that
	/// Update computed.
	/// </summary>
	void FixedUpdate()
	{
        // Reset each step because the walk states scale the animator speed below.
        anim.speed = 1f;

        // Freeze player if obj deactivated
        if (!GetComponent<Renderer>().enabled || (anim.GetCurrentAnimatorStateInfo(0).IsName("got key")
        || anim.GetCurrentAnimatorStateInfo(0).IsName("got crown")))
        {
            bravelord_rigidbody.velocity = new Vector2(0, bravelord_rigidbody.velocity.y);
            return;
        }

        anim.SetBool("Ground", grounded);
        anim.SetFloat("vSpeed", bravelord_rigidbody.velocity.y);
		
        // Freezes horizontal motion when not game or win or dying or shop or dialog
        if (
            (DialogueController.Running && !DialogueController.NoPause)
            || (MainSetup.AnySystemMenuOpened || IsInShop || LevelManager.CurrentRoomType == RoomTypes.Intro
            || DialogueController.LockInputs || Inventory.Opened || LevelManager.SteamOverlayActivated)
        )
        {
            // Menus, shop, intro, blocking dialogues, an open inventory or the overlay stop
            // horizontal movement and the walk animation.
            anim.SetFloat("Speed", 0f);
            bravelord_rigidbody.velocity = new Vector2(0, bravelord_rigidbody.velocity.y);
            return;
        }

        // Locked moves keep x at zero unless dashing, so a dash set up in Update keeps its speed.
        bool movesLocked = lock_horizontal_input || anim.GetCurrentAnimatorStateInfo(0).IsName("crouch flip") 
			|| HornsStuck || WaterDeath;
        if (movesLocked && !Dashing)
            bravelord_rigidbody.velocity = new Vector2(0, bravelord_rigidbody.velocity.y);

        // Crouched or holding MidJump, either grounded or after a reduced jump: 0.8 × 0.5 = 0.4,
        // or 0.72 with Kids Cap. Otherwise 0.8, or 1.2 with Fast Helmet.
        float maxSpeed = (Input.GetAxis("Vertical") < 0 || MidJumpPressed) && (grounded || currentJumpForce < jumpForce) ? 
			maxSpeedbase * (HasHat("Kids Cap") ? 0.9f : 0.5f) : 
			(HasHat("Fast Helmet") ? maxSpeedbase * 1.5f : maxSpeedbase);
        // The analog stick becomes -1, 0 or 1 with a dead zone of 0.19.
        float move = Input.GetAxis("Horizontal") > 0.19f ? 1f : Input.GetAxis("Horizontal") < -0.19f ? -1f : 0f;
        if (!movesLocked && !Dashing)
		{
			// Walk animation speed matches movement speed, so walking at 0.8 plays at 0.8 times.
			if (grounded && !hitswall)
			{
				anim.SetFloat("Speed", Mathf.Abs(move));
				if (anim.GetCurrentAnimatorStateInfo(0).IsName("walk") || anim.GetCurrentAnimatorStateInfo(0).IsName("crouch walk"))
					anim.speed = 1f * Mathf.Abs(move * maxSpeed);

                if (Mathf.Abs(move * maxSpeed) > 0)
                {
                    FootstepSound(Mathf.Abs(move * maxSpeed));
                }
			}
			bravelord_rigidbody.velocity = new Vector2(move * maxSpeed, bravelord_rigidbody.velocity.y);
        }
        else anim.SetFloat("Speed", Mathf.Abs(bravelord_rigidbody.velocity.x));

		// Turning is asked of the animator through the Flip bool; the Flip method mirrors the
		// scale and clears the bool.
		if (move > 0 && !facingRight || move < 0 && facingRight)
			anim.SetBool("Flip", true);
	}

	/// <summary>
	/// Handles dev keys, ground and wall probes, crouch colliders, hat skills and the jump decision
	/// each frame; FixedUpdate then uses the flags set here.
	/// </summary>
	void Update()
	{
        // Death
        if (LevelManager.DevMode && Input.GetKeyDown(SuicideButton) 
            && !Dying && GetComponent<Renderer>().enabled) 
        {
            // The bar is hidden first so Kill skips the heart and the character dies at once.
            HealthBar.SetActive(false);
            Kill();
            return;
        }

        // Dev Mode stuff
        if(LevelManager.DevMode)
        {
            // Item Toggling
            if (Input.GetKeyDown(EnableItemButton))
            {
                // Fetched again here, and again in JugglerHatPower, instead of relying on the
                // reference cached in Start.
                ItemSlot = GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>();
                if (ItemSlot.Disabled)
                {
                    ItemSlot.Disable(false);
                    ItemEffects.Sparks_Instantiate(this.Hat.transform, "juggler");
                    LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position, 1.5f);
                }
            }
        }

		// Reset some variables
		// Freze player if obj deactivated
        if (!GetComponent<Renderer>().enabled ||
        (anim.GetCurrentAnimatorStateInfo(0).IsName("got key")
        || anim.GetCurrentAnimatorStateInfo(0).IsName("got crown")))
        {
            // Keeping the feet collider on while frozen or hidden lets its contact events go on.
            bravelord_rigidbody.velocity = new Vector2(0f, bravelord_rigidbody.velocity.y);
            feet_collider.enabled = true;
            return;
        }

        // Sampled before the probe is moved below, so it uses the position left by the previous
        // frame.
        jump_grounded = Physics2D.OverlapPoint(jumpCheck.position, whatIsGround);

        // Animation-referenced!!!
        // Goes to back if character is falling or is close to it
        if (bravelord_rigidbody.velocity.y <= -0.5f || (anim.GetBool("Flip") && !grounded))
        {
            // Falling at 0.5 or faster, or flipping in midair, moves the probe to x 0; landing
            // puts it back at its base.
            jumpCheck.localPosition = new Vector3(0, jumpCheck.localPosition.y, jumpCheck.localPosition.z);
        }
        else if(grounded)
        {
            jumpCheck.localPosition = jumpCheck_basePos;
        }

        // Detects normal ground
        grounded = Physics2D.OverlapPoint(groundCheck.position, whatIsGround);

        // Detects mascarone
        mascarone_grounded = Physics2D.OverlapPoint(groundCheck.position, whatIsMascarone);
        // Mascarone ground counts as normal ground.
        if (!grounded && mascarone_grounded) grounded = mascarone_grounded;

        // Detects lava
        bool lava_grounded = Physics2D.OverlapPoint(groundCheck.position, whatIsLava);
        
        // Forced magic shield and freeze time grounded
        if (ItemEffects.MagicShield_Enabled || MainSetup.FrozenTime) if (!grounded) grounded = lava_grounded;

        // Event of landing
        if (!last_grounded_status && grounded) OnLanded();
        // Stored after the landing check so OnLanded fires once per touchdown.
        last_grounded_status = grounded;

        // Resets can flip if on ground
        if (MidairInterval > 0 && grounded)
        {
            // On the ground the repeating counter is cancelled and reset; in the air it starts if
            // not running, so MidairInterval measures time since leaving the ground.
            jumpCheck.localPosition = jumpCheck_basePos;
            if (MidairInterval > 0)
            {
                CancelInvoke("MidairCounter");
                MidairInterval = 0;
            }
        }
        else if (!IsInvoking("MidairCounter") && !grounded) InvokeRepeating("MidairCounter", 0.001f, 0.1f);

        // If is able to go crouch
        if(anim.GetBool("Flip") || ignore_hitswall)
        {
            // While flipping, or when told to ignore walls, both wall flags stay false.
            hitswall = false;
            hitswallback = false;
        }
        else
        {
            // Vertical casts across the front and back wall check points against ground layers.
            hitswall = Physics2D.Linecast(
                new Vector2(hitwallCheck.position.x, hitwallCheck.position.y + hitwall_half_height),
                new Vector2(hitwallCheck.position.x, hitwallCheck.position.y - hitwall_half_height),
                whatIsGround);
            hitswallback = Physics2D.Linecast(
                new Vector2(hitwallbackCheck.position.x, hitwallbackCheck.position.y + hitwall_half_height),
                new Vector2(hitwallbackCheck.position.x, hitwallbackCheck.position.y - hitwall_half_height),
                whatIsGround);

            // Also for mascarone
            bool hitswall_2 = Physics2D.Linecast(
                new Vector2(hitwallCheck.position.x, hitwallCheck.position.y + hitwall_half_height),
                new Vector2(hitwallCheck.position.x, hitwallCheck.position.y - hitwall_half_height),
                whatIsMascarone);
            bool hitswallback_2 = Physics2D.Linecast(
                new Vector2(hitwallbackCheck.position.x, hitwallbackCheck.position.y + hitwall_half_height),
                new Vector2(hitwallbackCheck.position.x, hitwallbackCheck.position.y - hitwall_half_height),
                whatIsMascarone);
            // A Mascarone wall also counts as a wall, the same as for the ground probe.
            if(!hitswall && hitswall_2) hitswall = hitswall_2;
            if (!hitswallback && hitswallback_2) hitswallback = hitswallback_2;
        }

		// Enables feet collider events when grounded
		feet_collider.enabled = hitswall || anim.GetBool("Flip") || lava_grounded 
                                ? true
                                : grounded;
		
		// Action blocking after game or win or dying or shop
		if (
            (DialogueController.Running && !DialogueController.NoPause)
            || (MainSetup.AnySystemMenuAnimating || MainSetup.AnySystemMenuOpened
            || IsInShop || LevelManager.CurrentRoomType == RoomTypes.Intro
            || DialogueController.LockInputs || LevelManager.SteamOverlayActivated)
        )
        {
            // Blocking states also drop permitJump, so the button must be released again before
            // the next jump.
            permitJump = false;
            bravelord_rigidbody.velocity = new Vector2(0f, bravelord_rigidbody.velocity.y);
            return;
        }

		// Precaution for audio commands
		if (!Inventory.Opened)
		{
			// Jump and Chat
			float aButton = Input.GetAxis("Jump/Confirm");
			// Only a fresh press arms JumpSensor; holding the axis down does not re-arm it.
			if (aButton != 0f && !jumpPressed)
			{
				JumpSensor = true;
				Invoke("JumpSensorCooldown", 0.6f);
				jumpPressed = true;
			}
			else if (aButton == 0f && jumpPressed) jumpPressed = false;

            // Refreshed every frame, so touching a wall locks horizontal input in FixedUpdate only
            // for as long as the contact lasts.
            lock_horizontal_input = hitswall;
			// Horizontal velocity is cleared here and set again in FixedUpdate when moves are not
			// locked.
			if (grounded)
			{
                // Pause player
				bravelord_rigidbody.velocity = new Vector2(0f, bravelord_rigidbody.velocity.y);
				// Setting standard speed
				anim.SetFloat("Speed", Mathf.Abs(bravelord_rigidbody.velocity.x));
				
				// Crouching
				if (Input.GetAxis("Vertical") < 0f || MidJumpPressed)
					anim.SetBool("Crouch", true);
				else anim.SetBool("Crouch", false);

                // Starts horns stuck cooldown
				if (!CanHornStuck) Invoke("HornsStuckCooldown", 0.15f);
			}

			// Resizing top collider if crouching
			if (IsCrouched())
			{
				// Trigger top collider resizing only
				head_collider.enabled = false;
				// Crouching lowers the top collider from 0.16 to 0.125 and turns off the head
				// collider.
				top_collider.offset = new Vector2(0.005f, 0.125f);

                // If tea bagging gamemode is active
                if (!TeaBagging && !TrapController.PatternsEnded && TeleportCooldownReady && !SteamAchievements.TeaBagUnlocked)
                {
                    // TeaBagging stays true until IsCrouched turns false, so each crouch counts
                    // once, and only when no jump has been counted.
                    TeaBagging = true;
                    if (jumpCount == 0)
                    {
                        TeaBagCount++;
                        // The counter shows at 10, 20, 30 and so on; the achievement check runs on
                        // those steps once the count is 150 or more.
                        if (TeaBagCount % 10 == 0)
                        {
                            Vector3 TextPosition = new Vector3(transform.position.x, transform.position.y + 0.3f, 0f);
                            ActionCounter counter_obj = ((GameObject)Instantiate(
                                Resources.Load("Prefabs/ActionCounter", typeof(GameObject)),
                                TextPosition,
                                Quaternion.identity)).GetComponent<ActionCounter>();

#pragma warning disable CS0618 // Type or member is obsolete
                            counter_obj.Action = ActionType.TeaBag;
#pragma warning restore CS0618 // Type or member is obsolete
                            counter_obj.Set(TeaBagCount);

                            if (TeaBagCount >= 150)
                            {
                                SteamAchievements.UnlockSteamAchievement("ACH_TEA_BAG");
                                SteamAchievements.UpdateTeaBagAndBunnyHop();
                            }
                        }
                    }
                }
			}
			else
			{
                TeaBagging = false;

				// The head collider is off while falling at 0.2 or faster and on otherwise.
				if (bravelord_rigidbody.velocity.y <= -0.2f) head_collider.enabled = false;
				else head_collider.enabled = true;

				top_collider.offset = new Vector2(0f, 0.16f);
			}

			// Straw Hat's Teleport Skill
			if (HasHat("Straw Hat") && TeleportCooldownReady)
			{
				// Pressing down while grounded opens a 0.2-second window; pressing up inside it
				// teleports and locks the skill until CoOnStrawHatEnded.
				if (!TeleportKeyComboBegin && Input.GetAxis("Vertical") < 0f && grounded)
				{
					TeleportKeyComboBegin = true;
					Invoke("TeleportKeyComboTimeout", 0.2f);
				}
				else if (TeleportKeyComboBegin && Input.GetAxis("Vertical") > 0f)
				{
					TeleportCooldownReady = false;
					TeleportKeyComboBegin = false;
					ItemEffects.TeleportEffect();
				}
			}

			// Tengu Dash Skill
			if (HasHat("Tengu Mask") && grounded && !hitswallback && !DialogueController.DialogueIsClosing)
			{
                // Each fresh Cancel press dashes if ready: gravity goes to zero and the rest of
                // Update is skipped for this frame.
                float Cancel = Input.GetAxis("Cancel");
				if (Cancel != 0f && !cancelPressed)
				{
					cancelPressed = true;
					if (CanPerformDash)
					{
						CanPerformDash = false;
						Dashing = true;
						bravelord_rigidbody.gravityScale = 0f;
						ItemEffects.Dash_Leaves();
                        this.DashCooldown(0.1f);
                        return;
                    }
				}
				else if (Cancel == 0f && cancelPressed) cancelPressed = false;

				// The dash moves 1.5 units per second opposite to the facing direction, applied
				// only while these hat and grounded conditions hold.
				if (Dashing) bravelord_rigidbody.velocity = new Vector2(facingRight ? -1.5f : 1.5f, bravelord_rigidbody.velocity.y);
			}

			// Resets mid jump
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("crouch walk") && !grounded) anim.Play("jump midair");

			// Kid's Hat Horns Stuck Jump
            if (HornsStuck && CanHornStuck && !bravelord_rigidbody.isKinematic && Input.GetAxis("Vertical") > 0f)
            {
                // Hanging needs StuckHorns to have set HornsStuck, the cooldown ready, up held,
                // rising or falling slower than 0.5, and a midair jump animation.
                if (bravelord_rigidbody.velocity.y > -0.5f && !grounded)
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).IsName("jump midair") || anim.GetCurrentAnimatorStateInfo(0).IsName("jump flip"))
                    {
                        // Fixing pos and adding reaction
                        LevelManager.PlaySoundAt(horns_stuck_sound, transform.position, 1.03f, 0.7f);
                        // Snaps to the saved y, shakes briefly and freezes the body by making it
                        // kinematic.
                        transform.position = new Vector3(transform.position.x, HornsYAxisFix, transform.position.z);
                        Shake(0.015f, 0.00055f);

                        bravelord_rigidbody.isKinematic = true;
                        bravelord_rigidbody.velocity = Vector2.zero;
                        anim.SetBool("Hanging", true);
                    }
                }
            }

			// Release from stuck
            if (HornsStuck && Input.GetAxis("Vertical") <= 0f)
			{
				// Letting go of up releases the hold and blocks a new one for 0.15 seconds.
				CanHornStuck = false;
                Invoke("HornsStuckCooldown", 0.15f);
				HornsStuck = false;
				anim.SetBool("Hanging", false);
				bravelord_rigidbody.isKinematic = false;
			}

			// Heaven Mask Heavy Fall
			if (HasHat("Heaven Mask"))
			{
                // If not using double jump
                if (!CanDoubleJump() || DoubleJumpsRemaining == 0)
                {
                    // The light can be called after about 0.3 seconds in the air (MidairInterval
                    // above 50) with jump held, while falling faster than 0.3 and no light is
                    // active yet.
                    if (MidairInterval > 50 && CanBringTheLight && Input.GetAxis("Jump/Confirm") > 0f) {
                        if (bravelord_rigidbody.velocity.y < -0.3f && !grounded
                            && ItemEffects.Current_HeavensLight == null)
                        {
                            ItemEffects.BringHeavensLight();
                            // Fall speed is capped to 0.3 and gravity nearly removed, so the fall
                            // becomes a slow glide.
                            bravelord_rigidbody.velocity = new Vector2(bravelord_rigidbody.velocity.x, -0.3f);
                            bravelord_rigidbody.gravityScale = 0.005f;
                            GetComponent<SpriteRenderer>().color = new Color32(255, 255, 255, 255);
                            CurrentHat.GetComponent<SpriteRenderer>().color = new Color32(255, 255, 255, 255);
                            CurrentHat.GetComponent<SpriteRenderer>().sortingOrder = 7;
                            GetComponent<SpriteRenderer>().sortingOrder = 7;
                        }
                    }
                }

                // Turning off light if grounded
                if (grounded && ItemEffects.Current_HeavensLight != null)
				{
					// Touching ground puts the light out over 0.2 seconds; releasing jump puts it
					// out at once. Either way gravity is restored.
					CanBringTheLight = false;
					ItemEffects.Current_HeavensLight.LightOff(0.2f);
					bravelord_rigidbody.gravityScale = BaseGravity;
                    ItemEffects.Current_HeavensLight = null;
                }

                if (Input.GetAxis("Jump/Confirm") == 0f && ItemEffects.Current_HeavensLight != null)
				{
					CanBringTheLight = false;
					ItemEffects.Current_HeavensLight.LightOff(0f);
					bravelord_rigidbody.gravityScale = BaseGravity;
                    ItemEffects.Current_HeavensLight = null;
                }
			}

            // Resetting permit a jump when on the air and pressing jump but cannot double jump
            if (!grounded && !jump_grounded && !CanDoubleJump() && Input.GetAxis("Jump/Confirm") > 0f)
                permitJump = false;

            // If on ground or double jump
            if ((grounded || CanDoubleJump()) 
                && Input.GetAxis("Jump/Confirm") == 0f)
			{
                // Resetting jump count
                if (grounded && jumpCount > 0 && !jumpCountCooldownOn)
                    ResetJumpCount();

                // Only reached with Jump/Confirm at zero, which enforces a release between jumps.
                permitJump = true;
			}

            // Mid Jump detection
            float aRT = Input.GetAxis("MidJump");
            if (aRT != 0f && !MidJumpPressed)
            {
                MidJumpPressed = true;
                TryMidJump = false;
            }
            else if (aRT == 0f && MidJumpPressed)
            {
                MidJumpPressed = false;
                TryMidJump = true;
            }

            // Jumping blocks a new jump while CoJump's 0.01-second window is open; the mass check
            // means a rigidbody mass other than 1 prevents jumping.
            if ((grounded || jump_grounded || CanDoubleJump()) && (Input.GetAxis("Jump/Confirm") > 0f || TryMidJump)
                && permitJump && GetComponent<Rigidbody2D>().mass == 1f && !Jumping)
			{
                permitJump = false;
                // Thin platforms
                if (grounded || jump_grounded)
                {
                    // Starting from the ground during the reset wait zeroes jumpCount at once, so
                    // it is counted as a first jump.
                    if (jumpCountCooldownOn) { jumpCountCooldownOn = false; jumpCount = 0; }
                }

                // Force a midjump on the start of midair
                if (jumpCount == 0) anim.Play("jump start");

                Jump();
			}

			// Cleared every frame so a mid jump fires only on the frame of release.
			TryMidJump = false;
		}
	}

	void JumpSensorCooldown()
	{
		JumpSensor = false;
	}

	void TeleportKeyComboTimeout()
	{
		TeleportKeyComboBegin = false;
	}

    #endregion

	/// <summary>
	/// At one tick per 0.1 seconds, 16 per tick, four ticks give 64.
	/// </summary>
	void MidairCounter()
	{
		MidairInterval += 16;
	}

	void HornsStuckCooldown()
	{
		CanHornStuck = true;
	}

	#region JUMP SYSTEM

    /// <summary>
    /// Reads only jumpCount and the Swift Drink flag; DoubleJumpsRemaining is decremented
    /// separately in CoJump.
    /// </summary>
    private bool CanDoubleJump()
    {
        return jumpCount == 1 && ItemEffects.SwiftDrink_Enabled;
    }

	private void ResetJumpCount()
    {
        StartCoroutine(CoResetJumpCount());
    }

    /// <summary>
    /// Waits 0.5 seconds, then zeroes jumpCount only if the wait was not cancelled by a jump from
    /// ground and the player is still grounded.
    /// </summary>
    private IEnumerator CoResetJumpCount()
    {
        jumpCountCooldownOn = true;
        yield return new WaitForSeconds(0.5f);
        if (!jumpCountCooldownOn || !grounded) yield break;
        else
        {
            jumpCount = 0;
            jumpCountCooldownOn = false;
        }
    }

	#region JUMP MOVING DIRECTION VARS

	private bool Jumping = false;
    private bool MidJumpPressed = false;
	private bool TryMidJump = false;

    #endregion

	private void Jump()
    {
        StartCoroutine(CoJump());
    }

    /// <summary>
    /// Computes the force for this jump, spends power or double jump charges, applies the force and
    /// raises jumpCount.
    /// </summary>
    private IEnumerator CoJump()
    {
        Jumping = true;
        Debug.Log("sono dentro eheh");
        CanBringTheLight = true;
        float current_jumpForce = jumpForce;

        // Power Jump
        if (ItemEffects.PowerDrink_Enabled)
        {
            // A power jump needs up held and a charge left: force 95 × 1.4 = 133. Using the last
            // charge ends the drink effect.
            if (Input.GetAxis("Vertical") > 0f && PowerJumpsRemaining > 0)
            {
                PowerJumpsRemaining--;
                current_jumpForce = jumpForce * 1.4f;
                GameObject dustL = (GameObject)Instantiate(
                    Resources.Load("Prefabs/Particles/Jump Dust Particle", typeof(GameObject)),
                    transform.position + new Vector3(-0.05f, 0f, 0f),
                    Quaternion.identity);
                // The left dust cloud has its drift reversed so the two clouds spread apart.
                dustL.GetComponent<Particle2D>().DriftForce.x *= -1f;
                GameObject dustR = (GameObject)Instantiate(
                    Resources.Load("Prefabs/Particles/Jump Dust Particle", typeof(GameObject)),
                    transform.position + new Vector3(0.05f, 0f, 0f),
                    Quaternion.identity);
                LevelManager.PlaySoundAt(ItemEffects.powerjump_sound, transform.position);

                if (PowerJumpsRemaining <= 0) ItemEffects.PowerDrinkEffect_Stop();
            }
        }

        // Double Jump
        if(jumpCount == 1 && ItemEffects.SwiftDrink_Enabled && DoubleJumpsRemaining > 0)
        {
            DoubleJumpsRemaining--;
            GameObject dust = (GameObject)Instantiate(
                Resources.Load("Prefabs/Particles/Double Jump Dust Particle", typeof(GameObject)),
                transform.position + new Vector3(0f, 0.1f, 0f),
                Quaternion.identity);
            LevelManager.PlaySoundAt(ItemEffects.powerjump_sound, transform.position, 1.1f);

            if(DoubleJumpsRemaining <= 0) ItemEffects.SwiftDrinkEffect_Stop();
        }

        // Actual jumping
        bravelord_rigidbody.velocity = new Vector2(bravelord_rigidbody.velocity.x, 0);
        // Crouched or mid jumping divides the force by 1.35: 95 becomes about 70.4, and a power
        // jump of 133 about 98.5.
        currentJumpForce = Input.GetAxis("Vertical") < 0f || TryMidJump ?
            current_jumpForce / 1.35f :
            current_jumpForce;
        // Under reduced gravity, such as during a dash or the heavens light, the force is divided
        // by 3, so 95 becomes about 31.7.
        bravelord_rigidbody.AddForce(new Vector2(0, bravelord_rigidbody.gravityScale < BaseGravity ?
                currentJumpForce / 3f :
                currentJumpForce));

        // Only for the bunny hop mode
        if (!BunnyHopping && !TrapController.PatternsEnded && currentJumpForce < current_jumpForce && !SteamAchievements.BunnyHopUnlocked)
        {
            BunnyHopping = true;
            BunnyHopCount++;
        }

        jumpCount++;
        // Jumping stays true for 0.01 seconds so Update cannot start a second jump in the
        // meantime.
        yield return new WaitForSeconds(0.01f);
        Jumping = false;
    }

	#endregion

	/// <summary>
	/// True in any crouch state, including entering, leaving and crouch flips.
	/// </summary>
	public bool IsCrouched()
	{
		return (anim.GetCurrentAnimatorStateInfo(0).IsName("crouched") || anim.GetCurrentAnimatorStateInfo(0).IsName("crouch walk")
			|| anim.GetCurrentAnimatorStateInfo(0).IsName("crouch walk flip") || anim.GetCurrentAnimatorStateInfo(0).IsName("crouch flip")
			|| anim.GetCurrentAnimatorStateInfo(0).IsName("enter crouch") || anim.GetCurrentAnimatorStateInfo(0).IsName("exit crouch"));
	}

	/// <summary>
	/// Mirrors the body scale. A fixed hat gets its holder mirrored too, while otherwise the health
	/// bar is turned 180 degrees around y to match the facing.
	/// </summary>
	private void Flip() // Animation controlled
	{
		facingRight = !facingRight;
		transform.localScale = new Vector3(transform.localScale.x * -1f, transform.localScale.y, transform.localScale.z);
		if (CurrentHat.GetComponent<HatInternal>().Fixed)
			Hat.transform.localScale = new Vector3(Hat.transform.localScale.x * -1, Hat.transform.localScale.y, Hat.transform.localScale.z);
		else HealthBar.transform.eulerAngles = new Vector3(
            HealthBar.transform.eulerAngles.x,
                facingRight ? 0f : 180f,
                HealthBar.transform.eulerAngles.z);
		anim.SetBool("Flip", false);
	}

	#region Overlap test and landing event

	/// <summary>
	/// Checks whether blocks overlap the body center and kills the player if it is crushed.
	/// </summary>
	public void BlockOverlapTest()
	{
		StartCoroutine(CoBlockOverlapTest());
	}

    private IEnumerator CoBlockOverlapTest()
    {
        Vector3 OverlapTestCenter = new Vector3(
            transform.position.x,
            transform.position.y + 0.11f,
            transform.position.z);

        // A circle of radius 0.005 placed 0.11 above the pivot.
        Collider2D[] objectsInRange = Physics2D.OverlapCircleAll(OverlapTestCenter, 0.005f);
        int danger_count = 0;
        foreach (Collider2D col in objectsInRange)
        {
            if(col.gameObject.tag == "block" || col.gameObject.tag == "platform")
            {
                // Block is in center and when it has another different block is close -> crush
                float distance_from_block = Vector2.Distance(OverlapTestCenter, col.gameObject.transform.position);
                danger_count++;
                // A block or platform within 0.065 of the center kills at once; otherwise a second
                // block or platform found does. For example, a lone block 0.08 away is not enough.
                if (distance_from_block <= 0.065f || danger_count > 1)
                {
                    // While the magic shield is on, the kill waits in 0.1-second steps; Kill
                    // itself still goes through the god mode and health bar checks.
                    while (ItemEffects.MagicShield_Enabled)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    yield return new WaitForSeconds(0.1f);
                    Shake(0.018f, 0.00035f);
                    yield return new WaitForSeconds(0.25f);
                    Kill();
                    yield break;
                }
            }
        }
    }

	/// <summary>
	/// Ends the current bunny hop; the counter shows on every tenth hop and the achievement check
	/// runs on those steps once the count is 50 or more.
	/// </summary>
	void OnLanded()
	{
		if (BunnyHopping)
		{
			BunnyHopping = false;
			if (BunnyHopCount % 10 == 0)
			{
				Vector3 TextPosition = new Vector3(transform.position.x, transform.position.y + 0.3f, 0f);
				ActionCounter counter_obj = ((GameObject)Instantiate(
					Resources.Load("Prefabs/ActionCounter", typeof(GameObject)),
					TextPosition,
					Quaternion.identity)).GetComponent<ActionCounter>();
#pragma warning disable CS0618 // Type or member is obsolete
				counter_obj.Action = ActionType.BunnyHop;
#pragma warning restore CS0618 // Type or member is obsolete
				counter_obj.Set(BunnyHopCount);

                if (BunnyHopCount >= 50)
                {
                    SteamAchievements.UnlockSteamAchievement("ACH_BUNNY_HOP");
                    SteamAchievements.UpdateTeaBagAndBunnyHop();
                }
            }
		}
	}

	#endregion

	#region HAT AND ITEMS PICKUP

	/// <summary>
	/// A dash lasts 0.1 seconds plus the cooldown, 0.2 seconds with the default.
	/// </summary>
	public void DashCooldown(float cooldown = 0.1f)
	{
		StartCoroutine(CoDashCooldown(cooldown));
	}

	private IEnumerator CoDashCooldown(float cooldown)
	{
		yield return new WaitForSeconds(0.1f);
		// Gravity comes back after 0.1 seconds, but Dashing and CanPerformDash stay set until the
		// cooldown ends.
		if (bravelord_rigidbody.gravityScale != BaseGravity) bravelord_rigidbody.gravityScale = BaseGravity;
		yield return new WaitForSeconds(cooldown);
		CanPerformDash = true;
		Dashing = false;
	}

	/// <summary>
	/// Undoes the white tint and raised sorting order used for the heavens light.
	/// </summary>
	public void OnHeavensLightOff()
	{
		GetComponent<SpriteRenderer>().color = BaseColor;
		CurrentHat.GetComponent<SpriteRenderer>().color = BaseColor;
		CurrentHat.GetComponent<SpriteRenderer>().sortingOrder = 0;
		GetComponent<SpriteRenderer>().sortingOrder = 0;
	}

    private void HatToFront()
    {
        CurrentHat.GetComponent<HatInternal>().ToFront();
    }

    private void HatToRight()
    {
        CurrentHat.GetComponent<HatInternal>().ToRight();
    }

    private void HatTo3_4()
    {
        CurrentHat.GetComponent<HatInternal>().To3_4();
    }

    void HatGotKey_Fixes() // For horned jump fix
    {
        CurrentHat.GetComponent<HatInternal>().To3_4();
        CurrentHat.GetComponent<HatInternal>().GotKey_Fixes();
    }

    /// <summary>
    /// Plays alternating steps each time the countdown runs out and resets it to 0.13.
    /// </summary>
    void FootstepSound(float speed)
    {
        footstep_countdown -= Time.deltaTime * speed;
        if (footstep_countdown <= 0)
        {
            footstep_countdown = 0.13f;
            LevelManager.PlaySoundAt(footstep_switcher ? footstep_sound_A : footstep_sound_B, transform.position, 1.45f);
            footstep_switcher = !footstep_switcher;
        }
    }

	/// <summary>
	/// A fixed hat has its holder follow the facing and keeps the bar unrotated; other hats keep
	/// the holder at +1 and turn the bar by 180 degrees when facing left, matching Flip.
	/// </summary>
	public void LoadHat()
	{
		CurrentHat = Hat.GetComponent<HatController>().CurrentHat;
        if (CurrentHat.GetComponent<HatInternal>().Fixed)
        {
            Hat.transform.localScale = new Vector3(facingRight ? 1 : -1, Hat.transform.localScale.y, Hat.transform.localScale.z);
            HealthBar.transform.eulerAngles = new Vector3(HealthBar.transform.eulerAngles.x, 0f, HealthBar.transform.eulerAngles.z);
        }
        else
        {
			Hat.transform.localScale = new Vector3(1, Hat.transform.localScale.y, Hat.transform.localScale.z);
            HealthBar.transform.eulerAngles = new Vector3(
                HealthBar.transform.eulerAngles.x,
                facingRight ? 0f : 180f,
                HealthBar.transform.eulerAngles.z);
        }

        // Delayed spark for goblin hat shop
        if(CurrentHat.name == "Goblin Hat" && GameObject.FindWithTag("shop") != null) StartCoroutine(GoblinSparkDelayed());
    }

    /// <summary>
    /// Checks every 0.25 seconds until the shop text runs, then shows the goblin sparks.
    /// </summary>
    IEnumerator GoblinSparkDelayed()
    {
        while(!DialogueController.ShopTextRunning) yield return new WaitForSeconds(0.25f);
        GoblinHatPower();
    }

	/// <summary>
	/// Returns true only when a worn hat was knocked off: the hat is hidden, marked fallen, and a
	/// single gib with its sprite is thrown.
	/// </summary>
	public bool LoseHat()
	{
		if (Hat != null && !Dying && CurrentHat.activeSelf)
        {
            CurrentHat.SetActive(false); // Breaking hat off
            CurrentHat.GetComponent<HatInternal>().OnRemoved();
            Hat.GetComponent<HatController>().IsFallen = true; // Disabling hat
            Particles2D breaks = Instantiate(
                GibsEmitter,
                new Vector3(
                    transform.position.x,
                    transform.position.y + 0.25f),
                Quaternion.identity)
                .GetComponent<Particles2D>(); // Breaks

			breaks.FirstParticleSprite = CurrentHat.GetComponent<HatInternal>().SpriteGib;
			breaks.maxParticles = 1;
			breaks.SetColor(BaseColor);
			breaks.Begin();
			return true;
		}
		return false;
	}

	public bool HasHat(string name)
	{
		// Matches by the hat object's name, and is false once the hat has fallen.
		return CurrentHat != null && CurrentHat.name == name && !Hat.GetComponent<HatController>().IsFallen;
	}

	public void WizardHatPower()
	{
		StartCoroutine(CoWizardHatPower());
	}

	public IEnumerator CoWizardHatPower()
	{
		if (HasHat("Wizard Hat"))
		{
			// Sparks show 0.75 seconds after the call, and only if the Wizard Hat is worn at the
			// time of the call.
			yield return new WaitForSeconds(0.75f); // Start Delay
			ItemEffects.Sparks_Instantiate(Hat.transform, "magic");
			LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position, 1.65f);
		}
	}

	public void GoblinHatPower()
	{
		StartCoroutine(CoGoblinHatPower());
	}

	public IEnumerator CoGoblinHatPower()
	{
        // Hat and visibility are checked before the 0.2-second wait, not after it.
        if (HasHat ("Goblin Hat") && GetComponent<Renderer>().enabled)
        {
            yield return new WaitForSeconds(0.2f);
            ItemEffects.Sparks_Instantiate(Hat.transform, "goblin");
            LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position, 2f);
        }
	}

	/// <summary>
	/// Sparks appear at the given source; Kill passes null.
	/// </summary>
	public void HolyHatPower(Transform source)
	{
        if (HasHat("Holy Hat") && GetComponent<Renderer>().enabled)
        {
			ItemEffects.Sparks_Instantiate(source, "holy");
			LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position, 1.85f);
		}
	}

	public void WeldingMaskPower()
	{
		StartCoroutine(CoWeldingMaskPower());
	}

	public IEnumerator CoWeldingMaskPower()
	{
        if (HasHat("Welding Mask") && GetComponent<Renderer>().enabled)
        {
			yield return new WaitForSeconds(0.2f);
			ItemEffects.Sparks_Instantiate(Hat.transform, "welder");
			LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position, 0.9f);
		}
	}

	public void JugglerHatPower()
	{
		// Skipped in repeat mode, where Start hands the item back itself.
		if (GetComponent<Renderer>().enabled && !TrapController.RepeatMode) // Precautionary reasons
		{
			ItemSlot = GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>();
			if (ItemSlot.ItemID != 14) // Juggler Ball ID
				// If has no juggler ball
			{
				ItemEffects.Sparks_Instantiate(Hat.transform, "juggler");
				LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position, 1.5f);
				// Only a disabled slot is revived, and that is what sets JesterSkillUsed.
				if (ItemSlot.Disabled)
                {
                    // Reviving rest of the item
                    JesterSkillUsed = true;
                    ItemSlot.Disable(false);
                }
			}
		}
	}

	/// <summary>
	/// With the Top Hat this shows sparks, plays a sound and unlocks the achievement; without it
	/// nothing happens.
	/// </summary>
	public void TopHatLuck()
	{
		if (HasHat("Top Hat"))
		{
			ItemEffects.Sparks_Instantiate(Hat.transform, "regular");
			LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position);
            SteamAchievements.UnlockSteamAchievement("ACH_TOP_HAT");
        }
	}

	/// <summary>
	/// Spawns a magnet 0.11 above the pivot facing the same way, tinted (225,225,225) in curse
	/// rooms or with BaseColor elsewhere, and keeps it so Kill can remove it.
	/// </summary>
	public void ThrowMagnet()
	{
		MegaMagnet mag = ((GameObject)Instantiate(
						Resources.Load("Prefabs/Mega Magnet", typeof(GameObject)),
						new Vector3(transform.position.x, transform.position.y + 0.11f),
						Quaternion.identity)).GetComponent<MegaMagnet>();
		mag.facingRight = facingRight;
		if (LevelManager.CurrentRoomType == RoomTypes.Curse)
			mag.GetComponent<SpriteRenderer>().color = new Color32(225, 225, 225, 255);
		else mag.GetComponent<SpriteRenderer>().color = BaseColor;
        CurrentMagnet = mag;
	}

	public void FreezeTime()
	{
		StartCoroutine(CoFreezeTime());
	}

	public IEnumerator CoFreezeTime()
	{
        LevelManager.ClearSounds();
        ItemEffects.IsBurning = false;
        // Two seconds, or four with the Wizard Hat; the temporary sound object is destroyed after
        // the same time.
        float EffectDuration = HasHat("Wizard Hat") ? 4f : 2f; // Freezing time effect duration
		// Time Freeze SoundFX
		GameObject tempGO = new GameObject(time_stop_sound.name);
		AudioSource aSource = tempGO.AddComponent<AudioSource>();
		aSource.clip = time_stop_sound;
		aSource.Play();
		Destroy(tempGO, EffectDuration); // Destroys on effect end
		MainSetup.CameraShake(0.05f, 0.0025f);

		MainSetup.FrozenTime = true;
		MainSetup.PauseTraps = true;
        // The main camera drops the Player and PlayerHitbox layers while the timeless camera draws
        // Water, Player and PlayerHitbox, leaving the player in color over the gray scene.
        Camera.main.cullingMask &= ~((1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("PlayerHitbox")));
        TimelessCamera.cullingMask = 1 << LayerMask.NameToLayer("Water") | 1 << LayerMask.NameToLayer("Player")
            | 1 << LayerMask.NameToLayer("PlayerHitbox");
		Camera.main.gameObject.GetComponent<Grayscale>().enabled = true;
		GetComponent<SpriteRenderer>().color = new Color32(255, 255, 255, 255);
		CurrentHat.GetComponent<SpriteRenderer>().color = new Color32(255, 255, 255, 255);

		// Counts every use in PlayerPrefs under "ZA_WARUDO"; the achievement unlocks at 50 uses.
		if (!PlayerPrefs.HasKey("ZA_WARUDO")) PlayerPrefs.SetInt("ZA_WARUDO", 0);
		int ZaWarudoCount = PlayerPrefs.GetInt("ZA_WARUDO") + 1;
		PlayerPrefs.SetInt("ZA_WARUDO", ZaWarudoCount);

		if (ZaWarudoCount >= 50) SteamAchievements.UnlockSteamAchievement("ACH_ZA_WARUDO");

		yield return new WaitForSeconds(EffectDuration);
		MainSetup.CameraShake(0.05f, 0.0025f);
		UnFreezeTime();
	}

	/// <summary>
	/// Restores the camera masks, the grayscale and the colors, sets FrozenTimeExit, and lets the
	/// Juggler Hat react after 0.8 seconds.
	/// </summary>
	public void UnFreezeTime()
	{
		MainSetup.FrozenTime = false;
		MainSetup.PauseTraps = false;
        MainSetup.FrozenTimeExit = true;
		Camera.main.cullingMask |= (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("PlayerHitbox"));
        TimelessCamera.cullingMask = 1 << LayerMask.NameToLayer("Water");
		Camera.main.gameObject.GetComponent<Grayscale>().enabled = false;
		GetComponent<SpriteRenderer>().color = BaseColor;
		CurrentHat.GetComponent<SpriteRenderer>().color = BaseColor;
        OnItemEffectEnded(0.8f);
	}

    #endregion

    #region ADDITIONAL MECHANICS

	/// <summary>
	/// Hanging is allowed only after at least one midair tick (16 or more); an earlier call resets
	/// MidairInterval to 0.
	/// </summary>
	public void StuckHorns(float vertical_position)
	{
		if (MidairInterval > 10)
		{
            HornsYAxisFix = vertical_position;
            HornsStuck = true;
		}
		else MidairInterval = 0;
	}

	// Shake method positional or rotational
	public void Shake(float intensity = 0.015f, float decay = 0.00045f, bool shake_rotation = false)
	{
		// A new shake is ignored while one runs. Crushing uses 0.018 with decay 0.00035, about 52
		// ticks of 0.01 seconds; the horns snap uses 0.015 with 0.00055, about 28 ticks.
		if (this.shake_intensity == 0f)
		{
			this.original_position = !shake_rotation ? transform.position : Vector3.zero;
			shake_intensity = intensity;
			shake_decay = decay;
			InvokeRepeating(!shake_rotation ? "DoShaking" : "DoRotationShaking", 0.001f, 0.01f);
            // Extrapolation is used while the transform is moved directly, and interpolation is
            // restored when the shake ends.
            bravelord_rigidbody.interpolation = RigidbodyInterpolation2D.Extrapolate;
        }
	}

	void DoShaking()
	{
		if (shake_intensity > 0f)
		{
			// Each tick picks a random offset within the current intensity around the saved
			// position, keeping z.
			Vector3 ShakeNewPosition = original_position + UnityEngine.Random.insideUnitSphere * shake_intensity;
			transform.position = new Vector3(ShakeNewPosition.x, ShakeNewPosition.y, transform.position.z);
			shake_intensity -= shake_decay;
			if (shake_intensity <= 0f)
			{
				// When the intensity runs out, the position returns to where the shake started.
				transform.position = original_position;
				shake_intensity = 0f;
                bravelord_rigidbody.interpolation = RigidbodyInterpolation2D.Interpolate;
                // Only the shake stops; MidairCounter, JumpSensorCooldown, TeleportKeyComboTimeout
                // and HornsStuckCooldown stay pending.
                CancelInvoke("DoShaking");
			}
		}
	}

	void DoRotationShaking()
	{
		if (shake_intensity > 0f)
		{
			Vector3 ShakeNewPosition = original_position + UnityEngine.Random.insideUnitSphere * shake_intensity;
			// Only the y and z angles shake; original_position is zero here, so the angles return
			// to zero at the end.
			ShakeNewPosition = new Vector3(0f, ShakeNewPosition.y, ShakeNewPosition.z);
			transform.eulerAngles = ShakeNewPosition;
			shake_intensity -= shake_decay;
			if (shake_intensity <= 0f)
			{
				transform.eulerAngles = original_position;
				shake_intensity = 0f;
                bravelord_rigidbody.interpolation = RigidbodyInterpolation2D.Interpolate;
                // Same as the positional shake: only this shake stops.
                CancelInvoke("DoRotationShaking");
			}
		}
	}

    // In case of lost hat but has juggler
    public void OnStrawHatEnded(float delay)
    {
        StartCoroutine(CoOnStrawHatEnded(delay));
    }

    private IEnumerator CoOnStrawHatEnded(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        // Only while the teleport is on cooldown: sparks, then ready again 0.3 seconds later.
        if (!TeleportCooldownReady)
        {
            ItemEffects.Sparks_Instantiate(Hat.transform, "thunder");
            LevelManager.PlaySoundAt(ItemEffects.spark_sound, CurrentHat.transform.position, 0.85f);
            yield return new WaitForSeconds(0.3f);
            TeleportCooldownReady = true;
        }
    }

    // Called when an item effect has ended and with juggler ball hat equipped
    public void OnItemEffectEnded(float delay)
    {
        StartCoroutine(CoOnItemEffectEnded(delay));
    }

    private IEnumerator CoOnItemEffectEnded(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        // JesterSkillUsed is cleared only in Awake, so once JugglerHatPower has revived a disabled
        // slot, later effect endings do nothing for this instance.
        if (this.HasHat("Juggler Hat") && !JesterSkillUsed) JugglerHatPower();
    }

	#endregion
}
