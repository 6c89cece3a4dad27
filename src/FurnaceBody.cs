/*
 * Shakes the furnace body around its start position and swaps between its open and closed sprites,
 * optionally dragging the hatch along and playing a rattle on each step.
 */
using UnityEngine;

public class FurnaceBody : MonoBehaviour
{
    public Sprite[] Sprites;
    public GameObject Hatch;
    Vector3 original_position;
    float shake_decay;
    public float shake_intensity;
    SpriteRenderer body_renderer;

    public AudioClip shake_sound;

    // shake the floor!
    public void Shake(float intensity = 0.012f, float decay = 0.00035f, bool shake_hatch = false)
    {
        // Calls during a running shake are ignored; the start position recorded here is where the
        // body returns.
        if (shake_intensity == 0)
        {
            original_position = transform.position;
            shake_intensity = intensity;
            shake_decay = decay;
            // Ticks every 0.01 s; Furnace's 0.010 intensity with 0.00025 decay gives 40 ticks, the
            // defaults about 35.
            InvokeRepeating(shake_hatch ? "DoShakingWithHatch" : "DoShakingNoHatch", 0.001f, 0.01f);
        }
    }

    // do shaking with hatch shake
    void DoShakingWithHatch()
    {
        DoShaking(true);
    }

    // do shaking without hatch shake
    void DoShakingNoHatch()
    {
        DoShaking(false);
    }

    // shaking movements
    void DoShaking(bool shake_hatch = false)
    {
        // Ticks during frozen time do nothing, so the shake pauses rather than ends.
        if (shake_intensity > 0 && !MainSetup.FrozenTime)
        {
            transform.position = original_position + Random.insideUnitSphere * shake_intensity;
            shake_intensity -= shake_decay;

            if (shake_intensity <= 0)
            {
                transform.position = original_position;
                shake_intensity = 0;
                // CancelInvoke with no name stops every invoke on this component, ending the loop.
                CancelInvoke();
            }

            if (shake_hatch)
            {
                LevelManager.PlaySoundAt(shake_sound, transform.position, Random.Range(0.7f, 0.9f), 0.5f, 1);
                // The hatch follows the body's x and y but keeps its own z, so on the final tick
                // it also lands on the restored position.
                Hatch.transform.position = new Vector3(transform.position.x, transform.position.y, Hatch.transform.position.z);
            }
        }
    }

    #region default

    void Start()
    {
        body_renderer = GetComponent<SpriteRenderer>();
    }

    // open body
    public void Open()
    {
        Shake();
        body_renderer.sprite = Sprites[0];
    }

    // close body
    public void Close()
    {
        Shake();
        body_renderer.sprite = Sprites[1];
    }

    #endregion
}
