/*
 * Drives a fire creature on a grid of 0.14-unit tiles. Start flood-fills the reachable tiles from
 * the start tile into ValidPositions, and every later move is checked against that list and
 * against colliders tagged "block": random wandering, the public Move pushes and the attack
 * approach. A repeating LookAtPlayer tick turns it toward the player, and once the player has been
 * in range long enough it walks to an attack station and plays the attack animation; ShootFireball
 * then launches a fireball and later sends it wandering. UnSpawn fades it out through a repeating
 * invoke that ends by scheduling DoSpawn a second later, while Trap can hide it at once and leaves
 * it hidden until Free. The flags DoMove, Attacking, Trapped and DeSpawning gate these paths, and
 * the global MainSetup.FrozenTime pauses movement, animation and effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BossFireChildController : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned by Fire_Aura and Fire_Aura_Glow; each clone takes the creature's current
    /// sprite and sits behind it.
    /// </summary>
    public Transform FireAura_Effect;
    public Transform FireballPrefab;
    [HideInInspector]
    public SpriteRenderer FireChildRenderer;
    /// <summary>
    /// While true, Update glides the transform toward TargetPosition and clears the flag on
    /// arrival; meanwhile wandering and the player-facing tick do nothing.
    /// </summary>
    [HideInInspector]
    public bool DoMove = false;   
    /// <summary>
    /// True from a slow UnSpawn until DoSpawn runs; meanwhile Move ignores input and touching the
    /// player does no harm.
    /// </summary>
    [HideInInspector]
    public bool DeSpawning = false;
    /// <summary>
    /// Set by Trap and cleared by Free; while true, Update skips the freeze handling and wandering,
    /// no attack is counted, and player contact is harmless.
    /// </summary>
    [HideInInspector]
    public bool Trapped = false;
    [HideInInspector]
    public bool Immortal = false;

    /// <summary>
    /// Tile centres reachable from the start tile, rounded to two decimals. The flood fill in Start
    /// fills it once, and it is then read by Move, RandomMove and the fill's own duplicate check.
    /// </summary>
    List<Vector3> ValidPositions = new List<Vector3>();   
    
    /// <summary>
    /// Counts LookAtPlayer ticks with the player in range; reaching 2 triggers the attack check,
    /// which resets it.
    /// </summary>
    int FireballCounter = 0;

    /// <summary>
    /// Idle time in thirds of a second, because each idle frame adds deltaTime / 3; passing 1000
    /// therefore takes 3000 seconds of idle animation.
    /// </summary>
    float MoveCounter = 0;
  
    bool Attacking = false;
    Vector3 TargetPosition;
    /// <summary>
    /// Attack stations two tiles either side of the origin; the arrival check in CoAttack compares
    /// TargetPosition with these exact vectors, z included.
    /// </summary>
    Vector3 AttackPositionLeft = new Vector3(-0.28f, 0, -0.009f);
    Vector3 AttackPositionRight = new Vector3(0.28f, 0, -0.009f);
    /// <summary>
    /// Spawn tile. DoSpawn may mirror its x to the other side and stores the result, so later
    /// spawns start from the side last chosen.
    /// </summary>
    Vector3 StartPosition = new Vector3(0.28f, 0.28f, -0.009f);
    /// <summary>
    /// SmoothDamp settings: about 0.3 s to close the gap, with the velocity carried between frames
    /// by reference.
    /// </summary>
    float smooth_time = 0.3f;
    Vector3 velocity = Vector3.zero;
    private BraveLordController BraveLord;
    private Animator anim;
    /// <summary>
    /// Fade length in seconds at the normal rate; DoUnSpawnInternal divides its step by this.
    /// </summary>
    float despawn_duration = 1;
    Color m_CurrentColor = Color.white;
    int m_Health = 5;

    /// <summary>
    /// Emitters from the latest Fire_Burst. UnSpawn destroys them; in the slow fire fade it parks a
    /// fresh pair in the ToDestroy fields, which are removed once the sprite is nearly transparent.
    /// </summary>
    GameObject CurrentFlameParticles;
    GameObject FlameParticlesToDestroy;
    GameObject CurrentSmokeParticles;
    GameObject SmokeParticlesToDestroy;

    /// <summary>
    /// Fade progress, from 0 (full colour) to 1 (clear).
    /// </summary>
    float despawn_t = 0;

    public AudioClip flame_sound;
    /// <summary>
    /// Shared by every instance: Trap sets it and any DoSpawn clears it.
    /// </summary>
    [HideInInspector]
    public static bool PauseTraps = false;

    /// <summary>
    /// Setting it paints the SpriteRenderer at once; DoSpawn and the fade read it back as the fully
    /// opaque colour.
    /// </summary>
    public Color CurrentColor
    {
        get { return m_CurrentColor; }
        set { m_CurrentColor = value; GetComponent<SpriteRenderer>().color = value; }
    }

    /// <summary>
    /// Every write reruns OnHealthChanged to retint the sprite, even when the value is unchanged.
    /// </summary>
    public int Health
    {
        get { return m_Health; }
        set { m_Health = value; OnHealthChanged(); }
    }

    /// <summary>
    /// Returns only once the whole fill is done. The coroutine reaches its yield break without ever
    /// yielding a wait, so each nested StartCoroutine also runs to completion inside the call.
    /// </summary>
    void SearchValidPosition(Vector3 StartingPoint)
    {
        StartCoroutine(CoSearchValidPosition(StartingPoint));
    }

    /// <summary>
    /// Flood fill: tests the 3×3 block of tiles around StartingPoint, keeps those that are neither
    /// blocked nor listed, then recurses from each new one. It stops only where tiles are blocked
    /// or already listed. From (0.28, 0.28) it probes x 0.14, 0.28, 0.42 by y 0.14, 0.28, 0.42, and
    /// the centre itself is added on the first call because the list starts empty.
    /// </summary>
    IEnumerator CoSearchValidPosition(Vector3 StartingPoint)
    {
        List<Vector3> NewPositionList = new List<Vector3>();
        float StartPosition_y = -0.14f;
        float StartPosition_x = -0.14f;
        float px_per_tile = 0.14f;
        for (float x = StartPosition_x; x <= px_per_tile; x += px_per_tile)
        {
            for (float y = StartPosition_y; y <= px_per_tile; y += px_per_tile)
            {
                // Rounding to hundredths removes float drift from the added offsets, so a tile
                // reached from different neighbours gives the same vector in the duplicate check.
                float new_x = Mathf.Round((StartingPoint.x + x) * 100.0f) / 100.0f;
                float new_y = Mathf.Round((StartingPoint.y + y) * 100.0f) / 100.0f;
                Vector3 new_pos = new Vector3(new_x, new_y, StartingPoint.z);

                // Here IsValidPosition only tests whether the tile is already listed, which is
                // what ends the recursion.
                if (!IsBlocked(new_pos) && !IsValidPosition(new_pos))
                {
                    ValidPositions.Add(new_pos);
                    NewPositionList.Add(new_pos);
                }
            }
        }
        foreach (Vector3 position in NewPositionList)
        {
            SearchValidPosition(position);
        }
        yield break;
    }

    /// <summary>
    /// Membership test on ValidPositions. Unity's Vector3 == compares approximately, so unrounded
    /// sums such as 0.28 - 0.14 in Move still match a listed tile.
    /// </summary>
    bool IsValidPosition(Vector3 taget_pos)
    {
        foreach (Vector3 v3 in ValidPositions)
        {
            if (v3 == taget_pos)
            {
                return true;
            }
        }
        return false;
    }

    // Use this for initialization
    private void Start()
    {
        // The tile list is built once here and never rebuilt.
        SearchValidPosition(StartPosition);
        FireChildRenderer = GetComponent<SpriteRenderer>();
        anim = GetComponent<Animator>();
        // Stays hidden until the delayed DoSpawn below shows it; LookAtPlayer starts ticking every
        // 0.2 s alongside.
        FireChildRenderer.enabled = false;
        InvokeRepeating("LookAtPlayer", 0.01f, 0.2f);
        TimedSpawn(0.2f);
        MoveCounter = 0;
    }
    // Update is called once per frame
    void Update()
    {
        // The animator's enabled flag records whether the freeze is in effect, so each freeze and
        // thaw is handled once: freezing destroys the particles and cancels the effect invokes,
        // and thawing restarts the effects.
        if (Trapped == false)
        {
            if (MainSetup.FrozenTime == true && GetComponent<Animator>().enabled == true)
            {
                GetComponent<Animator>().enabled = false;
                Destroy(CurrentFlameParticles);
                Destroy(CurrentSmokeParticles);
                CancelInvoke("Fire_Aura");
                CancelInvoke("Fire_Aura_Glow");
                CancelInvoke("Fire_Burst");
            }
            else if (MainSetup.FrozenTime == false && GetComponent<Animator>().enabled == false)
            {
                GetComponent<Animator>().enabled = true;
                InvokeEffects();
            }
        }
        // SmoothDamp never lands exactly on the target, so within 0.0001 the position snaps to it
        // and DoMove ends there.
        if (DoMove == true && MainSetup.FrozenTime == false)
        {
            this.transform.position = Vector3.SmoothDamp(this.transform.position, TargetPosition, ref velocity, smooth_time);
            if (Vector3.Distance(this.transform.position, TargetPosition) < 0.0001f)
            {
                this.transform.position = TargetPosition;
                DoMove = false;
               
            }
        }
        if (DoMove == false && Attacking == false && Trapped == false && DeSpawning == false)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("idle") && MainSetup.FrozenTime == false)
            {
                // Past the threshold, each idle frame has a one-in-three chance of wandering,
                // since Range(0, 3) yields 0, 1 or 2. The counter stays above 1000 until a move is
                // actually taken.
                if (MoveCounter > 1000)
                {
                    int r = UnityEngine.Random.Range(0, 3);
                    if (r == 1)
                    {
                        RandomMove();
                        MoveCounter = 0;
                    }
                }
                MoveCounter += Time.deltaTime / 3;
            }
        }           
    }

    /// <summary>
    /// Picks a listed tile other than the current one whose y is in [0, 0.42), which means the rows
    /// at y 0, 0.14 and 0.28, and which is no more than 0.42 (three tiles) away; it then starts
    /// gliding there.
    /// </summary>
    void RandomMove()
    {
        List<Vector3> valids = new List<Vector3>();
        foreach (Vector3 position in ValidPositions)
        {           
            if (position != this.transform.position && position.y >= 0 && position.y < 0.42f && Vector3.Distance(position, this.transform.position) <= 0.42f)
            {
                valids.Add(position);
            }
        }
        try
        {
            // The int Range upper bound is exclusive, so any candidate may be picked. With no
            // candidate the index is out of range and the catch sends the creature to the origin.
            int rnd_sel = UnityEngine.Random.Range(0, valids.Count);
            TargetPosition = valids[rnd_sel];
        }
        catch (Exception)
        {
            TargetPosition = new Vector3(0, 0, this.transform.position.z);
        }

        DoMove = true;
    }

    void Spawn()
    {        
        TimedSpawn(0);
    }

    /// <summary>
    /// Waits delay seconds on a coroutine, then runs DoSpawn; Start passes 0.2 s and the end of a
    /// fade passes 1 s.
    /// </summary>
    void TimedSpawn(float delay = 0)
    {
        StartCoroutine(CoTimedSpawn(delay));
    }

    IEnumerator CoTimedSpawn(float delay = 0)
    {
        yield return new WaitForSeconds(delay);
        DoSpawn();
    }

    /// <summary>
    /// In LevelManager.DevMode, clicking the creature sends it gliding to the origin.
    /// </summary>
    private void OnMouseDown()
    {
        if (LevelManager.DevMode == true)
        {            
            TargetPosition = new Vector3(0, 0, this.transform.position.z);
            DoMove = true;
        }
    }

    /// <summary>
    /// Respawns where it stands, clears Trapped and glides back to the start tile; health is not
    /// refilled on this path.
    /// </summary>
    public void Free()
    {
        DoSpawn(true);
    }

    /// <summary>
    /// Three repeating effects. UnSpawn and a freeze cancel them by name; DoSpawn and the thaw
    /// restart them.
    /// </summary>
    void InvokeEffects()
    {
        InvokeRepeating("Fire_Aura", 0.01f, 0.07f);
        InvokeRepeating("Fire_Aura_Glow", 0.01f, 0.2f);
        InvokeRepeating("Fire_Burst", 0.01f, 3.5f);
    }

    void DoSpawn(bool free = false)
    {
        // Clears the shared trap pause before the sprite is shown again.
        PauseTraps = false;
        anim.Play("spawn");
        FireChildRenderer.enabled = true;
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        transform.localEulerAngles = new Vector3(0, 0, 0);

        InvokeEffects();

        FireChildRenderer.color = CurrentColor;
        // When not already on the start tile, a coin flip either keeps StartPosition or mirrors it
        // across x, e.g. (0.28, 0.28) to (-0.28, 0.28), and the result is kept for later spawns.
        if (transform.position != StartPosition)
        {
            StartPosition = UnityEngine.Random.Range(0, 2) == 0 ? StartPosition : new Vector3(StartPosition.x * -1, StartPosition.y, StartPosition.z);
        }        
        // A freed creature glides back from where it is. A normal respawn jumps straight to the
        // start tile, with health refilled to 5, which repaints it white.
        if (free == true)
        {
            TargetPosition = StartPosition;
            DoMove = true;
            Trapped = false;
        }
        else
        {
            if (Health < 5)
            {
                Health = 5;
            }
            transform.position = StartPosition;
        }
        LevelManager.PlaySoundAt(flame_sound, this.transform.position);
        DeSpawning = false;
        Fire_Blast();
    }

    /// <summary>
    /// Costs one health, then a fast UnSpawn hides the sprite with no fade and no respawn
    /// scheduled. If the creature stands on a start tile, UnSpawn returns early, but Trapped and
    /// PauseTraps are set anyway.
    /// </summary>
    public void Trap()
    {
        Damage();
        Trapped = true;
        UnSpawn(true);
        PauseTraps = true;
    }

    /// <summary>
    /// Faster fade without the flame burst that the normal fade adds.
    /// </summary>
    public void UnSpawnByWater()
    {
        UnSpawn(false,false,true);        
    }


    public void UnSpawn(bool fast = false, bool unspawn_on_start = false, bool water_collision = false)
    {        
        // No despawn while standing on either start tile, unless unspawn_on_start is true.
        if ((transform.position == StartPosition || transform.position == new Vector3(StartPosition.x * -1, StartPosition.y, StartPosition.z)) && unspawn_on_start == false)
        {
            return;
        }       
        // Counters, movement, attack state and effects are reset before the mode is chosen, so
        // every path drops any pending wander or attack.
        MoveCounter = 0;
        FireballCounter = 0;
        DoMove = false;
        Attacking = false;
        CancelInvoke("Fire_Aura");
        CancelInvoke("Fire_Aura_Glow");
        CancelInvoke("Fire_Burst");
        Destroy(CurrentFlameParticles);
        Destroy(CurrentSmokeParticles);
        // Slow mode fades the sprite through a 0.01 s repeating invoke. Fast mode only hides the
        // renderer and schedules nothing, so the creature stays hidden until Free or another spawn
        // call.
        if (!fast)
        {
            if (!water_collision)
            {
                // Fire_Burst makes a fresh pair of emitters right after the old ones were
                // destroyed; they are parked here and destroyed once the fade is nearly
                // transparent.
                Fire_Burst();
                FlameParticlesToDestroy = CurrentFlameParticles;
                SmokeParticlesToDestroy = CurrentSmokeParticles;
            }
            despawn_t = 0;
            DeSpawning = true;
            InvokeRepeating(water_collision ? "DoQuickUnSpawn" : "DoUnSpawn", 0.01f, 0.01f);
        }
        else
        {            
            FireChildRenderer.enabled = false;
        }
    }

    void DoUnSpawn()
    {
        DoUnSpawnInternal(0.01f);
    }

    void DoQuickUnSpawn()
    {
        DoUnSpawnInternal(0.05f);
    }

    /// <summary>
    /// One fade tick. despawn_t grows by despawn_divider / despawn_duration each time, so at 0.01 s
    /// intervals the normal fade takes about 100 ticks (about 1 s) and the water fade 20 ticks
    /// (about 0.2 s). Color.Lerp clamps t at 1, so once despawn_t reaches 1 the colour becomes
    /// exactly clear; the next tick then cancels both invokes and schedules a respawn 1 s later.
    /// </summary>
    void DoUnSpawnInternal(float despawn_divider)
    {
        if (FireChildRenderer.color != Color.clear)
        {
            FireChildRenderer.color = Color.Lerp(CurrentColor, Color.clear, despawn_t);
            // For an opaque CurrentColor the alpha is 1 - despawn_t, so this fires once despawn_t
            // passes 0.9.
            if (FireChildRenderer.color.a < 0.1f)
            {
                if (FlameParticlesToDestroy != null)
                {
                    Destroy(FlameParticlesToDestroy);
                }
                if (SmokeParticlesToDestroy != null)
                {
                    Destroy(SmokeParticlesToDestroy);
                }
                FireChildRenderer.enabled = false;
            }
            if (despawn_t < 1f)
            {
                despawn_t += (despawn_divider / despawn_duration);
            }
        }
        else
        {            
            CancelInvoke("DoQuickUnSpawn");
            CancelInvoke("DoUnSpawn");
            TimedSpawn(1f);
        }
    }
    
    private void Damage()
    {       
        Health -= 1;        
    }

    /// <summary>
    /// Greys the sprite as health drops, from 225 per channel at 4 down to 125 at 1; 0 or any other
    /// value keeps the current colour.
    /// </summary>
    void OnHealthChanged()
    {
        switch (Health)
        {
            case 1:
                CurrentColor = new Color32(125, 125, 125, 255);                
                break;
            case 2:
                CurrentColor = new Color32(165, 165, 165, 255);                
                break;
            case 3:
                CurrentColor = new Color32(200, 200, 200, 255);
                break;
            case 4:
                CurrentColor = new Color32(225, 225, 225, 255);
                break;
            case 5:
                CurrentColor = Color.white;
                break;
        }
    }

    /// <summary>
    /// Grid step called by other objects. With moving true it chains from the pending
    /// TargetPosition instead of the current spot. The step is refused if the destination is
    /// blocked or unlisted, or if the base tile itself is unlisted, and a refused multi-tile step
    /// retries one tile shorter: a 3-tile push left from (0.28, 0.28) that is refused at x -0.14
    /// tries 2 tiles and can land on (0, 0.28).
    /// </summary>
    public void Move(Vector3 direction, bool moving = false, int tiles = 1)
    {
        if (DeSpawning == true)
        {
            return;
        }
        Vector3 currentPos = moving ? TargetPosition : transform.position;
        // A direction other than the four unit vectors leaves this at the current target, so the
        // call only re-checks that target.
        Vector3 expected_position = TargetPosition;

        if (direction == Vector3.right)
        {
            expected_position = new Vector3(currentPos.x + (0.14f * tiles), currentPos.y, currentPos.z);
        }
        else if (direction == Vector3.left)
        {
            expected_position = new Vector3(currentPos.x - (0.14f * tiles), currentPos.y, currentPos.z);
        }
        else if (direction == Vector3.up)
        {
            expected_position = new Vector3(currentPos.x, currentPos.y + (0.14f * tiles), currentPos.z);
        }
        else if (direction == Vector3.down)
        {
            expected_position = new Vector3(currentPos.x, currentPos.y - (0.14f * tiles), currentPos.z);
        }

        if (IsBlocked(expected_position) || !IsValidPosition(expected_position) || !IsValidPosition(currentPos))
        {
            if (tiles > 1)
            {
                Move(direction, moving, tiles - 1);
            }
            return;
        }

        TargetPosition = expected_position;
        DoMove = true;        
    }

    /// <summary>
    /// TurnToPlayer sets y to 180 to face right and 0 to face left; this reads that back with 1
    /// degree of slack.
    /// </summary>
    bool IsFacingRight()
    {
        return Mathf.Abs(transform.localEulerAngles.y - 180) < 1f;
    }
    
    void TurnToPlayer()
    {
        if (BraveLord != null)
        {
            if (BraveLord.transform.position.x > transform.position.x)
            {
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 180, transform.localEulerAngles.z);
            }
            else if (BraveLord.transform.position.x < transform.position.x)
            {
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0, transform.localEulerAngles.z);
            }
        }
    }

    /// <summary>
    /// True when the player's x is between 0.04 and 0.57 on either side of the origin, so a player
    /// within 0.04 of the centre line or beyond 0.57 is out of range. Called only after
    /// LookAtPlayer has found the player.
    /// </summary>
    bool InRageRange()
    {
        float max = 0.1f + 0.47f;
        float min = 0.04f;
        if (BraveLord.transform.position.x >= -max)
        {
            if (BraveLord.transform.position.x <= -min)
            {
                return true;
            }
        }
        if (BraveLord.transform.position.x >= min)
        {
            if (BraveLord.transform.position.x <= max)
            {
                return true;
            }
        }       
        return false;
    }

    /// <summary>
    /// Runs every 0.2 s from Start. It looks the player up by tag until found, then, while the
    /// creature stands still, faces the player; when idle and in range, each tick counts toward an
    /// attack, and two counted ticks start one.
    /// </summary>
    void LookAtPlayer()
    {
        if (MainSetup.FrozenTime == true)
        {
            return;
        }

        if (BraveLord == null)
        {
            GameObject temp_object = GameObject.FindWithTag("Player");
            if (temp_object != null)
            {
                BraveLord = temp_object.GetComponent<BraveLordController>();
            }
        }
        if (BraveLord != null)
        {
             if (DoMove == false)
            {
                TurnToPlayer();
                if (DoMove == false && Attacking == false && Trapped == false && DeSpawning == false)
                {
                    if (anim.GetCurrentAnimatorStateInfo(0).IsName("idle"))
                    {
                        if (InRageRange() == true)
                        {
                            FireballCounter += 1;
                        }
                    }
                }
                // The attack goes ahead only while two or fewer objects tagged bullet have
                // Fireball in their name; the counter resets either way.
                if (FireballCounter > 1)
                {
                    // check if there are 3 fireball out before attacking
                    int fireballs = 0;
                    GameObject[] bullets = GameObject.FindGameObjectsWithTag("bullet");
                    foreach (GameObject bullet in bullets)
                    {
                        if (bullet.name.Contains("Fireball"))
                        {
                            fireballs += 1;
                        }
                    }
                    if (fireballs <= 2)
                    {
                        // A player on the right half (x >= 0) sends the creature to the left
                        // station, from where CoShootFireball starts the fireball rightward.
                        Attack(BraveLord.transform.position.x >= 0);
                    }                    
                    FireballCounter = 0;
                }
            }                       
        }
    }

    void Attack(bool ToRight)
    {
        StartCoroutine(CoAttack(ToRight));
    }

    /// <summary>
    /// Heads for the chosen station only if it is within 0.6; otherwise it gives up and glides to
    /// (0, 0.28). It polls every 0.3 s until within 0.03, aborts if another move changed
    /// TargetPosition meanwhile, and otherwise faces the player and plays attack. Attacking stays
    /// true afterwards until CoShootFireball clears it.
    /// </summary>
    IEnumerator CoAttack(bool ToRight)
    {
        Attacking = true;
        Vector3 NewTargetPosition = new Vector3(ToRight ? AttackPositionLeft.x : AttackPositionRight.x, ToRight ? AttackPositionLeft.y : AttackPositionRight.y, this.transform.position.z);
        if (Vector3.Distance(this.transform.position, NewTargetPosition) <= 0.6f)
        {
            TargetPosition = NewTargetPosition;
            DoMove = true;
        }
        else
        {
            TargetPosition = new Vector3(0, 0.28f, this.transform.position.z);
            DoMove = true;
            Attacking = false;
            yield break;
        }
        while (Vector3.Distance(this.transform.position, TargetPosition) > 0.03f)
        {
            yield return new WaitForSeconds(0.3f);
        }
        if (TargetPosition != AttackPositionLeft && TargetPosition != AttackPositionRight)
        {
            Attacking = false;
            yield break;
        }
        TurnToPlayer();
        anim.Play("attack");
    }

    void ShootFireball()
    {
        StartCoroutine(CoShootFireball());
    }

    /// <summary>
    /// Spawns a fireball at the creature, aimed right when it stands on the left half (x &lt;= 0),
    /// then holds position for 3 to 4.5 s before wandering off. With no player known it skips
    /// straight to that last step, and if UnSpawn cleared Attacking during the wait, no move
    /// follows.
    /// </summary>
    IEnumerator CoShootFireball()
    {
        if (BraveLord != null)
        {
            Transform fireballTransform = Instantiate(FireballPrefab, transform.position, Quaternion.identity);

            Fireball_Controller fireball = fireballTransform.GetComponent<Fireball_Controller>();
            fireball.BraveLord = BraveLord;
            fireball.StartToRight = transform.position.x <= 0;

            LevelManager.PlaySoundAt(flame_sound, this.transform.position);          
            yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 4.5f));

        }
        if (Attacking == true)
        {
            Attacking = false;
            RandomMove();
        }
    }

    /// <summary>
    /// One-off flame puff at spawn, 0.03 below the creature. It is placed in world space and left
    /// unparented, so it stays where the spawn happened; it runs for 2 s.
    /// </summary>
    void Fire_Blast()
    {
        GameObject AppearFlameEmitter = (GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Burning Flames", typeof(GameObject)), new Vector3(transform.position.x, transform.position.y - 0.03f), Quaternion.identity);
        Particles2D particles_controller = AppearFlameEmitter.GetComponent<Particles2D>();
        particles_controller.radius = 0.09f;
        particles_controller.rate = 100;
        particles_controller.maxParticles = 8;
        particles_controller.Duration = 2f;
        particles_controller.Begin();
    }

    /// <summary>
    /// Every 3.5 s while visible and unfrozen. Flame density follows health: the rate is 20 ×
    /// Health and the cap 8 × Health, so 100 and 40 at full health, 20 and 8 at one.
    /// </summary>
    void Fire_Burst()
    {
        if (FireChildRenderer.enabled == false || MainSetup.FrozenTime == true)
        {
            return;
        }

        // create fire particles
        CurrentFlameParticles = (GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Burning Flames", typeof(GameObject)), Vector3.zero, Quaternion.identity);
        CurrentFlameParticles.transform.parent = transform;
        CurrentFlameParticles.transform.localScale = Vector3.one;
        CurrentFlameParticles.transform.localPosition = new Vector3(0, -0.03f);
        CurrentFlameParticles.GetComponent<Particles2D>().radius = 0.075f;
        CurrentFlameParticles.GetComponent<Particles2D>().rate = 20 * this.Health;
        CurrentFlameParticles.GetComponent<Particles2D>().maxParticles = 8 * this.Health;
        CurrentFlameParticles.GetComponent<Particles2D>().Begin();

        // create smoke particles
        CurrentSmokeParticles = (GameObject)Instantiate(Resources.Load("Prefabs/Emitters/Burning Smoke", typeof(GameObject)), Vector3.zero, Quaternion.identity);
        CurrentSmokeParticles.transform.parent = transform;
        CurrentSmokeParticles.transform.localScale = Vector3.one;
        CurrentSmokeParticles.transform.localPosition = new Vector3(0, -0.03f);
        CurrentSmokeParticles.GetComponent<Particles2D>().Begin();

    }

    /// <summary>
    /// Every 0.07 s while visible, unfrozen and outside the spawn animation, places a copy of the
    /// current sprite frame behind the creature, jittered by up to 0.015 and scaled 1.25 times by
    /// the creature's own scale.
    /// </summary>
    void Fire_Aura()
    {
        if (FireChildRenderer.enabled == false || anim.GetCurrentAnimatorStateInfo(0).IsName("spawn") || MainSetup.FrozenTime == true)
        {
            return;
        }

        Transform NewAura = Instantiate(FireAura_Effect, Vector3.zero, Quaternion.identity);
        NewAura.transform.parent = this.transform;
        float power = 0.015f;
        NewAura.transform.localPosition = new Vector3(UnityEngine.Random.Range(-power, power), UnityEngine.Random.Range(-power, power), 0.01f);
        NewAura.transform.localScale = new Vector3(NewAura.transform.localScale.x * this.transform.localScale.x * 1.25f, NewAura.transform.localScale.y * this.transform.localScale.y * 1.25f, NewAura.transform.localScale.z);
        NewAura.GetComponent<SpriteRenderer>().sortingOrder = -1;
        NewAura.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
    }

    /// <summary>
    /// Same as Fire_Aura but every 0.2 s, with wider jitter of 0.028 and no enlargement; only x
    /// takes the creature's scale.
    /// </summary>
    void Fire_Aura_Glow()
    {
        if (GetComponent<Renderer>().enabled == false || anim.GetCurrentAnimatorStateInfo(0).IsName("spawn") || MainSetup.FrozenTime == true)
        {
            return;
        }

        Transform NewAura = Instantiate(FireAura_Effect, Vector3.zero, Quaternion.identity);
        NewAura.transform.parent = this.transform;
        float power = 0.028f;
        NewAura.transform.localPosition = new Vector3(UnityEngine.Random.Range(-power, power), UnityEngine.Random.Range(-power, power), 0.01f);
        NewAura.transform.localScale = new Vector3(NewAura.transform.localScale.x * this.transform.localScale.x, NewAura.transform.localScale.y, NewAura.transform.localScale.z);
        NewAura.GetComponent<SpriteRenderer>().sortingOrder = -1;
        NewAura.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
    }

    /// <summary>
    /// Blocked test on the pending target.
    /// </summary>
    bool IsBlocked()
    {
        return this.IsBlocked(TargetPosition);
    }

    // test collision with any object tagged as wall
    bool IsBlocked(Vector3 target_pos)
    {
        // A 0.02-radius probe reaches only colliders at the tile centre, well inside a 0.14 tile.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(target_pos, 0.02f);
        foreach (Collider2D collider in hitColliders)
        {
            if (collider.gameObject.tag == "block")
            {
                return true;
            }
        }        
        return false;
    }

    /// <summary>
    /// Only plays the flame sound with randomised settings; bullets leave health and state
    /// untouched.
    /// </summary>
    public void OnBulletHit()
    {
        LevelManager.PlaySoundAt(flame_sound, this.transform.position, UnityEngine.Random.Range(1.8f, 2f), 0.7f);
    }

    /// <summary>
    /// Contact kills the player only when the creature is visible, not fading and not trapped, and
    /// the player has no magic shield. The creature then fades out even on a start tile, because
    /// unspawn_on_start is true.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "player_hitbox" && DeSpawning == false && FireChildRenderer.enabled == true)
        {
            BraveLordController controller = other.transform.root.gameObject.GetComponent<BraveLordController>();
            if (!controller.ItemEffects.MagicShield_Enabled && Trapped == false)
            {
                DoMove = false;
                UnSpawn(false,true);
                controller.BurningDeath = true;
                controller.Kill(IsFacingRight());
                // knock-back                
                float power = 20;
                // The force is applied to this creature's own body, along the player's current
                // direction of travel; a player standing still gives a zero vector and no push.
                Rigidbody2D brave_rb = controller.GetComponent<Rigidbody2D>();
                Vector2 p = brave_rb.velocity.normalized * power;
                GetComponent<Rigidbody2D>().AddForce(p);
            }
        }
    }

}
