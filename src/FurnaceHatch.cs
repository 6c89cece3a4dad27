/*
 * Shows the furnace hatch only while closed, picking a closed sprite from the parent Furnace's
 * temperature, and shakes it around its start position when it closes.
 */
using UnityEngine;

public class FurnaceHatch : MonoBehaviour
{
    [HideInInspector]
    public bool Closed;

    public Sprite[] Sprites;

    Vector3 original_position;
    float shake_decay;
    float shake_intensity;
    SpriteRenderer hatch_renderer;

    public AudioClip open_sound;
    public AudioClip close_sound;

    // shake the floor!
    public void Shake(float intensity = 0.015f, float decay = 0.00045f)
    {
        // Calls during a running shake are ignored; the defaults decay to zero in 34 ticks of 0.01
        // s.
        if (shake_intensity == 0)
        {
            original_position = transform.position;
            shake_intensity = intensity;
            shake_decay = decay;
            InvokeRepeating("DoShaking", 0.001f, 0.01f);
        }
    }

    // shaking movements
    void DoShaking()
    {
        if (shake_intensity > 0 && !MainSetup.FrozenTime)
        {
            transform.position = original_position + Random.insideUnitSphere * shake_intensity;
            shake_intensity -= shake_decay;

            if (shake_intensity <= 0)
            {
                transform.position = original_position;
                shake_intensity = 0;
                // CancelInvoke with no name stops every invoke on this component.
                CancelInvoke();
            }
        }
    }

    #region default

    void Start()
    {
        Closed = false;
        hatch_renderer = GetComponent<SpriteRenderer>();
        // Hidden at start, since an open hatch is shown by not drawing it.
        hatch_renderer.enabled = false;

    }

    // close hatch and burst flames
    public void Close()
    {
        Closed = true;

        // Needs the hatch to be a direct child of a Furnace. Temperature 25 picks Sprites[1], 50
        // picks Sprites[2], 75 or 100 picks Sprites[3], and 0 picks Sprites[0].
        int temperature = transform.parent.GetComponent<Furnace>().Temperature;

        // set closed hatch sprite depending of temperature
        if (temperature > 0 && temperature < 30)
            hatch_renderer.sprite = Sprites[1];
        else if (temperature >= 30 && temperature <= 50)
            hatch_renderer.sprite = Sprites[2];
        else if (temperature > 50)
            hatch_renderer.sprite = Sprites[3];
        else
            hatch_renderer.sprite = Sprites[0];

        hatch_renderer.enabled = true;

        Shake();
        LevelManager.PlaySoundAt(close_sound, transform.position, 1.8f, 0.5f);
    }

    // open hatch and disable flames
    public void Open()
    {
        Closed = false;
        // Furnace reads Closed to decide whether the inside glow shows and how dense the smoke is.
        hatch_renderer.enabled = false;
        LevelManager.PlaySoundAt(open_sound, transform.position, 1.3f, 0.5f);
    }

    #endregion
}
