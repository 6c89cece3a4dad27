/*
 * Runs a boss or puzzle projectile: each frame it destroys itself once MainSetup.Explosion is set,
 * and pauses or resumes its Rigidbody2D and Animator to follow MainSetup.FrozenTime. Break starts
 * CoBreak, which knocks a seed into a spinning fall, can burst aura particles, and then starts the
 * repeating fade in CoDisappear. The fade and the aura burst both wait while time is frozen.
 */
using UnityEngine;
using System.Collections;

// Holds universal methods and properties for bosses/puzzles projectiles ("free bullets")
public class FreeBullet : MonoBehaviour
{
    public FreeBulletTypes FreeBulletType;
    public GameObject Glow;
    public float Speed;

    /// <summary>
    /// Set at the very start of CoBreak, before any wait, so FreeBulletCollision ignores further
    /// hits while the break plays out.
    /// </summary>
    [HideInInspector]
    public bool broken;
    [HideInInspector]
    public bool Frozen;

    /// <summary>
    /// Captured when a freeze begins and written back when it ends; a saved speed of zero makes the
    /// projectile destroy itself on unfreeze instead.
    /// </summary>
    Vector2 savedVelocity;
    float savedAngularVelocity;

    public Transform Effect;

    void Update()
    {
        if (MainSetup.Explosion)
            Destroy(gameObject);

        // Frozen keeps this branch to one run per freeze, and turning simulation off keeps gravity
        // and collisions from moving the projectile during the pause.
        if (!Frozen && GetComponent<Rigidbody2D>().simulated && MainSetup.FrozenTime)
        {
            savedVelocity = GetComponent<Rigidbody2D>().velocity;
            savedAngularVelocity = GetComponent<Rigidbody2D>().angularVelocity;
            GetComponent<Rigidbody2D>().simulated = false;
            Frozen = true;

            if (GetComponent<Animator>() != null)
                GetComponent<Animator>().enabled = false;
        }

        else if (Frozen && !MainSetup.FrozenTime)
        {
            Frozen = false;

            if (Mathf.Abs(savedVelocity.magnitude) <= 0.0f)
                Destroy(gameObject);

            else
            {
                GetComponent<Rigidbody2D>().simulated = true;
                GetComponent<Rigidbody2D>().velocity = savedVelocity;
                GetComponent<Rigidbody2D>().angularVelocity = savedAngularVelocity;
            }

            if (GetComponent<Animator>() != null)
                GetComponent<Animator>().enabled = true;
        }
    }

    public void Break()
    {
        StartCoroutine(CoBreak());
    }

    public IEnumerator CoBreak()
    {
        broken = true;

        if (FreeBulletType == FreeBulletTypes.Seed)
        {
            tag = "broken_bullet";

            // Side comes from horizontal velocity; with an x speed of exactly zero,
            // Random.Range(0, 2) returns 0 or 1 and decides.
            bool GoingLeft = GetComponent<Rigidbody2D>().velocity.x < 0 ? true : false;
            if (GetComponent<Rigidbody2D>().velocity.x == 0)
                GoingLeft = Random.Range(0, 2) == 1 ? true : false;

            GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
            GetComponent<Renderer>().sortingOrder = 5;
            GetComponent<Rigidbody2D>().gravityScale = 1;
            GetComponent<Rigidbody2D>().angularVelocity = 500;
            GetComponent<Rigidbody2D>().AddForce(Vector3.up * 80);
            // The push goes against the travel direction, so a seed moving left (negative x) is
            // pushed right and arcs back as it falls with gravity scale 1.
            GetComponent<Rigidbody2D>().AddForce((GoingLeft == true ? Vector3.right : Vector3.left) * 25);

            yield return new WaitForSeconds(0.05f);
        }

        if (Effect != null)
            EffectAuraBurst();

        Disappear();
    }

    // make bullet dissappear
    void Disappear()
    {
        // Seeds and any type not in the switch tick every 0.015 s, and magic sphere zaps every
        // 0.003 s, so zaps fade faster.
        float InvokeFrequency = 0.015f;

        switch (FreeBulletType)
        {
            case FreeBulletTypes.Seed:
                InvokeFrequency = 0.015f;
                break;
            case FreeBulletTypes.MagicSphereZap:
                InvokeFrequency = 0.003f;
                break;
        }

        InvokeRepeating("CoDisappear", 0.001f, InvokeFrequency);
    }

    // make bullet dissappear
    void CoDisappear()
    {
        // Returning keeps the repeating invoke alive, so the fade resumes where it stopped.
        if (MainSetup.FrozenTime)
            return;

        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        if (sprite.color.a > 0)
        {
            // Each tick removes 0.05 alpha, so an opaque sprite needs 20 ticks, about 0.3 s at
            // 0.015 s. The glow loses only 0.01 per tick, and the object is destroyed once the
            // sprite's alpha reaches zero.
            sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, sprite.color.a - 0.05f);

            if (Glow != null)
            {
                SpriteRenderer GlowRenderer = Glow.GetComponent<SpriteRenderer>();
                GlowRenderer.color = new Color(GlowRenderer.color.r, GlowRenderer.color.g, GlowRenderer.color.b, GlowRenderer.color.a - 0.01f);
            }

        }
        else
            Destroy(gameObject);
    }

    // burst magic sphere auras
    void EffectAuraBurst()
    {
        StartCoroutine(CoEffectAuraBurst());
    }

    // burst magic sphere auras
    IEnumerator CoEffectAuraBurst()
    {
        // Runs for i = 0 through 5, spawning six auras 0.03 s apart.
        for (float i = 0f; i <= 5f; ++i)
        {
            while (MainSetup.FrozenTime)
                yield return new WaitForSeconds(0.01f);

            EffectAura();
            yield return new WaitForSeconds(0.03f);
        }
    }

    // spawn a magic sphere aura "particle"
    void EffectAura()
    {
        Transform Aura = Instantiate(Effect, Vector3.zero, Quaternion.identity);
        // The aura has no parent, so localPosition is its world position, within 0.06 units of the
        // projectile on each axis.
        Aura.transform.localPosition = new Vector3(transform.position.x + Random.Range(-0.06f, 0.06f), transform.position.y + Random.Range(-0.06f, 0.06f), 0);
    }
}
