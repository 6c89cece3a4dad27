/*
 * Fades a sprite from invisible up to MaxOpacity, back down to zero, and then destroys its object.
 * Both fades pause while MainSetup.FrozenTime is set.
 */
using UnityEngine;
using System.Collections;

//Summon effect fading in an out
public class SummonEffect : MonoBehaviour 
{
    public float MaxOpacity = 0f;
    private SpriteRenderer EffectRenderer;

	void Awake () 
    {
        EffectRenderer = GetComponent<SpriteRenderer>();
        // Alpha starts at zero so that nothing shows before the fade-in begins.
        EffectRenderer.color = new Color (EffectRenderer.color.r, EffectRenderer.color.g, EffectRenderer.color.b, 0f);
	}

    IEnumerator Start ()
    {
        
        // Alpha rises by about one unit per 0.1 s of frame time, e.g. MaxOpacity 0.5 takes about
        // 0.05 s. WaitForSeconds resumes no sooner than the next frame.
        for (float i = 0; i <= MaxOpacity; i += (Time.deltaTime / 0.099989995f))
        {
            while (MainSetup.FrozenTime) yield return new WaitForSeconds(0.01f);
            EffectRenderer.color = new Color(EffectRenderer.color.r, EffectRenderer.color.g, EffectRenderer.color.b, i);
            yield return new WaitForSeconds(0.003f);
        }
        // Snaps to MaxOpacity because the last step may stop below it.
        EffectRenderer.color = new Color(EffectRenderer.color.r, EffectRenderer.color.g, EffectRenderer.color.b, MaxOpacity);

        // The fade-out is slower, at about one unit of alpha per 0.167 s.
        for (float i = MaxOpacity; i >= 0; i -= (Time.deltaTime / 0.16665f))
        {
            while (MainSetup.FrozenTime) yield return new WaitForSeconds(0.01f);
            EffectRenderer.color = new Color(EffectRenderer.color.r, EffectRenderer.color.g, EffectRenderer.color.b, i);
            yield return new WaitForSeconds(0.005f);
        }
        EffectRenderer.color = new Color(EffectRenderer.color.r, EffectRenderer.color.g, EffectRenderer.color.b, 0f);
        Destroy(gameObject);
    }



}
