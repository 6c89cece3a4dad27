using UnityEngine;
using System.Collections;

public class FurnacePressurePlate : MonoBehaviour
{
    [HideInInspector]
    public bool Pressed;

    public AudioClip pressed_sound;
    public AudioClip unpressed_sound;
    SpriteRenderer plate_renderer;
    Furnace furnace;
    BraveLordController brave_lord;

    void Start()
    {
        Pressed = false;
        plate_renderer = GetComponent<SpriteRenderer>();
        furnace = transform.parent.GetComponent<Furnace>();
    }

    void Update()
    {
        // ensure we're unpressed if we're away
        if (Pressed && !MainSetup.FrozenTime)
        {
            // The plate releases if the player is gone or their hitbox is turned off, for example
            // on death; while time is frozen it waits, so only one release starts.
            if (brave_lord == null || !brave_lord.Hitbox.activeSelf)
                ActionUnpressed();
        }
    }

    void ActionPressed()
    {
        StartCoroutine(CoActionPressed());
    }

    void ActionUnpressed()
    {
        StartCoroutine(CoActionUnpressed());
    }

    // pressed and close up things (did you really understand this comment?)
    IEnumerator CoActionPressed()
    {
        Pressed = true;
        plate_renderer.enabled = false;
        LevelManager.PlaySoundAt(pressed_sound, transform.position, 1, 0.5f);

        // The player must stay on the plate for 0.3 s; stepping off clears Pressed and cancels the
        // trap.
        yield return new WaitForSeconds(0.3f);

        // did player leave before time ends?
        if (Pressed && !furnace.Locked)
        {
            TrapFireChild();

            // close hatch
            furnace.Hatch.Close();

            // close body
            furnace.Body.Close();

            // hide child inside
            furnace.Inside.GetComponent<SpriteRenderer>().enabled = false;

            // damp flicker lights ;v
            furnace.DimLights();
        }
    }

    IEnumerator CoActionUnpressed()
    {
        // Releasing waits until time is unfrozen, so frozen time cannot reopen the furnace.
        while (MainSetup.FrozenTime)
            yield return null;

        Pressed = false;
        brave_lord = null;
        plate_renderer.enabled = true;
        LevelManager.PlaySoundAt(unpressed_sound, transform.position, 1, 0.5f);

        yield return new WaitForSeconds(0.15f);

        // release child if it isn't trapped already, ti means we leave before trap happens
        if (furnace.Hatch.Closed && !furnace.Locked)
            furnace.Open();
    }

    // lock fire child if is near and increase temperature
    void TrapFireChild()
    {
        // Only colliders within 0.05 units of the furnace centre count.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(furnace.transform.position, 0.05f);
        foreach (Collider2D collider in colliders)
        {
            // The Trapped check makes duplicate colliders trap and heat only once.
            if (collider.gameObject.name.Contains("Child") && !furnace.FireChild.Trapped)
            {
                furnace.FireChild.Trap();
                furnace.RaiseTemperature();
                furnace.Locked = true;
            }
        }
    }

    // check if player is stepping on plate
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "player_hitbox" && !MainSetup.FrozenTime)
        {
            // The player hitbox must be a direct child of the BraveLordController object.
            brave_lord = other.transform.parent.gameObject.GetComponent<BraveLordController>();
            ActionPressed();
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "player_hitbox")
            ActionUnpressed();
    }
}
