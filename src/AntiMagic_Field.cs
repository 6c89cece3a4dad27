/*
 * Runs a field effect as a timed state machine: it idles with no sprite, randomly bursts into a
 * zap animation, and after two zap cycles plays a faster wave whose frames resize a circle
 * collider and fade the sprite. Update starts the coroutine on the first frame or on
 * ResetRuntimeAnimator and hides the sprite while time is frozen. The coroutine makes every state
 * change and waits anim_speed seconds between ticks.
 */
using UnityEngine;
using System.Collections;

public class AntiMagic_Field : MonoBehaviour {

    enum Action { Idle = 0, Zaps = 1, Wave = 2}
    Action CurrentAction;

    bool RuntimeAnimatorEnabled;
    [HideInInspector]
    public bool ResetRuntimeAnimator;

    float anim_speed = 0.05f;
    float base_anim_speed;
    int current_frame, zaps_count;

    SpriteRenderer CurrentRenderer;
    public SpriteRenderer BraveLordRenderer;
    public CircleCollider2D FieldCollider;
    public Sprite[] ZapsFrames;
    public Sprite[] WaveFrames;
    public float[] FieldSizes;

    public AudioClip zaps_sound, wave_sound;

    void Start ()
    {
        RuntimeAnimatorEnabled = false;
        ResetRuntimeAnimator = false;

        CurrentRenderer = GetComponent<SpriteRenderer>();

        base_anim_speed = anim_speed;
    }

    void Update ()
    {
        // The collider is live only while a wave frame is actually on screen.
        FieldCollider.enabled = CurrentAction == Action.Wave && CurrentRenderer.sprite != null;

        if( MainSetup.FrozenTime && CurrentRenderer.sprite != null )
            CurrentRenderer.sprite = null;

        // Setting ResetRuntimeAnimator stops the running coroutine and starts a fresh one back at
        // Idle.
        if( !RuntimeAnimatorEnabled || ResetRuntimeAnimator )
        {
            RuntimeAnimatorEnabled = true;
            ResetRuntimeAnimator = false;
            CurrentAction = Action.Idle;

            StopAllCoroutines();
            StartCoroutine(RuntimeAnimator());
        }
    }

    IEnumerator RuntimeAnimator ()
    {
        // When this gate is closed the wait below still runs, so the animation holds its frame and
        // resumes from it.
        while( RuntimeAnimatorEnabled )
        {
            if( !MainSetup.FrozenTime && BraveLordRenderer.enabled && CurrentRenderer != null && !DialogueController.Running && !DialogueController.ShopTextRunning && TrapController.IsOn )
            {
                switch( CurrentAction )
                {
                    case Action.Idle:
                        if( CurrentRenderer.sprite != null )
                        {
							CurrentRenderer.sprite = null;
							CurrentRenderer.color = new Color(CurrentRenderer.color.r, CurrentRenderer.color.g, CurrentRenderer.color.b, 1f);
                        }

                        // Integer Random.Range excludes the max and gives 50 outcomes, so this is
                        // a 1-in-50 chance per tick, about once every 2.5 s at 0.05 s ticks.
                        if( Random.Range(0, 50) == 1 )
                        {
                            current_frame = 0;
                            CurrentAction = Action.Zaps;
                        }
                    break;

                    case Action.Zaps:
                        CurrentRenderer.sprite = ZapsFrames[current_frame];
                        current_frame = current_frame == ZapsFrames.Length-1 ? 0 : current_frame+1;

                        // Null entries in ZapsFrames show nothing and play no sound.
                        if( CurrentRenderer.sprite != null )
                            LevelManager.PlaySoundAt(zaps_sound, transform.position, 1.1f);

                        // Checked after advancing, so this counts once per pass through the
                        // frames; two passes start the wave.
                        if( current_frame == ZapsFrames.Length-1 ) zaps_count++;

                        if( zaps_count >= 2 )
                        {
                            zaps_count = 0;
                            current_frame = 0;

                            anim_speed = 0.015f;
                            CurrentAction = Action.Wave;

                            LevelManager.PlaySoundAt(wave_sound, transform.position, 1.2f);
                        }
                    break;

                    case Action.Wave:
                        CurrentRenderer.sprite = WaveFrames[current_frame];

                        // FieldSizes is indexed with the wave frame, so it needs at least as many
                        // entries as WaveFrames.
                        FieldCollider.radius = FieldSizes[current_frame];

                        // Alpha falls by 0.13 per wave frame, e.g. 1 to 0.48 after four frames;
                        // the Idle branch sets it back to 1 when it clears the sprite.
                        CurrentRenderer.color += new Color(0f,0f,0f, -0.13f);

                        if( current_frame == WaveFrames.Length-1 )
                        {
                            current_frame = 0;
                            CurrentAction = Action.Idle;
                            anim_speed = base_anim_speed;
                        }

                        else
                        {
                            current_frame++;
                        }
                    break;
                }
            }

            yield return new WaitForSeconds(anim_speed);
        }
    }
}
