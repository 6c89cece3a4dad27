/*
 * Runs the game's dialogue box. Static entry points queue a text, Update starts it once the room
 * allows, and a coroutine types it out one character at a time while carrying out brace tags
 * embedded in the text. Other scripts mostly talk to this class through static flags such as Init,
 * DiagText, ShopTextRunning, NoPause and EndLevel, which Update reads on a later frame; the
 * instance itself holds the text, position and layout. CoInitDiag prepares the box, and CoRunDiag
 * prints and runs tags until the text ends or a hold tag stops it. Update then resumes held text
 * on the confirm button or ends it early on cancel. Close tears the box down, records read room
 * texts in PlayerPrefs and tells MainSetup whether to resume traps or leave the room.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Needs an AudioSource on the same GameObject, which Awake sets up for the typing blips.
/// </summary>
public class DialogueController : MonoBehaviour
{
    /// <summary>
    /// Set by ReplaceText. The next Update overwrites the whole displayed text with it and then
    /// empties it, so a non-empty value is applied exactly once.
    /// </summary>
    public static string TextReplacement = string.Empty;

    /// <summary>
    /// Index in CurrentText of the next character or tag to process. It survives a {hold}, so
    /// RunDiag resumes exactly where printing stopped.
    /// </summary>
    private int currentPosition;
    /// <summary>
    /// Line breaks printed since the box was last cleared. CoRunDiag wipes the box before the next
    /// character once this reaches 3, so at most three lines show at a time.
    /// </summary>
    public int newlines;

    public Camera UICamera;
    public GUIText DialogueGUIText;
    public GameObject DialogueArrow;
    public GameObject DialogueBG;
    public GameObject ShopDialogueBG;
    public GameObject DialogueBaloon;
    /// <summary>
    /// Cooldown against repeated confirm presses. Resuming a held text sets it to 65, and
    /// FixedUpdate lowers it by 3.333 per step, so about 20 physics steps pass before Update
    /// accepts another confirm press.
    /// </summary>
    public float HoldJumpInput = 0.0f;
    /// <summary>
    /// True while the confirm button is held after a press that did not resume a hold. FastForward
    /// reads it to drop the per-character delay.
    /// </summary>
    public static bool JumpPressed;
    public GameObject[] Actors;

    /// <summary>
    /// Set by a {hold} tag. It ends the typing loop until a confirm press in Update clears it and
    /// restarts RunDiag.
    /// </summary>
    private bool Hold;
    /// <summary>
    /// Set by a {shop_hold} tag. It ends the loop until another script raises CloseShopDiag.
    /// </summary>
    private bool ShopHold;
    /// <summary>
    /// Shake state: the position to restore, the remaining full-strength time, the current random
    /// offset radius and how much that radius drops per tick once the hold runs out.
    /// </summary>
    private Vector3 original_position;
    private float shake_decay;
    private float shake_hold = 0.0f;
    private float shake_intensity = 0.0f;
    /// <summary>
    /// Layout values in screen pixels, computed once in Start from the Global fields scaled by the
    /// camera multiplier.
    /// </summary>
    private int side_margin;
    private int bottom_margin;
    private int width;
    private int height;
    private float multiplier;
    /// <summary>
    /// Records whether DoEditorFix has raised the box for the editor, so each change is applied
    /// once per toggle.
    /// </summary>
    private bool EditorHeightFix;
    /// <summary>
    /// The whole text being printed, rebuilt by CoInitDiag from DiagText so that every source line
    /// ends in a newline.
    /// </summary>
    private string CurrentText = string.Empty;
    /// <summary>
    /// Markup for the character being printed. In shop mode it keeps growing and is shown all at
    /// once when the loop stops.
    /// </summary>
    private string BufferedText = string.Empty;
    /// <summary>
    /// Colour from a {color=} tag or an asterisk emote. When empty, the speaker colour or plain
    /// text applies.
    /// </summary>
    private string TextColor = string.Empty;

    /// <summary>
    /// Request flag. A Run method sets it together with DiagText, and Update clears it when it
    /// actually starts the dialogue.
    /// </summary>
    public static bool Init;
    /// <summary>
    /// Number formatted into the resource name that RunFromFile loads.
    /// </summary>
    public static int DiagNum;
    /// <summary>
    /// Text waiting to be started. CoInitDiag copies it into CurrentText and empties it.
    /// </summary>
    public static string DiagText;
    /// <summary>
    /// True from the frame Update starts a dialogue until Close. DialoguesEnded and the cancel and
    /// confirm handling depend on it.
    /// </summary>
    public static bool Running;
    /// <summary>
    /// Whether the running text is the room's start or end text. This is decided by comparing
    /// strings with LevelManager's texts, and Close uses it to record the text as read.
    /// </summary>
    public static bool IsOP;
    public static bool IsED;
    /// <summary>
    /// Makes Close schedule leaving the room instead of unpausing traps. Set by CoRunTextAndEnd.
    /// </summary>
    public static bool EndLevel;
    /// <summary>
    /// Set by Close so that any CoRunDiag still suspended stops at its next check.
    /// </summary>
    public static bool Closed;
    public static bool DialogueIsClosing;
    /// <summary>
    /// Runs a text without pausing traps. {hold} is skipped, and fast-forward and cancel-skip are
    /// off; Close clears the flag.
    /// </summary>
    public static bool NoPause;
    /// <summary>
    /// Shop mode: a different background and colour, no typing blips and no per-character delay,
    /// and the loop stops at {shop_hold}.
    /// </summary>
    public static bool ShopTextRunning;
    /// <summary>
    /// Raised by other code to resume a text stopped at {shop_hold}. Update consumes it.
    /// </summary>
    public static bool CloseShopDiag = false;
    /// <summary>
    /// Edge detector for the cancel axis, so holding the button skips only once.
    /// </summary>
    public static bool CancelPressed;
    /// <summary>
    /// Read means the key is in PlayerPrefs for this room from any visit. JustRead means Close
    /// finished the text during this scene.
    /// </summary>
    public static bool OP_Read;
    public static bool ED_Read;
    public static bool OP_JustRead;
    public static bool ED_JustRead;
    /// <summary>
    /// Whether the room's start text is skipped on entry. Decided in Awake.
    /// </summary>
    public static bool Skip_OP;
    public static bool Skip_ED;
    /// <summary>
    /// Set when the cancel button closed the start text; in that case the text is not recorded as
    /// read.
    /// </summary>
    public static bool OP_Manual_Skipped;
    /// <summary>
    /// Set around the staged start of the opening text and cleared by Close.
    /// </summary>
    public static bool LockInputs;
    /// <summary>
    /// The voice blip volume actually used: the saved option multiplied by DefaultBlipsVolume.
    /// </summary>
    public static float BlipsVolume;
    public static float DefaultBlipsVolume = 0.15f;

    /// <summary>
    /// Base layout in pixels before scaling by CamerasInit.Multiplier.
    /// </summary>
    public int GlobalSideMargin = 105;
    public int GlobalBottomMargin = 15;
    public int GlobalHeight = 98;
    /// <summary>
    /// Index into Actors of who stands on each side, or -1 when the side is empty. BaloonArrow uses
    /// these to pick the voice and colour.
    /// </summary>
    public int RightActor = -1;
    public int LeftActor = -1;

    /// <summary>
    /// Pitch of the typing blip for the current speaker. A value of -1 means no blip.
    /// </summary>
    public float SpeechTone = -1.0f;
    /// <summary>
    /// Hex colour wrapped around each character of the current speaker. Empty means none.
    /// </summary>
    public string ActorTextColor = string.Empty;
    private LordGraveController LordGrave;
    public AudioClip lg_spawn_sound;

    public Sprite CrownedHeadSprite;
    public Sprite DialogueBaloonSpriteLight;
    public Sprite DialogueBaloonSpriteDark;

    private AudioSource VoiceAudioSource;

    /// <summary>
    /// Static fields keep their values across scene loads, so every per-dialogue flag is reset here
    /// for the new scene.
    /// </summary>
    private void Awake()
    {
        Init = false;
        DiagNum = 0;
        DiagText = string.Empty;
        Running = false;
        EndLevel = false;
        Closed = false;
        DialogueIsClosing = false;
        NoPause = false;
        LockInputs = false;
        IsOP = false;
        IsED = false;
        OP_JustRead = false;
        ED_JustRead = false;
        OP_Manual_Skipped = false;

        // Ignoring the listener volume makes blip loudness depend only on BlipsVolume.
        VoiceAudioSource = GetComponent<AudioSource>();
        VoiceAudioSource.ignoreListenerVolume = true;
        UpdateBlipsVolume();

        // Read lists are stored per world. For example, world 1 uses the keys World_001_Read_OPs
        // and World_001_Read_EDs, each holding a comma-joined list of DiagSaveName values.
        string world_read_op = PlayerPrefs.GetString("World_" + LevelManager.CurrentWorldNumber.ToString("D3") + "_Read_OPs");
        string world_read_ed = PlayerPrefs.GetString("World_" + LevelManager.CurrentWorldNumber.ToString("D3") + "_Read_EDs");

        // A substring test on each list tells whether this room's start and end texts were read
        // before.
        OP_Read = world_read_op.Contains(DiagSaveName("OP"));
        ED_Read = world_read_ed.Contains(DiagSaveName("ED"));

        // The start text is skipped only when it was read before and either the screen was just
        // refreshed or the skip option is 1. An unread text always plays.
        if((CamerasInit.JustRefreshedScreen || PlayerPrefs.GetInt("Option_SkipDiags") == 1) && OP_Read)
        {
            Skip_OP = true;
        }
        else
        {
            Skip_OP = false;
        }

        Skip_ED = false;

        // In these scenes the first actor gets the crowned head sprite.
        if(LevelManager.SceneNameContains("Lab") || LevelManager.SceneNameContains("Ending_Intro"))
        {
            Transform Head = Actors[0].transform.Find("Character/Head");
            Head.GetComponent<SpriteRenderer>().sprite = CrownedHeadSprite;
        }
    }

    /// <summary>
    /// Lets other scripts wait for the opening. It is true once nothing is running and the start
    /// text either finished in this scene or was skipped as already read.
    /// </summary>
    public static bool DialoguesEnded()
    {
        return !Running && ((!Skip_OP && OP_JustRead) || (Skip_OP && OP_Read));
    }

    /// <summary>
    /// Builds the key that identifies a room's text in the read lists. For example, type OP, room
    /// 1_4 and rank B in a Regular room give OP_1_4_B_REGULAR. Curse rooms use the room scheme in
    /// place of rank and type.
    /// </summary>
    private string DiagSaveName(string type)
    {
        if (LevelManager.CurrentRoomType == RoomTypes.Curse)
        {
            return type + "_" + LevelManager.CurrentRoomID + "_" + LevelManager.CurrentRoomScheme.ToString().ToUpper();            
        }
        else
        {
            return type + "_" + LevelManager.CurrentRoomID + "_" + LevelManager.CurrentRoomSelectedRank + "_" + LevelManager.CurrentRoomType.ToString().ToUpper();
        }
    }

    /// <summary>
    /// Runs as a coroutine so the intro and room-opening sequences can wait. Layout is computed
    /// first because every later positioning call uses these values.
    /// </summary>
    private IEnumerator Start()
    {
        multiplier = CamerasInit.Multiplier;

        UICamera = GameObject.FindWithTag("UICameraLowest").GetComponent<Camera>();
        // With multiplier 2 the side margin is 210, halved to 105 at medium units per pixel. The
        // bottom margin is 30, the height is 196, and the width is the screen width minus twice
        // the side margin.
        side_margin = (int)(GlobalSideMargin * multiplier);

        if(CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Medium)
        {
            side_margin = side_margin / 2;
        }

        bottom_margin = (int)(GlobalBottomMargin * multiplier);
        width = Screen.width - (side_margin * 2);
        height = (int)(GlobalHeight * multiplier);

        if (GameObject.FindWithTag("LordGrave") != null)
        {
            LordGrave = GameObject.FindWithTag("LordGrave").GetComponent<LordGraveController>();
        }

        // The text starts 20 scaled pixels inside the side margin, with tighter line spacing when
        // the multiplier is above 1.
        DialogueGUIText.pixelOffset = new Vector2(side_margin + 20 * multiplier, height - 5);
        DialogueGUIText.lineSpacing = multiplier > 1 ? 1.2f : 1.35f;

        // Font sizes for 700 and 1000 units per pixel are fixed. Other values use 8 × (UPP / 100 −
        // 1), so 300 gives 16.
        if(CamerasInit.GetUPP() == 700)
        {
            DialogueGUIText.fontSize = 45;
        }
        else if(CamerasInit.GetUPP() == 1000)
        {
            DialogueGUIText.fontSize = 65;
        }
        else
        {
            DialogueGUIText.fontSize = (int)(8 * ((CamerasInit.GetUPP() / 100.0f) - 1));
        }

        // Every actor is parked at x = −2 × multiplier until EnterActor moves it.
        foreach (GameObject go in Actors)
        {
            go.transform.localPosition = new Vector3(-2 * multiplier, 0, 0);
        }

        // The continue arrow sits 19 scaled pixels in from the box's right and bottom edges,
        // converted to world units and rounded by TrimFloat.
        float d_arrow_x = TrimFloat(UICamera.ScreenToWorldPoint(new Vector3(width + side_margin - 19 * multiplier, 0, 0)).x);
        float d_arrow_y = TrimFloat(UICamera.ScreenToWorldPoint(new Vector3(0, bottom_margin + 19 * multiplier, 0)).y);
        DialogueArrow.transform.localPosition = new Vector3(d_arrow_x, d_arrow_y, 0);

        // Starting a new game wipes all PlayerPrefs except five display and volume settings, which
        // are read first and written back afterwards.
        if (LevelManager.SceneNameContains("Start_Intro"))
        {
            int fs = PlayerPrefs.GetInt("Option_Fullscreen");
            int ws = PlayerPrefs.GetInt("Option_WindowSize");
            float sv = PlayerPrefs.GetFloat("SoundVolume");
            float mv = PlayerPrefs.GetFloat("MusicVolume");
            float bv = PlayerPrefs.GetFloat("BlipsVolume");

            PlayerPrefs.DeleteAll();

            PlayerPrefs.SetInt("Option_Fullscreen", fs);
            PlayerPrefs.SetInt("Option_WindowSize", ws);
            PlayerPrefs.SetFloat("SoundVolume", sv);
            PlayerPrefs.SetFloat("MusicVolume", mv);
            PlayerPrefs.SetFloat("BlipsVolume", bv);

            // Progress held in LevelManager statics is reset too. The room texts are cleared so
            // the intro text is not matched as this room's start or end text.
            LevelManager.EquippedHat = 0;
            LevelManager.EquippedItem = 0;
            LevelManager.LastWorldPosition = Vector3.zero;
            LevelManager.DestinationWorldNumber = 1;
            LevelManager.DestinationRoomNumber = 0;

            LevelManager.CurrentRoomStartDiag = string.Empty;
            LevelManager.CurrentRoomEndDiag = string.Empty;

            TextAsset ta = Resources.Load("GameStart_Dialogue") as TextAsset;

            // RunTextAndEnd sets EndLevel, so closing this text leaves the room.
            RunTextAndEnd(ta.text, 0.5f);
        }
        else if(LevelManager.SceneNameContains("Ending_Intro"))
        {
            LevelManager.CurrentRoomStartDiag = string.Empty;
            LevelManager.CurrentRoomEndDiag = string.Empty;

            TextAsset EndingTextAsset = Resources.Load("GameEnd_Dialogue") as TextAsset;
            string EndingText = EndingTextAsset.text;

            // For example, 3725 s gives 1 HOUR, a newline, then 2 MINUTES AND 5 SECONDS. 125 s
            // gives a newline, then 2 MINUTES AND 5 SECONDS. 45 s gives 45 SECONDS.
            TimeSpan timeSpan = TimeSpan.FromSeconds(LevelManager.PlayedTime);

            if(timeSpan.TotalHours >= 1)
            {
                EndingText = EndingText.Replace("{playtime}", string.Format("{0} HOUR" + (timeSpan.TotalHours >= 2 ? "S" : string.Empty) + "\n{1} MINUTE" + (timeSpan.Minutes > 1 ? "S" : string.Empty) + " AND {2} SECOND" + (timeSpan.Seconds > 1 ? "S" : string.Empty), (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds));
            }
            else if(timeSpan.Hours <= 0 && timeSpan.Minutes > 0)
            {
                EndingText = EndingText.Replace("{playtime}", string.Format("\n{0} MINUTE" + (timeSpan.Minutes > 1 ? "S" : string.Empty) + " AND {1} SECOND" + (timeSpan.Seconds > 1 ? "S" : string.Empty), timeSpan.Minutes, timeSpan.Seconds));
            }
            else
            {
                EndingText = EndingText.Replace("{playtime}", string.Format("{0} SECOND" + (timeSpan.Seconds > 1 ? "S" : string.Empty), timeSpan.Seconds));
            }

            EndingText = EndingText.Replace("{total_deaths}", LevelManager.TotalDeaths.ToString());

            // Polls every quarter second until no object tagged weeks_later remains, and only then
            // starts the ending text.
            while(GameObject.FindGameObjectsWithTag("weeks_later").Length > 0)
            {
                yield return new WaitForSeconds(0.25f);
            }

            RunTextAndEnd(EndingText, 0.25f);
        }
        else
        {
            // In normal rooms the start text runs unless it is skipped or empty, and never in the
            // Credits scene.
            if (!Skip_OP && LevelManager.CurrentRoomStartDiag != null && LevelManager.CurrentRoomStartDiag.Length > 0)
            {
                if (SceneManager.GetActiveScene().name != "Credits")
                {
                    // Inputs stay locked during the staged delays: 1 s, then traps pause, 0.5 s,
                    // the text is queued, and 0.5 s more before unlocking.
                    LockInputs = true;
                    yield return new WaitForSeconds(1f);
                    MainSetup.PauseTraps = true;
                    yield return new WaitForSeconds(0.5f);
                    RunText(LevelManager.CurrentRoomStartDiag);
                    yield return new WaitForSeconds(0.5f);
                    LockInputs = false;
                }
            }
        }

        // A skipped start text runs none of its tags, so a boss room spawns its boss here unless
        // one already exists.
        if(LevelManager.CurrentRoomType == RoomTypes.Boss && Skip_OP && GameObject.FindGameObjectsWithTag("Boss").Length <= 0)
        {
            SpawnBoss();
        }

        // In the same way, room 1_4 with a skipped start text and no saved TheCurse key plays the
        // spawn, curse and banish steps directly, 1.5 s apart.
        if(LevelManager.CurrentRoomType == RoomTypes.Regular && LevelManager.CurrentRoomID == "1_4" && Skip_OP && !PlayerPrefs.HasKey("TheCurse") && LordGrave != null)
        {
            LordGrave.Spawn();
            yield return new WaitForSeconds(1.5f);
            LootMenu.Bring_TheCurse = true;
            LordGrave.CastAnimation();
            yield return new WaitForSeconds(1.5f);
            LordGrave.Banish();
        }
    }

    public static void ReplaceText(string new_text)
    {
        TextReplacement = new_text;
    }

    /// <summary>
    /// diag_number is 1-based, so 1 reads element 0 of the room's generic texts. This only queues
    /// the text; Update starts it.
    /// </summary>
    public static void RunGeneric(int diag_number)
    {
        Init = true;
        DiagText = LevelManager.CurrentRoomGenericDiags[diag_number - 1];
        ShopTextRunning = false;
    }

    /// <summary>
    /// Same as RunGeneric, but the text runs without pausing traps or stopping at holds.
    /// </summary>
    public static void RunGenericNoPause(int diag_number)
    {
        Init = true;
        DiagText = LevelManager.CurrentRoomGenericDiags[diag_number - 1];
        ShopTextRunning = false;
        NoPause = true;
    }

    /// <summary>
    /// IsOP is decided by content. Any text equal to the room's start text counts as the opening
    /// and is recorded as read when it finishes.
    /// </summary>
    private static void RunText(string text)
    {
        IsOP = text == LevelManager.CurrentRoomStartDiag;

        Init = true;

        // Once TheCurse is saved, an opening that contains the {the_curse} tag is replaced by the
        // AltCurse_Dialogue resource.
        if(IsOP && text.Contains("{the_curse}") && PlayerPrefs.HasKey("TheCurse"))
        {
            TextAsset altCurseTextAsset = Resources.Load("AltCurse_Dialogue") as TextAsset;
            DiagText = altCurseTextAsset.text;
        }
        else
        {
            DiagText = text;
        }

        ShopTextRunning = false;
    }

    /// <summary>
    /// Queues text in shop mode. CoInitDiag keeps an already open shop background instead of
    /// replaying its start animation.
    /// </summary>
    public static void RunShopText(string text)
    {
        Init = true;
        DiagText = text;
        ShopTextRunning = true;
    }

    public static void RunTextAndEnd(string text)
    {
        RunTextAndEnd(text, 1f);
    }

    /// <summary>
    /// Static methods have no instance to call StartCoroutine on, so the delayed start is handed to
    /// StaticCoroutine.
    /// </summary>
    public static void RunTextAndEnd(string text, float delay)
    {
        StaticCoroutine.DoCoroutine(CoRunTextAndEnd(text, delay));        
    }

    public static IEnumerator CoRunTextAndEnd(string text, float delay)
    {
        // IsED is decided before the delay by comparing the text with the room's end text.
        IsED = text == LevelManager.CurrentRoomEndDiag;

        yield return new WaitForSeconds(delay);

        Init = true;
        DiagText = text;
        ShopTextRunning = false;
        // EndLevel makes Close schedule the room exit.
        EndLevel = true;

        // In the rank B Regular room 1_1, the tutorial signs fade out as the ending begins; Close
        // fades them back in after the opening.
        if (LevelManager.CurrentRoomID == "1_1" && LevelManager.CurrentRoomType == RoomTypes.Regular && LevelManager.CurrentRoomSelectedRank == "B")
        {
            TutorialSignClose();
        }
    }

    /// <summary>
    /// Loads Dialogues/Dialogue_ followed by DiagNum as three digits, so 7 gives Dialogue_007.
    /// </summary>
    private static void RunFromFile(int diag_number)
    {
        Init = true;

        TextAsset ta = Resources.Load("Dialogues/Dialogue_" + DiagNum.ToString("D3")) as TextAsset;
        DiagText = ta.text;

        ShopTextRunning = false;
    }

    private void InitDiag()
    {
        StartCoroutine(CoInitDiag());
    }

    /// <summary>
    /// Prepares the box for the text in DiagText and then starts the typing loop. It does nothing
    /// while the editor is enabled.
    /// </summary>
    private IEnumerator CoInitDiag()
    {
        if (GUISetup.editor_enabled)
        {
            yield break;
        }

        GameObject inventory = GameObject.FindWithTag("inventory");

        if (inventory != null)
        {
            InventoryController InventoryController = inventory.GetComponent<InventoryController>();

            if(InventoryController.Opened)
            {
                // An open inventory is closed only for the room's start or end text.
                if(IsOP || IsED)
                {
                    InventoryController.Close();
                }
            }
        }

        Closed = false;

        // The light balloon is used in Palace scenes other than Palace_Lab, in Palace_Lab only for
        // the opening, and in LordGrave scenes. The dark balloon is used everywhere else.
        if ((LevelManager.SceneNameContains("Palace_Lab") && IsOP) ||
            (LevelManager.SceneNameContains("Palace") && !LevelManager.SceneNameContains("Palace_Lab")) || 
            LevelManager.SceneNameContains("LordGrave"))
        {
            DialogueBaloon.GetComponent<SpriteRenderer>().sprite = DialogueBaloonSpriteLight;
        }
        else
        {
            DialogueBaloon.GetComponent<SpriteRenderer>().sprite = DialogueBaloonSpriteDark;
        }

        // Traps pause for ordinary texts. No-pause texts, shop texts and the start and ending
        // intro scenes leave them running.
        if (!NoPause && !ShopTextRunning && !LevelManager.SceneNameContains("Ending_Intro") && !LevelManager.SceneNameContains("Start_Intro"))
        {
            MainSetup.PauseTraps = true;
        }

        CurrentText = string.Empty;
        BufferedText = string.Empty;

        // Rebuilding line by line gives CurrentText a trailing newline. The tag length checks in
        // CoRunDiag rely on it for a tag at the very end; for example, Hi{hold} becomes Hi{hold}
        // followed by a newline.
        string[] lines = DiagText.Split("\n"[0]);

        for(int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            CurrentText += (line + "\n");
        }

        DiagText = string.Empty;

        DialogueGUIText.enabled = true;
        // All per-text state is reset here, so a new text never carries over the old position,
        // line count, holds or colour.
        currentPosition = 0;
        newlines = 0;
        Hold = false;
        ShopHold = false;
        TextColor = string.Empty;

        // Normal texts clear the box and replay the background's start animation every time.
        if (!ShopTextRunning)
        {
            DialogueGUIText.text = string.Empty;
            DialogueGUIText.color = Color.white;
            DialogueBG.SetActive(true);
            DialogueBG.GetComponent<Animator>().Play("start");
        }
        else
        {
            // Shop texts use a fixed RGB colour. They only open the shop background if it is not
            // already showing, and then wait 0.3 s for it.
            DialogueGUIText.color = new Color32(175, 173, 139, 255);

            if (!ShopDialogueBG.activeSelf)
            {
                DialogueGUIText.text = string.Empty;
                ShopDialogueBG.SetActive(true);
                ShopDialogueBG.GetComponent<Animator>().Play("start");
                yield return new WaitForSeconds(0.3f);
            }
        }

        // Normal texts wait 0.3 s for the background animation before the first character.
        if (!ShopTextRunning)
        {
            yield return new WaitForSeconds(0.3f);
        }

        RunDiag();
    }

    /// <summary>
    /// Points the speech balloon at the left or right speaker and switches the blip voice and
    /// colour to the actor standing there. The middle option hides the balloon and silences blips.
    /// </summary>
    private void BaloonArrow(string align)
    {
        float baloon_side_margin = 175;
        float baloon_bottom_margin = 6;
        float baloon_x = 0.0f;

        // The balloon sits 6 scaled pixels below the box top, converted to world units. At the
        // large units-per-pixel setting it drops a further 0.003 units.
        float baloon_y = UICamera.ScreenToWorldPoint(new Vector3(0, TrimFloat(height + bottom_margin - (baloon_bottom_margin * multiplier)), 0)).y;

        if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large)
        {
            baloon_y -= 0.003f;
        }

        switch (align)
        {
            case "left":
                SetActorCustomizations(LeftActor);
                DialogueBaloon.SetActive(true);
                // An x scale of 1 or −1 mirrors the balloon toward the speaking side. Its x is 175
                // scaled pixels in from that side's margin.
                DialogueBaloon.transform.localScale = new Vector3(1, DialogueBaloon.transform.localScale.y, DialogueBaloon.transform.localScale.z);
                baloon_x = TrimFloat(UICamera.ScreenToWorldPoint(new Vector3(side_margin + (baloon_side_margin * multiplier), 0, 0)).x);
                DialogueBaloon.transform.localPosition = new Vector3(baloon_x, baloon_y, 0);
                break;

            case "middle":
                SetActorCustomizations(-1);
                DialogueBaloon.SetActive(false);
                break;

            case "right":
                SetActorCustomizations(RightActor);
                DialogueBaloon.SetActive(true);
                DialogueBaloon.transform.localScale = new Vector3(-1, DialogueBaloon.transform.localScale.y, DialogueBaloon.transform.localScale.z);
                baloon_x = TrimFloat(UICamera.ScreenToWorldPoint(new Vector3(side_margin + width - (baloon_side_margin * multiplier), 0, 0)).x);
                DialogueBaloon.transform.localPosition = new Vector3(baloon_x, baloon_y, 0);
                break;
        }
    }

    /// <summary>
    /// Places an actor on one side, 75 scaled pixels in from that margin and mirrored on the right.
    /// It records the actor as that side's speaker and plays its enter animation; an index past the
    /// array end is ignored.
    /// </summary>
    private void EnterActor(bool rightSide, int actorID)
    {
        float actor_side_margin = 75;
        float actor_bottom_margin = 2.9f;
        float actor_x = 0.0f;

        float actor_y = UICamera.ScreenToWorldPoint(new Vector3(0, TrimFloat(height + bottom_margin - (actor_bottom_margin * multiplier)), 0)).y;

        if (CamerasInit.UnitsPerPixel == CamerasInit.UnitsPerPixel_Large)
        {
            actor_y -= 0.003f;
        }

        if (actorID > Actors.Length - 1)
        {
            return;
        }

        if (!rightSide)
        {
            LeftActor = actorID;
            Actors[actorID].transform.localScale = new Vector3(1, Actors[actorID].transform.localScale.y, Actors[actorID].transform.localScale.z);
            actor_x = TrimFloat(UICamera.ScreenToWorldPoint(new Vector3(side_margin + (actor_side_margin * multiplier), 0, 0)).x);
            Actors[actorID].transform.localPosition = new Vector3(actor_x, actor_y, 0);
        }
        else
        {
            RightActor = actorID;
            Actors[actorID].transform.localScale = new Vector3(-1, Actors[actorID].transform.localScale.y, Actors[actorID].transform.localScale.z);
            actor_x = TrimFloat(UICamera.ScreenToWorldPoint(new Vector3(side_margin + width - (actor_side_margin * multiplier), 0, 0)).x);
            Actors[actorID].transform.localPosition = new Vector3(actor_x, actor_y, 0);
        }

        Actors[actorID].transform.Find("Character").GetComponent<Animator>().Play("enter");
    }

    /// <summary>
    /// Sets colour and blip pitch per actor index: 0 is plain at pitch 1.0, 1 is 0.8, 2 is 1.3 and
    /// 3 is 1.1. An index of -1 clears both; any other index keeps the previous values.
    /// </summary>
    private void SetActorCustomizations(int actorID)
    {
        if(actorID == -1)
        {
            ActorTextColor = string.Empty;
            SpeechTone = -1;
            return;
        }

        switch(actorID)
        {
            case 0:
                ActorTextColor = string.Empty;
                SpeechTone = 1.0f;
                break;

            case 1:
                ActorTextColor = "#aa6eff";
                SpeechTone = 0.8f;
                break;

            case 2:
                ActorTextColor = "#59da42";
                SpeechTone = 1.3f;
                break;

            case 3:
                ActorTextColor = "#b8a278";
                SpeechTone = 1.1f;
                break;
        }
    }

    /// <summary>
    /// Plays one actor's exit animation and frees whichever side it held.
    /// </summary>
    private void ExitActor(int actorID)
    {
        if(actorID > Actors.Length - 1)
        {
            return;
        }

        if (LeftActor == actorID)
        {
            LeftActor = -1;
        }

        if (RightActor == actorID)
        {
            RightActor = -1;
        }

        Actors[actorID].transform.Find("Character").GetComponent<Animator>().Play("exit");
    }

    /// <summary>
    /// Exits both side actors and empties both slots. Actors not in a slot are left alone.
    /// </summary>
    private void ExitActors()
    {
        if (LeftActor != -1)
        {
            Actors[LeftActor].transform.Find("Character").GetComponent<Animator>().Play("exit");
        }

        if (RightActor != -1)
        {
            Actors[RightActor].transform.Find("Character").GetComponent<Animator>().Play("exit");
        }

        LeftActor = -1;
        RightActor = -1;
    }

    /// <summary>
    /// Plays a named state on the actor's Eyes animator, and does nothing when that child does not
    /// exist.
    /// </summary>
    private void ActorEyesAnim(int actorID, string anim_name)
    {
        Transform eyes = Actors[actorID].transform.Find("Character/Eyes");

        if (actorID > Actors.Length - 1 || eyes == null)
        {
            return;
        }

        eyes.GetComponent<Animator>().Play(anim_name);
    }

    /// <summary>
    /// Same as ActorEyesAnim, but for the Body child.
    /// </summary>
    private void ActorBodyAnim(int actorID, string anim_name)
    {
        Transform body = Actors[actorID].transform.Find("Character/Body");

        if (actorID > Actors.Length - 1 || body == null)
        {
            return;
        }

        body.GetComponent<Animator>().Play(anim_name);
    }

    /// <summary>
    /// Same as ActorEyesAnim, but for the Mouth child.
    /// </summary>
    private void ActorMouthAnim(int actorID, string anim_name)
    {
        Transform mouth = Actors[actorID].transform.Find("Character/Mouth");

        if (actorID > Actors.Length - 1 || mouth == null)
        {
            return;
        }

        mouth.GetComponent<Animator>().Play(anim_name);
    }

    /// <summary>
    /// Rounds to two decimals, for example 1.2345 → 123.45 → 123 → 1.23. Screen-derived positions
    /// are snapped this way before use.
    /// </summary>
    private float TrimFloat(float value)
    {
        return Mathf.Round(value * 100) / 100f;
    }

    private void RunDiag()
    {
        StartCoroutine(CoRunDiag());
    }

    /// <summary>
    /// Typing loop. Each pass either runs one brace tag at currentPosition or prints one character,
    /// then waits. It stops when Hold or ShopHold is set, when Close sets Closed, or at the end of
    /// the text, where it calls Close itself.
    /// </summary>
    private IEnumerator CoRunDiag()
    {
        if (Closed)
        {
            yield break;
        }

        Running = true;

        while (!Hold && !ShopHold)
        {
            if (Closed)
            {
                yield break;
            }

            if (currentPosition < CurrentText.Length)
            {
                // Three printed line breaks fill the box, so it is cleared before the next
                // character.
                if (newlines >= 3)
                {
                    newlines = 0;
                    DialogueGUIText.text = string.Empty;
                }

                // Tags are matched case-insensitively by prefix. Each length check requires at
                // least one character after the tag, which the trailing newline from CoInitDiag
                // provides. Brace text that matches no tag falls through and prints as normal
                // characters.
                if (CurrentText[currentPosition] == '{')
                {
                    // The enter tag is {enter, a side letter (R for right, anything else for
                    // left), one separator, two digits and a closing brace. For example, the
                    // 11-character {enterR_02} brings actor 2 in on the right.
                    if (currentPosition + 6 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 6).ToLower() == "{enter" && CurrentText[currentPosition + 10] == '}')
                    {
                        EnterActor(CurrentText[currentPosition + 6] == 'R' ? true : false, int.Parse(CurrentText.Substring(currentPosition + 8, 2)));
                        currentPosition += 11;
                        continue;
                    }
                    else if (currentPosition + 6 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 6).ToLower() == "{exit}")
                    {
                        // {exit} removes both actors and waits 0.3 s. It is tested before the
                        // numbered form, so the bare tag is never read as an index.
                        ExitActors();
                        yield return new WaitForSeconds(0.3f);
                        currentPosition += 6;
                        continue;
                    }
                    else if (currentPosition + 5 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 5).ToLower() == "{exit" && CurrentText[currentPosition + 8] == '}')
                    {
                        // The numbered exit form has a separator at offset 5, a two-digit index at
                        // 6, and a closing brace at 8, nine characters in all.
                        ExitActor(int.Parse(CurrentText.Substring(currentPosition + 6, 2)));
                        yield return new WaitForSeconds(0.3f);
                        currentPosition += 9;
                        continue;
                    }
                    else if (currentPosition + 5 <= CurrentText.Length - 1 && (CurrentText.Substring(currentPosition, 5).ToLower() == "{eyes" || CurrentText.Substring(currentPosition, 5).ToLower() == "{body"))
                    {
                        // The eyes and body tags carry an index at offsets 6–7 and a name from
                        // offset 9 up to the closing brace, scanned to offset 20 at most. In
                        // {eyes_01_abc} the brace is at 12, so i ends at 13, exactly the tag
                        // length skipped.
                        string anim_name = string.Empty;

                        int i;
                        for (i = 9; i <= 20; i++)
                        {
                            if (CurrentText[currentPosition + i] == '}')
                            {
                                i++;
                                break;
                            }

                            anim_name += CurrentText[currentPosition + i];
                        }

                        if (CurrentText.Substring(currentPosition, 5).ToLower() == "{eyes")
                        {
                            ActorEyesAnim(int.Parse(CurrentText.Substring(currentPosition + 6, 2)), anim_name);
                        }
                        else
                        {
                            ActorBodyAnim(int.Parse(CurrentText.Substring(currentPosition + 6, 2)), anim_name);
                        }

                        currentPosition += i;
                        continue;
                    }
                    else if (currentPosition + 6 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 6).ToLower() == "{mouth")
                    {
                        // The mouth prefix is one character longer, so the index sits at 7–8 and
                        // the name starts at 10.
                        string anim_name = string.Empty;

                        int i;
                        for (i = 10; i <= 20; i++)
                        {
                            if (CurrentText[currentPosition + i] == '}')
                            {
                                i++;
                                break;
                            }

                            anim_name += CurrentText[currentPosition + i];
                        }

                        ActorMouthAnim(int.Parse(CurrentText.Substring(currentPosition + 7, 2)), anim_name);
                        currentPosition += i;
                        continue;
                    }
                    else if (currentPosition + 13 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 13).ToLower() == "{short_pause}")
                    {
                        // Pauses run as interruptible waits that end early while confirm is held:
                        // 0.25 s here and 0.5 s for {pause}.
                        currentPosition += 13;
                        yield return InterruptibleWaitForSeconds(0.25f);
                        continue;
                    }
                    else if (currentPosition + 7 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 7).ToLower() == "{pause}")
                    {
                        currentPosition += 7;
                        yield return InterruptibleWaitForSeconds(0.5f);
                        continue;
                    }
                    else if (currentPosition + 6 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 6).ToLower() == "{left}")
                    {
                        // {left}, {right} and {middle} switch the balloon and voice to that side.
                        currentPosition += 6;
                        BaloonArrow("left");
                        continue;
                    }
                    else if (currentPosition + 7 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 7).ToLower() == "{right}")
                    {
                        currentPosition += 7;
                        BaloonArrow("right");
                        continue;
                    }
                    else if (currentPosition + 8 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 8).ToLower() == "{middle}")
                    {
                        currentPosition += 8;
                        BaloonArrow("middle");
                        continue;
                    }
                    else if (currentPosition + 7 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 7).ToLower() == "{shake}")
                    {
                        currentPosition += 7;
                        Shake();
                        continue;
                    }
                    else if (currentPosition + 6 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 6).ToLower() == "{hold}")
                    {
                        // A newline right after {hold} is consumed so the resumed text does not
                        // start with a blank line. With NoPause the tag is simply passed over.
                        currentPosition += 6;

                        if (CurrentText[currentPosition] == '\n')
                        {
                            currentPosition += 1;
                        }

                        if (!NoPause)
                        {
                            newlines = 0;
                            Hold = true;
                            DialogueArrow.SetActive(true);
                        }

                        continue;
                    }
                    else if (currentPosition + 15 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 15).ToLower() == "{paesant_enter}")
                    {
                        // These intro tags open or close the IntroDoor object and play the
                        // IntroPaesant enter or exit animation.
                        currentPosition += 15;
                        GameObject intro_door = GameObject.Find("IntroDoor");
                        intro_door.GetComponent<IntroDoor>().Open();
                        GameObject intro_paesant = GameObject.Find("IntroPaesant");
                        intro_paesant.GetComponent<Animator>().Play("enter");
                        continue;
                    }
                    else if (currentPosition + 14 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 14).ToLower() == "{paesant_exit}")
                    {
                        currentPosition += 14;
                        GameObject intro_door = GameObject.Find("IntroDoor");
                        intro_door.GetComponent<IntroDoor>().Close();
                        GameObject intro_paesant = GameObject.Find("IntroPaesant");
                        intro_paesant.GetComponent<Animator>().Play("exit");
                        continue;
                    }
                    else if (currentPosition + 11 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 11).ToLower() == "{shop_hold}")
                    {
                        // {shop_hold} stops the loop even with NoPause. Update resumes it when
                        // CloseShopDiag is raised.
                        currentPosition += 11;

                        if (CurrentText[currentPosition] == '\n')
                        {
                            currentPosition += 1;
                        }

                        newlines = 0;
                        ShopHold = true;
                        continue;
                    }
                    else if (currentPosition + 5 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 5).ToLower() == "{cls}")
                    {
                        // {cls} clears the box at once and restarts the three-line count.
                        currentPosition += 5;

                        if (CurrentText[currentPosition] == '\n')
                        {
                            currentPosition += 1;
                        }

                        newlines = 0;
                        DialogueGUIText.text = string.Empty;
                        continue;
                    }
                    else if (currentPosition + 9 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 9).ToLower() == "{respawn}")
                    {
                        // {respawn} only raises MainSetup.SpawnPlayer for other code to act on.
                        currentPosition += 9;
                        MainSetup.SpawnPlayer = true;
                        continue;
                    }
                    else if (currentPosition + 17 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 17).ToLower() == "{spawn_lordgrave}")
                    {
                        // LordGrave tags do nothing when Start found no object tagged LordGrave.
                        currentPosition += 17;

                        if(LordGrave != null)
                        {
                            LordGrave.Spawn();
                        }

                        continue;
                    }
                    else if (currentPosition + 16 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 16).ToLower() == "{lg_spawn_sound}")
                    {
                        currentPosition += 16;
                        LevelManager.PlaySoundAt(lg_spawn_sound, transform.position, 1.3f);
                        continue;
                    }
                    else if (currentPosition + 12 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 12).ToLower() == "{spawn_boss}")
                    {
                        currentPosition += 12;
                        SpawnBoss();
                        continue;
                    }
                    else if (currentPosition + 18 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 18).ToLower() == "{banish_lordgrave}")
                    {
                        currentPosition += 18;

                        if(LordGrave != null)
                        {
                            LordGrave.Banish();
                        }

                        continue;
                    }
                    else if (currentPosition + 11 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 11).ToLower() == "{the_curse}")
                    {
                        currentPosition += 11;
                        
                        // {the_curse} queues the curse reward only if TheCurse is not saved yet,
                        // and plays the cast animation either way.
                        if(!PlayerPrefs.HasKey("TheCurse"))
                        {
                            LootMenu.Bring_TheCurse = true;
                        }

                        if (LordGrave != null)
                        {
                            LordGrave.CastAnimation();
                        }

                        continue;
                    }
                    else if (currentPosition + 5 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 5).ToLower() == "{trap" && CurrentText[currentPosition + 11] == '}')
                    {
                        // The trap tag has a two-digit rank at offsets 6–7, a two-digit trap at
                        // 9–10 and a closing brace at 11. For example, {trap_02_05} passes rank 2
                        // and trap 5.
                        int rank_number = int.Parse(CurrentText.Substring(currentPosition + 6, 2));
                        int trap_number = int.Parse(CurrentText.Substring(currentPosition + 9, 2));
                        TrapController.LoadTrapNumber(rank_number, trap_number);
                        currentPosition += 12;
                        continue;
                    }
                    else if (currentPosition + 8 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 8).ToLower() == "{/color}")
                    {
                        currentPosition += 8;
                        TextColor = string.Empty;
                        continue;
                    }
                    else if (currentPosition + 7 <= CurrentText.Length - 1 && CurrentText.Substring(currentPosition, 7).ToLower() == "{color=")
                    {
                        // Everything from offset 7 up to the closing brace becomes TextColor. For
                        // example, {color=#ff0000} is 15 characters long and sets #ff0000;
                        // {/color} clears it.
                        string color = string.Empty;

                        int i;
                        for (i = 7; i <= 20; i++)
                        {
                            if (CurrentText[currentPosition + i] == '}')
                            {
                                i++;
                                break;
                            }

                            color += CurrentText[currentPosition + i];
                        }

                        TextColor = color;
                        currentPosition += i;
                        continue;
                    }
                }

                // An asterisk starts the emote colour when no colour is active. When a colour is
                // active, the asterisk prints in it and then clears it. So *waves* shows both
                // asterisks and the word in #ff9900.
                bool TurnOffEmote = false;

                if(CurrentText[currentPosition] == '*')
                {
                    if(TextColor == string.Empty)
                    {
                        TextColor = "#ff9900";
                    }
                    else
                    {
                        TurnOffEmote = true;
                    }
                }

                // Newlines count toward the three-line limit. Every other character of a normal
                // text plays one blip at the speaker's pitch, and volume and pitch are only
                // written when they change.
                if (CurrentText[currentPosition] == '\n')
                {
                    newlines++;
                }
                else if (!ShopTextRunning)
                {
                    if(SpeechTone > -1)
                    {
                        if(VoiceAudioSource != null)
                        {
                            if (VoiceAudioSource.volume != BlipsVolume)
                            {
                                VoiceAudioSource.volume = BlipsVolume;
                            }

                            if (VoiceAudioSource.pitch != SpeechTone)
                            {
                                VoiceAudioSource.pitch = SpeechTone;
                            }

                            VoiceAudioSource.Play();
                        }
                    }
                }

                // Normal texts show one character's markup per pass, while shop texts keep
                // accumulating it.
                if(!ShopTextRunning)
                {
                    BufferedText = string.Empty;
                }

                // A tag or emote colour takes precedence over the speaker colour. Each character
                // gets its own opening and closing color markup.
                if(ActorTextColor != string.Empty && TextColor == string.Empty)
                {
                    BufferedText += "<color=" + ActorTextColor + ">" + CurrentText[currentPosition++] + "</color>";
                }
                else if(TextColor == string.Empty)
                {
                    BufferedText += CurrentText[currentPosition++];
                }
                else
                {
                    BufferedText += "<color=" + TextColor + ">" + CurrentText[currentPosition++] + "</color>";
                }

                if (!ShopTextRunning)
                {
                    DialogueGUIText.text += BufferedText;
                }

                if(TurnOffEmote)
                {
                    TurnOffEmote = false;
                    TextColor = string.Empty;
                }
            }
            else
            {
                // At the end of the text, Close finishes the dialogue and this loop ends.
                Close();
                yield break;
            }

            if(!ShopTextRunning)
            {
                // Each character takes about 0.03 s unless confirm is held, in which case the loop
                // carries on within the same frame.
                if (!FastForward())
                {
                    yield return new WaitForSeconds(0.03f);
                }

                // In room 2_3 at rank B, characters before index 940 of the opening or 1525 of the
                // ending get an extra 0.01 s, even while fast-forwarding.
                if (LevelManager.CurrentRoomID == "2_3")
                {
                    if((currentPosition < 940 && IsOP) || (currentPosition < 1525 && IsED))
                    {
                        if(LevelManager.CurrentRoomSelectedRank == "B")
                        {
                            yield return new WaitForSeconds(0.01f);
                        }
                    }
                }
            }
        }

        // Shop text is shown in one piece once {shop_hold} stops the loop.
        if(ShopTextRunning)
        {
            DialogueGUIText.text = BufferedText;
        }
    }

    private static void TutorialSignOpen()
    {
        StaticCoroutine.DoCoroutine(TutorialSign(true));
    }

    private static void TutorialSignClose()
    {
        StaticCoroutine.DoCoroutine(TutorialSign(false));
    }

    /// <summary>
    /// Fades every decoration whose name contains Tutorial. Opening waits 2 s before each sign in
    /// turn, so a second sign appears 4 s after the call; closing fades them all at once.
    /// </summary>
    private static IEnumerator TutorialSign(bool open = true)
    {
        GameObject[] objectsWithTag = GameObject.FindGameObjectsWithTag("decoration");

        foreach (GameObject obj in objectsWithTag)
        {
            if (obj.gameObject.name.Contains("Tutorial"))
            {
                if(open)
                {
                    yield return new WaitForSeconds(2.0f);
                }

                obj.GetComponent<Animator>().Play(open ? "fadein" : "fadeout");
            }
        }
    }

    /// <summary>
    /// Appends this room's key to the world's comma-joined read list unless it is already there.
    /// Test rooms, intro rooms and the lab and intro scenes are never recorded. For example,
    /// OP_1_1_A_REGULAR plus OP_1_2_A_REGULAR becomes OP_1_1_A_REGULAR,OP_1_2_A_REGULAR.
    /// </summary>
    private void SaveReadDiag(string type)
    {
        if (LevelManager.CurrentRoomTestRoomEnabled || LevelManager.CurrentRoomType == RoomTypes.Intro || LevelManager.SceneNameContains("Palace_Lab") || 
            LevelManager.SceneNameContains("Ending_Intro") || LevelManager.SceneNameContains("Start_Intro"))
        {
            return;
        }

        string world_read_diag = "World_" + LevelManager.CurrentWorldNumber.ToString("D3") + "_Read_" + type + "s";
        string world_read_diags = PlayerPrefs.GetString(world_read_diag);
        string save_diag = DiagSaveName(type);

        if(world_read_diags.Contains(save_diag))
        {
            return;
        }

        List<string> diags_list = new List<string>();

        if(world_read_diags.Length > 0)
        {
            diags_list = world_read_diags.Split(","[0]).ToList();
            diags_list.Add(save_diag);
            PlayerPrefs.SetString(world_read_diag, String.Join(",", diags_list.ToArray()));
        }
        else
        {
            PlayerPrefs.SetString(world_read_diag, save_diag);
        }
    }

    /// <summary>
    /// Ends the current text, whether it ran out or was cancelled (manual_skip). It then restores
    /// the scene in order: flags, read records, actors, trap pause or room exit, and finally the
    /// background's end animation.
    /// </summary>
    private void Close(bool manual_skip = false)
    {
        LockInputs = false;
        Hold = false;
        ShopHold = false;
        Closed = true;

        SetActorCustomizations(-1);

        if(IsOP)
        {
            IsOP = false;

            // A cancelled opening is not saved as read, so it plays again on the next visit, but
            // OP_JustRead still reports it as finished.
            if(!manual_skip)
            {
                SaveReadDiag("OP");
                OP_Read = true;
            }
            else
            {
                OP_Manual_Skipped = true;
            }

            OP_JustRead = true;

            // In intro rooms, the end of the opening is what sets TrapController.Init.
            if(LevelManager.CurrentRoomType == RoomTypes.Intro)
            {
                TrapController.Init = true;
            }

            if (LevelManager.CurrentRoomID == "1_1" && LevelManager.CurrentRoomType == RoomTypes.Regular && LevelManager.CurrentRoomSelectedRank == "B")
            {
                TutorialSignOpen();
            }
        }
        
        if(IsED)
        {
            IsED = false;
            SaveReadDiag("ED");

            ED_Read = true;
            ED_JustRead = true;            
        }
        
        // Actors still in their enter state are sent out, and their eyes and body return to normal
        // 0.5 s later.
        foreach (GameObject go in Actors)
        {
            Animator Animator = go.transform.Find("Character").GetComponent<Animator>();

            if(Animator.GetCurrentAnimatorStateInfo(0).IsName("enter"))
            {
                Animator.Play("exit");
                ResetActor(go);
            }
        }

        // An ending text leaves the room after 1.5 s in Ending_Intro and 0.8 s elsewhere. Other
        // pausing texts resume traps after 0.3 s in shop, intro and lab rooms and after 1 s
        // otherwise. The || chain binds before ?:, so all three tests form one condition.
        if (EndLevel)
        {
            MainSetup.PauseTraps = false;
            MainSetup.DoExitRoomDelayed = LevelManager.SceneNameContains("Ending_Intro") ? 1.5f : 0.8f;
        }
        else if(!NoPause && !ShopTextRunning)
        {
            MainSetup.TogglePauseTrapsDelayed = 
                LevelManager.CurrentRoomType == RoomTypes.Shop || 
                LevelManager.CurrentRoomType == RoomTypes.Intro || 
                LevelManager.SceneNameContains("Palace_Lab") ? 0.3f : 1f;
        }

        DialogueGUIText.enabled = false;
        DialogueArrow.SetActive(false);
        DialogueBaloon.SetActive(false);

        if (!ShopTextRunning)
        {
            if (DialogueBG.activeSelf)
            {
                DialogueBG.GetComponent<Animator>().Play("end");
            }
        }
        else
        {
            if (ShopDialogueBG.activeSelf)
            {
                ShopDialogueBG.GetComponent<Animator>().Play("end");
            }
        }

        // Shop mode and no-pause are cleared last because the checks above still read them.
        Running = false;
        ShopTextRunning = false;
        NoPause = false;
    }

    /// <summary>
    /// True while confirm is held, no hold is waiting and the text is not a no-pause one.
    /// </summary>
    private bool FastForward()
    {
        return JumpPressed && !Hold && !NoPause && CanSkip();
    }

    private Coroutine InterruptibleWaitForSeconds(float delay)
    {
        return StartCoroutine(CoInterruptibleWaitForSeconds(delay));
    }

    /// <summary>
    /// Counts frame time until delay has passed, checking confirm each frame so that a held button
    /// ends the wait at once.
    /// </summary>
    private IEnumerator CoInterruptibleWaitForSeconds(float delay)
    {
        float t = 0.0f;

        while (t <= delay)
        {
            t += Time.deltaTime;

            if (FastForward())
            {
                yield break;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns true, so fast-forward and cancel are never blocked here.
    /// </summary>
    private bool CanSkip()
    {
        return true;
    }

    private void ResetActor(GameObject actor)
    {
        StartCoroutine(CoResetActor(actor));
    }

    /// <summary>
    /// Waits 0.5 s, then returns the actor's Eyes and Body animators to their normal state.
    /// </summary>
    private IEnumerator CoResetActor(GameObject actor)
    {
        yield return new WaitForSeconds(0.5f);
        actor.transform.Find("Character/Eyes").GetComponent<Animator>().Play("normal");
        actor.transform.Find("Character/Body").GetComponent<Animator>().Play("normal");
    }

    /// <summary>
    /// While GUISetup.editor_enabled is on, the text is raised by 135 pixels and this object by 135
    /// pixels' worth of world units; turning it off restores both. The flag makes each change
    /// happen once per toggle.
    /// </summary>
    private void DoEditorFix()
    {
        if(GUISetup.editor_enabled && !EditorHeightFix)
        {
            DialogueGUIText.pixelOffset = new Vector2(DialogueGUIText.pixelOffset.x, (height - 1) + 135);
            transform.position = new Vector3(transform.position.x, 135 * CamerasInit.UnitsPerPixel, transform.position.z);
            EditorHeightFix = true;
        }
        else if(!GUISetup.editor_enabled && EditorHeightFix)
        {
            DialogueGUIText.pixelOffset = new Vector2(DialogueGUIText.pixelOffset.x, height - 1);
            transform.position = new Vector3(transform.position.x, 0, transform.position.z);
            EditorHeightFix = false;
        }
    }

    /// <summary>
    /// In LordGrave scenes the boss comes from Royal_Skull decorations popping out, each told
    /// whether the opening was skipped. Elsewhere, LevelManager's boss prefab is instantiated from
    /// Resources/Prefabs at its start position.
    /// </summary>
    private void SpawnBoss()
    {
        if (LevelManager.SceneNameContains("LordGrave"))
        {
            GameObject[] objectsWithTag = GameObject.FindGameObjectsWithTag("decoration");

            foreach (GameObject obj in objectsWithTag)
            {
                if (obj.gameObject.name.Contains("Royal_Skull"))
                {
                    obj.GetComponent<Royal_Skull>().PopOut(Skip_OP);
                }
            }
        }
        else
        {
            Instantiate(Resources.Load("Prefabs/" + LevelManager.BossPrefabName, typeof(GameObject)), 
                        LevelManager.BossInitPosition, Quaternion.identity);
        }
    }

    /// <summary>
    /// Counts the confirm cooldown down at a fixed rate and clamps it at 0, so the == 0 test in
    /// Update can pass.
    /// </summary>
    private void FixedUpdate()
    {
        if(HoldJumpInput > 0)
        {
            HoldJumpInput -= 3.333f;

            if(HoldJumpInput < 0)
            {
                HoldJumpInput = 0;
            }
        }
    }

    /// <summary>
    /// Per-frame driver. It handles the overlay and editor cases, applies requests from other
    /// scripts, reads cancel and confirm, and starts a queued text when the room allows.
    /// </summary>
    private void Update()
    {
        // Nothing is processed while the overlay flag on LevelManager is set, including input.
        if (LevelManager.SteamOverlayActivated)
        {
            return;
        }

        // Turning on the editor closes a running normal text.
        if (GUISetup.editor_enabled && Running && !ShopTextRunning)
        {
            Close();
            return;
        }

        // DialogueIsClosing follows the background's scale: true while it is nonzero and false
        // once it reaches zero.
        if (DialogueBG.gameObject.activeSelf)
        {
            if(!DialogueIsClosing && DialogueBG.transform.localScale != Vector3.zero)
            {
                DialogueIsClosing = true;
            }
            else if(DialogueIsClosing && DialogueBG.transform.localScale == Vector3.zero)
            {
                DialogueIsClosing = false;
            }
        }

        if(TextReplacement.Length > 0)
        {
            DialogueGUIText.text = TextReplacement;
            TextReplacement = string.Empty;
        }        

        // Resumes a text stopped by {shop_hold}. The box is cleared and the loop restarts at
        // currentPosition.
        if(CloseShopDiag)
        {
            CloseShopDiag = false;
            ShopHold = false;
            DialogueGUIText.text = string.Empty;
            DialogueArrow.SetActive(false);
            RunDiag();
        }

        if (!MainSetup.AnySystemMenuOpened)
        {
            float CancelAxis = Input.GetAxis("Cancel");

            // Cancel acts only on the press; CancelPressed blocks repeats until the axis returns
            // to 0.
            if (CancelAxis != 0 && !CancelPressed)
            {
                if (Running && !NoPause && !ShopTextRunning && !Closed && CanSkip())
                {
                    // Skipping jumps past tags that have not run yet, so their effects are applied
                    // here: a boss if none exists, LordGrave's banish, and the curse if not
                    // already saved. These tests search the whole text, including tags that
                    // already ran.
                    Close(true);

                    if(CurrentText.Contains("{spawn_boss}") && GameObject.FindGameObjectsWithTag("Boss").Length <= 0)
                    {
                        SpawnBoss();
                    }

                    if(CurrentText.Contains("{banish_lordgrave}") && LordGrave != null)
                    {
                        LordGrave.ForceBanish();
                    }

                    if (CurrentText.Contains("{the_curse}") && !PlayerPrefs.HasKey("TheCurse"))
                    {
                        LootMenu.Bring_TheCurse = true;

                        if (LordGrave != null)
                        {
                            LordGrave.CastAnimation();
                        }
                    }
                }

                CancelPressed = true;
            }
            else if (CancelAxis == 0 && CancelPressed)
            {
                CancelPressed = false;
            }

            float JumpAxis = Input.GetAxis("Jump/Confirm");

            // A confirm press first resumes a waiting {hold}: the box clears, typing restarts and
            // the 65-unit cooldown blocks another press. JumpPressed stays false so the same press
            // does not fast-forward the resumed text. Otherwise the press sets JumpPressed, which
            // fast-forwards until release.
            if (JumpAxis != 0 && !JumpPressed && HoldJumpInput == 0)
            {
                if (Running && Hold)
                {
                    Hold = false;
                    DialogueGUIText.text = string.Empty;
                    DialogueArrow.SetActive(false);
                    RunDiag();
                    HoldJumpInput = 65;
                    JumpPressed = false;
                }
                else
                {
                    JumpPressed = true;
                }
            }
            else if (JumpAxis == 0 && JumpPressed)
            {
                JumpPressed = false;
            }
        }

        DoEditorFix();

        // A queued text starts only in passage rooms, for no-pause texts, or when there is no
        // reward (or the key is held) and no bullets or broken bullets exist. Otherwise Init stays
        // set and the check repeats next frame.
        if (Init)
        {
            bool hasReward = GameObject.FindGameObjectsWithTag("reward").Length > 0;
            bool gotKey = MainSetup.GotKey;
            bool hasBullet = GameObject.FindGameObjectsWithTag("bullet").Length > 0;
            bool hasBrokenBullet = GameObject.FindGameObjectsWithTag("broken_bullet").Length > 0;

            if (LevelManager.CurrentRoomType == RoomTypes.Passage || NoPause || 
                ((!hasReward || gotKey) && (!hasBullet && !hasBrokenBullet)))
            {
                Running = true;
                InitDiag();
                Init = false;
            }
        }
    }

    /// <summary>
    /// The saved option is multiplied by the default, so a stored 0.5 gives 0.075. With no saved
    /// option, the default of 0.15 is used.
    /// </summary>
    public static void UpdateBlipsVolume()
    {
        if (PlayerPrefs.HasKey("BlipsVolume"))
        {
            BlipsVolume = PlayerPrefs.GetFloat("BlipsVolume") * DefaultBlipsVolume;
        }
        else
        {
            BlipsVolume = DefaultBlipsVolume;
        }
    }

    /// <summary>
    /// Ignored while a shake is already running. Otherwise it starts DoShaking repeating every 0.01
    /// s.
    /// </summary>
    private void Shake()
    {
        if(shake_intensity == 0f)
        {
            original_position = transform.position;
            shake_intensity = 0.01f;
            shake_decay = 0.00053f;
            shake_hold = 100;
            InvokeRepeating("DoShaking", 0.001f, 0.01f);
        }        
    }

    /// <summary>
    /// Each tick offsets this object randomly around its start position. The hold of 100 drops by
    /// 1.77 per tick, so about 57 ticks run at the full 0.01 radius. The radius then shrinks by
    /// 0.00053 per tick and reaches 0 after 19 more, when the position is restored and the repeat
    /// cancelled. The text object moves along with it.
    /// </summary>
    private void DoShaking()
    {
        if(shake_intensity > 0f)
        {
            transform.position = original_position + (UnityEngine.Random.insideUnitSphere * shake_intensity);

            if (shake_hold <= 0.0f)
            {
                shake_intensity -= shake_decay;
            }
            else
            {
                shake_hold -= 100 * 0.0177f;
            }
            if(shake_intensity <= 0f)
            {
                transform.position = original_position;
                shake_intensity = 0f;
                CancelInvoke("DoShaking");
            }

            DialogueGUIText.gameObject.transform.position = transform.position;
        }
    }
}
