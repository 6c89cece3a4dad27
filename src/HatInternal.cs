using UnityEngine;

/// <summary>
/// Per-hat settings and hooks, with special cases chosen by the GameObject's name. Start switches
/// the BraveLordController's top collider off for the Rugby Helmet and on for other hats, then runs
/// OnFit. The To* methods swap facing sprites unless Fixed, and OnFit and OnRemoved apply and undo
/// the Goblin Hat's shop price change.
/// </summary>
public class HatInternal : MonoBehaviour {

    public Sprite SpriteRight, SpriteFront, Sprite3_4, SpriteGib;
    public bool Fixed;
    public bool Removes;
    public bool BreaksBullets;
    public Vector2 GotKeyPosFix = new Vector2(0, 0);
    public bool CoversGotKey;
    public AudioClip break_sound;

    // Use this for initialization
    void Start ()
    {
        if (name == "Rugby Helmet") transform.root.GetComponent<BraveLordController>().top_collider.enabled = false;
        else transform.root.GetComponent<BraveLordController>().top_collider.enabled = true;
        OnFit();
    }

    /// <summary>
    /// Tints the hat to the root sprite's colour and shows or hides it and its children, skipping
    /// children whose names contain Clone.
    /// </summary>
    public void RendererEnabled(bool renderer_visible)
    {
        GetComponent<SpriteRenderer>().enabled = renderer_visible;
        GetComponent<SpriteRenderer>().color = transform.root.GetComponent<BraveLordController>().GetComponent<SpriteRenderer>().color;
        foreach (Transform child in transform)
            if (!child.name.Contains("Clone")) child.GetComponent<SpriteRenderer>().enabled = renderer_visible;
    }

    public void ToRight()
    {
        // Fixed hats keep whatever sprite they have; the same rule holds in ToFront and To3_4.
        if (GetComponent<SpriteRenderer>().sprite != SpriteRight && !Fixed)
            GetComponent<SpriteRenderer>().sprite = SpriteRight;
    }

    public void ToFront()
    {
        if (GetComponent<SpriteRenderer>().sprite != SpriteFront && !Fixed)
            GetComponent<SpriteRenderer>().sprite = SpriteFront;
    }

    public void To3_4()
    {
        if (GetComponent<SpriteRenderer>().sprite != Sprite3_4 && !Fixed)
            GetComponent<SpriteRenderer>().sprite = Sprite3_4;
    }

    /// <summary>
    /// Hides the hands when CoversGotKey is set, then shifts the hat by GotKeyPosFix, plus the
    /// parent's local z on the z axis; each call adds the offset again.
    /// </summary>
    public void GotKey_Fixes()
    {
        if (CoversGotKey) transform.root.GetComponent<BraveLordController>().Hands.transform.localScale = Vector3.zero;
        transform.localPosition += new Vector3(GotKeyPosFix.x, GotKeyPosFix.y, transform.parent.transform.localPosition.z);
    }

    public void BreakSound()
    {
        // Plays only for hats with BreaksBullets set.
        if (BreaksBullets) LevelManager.PlaySoundAt(break_sound, transform.position, 1.2f);
    }

    public void OnBreak()
    {
        // Restores the top collider that Start turned off for the Rugby Helmet.
        if (name == "Rugby Helmet") transform.root.GetComponent<BraveLordController>().top_collider.enabled = true;
    }

    // Settings for When the hat is on
    public void OnFit()
    {
        // Without a shop-tagged object in the scene, the Goblin Hat does nothing here.
        if (name == "Goblin Hat")
        {
            GameObject Shop = GameObject.FindWithTag("shop");
            if (Shop != null)
            {
                Shop.GetComponent<ShopController>().ReloadPrices(true);
                transform.root.GetComponent<BraveLordController>().GoblinHatPower();
            }
        }
        else if (name == "Anti Magic Device")
        {
            // The Anti Magic Device needs a child named Anti Magic Field that carries an
            // AntiMagic_Field.
            GameObject anti_magic_field = transform.Find("Anti Magic Field").gameObject;
            anti_magic_field.GetComponent<AntiMagic_Field>().ResetRuntimeAnimator = true;
        }
    }

    public void OnRemoved()
    {
        // Undoes OnFit's price change when a shop exists; other hats need no cleanup.
        if (name == "Goblin Hat")
        {
            GameObject Shop = GameObject.FindWithTag("shop");
            if (Shop != null)
                Shop.GetComponent<ShopController>().ReloadPrices(false);
        }
    }
}
