/*
 * A ghostly block waits out a spawn pause, then backs off a little from its start point and dashes
 * sideways until it passes the mirror of its start x, where it breaks apart. CurrentAction drives
 * FixedUpdate: RunUp eases toward a point 0.1 units behind the start, Blast moves a fixed step per
 * physics tick, and Vanish sets Break, removes the after-images, hides the block, spawns gibs and
 * destroys the object 0.1 seconds later. Two repeating invokes draw after-image copies of the
 * block's sprite. Trigger contacts can kill or de-hat the player, hit a ninghio or end the block,
 * and FrozenTime pauses the animation, the movement and the hit checks.
 */
using System.Collections;
using UnityEngine;

public class SpookyMascarinoController : MonoBehaviour
{
    public Transform Ghost_Effect;
    public SpriteRenderer BlockRenderer;

    private enum Action
    {
        Idle,
        RunUp,
        Blast,
        Break
    }

    /// <summary>
    /// Starts as Idle, the enum's first value. Only Vanish sets Break and nothing leaves it, so it
    /// stops the movement switch and keeps Update and ninghio hits from starting Vanish again.
    /// </summary>
    private Action CurrentAction;

    private Vector3 RunUpPosition = Vector3.zero;
    private Vector3 StartPosition = Vector3.zero;

    private float smooth_time = 0.05f;
    private Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Counts FixedUpdate ticks since the last spark burst; it keeps growing while Idle.
    /// </summary>
    private int spark_counter;

    private bool facingRight;

    public AudioClip hit_sound;
    public AudioClip stomp_sound;

    /// <summary>
    /// Units moved per FixedUpdate tick during Blast, not scaled by time.
    /// </summary>
    private float blast_speed = 0.15f;

    /// <summary>
    /// True from Awake until EndSpawn runs; while set, no after-images are drawn and resting
    /// contact uses the spawn kill-distance test.
    /// </summary>
    private bool IsSpawning;

    private void Awake()
    {
        IsSpawning = true;
    }

    private IEnumerator Start()
    {
        anim = GetComponent<Animator>();

        CurrentAction = Action.Idle;
        // A block starting left of x = 0 dashes right. Example: a start x of -1.2 gives
        // facingRight true, a RunUp target of -1.3 and a blast that ends once x passes 1.2.
        facingRight = transform.position.x < 0 ? true : false;
        StartPosition = transform.position;

        InvokeRepeating("Ghost_Aura", 0.01f, 0.07f);
        InvokeRepeating("Ghost_Aura_Glow", 0.01f, 0.04f);

        // The wind-up point sits 0.1 units opposite the dash direction.
        RunUpPosition = new Vector3(transform.position.x + (facingRight == true ? -0.1f : 0.1f),
            transform.position.y, transform.position.z);

        // The shake starts at 0.02 and loses 0.00055 every 0.01 s, so it lasts about 37 steps
        // before RunUp begins.
        yield return new WaitForSeconds(0.5f);
        Shake(0.02f, 0.00055f);
        LevelManager.PlaySoundAt(stomp_sound, transform.position, 1, 0.8f);
        yield return new WaitForSeconds(0.35f);
        CurrentAction = Action.RunUp;
    }

    private void Update()
    {
        // The Break check stops a new Vanish coroutine from starting every frame once the boss is
        // beaten.
        if (MainSetup.BossBeaten
            && CurrentAction != Action.Break)
            StartCoroutine(Vanish());
    }

    private void FixedUpdate()
    {
        if (MainSetup.FrozenTime)
        {
            if (anim.enabled)
                anim.enabled = false;
        }
        else
        {
            if (!anim.enabled)
                anim.enabled = true;
        }

        if (MainSetup.FrozenTime)
            return;


        // Spark bursts come every 3 ticks during Blast and every 7 ticks otherwise: after a reset
        // to 0 the counter reads 1, 2, 3 and the burst fires when it exceeds 2. Because the
        // counter also grows while Idle, the first burst fires on the first tick of RunUp.
        if (spark_counter >
            (CurrentAction == Action.Blast ? 2 : 6) && CurrentAction != Action.Idle)
        {
            EmitSparks(transform.position);
            spark_counter = 0;
        }

        spark_counter++;

        switch (CurrentAction)
        {
            case Action.RunUp:
                transform.position = Vector3.SmoothDamp(transform.position, RunUpPosition, ref velocity,
                    smooth_time);

                // SmoothDamp only approaches its target, so the block snaps once within 0.0001 and
                // then starts the dash with its first Collider2D disabled.
                if (Vector3.Distance(transform.position, RunUpPosition) < 0.0001f)
                {
                    transform.position = RunUpPosition;
                    CurrentAction = Action.Blast;
                    GetComponent<Collider2D>().enabled = false;
                }

                break;

            case Action.Blast:
                transform.position = transform.position +
                                     new Vector3(blast_speed * (facingRight == true ? 1 : -1), 0, 0);

                // The dash ends once x passes the start x mirrored across 0. Vanish sets Break, so
                // this branch does not run again.
                if ((transform.position.x > StartPosition.x * -1 && facingRight) ||
                    (transform.position.x < StartPosition.x * -1 && !facingRight))
                {
                    MainSetup.CameraShake(0.055f, 0.0013f);
                    StartCoroutine(Vanish());
                }

                break;
        }
    }

    /// <summary>
    /// Loads and instantiates the prefab on each call, then starts a small burst of 3 particles
    /// within 0.07 units.
    /// </summary>
    private void EmitSparks(Vector3 effect_pos)
    {
        var emitter = ((GameObject) Instantiate(Resources.Load("Prefabs/Emitters/Spooky Leftovers", typeof(GameObject)),
            effect_pos,
            Quaternion.identity)).GetComponent<Particles2D>();

        emitter.maxParticles = 3;

        emitter.radius = 0.07f;
        emitter.radius_y = 0.07f;

        emitter.Begin();
    }

    /// <summary>
    /// Break is set first so the movement in FixedUpdate stops at once. The hit sound is skipped
    /// when the break comes from the boss being beaten.
    /// </summary>
    private IEnumerator Vanish()
    {
        CurrentAction = Action.Break;

        foreach (Transform kid in transform)
        {
            if (kid.name.Contains("Ghost_Effect"))
                Destroy(kid.gameObject);
        }

        CancelInvoke("Ghost_Aura");
        CancelInvoke("Ghost_Aura_Glow");


        BlockRenderer.enabled = false;
        if (!MainSetup.BossBeaten)
            LevelManager.PlaySoundAt(hit_sound, transform.position, Random.Range(0.7f, 0.8f), 0.6f);

        var gib_particles = (GameObject) Instantiate(
            Resources.Load("Prefabs/Emitters/SpookyMascarinoGibs", typeof(GameObject)),
            transform.position, Quaternion.identity);
        gib_particles.GetComponent<Particles2D>().Begin();

        yield return new WaitForSeconds(0.1f);

        Destroy(gameObject);
    }

    /// <summary>
    /// Does nothing once the boss is beaten. A magic shield turns the kill into a camera shake, and
    /// the block breaks in either case.
    /// </summary>
    private void KillBraveLord(BraveLordController BraveLord)
    {
        if (MainSetup.BossBeaten)
            return;

        if (!BraveLord.ItemEffects.MagicShield_Enabled)
        {
            BraveLord.HealthBar.SetActive(false);
            BraveLord.SpookyKilled = true;
            BraveLord.Kill(false);
        }
        else
            MainSetup.CameraShake(0.055f, 0.0013f);

        StartCoroutine(Vanish());
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HitEvent(other, false);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        HitEvent(other, true);
    }

    /// <summary>
    /// Runs on both trigger enter and exit, and exit is excluded only from the hat check.
    /// </summary>
    private void HitEvent(Collider2D other, bool trigger_exit)
    {
        if (MainSetup.FrozenTime)
            return;

        if (other.tag == "anti_magic_field")
            StartCoroutine(Vanish());

        var hat_component = other.transform.gameObject.GetComponent<HatInternal>();
        if (hat_component != null && hat_component.Removes && !trigger_exit)
        {
            // The hat collider's grandparent carries the player controller.
            var BraveLord =
                other.transform.parent.transform.parent.gameObject
                    .GetComponent<BraveLordController>();

            // Without either item the hat is lost, with a break sound only when LoseHat reports
            // true. With the shield the block breaks instead, and with ProjectEast alone nothing
            // happens.
            if (!BraveLord.ItemEffects.MagicShield_Enabled && !BraveLord.ItemEffects.ProjectEast_Enabled)
            {
                if (BraveLord.LoseHat())
                    hat_component.BreakSound();
            }
            else if (BraveLord.ItemEffects.MagicShield_Enabled)
                StartCoroutine(Vanish());
        }

        if (other.tag == "ninghio"
            && CurrentAction != Action.Break)
        {
            var ningComp = other.transform.gameObject.GetComponent<NinghioController>();
            ningComp.OnHit();
            StartCoroutine(Vanish());
        }

        if (other.tag == "player_hitbox" || other.tag == "Player")
        {
            if (other.transform.parent != this)
            {
                // Contact kills only during Blast or Break. A player_hitbox carries the controller
                // on its parent, while a Player-tagged collider carries it directly.
                if (CurrentAction == Action.Blast || CurrentAction == Action.Break)
                {
                    var BraveLord = other.tag == "player_hitbox"
                        ? other.transform.parent.gameObject.GetComponent<BraveLordController>()
                        : other.transform.gameObject.GetComponent<BraveLordController>();

                    KillBraveLord(BraveLord);
                }
            }
        }
    }

    /// <summary>
    /// Resting contact counts only when the player gives no horizontal input and the block is Idle.
    /// While spawning, the player dies if a point 0.11 above them lies within 0.065 of the block's
    /// center. Otherwise a grounded player is parented to the block so they ride it, and in every
    /// other case the touching object's parent is cleared.
    /// </summary>
    private void OnCollisionStay2D(Collision2D other)
    {
        if (other.gameObject.tag == "Player" && Input.GetAxis("Horizontal") == 0
                                             && CurrentAction != Action.Blast &&
                                             CurrentAction != Action.Break && CurrentAction != Action.RunUp)
        {
            var bl = other.gameObject.GetComponent<BraveLordController>();

            if (IsSpawning)
            {
                var pos = new Vector3(bl.transform.position.x, bl.transform.position.y + 0.11f,
                    bl.transform.position.z);
                var dist = Vector2.Distance(pos, transform.position);

                if (dist <= 0.065f)
                {
                    KillBraveLord(bl);
                }
            }
            else if (bl.mascarone_grounded)
                other.transform.parent = transform;
        }
        else
        {
            other.transform.parent = null;
        }
    }

    /// <summary>
    /// Leaving contact resets ignore_hitswall and detaches the player.
    /// </summary>
    private void OnCollisionExit2D(Collision2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            other.gameObject.GetComponent<BraveLordController>().ignore_hitswall = false;
            other.transform.parent = null;
        }
    }

    private void EndSpawn()
    {
        IsSpawning = false;
    }

    /// <summary>
    /// Runs every 0.07 s. The copy is spawned at the origin and then parented, so its local offset,
    /// with x and y jittered within ±0.015, is set after parenting. Its z is 0.01 when the block
    /// has no rotation and -0.01 otherwise.
    /// </summary>
    private void Ghost_Aura()
    {
        if (!BlockRenderer.enabled
            || MainSetup.FrozenTime || IsSpawning)
            return;

        Transform new_ghost = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
        new_ghost.transform.parent = transform;

        float rand = 0.015f;

        new_ghost.transform.localPosition = new Vector3(Random.Range(-rand, rand), Random.Range(-rand, rand),
            transform.eulerAngles == Vector3.zero ? 0.01f : -0.01f);
        new_ghost.transform.eulerAngles = transform.eulerAngles;

        // The after-image is 1.15 times the block's scale on x and y.
        new_ghost.transform.localScale = new Vector3(new_ghost.transform.localScale.x * transform.localScale.x * 1.15f,
            new_ghost.transform.localScale.y * transform.localScale.y * 1.15f, new_ghost.transform.localScale.z);

        new_ghost.GetComponent<SpriteRenderer>().sprite = BlockRenderer.sprite;
        new_ghost.GetComponent<SpriteRenderer>().sortingOrder = 3;
    }

    /// <summary>
    /// Runs every 0.04 s with a wider ±0.018 jitter. Only x is multiplied by the block's scale,
    /// which mirrors the glow with the facing, and there is no 1.15 enlargement.
    /// </summary>
    private void Ghost_Aura_Glow()
    {
        if (!BlockRenderer.enabled
            || MainSetup.FrozenTime || IsSpawning)
            return;

        Transform new_ghost_glow = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
        new_ghost_glow.transform.parent = transform;

        float rand = 0.018f;
        new_ghost_glow.transform.localPosition = new Vector3(Random.Range(-rand, rand), Random.Range(-rand, rand),
            transform.eulerAngles == Vector3.zero ? 0.01f : -0.01f);
        new_ghost_glow.transform.eulerAngles = transform.eulerAngles;

        new_ghost_glow.transform.localScale = new Vector3(new_ghost_glow.transform.localScale.x * transform.localScale.x,
            new_ghost_glow.transform.localScale.y, new_ghost_glow.transform.localScale.z);

        new_ghost_glow.GetComponent<SpriteRenderer>().sprite = BlockRenderer.sprite;
        new_ghost_glow.GetComponent<SpriteRenderer>().sortingOrder = 3;
    }

    /// <summary>
    /// A shake starts only when none is running, since intensity 0 means idle, so overlapping calls
    /// are ignored. The position is stored first so it can be restored afterwards.
    /// </summary>
    public void Shake(float intensity = 0.012f, float decay = 0.00035f)
    {
        if (shake_intensity == 0)
        {
            original_position = transform.position;
            shake_intensity = intensity;
            shake_decay = decay;
            InvokeRepeating("DoShaking", 0.001f, 0.01f);
        }
    }

    private void DoShaking()
    {
        if (shake_intensity > 0)
        {
            // The offset is limited to x and y, with a radius equal to the current intensity.
            Vector3 newPosition = original_position + Random.insideUnitSphere * shake_intensity;
            transform.position = new Vector3(newPosition.x, newPosition.y, transform.position.z);

            shake_intensity -= shake_decay;
            if (shake_intensity <= 0)
            {
                transform.position = original_position;
                shake_intensity = 0;
                // Only the shake stops; both aura repeats go on.
                CancelInvoke("DoShaking");
            }
        }
    }

    private float shake_decay;
    private float shake_intensity;
    private Vector3 original_position;

    private Animator anim;
}
