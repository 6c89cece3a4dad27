/*
 * Drives a boss that patrols beneath the player on a Rigidbody2D, summoning a weapon, loading it
 * and dropping it from above, over and over. Each physics step, GetTargetPosition classifies the
 * player's position into TargetPosition, and a small state machine over CurrentMoveAction then
 * starts a chase, follows, brakes or rests. The boss fires when it has rested underneath with a
 * weapon loaded. The weapon cycle is a chain: StartSummonWeapon plays an animation, SummonWeapon
 * and the loading coroutines set Loaded, and CoShootWeapon drops the weapon and schedules the next
 * summon. Damage lowers Health, tints the sprites and speeds the boss up; at zero a break
 * coroutine scatters rewards and parts and then requests the room exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BossArcherController : MonoBehaviour {

    /// <summary>
    /// Movement phase: Idle rests, StartFollow accelerates toward the player, Follow tracks beneath
    /// them at a proportional speed, and Stop waits for drag to end horizontal motion.
    /// </summary>
    public MoveAction CurrentMoveAction = MoveAction.Idle;
    /// <summary>
    /// Recomputed every step by GetTargetPosition, and also set directly at the arena edge; Dead
    /// means there is no player to chase.
    /// </summary>
    public TargPos TargetPosition = TargPos.Underneath;
    public GameObject GhostPuff;
    public Transform CurrentWeapon;
    private int Health;
    private int TotalHealth = 10;
    /// <summary>
    /// At or below this health the damage tint and the speed-up begin, so with TotalHealth 10 the
    /// first hit changes neither.
    /// </summary>
    private int CriticalHealth = 8;
    private bool Started = false;
    /// <summary>
    /// Set by OnSummonDone; FixedUpdate waits for it before the first weapon summon.
    /// </summary>
    private bool CanStart = false;
    /// <summary>
    /// Set once the grave appears in Start; Update re-enables the Animator after a freeze only when
    /// this is true.
    /// </summary>
    private bool Summoned = false;
    /// <summary>
    /// True while a weapon is ready to drop; set by the loading coroutines and cleared by shooting,
    /// resting or SetNocked with any value but 1.
    /// </summary>
    private bool Loaded = false;
    private bool Shooting = false;
    private bool Reloading = false;
    private bool Nocked = false;
    /// <summary>
    /// Horizontal world bound; moving outward past ±0.64 makes StartFollow brake.
    /// </summary>
    private float ArenaLimit = 0.64f;
    /// <summary>
    /// Keeps weapon index 0 in first place for the first shuffle only; StartSummonWeapon clears it.
    /// </summary>
    private bool FirstShot = true;
    public int CurrentWeaponIndex = 0;
    /// <summary>
    /// Slot in WeaponIndexes of the weapon last drawn; -1 means nothing has been drawn from the
    /// current shuffle.
    /// </summary>
    public int CurrentRandomIndex = -1;
    public Transform[] Weapons;
    /// <summary>
    /// Indexed by the same weapon index as Weapons; the entry is the loaded pose shown while the
    /// summoned weapon is hidden.
    /// </summary>
    public GameObject[] LoadedWeapons;
    public GameObject Body;
    public GameObject Frame;
    public GameObject[] Gears;
    public Sprite[] BrokenSprites;
    public Transform[] ArcherParts;
    private BraveLordController BraveLord;
    public List<int> WeaponIndexes = new List<int>();
    /// <summary>
    /// Raised above DefaultMaxSpeed as health falls, and reset when the boss heals.
    /// </summary>
    private float MaxSpeed;
    private float CurrentSpeed = 0f;
    private float gear_base_speed = 10.0f;
    /// <summary>
    /// Half-width of the zone counted as underneath the player, and also the offset at which Follow
    /// reaches full speed.
    /// </summary>
    private float Underneath_Range = 0.15f;
    private float DefaultMaxSpeed = 0.15f;
    /// <summary>
    /// Rate of the acceleration lerp, 5 per second, so StartFollow reaches MaxSpeed after about 0.2
    /// seconds.
    /// </summary>
    private float accel_duration = 5f;
    private float accel_timer = 0f;
    /// <summary>
    /// Grows by 0.1 per physics step while the boss sits still underneath; past 1.5 it shoots if
    /// loaded, and past 3.0 it drops back to Idle.
    /// </summary>
    private float IdleTime = 0f;
    public AudioClip shot_sound;
    public AudioClip self_summon_sound;
    public AudioClip summon_sound;
    public AudioClip bow_sound;
    public AudioClip damage_sound;
    public AudioClip break_sound_01;
    public AudioClip break_sound_02;
    private Vector3 OriginalPosition;
    private float ShakeDecay;
    /// <summary>
    /// Zero means no shake is running; Shake starts a new one only then.
    /// </summary>
    private float ShakeIntensity;
    private bool Destroyed;
    public Transform Reward;
    
    private Animator Anim;

    // Use this for initialization
    void Awake () {
        // Resets every flag and reshuffles with FirstShot still true, so the first weapon drawn is
        // index 0.
        Loaded = false;
        Started = false;
        CanStart = false;
        Summoned = false;
        Shooting = false;
        Reloading = false;
        FirstShot = true;
        Nocked = false;
        Destroyed = false;
        Health = TotalHealth;
        MaxSpeed = DefaultMaxSpeed;
        CurrentRandomIndex = -1;
        WeaponIndexes = NewWeaponsShuffledArray();
    }

    // Use this for initialization
    IEnumerator Start () {
        // Every part is hidden and the Animator stopped until the grave shows; with no LordGrave
        // object the parts stay hidden and Summoned stays false, so Update never enables the
        // Animator.
        Body.GetComponent<SpriteRenderer>().enabled = false;
        Frame.GetComponent<SpriteRenderer>().enabled = false;
        Gears[0].GetComponent<SpriteRenderer>().enabled = false;
        Gears[1].GetComponent<SpriteRenderer>().enabled = false;
        Anim = GetComponent<Animator>();
        Anim.enabled = false;

        MainSetup.ShowPauseText = false;
        GameObject LordGraveGO = GameObject.FindWithTag("LordGrave");
        if (LordGraveGO != null) {
            // Spawns the grave only when the level manager is not yet initialized, then polls
            // every 1.5 seconds until its sprite is visible.
            if (!LevelManager.Initialized) {
                LordGraveGO.GetComponent<LordGraveController>().Spawn();
            }
            while (!LordGraveGO.GetComponent<SpriteRenderer>().enabled) {
                yield return new WaitForSeconds(1.5f);
            }
            Body.GetComponent<SpriteRenderer>().enabled = true;
            Frame.GetComponent<SpriteRenderer>().enabled = true;
            Gears[0].GetComponent<SpriteRenderer>().enabled = true;
            Gears[1].GetComponent<SpriteRenderer>().enabled = true;
            Summoned = true;
            Anim.enabled = true;
            LordGraveGO.GetComponent<LordGraveController>().ArcherCastAnimation();
        } 
        // Plays whether or not a grave was found; the second sound waits 2.2 seconds plus any
        // frozen time.
        LevelManager.PlaySoundAt(self_summon_sound, transform.position, 1.0f, 0.7f);
        yield return new WaitForSeconds(2.2f);
        while (MainSetup.FrozenTime) {
            yield return new WaitForSeconds(0.05f);
        }
        LevelManager.PlaySoundAt(summon_sound, transform.position);
    }

    /// <summary>
    /// Allows the first weapon summon, which FixedUpdate starts once, and only while PauseTraps is
    /// off.
    /// </summary>
    void OnSummonDone() {
        CanStart = true;
    }

    /// <summary>
    /// Order matters here: TargetPosition is refreshed before the state transitions read it, and
    /// the transitions run before the movement switch, so a new state acts in the same step.
    /// </summary>
    void FixedUpdate () {
        // While frozen, the hum is muted, horizontal motion is stopped, and the rest of the step
        // is skipped.
        if (MainSetup.FrozenTime) {
            GetComponent<AudioSource>().volume = 0.0f;
            GetComponent<Rigidbody2D>().velocity = new Vector2(0f, GetComponent<Rigidbody2D>().velocity.y);
            return;
        }

        if (Anim.GetCurrentAnimatorStateInfo(0).IsName("summon")) {
            return;
        }

        if (Health <= CriticalHealth) {
            // Speed grows linearly below CriticalHealth: with 8 as critical, Health 4 gives
            // 4×0.25/8+0.15 = 0.275, and Health 0 gives 0.4.
            MaxSpeed = (((float)CriticalHealth - (float)Health) * 0.25f / (float)CriticalHealth) + DefaultMaxSpeed;
        }

        GetTargetPosition();

        // Hum volume tracks horizontal speed: 0.8 at MaxSpeed, 0 at rest.
        GetComponent<AudioSource>().volume = Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x) * 0.8f / MaxSpeed;

        // Started makes this run once; every later summon is chained from CoShootWeapon.
        if (CanStart && !Started && !MainSetup.PauseTraps) {
            Started = true;
            MainSetup.ShowPauseText = true;
            StartSummonWeapon();
        }

        if (CurrentMoveAction != MoveAction.Idle) {
            // Counted per physics step rather than in seconds: about 16 still steps pass 1.5, and
            // about 31 pass 3.0.
            if (Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x) <= 0.03f && TargetPosition == TargPos.Underneath) {
                IdleTime += 0.1f;
            }
        }
        if (IdleTime > 3.0f) {
            IdleTime = 0f;
            CurrentMoveAction = MoveAction.Idle;
            GetComponent<Rigidbody2D>().velocity = new Vector2(0f, GetComponent<Rigidbody2D>().velocity.y);
        }
        // Later steps call this again, but the Shooting flag and the cleared Loaded flag stop a
        // second shot.
        if (IdleTime > 1.5 && Loaded) {
            ShootWeapon();
        }

        // With no player, the boss brakes with drag 3 and puts away a weapon caught mid-load.
        if (TargetPosition == TargPos.Dead) {
            if (Anim.GetCurrentAnimatorStateInfo(0).IsName("load_weapon")
                && Loaded) {
                RestLoadedWeapon();
            }
            IdleTime = 0f;
            GetComponent<Rigidbody2D>().drag = 3f;
            CurrentMoveAction = MoveAction.Stop;
        } else if (CurrentMoveAction == MoveAction.Idle) {
            accel_timer = 0f;
            CurrentSpeed = 0f;
            if (TargetPosition != TargPos.Underneath) {
                CurrentMoveAction = MoveAction.StartFollow;
            } else if (TargetPosition == TargPos.Underneath && Loaded) {
                ShootWeapon();
            }
        } else if (TargetPosition == TargPos.Underneath) {
            CurrentMoveAction = MoveAction.Follow;
        }

        // Once the player returns after a rest, the weapon is loaded again; this check repeats
        // every step, so CoReEnableLoadedWeapon guards itself with Reloading.
        if (TargetPosition != TargPos.Dead) {
            if (!Loaded) {
                if (Anim.GetCurrentAnimatorStateInfo(0).IsName("rest_weapon")) {
                    ReEnableLoadedWeapon();
                }
            }
        }

        switch (CurrentMoveAction) {
            case MoveAction.StartFollow:
                // Brakes with drag 5 only when past ±0.64 and still moving outward; motion back
                // toward the centre is left alone.
                if (Mathf.Abs(transform.position.x) > ArenaLimit) {
                    if (Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x) > 0f) {
                        bool is_positive = GetComponent<Rigidbody2D>().velocity.x > 0f;
                        if ((!is_positive && transform.position.x < -ArenaLimit)
                            || (is_positive && transform.position.x > ArenaLimit)) {
                            IdleTime = 0f;
                            GetComponent<Rigidbody2D>().drag = 5f;
                            CurrentMoveAction = MoveAction.Stop;
                            TargetPosition = (transform.position.x > ArenaLimit) ? TargPos.Right : TargPos.Left;
                        }
                    }
                }

                // Lerp clamps t at 1, so speed stops rising at MaxSpeed; the sign is negative for
                // Right, since Right means the boss is to the right of the player.
                if (Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x) < MaxSpeed) {
                    CurrentSpeed = Mathf.Lerp(0f, MaxSpeed, accel_timer);
                    accel_timer += Time.deltaTime * accel_duration;
                    GetComponent<Rigidbody2D>().velocity = new Vector2(CurrentSpeed * (TargetPosition == TargPos.Right ? -1f : 1f), GetComponent<Rigidbody2D>().velocity.y);
                }
                break;

            case MoveAction.Stop:
                // Waits for drag to bring horizontal velocity to exactly zero before clearing drag
                // and returning to Idle.
                if (Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x) <= 0) {
                    GetComponent<Rigidbody2D>().drag = 0f;
                    CurrentMoveAction = MoveAction.Idle;
                }
                break;

            case MoveAction.Follow:
                if (BraveLord == null) {
                    return;
                }
                // Speed is proportional to the offset and points toward the player: 0.075 right of
                // the player at MaxSpeed 0.15 gives -0.075, and offsets beyond Underneath_Range
                // clamp to ±MaxSpeed.
                CurrentSpeed = ((transform.position.x - BraveLord.transform.position.x) / Underneath_Range) * MaxSpeed * -1f;

                if (Mathf.Abs(CurrentSpeed) > MaxSpeed) {
                    GetComponent<Rigidbody2D>().velocity = new Vector2((CurrentSpeed > 0 ? MaxSpeed : MaxSpeed * -1f), GetComponent<Rigidbody2D>().velocity.y);
                } else {
                    GetComponent<Rigidbody2D>().velocity = new Vector2(CurrentSpeed, GetComponent<Rigidbody2D>().velocity.y);
                }
                break;
        }

        SpinGears();
    }

    private void GetTargetPosition() {
        BraveLord = null;
        GameObject player = GameObject.FindWithTag("Player");
        if (player != null) {
            BraveLord = player.GetComponent<BraveLordController>();
        }
        // Dead covers a missing or hidden player, a destroyed boss, or the editor open without
        // running; a hurt boss that isn't destroyed heals fully and returns to default speed.
        if ((BraveLord == null)
            || !BraveLord.GetComponent<Renderer>().enabled
            || Destroyed
            || (GUISetup.editor_enabled && !GUISetup.run_editor)
        ) {
            if (Health < TotalHealth && !Destroyed) {
                MaxSpeed = DefaultMaxSpeed;
                RestoreHealth();
            }
            TargetPosition = TargPos.Dead;
            return;
        }

        float diff = transform.position.x - BraveLord.transform.position.x;

        // From Idle the boss starts moving once the player is more than 0.05 away, but while
        // moving it counts as underneath anywhere within 0.15.
        float temp_range = CurrentMoveAction == MoveAction.Idle ? (Underneath_Range / 3.0f) : Underneath_Range;
        if (Mathf.Abs(diff) > temp_range) {
            TargetPosition = (diff > 0) ? TargPos.Right : TargPos.Left;
        } else {
            TargetPosition = TargPos.Underneath;
        }
    }

    /// <summary>
    /// Builds 0..Weapons.Length-1 and swaps from the end; integer Random.Range excludes its upper
    /// bound, so each slot swaps with a strictly lower one. With FirstShot and 4 weapons, i=3 swaps
    /// with 1 or 2, i=2 swaps with 1, and 0 stays first.
    /// </summary>
    private List<int> NewWeaponsShuffledArray() {
        List<int> arr = new List<int>();
        for (int j = 0; j < Weapons.Length; j++) {
            arr.Add(j);
        }

        int i = arr.Count - 1;
        while (i > (FirstShot ? 1 : 0)) {
            int rnd = Random.Range((FirstShot ? 1 : 0), i);
            int temp = arr[i];
            arr[i] = arr[rnd];
            arr[rnd] = temp;
            i--;
        }
        return arr;
    }

    /// <summary>
    /// Draws the next weapon; after the last slot is drawn the list is rebuilt at once, so with 4
    /// weapons slots 0 to 3 are used and the next call starts again at 0.
    /// </summary>
    private void StartSummonWeapon() {
        if (Destroyed) {
            return;
        }
        CurrentRandomIndex++;
        CurrentWeaponIndex = WeaponIndexes[CurrentRandomIndex];
        FirstShot = false;
        if (CurrentRandomIndex == (Weapons.Length - 1)) {
            CurrentRandomIndex = -1;
            WeaponIndexes = NewWeaponsShuffledArray();
        }
        Anim.Play("summon_weapon");
    }

    /// <summary>
    /// Creates the drawn weapon as a child at a fixed offset below the boss; CoShootWeapon later
    /// unparents it to drop it.
    /// </summary>
    private void SummonWeapon() {
        CurrentWeapon = Instantiate(Weapons[CurrentWeaponIndex], Vector3.zero, Quaternion.identity);
        CurrentWeapon.parent = transform;
        CurrentWeapon.localPosition = new Vector3(-0.02f, -0.155f, 0f);
        LevelManager.PlaySoundAt(summon_sound, transform.position, Random.Range(0.7f, 0.9f));
    }

    private void EnableLoadedWeapon() {
        StartCoroutine(CoEnableLoadedWeapon());
    }

    /// <summary>
    /// Swaps the summoned weapon for its loaded pose and waits while there is no player; Loaded
    /// becomes true 0.8 seconds after the load animation starts, and a boss destroyed meanwhile
    /// drops the weapon limply.
    /// </summary>
    private IEnumerator CoEnableLoadedWeapon() {
        CurrentWeapon.GetComponent<Renderer>().enabled = false;
        LoadedWeapons[CurrentWeaponIndex].SetActive(true);

        while (TargetPosition == TargPos.Dead) {
            yield return new WaitForSeconds(0.5f);
        }
        yield return new WaitForSeconds(0.8f);
        LevelManager.PlaySoundAt(bow_sound, transform.position);
        Anim.Play("load_weapon");
        yield return new WaitForSeconds(0.8f);
        Loaded = true;
        if (Destroyed) {
            ShootWeapon(true);
        }
    }

    private void ReEnableLoadedWeapon() {
        StartCoroutine(CoReEnableLoadedWeapon());
    }

    private IEnumerator CoReEnableLoadedWeapon() {
        if (Reloading) {
            yield break;
        }
        Reloading = true;
        yield return new WaitForSeconds(Random.Range(0.3f, 0.6f));
        LevelManager.PlaySoundAt(bow_sound, transform.position);
        Anim.Play("load_weapon");
        yield return new WaitForSeconds(0.8f);
        Loaded = true;
        Reloading = false;
        if (Destroyed) {
            ShootWeapon(true);
        }
    }

    private void RestLoadedWeapon() {
        StartCoroutine(CoRestLoadedWeapon());
    }

    private IEnumerator CoRestLoadedWeapon() {
        // Cleared at once, so no shot can start during the random delay before the rest animation.
        Loaded = false;
        yield return new WaitForSeconds(Random.Range(0.3f, 0.6f));
        Anim.Play("rest_weapon");
    }

    /// <summary>
    /// A value of 1 marks the weapon nocked; any other value also clears Loaded.
    /// </summary>
    private void SetNocked(int nocked) { 
        Nocked = (nocked == 1) ? true : false;
        if (!Nocked) {
            Loaded = false;
        }
    }

    private void ShootWeapon() {
        ShootWeapon(false);
    }

    /// <summary>
    /// A sloppy shot lets the weapon fall limply through Floppy instead of being thrown down.
    /// </summary>
    private void ShootWeapon(bool sloppy_shot) {
        StartCoroutine(CoShootWeapon(sloppy_shot));
    }

    private IEnumerator CoShootWeapon(bool sloppy_shot) {
        // Shooting prevents overlapping shots; a magic shield on the player or an unnocked weapon
        // cancels the shot after 1.5 seconds and leaves Loaded set, so FixedUpdate tries again.
        if (Shooting) {
            yield break;
        }
        Shooting = true;

        if ((BraveLord != null && BraveLord.ItemEffects.MagicShield_Enabled) || !Nocked) {
            yield return new WaitForSeconds(1.5f);
            Shooting = false;
            yield break;
        }

        Loaded = false;

        if (CurrentWeapon != null) {
            CurrentWeapon.parent = null;
            CurrentWeapon.GetComponent<Renderer>().enabled = true;
            CurrentWeapon.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
            if (!sloppy_shot) {
                // Keeps the horizontal velocity and throws the weapon straight down at 4.5 units
                // per second.
                CurrentWeapon.gameObject.GetComponent<Rigidbody2D>().velocity = new Vector2(CurrentWeapon.gameObject.GetComponent<Rigidbody2D>().velocity.x, -4.5f);
            } else {
                CurrentWeapon.GetComponent<BossArcher_Weapon_Controller>().Floppy();
            }
        }
        LoadedWeapons[CurrentWeaponIndex].SetActive(false);
        Anim.Play("shoot_weapon");
        LevelManager.PlaySoundAt(shot_sound, transform.position, 0.8f);
        Shooting = false;
        // After destruction the cycle ends here; otherwise the next summon follows 2 to 3 seconds
        // later, held longer while any system menu is open.
        if (Destroyed) {
            yield break;
        }

        yield return new WaitForSeconds(Random.Range(2.0f, 3f));

        while (MainSetup.AnySystemMenuOpened) {
            yield return new WaitForSeconds(2.0f);
        }

        StartSummonWeapon();
    }

    /// <summary>
    /// Each gear turns by -velocity.x × 10 degrees per physics step, so at 0.15 units per second it
    /// turns 1.5 degrees per step.
    /// </summary>
    private void SpinGears() {
        if (GetComponent<Rigidbody2D>().velocity.x != 0) {
            float move_speed = GetComponent<Rigidbody2D>().velocity.x * gear_base_speed * -1;
            foreach (GameObject gear in Gears) {
                gear.transform.eulerAngles = new Vector3(gear.transform.eulerAngles.x, gear.transform.eulerAngles.y, gear.transform.eulerAngles.z + move_speed);
            }
        }
    }

    /// <summary>
    /// Spawns one puff at a random offset of up to 0.15 with a random scale of 0.4 to 1.0, plus a
    /// small shake and a sound.
    /// </summary>
    private void CursePuff() {
        Shake(0.01f, 0.0003f);
        LevelManager.PlaySoundAt(break_sound_01, transform.position, Random.Range(1.3f, 1.8f), 0.3f);
        GameObject puff = Instantiate(GhostPuff, new Vector3(transform.position.x + Random.Range(-0.15f, 0.15f), transform.position.y + Random.Range(-0.15f, 0.15f)), Quaternion.identity);
        float rnd_size = Random.Range(0.4f, 1.0f);
        puff.transform.localScale = new Vector3(rnd_size, rnd_size);
    }

    private void StartBreakAnimation() {
        StartCoroutine(CoStartBreakAnimation());
    }

    private IEnumerator CoStartBreakAnimation() {
        SpriteRenderer BodyRenderer = Body.GetComponent<SpriteRenderer>();

        RestoreBodyColor();
        RestoreFrameGearsColor();

        // Waits for the idle state, running the Animator again once time is no longer frozen. A
        // weapon caught mid-summon or mid-rest is dropped limply so it does not hang on the broken
        // body.
        while (!Anim.GetCurrentAnimatorStateInfo(0).IsName("idle")) {
            if (!MainSetup.FrozenTime) Anim.enabled = true;
            if (Anim.GetCurrentAnimatorStateInfo(0).IsName("summon_weapon")
                || Anim.GetCurrentAnimatorStateInfo(0).IsName("rest_weapon")) {
                Anim.Play("idle");
                CurrentWeapon.parent = null;
                CurrentWeapon.GetComponent<Renderer>().enabled = true;
                CurrentWeapon.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
                CurrentWeapon.GetComponent<BossArcher_Weapon_Controller>().Floppy();
                LoadedWeapons[CurrentWeaponIndex].SetActive(false);
            }
            CursePuff();
            yield return new WaitForSeconds(0.4f);
        }
        // Eighteen steps run 0.4 seconds apart, each dropping a coin for 0 or a gem for 1 (10
        // coins, 8 gems); steps 3, 6, 9 and 15 swap in the next broken sprite and throw off a
        // part, and step 3 turns off the Animator so the broken sprites stay.
        int[] reward_collection = new int[] { 
            0,1,0,1,0,0,1,0,1,0,0,1,1,0,0,1,0,1
        };
        for (int i = 0; i < reward_collection.Length; i++) {
            while (MainSetup.FrozenTime) {
                yield return new WaitForSeconds(0.01f);
            }
            CursePuff();
            RandomReward(reward_collection[i]);
            switch (i) {
                case 3:
                    Anim.enabled = false;
                    BodyRenderer.sprite = BrokenSprites[0];
                    Instantiate(ArcherParts[0], new Vector3(transform.position.x, transform.position.y - 0.1f), Quaternion.identity);
                    LevelManager.PlaySoundAt(break_sound_02, transform.position, Random.Range(0.5f, 0.7f));
                    break;
                case 6:
                    BodyRenderer.sprite = BrokenSprites[1];
                    Instantiate(ArcherParts[1], new Vector3(transform.position.x + 0.1f, transform.position.y), Quaternion.identity);
                    LevelManager.PlaySoundAt(break_sound_02, transform.position, Random.Range(0.5f, 0.7f));
                    break;
                case 9:
                    BodyRenderer.sprite = BrokenSprites[2];
                    Instantiate(ArcherParts[2], new Vector3(transform.position.x - 0.1f, transform.position.y), Quaternion.identity);
                    LevelManager.PlaySoundAt(break_sound_02, transform.position, Random.Range(0.5f, 0.7f));
                    break;
                case 15:
                    BodyRenderer.sprite = BrokenSprites[3];
                    Instantiate(ArcherParts[3], new Vector3(transform.position.x, transform.position.y + 0.1f), Quaternion.identity);
                    LevelManager.PlaySoundAt(break_sound_02, transform.position, 0.5f);
                    break;
            }
            yield return new WaitForSeconds(0.4f);
        }

        while (MainSetup.FrozenTime) {
            yield return new WaitForSeconds(0.01f);
        }

        // Requests the room exit only after the last step, once time is no longer frozen.
        MainSetup.DoExitRoomDelayed = 1.5f;
    }

    private void RandomReward(int reward_code) {
        // No reward is spawned when the current room's completed ranks already include "B".
        if (LevelManager.CurrentRoomCompletedRanks.Contains("B")) { return; }
        Transform reward = Instantiate(Reward, new Vector3(transform.position.x + Random.Range(-0.05f, 0.05f), transform.position.y + Random.Range(-0.05f, 0.05f)), Quaternion.identity);
        reward.GetComponent<BulletController>().IsBossReward = true;
        reward.GetComponent<BulletController>().BulletType = (reward_code == 0 ? BulletTypes.Coin : BulletTypes.Gem);
    }

    private void RestoreHealth() {
        Health = TotalHealth;
        RestoreBodyColor();
        RestoreFrameGearsColor();
    }

    private void RestoreBodyColor() {
        StartCoroutine(CoRestoreBodyColor());
    }

    /// <summary>
    /// Steps green and blue up by one per wait, from their current level to 165 with red fixed at
    /// 165, so a body tinted to 85 takes 81 steps.
    /// </summary>
    private IEnumerator CoRestoreBodyColor() {
        SpriteRenderer Renderer = Body.GetComponent<SpriteRenderer>();
        int start_color = (int)(Renderer.color.g * 255);
        for (int j = start_color; j <= 165; j++) {
            Renderer.color = new Color32(165, (byte)j, (byte)j, 255);
            yield return new WaitForSeconds(0.001f);
        }
    }

    private void RestoreFrameGearsColor() {
        StartCoroutine(CoRestoreFrameGearsColor());
    }

    /// <summary>
    /// The same fade for the frame and every gear, toward 145.
    /// </summary>
    private IEnumerator CoRestoreFrameGearsColor() {
        SpriteRenderer Renderer = Frame.GetComponent<SpriteRenderer>();
        int start_color = (int)(Renderer.color.g * 255);
        for (int j = start_color; j <= 145; j++) {
            Renderer.color = new Color32(145, (byte)j, (byte)j, 255);
            foreach (GameObject gear in Gears) {
                gear.GetComponent<SpriteRenderer>().color = new Color32(145, (byte)j, (byte)j, 255);
            }
            yield return new WaitForSeconds(0.001f);
        }
    }

    /// <summary>
    /// Returns false with no effect when there is no visible player; otherwise it shakes, plays the
    /// hit sound and returns true, even once destroyed.
    /// </summary>
    public bool Damage() {
        if (BraveLord == null || !BraveLord.GetComponent<Renderer>().enabled) {
            return false;
        }

        Shake(0.01f, 0.0003f);
        LevelManager.PlaySoundAt(damage_sound, transform.position, Random.Range(0.7f, 0.9f));
        if (Destroyed) {
            return true;
        }
        if (Health > 0) {
            Health -= 1;
            if (Health <= CriticalHealth) {
                int start_red = 165;
                int start_color = 145;
                int end_color = 85;

                // Channels scale linearly from the normal tint at CriticalHealth down to 85 at
                // zero: Health 7 gives body 7×80/8+85 = 155 and frame 7×60/8+85 = 137 under
                // integer division.
                int body_color = Health * (start_red - end_color) / CriticalHealth + end_color;
                int new_color = Health * (start_color - end_color) / CriticalHealth + end_color;
                Body.GetComponent<SpriteRenderer>().color = new Color32(165, (byte)body_color, (byte)body_color, 255);
                Frame.GetComponent<SpriteRenderer>().color = new Color32(145, (byte)new_color, (byte)new_color, 255);
                foreach (GameObject gear in Gears) {
                    gear.GetComponent<SpriteRenderer>().color = new Color32(145, (byte)new_color, (byte)new_color, 255);
                }
            }
        }
        // Runs once, since Destroyed makes later hits return earlier; GotKey is read before
        // SaveRank, and a loaded weapon is dropped limply before the break sequence starts.
        if (Health <= 0) {
            MainSetup.GotKey = LevelManager.CurrentRoomCompletedRanks.Contains("B");
            MainSetup.Explosion = true;
            MainSetup.BossBeaten = true;
            LevelManager.SaveRank();
            SteamAchievements.UnlockSteamAchievement("ACH_BONE_OF_SWORD", 0.85f);
            Destroyed = true;
            TrapController.IsOn = false;
            if (Loaded) {
                ShootWeapon(true);
            }
            StartBreakAnimation();
        }

        return true;
    }

    /// <summary>
    /// Records the rest position so DoShaking can restore it when the shake ends.
    /// </summary>
    private void Shake(float intensity, float decay) {
        if (ShakeIntensity == 0) {
            OriginalPosition = Body.transform.localPosition;
            ShakeIntensity = intensity;
            ShakeDecay = decay;
            InvokeRepeating("DoShaking", 0.001f, 0.01f);
        }
    }

    /// <summary>
    /// With intensity 0.01 and decay 0.0003, the body jitters for about 34 calls and then snaps
    /// back; CancelInvoke stops the repeating call.
    /// </summary>
    private void DoShaking() {
        if (ShakeIntensity > 0) {
            Body.transform.localPosition = OriginalPosition + Random.insideUnitSphere * ShakeIntensity;
            ShakeIntensity -= ShakeDecay;

            if (ShakeIntensity <= 0) {
                Body.transform.localPosition = OriginalPosition;
                ShakeIntensity = 0f;
                CancelInvoke();
            }
        }
    }

    void Update() {
        // The Animator pauses while time is frozen. It does not restart here after destruction,
        // because the broken sprites replace animation; the break restarts it to reach idle.
        if (MainSetup.FrozenTime && Anim.enabled) {
            Anim.enabled = false;
        } else if (!MainSetup.FrozenTime && !Anim.enabled && !Destroyed && Summoned) {
            Anim.enabled = true;
        }
    }
}
