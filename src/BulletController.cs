/*
 * Runs one projectile fired from a trap. Start picks the visual prefab, spawns it as a child, and
 * sets up sounds, orientation and homing data; it then either schedules the shot or, for a boss
 * reward, tosses the object with a random impulse. Update handles homing set-up, off-screen
 * removal, freezing and resuming on the MainSetup pause flags, spike retraction, editor clearing,
 * and the distance thresholds for gravity and colliders, while FixedUpdate advances
 * distance_traveled, which most of those thresholds compare against. Shots go through CoShoot and
 * CoQueueAddForce, impacts through Hit and CoHit (breaking, gibs, seeds, flames, zaps), and fades
 * through Disappear, with the Frozen, broken and ShotWaiting flags letting these coroutines pause,
 * guard or resume one another. facingRight, facingDown and isGround must be set before Start runs,
 * because orientation, effect offsets and shot direction all read them.
 */
using System.Collections;
using UnityEngine;

public class BulletController : MonoBehaviour
{
    /// <summary>
    /// Trap that spawned this bullet, read through its Bullet_Trap component. When it is null,
    /// Start breaks the bullet at once; the spike and death-ray paths need it to be set.
    /// </summary>
    public GameObject ParentTrap;

    /// <summary>
    /// Cast to int in Start to index Bullets, so the order of Bullets must follow the enum order.
    /// </summary>
    public BulletTypes BulletType;
    public Transform DeathRay;
    public GameObject WaterSplashEmitter;
    public AudioClip water_sound;
    /// <summary>
    /// For a boss reward, index 0 replaces the prefab of a Coin and index 1 that of a Gem; other
    /// types keep their Bullets entry.
    /// </summary>
    public Transform[] BossRewards;
    public Transform[] Bullets;

    /// <summary>
    /// Read only for floor traps (isGround and not facingDown) that fire a Floppy bullet: "r" gives
    /// a spin of -100, "l" gives +100, and any other value picks one of the two at random.
    /// </summary>
    [HideInInspector]
    public string floppyDirection;
    /// <summary>
    /// Bullets with this flag survive the editor and explosion clearing in Update.
    /// </summary>
    [HideInInspector]
    public bool rightclickBullet;
    [HideInInspector]
    public bool IsBossReward;
    [HideInInspector]
    public BulletInternal CurrentBullet;
    [HideInInspector]
    public bool Frozen;
    [HideInInspector]
    public bool ShotWaiting;

    /// <summary>
    /// Velocity snapshot taken when the bullet freezes and restored when it resumes.
    /// </summary>
    private Vector2 savedVelocity;
    private float savedAngularVelocity;
    /// <summary>
    /// One-shot latch, so the bullet's colliders are switched on only once, after distance passes
    /// 30.
    /// </summary>
    private bool solid_colliders_enabled;

    [HideInInspector]
    public float distance_traveled;
    [HideInInspector]
    public float sensible_distance = 3f;
    [HideInInspector]
    public bool broken;
    [HideInInspector]
    public bool isGround;
    [HideInInspector]
    public bool facingRight;
    [HideInInspector]
    public bool facingDown;
    [HideInInspector]
    public bool spikeRetracting;
    [HideInInspector]
    public bool Stopped_RestingBullet;
    [HideInInspector]
    public bool Harmless;

    private BraveLordController BraveLord;
    private Rigidbody2D BulletRigidbody;
    /// <summary>
    /// Aim point relative to the player, built in Start for HomingPrism bullets.
    /// </summary>
    private Vector3 prism_target_offset;
    private float load_sound_pitch = 1f;
    private float shot_sound_pitch = 1f;

    /// <summary>
    /// Velocity captured on the first moving frame; the homing turn keeps its magnitude and changes
    /// only its direction.
    /// </summary>
    private Vector2 prism_base_velocity;
    private float prism_base_magnitude;

    /// <summary>
    /// These three flags step the homing set-up across three separate Update calls.
    /// </summary>
    private bool PrismInitialized;
    private bool PrismDirectionFound;
    private bool PrismBaseSpeedSaved;

    /// <summary>
    /// Angles come from Atan2(x, y), so 0 points up and positive values turn toward +x; Sin gives
    /// the x component and Cos the y component.
    /// </summary>
    private float prism_start_angle;
    private float prism_target_angle;
    private float prism_current_angle;

    private void Start() {

        // Cached body; every later physics change goes through it.
        BulletRigidbody = GetComponent<Rigidbody2D>();

        Transform CurrentBulletPrefab = Bullets[(int)BulletType];
        ShotWaiting = false;

        if (IsBossReward) {
            switch (BulletType) {
                case BulletTypes.Coin:
                    CurrentBulletPrefab = BossRewards[0];
                    break;
                case BulletTypes.Gem:
                    CurrentBulletPrefab = BossRewards[1];
                    break;
            }
        }
        // Spawned at the origin, then parented and moved onto this object, so the child follows
        // the controller from then on.
        CurrentBullet = Instantiate(CurrentBulletPrefab, Vector3.zero, Quaternion.identity).gameObject.GetComponent<BulletInternal>();
        CurrentBullet.gameObject.transform.parent = transform;
        CurrentBullet.gameObject.transform.position = transform.position;

        CurrentBullet.BulletType = BulletType;

        // A Magic trap swaps the animator, shoot delay and load sound, and places a spark 0.08
        // toward the firing side: horizontally for a wall trap, vertically for a floor or ceiling
        // trap.
        if (ParentTrap != null && ParentTrap.GetComponent<Bullet_Trap>().TrapType == TrapTypes.Magic && CurrentBullet.MagicTrapAnimator != null) {
            Vector3 MagicEffectPosition = CurrentBullet.transform.position;
            CurrentBullet.GetComponent<Animator>().runtimeAnimatorController = CurrentBullet.MagicTrapAnimator;
            CurrentBullet.ShootDelay = CurrentBullet.MagicTrapShootDelay;
            CurrentBullet.load_sound = CurrentBullet.magic_load_sound;
            Vector3 sign_offset = new Vector3(facingRight ? .08f : -.08f, 0, 0);
            if (isGround) {
                sign_offset = new Vector3(0, facingDown ? -.08f : .08f, 0);
            }
            Instantiate(CurrentBullet.MagicSpark, MagicEffectPosition + sign_offset, Quaternion.identity);
        }

        // Spikes do not fly. They stay kinematic and at rest, register on the trap as
        // CurrentSpike, skip Shoot below, and leave only through RetractSpike.
        if (CurrentBullet.Spike) {
            BulletRigidbody.isKinematic = true;
            BulletRigidbody.velocity = Vector2.zero;
            BulletRigidbody.angularVelocity = 0;
            ParentTrap.GetComponent<Bullet_Trap>().CurrentSpike = gameObject;
            ParentTrap.GetComponent<Bullet_Trap>().shooting = false;
        }
        // Pickups never spin. Outside Curse rooms they get a tint in world 5 and in scenes whose
        // names contain Palace or LordGrave.
        if(BulletType == BulletTypes.LevelKey || BulletType == BulletTypes.Coin || BulletType == BulletTypes.Gem) {
            BulletRigidbody.freezeRotation = true;
            if(LevelManager.CurrentRoomType != RoomTypes.Curse) {
                if(LevelManager.CurrentWorldNumber == 5 || LevelManager.SceneNameContains("Palace") || LevelManager.SceneNameContains("LordGrave")) {
                    CurrentBullet.GetComponent<SpriteRenderer>().color = new Color32(225, 225, 225, 255);
                }                
            }
        }
        // A Garden trap overrides the load sound only when the prefab provides a garden sound.
        if(ParentTrap != null && ParentTrap.GetComponent<Bullet_Trap>().TrapType == TrapTypes.Garden) {
            if(CurrentBullet.gardens_load_sound != null) {
                CurrentBullet.load_sound = CurrentBullet.gardens_load_sound;
            }            
        }
        // Only fired bullets take this branch; boss rewards take the else branch.
        if (!IsBossReward) {
            // Orientazione del proiettile a seconda del muro a cui è attaccato
            SetOrientation();
            // Example: a Speed of 20 gives 0.9 + 0.2 = 1.1. This is computed before gravity
            // scaling; the type checks below replace it, except ArrowRottenStake, which adds 0.2
            // to it.
            load_sound_pitch = (0.9f + (CurrentBullet.Speed * 0.01f));
            if (BulletType == BulletTypes.FruitHeavy) {
                load_sound_pitch = 0.8f;
                shot_sound_pitch = 0.9f;
            }
            if (BulletType == BulletTypes.ArrowRottenStake) {
                load_sound_pitch = load_sound_pitch + 0.2f;
                shot_sound_pitch = shot_sound_pitch + 0.1f;
            }
            if (BulletType == BulletTypes.MagicArrow) {
                load_sound_pitch = 1.1f;
                shot_sound_pitch = 1.4f;
            }
            if (BulletType == BulletTypes.MagicSphere) {
                load_sound_pitch = 0.95f;
                shot_sound_pitch = 0.9f;
            }
            if (BulletType == BulletTypes.DeathRay) {
                load_sound_pitch = Random.Range(1f, 1.1f);
            }
            if(BulletType == BulletTypes.HomingPrism) {
                load_sound_pitch = 0.85f;
                shot_sound_pitch = 0.75f;
                // Aim offset example: the base is 0.12 up. A downward-firing trap adds 0.12 (0.24
                // up), an upward-firing one subtracts it (0), and a wall trap shifts 0.12
                // sideways, against its facing.
                prism_target_offset = new Vector3(0, 0.12f, 0);
                float target_x_offset = 0.12f;
                float target_up_down_offset = 0.12f;
                if (isGround) {
                    prism_target_offset += new Vector3(0, facingDown ? target_up_down_offset : -target_up_down_offset, 0);
                } else {
                    prism_target_offset += new Vector3(facingRight ? -target_x_offset : target_x_offset, 0);
                }
                // Without an object tagged Player, BraveLord stays null and Update never starts
                // homing.
                GameObject GrabPlayer = GameObject.FindWithTag("Player");
                if(GrabPlayer != null) {
                    BraveLord = GrabPlayer.GetComponent<BraveLordController>();
                }
            }

            // Gravità dei proiettili
            if (CurrentBullet.GravityAffected) {
                // Example: a Speed of 30 from an upward-firing floor trap becomes 60, and a
                // LevelKey fired downward becomes 15; every other case keeps 30.
                CurrentBullet.Speed = CurrentBullet.Speed * ((isGround && !facingDown) ? 2f : (BulletType == BulletTypes.LevelKey && isGround && facingDown ? 0.5f : 1));
            }

            // Floor and ceiling traps with LockAngle set the child's z angle to -90 when firing
            // down and to 90 when firing up.
            if (isGround && CurrentBullet.LockAngle) {
                CurrentBullet.transform.localEulerAngles = new Vector3(CurrentBullet.transform.localEulerAngles.x, CurrentBullet.transform.localEulerAngles.y, 90 * ((facingDown) ? -1 : 1));
            }

            // With no trap, distance 100 passes CoHit's threshold, so a breaking bullet breaks at
            // once; the load sound and the shot scheduling below still run.
            if (ParentTrap == null) {
                distance_traveled = 100f;
                Hit(true);
            }
            LevelManager.PlaySoundAt(CurrentBullet.load_sound, transform.position, load_sound_pitch);

            // The fire arrow schedules its delayed flame area at the muzzle.
            if (BulletType == BulletTypes.ArrowFire) {
                SpawnFlameArea();
            }
            if (!CurrentBullet.Spike) {
                Shoot(CurrentBullet.ShootDelay);
            }

        } else {

            // A distance of 100 clears the gravity and collider thresholds at once and lets the
            // off-screen check remove the reward.
            distance_traveled = 100f;
            LevelManager.PlaySoundAt(CurrentBullet.hit_sound, CurrentBullet.transform.position, Random.Range(1f, 1.15f));

            // Siren scenes always throw to the left (-35 or -45) and higher (85 or 95); other
            // scenes throw 20 left or right and 65 up.
            if(LevelManager.SceneNameContains("Siren")) {
                BulletRigidbody.AddForce(new Vector2((Random.Range(0, 2) == 0 ? -35f : -45f), (Random.Range(0, 2) == 0 ? 85f : 95f)));
            } else {
                BulletRigidbody.AddForce(new Vector2((Random.Range(0, 2) == 0 ? -20f : 20f), 65f));
            }            
        }
    }

    /// <summary>
    /// Mirrors the x scale for right-facing traps and rotates floor and ceiling traps by 90 or -90,
    /// which carries the spawned child along. It runs once from Start; a second call would flip and
    /// rotate again.
    /// </summary>
    private void SetOrientation() {
        // Orientazione del proiettile a seconda del muro a cui è attaccato

        if (facingRight) {
            Vector3 tempScale = transform.localScale;
            tempScale.x *= -1.0f;
            transform.localScale = tempScale;
        }
        if (isGround) {
            transform.Rotate(0, 0, 90 * (facingDown ? 1 : -1));
        }
    }

    /// <summary>
    /// Splits the deviation into 20 equal steps. Each step subtracts one from the current angle and
    /// rebuilds the velocity from sin and cos at the base magnitude, so the speed stays the same
    /// while the heading turns. Example: a current angle of 0.1 and a deviation of 0.2 end at -0.1
    /// after 20 steps of 0.01.
    /// </summary>
    private IEnumerator PrismRotateTowards(float deviation) {
        float steps = 20f;
        float step = deviation / steps;
        float prism_x_velocity = 0;
        float prism_y_velocity = 0;
        for(float i = 0f; i < steps; i++) {
            // The turn holds while traps are paused, so the frozen body keeps still.
            while (Frozen) {
                yield return null;
            }
            prism_current_angle -= step;
            prism_x_velocity = Mathf.Sin(prism_current_angle) * prism_base_magnitude;
            prism_y_velocity = Mathf.Cos(prism_current_angle) * prism_base_magnitude;
            BulletRigidbody.velocity = new Vector2(prism_x_velocity, prism_y_velocity);
            // Each wait resumes no earlier than the next frame, so the turn spans at least 20
            // frames.
            yield return new WaitForSeconds(0.005f);
        }        
    }

    /// <summary>
    /// Brings resting bullets (Rests) to a stop on top of a block or platform once they have
    /// settled, then snaps them to a fixed height for their type.
    /// </summary>
    private void OnCollisionStay2D(Collision2D other) {

        // Blocco di arresto detector fissi
        if (CurrentBullet.Rests && !BulletRigidbody.isKinematic) {
            // Acts only when vertical motion has died down to 0.01 or less.
            if (Mathf.Abs(BulletRigidbody.velocity.y) <= 0.01f) {
                if (other.gameObject.tag == "block" || other.gameObject.tag == "platform") {
                    // extents are half-sizes, so the margin is half the collider root's sprite
                    // height. The root must have a SpriteRenderer.
                    Vector3 collision_size = other.transform.root.gameObject.GetComponent<SpriteRenderer>().bounds.extents;
                    float collision_margin = collision_size.y;
                    // Lava roots use a fixed margin of 0.045 instead of half their height.
                    if (other.transform.root.gameObject.tag == "lava") {
                        collision_margin = 0.045f;
                    }
                    Vector3 bullet_position = CurrentBullet.transform.position;
                    Vector3 collider_position = other.transform.position;
                    float coin_up_down_offset = 0;
                    float key_up_down_offset = 0;
                    float gem_up_down_offset = 0;
                    // Pickups from a Magic trap rest at shifted heights; these offsets are used in
                    // the stop_height formulas below.
                    if (ParentTrap != null && ParentTrap.GetComponent<Bullet_Trap>().TrapType == TrapTypes.Magic) {
                        coin_up_down_offset = 0.05f;
                        key_up_down_offset = 0.11f;
                        gem_up_down_offset = 0.05f;
                    }

                    // Probes a point 0.085 below the bullet, and only on the Blocks layer.
                    Vector3 raycast_position = bullet_position + new Vector3(0, -0.085f, 0);
                    bool foundCollider = Physics2D.OverlapPoint(raycast_position, 1 << LayerMask.NameToLayer("Blocks"));

                    // The bullet must be above the collider's centre plus the margin and within
                    // its horizontal extents, that is, on top of it.
                    if (foundCollider && bullet_position.y > collider_position.y + collision_margin) {
            
                        if (bullet_position.x >= collider_position.x - collision_size.x && bullet_position.x <= collider_position.x + collision_size.x) {

                            // In Archer scenes, a boss reward above y 0.275 is pushed up and
                            // toward x = 0 instead of stopping, and returns while still dynamic.
                            if (IsBossReward && LevelManager.SceneNameContains("Archer") && bullet_position.y > 0.275f) {
                                BulletRigidbody.AddForce(Vector3.up * 30f);
                                BulletRigidbody.AddForce((bullet_position.x > 0 ? Vector3.left : Vector3.right) * 30f);
                                return;
                            }

                            if (BulletType == BulletTypes.FruitHeavy) {
                                Harmless = true;
                            }
                            Stopped_RestingBullet = true;
                            BulletRigidbody.isKinematic = true;
                            BulletRigidbody.velocity = Vector2.zero;
                            BulletRigidbody.angularVelocity = 0;

                            // The child's collider is switched off once the bullet rests. Update's
                            // one-time collider enabling at distance 30 turns it back on if that
                            // step has not happened yet.
                            CurrentBullet.gameObject.GetComponent<Collider2D>().enabled = false;

                            float stop_height = transform.position.y;

                            // Example: a LevelKey from a downward-firing Magic trap rests at
                            // collider y + 0.18 + 0.11 = +0.29. A wall-fired Coin rests at +0.11,
                            // and a boss-reward Coin always rests at +0.11.
                            if (BulletType == BulletTypes.LevelKey) {
                                stop_height = collider_position.y + (isGround ? (facingDown ? 0.18f + key_up_down_offset : 0.09f - key_up_down_offset) : 0.1f);
                            } else if(BulletType == BulletTypes.Coin) {
                                stop_height = collider_position.y + (isGround ? (facingDown ? 0.18f + coin_up_down_offset : 0.04f - coin_up_down_offset) : 0.11f);
                                if (IsBossReward) {
                                    stop_height = collider_position.y + 0.11f;
                                }
                            } else if (BulletType == BulletTypes.Gem) {
                                stop_height = collider_position.y + (isGround ? (facingDown ? 0.185f + gem_up_down_offset : 0.045f - gem_up_down_offset) : 0.12f);
                                if (IsBossReward) {
                                    stop_height = collider_position.y + 0.115f;
                                }
                            } else if (BulletType == BulletTypes.FruitHeavy && isGround && facingDown) {
                                stop_height = collider_position.y + 0.19f;
                            }

                            // On lava, every stop height drops by a further 0.06.
                            if (other.transform.root.gameObject.tag == "lava") {
                                stop_height -= 0.06f;
                            }

                            transform.position = new Vector3(transform.position.x, stop_height, transform.position.z);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts moving physics steps, not real distance: the first step gives 3.82, which is over 3
    /// and enables gravity; 8 steps give 30.56, which is over 30 and enables the colliders.
    /// </summary>
    private void FixedUpdate() {
        if (BulletRigidbody.velocity.magnitude > 0 && !broken) {
            distance_traveled += 3.82f;
        }
    }

    private void Update() {

        // Homing set-up runs once, in three stages on separate frames, and waits while the bullet
        // is frozen.
        if (BraveLord != null && BulletType == BulletTypes.HomingPrism && !Frozen && !PrismInitialized) {
            if (!PrismDirectionFound) {
                // Stage one, on the first frame after motion begins: store the base velocity, its
                // speed and its heading.
                if(!PrismBaseSpeedSaved && distance_traveled > 0) {
                    PrismBaseSpeedSaved = true;                    
                    prism_base_velocity = BulletRigidbody.velocity;
                    prism_base_magnitude = prism_base_velocity.magnitude;
                    prism_start_angle = Mathf.Atan2(prism_base_velocity.x, prism_base_velocity.y);
                } else if (distance_traveled > 1){
                    PrismDirectionFound = true;
                    Vector3 target_position = BraveLord.transform.position + prism_target_offset;
                    float x = target_position.x - transform.position.x;
                    float y = target_position.y - transform.position.y;
                    prism_target_angle = Mathf.Atan2(x, y);
                }
            } else if(PrismDirectionFound){
                // The current angle keeps the start angle from before it is normalised, which is
                // equivalent because sin and cos repeat every 2π.
                prism_current_angle = prism_start_angle;
                prism_start_angle = prism_start_angle < 0 ? prism_start_angle + (Mathf.PI * 2) : prism_start_angle;
                prism_target_angle = prism_target_angle < 0 ? prism_target_angle + (Mathf.PI * 2) : prism_target_angle;
                float angle_deviation = prism_start_angle - prism_target_angle;
                float rotation_direction = 0;
                if (Mathf.Abs(angle_deviation) > Mathf.PI) {
                 
                    if(prism_target_angle > prism_start_angle) {
                        rotation_direction = ((Mathf.PI * 2) - prism_target_angle) + prism_start_angle;
                    } else {
                        rotation_direction = (((Mathf.PI * 2) - prism_start_angle) + prism_target_angle) * -1;
                    }                    
                } else {
                    rotation_direction = angle_deviation;
                }
                // The limit is 100° (about 1.745 rad). A larger turn leaves the bullet flying
                // straight.
                float angle_deviation_limit = 100f * Mathf.PI / 180;
                if (Mathf.Abs(rotation_direction) <= angle_deviation_limit) {
                    StartCoroutine(PrismRotateTowards(rotation_direction));
                } 
                // Set whether or not a turn started, so the set-up never runs again.
                PrismInitialized = true;                
            }
        }

        // Leaving the screen destroys the bullet. In Passage rooms this applies only once it is
        // broken or MainSetup.SpawnPlayer is set. The distance check keeps bullets that have not
        // yet moved.
        Vector2 bullet_pos_screen = Camera.main.WorldToScreenPoint(transform.position);
        if((LevelManager.CurrentRoomType != RoomTypes.Passage || broken || MainSetup.SpawnPlayer) && (bullet_pos_screen.y > Screen.height || bullet_pos_screen.y < 0 || bullet_pos_screen.x > Screen.width || bullet_pos_screen.x < 0)) {
            if(distance_traveled > 0) {
                Destroy(gameObject);
            }
        }

        // Gestione pausa traps
        if (!Frozen) {
            // Freezing applies to dynamic bodies and to coins and gems, even when these are
            // kinematic and resting. Intro rooms are never paused.
            if(!BulletRigidbody.isKinematic || (BulletType == BulletTypes.Coin || BulletType == BulletTypes.Gem)) {
                if (MainSetup.PauseTraps && LevelManager.CurrentRoomType != RoomTypes.Intro) {
                    // Releases the trap's shooting flag only after the bullet has moved.
                    if (ParentTrap != null && distance_traveled > 0) {
                        ParentTrap.GetComponent<Bullet_Trap>().shooting = false;
                    }

                    // Snapshot first, then stop; the resume block below restores these values.
                    savedVelocity = BulletRigidbody.velocity;
                    savedAngularVelocity = BulletRigidbody.angularVelocity;
                    BulletRigidbody.isKinematic = true;
                    BulletRigidbody.velocity = Vector2.zero;
                    BulletRigidbody.angularVelocity = 0;

                    Frozen = true;
                    if (CurrentBullet.GetComponent<Animator>() != null) {
                        CurrentBullet.GetComponent<Animator>().enabled = false;
                    }
                    if (CurrentBullet.SecondaryAnimator != null) {
                        CurrentBullet.SecondaryAnimator.enabled = false;
                    }
                }
            }
        }


        // On resume, only bullets resting on a surface stay kinematic; every other bullet becomes
        // dynamic again.
        if (Frozen && !MainSetup.PauseTraps) {
            BulletRigidbody.isKinematic = (Stopped_RestingBullet ? true : false);
            Frozen = false;

            if (CurrentBullet.GetComponent<Animator>() != null) {
                CurrentBullet.GetComponent<Animator>().enabled = true;
            }
            if (CurrentBullet.SecondaryAnimator != null) {
                CurrentBullet.SecondaryAnimator.enabled = true;
            }
            // While a shot is still waiting, the saved velocity is not restored; the pending shot
            // applies its own force.
            if(!ShotWaiting) {
                BulletRigidbody.velocity = savedVelocity;
                BulletRigidbody.angularVelocity = savedAngularVelocity;                
            }
        }

        // Gestione spike rimossi
        if (CurrentBullet.tag == "spike") {
            // This check runs every frame while the flag is set; CoRetractSpike's guard makes sure
            // the retraction happens only once.
            if(MainSetup.SpawnPlayer) {
                RetractSpike(0.5f);
            } else if (MainSetup.RetractSpikes) {
                RetractSpike();
            }
            // The spike's animator follows MainSetup.FrozenTime in both directions.
            if (MainSetup.FrozenTime && CurrentBullet.GetComponent<Animator>().enabled) {
                CurrentBullet.GetComponent<Animator>().enabled = false;
            } else if (!MainSetup.FrozenTime && !CurrentBullet.GetComponent<Animator>().enabled) {
                CurrentBullet.GetComponent<Animator>().enabled = true;
            }
        }

        // Gestione editor
        if ((GUISetup.editor_enabled && !GUISetup.run_editor) || (MainSetup.Explosion || MainSetup.BenchmarkActivated)) {
            MainSetup.PauseTraps = false;
            if(ParentTrap != null) {
                ParentTrap.GetComponent<Bullet_Trap>().shooting = false;
            }            
            if (CurrentBullet.tag == "bullet" && !rightclickBullet) {
                // FruitHeavy is forced to break so that it bursts into gibs; other bullets get
                // distance 100 so they pass the break threshold.
                if (CurrentBullet.name.Contains("FruitHeavy")) {
                    CurrentBullet.Breaks = true;
                    Hit(true);
                } else {
                    distance_traveled = 100f;
                    Hit(true);
                }
            } else if (CurrentBullet.tag == "spike" && !MainSetup.Explosion) {
                RetractSpike();
            }
        }

        // Aggiunta gravità se il proiettile comincia a cadere
        if (distance_traveled > sensible_distance && CurrentBullet.GravityAffected) {
            // Gravity of 0.5 is set only when the scale is still 0, so a prefab's own nonzero
            // scale is kept.
            if (BulletRigidbody.gravityScale == 0) {
                BulletRigidbody.gravityScale = 0.5f;
            }
        }

        // Example: after 8 moving steps (30.56), every collider on the child is enabled once.
        if (distance_traveled > (sensible_distance * 10) && !solid_colliders_enabled) {
            Collider2D[] BulletColliders = CurrentBullet.gameObject.GetComponents<Collider2D>();
            foreach(Collider2D BulletCollider in BulletColliders) {
                BulletCollider.enabled = true;
            }
            solid_colliders_enabled = true;
        }
    }

    /// <summary>
    /// Public entry point with no delay.
    /// </summary>
    public void RetractSpike() {
        RetractSpike(0);
    }

    private void RetractSpike(float delay) {
        StartCoroutine(CoRetractSpike(delay));
    }

    /// <summary>
    /// Plays "end", plays the load sound, and after 0.2 s tells the trap to run LeavesBlow and
    /// destroys this bullet. It needs ParentTrap.
    /// </summary>
    private IEnumerator CoRetractSpike(float delay) {
        // Guards against the repeated calls Update makes on every frame.
        if (spikeRetracting) {
            yield break;
        }

        spikeRetracting = true;

        yield return new WaitForSeconds(delay);
        CurrentBullet.GetComponent<Animator>().Play("end");

        LevelManager.PlaySoundAt(CurrentBullet.load_sound, transform.position, Random.Range(1f, 1.15f));

        yield return new WaitForSeconds(0.2f);
        ParentTrap.GetComponent<Bullet_Trap>().LeavesBlow();
        Destroy(gameObject);
    }

    /// <summary>
    /// other is null when the call does not come from a collision; without it, the surface-based
    /// placement of gibs, flames and zaps is skipped.
    /// </summary>
    public void Hit(bool breakAnim, Collider2D other = null) {
        StartCoroutine(CoHit(breakAnim, other));
    }

    /// <summary>
    /// The four fruit types burst into gibs and keep their bullet tag when broken.
    /// </summary>
    private bool IsFruit() {
        return (
            BulletType == BulletTypes.FruitNormal ||
            BulletType == BulletTypes.FruitSeeds90 ||
            BulletType == BulletTypes.FruitSeeds45 ||
            BulletType == BulletTypes.FruitHeavy);
    }

    /// <summary>
    /// Spikes ignore hits. A non-breaking bullet only plays a sound. A breaking bullet does its
    /// impact work once it has passed distance 3.
    /// </summary>
    private IEnumerator CoHit(bool breakAnim, Collider2D other) {

        if (CurrentBullet.Spike) {
            yield break;
        }
        if (!CurrentBullet.Breaks) {
            // The sound plays only after 45 (12 moving steps give 45.84), and never for player
            // hits or FruitHeavy.
            if(distance_traveled > sensible_distance * 15 && other != null && other.tag != "player_hitbox" && BulletType != BulletTypes.FruitHeavy) {
                LevelManager.PlaySoundAt(CurrentBullet.hit_sound, transform.position, Random.Range(1f, 1.15f));
            }            
            yield break;
        } else if (distance_traveled > sensible_distance && !broken) {
            broken = true;
            if(other != null && other.tag != "player_hitbox") {
                LevelManager.PlaySoundAt(CurrentBullet.hit_sound, transform.position, Random.Range(1f, 1.15f));
            }            
            // Other bullets change tag so they no longer count as live bullets.
            if (!IsFruit() && BulletType != BulletTypes.MagicSphere) {
                CurrentBullet.tag = "broken_bullet";
            }
            BulletRigidbody.velocity = Vector2.zero;

            // gibs esplosione frutti
            if (IsFruit()) {
                // The fruit hit box is expected at child 0 of child 0.
                GameObject BulletHitBox = transform.GetChild(0).GetChild(0).gameObject;
                GameObject gib_particles = null;
                yield return new WaitForSeconds(0.02f);

                // Spawn height example for a collider at y 1.0: a hit box at 1.07 spawns at 1.12,
                // one at 0.93 spawns at 0.88, and one at 0.97 spawns at 0.98.
                float InstancesStartPositionY = BulletHitBox.transform.position.y;
                if (other != null) {
                    if (other.tag == "block" || other.tag == "lava" || other.tag == "platform") {
                        float bullet_position_y = BulletHitBox.transform.position.y;
                        float collider_position_y = other.transform.position.y;
                        float safe_relative_height = 0.05f;
                        float escape_relative_height = 0.12f;
                        InstancesStartPositionY = collider_position_y - 0.02f;
                        if(bullet_position_y >= collider_position_y + safe_relative_height) {
                            InstancesStartPositionY = collider_position_y + escape_relative_height;
                        } else if(bullet_position_y <= collider_position_y - safe_relative_height) {
                            InstancesStartPositionY = collider_position_y - escape_relative_height;
                        }
                    }
                } 

                Vector3 InstancesStartPosition = new Vector3(BulletHitBox.transform.position.x, InstancesStartPositionY, BulletHitBox.transform.position.z);
                Vector3 GibsStartPosition = InstancesStartPosition + new Vector3(0, 0.03f, 0);

                switch (BulletType) {
                    case BulletTypes.FruitNormal:
                        gib_particles = Instantiate(Resources.Load("Prefabs/Emitters/FruitGibs Normal", typeof(GameObject)), GibsStartPosition, Quaternion.identity) as GameObject;
                        break;
                    case BulletTypes.FruitSeeds90:
                        gib_particles = Instantiate(Resources.Load("Prefabs/Emitters/FruitGibs Seeds90", typeof(GameObject)), GibsStartPosition, Quaternion.identity) as GameObject;
                        // Three seeds fly left, up and right, at 0°, -90° and -180°.
                        FreeBullet seed_bullet_01 = (Instantiate(Resources.Load("Prefabs/Bullets/SeedNormal", typeof(GameObject)), InstancesStartPosition, Quaternion.identity) as GameObject).GetComponent<FreeBullet>();
                        FreeBullet seed_bullet_02 = (Instantiate(Resources.Load("Prefabs/Bullets/SeedNormal", typeof(GameObject)), InstancesStartPosition, Quaternion.identity) as GameObject).GetComponent<FreeBullet>();
                        FreeBullet seed_bullet_03 = (Instantiate(Resources.Load("Prefabs/Bullets/SeedNormal", typeof(GameObject)), InstancesStartPosition, Quaternion.identity) as GameObject).GetComponent<FreeBullet>();
                        seed_bullet_01.transform.localEulerAngles = new Vector3(seed_bullet_01.transform.localEulerAngles.x, seed_bullet_01.transform.localEulerAngles.y, 0);
                        seed_bullet_01.GetComponent<Rigidbody2D>().AddForce(new Vector2(seed_bullet_01.Speed * -1, 0));
                        seed_bullet_02.transform.localEulerAngles = new Vector3(seed_bullet_02.transform.localEulerAngles.x, seed_bullet_02.transform.localEulerAngles.y, -90);
                        seed_bullet_02.GetComponent<Rigidbody2D>().AddForce(new Vector2(0, seed_bullet_02.Speed));
                        seed_bullet_03.transform.localEulerAngles = new Vector3(seed_bullet_03.transform.localEulerAngles.x, seed_bullet_03.transform.localEulerAngles.y, -180);
                        seed_bullet_03.GetComponent<Rigidbody2D>().AddForce(new Vector2(seed_bullet_03.Speed, 0));
                        break;
                    case BulletTypes.FruitSeeds45:
                        // Two seeds fly diagonally at -45° and -135°, starting 0.015 lower.
                        InstancesStartPosition.y -= 0.015f;
                        gib_particles = Instantiate(Resources.Load("Prefabs/Emitters/FruitGibs Seeds45", typeof(GameObject)), GibsStartPosition, Quaternion.identity) as GameObject;
                        FreeBullet seed_bullet_04 = (Instantiate(Resources.Load("Prefabs/Bullets/SeedNormal", typeof(GameObject)), InstancesStartPosition, Quaternion.identity) as GameObject).GetComponent<FreeBullet>();
                        FreeBullet seed_bullet_05 = (Instantiate(Resources.Load("Prefabs/Bullets/SeedNormal", typeof(GameObject)), InstancesStartPosition, Quaternion.identity) as GameObject).GetComponent<FreeBullet>();
                        seed_bullet_04.transform.localEulerAngles = new Vector3(seed_bullet_04.transform.localEulerAngles.x, seed_bullet_04.transform.localEulerAngles.y, -45f);
                        seed_bullet_04.GetComponent<Rigidbody2D>().AddForce(new Vector2(seed_bullet_04.Speed * -1, seed_bullet_04.Speed));
                        seed_bullet_05.transform.localEulerAngles = new Vector3(seed_bullet_05.transform.localEulerAngles.x, seed_bullet_05.transform.localEulerAngles.y, -135f);
                        seed_bullet_05.GetComponent<Rigidbody2D>().AddForce(new Vector2(seed_bullet_04.Speed, seed_bullet_05.Speed));
                        break;
                    case BulletTypes.FruitHeavy:
                        gib_particles = Instantiate(Resources.Load("Prefabs/Emitters/FruitGibs Heavy", typeof(GameObject)), GibsStartPosition, Quaternion.identity) as GameObject;
                        break;
                }
                // Only fruit types reach this point, and each case in the switch assigns
                // gib_particles.
                gib_particles.GetComponent<Particles2D>().Begin();

                GameObject juice_particles = Instantiate(Resources.Load("Prefabs/Emitters/Juice Splash", typeof(GameObject)), InstancesStartPosition, Quaternion.identity) as GameObject;
                juice_particles.GetComponent<Particles2D>().Begin();

                // Destroy takes effect at the end of the frame. Only lava hits continue, so that
                // the flame section below still runs.
                Destroy(gameObject);
                if ((other != null && other.tag != "lava") || other == null) {
                    yield break;
                }
            }
            if (breakAnim || (CurrentBullet.Breaks && !CurrentBullet.BounceBreaks)) {
                if(CurrentBullet.GetComponent<Animator>() != null) {
                    CurrentBullet.GetComponent<Animator>().Play("break");
                }
            }
            // The bullet is flipped at random, drawn in front, spun, thrown up, and pushed away
            // from the wall when it came from a wall trap.
            if (CurrentBullet.BounceBreaks) {
                CurrentBullet.transform.localScale *= (Random.Range(0, 2) == 1 ? -1 : 1);
                CurrentBullet.GetComponent<Renderer>().sortingOrder = 5;
                BulletRigidbody.gravityScale = 1f;
                BulletRigidbody.angularVelocity = 500;
                BulletRigidbody.AddForce(Vector3.up * 100f);
                if (!isGround) {
                    BulletRigidbody.AddForce((facingRight ? Vector3.left : Vector3.right) * 30f);
                }
            }

            // LavaS
            if (BulletType == BulletTypes.ArrowFire || (other != null && (other.tag == "lava" || other.gameObject.name.Contains("Child")))) {
                Vector3 FlameEffectPosition = transform.position;

                float LavaRelativeHeight = 0.125f;

                if (BulletType == BulletTypes.ArrowFire) {
                    // If the flame child is not at that path, the exception ends the coroutine
                    // before any flames spawn.
                    try {
                        GameObject ArrowFireFlame = transform.GetChild(0).GetChild(1).gameObject;
                        Destroy(ArrowFireFlame);
                    } catch (System.Exception) { // bow boss fix
                        yield break;
                    }
                }

                if (other != null && BulletType == BulletTypes.ArrowFire) {
                    if (other.tag == "block" || other.tag == "lava" || other.tag == "platform") {
                        if (isGround) {
                            if (other.tag == "lava" && facingDown) {
                                LavaRelativeHeight = 0.06f;
                            }
                            // For a downward-firing trap the flames sit 0.125 above the surface
                            // (0.06 on lava); for an upward-firing one they sit 0.15 below.
                            FlameEffectPosition = new Vector3(other.transform.position.x, other.transform.position.y + (facingDown ? LavaRelativeHeight : -LavaRelativeHeight * 1.2f), other.transform.position.z);
                        } else {
                            // For a wall trap the flames sit 0.125 from the surface, against the
                            // trap's facing.
                            FlameEffectPosition = new Vector3(other.transform.position.x + (facingRight ? -LavaRelativeHeight : LavaRelativeHeight), other.transform.position.y, other.transform.position.z);
                        }
                    } else if (other.tag == "player_hitbox" || other.tag == "Boss") {
                        FlameEffectPosition = other.transform.position;
                    }
                }

                // LavaS danno
                GameObject FlameEffect = Instantiate(Resources.Load("Prefabs/Emitters/Damaging Flames", typeof(GameObject)), FlameEffectPosition, Quaternion.identity) as GameObject;
                FlameEffect.GetComponent<Particles2D>().rate = 8;
                FlameEffect.GetComponent<Particles2D>().maxParticles = 10;
                FlameEffect.GetComponent<Particles2D>().Duration = 0.8f;
                FlameEffect.GetComponent<Particles2D>().Begin();
                // The damaging area spawns only while a Player exists, and lasts 1.3.
                if (GameObject.FindGameObjectsWithTag("Player").Length > 0) {
                    FlameAreaCollision Flame = (Instantiate(Resources.Load("Prefabs/FlameArea", typeof(GameObject)), FlameEffectPosition, Quaternion.identity) as GameObject).GetComponent<FlameAreaCollision>();
                    Flame.Life = 1.3f;
                }
            }

            // On a surface hit, the MagicSphere sends two zaps in opposite directions along that
            // surface: along ±x at 0° and -180° for floor and ceiling traps, along ±y at 90° and
            // -90° for wall traps.
            if(BulletType == BulletTypes.MagicSphere) {
                Vector3 ZapEffectPosition = transform.position;
                float SurfaceRelativeHeight = 0.125f;
                if (other != null) {
                    if (other.tag == "block" || other.tag == "lava" || other.tag == "platform") {
                        if (isGround) {
                            ZapEffectPosition = new Vector3(other.transform.position.x, other.transform.position.y + (facingDown ? SurfaceRelativeHeight : SurfaceRelativeHeight * -1.2f), other.transform.position.z);
                        } else {
                            ZapEffectPosition = new Vector3(other.transform.position.x + (facingRight ? SurfaceRelativeHeight * -1f : SurfaceRelativeHeight), other.transform.position.y, other.transform.position.z);
                        }
                         
                        FreeBullet magic_zap_01 = (Instantiate(Resources.Load("Prefabs/Bullets/MagicSphereZap", typeof(GameObject)), ZapEffectPosition, Quaternion.identity) as GameObject).GetComponent<FreeBullet>();
                        FreeBullet magic_zap_02 = (Instantiate(Resources.Load("Prefabs/Bullets/MagicSphereZap", typeof(GameObject)), ZapEffectPosition, Quaternion.identity) as GameObject).GetComponent<FreeBullet>();
                        magic_zap_01.transform.localEulerAngles = new Vector3(magic_zap_01.transform.localEulerAngles.x, magic_zap_01.transform.localEulerAngles.y, isGround ? 0 : 90);
                        magic_zap_02.transform.localEulerAngles = new Vector3(magic_zap_02.transform.localEulerAngles.x, magic_zap_02.transform.localEulerAngles.y, isGround ? -180 : -90);
                        Vector2 magic_zap_01_speed = isGround ? new Vector2(magic_zap_01.Speed, 0) : new Vector2(0, magic_zap_01.Speed);
                        Vector2 magic_zap_02_speed = isGround ? new Vector2(magic_zap_02.Speed * -1f, 0) : new Vector2(0, magic_zap_02.Speed * -1f);
                        magic_zap_01.GetComponent<Rigidbody2D>().AddForce(magic_zap_01_speed);
                        magic_zap_02.GetComponent<Rigidbody2D>().AddForce(magic_zap_02_speed);
                    }                    
                }
            }
        }
    }

    /// <summary>
    /// With a positive variation, the delay is picked at random between delay and delay +
    /// variation.
    /// </summary>
    public void Disappear(float delay, float variation = 0) {
        StartCoroutine(CoDisappear(delay, variation));
    }

    private IEnumerator CoDisappear(float delay, float variation = 0) {
        // A bullet already broken by CoHit is not faded.
        if (!broken) {
            broken = true;
            SpriteRenderer BulletRenderer = CurrentBullet.GetComponent<SpriteRenderer>();
            yield return new WaitForSeconds(variation > 0 ? Random.Range(delay, delay + variation) : delay);
            // Alpha drops by 0.05 every 0.015 s, about 21 steps, and pauses while time is frozen.
            for (float i = 1f; i >= 0; i -= 0.05f) {
                while (MainSetup.FrozenTime) {
                    yield return new WaitForSeconds(0.01f);
                }
                BulletRenderer.color = new Color(BulletRenderer.color.r, BulletRenderer.color.g, BulletRenderer.color.b, i);
                yield return new WaitForSeconds(.015f);
            }
            // Alpha is set to exactly 0, so the end state does not depend on the float steps
            // landing on zero.
            BulletRenderer.color = new Color(BulletRenderer.color.r, BulletRenderer.color.g, BulletRenderer.color.b, 0);
            Destroy(gameObject);
        }
    }

    private void SpawnFlameArea() {
        StartCoroutine(CoSpawnFlameArea());
    }

    /// <summary>
    /// The position is fixed when the coroutine starts: 0.08 from this object toward the shot.
    /// After 0.6 s a small area appears (radius 0.02, life 0.4).
    /// </summary>
    private IEnumerator CoSpawnFlameArea() {
        Vector3 flame_area_position = transform.position;
        if (isGround) {
            flame_area_position = new Vector3(transform.position.x, transform.position.y + (facingDown ? -0.08f : 0.08f));
        } else {
            flame_area_position = new Vector3(transform.position.x + (facingRight ? 0.08f : -0.08f), transform.position.y);
        }
        yield return new WaitForSeconds(0.6f);
        FlameAreaCollision flame_area = (Instantiate(Resources.Load("Prefabs/FlameArea", typeof(GameObject)), flame_area_position, Quaternion.identity) as GameObject).GetComponent<FlameAreaCollision>();
        flame_area.Life = 0.4f;
        flame_area.GetComponent<CircleCollider2D>().radius = 0.02f;
    }

    /// <summary>
    /// Types not listed keep their current animation state.
    /// </summary>
    private void MovingAnimation() {
        if(CurrentBullet.GetComponent<Animator>() != null) {
            switch (BulletType) {

                // no wall stopping
                case BulletTypes.Coin:
                case BulletTypes.Gem:
                    CurrentBullet.GetComponent<Animator>().Play("go");
                    break;

                // wall stopping
                case BulletTypes.ArrowStake:
                case BulletTypes.ArrowRottenStake:
                case BulletTypes.MagicArrow:
                case BulletTypes.MagicSphere:
                case BulletTypes.HomingPrism:
                case BulletTypes.CurseBolt:
                case BulletTypes.CurseBoltSlow:
                    CurrentBullet.GetComponent<Animator>().Play("moving");
                    break;
            }
        }
    }

    /// <summary>
    /// If the trap's block face is covered by a slime splat, the splat is removed and no ray is
    /// fired. Otherwise the ray starts 0.14 from the trap, in the firing direction. "break" plays
    /// in both cases.
    /// </summary>
    private void LoadDeathRay() {
        Vector3 rayStart = ParentTrap.transform.position;
        Vector2 rayDirection = Vector2.right;

        Block block = ParentTrap.GetComponent<Bullet_Trap>().CurrentBlock.GetComponent<Block>();
        if (block.SlimeSplat.CurrentlySplatted(facingRight, facingDown, isGround)) {
            block.SlimeSplat.RemoveSplat(facingRight, facingDown, isGround);          
        } else {
            if (!isGround) {
                rayStart += facingRight ? new Vector3(.14f, 0, 0) : new Vector3(-.14f, 0, 0);
                rayDirection = facingRight ? Vector2.right : Vector2.left;
            } else {
                rayStart += facingDown ? new Vector3(0, -.14f, 0) : new Vector3(0, .14f, 0);
                rayDirection = facingDown ? Vector2.down : Vector2.up;
            }
            DeathRayController Ray = Instantiate(DeathRay, rayStart, Quaternion.identity).gameObject.GetComponent<DeathRayController>();
            Ray.RayDirection = rayDirection;
        }     
        
        CurrentBullet.GetComponent<Animator>().Play("break");
    }

    /// <summary>
    /// Adds deltaTime once per frame that is not spent frozen, so paused time does not count.
    /// Example: a delay of 0 still waits one frame.
    /// </summary>
    private IEnumerator InterruptibleWaitForSeconds(float delay) {
        float t = 0f;
        while (t <= delay) {
            t = t + Time.deltaTime;
            while (Frozen) {
               yield return null;
            }
            yield return null;
        }
    }

    private void Shoot(float delay = 0) {
        StartCoroutine(CoShoot(delay));      
    }

    /// <summary>
    /// ShotWaiting stays true while a positive delay runs, so a pause in that time does not restore
    /// a velocity.
    /// </summary>
    private IEnumerator CoShoot(float delay) {
        ShotWaiting = delay > 0 ? true : false;
        yield return StartCoroutine(InterruptibleWaitForSeconds(delay));

        // The trap's shooting flag is cleared once the delay ends.
        if (ParentTrap != null) {
            ParentTrap.GetComponent<Bullet_Trap>().shooting = false;
        }

        // Floppy
        if (CurrentBullet.Floppy) {
            BulletRigidbody.freezeRotation = false;
            BulletRigidbody.gravityScale = 0.5f;
            if (!isGround) {
                // Wall traps spin 170 when Speed is 35 or less and 130 otherwise, with the sign
                // opposite to facingRight; floor traps spin 100.
                BulletRigidbody.angularVelocity = (CurrentBullet.Speed <= 35 ? 170 : 130) * (facingRight ? -1 : 1);
            } else if (isGround && !facingDown) {
                float AngularVelocityMultiplier = Random.Range(0, 2) == 1 ? -1 : 1;
                switch (floppyDirection) {
                    case "r":
                        AngularVelocityMultiplier = -1;
                        break;
                    case "l":
                        AngularVelocityMultiplier = 1;
                        break;
                }
                BulletRigidbody.angularVelocity = 100 * AngularVelocityMultiplier;
            }
        }


        MovingAnimation();
        // Only non-breaking bullets get a random extra speed between 0 and 2.
        float speed_random = 0;
        if (!CurrentBullet.Breaks) {
            speed_random = Random.Range(0f, 2f);
        }

        // The death ray receives no force; LoadDeathRay does its work instead.
        if (BulletType == BulletTypes.DeathRay) {
            LoadDeathRay();
            yield break;

        } else if (!isGround) {
            // Example: a gravity-affected wall shot with a Speed of 36 gets x = ±(36 + random) and
            // y = 36 / 1.8 = 20, so it rises before gravity pulls it down.
            float CorrectedSpeed = 0;
            if (CurrentBullet.GravityAffected) {
                CorrectedSpeed = CurrentBullet.Speed / 1.8f;
            }
            // Esplosione del proiettile verso i lati
            QueueAddForce(new Vector2((CurrentBullet.Speed + speed_random) * (facingRight ? 1 : -1), CorrectedSpeed));

        } else {

            // Esplosione del proiettile verso il pavimento o il soffito
            QueueAddForce(new Vector2(0, (CurrentBullet.Speed + speed_random) * (facingDown ? -1 : 1)));
        }
        ShotWaiting = false;
    }

    private void QueueAddForce(Vector2 queued_speed) {
        StartCoroutine(CoQueueAddForce(queued_speed));
    }

    /// <summary>
    /// Waits while time is frozen, polling every 0.1 s, then applies the force and plays the shot
    /// sound together.
    /// </summary>
    private IEnumerator CoQueueAddForce(Vector2 queued_speed) {
        while (MainSetup.FrozenTime) {
            yield return new WaitForSeconds(0.1f);
        }
        BulletRigidbody.AddForce(queued_speed);
        LevelManager.PlaySoundAt(CurrentBullet.shot_sound, transform.position, shot_sound_pitch);
    }
}
