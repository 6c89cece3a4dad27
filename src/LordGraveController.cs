/*
 * Runs a ghost boss that floats in place, teleports across the arena and summons attacks. Update
 * starts the BossIA coroutine, which steps a small state machine of idling, casting and
 * teleporting every half second. A cast picks a spell and hands it to per-spell coroutines that
 * reserve a spot, play a sound and a summon effect, then instantiate the attack prefab. Every wait
 * goes through InterruptibleWaitForSeconds, so frozen game time pauses the whole sequence. Spawn
 * and Banish show and hide the ghost, and InvokeRepeating drives the afterimages and the shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LordGraveController : MonoBehaviour {

    /// <summary>
    /// These are cast to and from int. BossIA rolls Random.Range(0, 4) to pick one of the first
    /// four, and None (4) has no case in CoCastSpell, so casting it summons nothing.
    /// </summary>
    public enum Spells
    {
        SpookyMascarino,
        SpookyBow,
        SpookyFishbone,
        SpookySkull,
        None
    }

    /// <summary>
    /// States of the BossIA loop. Start only waits in Update until the loop is launched.
    /// </summary>
    private enum Action {
        Start,
        Idle,
        Cast,
        Teleport
    };

    /// <summary>
    /// Refreshed by BraveLordFound, which sets it to null before each search, so a stale player
    /// reference is not kept.
    /// </summary>
    private BraveLordController BraveLord;

    public GameObject SpookyBow;
    public GameObject SpookyMascarino;
    public GameObject SpookyFishbone;
    public GameObject SpookySkull;

    public Transform Ghost_Effect;
    public GameObject Ghost_Puff;

    public GameObject Summon_Effect;
    public GameObject Summon_Effect_Small;

    public GameObject Cast_Effect;

    /// <summary>
    /// Number of BossIA ticks, each about half a second, spent idling before an automatic cast. The
    /// default of 10 gives roughly five seconds or more.
    /// </summary>
    public int MaxIdleTime = 10;

    /// <summary>
    /// When not None, every automatic cast uses this spell instead of a random one.
    /// PatternCastSpell also writes it.
    /// </summary>
    public Spells FixedSpell = Spells.None;

    bool BossIAEnabled;
    /// <summary>
    /// When set, idling never leads to a cast on its own and teleports end in Idle, so casts come
    /// only from PatternCastSpell.
    /// </summary>
    public bool TrapPatternControlled;

    Animator anim;

    Action CurrentAction;

    /// <summary>
    /// Shake state. An intensity of 0 means no shake is running, which Shake checks before starting
    /// a new one.
    /// </summary>
    float shake_decay;
    float shake_intensity;
    Vector3 shake_original_position;

    /// <summary>
    /// Spots reserved by bows and fishbones that are still being summoned, so parallel summons keep
    /// apart.
    /// </summary>
    private List<Vector3> SpookyBow_OccupiedPositions = new List<Vector3>();
    private List<Vector3> SpookyFishbone_OccupiedPositions = new List<Vector3>();
    /// <summary>
    /// Space-separated scripts for CoExecAttackPattern: numbers are block numbers to attack, and
    /// dash tokens pause.
    /// </summary>
    private List<string> MascariniAttackPatterns = new List<string>();

    int TimesIdled;

    bool BraveLordIdlingBelow;

    /// <summary>
    /// Set by OnBraveLordDead while a pattern runs; CoExecAttackPattern clears it when it stops.
    /// </summary>
    bool InterruptPatternAttack;
    bool PatternAttackRunning;

    public AudioClip cast_sound;

    void Awake() {
        anim = GetComponent<Animator>();
        // Starts hidden, with the animator off and no repeating invokes, so the renderer check in
        // Spawn lets the first spawn run.
        OnDisappeared();

        // Only boss rooms and these scenes show the ghost on their own, 0.8 seconds after loading.
        if (LevelManager.CurrentRoomType == RoomTypes.Boss || LevelManager.SceneNameContains("LordGrave") || LevelManager.SceneNameContains("Palace_Lab") || LevelManager.SceneNameContains("Ending_Intro"))
            TimedSpawn();

        InterruptPatternAttack = false;
        PatternAttackRunning = false;

        MascariniAttackPatterns.Add("2 3");
        MascariniAttackPatterns.Add("10 9");
        MascariniAttackPatterns.Add("1 --- 2");
        MascariniAttackPatterns.Add("10 --- 9");
        MascariniAttackPatterns.Add("1");
        MascariniAttackPatterns.Add("2");
        MascariniAttackPatterns.Add("9");
        MascariniAttackPatterns.Add("10");
    }

    void Start() {
        // Only the LordGrave scene enters Start, the one state in which Update launches BossIA;
        // elsewhere the loop is not started here.
        CurrentAction = LevelManager.SceneNameContains("LordGrave")? Action.Start : Action.Idle;
    }

    IEnumerator BossIA() {
        BossIAEnabled = true;
        while(BossIAEnabled && !MainSetup.BossBeaten) {
            switch(CurrentAction) {
                case Action.Idle: {
                    // Idle time does not build up while Royal_Skull traps are paused.
                    if(!Royal_Skull.PauseTraps) ++TimesIdled;

                    // A player within 0.25 units of the ghost's x counts as standing below and
                    // triggers a teleport on this tick. For example, a ghost at 0.6 and a player
                    // at 0.5 qualify.
                    if(!BraveLordIdlingBelow && BraveLordFound())
                        if(BraveLord.transform.position.x > this.transform.position.x - 0.25f)
                            if(BraveLord.transform.position.x < this.transform.position.x + 0.25f)
                                BraveLordIdlingBelow = true;

                    if(BraveLordIdlingBelow) {
                        CurrentAction = Action.Teleport;
                        BraveLordIdlingBelow = false;
                    } else
                    if(TimesIdled >= MaxIdleTime && !TrapPatternControlled) {
                        if(!MainSetup.PauseTraps && !Royal_Skull.PauseTraps)
                            CurrentAction = Action.Cast;

                        TimesIdled = 0;
                    }
                    break;
                }
                case Action.Cast: {
                    // Without a player reference from an earlier BraveLordFound call, nothing is
                    // cast and the state returns to Idle.
                    if(BraveLord != null) {
                        if(FixedSpell == Spells.None) {
                            int SelectedSpell = UnityEngine.Random.Range(0, 4);
                            // With three or more piranhas present, a fishbone roll is redone among
                            // the first three spells. A second fishbone roll becomes None, which
                            // skips the summon but still plays the cast animation.
                            if(SelectedSpell == (int) Spells.SpookyFishbone && GameObject.FindGameObjectsWithTag("piranha").Length >= 3) {
                                SelectedSpell = UnityEngine.Random.Range(0, 3);
                                if(SelectedSpell == (int) Spells.SpookyFishbone) SelectedSpell = (int) Spells.None;
                            }

                            // Live skulls, counted by name among bullets, are capped at three in
                            // the same way.
                            if(SelectedSpell == (int) Spells.SpookySkull && CountSpookySkulls() >= 3)
                                SelectedSpell = UnityEngine.Random.Range(0, 3);

                            CastSpell(SelectedSpell);
                        } else {
                            if(FixedSpell == Spells.SpookySkull && CountSpookySkulls() >= 3)
                                break;
                            CastSpell((int) FixedSpell);
                        }
                        anim.Play("cast");
                        // Offsets the effect 0.02 toward x = 0: a ghost at x -0.6 gets it at
                        // -0.58.
                        Instantiate(Cast_Effect, new Vector3(this.transform.position.x + (this.transform.position.x < 0? 0.02f : -0.02f), this.transform.position.y - 0.02f, this.transform.position.z), Quaternion.identity);
                        // With this decay the shake lasts about 147 ticks of 0.01 s, close to the
                        // 1.35 s wait below.
                        Shake(0.011f, 0.000075f);
                        yield return InterruptibleWaitForSeconds(1.35f);
                        anim.Play("float");
                    }
                    CurrentAction = Action.Idle;

                    break;
                }
                case Action.Teleport: {
                    Banish();

                    yield return InterruptibleWaitForSeconds(0.8f);
                    // Mirrors the ghost across x = 0, so 0.6 becomes -0.6, and turns it 180
                    // degrees about y when it lands on the left side.
                    this.transform.position = new Vector3(-this.transform.position.x, this.transform.position.y, this.transform.position.z);
                    this.transform.eulerAngles = this.transform.position.x < 0? new Vector3(0, 180, 0) : Vector3.zero;

                    Spawn();

                    // A PatternCastSpell call during the 0.8 s wait keeps its Cast. Otherwise the
                    // ghost casts right after arriving, unless patterns control it.
                    if(CurrentAction != Action.Cast)
                        CurrentAction = TrapPatternControlled? Action.Idle : Action.Cast;
                    break;
                }
            }
            // Every tick, in every state, ends with this half-second pause.
            yield return InterruptibleWaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Plays only the cast visuals, sound and shake without summoning anything.
    /// </summary>
    public void CastAnimation() {
        StartCoroutine(CoCastAnimation());
    }

    IEnumerator CoCastAnimation() {
        anim.Play("cast");

        LevelManager.PlaySoundAt(cast_sound, transform.position);

        Instantiate(Cast_Effect, new Vector3(this.transform.position.x + (this.transform.position.x < 0? 0.02f : -0.02f), this.transform.position.y - 0.02f, this.transform.position.z), Quaternion.identity);
        Shake(0.011f, 0.000075f);
        yield return InterruptibleWaitForSeconds(1.35f);
        anim.Play("float");
    }

    public void ArcherCastAnimation() {
        StartCoroutine(CoArcherCastAnimation());
    }

    IEnumerator CoArcherCastAnimation() {
        anim.Play("cast");
        // Holds the summon effect for three seconds, to match the longer wait and gentler shake
        // below.
        var SpookyCast = Instantiate(Cast_Effect, new Vector3(this.transform.position.x + (this.transform.position.x < 0? 0.02f : -0.02f), this.transform.position.y - 0.02f, this.transform.position.z), Quaternion.identity).GetComponent<SpookySummonEffect>();
        SpookyCast.EndTime = 3f;
        Shake(0.01f, 0.000035f);
        yield return InterruptibleWaitForSeconds(3f);
        anim.Play("float");
    }

    /// <summary>
    /// Takes effect on BossIA's next tick. FixedSpell stays set afterwards, so later automatic
    /// casts use the same spell.
    /// </summary>
    public void PatternCastSpell(int spell) {
        FixedSpell = (Spells) spell;
        CurrentAction = Action.Cast;
    }

    void CastSpell(int spell) {
        StartCoroutine(CoCastSpell(spell));
    }

    /// <summary>
    /// Each spell runs as its own coroutine, so BossIA's 1.35 s cast wait does not wait for the
    /// summons to finish.
    /// </summary>
    IEnumerator CoCastSpell(int spell) {
        switch((Spells) spell) {
            case Spells.SpookyBow: {
                InstantiateSpookyBow();

                // Range on ints excludes its top, so 1 to 4 extra bows follow the first, 0.2 s
                // apart. They pass false, so they take a random x.
                int MultiCastCount = UnityEngine.Random.Range(1, 5);
                for(int i = 1; i <= MultiCastCount; i++) {
                    yield return InterruptibleWaitForSeconds(0.2f);
                    InstantiateSpookyBow(false);
                }
                break;
            }
            case Spells.SpookyMascarino: {
                // Spell 0 is SpookyMascarino, the only kind CoPerformAttack summons.
                ExecAttackPattern(MascariniAttackPatterns[UnityEngine.Random.Range(0, MascariniAttackPatterns.Count)], 0);
                break;
            }
            case Spells.SpookyFishbone: {
                // The bound is recomputed on each pass from the current piranha count, topping the
                // pool up toward three.
                for(int i = 1; i <= (3 - GameObject.FindGameObjectsWithTag("piranha").Length); i++) {
                    InstantiateSpookyFishbone();
                    yield return InterruptibleWaitForSeconds(0.2f);
                }
                break;
            }
            case Spells.SpookySkull: {
                // Three skulls appear 0.15 s apart: one on the left, one in the middle and one on
                // the right.
                InstantiateSpookySkull(new Vector3(UnityEngine.Random.Range(-0.7f, -0.42f), UnityEngine.Random.Range(-0.28f, 0.14f), 0));
                yield return InterruptibleWaitForSeconds(0.15f);
                InstantiateSpookySkull(new Vector3(UnityEngine.Random.Range(-0.28f, 0.28f), UnityEngine.Random.Range(-0.14f, 0.28f), 0));
                yield return InterruptibleWaitForSeconds(0.15f);
                InstantiateSpookySkull(new Vector3(UnityEngine.Random.Range(0.7f, 0.42f), UnityEngine.Random.Range(-0.28f, 0.14f), 0));
                break;
            }
        }
    }

    int CountSpookySkulls() {
        int count = 0;

        var bullets = GameObject.FindGameObjectsWithTag("bullet");

        foreach(var bullet in bullets)
            if(bullet.name.Contains("SpookySkull"))
                ++count;

        return count;
    }

    void InstantiateSpookyBow(bool TargetBraveLord = true) {
        StartCoroutine(CoInstantiateSpookyBow(TargetBraveLord));
    }

    /// <summary>
    /// Rerolls at a random x until the spot is clear, and abandons this bow after eleven failed
    /// rerolls. The spot stays reserved for 2 s, from the sound until 1.5 s after the bow appears.
    /// </summary>
    IEnumerator CoInstantiateSpookyBow(bool TargetBraveLord) {
        Vector3 RandomPosition = NewSpookyBowPosition(TargetBraveLord);

        int tries = 0;
        while(!IsValidSpookyBowPosition(RandomPosition))
        {
            if(tries > 10) yield break;
            RandomPosition = NewSpookyBowPosition(false);
            ++tries;
        }

        SpookyBow_OccupiedPositions.Add(RandomPosition);

        LevelManager.PlaySoundAt(cast_sound, RandomPosition);
        yield return InterruptibleWaitForSeconds(0.2f);
        Instantiate(Summon_Effect, RandomPosition, Quaternion.identity);
        yield return InterruptibleWaitForSeconds(0.3f);
        // The bow gets the player only if one is found at this moment.
        var SpookyBowInstance = Instantiate(SpookyBow, RandomPosition, Quaternion.identity).GetComponent<SpookyBowController>();
        if(BraveLordFound())
            SpookyBowInstance.BraveLord = BraveLord;
        yield return InterruptibleWaitForSeconds(1.5f);
        SpookyBow_OccupiedPositions.Remove(RandomPosition);
    }

    Vector3 NewSpookyBowPosition(bool TargetBraveLord) {
        // Height ranges from 0.42 to 0.64. The x is the player's when targeting, otherwise a
        // random value from -0.7 to 0.7.
        Vector3 CandidatePosition = new Vector3(TargetBraveLord && BraveLordFound()? BraveLord.transform.position.x : UnityEngine.Random.Range(-0.7f, 0.7f), UnityEngine.Random.Range(0.42f, 0.64f), 0);

        // An x whose size lies strictly between 0.56 and 0.7 snaps to 0.56 or 0.7 and keeps its
        // sign, so -0.62 becomes -0.56 or -0.7. A player x beyond 0.7 is left alone.
        if(Mathf.Abs(CandidatePosition.x) > 0.56f && Mathf.Abs(CandidatePosition.x) < 0.7f)
        {
            float SelectedX = UnityEngine.Random.Range(0, 2) == 1? 0.7f : 0.56f;
            if(CandidatePosition.x < 0) SelectedX = SelectedX * -1f;

            CandidatePosition = new Vector3(SelectedX, CandidatePosition.y, CandidatePosition.z);
        }

        return CandidatePosition;
    }

    /// <summary>
    /// Rejects any x within 0.2 of the ghost or of a reserved bow. Only x is compared; height is
    /// ignored.
    /// </summary>
    bool IsValidSpookyBowPosition(Vector3 CandidatePosition) {
        if(CandidatePosition.x > this.transform.position.x - 0.2f)
            if(CandidatePosition.x < this.transform.position.x + 0.2f)
                return false;

        foreach(var position in SpookyBow_OccupiedPositions) {
            if(CandidatePosition.x > position.x - 0.2f && CandidatePosition.x < position.x + 0.2f)
                return false;
        }
        return true;
    }

    void ExecAttackPattern(string pattern, int spell) {
        StartCoroutine(CoExecAttackPattern(pattern, spell));
    }

    /// <summary>
    /// Walks the tokens in order and starts a separate attack coroutine for each number, so attacks
    /// overlap. The 0.5 s summon of one attack does not delay the next token.
    /// </summary>
    IEnumerator CoExecAttackPattern(string pattern, int spell) {
        PatternAttackRunning = true;
        string[] AttackPattern = pattern.Split(' ');

        if(BraveLordFound())
        {
            foreach(string chunk in AttackPattern)
            {
                // Checked before each token: an interruption or a lost player clears the flag,
                // waits 1.5 s and drops the remaining tokens.
                if(InterruptPatternAttack || BraveLord == null) {
                    InterruptPatternAttack = false;
                    yield return InterruptibleWaitForSeconds(1.5f);
                    break;
                }
                string str_chunk = chunk.ToLower();

                // Any token containing a dash waits 0.5 s once, whatever its length. So "1 --- 2"
                // attacks block 1, pauses 0.5 s, then attacks block 2. Every other token must
                // parse as an integer.
                if(str_chunk.Contains("-"))
                    yield return InterruptibleWaitForSeconds(0.5f);
                else if(str_chunk.Contains("."))
                    yield return InterruptibleWaitForSeconds(0.25f);
                else if(str_chunk.Contains(","))
                    yield return InterruptibleWaitForSeconds(0.1f);
                else
                    PerformAttack(int.Parse(str_chunk), spell);
            }
        }
        PatternAttackRunning = false;
    }

    void PerformAttack(int block_number, int spell) {
        StartCoroutine(CoPerformAttack(block_number, spell));
    }

    IEnumerator CoPerformAttack(int block_number, int spell) {
        // Blocks are found by name with two-digit numbers: 9 looks up "Block_09" and 10 looks up
        // "Block_10". A missing block means no attack.
        GameObject block = GameObject.Find("Block_" + pad(block_number));

        if(block != null) {
            Vector3 AttackPosition = block.transform.position;

            switch((Spells) spell) {
                case Spells.SpookyBow: {
                    yield break;
                }
                case Spells.SpookyMascarino: {
                    // Shifts the spot 0.14 toward the centre, so a block at x -0.5 gives -0.36. An
                    // x of exactly 0 moves right.
                    AttackPosition = AttackPosition + new Vector3((AttackPosition.x <= 0? 1f : -1f) * 0.14f, 0, 0);
                    LevelManager.PlaySoundAt(cast_sound, AttackPosition);
                    yield return InterruptibleWaitForSeconds(0.2f);
                    Instantiate(Summon_Effect_Small, AttackPosition, Quaternion.identity);
                    yield return InterruptibleWaitForSeconds(0.3f);
                    Instantiate(SpookyMascarino, AttackPosition, Quaternion.identity);
                    break;
                }
            }
        }
    }

    void InstantiateSpookyFishbone() {
        StartCoroutine(CoInstantiateSpookyFishbone());
    }

    /// <summary>
    /// Unlike the bow, this uses the last spot anyway after eleven failed rerolls.
    /// </summary>
    IEnumerator CoInstantiateSpookyFishbone() {
        int random_attempts = 0;
        Vector3 RandomPosition = RandomFishbonePosition();
        while((!IsValidSpookyFishbonePosition(RandomPosition) || FishbonesAround(RandomPosition)) && random_attempts <= 10) {
            RandomPosition = RandomFishbonePosition();
            ++random_attempts;
        }

        // The spot is reserved only for the 0.55 s summon.
        SpookyFishbone_OccupiedPositions.Add(RandomPosition);

        LevelManager.PlaySoundAt(cast_sound, RandomPosition);
        yield return InterruptibleWaitForSeconds(0.2f);
        Instantiate(Summon_Effect_Small, RandomPosition, Quaternion.identity);
        yield return InterruptibleWaitForSeconds(0.35f);
        Instantiate(SpookyFishbone, RandomPosition, Quaternion.identity);

        SpookyFishbone_OccupiedPositions.Remove(RandomPosition);
    }

    Vector3 RandomFishbonePosition() {
        // Spots range from x -0.5 to 0.5 and from y -0.75 to -0.7.
        return new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(-0.75f, -0.7f), 0);
    }

    /// <summary>
    /// True if any piranha lies within 0.2 units of the spot.
    /// </summary>
    bool FishbonesAround(Vector3 target_pos) {
        int fishbones = 0;
        var piranhas = GameObject.FindGameObjectsWithTag("piranha");

        foreach(var piranha in piranhas)
            if(Vector3.Distance(piranha.transform.position, target_pos) < 0.2f)
                ++fishbones;

        return fishbones > 0;
    }

    bool IsValidSpookyFishbonePosition(Vector3 CandidatePosition) {
        foreach(var position in SpookyFishbone_OccupiedPositions) {
            if(Vector3.Distance(position, CandidatePosition) < 0.2f)
                return false;
        }
        return true;
    }

    void InstantiateSpookySkull() {
        StartCoroutine(CoInstantiateSpookySkull(new Vector3(UnityEngine.Random.Range(-0.42f, 0.42f), UnityEngine.Random.Range(0.0f, 0.14f), 0)));
    }

    void InstantiateSpookySkull(Vector3 RandomPosition) {
        StartCoroutine(CoInstantiateSpookySkull(RandomPosition));
    }

    IEnumerator CoInstantiateSpookySkull(Vector3 RandomPosition) {
        LevelManager.PlaySoundAt(cast_sound, RandomPosition);
        yield return InterruptibleWaitForSeconds(0.2f);
        Instantiate(Summon_Effect_Small, RandomPosition, Quaternion.identity);
        yield return InterruptibleWaitForSeconds(0.35f);
        var spooky_skull = Instantiate(SpookySkull, RandomPosition, Quaternion.identity).GetComponent<Fireball_Controller>();
        spooky_skull.BraveLord = BraveLord;
        // StartToRight is set for skulls spawned left of x = 0.
        spooky_skull.StartToRight = RandomPosition.x < 0;
    }

    /// <summary>
    /// Stops a running pattern before its next token and calls Die on fishbone objects tagged
    /// broken_bullet. It also makes every piranha interrupt its attack.
    /// </summary>
    public void OnBraveLordDead() {

        if(PatternAttackRunning) InterruptPatternAttack = true;

        var skeletons = GameObject.FindGameObjectsWithTag("broken_bullet");
        foreach(var skeleton in skeletons)
            if(skeleton.name.Contains("SpookyFishbone")) skeleton.GetComponent<Piranha_Controller>().Die();

        var piranhas = GameObject.FindGameObjectsWithTag("piranha");
        foreach(var piranha in piranhas) {
            var controller = piranha.GetComponent<Piranha_Controller>();
            controller.InterruptAttack();
        }
    }

    static string pad(int n) {
        // Pads single digits with a zero: 5 gives "05" and 12 gives "12".
        return n < 10? "0" + n : "" + n;
    }

    void TimedSpawn() {
        StartCoroutine(CoTimedSpawn());
    }

    IEnumerator CoTimedSpawn() {
        // Uses plain WaitForSeconds, so this first spawn does not wait out MainSetup.FrozenTime.
        yield return new WaitForSeconds(0.8f);
        Spawn();
    }

    /// <summary>
    /// Returning the started Coroutine lets callers yield on it, so each caller pauses until the
    /// wait ends.
    /// </summary>
    Coroutine InterruptibleWaitForSeconds(float delay) {
        return StartCoroutine(CoInterruptibleWaitForSeconds(delay));
    }

    IEnumerator CoInterruptibleWaitForSeconds(float delay) {
        float t = 0f;
        // While FrozenTime holds, the wait stalls frame by frame without counting. At 60 fps, a
        // 0.5 s wait takes about 30 counted frames.
        while(t <= delay) {
            t += Time.deltaTime;
            while(MainSetup.FrozenTime) yield return null;
            yield return null;
        }
    }

    public void Spawn() {
        // Skipped while the sprite is visible, so repeated calls do not stack puffs or aura
        // invokes.
        if(!GetComponent<SpriteRenderer>().enabled)
            StartCoroutine(CoSpawn());
    }

    public IEnumerator CoSpawn() {
        var Ghost_Puff_Instance = Instantiate(Ghost_Puff, new Vector3(this.transform.position.x, this.transform.position.y), Quaternion.identity);
        // In Ending_Intro the puff copies the ghost's sorting order.
        if(LevelManager.SceneNameContains("Ending_Intro"))
            Ghost_Puff_Instance.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder;

        yield return new WaitForSeconds(0.03f);

        GetComponent<SpriteRenderer>().enabled = true;
        anim.enabled = true;
        anim.Play("start");
        
        this.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.1f);

        // Starts two afterimage streams, every 0.07 s and every 0.04 s, which run until cancelled.
        InvokeRepeating("Ghost_Aura", 0.01f, 0.07f);
        InvokeRepeating("Ghost_Aura_Glow", 0.01f, 0.04f);

        // Outside boss rooms and the curse room, the ghost leaves again right after appearing once
        // dialogues are over.
        if(DialogueController.DialoguesEnded() && LevelManager.CurrentRoomType != RoomTypes.Boss && !isCurseGivingRoom())
            ForceBanish();
    }

    bool isCurseGivingRoom() {
        return LevelManager.CurrentRoomType == RoomTypes.Regular && LevelManager.CurrentRoomID == "1_4";
    }

    public void Banish() {
         // Banishes only from the float state, so a cast or the start animation is not cut short.
         // ForceBanish skips this check.
         if(anim.GetCurrentAnimatorStateInfo(0).IsName("float")) {
            CancelInvoke("Ghost_Aura");
            anim.Play("end");
        }
    }

    public void ForceBanish() {
        CancelInvoke("Ghost_Aura");
        anim.Play("end");
    }

    void OnDisappeared() {
        // Cancels every repeating invoke, including the aura and the shake.
        CancelInvoke();
        GetComponent<SpriteRenderer>().enabled = false;
        anim.enabled = false;
    }

    void Update() {
        // Mirrors the global freeze onto the animator each frame.
        if(MainSetup.FrozenTime && anim.enabled) {
            anim.enabled = false;
        } else if(!MainSetup.FrozenTime && !anim.enabled) {
            anim.enabled = true;
        }

        if(CurrentAction == Action.Start) {
            // Launches the AI once dialogues end, or at once in a scene named LordGrave. Switching
            // to Idle first keeps it from launching twice.
            if((!BossIAEnabled && DialogueController.DialoguesEnded()) || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Contains("LordGrave")) {
                CurrentAction = Action.Idle;
                StartCoroutine(BossIA());
            }
        }

        // In Palace_Lab the ghost stays 0.6 units to the right of the camera's x.
        if(LevelManager.SceneNameContains("Palace_Lab")) transform.position = new Vector3(Camera.main.transform.position.x + 0.6f, transform.position.y, transform.position.z);
    }

    bool BraveLordFound()
    {
        BraveLord = null;

        var player = GameObject.FindWithTag("Player");
        if(player != null)
        {
            BraveLord = player.GetComponent<BraveLordController>();
            // Reports the player as found whenever a Player-tagged object exists, even if it lacks
            // the controller.
            return true;
        }

        return false;
    }

    void Ghost_Aura() {
        if(!GetComponent<Renderer>().enabled || MainSetup.FrozenTime) return;

        Transform ghost_instance = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
        ghost_instance.transform.parent = this.transform;
        float offset = 0.015f;
        // Jitters each afterimage by up to 0.015 units and offsets its z by 0.01, with the sign
        // set by the ghost's rotation.
        ghost_instance.transform.localPosition = new Vector3(UnityEngine.Random.Range(-offset, offset), UnityEngine.Random.Range(-offset, offset), this.transform.eulerAngles != Vector3.zero? -0.01f : 0.01f);
        ghost_instance.transform.eulerAngles = this.transform.eulerAngles;

        if(LevelManager.SceneNameContains("Ending_Intro"))
            ghost_instance.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder;

        // The afterimage is 1.25 times the ghost's scale in x and y.
        ghost_instance.transform.localScale = new Vector3(ghost_instance.transform.localScale.x * this.transform.localScale.x * 1.25f, ghost_instance.transform.localScale.y * this.transform.localScale.y * 1.25f, ghost_instance.transform.localScale.z);
        // Copies the current frame so the afterimage matches the ghost's pose.
        ghost_instance.GetComponent<SpriteRenderer>().sprite = this.transform.GetComponent<SpriteRenderer>().sprite;
    }

    void Ghost_Aura_Glow() {
        if(!GetComponent<Renderer>().enabled || MainSetup.FrozenTime) return;

        Transform ghost_instance = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
        ghost_instance.transform.parent = this.transform;
        float offset = 0.018f;
        ghost_instance.transform.localPosition = new Vector3(UnityEngine.Random.Range(-offset, offset), UnityEngine.Random.Range(-offset, offset), this.transform.eulerAngles != Vector3.zero? -0.01f : 0.01f);
        ghost_instance.transform.eulerAngles = this.transform.eulerAngles;

        // The glow takes the ghost's scale only in x and never gets the Ending_Intro sorting
        // order.
        ghost_instance.transform.localScale = new Vector3(ghost_instance.transform.localScale.x * this.transform.localScale.x, ghost_instance.transform.localScale.y, ghost_instance.transform.localScale.z);
        ghost_instance.GetComponent<SpriteRenderer>().sprite = this.transform.GetComponent<SpriteRenderer>().sprite;
    }

    public void Shake(float intensity = 0.015f, float decay = 0.00045f) {
        // A shake that is already running ignores new requests until it ends.
        if(shake_intensity == 0f)
        {
            shake_original_position = transform.localPosition;

            shake_intensity = intensity;
            shake_decay = decay;

            InvokeRepeating("DoShaking", 0.001f, 0.01f);
        }
    }

    void DoShaking() {
        if(shake_intensity > 0 && !MainSetup.FrozenTime)
        {
            Vector3 EffectOffset = UnityEngine.Random.insideUnitSphere * shake_intensity;

            // Jitters x and y around the stored position; z stays fixed.
            transform.localPosition = new Vector3(shake_original_position.x + EffectOffset.x, shake_original_position.y + EffectOffset.y, shake_original_position.z);

            shake_intensity -= shake_decay;
            if(shake_intensity <= 0f) {
                // Snaps back exactly and clears the intensity so the next Shake call can start.
                transform.localPosition = shake_original_position;
                shake_intensity = 0f;

                CancelInvoke("DoShaking");
            }
        }
    }
}
