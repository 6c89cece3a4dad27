/*
 * Moves the player marker around a world map of rooms and drives the menus each room owns. Every
 * frame, Update reads the Horizontal, Vertical, Jump/Confirm, Cancel and Use/SwitchTab axes. It
 * then either steers the open menu (difficulty, use-key, curse, boss, intro, passage), unlocks a
 * door, or starts a move to a neighbouring room by setting TargetRoom and DoMove. InspectRoom is
 * the hub: it finds the doors and room under the marker with a circle overlap, caches that room's
 * menus and arrows, and copies the room's data into static LevelManager fields, then saves the
 * position to PlayerPrefs. When a move ends it is called again, and HoldInputTimer, repeated every
 * 0.05 s, counts down the counters that throttle held axis input.
 */
using UnityEngine;
using System.Collections;

public class ChibiBraveLordController : MonoBehaviour
{
    /// <summary>
    /// Found by tag in Awake; while its Opened flag is true, Update ignores all input.
    /// </summary>
    private InventoryController Inventory;
    /// <summary>
    /// Found by tag in Awake and refreshed by InspectRoom whenever a room that is not disabled is
    /// read.
    /// </summary>
    private LevelNumberSign NumberSign;

    /// <summary>
    /// Room transform the marker glides toward while DoMove is true; set by GotoNextRoom and
    /// cleared on arrival.
    /// </summary>
    public Transform TargetRoom;
    /// <summary>
    /// While true, the whole input section of Update is skipped and the marker moves toward
    /// TargetRoom instead.
    /// </summary>
    public bool DoMove;
    /// <summary>
    /// Set for the length of a curse cleanse; it blocks input handling but not movement or the dev
    /// keys.
    /// </summary>
    public bool LockInput;

    /// <summary>
    /// Assigned by InspectRoom from the room collider under the marker. Update dereferences it
    /// without a check, so the scan in Start must find a room.
    /// </summary>
    public RoomController CurrentRoom;
    /// <summary>
    /// The door fields are refilled by InspectRoom from colliders within 0.25 units and are null
    /// when no matching door is found; stairs are only ever stored in EastStair and WestStair.
    /// </summary>
    public DoorController NorthDoor;
    public DoorController EastDoor;
    public DoorController SouthDoor;
    public DoorController WestDoor;
    public DoorController EastStair;
    public DoorController WestStair;

    /// <summary>
    /// The menu objects belong to the current room and are swapped by InspectRoom on every room
    /// change, so they are null until the first scan finds a room.
    /// </summary>
    private GameObject difficulty_menu;
    private GameObject usekey_menu;
    private GameObject curse_menu;
    private GameObject boss_menu;
    private GameObject intro_menu;
    private GameObject passage_menu;

    /// <summary>
    /// Static, so every instance shares the same flag; it blocks input like LockInput and is reset
    /// to false in Awake.
    /// </summary>
    public static bool LockInputForExit = false;
    /// <summary>
    /// Five ticks of the 0.05 s HoldInputTimer make a held direction repeat about every 0.25 s.
    /// </summary>
    private int HoldDelay = 5;
    /// <summary>
    /// Counts down to zero in HoldInputTimer; an axis is only acted on while its counter is zero.
    /// </summary>
    public int HoldHorizontalInput;
    public int HoldVerticalInput;

    /// <summary>
    /// Set when the use-key menu opens from a horizontal press, so that press cannot also move the
    /// menu arrow; cleared once the axis reads exactly zero.
    /// </summary>
    public bool WaitForHorizontalInputKeyUp;
    /// <summary>
    /// Set on every frame that the inventory or a system menu is open, so the confirm press that
    /// closed it is not acted on in the overworld.
    /// </summary>
    public bool WaitForJumpInputKeyUp;

    /// <summary>
    /// The Pressed flags make Jump, Cancel and Use fire once per press; each is cleared only when
    /// its axis returns to zero.
    /// </summary>
    public bool JumpPressed;
    public bool CancelPressed;
    public bool InventoryPressed;
    public bool UsePressed;

    /// <summary>
    /// Keys for the dev tools, read only when LevelManager.DevMode is on.
    /// </summary>
    public KeyCode LoadTestRoomKey;
    public KeyCode PreviousWorldKey;
    public KeyCode NextWorldKey;

    /// <summary>
    /// Last door picked by a direction press; Update drives its Animator's KeyMenuOpen bool from
    /// the use-key menu state.
    /// </summary>
    private DoorController target_door;
    private DoorController target_stair;
    /// <summary>
    /// Read from the CurrentWorld pref in Start. While it is nonzero and differs from
    /// LevelManager.CurrentWorldNumber, Update returns at once.
    /// </summary>
    private int saved_world;
    /// <summary>
    /// Cached Animator states for the menus, refreshed only in Update's input section.
    /// CloseOverWorld_Menus reads these cached values, so during a move they may come from an
    /// earlier frame.
    /// </summary>
    private AnimatorStateInfo DifficultyMenu_AnimState;
    private AnimatorStateInfo CurseMenu_AnimState;
    private AnimatorStateInfo BossMenu_AnimState;
    private AnimatorStateInfo UseKeyMenu_AnimState;
    private AnimatorStateInfo IntroMenu_AnimState;
    private AnimatorStateInfo PassageMenu_AnimState;
    /// <summary>
    /// The arrows' local x encodes the selection. The use-key arrow sits at -0.09 (use the key) or
    /// 0.09 (decline); the difficulty arrow sits at -0.11 for B, 0 for S and 0.11 for G.
    /// </summary>
    private Transform UseKey_Arrow;
    private Transform Difficulty_Arrow;
    /// <summary>
    /// Makes the menus close only once each time the Steam overlay becomes active.
    /// </summary>
    private bool SteamOverlayJustOpened;
    public float speed = 3f;

    private void Awake()
    {
        // FindWithTag returns null when no object has the tag, so a scene without these tagged
        // objects fails here with a null reference.
        Inventory = GameObject.FindWithTag("inventory").GetComponent<InventoryController>();
        NumberSign = GameObject.FindWithTag("level_number_sign").GetComponent<LevelNumberSign>();
        LockInput = false;
        LockInputForExit = false;

        // When the saved EquippedHat pref is 15, LevelManager.EquipObject is called with index 0;
        // what that does is decided in LevelManager.
        if (PlayerPrefs.HasKey("EquippedHat") && PlayerPrefs.GetInt("EquippedHat") == 15)
        {
            LevelManager.EquipObject(0, true, false, false);
        }
    }

    private void Start ()
    {
        // Placement priority: a pending destination room from a stair or world change first, then
        // the position saved in PlayerPrefs when LastWorldPosition is still zero, otherwise the
        // last position kept in LevelManager.
        if (LevelManager.DestinationRoomNumber > 0)
        {
            GameObject[] all_rooms = GameObject.FindGameObjectsWithTag("room");
            foreach (GameObject room in all_rooms)
            {
                // Shop rooms are skipped, so their IDs are never parsed as room numbers.
                if (room.GetComponent<RoomController>().RoomType != RoomTypes.Shop)
                {
                    // RoomID must have a number after its first underscore: an ID like "a_7"
                    // matches destination 7. An ID without an underscore throws
                    // IndexOutOfRangeException, and a non-numeric part throws FormatException.
                    if (int.Parse(room.GetComponent<RoomController>().RoomID.Split('_')[1]) == LevelManager.DestinationRoomNumber)
                    {
                        LevelManager.LastWorldPosition = room.transform.position;
                        transform.position = LevelManager.LastWorldPosition;
                        // Cleared so a later Start does not teleport the marker again.
                        LevelManager.DestinationRoomNumber = 0;
                        break;
                    }
                }
            }
        }
        else if (LevelManager.LastWorldPosition == Vector3.zero)
        {
            float positionx = PlayerPrefs.GetFloat("ChibiPositionX");
            float positiony = PlayerPrefs.GetFloat("ChibiPositionY");
            // GetFloat returns 0 for a missing key, so (0,0) counts as nothing saved and a real
            // position at the origin is ignored.
            if (positionx != 0 || positiony != 0)
            {
                LevelManager.LastWorldPosition = new Vector3(positionx, positiony, 0);
                transform.position = LevelManager.LastWorldPosition;
            }
        }
        else
        {
            transform.position = LevelManager.LastWorldPosition;
        }
        // A full scan: it collects doors and stairs and loads the room data, but not shop data.
        InspectRoom(false, true, false);
        if (PlayerPrefs.HasKey("CurrentWorld")) { saved_world = PlayerPrefs.GetInt("CurrentWorld"); }
        // The first tick comes after 0.01 s, then one every 0.05 s; this is what turns HoldDelay
        // into a time.
        InvokeRepeating("HoldInputTimer", 0.01f, 0.05f);
        // In the editor, the background music coroutine is started from here when its streaming
        // assets have not loaded yet.
        if (!BGM.StreamingAssetsLoaded && Application.isEditor)
        {
            BGM bgm_script = GameObject.FindWithTag("bgm") ? GameObject.FindWithTag("bgm").GetComponent<BGM>() : null;
            if (bgm_script != null) { StartCoroutine(bgm_script.Start()); }
        }
        // Starts cleared so the first overlay activation closes the menus.
        SteamOverlayJustOpened = false;
    }

    /// <summary>
    /// Lowers each hold counter by one per tick and never lets it go below zero; a counter of 5
    /// reaches zero after 0.25 s.
    /// </summary>
    private void HoldInputTimer()
    {
        if (HoldHorizontalInput > 0)
        { 
            HoldHorizontalInput -= 1;
            if (HoldHorizontalInput < 0)
            { HoldHorizontalInput = 0; }
        }
        if (HoldVerticalInput > 0)
        {
            HoldVerticalInput -= 1;
            if (HoldVerticalInput < 0)
            { HoldVerticalInput = 0; }
        }
    }
    
    private void Update()
    {
        // The gates run in this order: wrong world, inventory or system menu, Steam overlay, then
        // the input, movement and dev sections.
        if (saved_world > 0 && saved_world != LevelManager.CurrentWorldNumber) { return; }
        if (Inventory.Opened || MainSetup.AnySystemMenuOpened || MainSetup.TipsOpened || MainSetup.AnySystemMenuAnimating)
        {
            WaitForJumpInputKeyUp = true;
            return;
        }
        if (LevelManager.SteamOverlayActivated)
        {
            if (!SteamOverlayJustOpened)
            {
                SteamOverlayJustOpened = true;
                // Only the first frame of the overlay closes menus; later frames just return until
                // the overlay is gone.
                CloseOverWorld_Menus();
            }
            return;
        }
        else { SteamOverlayJustOpened = false; }
        // The input section needs the menu objects set by InspectRoom, since GetComponent is
        // called on them directly.
        if (!DoMove && !LockInput && !LockInputForExit)
        {
            DifficultyMenu_AnimState = difficulty_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            CurseMenu_AnimState = curse_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            BossMenu_AnimState = boss_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            UseKeyMenu_AnimState = usekey_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            IntroMenu_AnimState = intro_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            PassageMenu_AnimState = passage_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            // Keeps the target door's animation in step with whether the use-key menu is open, but
            // only while that door's Animator is enabled.
            if (target_door != null && target_door.GetComponent<Animator>().enabled)
            { target_door.GetComponent<Animator>().SetBool("KeyMenuOpen", UseKeyMenu_AnimState.IsName("open")); }

            /***** Control section for horizontal move and door usage
            ********/
            float horizontal = Input.GetAxis("Horizontal");
            // Released only at exactly zero, so an analog stick must fully centre before the arrow
            // can move again.
            if (WaitForHorizontalInputKeyUp && horizontal == 0) { WaitForHorizontalInputKeyUp = false; }
            // A press counts past 0.5 and only when the counter is zero. After handling it, the
            // counter is set to 5, so a held direction repeats every 0.25 s, while releasing the
            // axis to zero allows an instant new press.
            if (Mathf.Abs(horizontal) > 0.5f && HoldHorizontalInput == 0)
            {
                if (DifficultyMenu_AnimState.IsName("open"))
                {
                    // Rank steps go B to S and S to G to the right, and G to S and S to B to the
                    // left. Moving right from B needs RankB active and from S needs RankS active;
                    // moving left is always allowed.
                    switch(LevelManager.CurrentRoomSelectedRank)
                    {
                            case "B":
                            if (difficulty_menu.GetComponent<DifficultyMenuController>().RankB.activeSelf && horizontal > 0)
                            {
                                Difficulty_Arrow.localPosition = new Vector3(0f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                                LevelManager.CurrentRoomSelectedRank = "S";
                            }
                            break;
                            case "S":
                            if (difficulty_menu.GetComponent<DifficultyMenuController>().RankS.activeSelf && horizontal > 0)
                            {
                                Difficulty_Arrow.localPosition = new Vector3(0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                                LevelManager.CurrentRoomSelectedRank = "G";
                            }
                            else if (horizontal < 0)
                            {
                                Difficulty_Arrow.localPosition = new Vector3(-0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                                LevelManager.CurrentRoomSelectedRank = "B";
                            }
                            break;
                            case "G":
                            if (horizontal < 0)
                            {
                                Difficulty_Arrow.localPosition = new Vector3(0f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                                LevelManager.CurrentRoomSelectedRank = "S";
                            }
                            break;
                    }
                    // Re-reads the room data for the newly selected rank without rescanning doors.
                    InspectRoom(true, false);
                }
                else if (UseKeyMenu_AnimState.IsName("open"))
                {
                    if (!WaitForHorizontalInputKeyUp)
                    {
                        // The arrow only ever gets these two x values, so it acts as a two-way
                        // toggle; a press toward the side it is already on does nothing.
                        if (UseKey_Arrow.localPosition.x == -0.09f && horizontal > 0) { UseKey_Arrow.localPosition = new Vector3(0.09f, UseKey_Arrow.localPosition.y, UseKey_Arrow.localPosition.z); }
                        else if (UseKey_Arrow.localPosition.x == 0.09f && horizontal < 0) { UseKey_Arrow.localPosition = new Vector3(-0.09f, UseKey_Arrow.localPosition.y, UseKey_Arrow.localPosition.z); }
                    }
                }
                else
                {
                    // target_door is kept in the field so Update can drive its KeyMenuOpen
                    // animation on later frames.
                    target_door = horizontal > 0 ? EastDoor : WestDoor;
                    target_stair = horizontal > 0 ? EastStair : WestStair;
                    DoorController target = target_door;
                    // On the same side, a stair wins over a plain door.
                    if (target_stair != null) { target = target_stair; }
                    if (target != null)
                    {
                        // A door already unlocking is ignored, so a repeated press cannot start a
                        // second unlock.
                        if (target.locked && !target.unlocking)
                        {
                            // Unlocking is blocked in a curse room and while the intro, boss or
                            // passage menu is open; in a curse room the press opens the curse menu
                            // instead.
                            if (!CurrentRoom.CurseRoomEnabled && !IntroMenu_AnimState.IsName("open") && !BossMenu_AnimState.IsName("open") && !PassageMenu_AnimState.IsName("open"))
                            {
                                // With at least one key and the door not flagged unlockable, the
                                // player is asked with the use-key menu, arrow starting on the use
                                // side; otherwise Unlock(true) is called directly.
                                if (PlayerPrefs.GetInt("Keys") > 0 && !target.unlockable)
                                {
                                    CurrentRoom.FadeOutBossOverlay();
                                    UseKey_Arrow.localPosition = new Vector3(-0.09f, UseKey_Arrow.localPosition.y, UseKey_Arrow.localPosition.z);
                                    usekey_menu.GetComponent<Animator>().Play("open");
                                    usekey_menu.GetComponent<UseKeyController>().Target_Door = target;
                                    // Also guards against the same held press toggling the arrow
                                    // once the hold counter runs out.
                                    WaitForHorizontalInputKeyUp = true;
                                }
                                else { target.Unlock(true); }
                            }
                            else if (CurrentRoom.CurseRoomEnabled && !CurseMenu_AnimState.IsName("open")) { OpenCurseRoomMenu(); }
                        }
                        else if (!target.HasStairs) { GotoNextRoom((horizontal > 0) ? "east" : "west"); }
                        else
                        {
                            // Runs room exit cleanup only when the target is a stair, before the
                            // scene change.
                            if (target_stair != null) { OnRoomExit(CurrentRoom); }
                            if (target.StairDestination == "ending") { EnterPlace.Goto(SceneType.EndingLab); }
                            else
                            {
                                // StairDestination is "world_room": "3_12" sends the player to
                                // world 3, and Start then places the marker in room 12 through
                                // DestinationRoomNumber.
                                LevelManager.DestinationWorldNumber = int.Parse(target.StairDestination.Split('_')[0]);
                                LevelManager.DestinationRoomNumber = int.Parse(target.StairDestination.Split('_')[1]);
                                EnterPlace.Goto(SceneType.World);
                            }
                        }
                    }
                }
                HoldHorizontalInput = HoldDelay;
            }
            else if (horizontal == 0) { HoldHorizontalInput = 0; }

            float vertical = Input.GetAxis("Vertical");
            // Vertical input mirrors the horizontal door logic, with no stairs, and is ignored
            // while the difficulty or use-key menu is open.
            if (Mathf.Abs(vertical) > 0.5f && HoldVerticalInput == 0)
            {
                if (!DifficultyMenu_AnimState.IsName("open") && !UseKeyMenu_AnimState.IsName("open"))
                {
                    target_door = vertical > 0 ? NorthDoor : SouthDoor;
                    if (target_door != null && !target_door.unlocking)
                    {
                        if (target_door.locked)
                        {
                            if (!CurrentRoom.CurseRoomEnabled && !IntroMenu_AnimState.IsName("open") && !BossMenu_AnimState.IsName("open") && !PassageMenu_AnimState.IsName("open"))
                            {
                                // Unlike the horizontal path, opening the use-key menu here does
                                // not set WaitForHorizontalInputKeyUp, since a vertical press
                                // cannot move its arrow.
                                if (PlayerPrefs.GetInt("Keys") > 0 && !target_door.unlockable)
                                {
                                    CurrentRoom.FadeOutBossOverlay();
                                    UseKey_Arrow.localPosition = new Vector3(-0.09f, UseKey_Arrow.localPosition.y, UseKey_Arrow.localPosition.z);
                                    usekey_menu.GetComponent<Animator>().Play("open");
                                    usekey_menu.GetComponent<UseKeyController>().Target_Door = target_door;
                                }
                                else { target_door.Unlock(true); }
                            }
                            else if (CurrentRoom.CurseRoomEnabled && !CurseMenu_AnimState.IsName("open")) { OpenCurseRoomMenu(); }
                        }
                        else { GotoNextRoom(vertical > 0 ? "north" : "south"); }
                    }
                }
                HoldVerticalInput = HoldDelay;
            }
            else if (vertical == 0) { HoldVerticalInput = 0; }

            /***** Control section for jumping, confirmation, difficulty
            selection, intro intercation and shop entering
            ********/
            float jump = Input.GetAxis("Jump/Confirm");
            if (WaitForJumpInputKeyUp && jump == 0) { WaitForJumpInputKeyUp = false; }
            // Confirm fires once per press. JumpPressed is set only when the press was acted on,
            // so a press swallowed by WaitForJumpInputKeyUp is not latched.
            if (jump != 0 && !JumpPressed)
            {
                // Disabled rooms take confirm only to answer the use-key menu.
                if (!CurrentRoom.RoomDisabled || UseKeyMenu_AnimState.IsName("open"))
                {
                    if (!WaitForJumpInputKeyUp)
                    {
                        // The branch order matters. A first press opens the room's menu and sets a
                        // rank; with that menu already open, the press falls through to the last
                        // branch and enters the room with the selected rank.
                        if (CurrentRoom.RoomType == RoomTypes.Intro && !IntroMenu_AnimState.IsName("open") && !UseKeyMenu_AnimState.IsName("open"))
                        {
                            LevelManager.CurrentRoomSelectedRank = "B";
                            intro_menu.GetComponent<Animator>().Play("open");
                            InspectRoom(true, true);
                        }
                        else if (CurrentRoom.RoomType == RoomTypes.Passage && !PassageMenu_AnimState.IsName("open") && !UseKeyMenu_AnimState.IsName("open"))
                        {
                            LevelManager.CurrentRoomSelectedRank = "B";
                            passage_menu.GetComponent<Animator>().Play("open");
                            InspectRoom(true, true);
                        }
                        else if (CurrentRoom.IsShop && !CurrentRoom.TestRoomEnabled && !UseKeyMenu_AnimState.IsName("open"))
                        {
                            LevelManager.CurrentRoomSelectedRank = "B";
                            // The shop entry is not a test room and no use-key prompt is open, so
                            // the product fields are published before the scene change.
                            InspectRoom(true, true, true);
                            EnterPlace.Goto(SceneType.Room);
                        }
                        else if (CurrentRoom.CurseRoomEnabled && !CurseMenu_AnimState.IsName("open"))
                        { OpenCurseRoomMenu(); }
                        else if (CurrentRoom.RoomType == RoomTypes.Boss && !BossMenu_AnimState.IsName("open") && !UseKeyMenu_AnimState.IsName("open"))
                        {
                            LevelManager.CurrentRoomSelectedRank = "B";
                            boss_menu.GetComponent<Animator>().Play("open");
                            CurrentRoom.FadeOutBossOverlay();
                            InspectRoom(true, true);
                        }
                        else if (CurrentRoom.RoomType != RoomTypes.Boss && !CurrentRoom.CurseRoomEnabled && !DifficultyMenu_AnimState.IsName("open") && !UseKeyMenu_AnimState.IsName("open") && !IntroMenu_AnimState.IsName("open") && !PassageMenu_AnimState.IsName("open"))
                        {
                            // This first call refreshes the room data before the rank is chosen;
                            // the call after the rank is set loads the data for that rank.
                            InspectRoom(true, false);
                            difficulty_menu.GetComponent<Animator>().Play("open");
                            if (CurrentRoom.TestRoomEnabled)
                            {
                                LevelManager.CurrentRoomSelectedRank = "B";
                                Difficulty_Arrow.localPosition = new Vector3(-0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                            }
                            else if (LevelManager.CurrentRoomCompletedRanks.Contains("G"))
                            {
                                LevelManager.CurrentRoomSelectedRank = "B";
                                Difficulty_Arrow.localPosition = new Vector3(-0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                            }
                            else if (LevelManager.CurrentRoomCompletedRanks.Contains("S"))
                            {
                                LevelManager.CurrentRoomSelectedRank = "G";
                                Difficulty_Arrow.localPosition = new Vector3(0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                            }
                            else if (LevelManager.CurrentRoomCompletedRanks.Contains("B"))
                            {
                                LevelManager.CurrentRoomSelectedRank = "S";
                                Difficulty_Arrow.localPosition = new Vector3(0f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                            }
                            else
                            {
                                LevelManager.CurrentRoomSelectedRank = "B";
                                Difficulty_Arrow.localPosition = new Vector3(-0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
                            }
                            InspectRoom(true, true);
                        }
                        else if (!CurrentRoom.CurseRoomEnabled && UseKeyMenu_AnimState.IsName("open"))
                        {
                            // Arrow at 0.09 declines and clears the target. Arrow at -0.09 unlocks
                            // the door after a 0.15 s delay, letting the menu start closing first.
                            if (UseKey_Arrow.localPosition.x == 0.09f) 
                            {
                                CurrentRoom.FadeInBossOverlay();
                                usekey_menu.GetComponent<Animator>().Play("close");
                                usekey_menu.GetComponent<UseKeyController>().Target_Door = null;
                            }
                            else if (UseKey_Arrow.localPosition.x == -0.09f)
                            {
                                CurrentRoom.FadeInBossOverlay();
                                usekey_menu.GetComponent<Animator>().Play("close");
                                usekey_menu.GetComponent<UseKeyController>().Target_Door.DelayedUnlock(true, 0.15f);
                                usekey_menu.GetComponent<UseKeyController>().Target_Door = null;
                            }
                        }
                        else if (LevelManager.CurrentRoomSelectedRank != string.Empty) { EnterPlace.Goto(SceneType.Room); }
                        JumpPressed = true;
                    }
                }
            }
            else if (jump == 0 && JumpPressed) { JumpPressed = false; }

            /***** Additional controls
            ********/
            float cancel = Input.GetAxis("Cancel");
            if (cancel != 0 && !CancelPressed)
            {
                // Cancel closes every open menu and also clears the selected rank.
                CloseOverWorld_Menus();
                CancelPressed = true;
            }
            else if (cancel == 0 && CancelPressed) { CancelPressed = false; }

            float use = Input.GetAxis("Use/SwitchTab");
            // Only in DevMode; each Use press advances the current room's saved ranks one step.
            if (use != 0 && !UsePressed && LevelManager.DevMode)
            {
                CycleSaveState();
                UsePressed = true;
            }
            else if (use == 0 && UsePressed) { UsePressed = false; }
            
        }
        /***** Movement code
        ********/
        if (DoMove)
        {
            // Called every frame of the glide with the cached menu states, so a menu open when the
            // move began is closed.
            CloseOverWorld_Menus();
            // At the default speed of 3 units per second, a 0.5 unit hop between rooms takes about
            // 0.17 s.
            float step = speed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, TargetRoom.position, step);
            // Exact equality is reached because MoveTowards returns the target itself once it is
            // within one step.
            if (transform.position == TargetRoom.position)
            {
                DoMove = false;
                TargetRoom = null;
                // Full rescan at the new room; doors are collected again because they differ per
                // room.
                InspectRoom(false, true);
            }
        }

        /***** Dev tools
        ********/
        if (LevelManager.DevMode)
        {
            // The test room key acts on key release, and only on Windows players and the Windows
            // editor.
            if (Input.GetKeyUp(LoadTestRoomKey) && !Inventory.Opened)
            {
                if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                { ActivateTestRoom(); }
            }
            if (Input.GetKeyDown(PreviousWorldKey))
            {
                // Worlds wrap between 1 and 5: previous from world 1 goes to 5, and next from 5
                // goes to 1; both land in room 1.
                LevelManager.DestinationWorldNumber = LevelManager.CurrentWorldNumber == 1 ? 5 : LevelManager.CurrentWorldNumber - 1;
                LevelManager.DestinationRoomNumber = 1;
                EnterPlace.QuickFade = true;
                EnterPlace.Goto(SceneType.World);
            }
            if (Input.GetKeyDown(NextWorldKey))
            {
                LevelManager.DestinationWorldNumber = LevelManager.CurrentWorldNumber == 5 ? 1 : LevelManager.CurrentWorldNumber + 1;
                LevelManager.DestinationRoomNumber = 1;
                EnterPlace.QuickFade = true;
                EnterPlace.Goto(SceneType.World);
            }
        }
    }

    /// <summary>
    /// Dev tool that cycles a room's saved ranks: none to B (selects S), B to S (selects G), S to
    /// G, and G back to none. Intro, boss and passage rooms only toggle between none and B.
    /// </summary>
    private void CycleSaveState()
    {
        // Shops, curse rooms and test rooms have no ranks to cycle.
        if (CurrentRoom.IsShop || CurrentRoom.CurseRoomEnabled || CurrentRoom.TestRoomEnabled) { return; }
        if (LevelManager.CurrentRoomCompletedRanks.Contains("G") || ((CurrentRoom.IsIntro || CurrentRoom.IsBoss || CurrentRoom.IsPassage) && LevelManager.CurrentRoomCompletedRanks.Contains("B")))
        {
            // Clearing removes ranks and both kinds of reads, then selects B again.
            LevelManager.RemoveRanks();
            LevelManager.RemoveReads(true);
            LevelManager.RemoveReads(false);
            Difficulty_Arrow.localPosition = new Vector3(-0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
            LevelManager.CurrentRoomSelectedRank = "B";
        }
        else if (LevelManager.CurrentRoomCompletedRanks.Contains("S") && !CurrentRoom.IsIntro && !CurrentRoom.IsBoss && !CurrentRoom.IsPassage)
        {
            LevelManager.SaveRank("G");
            LevelManager.CurrentRoomSelectedRank = "G";
        }
        else if (LevelManager.CurrentRoomCompletedRanks.Contains("B") && !CurrentRoom.IsIntro && !CurrentRoom.IsBoss && !CurrentRoom.IsPassage)
        {
            LevelManager.SaveRank("S");
            Difficulty_Arrow.localPosition = new Vector3(0.11f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
            LevelManager.CurrentRoomSelectedRank = "G";
        }
        else if (LevelManager.CurrentRoomCompletedRanks == string.Empty)
        {
            LevelManager.SaveRank("B");
            Difficulty_Arrow.localPosition = new Vector3(0f, Difficulty_Arrow.localPosition.y, Difficulty_Arrow.localPosition.z);
            LevelManager.CurrentRoomSelectedRank = "S";
        }
        // After the save changes, the room reloads its save, the room data is re-read, and every
        // door re-checks its rooms so locks follow the new ranks.
        CurrentRoom.LoadSave();
        InspectRoom(false, true);
        RefreshDoors();
    }

    private void ActivateTestRoom() { StartCoroutine(CoActivateTestRoom()); }
    private IEnumerator CoActivateTestRoom()
    {
        // Menus are closed without fading the boss overlay back in. The 0.1 s wait, taken only
        // when a menu was open, lets the close start before the room is toggled.
        if (CloseOverWorld_Menus(false)) { yield return new WaitForSeconds(0.1f); }
        ActivateSpecialRoom("TestRoom");
    }

    private bool CloseOverWorld_Menus() { return CloseOverWorld_Menus(true); }
    /// <summary>
    /// Returns whether any menu was closed. It always clears the selected rank, which stops a later
    /// confirm from entering a room.
    /// </summary>
    private bool CloseOverWorld_Menus(bool fadein_boss_overlay)
    {
        bool menu_closed = false;
        if (IntroMenu_AnimState.IsName("open")) { intro_menu.GetComponent<Animator>().Play("close"); menu_closed = true; }
        if (PassageMenu_AnimState.IsName("open")) { passage_menu.GetComponent<Animator>().Play("close"); menu_closed = true; }
        if (DifficultyMenu_AnimState.IsName("open")) { difficulty_menu.GetComponent<Animator>().Play("close"); menu_closed = true; }
        if (CurseMenu_AnimState.IsName("open")) { curse_menu.GetComponent<Animator>().Play("close"); menu_closed = true; }
        if (UseKeyMenu_AnimState.IsName("open"))
        {
            // The boss overlay fades back in only when asked to and never for test rooms.
            if (fadein_boss_overlay && !CurrentRoom.TestRoomEnabled) { CurrentRoom.FadeInBossOverlay(); }
            usekey_menu.GetComponent<Animator>().Play("close");
            usekey_menu.GetComponent<UseKeyController>().Target_Door = null;
            menu_closed = true;
        }
        if (BossMenu_AnimState.IsName("open"))
        {
            if (fadein_boss_overlay && !CurrentRoom.TestRoomEnabled) { CurrentRoom.FadeInBossOverlay(); }
            boss_menu.GetComponent<Animator>().Play("close");
            menu_closed = true;
        }
        LevelManager.CurrentRoomSelectedRank = string.Empty;
        return menu_closed; 
    }

    private void GotoNextRoom(string direction)
    {
        // Only the four direction strings are passed; any other string would probe the marker's
        // own position.
        Vector3 next_room_position = transform.position;
        switch(direction)
        {
            case "north":
                // Rooms sit 0.5 units apart, so the probe point is the centre of the neighbour in
                // that direction.
                next_room_position = new Vector3(transform.position.x, transform.position.y + 0.5f, 0);
                break;
            case "east":
                next_room_position = new Vector3(transform.position.x + 0.5f, transform.position.y, 0);
                break;
            case "south":
                next_room_position = new Vector3(transform.position.x, transform.position.y - 0.5f, 0);
                break;
            case "west":
                next_room_position = new Vector3(transform.position.x - 0.5f, transform.position.y, 0);
                break;
        }
        // A small 0.08 radius hits only the neighbouring room. The first collider with a
        // RoomController wins, and if none is found, nothing moves.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(next_room_position, 0.08f);
        foreach(Collider2D col in colliders)
        {
            RoomController room = col.GetComponent<RoomController>();
            if (room != null)
            {
                // Exit cleanup starts before the glide, so it runs while the marker is moving.
                OnRoomExit(CurrentRoom);
                TargetRoom = room.transform;
                DoMove = true;
                break;
            }
        }
    }

    private void OnRoomExit(RoomController Room) { StartCoroutine(CoOnRoomExit(Room)); }
    private IEnumerator CoOnRoomExit(RoomController Room)
    {
        // Test rooms are turned off at once when leaving.
        if (Room.TestRoomEnabled) { Room.ToggleTestRoom(); }
        if (Room.CurseRoomEnabled)
        {
            Room.BeginExitCurseRoom();
            // The 0.35 s wait outlasts the roughly 0.17 s glide. By then InspectRoom has moved
            // CurrentRoom to the new room, so the curse room is toggled off only if the marker
            // really left it.
            yield return new WaitForSeconds(0.35f);
            if (Room.RoomID != CurrentRoom.RoomID || Room.RoomType != CurrentRoom.RoomType) { Room.ToggleCurseRoom(); }
        }
    }

    private void ActivateSpecialRoom(string type)
    {
        // Uses the same 0.25 radius as InspectRoom and toggles every room under the marker that is
        // not disabled.
        Collider2D[] all_cols = Physics2D.OverlapCircleAll(transform.position, 0.25f);
        foreach (Collider2D col in all_cols)
        {
            RoomController room = col.GetComponent<RoomController>();
            if (room != null && !room.RoomDisabled)
            {
                switch(type)
                {
                    case "CurseRoom":
                        room.ToggleCurseRoom();
                        break;
                    case "TestRoom":
                        room.ToggleTestRoom(true);
                        break;
                }
            }
        }
    }
    
    private void CleanseCurse() { StartCoroutine(CoCleanseCurse()); }
    private IEnumerator CoCleanseCurse()
    {
        // Input stays locked for the full cleanse, about 0.85 s, so no menu or move runs
        // mid-cleanse. The pref is deleted before the room is read again, so the cleanse happens
        // once, and the room is read once it has turned back.
        LockInput = true;
        // The curse object is looked up by tag when the cleanse starts and must exist.
        CurseController Curse = GameObject.FindWithTag("curse").GetComponent<CurseController>();
        yield return new WaitForSeconds(0.5f);
        Curse.RemoveCurse();
        // Waits for the curse check with exit_action true, so a curse room under the marker is
        // left before the pref is removed.
        yield return StartCoroutine(CoCheckCurseRoom(true));
        PlayerPrefs.DeleteKey("CurseRemove");
        InspectRoom(true, true);
        yield return new WaitForSeconds(0.2f);
        LockInput = false;
    }

    private void OpenCurseRoomMenu()
    {
        // Rank B makes InspectRoom pick the curse dialogs from CurseStartDiags and CurseEndDiags.
        LevelManager.CurrentRoomSelectedRank = "B";
        curse_menu.GetComponent<Animator>().Play("open");
        // Publishes the curse room's data for rank B so entering uses it.
        InspectRoom(true, true);
    }

    public void CheckCurseRoom(bool exit_action) { StartCoroutine(CoCheckCurseRoom(exit_action)); }
    /// <summary>
    /// The menu states are read fresh into locals, which hide the cached fields, because this runs
    /// from InspectRoom when the cached values may be stale.
    /// </summary>
    public IEnumerator CoCheckCurseRoom(bool exit_action)
    {
        AnimatorStateInfo DifficultyMenu_AnimState = difficulty_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo CurseMenu_AnimState = curse_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo UseKeyMenu_AnimState = usekey_menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        // A curse count at or above CurseController.MaxAmount turns the room under the marker into
        // a curse room and closes the difficulty and use-key menus. Shops, intro rooms, test rooms
        // and rooms already cursed are excluded.
        if (PlayerPrefs.GetInt("Curse") >= CurseController.MaxAmount && !CurrentRoom.IsShop && !CurrentRoom.IsIntro && !CurrentRoom.CurseRoomEnabled && !CurrentRoom.TestRoomEnabled)
        {
            ActivateSpecialRoom("CurseRoom");
            if (DifficultyMenu_AnimState.IsName("open")) { difficulty_menu.GetComponent<Animator>().Play("close"); }
            if (UseKeyMenu_AnimState.IsName("open")) { usekey_menu.GetComponent<Animator>().Play("close"); }
        }
        else if (CurrentRoom.CurseRoomEnabled && exit_action)
        {
            CurrentRoom.BeginExitCurseRoom();
            // The 0.15 s gives the exit animation time to start before the room is toggled back.
            yield return new WaitForSeconds(0.15f);
            CurrentRoom.ToggleCurseRoom(true);
            if (CurseMenu_AnimState.IsName("open")) { curse_menu.GetComponent<Animator>().Play("close");}
        }
    }
    
    private void RefreshDoors()
    {
        // Each door re-checks its rooms, for example after CycleSaveState changed what is
        // completed.
        if (NorthDoor != null) { NorthDoor.InspectRooms(); }
        if (EastDoor != null) { EastDoor.InspectRooms(); }
        if (SouthDoor != null) { SouthDoor.InspectRooms(); }
        if (WestDoor != null) { WestDoor.InspectRooms(); }
        if (EastStair != null) { EastStair.InspectRooms(); }
        if (WestStair != null) { WestStair.InspectRooms(); }
    }

    /// <summary>
    /// ignore_doors_and_stairs keeps the current door fields and skips the door scan;
    /// load_room_data makes the room load its data; load_shop_data also publishes the six shop
    /// products, but only for shops.
    /// </summary>
    public void InspectRoom(bool ignore_doors_and_stairs, bool load_room_data, bool load_shop_data = false)
    {
        // A full scan first clears all six door fields, so a side with no door stays null.
        if (!ignore_doors_and_stairs)
        {
            NorthDoor = null;
            EastDoor = null;
            SouthDoor = null;
            WestDoor = null;
            EastStair = null;
            WestStair = null;
        }
        // The 0.25 radius reaches doors halfway to the neighbours, which sit 0.5 units away, but
        // not the neighbouring rooms' centres.
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, 0.25f);
        foreach (Collider2D col in colliders)
        {
            if (!ignore_doors_and_stairs)
            {
                DoorController door = col.GetComponent<DoorController>();
                if (door != null)
                {
                    if (!door.HasStairs)
                    {
                        // Sides are chosen by exact coordinate equality, so a door counts only if
                        // it sits exactly on the marker's row or column.
                        if (door.transform.position.y == transform.position.y)
                        {
                            if (door.transform.position.x > transform.position.x) { EastDoor = door; }
                            else if (door.transform.position.x < transform.position.x) { WestDoor = door; }
                        }
                        if (door.transform.position.x == transform.position.x)
                        {
                            if (door.transform.position.y > transform.position.y) { NorthDoor = door; }
                            else if (door.transform.position.y < transform.position.y) { SouthDoor = door; }
                        }
                    }
                    else
                    {
                        DoorController stair = door;
                        if (stair.transform.position.y == transform.position.y)
                        {
                            // A stair's side comes from goWest as well as its position: an east
                            // stair must not go west, and a west stair must go west.
                            if (stair.transform.position.x > transform.position.x && !stair.goWest) { EastStair = stair; }
                            else if (stair.transform.position.x < transform.position.x && stair.goWest) { WestStair = stair; }
                        }
                    }
                }
            }
            RoomController room = col.GetComponent<RoomController>();
            if (room != null)
            {
                // If several room colliders overlap, the last one in the array ends up as
                // CurrentRoom.
                CurrentRoom = room;
                difficulty_menu = room.DifficultyMenu;
                usekey_menu = room.UseKeyMenu;
                curse_menu = room.CurseMenu;
                boss_menu = room.BossMenu;
                intro_menu = room.IntroMenu;
                passage_menu = room.PassageMenu;
                LevelManager.CurrentRoomID = room.RoomID;
                // Both menus must carry their controllers with an Arrow, or this throws for every
                // room.
                UseKey_Arrow = usekey_menu.GetComponent<UseKeyController>().Arrow.transform;
                Difficulty_Arrow = difficulty_menu.GetComponent<DifficultyMenuController>().Arrow.transform;
                // A disabled room still becomes CurrentRoom and provides menus, but it publishes
                // no data and saves no position.
                if (!room.RoomDisabled)
                {
                    CheckCurseRoom(false);
                    // A pending cleanse flag starts the cleanse, which locks input until it ends.
                    if (PlayerPrefs.GetInt("CurseRemove") == 1) { CleanseCurse(); }
                    if (load_room_data) { room.LoadRoomData(); }
                    room.WakeLights();
                    // Recorded so Start can restore this spot after a scene change.
                    LevelManager.LastWorldPosition = transform.position;
                    LevelManager.CurrentRoomCompletedRanks = room.RoomCompletedRanks;
                    LevelManager.CurrentRoomScheme = room.RoomScheme;
                    LevelManager.CurrentRoomType = room.RoomType;
                    LevelManager.CurrentRoomTestRoomEnabled = room.TestRoomEnabled;
                    LevelManager.CurrentRoomGenericDiags = room.GenericDiags;
                    LevelManager.CurrentRoomCoins = room.CoinsAmount;
                    LevelManager.CurrentRoomGems = room.GemsAmount;
                    NumberSign.RefreshNumber();
                    // Shop data is copied only on request, which happens when entering a shop with
                    // confirm.
                    if (room.IsShop && load_shop_data)
                    {
                        LevelManager.CurrentShopProductA = room.ProductA;
                        LevelManager.CurrentShopProductB = room.ProductB;
                        LevelManager.CurrentShopProductC = room.ProductC;
                        LevelManager.CurrentShopProductD = room.ProductD;
                        LevelManager.CurrentShopProductE = room.ProductE;
                        LevelManager.CurrentShopProductF = room.ProductF;
                        LevelManager.Last_ProductA_Index = room.ProductA_Index;
                        LevelManager.Last_ProductB_Index = room.ProductB_Index;
                        LevelManager.Last_ProductC_Index = room.ProductC_Index;
                        LevelManager.Last_ProductD_Index = room.ProductD_Index;
                        LevelManager.Last_ProductE_Index = room.ProductE_Index;
                        LevelManager.Last_ProductF_Index = room.ProductF_Index;
                        LevelManager.CurrentShopProductA_IsHat = room.ProductA_IsHat;
                        LevelManager.CurrentShopProductB_IsHat = room.ProductB_IsHat;
                        LevelManager.CurrentShopProductC_IsHat = room.ProductC_IsHat;
                        LevelManager.CurrentShopProductD_IsHat = room.ProductD_IsHat;
                        LevelManager.CurrentShopProductE_IsHat = room.ProductE_IsHat;
                        LevelManager.CurrentShopProductF_IsHat = room.ProductF_IsHat;
                        LevelManager.CurrentShopProductA_Price = room.ProductA_Price;
                        LevelManager.CurrentShopProductB_Price = room.ProductB_Price;
                        LevelManager.CurrentShopProductC_Price = room.ProductC_Price;
                        LevelManager.CurrentShopProductD_Price = room.ProductD_Price;
                        LevelManager.CurrentShopProductE_Price = room.ProductE_Price;
                        LevelManager.CurrentShopProductF_Price = room.ProductF_Price;
                        LevelManager.CurrentShopProductA_Amount = room.ProductA_Amount;
                        LevelManager.CurrentShopProductB_Amount = room.ProductB_Amount;
                        LevelManager.CurrentShopProductC_Amount = room.ProductC_Amount;
                        LevelManager.CurrentShopProductD_Amount = room.ProductD_Amount;
                        LevelManager.CurrentShopProductE_Amount = room.ProductE_Amount;
                        LevelManager.CurrentShopProductF_Amount = room.ProductF_Amount;
                    }

                    // An empty rank, after menus are closed, leaves the previously published
                    // dialog, time and pattern values unchanged.
                    switch (LevelManager.CurrentRoomSelectedRank)
                    {
                        case "B":
                            if (room.CurseRoomEnabled)
                            {
                                int index = PlayerPrefs.GetInt("CurseEncounter");
                                // The encounter index is clamped to the last entry and saved back:
                                // with 3 start dialogs, a stored 5 becomes 2.
                                if (index > room.CurseStartDiags.Length - 1)
                                {
                                    index = room.CurseStartDiags.Length - 1;
                                    PlayerPrefs.SetInt("CurseEncounter", index);
                                }
                                LevelManager.CurrentRoomStartDiag = room.CurseStartDiags[index];
                                LevelManager.CurrentRoomEndDiag = room.CurseEndDiags[index];
                            }
                            else
                            {
                                LevelManager.CurrentRoomStartDiag = room.EasyStartDiag;
                                LevelManager.CurrentRoomEndDiag = room.EasyEndDiag;
                            }
                            LevelManager.CurrentRoomTime = room.EasyTime;
                            LevelManager.CurrentRoomRandomExec = room.EasyRandomExec;
                            LevelManager.CurrentPatterns = room.EasyPatterns;
                            break;
                        case "S":
                            LevelManager.CurrentRoomStartDiag = room.MediumStartDiag;
                            LevelManager.CurrentRoomEndDiag = room.MediumEndDiag;
                            LevelManager.CurrentRoomTime = room.MediumTime;
                            LevelManager.CurrentRoomRandomExec = room.MediumRandomExec;
                            LevelManager.CurrentPatterns = room.MediumPatterns;
                            break;
                        case "G":
                            LevelManager.CurrentRoomStartDiag = room.HardStartDiag;
                            LevelManager.CurrentRoomEndDiag = room.HardEndDiag;
                            LevelManager.CurrentRoomTime = room.HardTime;
                            LevelManager.CurrentRoomRandomExec = room.HardRandomExec;
                            LevelManager.CurrentPatterns = room.HardPatterns;
                            break;
                    }
                    // Saved on every read of a room that is not disabled, so Start can restore it
                    // when LastWorldPosition is zero.
                    PlayerPrefs.SetFloat("ChibiPositionX", transform.position.x);
                    PlayerPrefs.SetFloat("ChibiPositionY", transform.position.y);
                }
            }
        }
    }
}
