/*
 * Drives a door tile. It picks sprites from the chosen tileset and shows a lock panel while the
 * door is locked. A locked door tried without a key shakes and plays a sound. Unlocked door IDs
 * are stored per world as a comma-separated PlayerPrefs string. In play, Start reads that string
 * and opens the door without cost if its ID is listed, then tints the door by whether the rooms
 * beside it are completed. Init overrides the base class, which runs in edit mode; Start returns
 * early unless the game is playing. LoadSave must run before Save or ClearSave, because both
 * rebuild the list from the string it caches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DoorController : EditorUpdater
{

    /// <summary>
    /// Entry written to the unlocked-doors list. An empty ID never matches in Start or ClearSave,
    /// and OnMouseDown ignores doors with an empty ID.
    /// </summary>
    public string ID;
    public bool locked;
    /// <summary>
    /// When true, Start swaps in the metal sounds and RefreshSprite uses panel sprites 6, 7 and 9.
    /// Unlock with DoSave true then never opens the door; it only shakes.
    /// </summary>
    public bool unlockable;
    public Tilesets Tileset;
    /// <summary>
    /// Points at one of the five per-tileset arrays. RefreshSprite reads indices 0 to 9 across its
    /// branches, so each array needs at least ten sprites.
    /// </summary>
    [HideInInspector]
    public Sprite[] CurrentTileset = new Sprite[0];
    public bool HasStairs;
    public bool goWest;
    public bool goDown;
    public string StairDestination;
    public Sprite[] CellarsSprites;
    public Sprite[] CastleSprites;
    public Sprite[] GardenSprites;
    public Sprite[] ForgeSprites;
    public Sprite[] PalaceSprites;
    public GameObject MiniKey;
    public GameObject Panel;
    public AudioClip locked_sound;
    public AudioClip unlock_sound;
    public AudioClip metal_locked_sound;
    public AudioClip metal_unlock_sound;
    [HideInInspector]
    public bool unlocking;

    /// <summary>
    /// The per-world PlayerPrefs key and the comma-separated value last read from it; only LoadSave
    /// sets these two fields.
    /// </summary>
    private string UnlockedDoors_PrefsName;
    private string UnlockedDoors_Prefs;
    private Vector3 original_position;
    /// <summary>
    /// shake_intensity also acts as the running flag: zero means no shake is active, and Shake only
    /// starts when it is zero.
    /// </summary>
    private float shake_decay;
    private float shake_intensity;

    void Start()
    {
        if (!Application.isPlaying)
            return;

        // From here on, every lock, unlock and shake sound on an unlockable door uses the metal
        // clips instead of the inspector ones.
        if (unlockable)
        {
            locked_sound = metal_locked_sound;
            unlock_sound = metal_unlock_sound;
        }
        unlocking = false;
        LoadSave();
        Init();
        // Example: a stored value of "A1,B2" and an ID of "B2" split into A1 and B2. The door then
        // unlocks with DoSave false, so no key is spent and the ID is not appended again.
        if (UnlockedDoors_Prefs != string.Empty)
        {
            string[] doors_list = UnlockedDoors_Prefs.Split(new char[] { ',' });
            foreach (string UnlockedID in doors_list)
            {
                if (ID.Length > 0 && UnlockedID == ID)
                    Unlock(false);
            }
        }
        InspectRooms();
    }

    public override void Init()
    {
        RefreshSprite();
        // RefreshSprite shows the panel on a locked plain door but never hides it on an unlocked
        // one, so the panel is turned off here.
        if(!locked)
            Panel.SetActive(false);
        CorrectPosition();
    }

    void RefreshSprite()
    {
        SpriteRenderer renderer = GetComponent<SpriteRenderer>();
        SpriteRenderer panel_renderer = Panel.GetComponent<SpriteRenderer>();

        // A Tilesets value outside these five cases leaves CurrentTileset as it was.
        switch (Tileset)
        {
            case Tilesets.Cellars: CurrentTileset = CellarsSprites; break;
            case Tilesets.Castle: CurrentTileset = CastleSprites; break;
            case Tilesets.Garden: CurrentTileset = GardenSprites; break;
            case Tilesets.Forge: CurrentTileset = ForgeSprites; break;
            case Tilesets.Palace: CurrentTileset = PalaceSprites; break;
        }

        // Plain door: body sprite 0, and panel sprite 4 when locked or 5 when unlocked (6 and 7
        // for unlockable doors). The scale and panel offset are reset here, which undoes any west
        // flip applied by the stairs branch.
        if (!HasStairs)
        {
            transform.localScale = new Vector3(1f, transform.localScale.y, transform.localScale.z);
            Panel.transform.localPosition = Vector3.zero;
            Panel.transform.localScale = new Vector3(1f, Panel.transform.localScale.y, Panel.transform.localScale.z);
            renderer.sprite = CurrentTileset[0];

            if (locked)
            {
                Panel.SetActive(true);
                panel_renderer.sprite = unlockable ? CurrentTileset[6] : CurrentTileset[4];
            }
            else
            {
                panel_renderer.sprite = unlockable ? CurrentTileset[7] : CurrentTileset[5];
            }
        }
        else if (HasStairs)
        {
            // Sprite 1 is always replaced further down, so the body ends up as sprite 2 when
            // goDown is false or sprite 3 when it is true. The panel uses sprite 8, or 9 for
            // unlockable doors.
            renderer.sprite = CurrentTileset[1];
            Panel.SetActive(locked);
            panel_renderer.sprite = unlockable ? CurrentTileset[9] : CurrentTileset[8];
            // West-facing stairs mirror both the door and the panel by setting x scale to -1, and
            // shift the panel by -0.01. The else branch restores a scale of 1 and a zero panel
            // offset.
            if (goWest)
            {
                transform.localScale = new Vector3(-1f, transform.localScale.y, transform.localScale.z);
                Panel.transform.localScale = new Vector3(-1f, Panel.transform.localScale.y, Panel.transform.localScale.z);
                Panel.transform.localPosition = new Vector3(-0.01f, Panel.transform.localPosition.y, Panel.transform.localPosition.z);
            }
            else
            {
                transform.localScale = new Vector3(1f, transform.localScale.y, transform.localScale.z);
                Panel.transform.localScale = new Vector3(1f, Panel.transform.localScale.y, Panel.transform.localScale.z);
                Panel.transform.localPosition = Vector3.zero;
            }

            if (!goDown)
                renderer.sprite = CurrentTileset[2];
            else
                renderer.sprite = CurrentTileset[3];

        }
    }

    public void DelayedUnlock(bool DoSave, float delay)
    {
        StartCoroutine(CoDelayedUnlock(DoSave, delay));
    }

    /// <summary>
    /// unlocking is true while the delay runs. If Unlock then returns early because no key is
    /// available, unlocking is left true.
    /// </summary>
    public IEnumerator CoDelayedUnlock(bool DoSave, float delay)
    {
        unlocking = true;
        yield return new WaitForSeconds(delay);
        Unlock(DoSave);
    }

    void Update()
    {
        if (!Application.isPlaying)
            return;
    }

    /// <summary>
    /// Records the panel's world position and calls DoShaking every 0.01 s. With the defaults of
    /// 0.02 and 0.0003, intensity reaches zero after about 67 calls, roughly two thirds of a
    /// second.
    /// </summary>
    void Shake(float intensity=.02f, float decay=.0003f)
    {
        if (shake_intensity == 0f)
        {
            original_position = Panel.transform.position;
            shake_intensity = intensity;
            shake_decay = decay;
            InvokeRepeating("DoShaking", 0.001f, .01f);
        }
    }

    void DoShaking()
    {
        if (shake_intensity > 0)
        {
            // Moves the panel to a random point within the current intensity radius of the stored
            // position, keeping its z.
            Vector3 randomPoint = original_position + Random.insideUnitSphere * shake_intensity;
            Panel.transform.position = new Vector3(randomPoint.x, randomPoint.y, Panel.transform.position.z);
            shake_intensity -= shake_decay;
            if (shake_intensity <= 0)
            {
                Panel.transform.position = original_position;
                shake_intensity = 0f;
                // Resetting intensity to 0 lets Shake start again. CancelInvoke with no argument
                // stops every pending Invoke on this component, not only DoShaking.
                CancelInvoke();
            }
        }
    }

    /// <summary>
    /// Opens the door with no key check and no key cost, and saves the ID. LoadSave runs first so
    /// that Save appends to the current stored list.
    /// </summary>
    public void AutoUnlock()
    {
        LevelManager.PlaySoundAt(unlock_sound, transform.position, 1.3f, 0.5f);
        locked = false;
        LoadSave();
        Save();
        RefreshSprite();
    }

    /// <summary>
    /// With DoSave false, the door simply opens. With DoSave true, the door opens only by spending
    /// a key.
    /// </summary>
    public void Unlock(bool DoSave)
    {
        if (DoSave)
        { 
            // Unlockable doors always take this branch, so with DoSave true they stay locked. They
            // open only through Unlock(false) or AutoUnlock.
            if (PlayerPrefs.GetInt("Keys") == 0 || unlockable)
            {
                // While a shake is running, further attempts play no sound and do not restart the
                // shake.
                if (shake_intensity == 0f)
                {
                    if (!unlockable)
                        LootMenu.KeysBlink = true;
                    LevelManager.PlaySoundAt(locked_sound, transform.position, 1.3f, 0.5f);
                    Shake();
                }
                
                return;
            }
            else
            {
                LootMenu.ConsumeKey(1);
                // InspectRooms disables the Animator at start, so it is re-enabled here before the
                // popup clip plays.
                GetComponent<Animator>().enabled = true;
                GetComponent<Animator>().Play("popup");
                LevelManager.PlaySoundAt(unlock_sound, transform.position, 1.3f, 0.5f);
                LoadSave();
                Save();
            }
        }
        locked = false;
        RefreshSprite();
        unlocking = false;
    }

    /// <summary>
    /// Plays the unlock sound, removes this ID from the saved list and relocks the door.
    /// OnMouseDown calls it when dev mode is on.
    /// </summary>
    public void Lock()
    {
        LevelManager.PlaySoundAt(unlock_sound, transform.position, 1.3f, 0.5f);
        LoadSave();
        ClearSave();
        locked = true;
        RefreshSprite();
    }

    public void InspectRooms()
    {
        GetComponent<Animator>().enabled = false;
        RoomController topRoom = null;
        RoomController eastRoom = null;
        RoomController lowerRoom = null;
        RoomController westRoom = null;
        // Collects RoomControllers within 0.25 units. A room with exactly the same y counts as
        // east or west. A room with exactly the same x counts as top or lower, for plain doors
        // only. Positions are compared with exact float equality. If several rooms share a side,
        // the last one found wins.
        var hitColliders = Physics2D.OverlapCircleAll(transform.position, 0.25f);
        foreach (var hitCollider in hitColliders)
        {
            RoomController room = hitCollider.gameObject.GetComponent<RoomController>();
            if (room != null)
            {
                if (room.transform.position.y == transform.position.y)
                {
                    if (room.transform.position.x > transform.position.x)
                        eastRoom = room;
                    else if (room.transform.position.x < transform.position.x)
                        westRoom = room;
                }
                if (room.transform.position.x == transform.position.x && !HasStairs)
                {
                    if (room.transform.position.y > transform.position.y)
                        topRoom = room;
                    else if (room.transform.position.y < transform.position.y)
                        lowerRoom = room;
                }
            }
        }
        bool selected = false;
        // A plain door is tinted 215 when both rooms on the same axis are completed. A stair door
        // is tinted 215 when the room on its far side is completed: the east room for goWest,
        // otherwise the west room. Any other case falls to the dark 145 tint below.
        if (!HasStairs)
        {
            if (eastRoom != null && westRoom != null && IsCompleted(eastRoom) && IsCompleted(westRoom))
            {
                GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
                Panel.GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
                selected = true;
            }
            if (topRoom != null && lowerRoom != null && IsCompleted(topRoom) && IsCompleted(lowerRoom))
            {
                GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
                Panel.GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
                selected = true;
            }
        }
        else if (goWest && eastRoom != null && IsCompleted(eastRoom) || !goWest && westRoom != null && IsCompleted(westRoom))
        {
            GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
            Panel.GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
            selected = true;
        }
        if (!selected)
        {
            GetComponent<SpriteRenderer>().color = new Color32(145, 145, 145, 255);
            Panel.GetComponent<SpriteRenderer>().color = new Color32(145, 145, 145, 255);
        }
    }

    /// <summary>
    /// A room counts as completed when its completed ranks contain "B" for passage, boss and intro
    /// rooms, or "G" for any other type. A shop always counts as completed. When CurseRoomEnabled
    /// is set, RealRoomType is checked instead of RoomType.
    /// </summary>
    bool IsCompleted(RoomController room)
    {
        RoomTypes RealRoomType = room.CurseRoomEnabled ? room.RealRoomType : room.RoomType;
        return (room.RoomCompletedRanks.Contains(RealRoomType == RoomTypes.Passage || RealRoomType == RoomTypes.Boss ||  RealRoomType == RoomTypes.Intro ? "B":"G") || room.IsShop);
    }

    void LoadSave()
    {
        // The world number is zero-padded to three digits, so world 7 gives
        // "World_007_Unlocked_Doors". A missing key reads as an empty string, which the callers
        // treat as an empty list.
        UnlockedDoors_PrefsName = "World_" + LevelManager.GetWorld().ToString("D3") + "_Unlocked_Doors";
        UnlockedDoors_Prefs = PlayerPrefs.GetString(UnlockedDoors_PrefsName);
    }

    /// <summary>
    /// Appends ID to the cached list without checking for duplicates. Example: a cached "A1" and an
    /// ID of "B2" store "A1,B2"; calling it again with "B2" stores "A1,B2,B2".
    /// </summary>
    void Save()
    {
        List<string> Unlocked_doors = new List<string>();
        if (UnlockedDoors_Prefs != string.Empty)
            Unlocked_doors = UnlockedDoors_Prefs.Split(new char[] { ',' }).ToList();
        Unlocked_doors.Add(ID);
        PlayerPrefs.SetString(UnlockedDoors_PrefsName, string.Join(",", Unlocked_doors.ToArray()));
    }

    /// <summary>
    /// With dev mode on, a click on a door that has an ID toggles it. Open doors are locked, and
    /// locked doors are opened with no key cost. Both paths rewrite the save.
    /// </summary>
    void OnMouseDown()
    {
        if (LevelManager.DevMode && ID.Length > 0)
        {
            if(!locked)
                Lock();
            else 
                AutoUnlock();
        }
    }

    /// <summary>
    /// Keeps every entry that differs from ID, so all copies of this ID are dropped. With an empty
    /// ID no entry passes the check, and the stored value becomes empty.
    /// </summary>
    void ClearSave()
    {
        List<string> Unlocked_doors = new List<string>();
        if (UnlockedDoors_Prefs != string.Empty)
        {
            string[] doors_list = UnlockedDoors_Prefs.Split(new char[] { ',' });
            foreach (string UnlockedID in doors_list)
            {
                if (ID.Length > 0 && UnlockedID != ID)
                    Unlocked_doors.Add(UnlockedID);
            }
        }
        PlayerPrefs.SetString(UnlockedDoors_PrefsName, string.Join(",", Unlocked_doors.ToArray()));
    }

    /// <summary>
    /// Snaps y to one of -0.5 to 0.5 in steps of 0.25 when within 0.1 of it. Plain doors snap x the
    /// same way across -0.75 to 0.75. A coordinate outside every window is left unchanged. Each
    /// test reads the original position, so when windows overlap, the last matching test wins.
    /// </summary>
    void CorrectPosition()
    {
        float x = transform.position.x;
        float y = transform.position.y;

        if (PositionNear(transform.position.y, -0.5f, 0.1f))
            y = -0.5f;
        if (PositionNear(transform.position.y, -0.25f, 0.1f))
            y = -0.25f;
        if (PositionNear(transform.position.y, 0.0f, 0.1f))
            y = 0.0f;
        if (PositionNear(transform.position.y, 0.25f, 0.1f))
            y = 0.25f;
        if (PositionNear(transform.position.y, 0.5f, 0.1f))
            y = 0.5f;

        if (!HasStairs)
        {
            if (PositionNear(transform.position.x, 0.75f, 0.1f))
                x = 0.75f;
            if (PositionNear(transform.position.x, 0.25f, 0.1f))
                x = 0.25f;
            if (PositionNear(transform.position.x, 0.5f, 0.1f))
                x = 0.5f;
            if (PositionNear(transform.position.x, 0, 0.1f))
                x = 0;
            if (PositionNear(transform.position.x, -0.5f, 0.1f))
                x = -0.5f;
            if (PositionNear(transform.position.x, -0.25f, 0.1f))
                x = -0.25f;
            if (PositionNear(transform.position.x, -0.75f, 0.1f))
                x = -0.75f;
        }
        else
        {
            // Stair doors snap x to ±0.02, ±0.48, ±0.52 or ±0.98 within 0.03. Some of these
            // windows overlap. Example: x = 0.0 lies in both the 0.02 and -0.02 windows; the -0.02
            // test runs later, so x becomes -0.02. Likewise 0.50 becomes 0.48.
            if (PositionNear(transform.position.x, 0.02f, 0.03f))
            {
                x = 0.02f;
            }
            if (PositionNear(transform.position.x, 0.52f, 0.03f))
            {
                x = 0.52f;
            }
            if (PositionNear(transform.position.x, -0.48f, 0.03f))
            {
                x = -0.48f;
            }
            if (PositionNear(transform.position.x, -0.98f, 0.03f))
            {
                x = -0.98f;
            }
            if (PositionNear(transform.position.x, -0.02f, 0.03f))
            {
                x = -0.02f;
            }
            if (PositionNear(transform.position.x, -0.52f, 0.03f))
            {
                x = -0.52f;
            }
            if (PositionNear(transform.position.x, 0.48f, 0.03f))
            {
                x = 0.48f;
            }
            if (PositionNear(transform.position.x, 0.98f, 0.03f))
            {
                x = 0.98f;
            }
        }

        transform.position = new Vector3(x, y, transform.position.z);
    }

    /// <summary>
    /// The bounds are strict, so a value exactly snap away from pos does not count as near.
    /// </summary>
    bool PositionNear(float current_pos, float pos, float snap = 0.1f)
    {
        return ( (current_pos > pos - snap) && (current_pos < pos + snap) );
    }

}
