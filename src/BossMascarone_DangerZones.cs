/*
 * Reports where the player stands around the Mascarone boss through four side colliders. The
 * script finds the boss by its Boss tag and registers itself there. While the visible player stays
 * in the trigger, it writes the player reference, zone flags and per-side counters into the boss
 * controller.
 */
using UnityEngine;

public class BossMascarone_DangerZones : MonoBehaviour
{
    public BossMascaroneController Mascarone;
    public Collider2D left_collider;
    public Collider2D right_collider;
    public Collider2D top_collider;
    public Collider2D bottom_collider;

    // Update is called once per frame
    void Update()
    {
        // Retries the lookup every frame until a Boss-tagged object exists.
        if (Mascarone == null)
        {
            GameObject temp_object = GameObject.FindWithTag("Boss");
            if (temp_object != null)
            {
                Mascarone = temp_object.GetComponent<BossMascaroneController>();
                Mascarone.DangerZones = this;
            }
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (Mascarone != null && other.gameObject.tag == "Player" && other.gameObject.GetComponent<SpriteRenderer>().enabled == true)
        {
            Mascarone.BraveLord = other.gameObject.GetComponent<BraveLordController>();

            Mascarone.PlayerInDangerZone = true;            
            // Each touched side counts up once per stay callback and zeroes the other three
            // counters, so a counter measures an unbroken run on one side. Where sides overlap,
            // the later checks win the reset. Zone flags are only set here, so several can be true
            // at once until an exit.
            if (other.IsTouching(right_collider))
            {
                Mascarone.PlayerOnRight += 1;
                Mascarone.PlayerOnLeft = 0;
                Mascarone.PlayerOnTop = 0;
                Mascarone.PlayerOnBottom = 0;
                Mascarone.PlayerInRightZone = true;
            }
            if (other.IsTouching(left_collider))
            {
                Mascarone.PlayerOnLeft += 1;
                Mascarone.PlayerOnRight = 0;
                Mascarone.PlayerOnTop = 0;
                Mascarone.PlayerOnBottom = 0;
                Mascarone.PlayerInLeftZone = true;
            }
            if (other.IsTouching(top_collider))
            {
                Mascarone.PlayerOnTop += 1;
                Mascarone.PlayerOnRight = 0;
                Mascarone.PlayerOnLeft = 0;
                Mascarone.PlayerOnBottom = 0;
                Mascarone.PlayerInTopZone = true;
            }
            if (other.IsTouching(bottom_collider))
            {
                Mascarone.PlayerOnBottom += 1;
                Mascarone.PlayerOnRight = 0;
                Mascarone.PlayerOnLeft = 0;
                Mascarone.PlayerOnTop = 0;
                Mascarone.PlayerInBottomZone = true;
            }
           
        }
    }

    /// <summary>
    /// Any collider leaving, whatever its tag, clears every flag; the side counters keep their
    /// values.
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        if (Mascarone != null)
        {
            Mascarone.PlayerInDangerZone = false;
            Mascarone.PlayerInLeftZone = false;
            Mascarone.PlayerInRightZone = false;
            Mascarone.PlayerInTopZone = false;
            Mascarone.PlayerInBottomZone = false;
        }
    }
}
