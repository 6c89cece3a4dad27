/*
 * Manages one room tile on a world map: how it looks, the save state of its ranks, and the room
 * content loaded from XML. Init sets the type flags, sprite, tint and snapped position. LoadSave
 * then reads PlayerPrefs to show earned ranks, lock or unlock doors, and restore an active test or
 * curse room. LoadRoomData fills the timing, pattern, shop and dialogue fields from one of three
 * XML sources, chosen by the curse and test flags. The toggle coroutines flip those flags, play
 * Animator states and store a "RoomID_RoomType" key under "TestRoom" or "CurseRoom". The load
 * methods then run again, so the fields and visuals follow the new mode.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomController : EditorUpdater
{
    /// <summary>
    /// Source XML for the normal room; when it is null, Awake marks the room disabled and
    /// LoadRoomData does nothing.
    /// </summary>
    public TextAsset RoomData;
    /// <summary>
    /// Combined with RoomType to build every PlayerPrefs key and rank entry for this room, so
    /// changing it detaches the room from its saved progress.
    /// </summary>
    public string RoomID;
    public Tilesets Tileset;
    public string RoomScheme;
    public RoomTypes RoomType;
    public RoomTypes RealRoomType; // Room type from before the curse room replaced it.
    /// <summary>
    /// Derived from RoomType in Init only, so a type read later from XML does not update them until
    /// Init runs again.
    /// </summary>
    [HideInInspector]
    public bool IsShop, IsIntro, IsBoss, IsPassage;
    /// <summary>
    /// Selects sprite index 1 (vertical) or 2 (horizontal) for passages; a horizontal passage also
    /// moves its key and passage menus.
    /// </summary>
    public bool VerticalPassage;
    /// <summary>
    /// Tip number opened when the room data loads; 0 or less disables tips for the room.
    /// </summary>
    public int TipID;

    /// <summary>
    /// Each tileset array is indexed as 0 = normal room, 1 = vertical passage, 2 = horizontal
    /// passage, so arrays used by passages need at least three entries.
    /// </summary>
    public Sprite[] CellarsSprites;
    public Sprite[] CastleSprites;
    public Sprite[] GardenSprites;
    public Sprite[] ForgeSprites;
    public Sprite[] PalaceSprites;

    /// <summary>
    /// Replaced by the &lt;coins&gt; and &lt;gems&gt; values when the room XML has them; otherwise
    /// these defaults stay.
    /// </summary>
    public int CoinsAmount = 3;
    public int GemsAmount = 1;

    /// <summary>
    /// Per-difficulty flag and time, overwritten from the &lt;random&gt; and &lt;time&gt; tags
    /// inside each difficulty block; a missing tag keeps the current value.
    /// </summary>
    public bool EasyRandomExec = true;
    public float EasyTime = 10;
    public bool MediumRandomExec = true;
    public float MediumTime = 10;
    public bool HardRandomExec = true;
    public float HardTime = 10;
    /// <summary>
    /// PlayerPrefs key for the current world's unlocked ranks and its comma-separated value, both
    /// rebuilt on every CoLoadSave.
    /// </summary>
    private string UnlockedRanks_PrefsName;
    private string UnlockedRanks_Prefs;

    /// <summary>
    /// TestRoomEnabled and CurseRoomEnabled choose the XML source in LoadRoomData; RoomDisabled
    /// blocks loading entirely.
    /// </summary>
    public bool TestRoomEnabled, CurseRoomEnabled, RoomDisabled;

    public GameObject RoomRank, DifficultyMenu, UseKeyMenu, CurseMenu, IntroMenu, BossMenu, PassageMenu;
    /// <summary>
    /// Doors of intro and boss rooms: locked while no rank is saved, and unlocked after a delay
    /// once rank B is found.
    /// </summary>
    public DoorController[] AutoOpenDoors;

    public GameObject[] Lights;
    /// <summary>
    /// Applied in Awake only when both this array and Lights hold exactly two entries, matched by
    /// position.
    /// </summary>
    public Color[] CustomLightColors;

    public GameObject TestRoom, CurseRoom, BossRoom_Overlay;
    /// <summary>
    /// Each eye needs a CurseEye component for EyeOpen and a SpriteRenderer that EnterCurseRoom
    /// hides.
    /// </summary>
    public GameObject[] CurseRoom_Eyes;

    public AudioClip test_room_sound, curse_room_sound;

    /// <summary>
    /// Product id chosen for each shop slot, with -1 until ReadShopProduct fills the slot from a
    /// product_X tag.
    /// </summary>
    public int ProductA = -1;
    public int ProductB = -1;
    public int ProductC = -1;
    public int ProductD = -1;
    public int ProductE = -1;
    public int ProductF = -1;

    /// <summary>
    /// Position of the chosen option in that slot's option list, used by ReadShopProduct to rotate
    /// from the last index.
    /// </summary>
    public int ProductA_Index;
    public int ProductB_Index;
    public int ProductC_Index;
    public int ProductD_Index;
    public int ProductE_Index;
    public int ProductF_Index;

    public bool ProductA_IsHat;
    public bool ProductB_IsHat;
    public bool ProductC_IsHat;
    public bool ProductD_IsHat;
    public bool ProductE_IsHat;
    public bool ProductF_IsHat;

    /// <summary>
    /// Price kept as the raw text of the XML tag, with no parsing.
    /// </summary>
    public string ProductA_Price;
    public string ProductB_Price;
    public string ProductC_Price;
    public string ProductD_Price;
    public string ProductE_Price;
    public string ProductF_Price;

    public int ProductA_Amount;
    public int ProductB_Amount;
    public int ProductC_Amount;
    public int ProductD_Amount;
    public int ProductE_Amount;
    public int ProductF_Amount;

    //Diags
    public string[] GenericDiags;
    /// <summary>
    /// Single start and end lines per difficulty are replaced by each &lt;opening&gt; and
    /// &lt;ending&gt; read; the curse arrays come from a separate dialogue resource.
    /// </summary>
    public string EasyStartDiag;
    public string EasyEndDiag;
    public string[] EasyPatterns;
    public string MediumStartDiag;
    public string MediumEndDiag;
    public string[] CurseStartDiags;
    public string[] CurseEndDiags;
    public string[] MediumPatterns;
    public string HardStartDiag;
    public string HardEndDiag;
    public string[] HardPatterns;
    // Ranks
    public string RoomCompletedRanks;
    void Awake()
    {
        // In the editor, outside play mode, none of the save, tint or child setup runs.
        if (!Application.isPlaying)
            return;

        // Init must run first so the type flags, sprite and children are set before LoadSave
        // starts its coroutine.
        Init();
        LoadSave();
        // A room without data is grey (85) and disabled, so LoadRoomData returns early for it.
        if (RoomData == null)
        {
            RoomDisabled = true;
            this.GetComponent<SpriteRenderer>().color = new Color32(85, 85, 85, 255);
        }

        // Repeats Init's child toggling for shop, intro, boss and passage rooms; regular rooms
        // keep whatever Init set.
        if (IsShop)
        {
            this.transform.Find("Shop").gameObject.SetActive(true);
            this.transform.Find("Rank").gameObject.SetActive(false);
        }
        else if (IsIntro || IsBoss || IsPassage)
        {
            this.transform.Find("Rank").gameObject.SetActive(false);
            this.transform.Find("Shop").gameObject.SetActive(false);
        }
        if (CustomLightColors.Length == 2 && Lights.Length == 2)
        {
            Lights[0].GetComponent<SpriteRenderer>().color = CustomLightColors[0];
            Lights[1].GetComponent<SpriteRenderer>().color = CustomLightColors[1];
        }
    }
    /// <summary>
    /// Derives the type flags, then chooses the sprite, overlay, Shop/Rank children and tint from
    /// them, and finally snaps the position.
    /// </summary>
    public override void Init()
    {
        IsShop = RoomType == RoomTypes.Shop;
        IsIntro = RoomType == RoomTypes.Intro;
        IsBoss = RoomType == RoomTypes.Boss;
        IsPassage = RoomType == RoomTypes.Passage;

        SpriteRenderer Renderer = this.GetComponent<SpriteRenderer>();
        // Stays empty for a tileset not listed, so indexing it below would throw.
        Sprite[] TS_Sprites = new Sprite[0];
        switch (Tileset)
        {
            case Tilesets.Cellars:
                TS_Sprites = CellarsSprites;
                break;
            case Tilesets.Castle:
                TS_Sprites = CastleSprites;
                break;
            case Tilesets.Garden:
                TS_Sprites = GardenSprites;
                break;
            case Tilesets.Forge:
                TS_Sprites = ForgeSprites;
                break;
            case Tilesets.Palace:
                TS_Sprites = PalaceSprites;
                break;
        }
        if (IsPassage)
        {
            Renderer.sprite = (VerticalPassage) ? TS_Sprites[1] : TS_Sprites[2];
            if (!VerticalPassage)
            {
                // Only the y of the two menus moves, to 0.085 in local space; x and z are kept.
                UseKeyMenu.transform.localPosition = new Vector3(UseKeyMenu.transform.localPosition.x, 0.085f, UseKeyMenu.transform.localPosition.z);
                PassageMenu.transform.localPosition = new Vector3(PassageMenu.transform.localPosition.x, 0.085f, PassageMenu.transform.localPosition.z);
            }
        }
        else
        {
            Renderer.sprite = TS_Sprites[0];
        }
        // The overlay is shown only for boss rooms; other code fades its alpha.
        BossRoom_Overlay.SetActive(IsBoss);
        if (IsShop)
        {
            this.transform.Find("Shop").gameObject.SetActive(true);
            this.transform.Find("Rank").gameObject.SetActive(false);
            // Shops are always bright (215); other types start grey (145) until CoLoadSave finds a
            // completed rank.
            Renderer.color = new Color32(215, 215, 215, 255);
        }
        else if (IsIntro || IsBoss)
        {
            this.transform.Find("Rank").gameObject.SetActive(false);
            this.transform.Find("Shop").gameObject.SetActive(false);
            Renderer.color = new Color32(145, 145, 145, 255);
        }
        else if (IsPassage)
        {
            this.transform.Find("Rank").gameObject.SetActive(false);
            this.transform.Find("Shop").gameObject.SetActive(false);
            Renderer.color = new Color32(145, 145, 145, 255);
        }
        else
        {
            this.transform.Find("Shop").gameObject.SetActive(false);
            this.transform.Find("Rank").gameObject.SetActive(true);
            Renderer.color = new Color32(145, 145, 145, 255);
        }
        // Snapping is done here, so it happens whenever Init runs.
        CorrectPosition();
    }
    /// <summary>
    /// Restores saved state in a fixed order: test room first, then rank icons, rank-based tint and
    /// doors, then the curse room, which can also call LoadRoomData.
    /// </summary>
    public IEnumerator CoLoadSave()
    {
        // The stored key is RoomID, an underscore and the enum name, e.g. "12_Regular", so only
        // the room that set it matches.
        if (PlayerPrefs.GetString("TestRoom") == this.RoomID + "_" + this.RoomType)
        {
            // Skipped while activate_test_room is playing, which is the case when CoToggleTestRoom
            // has just started the test room; its own LoadRoomData call then covers the data.
            if (!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("activate_test_room"))
            {
                BossRoom_Overlay.GetComponent<SpriteRenderer>().color = new Color(BossRoom_Overlay.GetComponent<SpriteRenderer>().color.r, BossRoom_Overlay.GetComponent<SpriteRenderer>().color.g, BossRoom_Overlay.GetComponent<SpriteRenderer>().color.b, 0);
                this.TestRoomEnabled = true;
                GetComponent<Animator>().Play("hold_test_room");
                LoadRoomData();
            }
        }
        // Ranks are saved per world with a three-digit world number, e.g. world 2 gives
        // "World_002_Unlocked_Ranks".
        UnlockedRanks_PrefsName = "World_" + LevelManager.GetWorld().ToString("D3") + "_Unlocked_Ranks";
        UnlockedRanks_Prefs = PlayerPrefs.GetString(UnlockedRanks_PrefsName);

        // Every rank icon starts visible in test mode and hidden otherwise; the saved entries
        // below can only switch icons on.
        RoomRank.GetComponent<RoomRankController>().RankB.SetActive(TestRoomEnabled);
        DifficultyMenu.GetComponent<DifficultyMenuController>().RankB.SetActive(TestRoomEnabled);

        RoomRank.GetComponent<RoomRankController>().RankS.SetActive(TestRoomEnabled);
        DifficultyMenu.GetComponent<DifficultyMenuController>().RankS.SetActive(TestRoomEnabled);

        RoomRank.GetComponent<RoomRankController>().RankG.SetActive(TestRoomEnabled);
        DifficultyMenu.GetComponent<DifficultyMenuController>().RankG.SetActive(TestRoomEnabled);

        RoomCompletedRanks = string.Empty;
        if (UnlockedRanks_Prefs != string.Empty)
        {
            // Entries take the form RoomID_Rank_TYPE with the type upper-cased, e.g.
            // "12_S_REGULAR"; an entry for another room or type matches none of the checks.
            string[] Splitted = UnlockedRanks_Prefs.Split(","[0]);
            foreach (string savestring in Splitted)
            {
                if (savestring == this.RoomID + "_B_" + this.RoomType.ToString().ToUpper())
                {
                    RoomCompletedRanks += "B";
                    RoomRank.GetComponent<RoomRankController>().RankB.SetActive(true);
                    DifficultyMenu.GetComponent<DifficultyMenuController>().RankB.SetActive(true);
                    // Rank B brightens intro, boss and passage rooms; regular rooms brighten only
                    // with rank G.
                    if (this.RoomType == RoomTypes.Passage || this.RoomType == RoomTypes.Boss || this.RoomType == RoomTypes.Intro) this.GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
                    if ((this.RoomType == RoomTypes.Intro || this.RoomType == RoomTypes.Boss) && AutoOpenDoors.Length > 0)
                    {
                        // This pause stops the loop over entries, so any S or G entries after this
                        // one are applied 0.8 s later.
                        yield return new WaitForSeconds(0.8f);
                        foreach (var door in AutoOpenDoors)
                        {
                            // Only locked doors get AutoUnlock, so a door already open is not
                            // triggered again.
                            if (door.locked) door.AutoUnlock();
                        }
                    }
                }

                if (savestring == this.RoomID + "_S_" + this.RoomType.ToString().ToUpper())
                {
                    RoomCompletedRanks += "S";
                    RoomRank.GetComponent<RoomRankController>().RankS.SetActive(true);
                    DifficultyMenu.GetComponent<DifficultyMenuController>().RankS.SetActive(true);
                }

                if (savestring == this.RoomID + "_G_" + this.RoomType.ToString().ToUpper())
                {
                    RoomCompletedRanks += "G";
                    RoomRank.GetComponent<RoomRankController>().RankG.SetActive(true);
                    DifficultyMenu.GetComponent<DifficultyMenuController>().RankG.SetActive(true);
                    this.GetComponent<SpriteRenderer>().color = new Color32(215, 215, 215, 255);
                }
            }
        }

        // With no saved rank, every room but a shop goes back to grey, and the doors of intro and
        // boss rooms are locked again.
        if (RoomCompletedRanks == string.Empty && this.RoomType != RoomTypes.Shop)
        {
            this.GetComponent<SpriteRenderer>().color = new Color32(145, 145, 145, 255);
            if (this.RoomType == RoomTypes.Intro || this.RoomType == RoomTypes.Boss)
            {
                if (AutoOpenDoors.Length > 0)
                {
                    foreach (var door in AutoOpenDoors)
                    {
                        if (!door.locked)
                            door.Lock();
                    }
                }
            }
        }
        // The curse room is restored only when the Curse count has reached
        // CurseController.MaxAmount and the stored curse key names this room.
        if (PlayerPrefs.GetInt("Curse") >= CurseController.MaxAmount && PlayerPrefs.GetString("CurseRoom") == this.RoomID + "_" + this.RoomType)
        {
            // The alpha is set straight to 0, so FadeInBossOverlay can later fade it back; that
            // fade starts only from exactly 0.
            BossRoom_Overlay.GetComponent<SpriteRenderer>().color = new Color(BossRoom_Overlay.GetComponent<SpriteRenderer>().color.r, BossRoom_Overlay.GetComponent<SpriteRenderer>().color.g, BossRoom_Overlay.GetComponent<SpriteRenderer>().color.b, 0);
            this.CurseRoomEnabled = true;
            GetComponent<Animator>().Play("hold_curse_room");
            // The third argument is a random value between 0.85 and 1.25 on each restore.
            LevelManager.PlaySoundAt(curse_room_sound, this.transform.position, Random.Range(0.85f,1.25f));
            foreach (var eye in CurseRoom_Eyes)
            {
                eye.GetComponent<CurseEye>().EyeOpen();
            }
            // CurseRoomEnabled is set just above, so this load reads the curse XML.
            LoadRoomData();
        }
    }
    public void ToggleTestRoom()
    {
        ToggleTestRoom(false);
    }
    /// <summary>
    /// Runs as a coroutine because both branches wait between steps.
    /// </summary>
    public void ToggleTestRoom(bool key_pressed)
    {
        StartCoroutine(CoToggleTestRoom(key_pressed));
    }
    public IEnumerator CoToggleTestRoom(bool key_pressed)
    {
        // Enabling clears any curse room, since LoadRoomData checks the curse flag before the test
        // flag.
        TestRoomEnabled = !TestRoomEnabled;
        if (TestRoomEnabled)
        {
            CurseRoomEnabled = false;
            PlayerPrefs.DeleteKey("CurseRoom");
            this.GetComponent<Animator>().Play("activate_test_room");
            // The key is stored after this short wait, while activate_test_room is playing, so
            // CoLoadSave sees the key but does not replay the hold state.
            yield return new WaitForSeconds(0.05f);
            PlayerPrefs.SetString("TestRoom", this.RoomID + "_" + this.RoomType);
            LevelManager.PlaySoundAt(test_room_sound, this.transform.position);
            LoadRoomData();
            LoadSave();
        }
        else
        {
            // The player is looked up before the waits, so the calls after the pause reach the
            // same object, or no one if none is tagged.
            GameObject Player = GameObject.FindWithTag("Player");
            ChibiBraveLordController ChibiBraveLord = Player != null ? Player.GetComponent<ChibiBraveLordController>() : null;

            if (key_pressed)
            {
                this.GetComponent<Animator>().Play("disable_test_room_keypress");
            }
            else
            {
                this.GetComponent<Animator>().Play("disable_test_room");
            }
            // The key is deleted before reloading, so LoadRoomData and CoLoadSave fall back to the
            // normal room data.
            PlayerPrefs.DeleteKey("TestRoom");
            LoadRoomData();
            LoadSave();
            WakeLights();
            // The overlay is faded in only when no curse room is active for this room, since the
            // curse restore keeps it hidden.
            if (PlayerPrefs.GetInt("Curse") < CurseController.MaxAmount && PlayerPrefs.GetString("CurseRoom") != this.RoomID + "_" + this.RoomType)
            {
                FadeInBossOverlay();
            }
            // The player checks run 0.1 s after the room has started reloading.
            yield return new WaitForSeconds(0.1f);
            if (ChibiBraveLord != null)
            {
                ChibiBraveLord.CheckCurseRoom(true);
                ChibiBraveLord.InspectRoom(true, true, false);
            }
        }
    }
    /// <summary>
    /// Deleting the key first makes a later CoLoadSave leave this room out of the curse restore.
    /// </summary>
    public void BeginExitCurseRoom()
    {
        PlayerPrefs.DeleteKey("CurseRoom");
        this.GetComponent<Animator>().Play("start_disable_curse_room");
    }
    /// <summary>
    /// Hides every eye and plays the curse sound with a random third argument between 0.55 and
    /// 0.85.
    /// </summary>
    private void EnterCurseRoom()
    {
        foreach (var eye in CurseRoom_Eyes)
        {
            eye.GetComponent<SpriteRenderer>().enabled = false;
        }
        LevelManager.PlaySoundAt(curse_room_sound, this.transform.position, Random.Range(0.55f, 0.85f));
    }
    private void RandomEyeOpen()
    {
        StartCoroutine(CoRandomEyeOpen());
    }
    /// <summary>
    /// Shuffles the eyes, waits 0.3 s, then opens them one at a time with a random 0.6 to 0.9 s gap
    /// after each.
    /// </summary>
    IEnumerator CoRandomEyeOpen()
    {
        EyesShuffle(CurseRoom_Eyes);
        yield return new WaitForSeconds(0.3f);
        foreach (var eye in CurseRoom_Eyes)
        {
            eye.GetComponent<CurseEye>().EyeOpen();
            yield return new WaitForSeconds(Random.Range(0.6f, 0.9f));
        }
    }
	/// <summary>
	/// Shuffles in place, walking from the end and swapping each slot with a random slot at or
	/// before it; the returned array is the same one that was passed in.
	/// </summary>
	private GameObject[] EyesShuffle(GameObject[] array)
	{
		var currentIndex = array.Length;
		while (0 != currentIndex)
		{
            GameObject temporaryValue;
            // The random index is scaled by the count before the decrement, so it can pick the
            // current slot itself, which leaves that element in place.
            var randomIndex = (int)Mathf.Floor(Random.Range(0f, 1f) * currentIndex);
            currentIndex -= 1;
            temporaryValue = array[currentIndex];
			array[currentIndex] = array[randomIndex];
			array[randomIndex] = temporaryValue;
		}
		return array;
	}
	public void ToggleCurseRoom()
    {
        ToggleCurseRoom(false);
    }
    /// <summary>
    /// The flag flips even when the animation is not played, so enabling a room that is already
    /// held only sets the flag.
    /// </summary>
    public void ToggleCurseRoom(bool load_save)
    {
        CurseRoomEnabled = !CurseRoomEnabled;
        if (CurseRoomEnabled)
        {
            // If CoLoadSave has already put the room in hold_curse_room, the activation animation,
            // key and reload are skipped.
            if(!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("hold_curse_room"))
            {
                this.GetComponent<Animator>().Play("activate_curse_room");
                PlayerPrefs.SetString("CurseRoom", this.RoomID + "_" + this.RoomType);
                LoadRoomData();
            }
        }
        else
        {
            this.GetComponent<Animator>().Play("disable_curse_room");
            LoadRoomData();
            // Passing true also reruns the save state, so ranks, tint and doors are refreshed
            // after leaving the curse room.
            if(load_save)
            {
                LoadSave();
            }
            WakeLights();
        }
    }
    /// <summary>
    /// TipsRead holds the highest tip number already read: with TipsRead 3, tip 2 is skipped and
    /// tip 4 opens.
    /// </summary>
    void OpenTooltips()
    {
        if (TipID > 0)
        {
            if (PlayerPrefs.HasKey("TipsRead"))
            {
                var TipsRead = PlayerPrefs.GetInt("TipsRead");
                if (TipsRead >= TipID) return;
            }
            StartCoroutine(CoOpenTooltips());
        }
    }
    /// <summary>
    /// The first tip waits 1.5 s and later tips wait 0.25 s; nothing opens when no object has the
    /// tip_menu tag.
    /// </summary>
    IEnumerator CoOpenTooltips()
    {
        GameObject tips_menu_obj = GameObject.FindWithTag("tip_menu");
        if (tips_menu_obj != null)
        {
            TipsController TipsMenu = tips_menu_obj.GetComponent<TipsController>();
            if (TipID == 1)
            {
                yield return new WaitForSeconds(1.5f);
            }
            else
            {
                yield return new WaitForSeconds(0.25f);
            }
            TipsMenu.Open(TipID);
        }
    }

    /// <summary>
    /// Picks one XML source (curse resource, then the test file on the desktop, then RoomData),
    /// then overwrites the fields for every tag found.
    /// </summary>
    public void LoadRoomData()
    {
        if (RoomDisabled)
            return;

        // Tips are queued on every load, including test and curse reloads, but OpenTooltips skips
        // tips already read.
        OpenTooltips(); // Load Tips

        string TestRoomPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "/test_room.xml";
        XmlReader reader;
        if (CurseRoomEnabled)
        {
            if (!PlayerPrefs.HasKey("CurseSeed"))
            {
                // A missing seed defaults to 1, which makes the resource "Room_TheCurse_01"; the
                // number is appended after a literal 0, so seed 12 gives "Room_TheCurse_012".
                PlayerPrefs.SetInt("CurseSeed", 1);
            }
        TextAsset loadCurseRoomFile = Resources.Load("Room_TheCurse_0" + PlayerPrefs.GetInt("CurseSeed").ToString()) as TextAsset;
            reader = new XmlReader(loadCurseRoomFile.text);

            // Curse dialogues come from their own resource; each <opening> and <ending> becomes
            // one entry, with tabs removed.
            TextAsset loadCurseDialoguesFile = Resources.Load("TheCurse_Dialogues") as TextAsset;
            XmlReader cursereader = new XmlReader(loadCurseDialoguesFile.text);
            List<string> CurseStartDiagsString = new List<string>();
            List<string> CurseEndDiagsString = new List<string>();
            while (cursereader.Read())
            {
                if (cursereader.tagName == "curse_dialogues" && cursereader.isOpeningTag)
                {
                    while (cursereader.Read("curse_dialogues"))
                    {

                        if (cursereader.tagName == "opening" && cursereader.isOpeningTag)
                        {
                            CurseStartDiagsString.Add(cursereader.content.Replace("\t", string.Empty));
                        }

                        if (cursereader.tagName == "ending" && cursereader.isOpeningTag)
                        {
                            CurseEndDiagsString.Add(cursereader.content.Replace("\t", string.Empty));
                        }
                    }
                }
            }
            CurseStartDiags = CurseStartDiagsString.ToArray();
            CurseStartDiagsString.Clear();
            CurseEndDiags = CurseEndDiagsString.ToArray();
            CurseEndDiagsString.Clear();
        }
        else if (TestRoomEnabled)
        {
            // On first use the test file is created on the desktop from the Test_Room_Template
            // resource, and then it is read like any other room.
            if (!File.Exists(TestRoomPath))
            {
                TextAsset TestRoomDefault = Resources.Load("Test_Room_Template") as TextAsset;
                StreamWriter outStream = System.IO.File.CreateText(TestRoomPath);
                outStream.Write(TestRoomDefault.text);
                outStream.Close();
            }
            StreamReader TestRoom = new StreamReader(TestRoomPath);
            string TestRoomLoad = TestRoom.ReadToEnd();
            TestRoom.Close();
            reader = new XmlReader(TestRoomLoad);
        }
        else
        {
            reader = new XmlReader(RoomData.text);
        }
        // Seeded with whole seconds since startup, so loads within the same second get the same
        // random sequence.
        Random.InitState((int)Time.time);
        while (reader.Read())
        {
            if (reader.tagName == "room" && reader.isOpeningTag)
            {
                while (reader.Read("room"))
                {
                    // The id is read only from the normal room data, so test and curse content
                    // keep this room's id and its PlayerPrefs keys.
                    if (reader.tagName == "id" && reader.isOpeningTag && !TestRoomEnabled && !CurseRoomEnabled)
                    {
                        RoomID = reader.content;
                    }
                    if (reader.tagName == "scheme" && reader.isOpeningTag)
                    {
                        RoomScheme = reader.content;
                    }
                    if (reader.tagName == "type" && reader.isOpeningTag)
                    {
                        switch (reader.content)
                        {
                            case "regular":
                                RoomType = RoomTypes.Regular;
                                break;
                            case "intro":
                                RoomType = RoomTypes.Intro;
                                break;
                            case "shop":
                                RoomType = RoomTypes.Shop;
                                break;
                            case "curse":
                                // The prior type is saved only on the first switch to curse, so
                                // reloading curse data does not overwrite RealRoomType with Curse.
                                if (RoomType != RoomTypes.Curse)
                                {
                                    RealRoomType = RoomType;
                                }
                                RoomType = RoomTypes.Curse;
                                break;
                            case "test":
                                RoomType = RoomTypes.Test;
                                break;
                            case "boss":
                                RoomType = RoomTypes.Boss;
                                break;
                            case "passage":
                                RoomType = RoomTypes.Passage;
                                break;
                        }
                    }
                    // int.Parse throws on text that is not an integer, which ends the load part
                    // way through.
                    if (reader.tagName == "coins" && reader.isOpeningTag)
                    {
                        CoinsAmount = int.Parse(reader.content);
                    }
                    if (reader.tagName == "gems" && reader.isOpeningTag)
                    {
                        GemsAmount = int.Parse(reader.content);
                    }
                    // Each shop slot tag is handed to ReadShopProduct along with LevelManager's
                    // last index for that slot, so options rotate between loads.
                    if (reader.tagName == "product_A" && reader.isOpeningTag)
                    {
                        ReadShopProduct(reader, reader.tagName, LevelManager.Last_ProductA_Index, out ProductA_Index, out ProductA, out ProductA_IsHat, out ProductA_Price, out ProductA_Amount);
                    }
                    if (reader.tagName == "product_B" && reader.isOpeningTag)
                    {
                        ReadShopProduct(reader, reader.tagName, LevelManager.Last_ProductB_Index, out ProductB_Index, out ProductB, out ProductB_IsHat, out ProductB_Price, out ProductB_Amount);
                    }
                    if (reader.tagName == "product_C" && reader.isOpeningTag)
                    {
                        ReadShopProduct(reader, reader.tagName, LevelManager.Last_ProductC_Index, out ProductC_Index, out ProductC, out ProductC_IsHat, out ProductC_Price, out ProductC_Amount);
                    }
                    if (reader.tagName == "product_D" && reader.isOpeningTag)
                    {
                        ReadShopProduct(reader, reader.tagName, LevelManager.Last_ProductD_Index, out ProductD_Index, out ProductD, out ProductD_IsHat, out ProductD_Price, out ProductD_Amount);
                    }
                    if (reader.tagName == "product_E" && reader.isOpeningTag)
                    {
                        ReadShopProduct(reader, reader.tagName, LevelManager.Last_ProductE_Index, out ProductE_Index, out ProductE, out ProductE_IsHat, out ProductE_Price, out ProductE_Amount);
                    }
                    if (reader.tagName == "product_F" && reader.isOpeningTag)
                    {
                        ReadShopProduct(reader, reader.tagName, LevelManager.Last_ProductF_Index, out ProductF_Index, out ProductF, out ProductF_IsHat, out ProductF_Price, out ProductF_Amount);
                    }
                    // A fresh list is made on each pass over the room, so each difficulty block
                    // builds its own pattern array.
                    List<string> pattern = new List<string>();
                    if (reader.tagName == "easy" && reader.isOpeningTag)
                    {
                        while (reader.Read("easy"))
                        {
                            if (reader.tagName == "time" && reader.isOpeningTag)
                            {
                                // The invariant culture makes "1.5" parse the same way on every
                                // system locale.
                                EasyTime = float.Parse(reader.content, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (reader.tagName == "random" && reader.isOpeningTag)
                            {
                                EasyRandomExec = reader.content == "true";
                            }
                            if (reader.tagName == "pattern" && reader.isOpeningTag)
                            {
                                // A named pattern is prefixed with its name in brackets, spaces
                                // turned to '+': name "Wave One" with content "X" gives
                                // "[Wave+One] X".
                                string name = reader.FindAttribute("name");
                                if (name != null)
                                {
                                    pattern.Add("[" + name.Replace(" ", "+") + "] " + reader.content);
                                }
                                else
                                {
                                    pattern.Add(reader.content);
                                }
                            }
                        }
                        // The array is replaced only when the difficulty tag is present; otherwise
                        // the earlier patterns stay.
                        EasyPatterns = pattern.ToArray();
                        pattern.Clear();
                    }
                    if (reader.tagName == "medium" && reader.isOpeningTag)
                    {
                        while (reader.Read("medium"))
                        {
                            if (reader.tagName == "time" && reader.isOpeningTag)
                            {
                                MediumTime = float.Parse(reader.content, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (reader.tagName == "random" && reader.isOpeningTag)
                            {
                                MediumRandomExec = reader.content == "true";
                            }
                            if (reader.tagName == "pattern" && reader.isOpeningTag)
                            {
                                string name = reader.FindAttribute("name");
                                if (name != null)
                                {
                                    pattern.Add("[" + name.Replace(" ", "+") + "] " + reader.content);
                                }
                                else
                                {
                                    pattern.Add(reader.content);
                                }
                            }
                        }
                        MediumPatterns = pattern.ToArray();
                        pattern.Clear();
                    }
                    if (reader.tagName == "hard" && reader.isOpeningTag)
                    {
                        while (reader.Read("hard"))
                        {
                            if (reader.tagName == "time" && reader.isOpeningTag)
                            {
                                HardTime = float.Parse(reader.content, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (reader.tagName == "random" && reader.isOpeningTag)
                            {
                                HardRandomExec = reader.content == "true";
                            }
                            if (reader.tagName == "pattern" && reader.isOpeningTag)
                            {
                                string name = reader.FindAttribute("name");
                                if (name != null)
                                {
                                    pattern.Add("[" + name.Replace(" ", "+") + "] " + reader.content);
                                }
                                else
                                {
                                    pattern.Add(reader.content);
                                }
                            }
                        }
                        HardPatterns = pattern.ToArray();
                        pattern.Clear();
                    }
                }
            }
            // The dialogues block is checked beside the room block, at the same nesting level.
            if (reader.tagName == "dialogues" && reader.isOpeningTag)
            {
                while (reader.Read("dialogues"))
                {
                    if (reader.tagName == "easy" && reader.isOpeningTag)
                    {
                        while (reader.Read("easy"))
                        {

                            if (reader.tagName == "opening" && reader.isOpeningTag)
                            {
                                // Tabs are removed from the text; a later <opening> in the same
                                // block replaces an earlier one.
                                EasyStartDiag = reader.content.Replace("\t", string.Empty);
                            }

                            if (reader.tagName == "ending" && reader.isOpeningTag)
                            {
                                EasyEndDiag = reader.content.Replace("\t", string.Empty);
                            }
                        }
                    }

                    if (reader.tagName == "medium" && reader.isOpeningTag)
                    {
                        while (reader.Read("medium"))
                        {
                            if (reader.tagName == "opening" && reader.isOpeningTag)
                            {
                                MediumStartDiag = reader.content.Replace("\t", string.Empty);
                            }

                            if (reader.tagName == "ending" && reader.isOpeningTag)
                            {
                                MediumEndDiag = reader.content.Replace("\t", string.Empty);
                            }
                        }
                    }

                    if (reader.tagName == "hard" && reader.isOpeningTag)
                    {
                        while (reader.Read("hard"))
                        {
                            if (reader.tagName == "opening" && reader.isOpeningTag)
                            {
                                HardStartDiag = reader.content.Replace("\t", string.Empty);
                            }

                            if (reader.tagName == "ending" && reader.isOpeningTag)
                            {
                                HardEndDiag = reader.content.Replace("\t", string.Empty);
                            }
                        }
                    }
                    List<string> diags = new List<string>();
                    if (reader.tagName == "generic" && reader.isOpeningTag)
                    {
                        while (reader.Read("generic"))
                        {
                            if (reader.tagName == "dialogue" && reader.isOpeningTag)
                            {
                                diags.Add(reader.content.Replace("\t", string.Empty));
                            }
                        }
                        // Generic lines are replaced as a whole array, and only when a <generic>
                        // block is present.
                        GenericDiags = diags.ToArray();
                        diags.Clear();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Gathers every option of one shop slot into four parallel lists, then picks one option by
    /// rotating from the slot's last index.
    /// </summary>
    void ReadShopProduct(XmlReader reader, string product_id, int Last_Product_Index,out int Product_Index, out int Product, out bool Product_IsHat, out string Product_Price, out int Product_Amount)
    {
        List<int> Products = new List<int>();
        List<bool> Products_IsHat = new List<bool>();
        List<string> Products_Prices = new List<string>();
        List<int> Product_Amounts = new List<int>();
        // Each option's fields are added to the lists in step, so an option missing a field shifts
        // the lists against each other.
        while (reader.Read(product_id))
        {
            while (reader.Read("product"))
            {
                if (reader.tagName == "product_id" && reader.isOpeningTag)
                {
                    Products.Add(int.Parse(reader.content));
                }
                if (reader.tagName == "product_is_hat" && reader.isOpeningTag)
                {
                    Products_IsHat.Add(reader.content == "true");
                }
                if (reader.tagName == "product_price" && reader.isOpeningTag)
                {
                    Products_Prices.Add(reader.content);
                }
                if (reader.tagName == "product_amount" && reader.isOpeningTag)
                {
                    Product_Amounts.Add(int.Parse(reader.content));
                }
            }
        }
        // The pick is the next index after the last one, wrapping to 0: with three options, last 0
        // gives 1 and last 2 gives 0; last -1 gives 0; a single option is always 0.
        Product_Index = 0;
        if (Products.Count > 1)
        {
            if (Last_Product_Index < (Products.Count - 1))
            {
                Product_Index = (Last_Product_Index + 1);
            }
            else
            {
                Product_Index = 0;
            }
        }
        // An empty slot, with no options, throws here because index 0 does not exist.
        Product = Products[Product_Index];
        Product_IsHat = Products_IsHat[Product_Index];
        Product_Price = Products_Prices[Product_Index];
        Product_Amount = Product_Amounts[Product_Index];
    }
    public void LoadSave()
    {
        // StartCoroutine needs this object active; the coroutine runs on its own after the first
        // yield.
        StartCoroutine(CoLoadSave());
    }
    public void WakeLights()
    {
        foreach (var light in Lights)
        {
            light.SetActive(true);
        }
    }
    /// <summary>
    /// Both fades act on the overlay's SpriteRenderer alpha only and keep its color.
    /// </summary>
    public void FadeOutBossOverlay()
    {
        FadeOutElement(BossRoom_Overlay.GetComponent<SpriteRenderer>());
    }
    public void FadeInBossOverlay()
    {
        FadeInElement(BossRoom_Overlay.GetComponent<SpriteRenderer>());
    }
    void FadeOutElement(SpriteRenderer Element)
    {
        StartCoroutine(CoFadeOutElement(Element));
    }
    IEnumerator CoFadeOutElement(SpriteRenderer Element)
    {
        // A fade starts only from fully opaque, so calls made during a fade or from a partial
        // alpha do nothing.
        if (Element.color.a != 1)
            yield break;
        float fade_speed = 0.05f;
        // The step is deltaTime / 0.175, so the fade lasts about 0.175 s: at 60 fps each step is
        // about 0.095, about 11 frames.
        for (float alpha = 1; alpha >= 0; alpha -= (Time.deltaTime / (fade_speed * 3.5f)))
        {
            Element.color = new Color(Element.color.r, Element.color.g, Element.color.b, alpha);
            yield return new WaitForSeconds(0.001f);
        }
        // Ends at exactly 0, which is the value CoFadeInElement requires before it runs.
        Element.color = new Color(Element.color.r, Element.color.g, Element.color.b, 0);
    }
    void FadeInElement(SpriteRenderer Element)
    {
        StartCoroutine(CoFadeInElement(Element));
    }
    IEnumerator CoFadeInElement(SpriteRenderer Element)
    {
        // Starts only from fully transparent; the curse and test restores set alpha to 0 for this.
        if (Element.color.a != 0)
            yield break;
        float fade_speed = 0.05f;
        for (float alpha = 0f; alpha <= 1f; alpha += (Time.deltaTime / (fade_speed * 3.5f)))
        {
            Element.color = new Color(Element.color.r, Element.color.g, Element.color.b, alpha);
            yield return new WaitForSeconds(0.001f);
        }
        // Ends at exactly 1, so a later fade out can start.
        Element.color = new Color(Element.color.r, Element.color.g, Element.color.b, 1);
    }
    /// <summary>
    /// Snaps x to -0.75, -0.25, 0.25 or 0.75 and y to 0.5, 0 or -0.5 when within 0.1: x 0.31
    /// becomes 0.25, x 0.4 stays; z is kept.
    /// </summary>
    void CorrectPosition()
    {
        float NewPosX = this.transform.position.x;
        float NewPosY = this.transform.position.y;

        if (PositionNear(this.transform.position.x, -0.75f)) NewPosX = -0.75f;
        if (PositionNear(this.transform.position.x, -0.25f)) NewPosX = -0.25f;
        if (PositionNear(this.transform.position.x, 0.25f)) NewPosX = 0.25f;
        if (PositionNear(this.transform.position.x, 0.75f)) NewPosX = 0.75f;

        if (PositionNear(this.transform.position.y, 0.50f)) NewPosY = 0.50f;
        if (PositionNear(this.transform.position.y, 0.00f)) NewPosY = 0.00f;
        if (PositionNear(this.transform.position.y, -0.50f)) NewPosY = -0.50f;

        this.transform.position = new Vector3(NewPosX, NewPosY, this.transform.position.z);
    }
    /// <summary>
    /// Both bounds are exclusive, so a value exactly 0.1 away, e.g. 0.35 from 0.25, is not snapped;
    /// the windows are 0.5 apart, so at most one target matches.
    /// </summary>
    bool PositionNear(float current_pos, float pos, float snap = 0.1f)
    {
        return current_pos > (pos - snap) && current_pos < (pos + snap);
    }
}
