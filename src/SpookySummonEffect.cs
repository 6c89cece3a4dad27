/*
 * Holds a summon animation whose Animator pauses while FrozenTime holds and, when EndTime is
 * positive, plays "end" after EndTime seconds of unfrozen time.
 */
using System.Collections;
using UnityEngine;

public class SpookySummonEffect : MonoBehaviour
{
    public float EndTime;
    private Animator anim;

    private IEnumerator Start()
    {
        anim = GetComponent<Animator>();

        if (EndTime > 0)
        {
            yield return StartCoroutine(InterruptibleWaitForSeconds(EndTime));
            anim.Play("end");
        }
    }

    private void Update()
    {
        if (MainSetup.FrozenTime)
        {
            if (anim.enabled)
                anim.enabled = false;
        }
        else
        {
            if (!anim.enabled)
                anim.enabled = true;
        }
    }

    public void Vanish()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Frozen frames are not counted: the time is added before the freeze wait, and the loop only
    /// goes on after time unfreezes. It ends once t exceeds delay.
    /// </summary>
    private IEnumerator InterruptibleWaitForSeconds(float delay)
    {
        var t = 0f;
        while (t <= delay)
        {
            t += Time.deltaTime;
            while (MainSetup.FrozenTime)
                yield return null;
            yield return null;
        }
    }
}
