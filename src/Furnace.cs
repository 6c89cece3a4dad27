/*
 * Runs the furnace puzzle of a boss room: each RaiseTemperature call adds 25 degrees and swings a
 * needle, and the Temperature setter drives flames, inside glow, lights and repeating smoke
 * through OnTemperatureChanged. Update tracks the player and boss, pauses the monitor animator
 * during frozen time, and eases the needle toward its target; on arrival CoFreeChild opens the
 * furnace and releases a trapped child. A raise at 100 degrees ends the fight, saving the rank and
 * spawning coins and gems, while a player death resets the temperature and sends the child back.
 */
using UnityEngine;
using System.Collections;

public class Furnace : MonoBehaviour
{
    public FurnaceHatch Hatch;
    public FurnaceBody Body;
    public GameObject Needle;
    public Animator Monitor;
    public GameObject Inside;
    public GameObject Light;
    public SimpleFlicker[] Lights;
    public Transform Reward;

    /// <summary>
    /// True while the child is held inside; CoFreeChild clears it on release.
    /// </summary>
    [HideInInspector]
    public bool Locked;
    public BossFireChildController FireChild;

    BraveLordController BraveLord;
    /// <summary>
    /// Keeps the first player spawn from being handled as a return after death.
    /// </summary>
    bool FirstPlayerRun = true;
    SpriteRenderer inside_renderer;
    /// <summary>
    /// Makes the death handling in Update run once until a new player is found.
    /// </summary>
    bool DeathDetected;
    bool TrapShaking;
    bool UpdatingNeedle;
    /// <summary>
    /// Degrees per raise; the needle turns angle_divider degrees per raise, from its resting 65
    /// down to 65 - 4 * 32 = -63 at the top.
    /// </summary>
    float temp_divider = 25;
    float needle_angle;
    float angle_divider = 32;

    public AudioClip flame_sound;

    int m_Temperature;
    public int Temperature
    {
        get { return m_Temperature; }

        set
        {
            m_Temperature = value;
            // Any nonzero value bursts flames, while setting 0, as ResetTemperature does, only
            // updates visuals and stops the smoke.
            OnTemperatureChanged(value == 0 ? false : true);
        }
    }

    public void RaiseTemperature()
    {
        // Raises are allowed up to 75, so temperature steps 0, 25, 50, 75, 100; a call at 100
        // takes the else branch and ends the fight.
        if (Temperature <= (temp_divider * 3))
        {
            Monitor.SetBool("Updating", true);
            Temperature += (int)temp_divider;
            needle_angle -= (int)angle_divider;
            UpdatingNeedle = true;
        }

        else
        {
            // GotKey is true only when this room already holds rank B, the same check that
            // shortens the end sequence and skips the rewards.
            MainSetup.GotKey = LevelManager.CurrentRoomCompletedRanks.Contains("B");
            MainSetup.Explosion = true;
            MainSetup.BossBeaten = true;

            LevelManager.SaveRank();

            // Steam Achievement
            SteamAchievements.UnlockSteamAchievement("ACH_FIRE_PLAY", 0.85f);

            // stop dealing traps
            TrapController.IsOn = false;

            // knock flames away
            StartEndAnimation();
        }
    }

    public void ResetTemperature()
    {
        // Does nothing when already cold; otherwise the needle is sent back to its resting 65
        // degrees.
        if (Temperature > 0)
        {
            Temperature = 0;
            needle_angle = 65;

            // Raises the child's health to at least 5 without lowering a higher value.
            if (FireChild != null && FireChild.Health < 5)
                FireChild.Health = 5;

            UpdatingNeedle = true;
        }
    }

    // Damped
    public void DimLights()
    {
        // Halves intensity and flicker strength; LitLights doubles them, and any temperature
        // change overwrites both through AdjustLights.
        foreach (SimpleFlicker Light in Lights)
        {
            Light.CurrentBaseIntensity /= 2;
            Light.FlickerStrenght /= 2;
        }
    }

    // Restored
    public void LitLights()
    {
        foreach (SimpleFlicker Light in Lights)
        {
            Light.CurrentBaseIntensity *= 2;
            Light.FlickerStrenght *= 2;
        }
    }

    void AdjustLights()
    {
        foreach (SimpleFlicker Light in Lights)
        {
            // Intensity scales with temperature, half of BaseIntensity at 50 and the full value at
            // 100; flicker is 0.5 below 50, 1 from 50 to 99, and 2 from 100.
            Light.CurrentBaseIntensity = (Light.BaseIntensity / 100) * Temperature;

            // set flicker strenght depending of current temperature
            if (Temperature < 100)
                Light.FlickerStrenght = Temperature < 50 ? 0.5f : 1f;
            else
                Light.FlickerStrenght = 2f;
        }
    }

    /// <summary>
    /// Inside tint is Temperature / 200 per colour channel, e.g. 0.125 at 25 and 0.5 at 100, with
    /// the existing alpha kept.
    /// </summary>
    void OnTemperatureChanged(bool do_flames = true)
    {
        // burst flames
        if (do_flames)
            Flames_Burst();

        // fire up or down internal
        inside_renderer.color = new Color((Temperature / 100f) / 2, (Temperature / 100f) / 2, (Temperature / 100f) / 2, inside_renderer.color.a);

        // adjust lights
        AdjustLights();

        // show inside glow if temperature > 10 and hatch is open
        inside_renderer.enabled = Temperature > 10 && !Hatch.Closed;

        // adjust flicker light
        Light.SetActive(Temperature > 10);

        // burst smokes
        if (Temperature > 0)
        {
            // Cancelling first leaves one smoke loop; each change restarts it with a
            // near-immediate burst, then one every 3.5 s.
            CancelInvoke("Smoke_Burst");
            InvokeRepeating("Smoke_Burst", 0.01f, 3.5f);
        }

        else
            CancelInvoke("Smoke_Burst");
    }

    /// <summary>
    /// Shows the furnace open and doubles the lights, undoing one DimLights call.
    /// </summary>
    public void Open()
    {
        Body.Open();
        Hatch.Open();
        Inside.GetComponent<SpriteRenderer>().enabled = true;
        LitLights();
    }

    // frees child if is trapped
    void FreeChild(float delay = 0.5f)
    {
        StartCoroutine(CoFreeChild(delay));
    }

    // frees child on top of hatch once open if is trapped
    IEnumerator CoFreeChild(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The release happens only if the child is still trapped after the delay, so a repeated
        // call finds nothing to do.
        if (FireChild != null && FireChild.Trapped)
        {
            Open();

            FireChild.Free();
            Locked = false;
            Monitor.SetBool("Updating", false);
        }
    }

    // shakes the body a little to simulate thing about to open or close alone
    IEnumerator TrapShake(float delay)
    {
        // TrapShaking stops Update from queuing another shake while one waits to start.
        TrapShaking = true;
        yield return new WaitForSeconds(delay);
        Body.Shake(0.010f, 0.00025f, true);
        TrapShaking = false;
    }

    // burst flames
    void Flames_Burst()
    {
        // Spawns a short burst of at most 5 particles just below the furnace centre and plays the
        // flame sound there.
        GameObject Flames = Instantiate(Resources.Load("Prefabs/Emitters/Burning Flames", typeof(GameObject)), new Vector3(transform.position.x, transform.position.y - 0.05f), Quaternion.identity) as GameObject;
        Particles2D Emitter = Flames.GetComponent<Particles2D>();
        Emitter.rate = 5;
        Emitter.maxParticles = 5;
        Emitter.Duration = 0.35f;
        Emitter.radius = 0.065f;
        Emitter.Begin();

        LevelManager.PlaySoundAt(flame_sound, transform.position);
    }

    // spawn smoke depending of temperature
    void Smoke_Burst()
    {
        GameObject Smoke = Instantiate(Resources.Load("Prefabs/Emitters/Burning Smoke", typeof(GameObject)), transform.position, Quaternion.identity) as GameObject;
        Particles2D Emitter = Smoke.GetComponent<Particles2D>();
        Emitter.transform.position = new Vector3(Emitter.transform.position.x, Emitter.transform.position.y + 0.02f, Emitter.transform.position.z);
        // At 50 degrees the rate is 25 and the cap 10 particles; with the hatch open these halve
        // to 12.5 and 5 and the radius widens.
        Emitter.rate = 0.5f * Temperature;
        Emitter.maxParticles = (int)((0.20f * Temperature));
        Emitter.radius = 0.065f;

        if (!Hatch.Closed)
        {
            Emitter.rate = Emitter.rate / 2;
            Emitter.maxParticles = Emitter.maxParticles / 2;
            Emitter.radius = 0.08f;
        }

        Emitter.Duration = 6.5f;
        Emitter.Begin();
    }

    // burst animation and give player random reward
    void StartEndAnimation()
    {
        StartCoroutine(CoStartEndAnimation());
    }

    // burst animation and give player random reward
    IEnumerator CoStartEndAnimation()
    {
        yield return new WaitForSeconds(1);

        // generate random reward sequency
        int[] reward_collection = new int[18] { 0, 1, 0, 1, 0, 0, 1, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 1 };
        // With rank B already earned there are 4 puffs and RandomReward returns at once; otherwise
        // all 18 entries run, giving 10 coins and 8 gems in the array's fixed order.
        int duration = LevelManager.CurrentRoomCompletedRanks.Contains("B") ? 4 : reward_collection.Length;

        for (int i = 0; i < duration; ++i)
        {
            // wait if frozen
            while (MainSetup.FrozenTime)
                yield return new WaitForSeconds(0.01f);

            FirePuff();

            // give random or normal reward
            RandomReward(reward_collection[i]);

            yield return new WaitForSeconds(0.4f);
        }

        // call exit room from main 
        MainSetup.DoExitRoomDelayed = 1.5f;
    }

    // make fire burst knock away
    void FirePuff()
    {
        Body.Shake(0.010f, 0.00025f, true);
    }

    // spawn random/normal mega reward
    void RandomReward(int reward_code)
    {
        // already rewarded, exit!
        if (LevelManager.CurrentRoomCompletedRanks.Contains("B"))
            return;

        // pretty up with flames :v
        Flames_Burst();

        // Each reward starts within 0.05 units of the furnace centre and is marked as a boss
        // reward before its type is set.
        Transform InsideReward = Instantiate(Reward, new Vector3(transform.position.x + Random.Range(-0.05f, 0.05f), transform.position.y + Random.Range(-0.05f, 0.05f)), Quaternion.identity) as Transform;
        BulletController RewardBullet = InsideReward.gameObject.GetComponent<BulletController>();
        RewardBullet.IsBossReward = true;

        // pick reward code
        RewardBullet.BulletType = reward_code == 0 ? BulletTypes.Coin : BulletTypes.Gem;
    }

    void Start()
    {
        inside_renderer = Inside.GetComponent<SpriteRenderer>();
        // Resting needle angle; passing false sets the visuals without a flame burst on load.
        needle_angle = 65;

        // just change visuals
        OnTemperatureChanged(false);
    }

    /// <summary>
    /// Pauses the monitor animator only while it shows an update and restarts it when time runs
    /// again; the rest of Update waits while frozen.
    /// </summary>
    void Update()
    {
        // Stop animatorns
        if (MainSetup.FrozenTime && Monitor.GetBool("Updating") && Monitor.enabled)
        {
            Monitor.enabled = false;
            return;
        }
        else if (!MainSetup.FrozenTime && Monitor.GetBool("Updating") && !Monitor.enabled)
        {
            Monitor.enabled = true;
        }

        if (MainSetup.FrozenTime)
            return;

        // The boss is looked up by tag each frame until found.
        if (FireChild == null)
        {
            GameObject boss = GameObject.FindWithTag("Boss");

            if (boss != null)
                FireChild = boss.GetComponent<BossFireChildController>();
        }

        // if player's null, we have died
        if (BraveLord == null && !DeathDetected)
        {
            DeathDetected = true;

            // A death after the first run sends the child back: made immortal, then freed from the
            // hatch if trapped or unspawned otherwise, and the temperature is reset.
            if (!FirstPlayerRun)
            {
                // rush child to inside
                FireChild.Immortal = true;
                if (FireChild.Trapped)
                    FreeChild(0.3f);

                else if (!FireChild.DeSpawning)
                    FireChild.UnSpawn(false, false, false);

                // reset temperature
                ResetTemperature();
            }
        }

        // make sure we track player all the time
        if (BraveLord == null)
        {
            GameObject Player = GameObject.FindWithTag("Player");

            // A new player is taken only once the boss is known, because FireChild is changed
            // here.
            if (Player != null && FireChild != null)
            {
                BraveLord = Player.GetComponent<BraveLordController>();

                if (FirstPlayerRun)
                    FirstPlayerRun = false;

                DeathDetected = false;
                FireChild.Immortal = false;
            }
        }

        // and update the neddle rotation if should			      
        else if (Quaternion.Angle(Needle.transform.rotation, Quaternion.Euler(0, 0, needle_angle)) > 2 && UpdatingNeedle)
        {
            // Slerp by Time.deltaTime covers a fraction of the remaining angle each frame, so the
            // needle slows near the target; at any target but 65 an idle body also gets a delayed
            // shake.
            Needle.transform.rotation = Quaternion.Slerp(Needle.transform.rotation, Quaternion.Euler(0, 0, needle_angle), Time.deltaTime);

            // shake body when we're on maximum temperature
            if (needle_angle != 65 && Body.shake_intensity == 0 && !TrapShaking)
                StartCoroutine(TrapShake(0.45f));

            // Within 2 degrees the needle snaps into place and the child's release is scheduled
            // after 0.5 s.
            if (Quaternion.Angle(Needle.transform.rotation, Quaternion.Euler(0, 0, needle_angle)) <= 2)
            {
                Needle.transform.rotation = Quaternion.Euler(0, 0, needle_angle);
                UpdatingNeedle = false;
                FreeChild();
            }
        }
    }
}
