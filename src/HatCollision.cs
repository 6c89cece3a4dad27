using UnityEngine;

/// <summary>
/// Lets the Viking Helmet wedge into a block above the BraveLordController at the transform root.
/// While the hat's trigger overlaps a Block, StuckHorns is called when the lord is nearly centred
/// under it, or when another block sits beside it on the side the lord is offset toward.
/// </summary>
public class HatCollision : MonoBehaviour {
    private BraveLordController BraveLord;

    // Use this for initialization
    void Start () {
        BraveLord = transform.root.GetComponent<BraveLordController>();
    }
    
    private void OnTriggerStay2D(Collider2D other)
    {
        if(other.tag == "block" && other.gameObject.GetComponent<Block>() != null)
        {
            if(gameObject.name == "Viking Helmet" && !BraveLord.HornsStuck && BraveLord.CanHornStuck)
            {
                Block TargetBlock = other.gameObject.GetComponent<Block>();
                float dist = BraveLord.transform.position.x - TargetBlock.transform.position.x;
                // Example: with the lord at x 1.1 and the block at 1.0, dist is 0.1, so RightBlock
                // must find a block 0.14 to the right. The height passed is 0.315 below the block.
                if (dist == 0 || Mathf.Abs(dist) < 0.054f || (dist > 0 && RightBlock(TargetBlock)) || (dist < 0 && LeftBlock(TargetBlock)))
                    BraveLord.StuckHorns(TargetBlock.transform.position.y - 0.315f);
            }
        }
    }

    private bool LeftBlock(Block TargetBlock) { return GetBlock(TargetBlock, false); }

    private bool RightBlock(Block TargetBlock) { return GetBlock(TargetBlock, true); }

    private bool GetBlock(Block TargetBlock, bool right)
    {
        Vector3 point_to_check = new Vector3(TargetBlock.transform.position.x + (right ? 0.14f : -0.14f), TargetBlock.transform.position.y, TargetBlock.transform.position.z);
        // Probes a circle of radius 0.05 centred 0.14 to one side; any collider there carrying a
        // Block counts.
        Collider2D[] overlapped = Physics2D.OverlapCircleAll(point_to_check, 0.05f);
        foreach (Collider2D o in overlapped)
            if (o.GetComponent<Block>() != null)
                return true;
        return false;
    }
}
