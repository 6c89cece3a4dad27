/*
 * Runs a boss built from a siren sprite and four egg objects. A coroutine steps the siren's sprite
 * frames, waiting anim_speed seconds between steps, through idle, egg-laying, dying and dead
 * states, and bobs the body and eggs through a small up-and-down cycle tied to the frame number.
 * Damage counts health down and lowers the body's green and blue channels; at zero it sets
 * room-wide flags, disables the colliders and, 0.8 s later, sets Dying, which the animator picks
 * up to play the death frames, release bubbles, drop rewards and pop the eggs. Shake jitters all
 * five objects on a repeating invoke, and the animator skips its steps while a shake runs unless
 * the boss is dying.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Siren and Egg01 to Egg04 must be assigned, since Start, Shake and the bobbing code dereference
/// them without checks.
/// </summary>
public class BossSirenController : MonoBehaviour {

    public GameObject Siren;

    public Sprite[] IdleFrames;
    public Sprite[] PopOutEggFrames;
    public Sprite[] DieFrames;

    public GameObject Egg01;
    public GameObject Egg02;
    public GameObject Egg03;
    public GameObject Egg04;
    public Transform EggPrefab;
    
    public GameObject GibsEmitter;
    public Transform Reward;
    public GameObject BubblesEmitter;

    /// <summary>
    /// Health starts at TotalHealth (Awake resets it) and drops by one per Damage call; once it is
    /// at or below CriticalHealth the body tint starts to change.
    /// </summary>
    int Health = 10;
    private int TotalHealth = 10;
    private int CriticalHealth = 8;
    /// <summary>
    /// Set by DeathDelay; the animator starts the death sequence only once this is true and the
    /// current frame is 1.
    /// </summary>
    public bool Dying = false;

    private enum Action {
        Idle,
        PopOutEgg,
        Die,
        Dead,
    }

    /// <summary>
    /// Chooses which sprite array the animator reads and how SpeedToFrame maps the bob cycle;
    /// current_frame indexes that array, so a state change must leave current_frame within the new
    /// array's range.
    /// </summary>
    private Action CurrentAction;
    /// <summary>
    /// Seconds between animator steps; base_speed keeps the starting value so the halved speed used
    /// while laying an egg can be restored.
    /// </summary>
    float anim_speed = 0.2f;
    float base_speed;
    int current_frame = 0;
    SpriteRenderer SirenRenderer;
    Color32 base_color;

    void Awake () {
        Health = TotalHealth;
    }
    
    bool BossAnimatorEnabled = false;

    float shake_decay;
    float shake_intensity;
    Vector3 shake_original_position_siren;
    Vector3 shake_original_position_egg1;
    Vector3 shake_original_position_egg2;
    Vector3 shake_original_position_egg3;
    Vector3 shake_original_position_egg4;
    
    /// <summary>
    /// Starts a jitter only when none is running, so repeated calls neither stack the invoke nor
    /// record already-offset positions as rest positions. With the defaults, intensity falls by
    /// 0.00045 every 0.01 s, so 0.015 drops to zero or below on the 34th tick, about a third of a
    /// second.
    /// </summary>
    public void Shake(float intensity = 0.015f, float decay = 0.00045f) {
        if (shake_intensity == 0) {
            shake_original_position_siren = Siren.transform.localPosition;
            shake_original_position_egg1 = Egg01.transform.localPosition;
            shake_original_position_egg2 = Egg02.transform.localPosition;
            shake_original_position_egg3 = Egg03.transform.localPosition;
            shake_original_position_egg4 = Egg04.transform.localPosition;
            shake_intensity = intensity;
            shake_decay = decay;
            InvokeRepeating("DoShaking", 0.001f, 0.01f);
        }
    }
    
    /// <summary>
    /// Each tick offsets the objects from their recorded rest positions, not their current ones, so
    /// offsets never accumulate and z is kept. While time is frozen the tick does nothing, so the
    /// shake pauses instead of decaying.
    /// </summary>
    void DoShaking() {
        if (shake_intensity > 0 && !MainSetup.FrozenTime) {
            Vector3 rand = UnityEngine.Random.insideUnitSphere;
            Vector3 moveVector = rand * shake_intensity;
            // Eggs 1 to 3 move by two thirds of the siren's offset, in the same direction; egg 4
            // uses the full offset.
            Vector3 moveVectorAlt = rand * shake_intensity / 1.5f;

            Siren.transform.localPosition = new Vector3(
                shake_original_position_siren.x + moveVector.x,
                shake_original_position_siren.y + moveVector.y,
                shake_original_position_siren.z
            );

            Egg01.transform.localPosition = new Vector3(
                shake_original_position_egg1.x + moveVectorAlt.x,
                shake_original_position_egg1.y + moveVectorAlt.y,
                shake_original_position_egg1.z
            );
            
            Egg02.transform.localPosition = new Vector3(
                shake_original_position_egg2.x + moveVectorAlt.x,
                shake_original_position_egg2.y + moveVectorAlt.y,
                shake_original_position_egg2.z
            );

            Egg03.transform.localPosition = new Vector3(
                shake_original_position_egg3.x + moveVectorAlt.x,
                shake_original_position_egg3.y + moveVectorAlt.y,
                shake_original_position_egg3.z
            );
            
            Egg04.transform.localPosition = new Vector3(
                shake_original_position_egg4.x + moveVector.x,
                shake_original_position_egg4.y + moveVector.y,
                shake_original_position_egg4.z
            );

            shake_intensity -= shake_decay;

            // Snapping back and zeroing intensity lets the next Shake record fresh rest positions
            // and lets the animator resume its steps.
            if (shake_intensity <= 0) {
                Siren.transform.localPosition = shake_original_position_siren;
                Egg01.transform.localPosition = shake_original_position_egg1;
                Egg02.transform.localPosition = shake_original_position_egg2;
                Egg03.transform.localPosition = shake_original_position_egg3;
                Egg04.transform.localPosition = shake_original_position_egg4;
                shake_intensity = 0;
                CancelInvoke("DoShaking");
            }
        }
    }

    void Start () {
        SirenRenderer = Siren.GetComponent<SpriteRenderer>();
        // Captured here, before any state change can halve anim_speed.
        base_speed = anim_speed;
        // base_color is the full-health tint that Damage scales from and RestoreBodyColor fades
        // back to.
        base_color = SirenRenderer.color;
        CurrentAction = Action.Idle;
        StartCoroutine(BossAnimator());
    }

    /// <summary>
    /// Loops until BossAnimatorEnabled is cleared; the wait at the end runs on every pass, so
    /// skipped steps are still paced at anim_speed.
    /// </summary>
    IEnumerator BossAnimator() {
        BossAnimatorEnabled = true;
        while(BossAnimatorEnabled) {
            if (shake_intensity == 0 || Dying) {
                if (!MainSetup.FrozenTime) {
                    
                    // Fires once: Die starts at frame 1 and only counts upward until it jumps to
                    // Dead, and Dead is excluded. It also overrides PopOutEgg at frame 1, before
                    // the egg spawn on frame 8, and the death animation starts at DieFrames[1].
                    if (current_frame == 1 && Dying && CurrentAction != Action.Dead) {
                        anim_speed = base_speed;
                        CurrentAction = Action.Die;
                        
                        bubbles = Instantiate(BubblesEmitter, new Vector3(transform.position.x, transform.position.y + 0.155f), Quaternion.identity);
                        bubbles.GetComponent<Particles2D>().Begin();
                        
                        LevelManager.PlaySoundAt(fizz_sound, transform.position, 1f, 0.6f);

                        // Drops a reward every 0.2 s after a 0.1 s delay; RandomRewards cancels
                        // itself once reward_collection is used up.
                        InvokeRepeating("RandomRewards", 0.1f, 0.2f);
                    }

                    switch (CurrentAction) {
                        case Action.Idle:
                            SetEggsBedPositions();
                            SirenRenderer.sprite = IdleFrames[current_frame];
                            // Wraps to 0 after the last idle frame.
                            current_frame = current_frame == IdleFrames.Length-1 ? 0 : current_frame + 1;

                            if (GUISetup.run_editor || !GUISetup.editor_enabled) {
                                // Checked once per idle loop, right after frame 0 is shown, and
                                // then only half the time, with fewer than three piranhas, no fish
                                // egg present, no dialogue running and the opening dialogue read.
                                if (
                                    !MainSetup.BossBeaten && 
                                    current_frame == 1 && 
                                    UnityEngine.Random.Range(0, 2) == 1 && 
                                    GameObject.FindGameObjectsWithTag("piranha").Length < 3 &&
                                    GameObject.FindGameObjectsWithTag("fish_egg").Length == 0 &&
                                    !DialogueController.Running &&
                                    (
                                        (!DialogueController.Skip_OP && DialogueController.OP_JustRead) ||
                                        (DialogueController.Skip_OP && DialogueController.OP_Read)
                                    )
                                ) {
                                    CurrentAction = Action.PopOutEgg;
                                    // PopOutEgg continues from current_frame 1, so its first shown
                                    // frame is index 1; the halved wait plays it twice as fast as
                                    // idle.
                                    anim_speed = base_speed/2;
                                }
                            }
                            break;
                        
                        case Action.PopOutEgg:
                            SetEggsBedPositions();
                            SirenRenderer.sprite = PopOutEggFrames[current_frame];
                            
                            // The egg spawns at a fixed world position when PopOutEggFrames[8] is
                            // shown.
                            if (current_frame == 8) {
                                Instantiate(EggPrefab, new Vector3(0.485f, -0.235f, 0), Quaternion.identity);
                            }

                            // Returns to idle from frame 0 at the normal speed.
                            if (current_frame == PopOutEggFrames.Length-1) {
                                current_frame = 0;
                                CurrentAction = Action.Idle;
                                anim_speed = base_speed;
                            } else {
                                current_frame += 1;
                            }
                            break;

                        case Action.Die:
                            anim_speed = base_speed;
                            SetEggsBedPositions();
                            SirenRenderer.sprite = DieFrames[current_frame];

                            // For the last five death frames the bubble emitter's radius is set to
                            // 0.11.
                            if (current_frame >= DieFrames.Length - 5 && bubbles != null) {
                                bubbles.GetComponent<Particles2D>().radius = 0.11f;
                            }

                            // On the final death frame the siren sprite is hidden, the eggs start
                            // popping, the bubbles are removed and the room exit delay is set to
                            // 1.5.
                            if (current_frame == DieFrames.Length-1) {
                                current_frame = 0;
                                CurrentAction = Action.Dead;
                                SirenRenderer.enabled = false;
                                StartCoroutine(BreakEggs());
                                Destroy(bubbles);
                                MainSetup.DoExitRoomDelayed = 1.5f;
                            } else {
                                if (bubbles != null) {
                                    // Bubbles sink 0.015 units per death frame.
                                    bubbles.transform.position += new Vector3(0, -0.015f);
                                }
                                current_frame += 1;
                            }
                            break;

                        case Action.Dead:
                            anim_speed = base_speed;
                            SetEggsBedPositions();
                            // Dead shows no sprite; current_frame only cycles 0 to 5 so the bob
                            // cycle keeps running.
                            current_frame = current_frame == 5 ? 0 : current_frame + 1;
                            break;
                    }
                }
            }
            yield return new WaitForSeconds(anim_speed);
        }
    }

    /// <summary>
    /// used_frame is one-based, so current_frame 0 matches SpeedToFrame(1). Over six steps this
    /// sets fixed heights on step 1, lowers the siren on steps 2 and 3, egg 1 on 2 to 4, eggs 2 and
    /// 3 on 3 and 4, egg 4 on 2 and 3, and raises them on 5 and 6. Moves are uneven (egg 1 drops
    /// three times, rises twice), so the step 1 reset keeps heights from drifting. In idle only
    /// current_frame 0 to 5 match.
    /// </summary>
    void SetEggsBedPositions() {
        int used_frame = current_frame + 1;
        
        if (used_frame == SpeedToFrame(1)) {
            Siren.transform.localPosition = new Vector3(
                Siren.transform.localPosition.x,
                0,
                Siren.transform.localPosition.z
            );

            Egg01.transform.localPosition = new Vector3(
                Egg01.transform.localPosition.x, 
                -0.095f, 
                Egg01.transform.localPosition.z
            );

            Egg02.transform.localPosition = new Vector3(
                Egg02.transform.localPosition.x, 
                -0.075f,
                Egg02.transform.localPosition.z
            );

            Egg03.transform.localPosition = new Vector3(
                Egg03.transform.localPosition.x, 
                -0.045f,
                Egg03.transform.localPosition.z
            );

            Egg04.transform.localPosition = new Vector3(
                Egg04.transform.localPosition.x, 
                -0.025f,
                Egg04.transform.localPosition.z
            );
        }

        if (used_frame == SpeedToFrame(2) || used_frame == SpeedToFrame(3) || used_frame == SpeedToFrame(4)) {
            Egg01.transform.localPosition += new Vector3(0, -0.01f, 0);

            if (used_frame != SpeedToFrame(4)) {
                Siren.transform.localPosition += new Vector3(0, -0.01f, 0);
            }
        } else if (used_frame == SpeedToFrame(5) || used_frame == SpeedToFrame(6)) {
            Egg01.transform.localPosition += new Vector3(0, 0.01f, 0);
            Egg04.transform.localPosition += new Vector3(0, 0.01f, 0);
            Siren.transform.localPosition += new Vector3(0, 0.01f, 0);
        }

        if (used_frame == SpeedToFrame(3) || used_frame == SpeedToFrame(4)) {
            Egg02.transform.localPosition += new Vector3(0, -0.01f, 0);
            Egg03.transform.localPosition += new Vector3(0, -0.01f, 0);
        } else if (used_frame == SpeedToFrame(6)) {
            Egg02.transform.localPosition += new Vector3(0, 0.01f, 0);
            Egg03.transform.localPosition += new Vector3(0, 0.01f, 0);
        }

        if (used_frame == SpeedToFrame(2) || used_frame == SpeedToFrame(3)) {
            Egg04.transform.localPosition += new Vector3(0, -0.01f, 0);
        }
    }

    /// <summary>
    /// Maps a bob step to the used_frame that triggers it; Idle and Dead use the step directly.
    /// PopOutEgg doubles it and adds the start of the current 12-frame block: at current_frame 13,
    /// used_frame 14 equals SpeedToFrame(1) = 2 + 12, and odd used frames match nothing, spreading
    /// each step over two faster frames. Die repeats the six steps in every six-frame block.
    /// </summary>
    int SpeedToFrame(int frame) {
        if (CurrentAction == Action.PopOutEgg) {
            return frame * 2 + 12 * (int)(current_frame/12f);
        } else if (CurrentAction == Action.Die) {
            return frame + 6 * (int)(current_frame/6f);
        }

        return frame;
    }

    /// <summary>
    /// Pops eggs 1 to 4 in order after waits of 0.1, 0.3, 0.25 and 0.2 s, each leaving a particle
    /// burst at the egg's position before it is deactivated.
    /// </summary>
    IEnumerator BreakEggs() {
        yield return new WaitForSeconds(0.1f);
        
        GameObject egg_gibs_obj = Instantiate(GibsEmitter, Egg01.transform.position, Quaternion.identity);
        Particles2D egg_gibs = egg_gibs_obj.GetComponent<Particles2D>();
        egg_gibs.Begin();
        Egg01.SetActive(false);
        LevelManager.PlaySoundAt(pop_sound, transform.position, 0.9f, 0.9f);

        yield return new WaitForSeconds(0.3f);

        egg_gibs_obj = Instantiate(GibsEmitter, Egg02.transform.position, Quaternion.identity);
        egg_gibs = egg_gibs_obj.GetComponent<Particles2D>();
        egg_gibs.Begin();
        Egg02.SetActive(false);
        LevelManager.PlaySoundAt(pop_sound, transform.position, 1.0f, 0.9f);

        yield return new WaitForSeconds(0.25f);

        egg_gibs_obj = Instantiate(GibsEmitter, Egg03.transform.position, Quaternion.identity);
        egg_gibs = egg_gibs_obj.GetComponent<Particles2D>();
        egg_gibs.Begin();
        Egg03.SetActive(false);
        LevelManager.PlaySoundAt(pop_sound, transform.position, 0.85f, 0.9f);

        yield return new WaitForSeconds(0.2f);
        
        egg_gibs_obj = Instantiate(GibsEmitter, Egg04.transform.position, Quaternion.identity);
        egg_gibs = egg_gibs_obj.GetComponent<Particles2D>();
        egg_gibs.Begin();
        Egg04.SetActive(false);
        LevelManager.PlaySoundAt(pop_sound, transform.position, 0.9f, 0.9f);
    }

    int rewards_dropped = 0;

    /// <summary>
    /// Drop order for RandomRewards: 18 entries, eight gems and ten coins.
    /// </summary>
    int[] reward_collection = {
        0, 1, 0, 1, 0,
        0, 1, 0, 1, 0,
        0, 1, 1, 0, 0,
        1, 0, 1,
    };

    /// <summary>
    /// Runs on a repeating invoke; rewards_dropped indexes reward_collection, so the length check
    /// comes first and stops the invoke before the index would pass the end.
    /// </summary>
    void RandomRewards() {
        if (rewards_dropped == reward_collection.Length) {
            CancelInvoke("RandomRewards");
            return;
        }

        // While the room's completed ranks contain "B", nothing drops and rewards_dropped does not
        // advance.
        if (LevelManager.CurrentRoomCompletedRanks.Contains("B")) {
            return;
        }

        // Each drop shakes the boss, though Shake ignores calls while one is running.
        Shake();

        // Rewards spawn within 0.03 units either side of the boss and up to 0.03 above it.
        Transform a = Instantiate(
            Reward, 
            new Vector3(
                transform.position.x + UnityEngine.Random.Range(-0.03f, 0.03f),
                transform.position.y + UnityEngine.Random.Range(0.0f, 0.03f),
                transform.position.z
            ), 
            Quaternion.identity
        );

        a.GetComponent<BulletController>().IsBossReward = true;
        // An entry of 1 gives a gem and 0 gives a coin.
        a.GetComponent<BulletController>().BulletType = reward_collection[rewards_dropped] == 1 ? BulletTypes.Gem : BulletTypes.Coin;
        rewards_dropped++;
    }

    /// <summary>
    /// Restores full health and colour, kills each "broken_bullet"-tagged object whose name
    /// contains "Piranha" and interrupts the attack of each "piranha"-tagged object.
    /// </summary>
    public void OnBraveLordDead() {
        Health = TotalHealth;
        StartCoroutine(RestoreBodyColor());

        GameObject[] all_pirannhas_broken = GameObject.FindGameObjectsWithTag("broken_bullet");
        foreach (GameObject g in all_pirannhas_broken) {
            if (g.name.Contains("Piranha")) {
                g.GetComponent<Piranha_Controller>().Die();
            }
        }

        GameObject[] all_piranhas = GameObject.FindGameObjectsWithTag("piranha");
        foreach (GameObject a in all_piranhas) {
            Piranha_Controller pc = a.GetComponent<Piranha_Controller>();
            pc.InterruptAttack();
        }
    }

    /// <summary>
    /// Fades from the current colour to base_color in steps of 0.1 with 0.02 s waits, about 0.2 s
    /// in all.
    /// </summary>
    IEnumerator RestoreBodyColor() {
        Color last_color = SirenRenderer.color;
        for (float i = 0.0f; i <= 1.0f; i+=0.1f) {
            SirenRenderer.color = Color.Lerp(last_color, base_color, i);
            yield return new WaitForSeconds(0.02f);
        }
    }
    
	/// <summary>
	/// Each call shakes and moans, even once health is zero.
	/// </summary>
	public void Damage() {
        Shake();

        // The moan alternates with the parity of health before the hit: even plays moan_01.
        LevelManager.PlaySoundAt(Health%2 == 0 ? moan_01_sound : moan_02_sound, transform.position, 1.05f, 0.4f);

        if (Health > 0) {
            Health -= 1;
            // Example with base green 255: at health 8 the factor is 8/8 and green stays 255; at 4
            // it is (255-85)*4/8+85 = 170; at 0 it reaches 85. Integer division truncates, red is
            // kept and alpha is forced to 255.
            if (Health <= CriticalHealth) {
                int min = 85;
                int new_g = (base_color.g - min)*Health/CriticalHealth + min;
                int new_b = (base_color.b - min)*Health/CriticalHealth + min;
                SirenRenderer.color = new Color32(base_color.r, (byte)new_g, (byte)new_b, 255);
            }
        }

        // Defeat: the key is granted only if the room's completed ranks contain "B", and
        // DeathDelay sets Dying 0.8 s later so the animator switches to the death frames at its
        // next frame 1.
        if (Health <= 0) {
            MainSetup.CameraShake(0.05f, 0.0009f, false);
            MainSetup.GotKey = LevelManager.CurrentRoomCompletedRanks.Contains("B");
            MainSetup.Explosion = true;
            MainSetup.BossBeaten = true;
            TrapController.IsOn = false;
            MainSetup.RetractSpikes = true;
            LevelManager.SaveRank();

            // Unlocks an achievement, then fades the body back to its full-health colour.
            SteamAchievements.UnlockSteamAchievement("ACH_MONSTER_GIRL", 0.85f);
            StartCoroutine(RestoreBodyColor());
            // Disabled colliders raise no further trigger contacts with the player.
            Collider2D[] cs = GetComponents<Collider2D>();

            foreach(Collider2D c in cs) {
                c.enabled = false;
            }

            StartCoroutine(DeathDelay());
        }
    }

    public AudioClip moan_01_sound;
    public AudioClip moan_02_sound;
    public AudioClip fizz_sound;
    public AudioClip pop_sound;

    IEnumerator DeathDelay() {
        yield return new WaitForSeconds(0.8f);
        Dying = true;
    }

    GameObject bubbles;

    /// <summary>
    /// Unity runs this trigger message as a coroutine, so the 0.05 s pause falls between the shake
    /// and the kill; a player with the magic shield enabled is left alone.
    /// </summary>
    IEnumerator OnTriggerEnter2D(Collider2D other) {
        if (other.tag == "player_hitbox") {
            GameObject player = other.transform.root.gameObject;
            BraveLordController bl_c = player.GetComponent<BraveLordController>();

            if (!bl_c.ItemEffects.MagicShield_Enabled)  {
                Shake();
                yield return new WaitForSeconds(0.05f);
                bl_c.Kill(false);
            }
        }
    }
}
