using UnityEngine;

// Interacts with free bullets to make them break & interact with hitboxes for instant deaths!
public class FreeBulletCollision : MonoBehaviour
{
    /// <summary>
    /// Counts player_hitbox contacts currently overlapping, so one hitbox with several colliders
    /// triggers a single hit.
    /// </summary>
    int collisions;
    BraveLordController BraveLord;
    FreeBullet CurrentFreeBullet;

    void Start()
    {
        collisions = 0;
        // This component sits on a child of the bullet, and the FreeBullet must be on its direct
        // parent.
        CurrentFreeBullet = transform.parent.gameObject.GetComponent<FreeBullet>();
    }

    // hit and exit detection method
    void HitEvent(Collider2D other, bool trigger_exit)
    {
        // Once broken, the bullet neither breaks again nor hurts anything.
        if (CurrentFreeBullet.broken)
            return;

        HatInternal otherHat = other.transform.gameObject.GetComponent<HatInternal>();

        // break on block collision
        if ((other.tag == "block" || other.tag == "lava" || (other.tag == "platform" && trigger_exit == false)))
            CurrentFreeBullet.Break();

        // break magic sphere zaps against anti magic field
        if (other.tag == "anti_magic_field" && trigger_exit == false && CurrentFreeBullet.FreeBulletType == FreeBulletTypes.MagicSphereZap)
            CurrentFreeBullet.Break();

        // break if hitting hastur's cage!
        if (other.tag == "helper" && other.gameObject.name.Contains("WaterArea") && trigger_exit == false)
            CurrentFreeBullet.Break();

        // destroy the top hat if this projectile breaks it
        if (otherHat != null && otherHat.Removes == true && trigger_exit == false)
        {
            // The hat's root object is expected to carry BraveLordController.
            BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();

            // destroy hat unless in 1 of 3 Shield conditions
            if (BraveLord.ItemEffects.MagicShield_Enabled == false && BraveLord.ItemEffects.ProjectEast_Enabled == false)
            {
                // play break sound only if hat loss was successful, if not we had a free aura to cancel the hat loss
                if (BraveLord.LoseHat())
                    otherHat.BreakSound();

                // The bullet itself is never broken here; the hat decides through OnBreak.
                if (otherHat.BreaksBullets)
                    otherHat.OnBreak();
            }

            // magic shield reacts to this projectile!
            else if (BraveLord.ItemEffects.MagicShield_Enabled == true)
                LevelManager.PlaySoundAt(BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f);
        }

        // Get hurt
        if (other.tag == "player_hitbox" && !MainSetup.GotKey && !TrapController.BenchmarkMode && !LevelManager.GodMode)
        {
            // No hurt happens once the key is taken, in benchmark mode or in god mode.
            BraveLord = other.transform.root.gameObject.GetComponent<BraveLordController>();

            // only if player isn't already dead or under magic shield/herbicide effect/we're safe because the bullet is in freeze state
            if (CurrentFreeBullet.Frozen == false && BraveLord.GetComponent<Renderer>().enabled)
            {
                if (BraveLord.ItemEffects.MagicShield_Enabled == false && BraveLord.ItemEffects.Herbicide_Enabled == false)
                {
                    // "kill" with magic sphere zap
                    if (CurrentFreeBullet.FreeBulletType == FreeBulletTypes.MagicSphereZap)
                        BraveLord.KillerBullet = BulletTypes.MagicSphere;

                    // The kill variant is a coin flip.
                    BraveLord.Kill(Random.Range(0, 2) == 0 ? true : false);
                }

                // magic shield reacts to this projectile!
                else if (BraveLord.ItemEffects.MagicShield_Enabled == true)
                    LevelManager.PlaySoundAt(BraveLord.ItemEffects.magic_shield_hit, transform.position, 1.6f);

                // break final projectile from Broken Circle unless it's Magic Sphere projectile
                if (CurrentFreeBullet.FreeBulletType != FreeBulletTypes.MagicSphereZap)
                    CurrentFreeBullet.Break();
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // avoid duplicate collisions on player_hitbox
        if (other.tag == "player_hitbox")
        {
            // Every overlapping hitbox collider is counted but only the first acts; the exit
            // handler decrements the count.
            collisions++;
            if (collisions > 1)
                return;
        }

        HitEvent(other, false);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // avoid duplicate collisions on player_hitbox
        if (other.tag == "player_hitbox")
            collisions--;

        // Exit events still reach HitEvent, which acts on them only through the checks that allow
        // trigger_exit.
        HitEvent(other, true);
    }
}
