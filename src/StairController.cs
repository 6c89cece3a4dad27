/*
 * Sets a stair's horizontal flip and its up or down sprite from goesWest and goesDown. In play
 * mode it also greys the stair when the room beside it, on the side opposite its direction, has a
 * "G" among its completed ranks. Start does nothing outside play mode.
 */
using UnityEngine;

public class StairController : EditorUpdater
{
    public string Destination;
    public bool goesWest;
    public bool goesDown;
    public Sprite SpriteUp;
    public Sprite SpriteDown;

    private void Start()
    {
        if (!Application.isPlaying)
            return;

        Init();
        InspectRooms();
    }

    private void InspectRooms()
    {
        RoomController eastRoom = null;
        RoomController westRoom = null;

        // Rooms count only at exactly the stair's y and on a strictly different x. If several
        // match on one side, the last one found wins.
        var colls = Physics2D.OverlapCircleAll(transform.position, 0.25f);
        foreach (var col in colls)
        {
            var rc = col.GetComponent<RoomController>();
            if (rc != null)
            {
                if (rc.transform.position.y == transform.position.y)
                {
                    if (rc.transform.position.x > transform.position.x)
                    {
                        eastRoom = rc;
                    }
                    else if (rc.transform.position.x < transform.position.x)
                    {
                        westRoom = rc;
                    }
                }
            }
        }

        // && binds tighter than ||, so each clause pairs one direction with the opposite room.
        if (goesWest && eastRoom != null && eastRoom.RoomCompletedRanks.Contains("G") ||
            !goesWest && westRoom != null && westRoom.RoomCompletedRanks.Contains("G"))
        {
            GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
        }
    }

    /// <summary>
    /// Flips only when the x scale is exactly 1 or -1, and swaps the sprite only when it currently
    /// shows the other one, so other values are left alone.
    /// </summary>
    public override void Init()
    {
        if (goesWest)
        {
            if (transform.localScale.x == 1)
            {
                transform.localScale = new Vector3(-1, transform.localScale.y, transform.localScale.z);
            }
        }
        else if (!goesWest)
        {
            if (transform.localScale.x == -1)
            {
                transform.localScale = new Vector3(1, transform.localScale.y, transform.localScale.z);
            }
        }

        if (goesDown && GetComponent<SpriteRenderer>().sprite == SpriteUp)
        {
            GetComponent<SpriteRenderer>().sprite = SpriteDown;
        }
        else if (!goesDown && GetComponent<SpriteRenderer>().sprite == SpriteDown)
        {
            GetComponent<SpriteRenderer>().sprite = SpriteUp;
        }
    }
}
