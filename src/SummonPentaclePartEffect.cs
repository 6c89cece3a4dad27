/*
 * Repeatedly spawns faded copies of this object's sprite as children, giving it a drifting aura
 * and a tighter glow. Each copy uses a SummonEffect that fades it and then destroys it.
 */
using UnityEngine;

//pentacles summoned effect
public class SummonPentaclePartEffect : MonoBehaviour 
{

    public Transform Ghost_Effect;
    public float Opacity;
    public bool HiddenSprite = true;

	void Start () 
    {
	    // Both spawners fire every 0.04 s after a 0.01 s start.
	    InvokeRepeating("Ghost_Aura",0.01f,0.04f);
        InvokeRepeating("Ghost_Aura_Glow", 0.01f, 0.04f);      
        // Only alpha is zeroed and the renderer stays enabled, so the spawners still make copies
        // while the original sprite is invisible.
        if (HiddenSprite) GetComponent<SpriteRenderer>().color = new Color (GetComponent<SpriteRenderer>().color.r, GetComponent<SpriteRenderer>().color.g, GetComponent<SpriteRenderer>().color.b, 0f);	    
	}
	
    void Ghost_Aura()
    {
        // Stops spawning while the renderer is disabled or time is frozen.
        if (!GetComponent<Renderer>().enabled || MainSetup.FrozenTime) return;
        // Ghost_Effect must carry SummonEffect and SpriteRenderer, because their results are used
        // without checks.
        Transform Anim = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
        Anim.transform.parent = transform;
        float DriftVal = 0.02f;
        // Offsets on each axis fall within ±0.02, e.g. (0.013, -0.007), and z 0.01 places the copy
        // behind the original.
        Anim.transform.localPosition = new Vector3(Random.Range(-DriftVal, DriftVal), Random.Range(-DriftVal, DriftVal), 0.01f);
        Anim.GetComponent<SummonEffect>().MaxOpacity = Opacity;
        // The aura copy is 10% larger than the parent on x and y.
        Anim.transform.localScale = new Vector3(Anim.transform.localScale.x * transform.localScale.x * 1.1f, Anim.transform.localScale.y * transform.localScale.y * 1.1f, Anim.transform.localScale.z);
        Anim.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
        // One sorting order lower draws the copy behind the source sprite.
        Anim.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder - 1;
    }

    void Ghost_Aura_Glow()
    {
        if (!GetComponent<Renderer>().enabled || MainSetup.FrozenTime) return;
        Transform Anim = Instantiate(Ghost_Effect, Vector3.zero, Quaternion.identity);
        Anim.transform.parent = transform;
        // The glow drifts less, within ±0.005.
        float DriftVal = 0.005f;
        Anim.transform.localPosition = new Vector3(Random.Range(-DriftVal, DriftVal), Random.Range(-DriftVal, DriftVal), 0.01f);        
        Anim.GetComponent<SummonEffect>().MaxOpacity = Opacity;
        // Only x takes the parent's scale here, with no 10% enlargement.
        Anim.transform.localScale = new Vector3(Anim.transform.localScale.x * transform.localScale.x, Anim.transform.localScale.y, Anim.transform.localScale.z);
        Anim.GetComponent<SpriteRenderer>().sprite = transform.GetComponent<SpriteRenderer>().sprite;
        Anim.GetComponent<Renderer>().sortingOrder = GetComponent<Renderer>().sortingOrder - 1;
    }


}
