/*
 * Holds a key that starts hidden if the current room already has rank "B". A touch from a visible
 * player picks up a visible key, with sound, the "got key" animation, loot, GotKey and a rank save
 * for B outside the editor, then sets an exit delay of 1. Touching a hidden key only sets an exit
 * delay of 0.25 and temporary invulnerability. Either way the key's root object is destroyed.
 */
using UnityEngine;

public class Static_LevelKey : MonoBehaviour
{
    public AudioClip pickup_sound;

    private void Start()
    {
        if (LevelManager.CurrentRoomCompletedRanks.Contains("B"))
        {
            gameObject.GetComponent<Renderer>().enabled = false;
        }
    }

    /// <summary>
    /// Called on both trigger enter and exit, with the same effect for each.
    /// </summary>
    private void HitEvent(Collider2D other, bool trigger_exit)
    {
        if (other.tag == "player_hitbox")
        {
            // The player controller is taken from the hitbox's root object.
            var braveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();
            if (braveLord.GetComponent<Renderer>().enabled)
            {
                if (!gameObject.GetComponent<Renderer>().enabled)
                {
                    Destroy(transform.root.gameObject);
                    MainSetup.DoExitRoomDelayed = 0.25f;
                    braveLord.Temp_Invulnerability = true;
                }
                else if (!braveLord.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("got key"))
                {
                    LevelManager.PlaySoundAt(pickup_sound, transform.position);
                    braveLord.GetComponent<Animator>().Play("got key");
                    LootMenu.PickupKey();
                    MainSetup.GotKey = true;

                    if (LevelManager.CurrentRoomSelectedRank == "B"
                        && !GUISetup.editor_enabled)
                    {
                        LevelManager.SaveRank();
                    }

                    Destroy(transform.root.gameObject);
                    MainSetup.DoExitRoomDelayed = 1f;
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HitEvent(other, false);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        HitEvent(other, true);
    }
}
