/*
 * Keeps game-wide state in static fields that survive scene changes: the current world and room,
 * shop offers, the equipped item and hat, play statistics and the loaded item descriptions. The
 * first instance loads saved values from PlayerPrefs, marks itself persistent and counts play time
 * each second; every later instance, created when a new scene loads, clears the room scheme and
 * destroys itself, so only one instance lives on. Progress is kept as comma-joined PlayerPrefs
 * strings per world, which SaveRank appends to and RemoveRanks and RemoveReads filter. It also
 * plays one-shot positional sounds on temporary objects whose names carry the data used to limit
 * repeats.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using System.IO;
using System.Text;

using Steamworks;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Held in a field so the Steam callback object stays referenced while this component lives.
    /// </summary>
    protected Callback<GameOverlayActivated_t> m_SteamOverlayActivated;

	public static bool Initialized = false;
    public static bool SteamOverlayActivated = false; // I had to Static it here, so it's accessible when changing level

    public static Vector3 LastWorldPosition;

    /// <summary>
    /// Set on every Awake from the active scene name through GetWorld; it is 0 for menu, intro and
    /// credits scenes.
    /// </summary>
    public static int CurrentWorldNumber;

    // Next room
    public static int DestinationWorldNumber;
    public static int DestinationRoomNumber;

    // Current room
    public static string CurrentRoomID;
    public static string CurrentRoomSelectedRank;
    public static float CurrentRoomTime;

    public static RoomTypes CurrentRoomType;

    public static bool CurrentRoomTestRoomEnabled;

    public static string CurrentRoomScheme;

    public static string[] CurrentPatterns;

    public static int CurrentRoomCoins;
    public static int CurrentRoomGems;

    public static string[] CurrentRoomGenericDiags;

    public static string CurrentRoomStartDiag;
    public static string CurrentRoomEndDiag;

    public static string CurrentRoomCompletedRanks = string.Empty;

    public static bool CurrentRoomRandomExec;

    // Shop

    public static int CurrentShopProductA;
    public static int CurrentShopProductB;
    public static int CurrentShopProductC;
    public static int CurrentShopProductD;
    public static int CurrentShopProductE;
    public static int CurrentShopProductF;

    public static bool CurrentShopProductA_IsHat;
    public static bool CurrentShopProductB_IsHat;
    public static bool CurrentShopProductC_IsHat;
    public static bool CurrentShopProductD_IsHat;
    public static bool CurrentShopProductE_IsHat;
    public static bool CurrentShopProductF_IsHat;

    public static string CurrentShopProductA_Price;
    public static string CurrentShopProductB_Price;
    public static string CurrentShopProductC_Price;
    public static string CurrentShopProductD_Price;
    public static string CurrentShopProductE_Price;
    public static string CurrentShopProductF_Price;

    public static int CurrentShopProductA_Amount;
    public static int CurrentShopProductB_Amount;
    public static int CurrentShopProductC_Amount;
    public static int CurrentShopProductD_Amount;
    public static int CurrentShopProductE_Amount;
    public static int CurrentShopProductF_Amount;

    public static int Last_ProductA_Index = -1;
    public static int Last_ProductB_Index = -1;
    public static int Last_ProductC_Index = -1;
    public static int Last_ProductD_Index = -1;
    public static int Last_ProductE_Index = -1;
    public static int Last_ProductF_Index = -1;

    public static int EquippedItem;
    public static int EquippedHat;

    public static int Curse;

    public static int PlayedTime;
    public static int TotalDeaths;

    public static List<ItemInfos> ItemInfoData = new List<ItemInfos>();
    public static List<ItemInfos> HatInfoData = new List<ItemInfos>();

    // Boss Room
    public static string BossPrefabName;
    public static Vector3 BossInitPosition;

    // Debug console things
    public static List<string> ConsoleHistory = new List<string>();
    public static bool DevMode = false;
    public static bool GodMode = false;

    public static bool FirstSceneLoaded = true; // First loaded scene is now Title
    public static int DeathsInLevel = 0;

    void Awake()
	{
        // Runs before the duplicate check, so the world number follows the newly loaded scene even
        // though the surviving instance is the old one.
        CurrentWorldNumber = GetWorld();

		if(!Initialized)
		{
			PlayedTime = PlayerPrefs.GetInt("PlayedTime");
			TotalDeaths = PlayerPrefs.GetInt("TotalDeaths");

			// Keeps this first instance across scene loads; the static Initialized flag sends
			// every later copy to the else branch.
			GameObject.DontDestroyOnLoad(gameObject);

			Initialized = true;
            FirstSceneLoaded = true;

			// Without a saved value, no item is equipped (-1, which FindItemInfoByID turns into
			// null) and hat 0 is worn.
			EquippedItem = PlayerPrefs.HasKey("EquippedItem") ? PlayerPrefs.GetInt("EquippedItem") : -1;
			EquippedHat = PlayerPrefs.HasKey("EquippedHat") ? PlayerPrefs.GetInt("EquippedHat") : 0;

            // Runs only here, once per session; the lists are static, so another call would append
            // a second copy of every entry.
            LoadDescriptions();

            DevMode = (PlayerPrefs.GetInt("DevMode") == 1 ) ? true : false;
            GodMode = (PlayerPrefs.GetInt("GodMode") == 1 ) ? true : false;

            Curse = PlayerPrefs.GetInt("Curse");

			// Ticks once a second from here on; the invoke lives only on this persistent instance.
			InvokeRepeating ("Stats_PlayTimeCoroutine", 0.01f, 1f);
		}
		else
		{
			// Destroy the Level Controller on Title, so it can be respawned in the first room
			// Set CurrentScheme to Null, so It can be reloaded :D
			CurrentRoomScheme = null;
            FirstSceneLoaded = false;

			Destroy(gameObject);
		}

        // Reset in both branches, so every scene load starts with zero deaths in the level.
        DeathsInLevel = 0;
	}

    void OnEnable()
    {
        // The overlay callback is registered only when Steam has started; otherwise
        // SteamOverlayActivated stays false.
        if(SteamManager.Initialized)
        {
            m_SteamOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnSteamOverlayActivated);
        }
    }

    void OnSteamOverlayActivated(GameOverlayActivated_t pCallback)
    {
        // m_bActive is numeric, and any nonzero value means the overlay is open.
        if(pCallback.m_bActive != 0)
        {
            SteamOverlayActivated = true;
        }
        else
        {
            SteamOverlayActivated = false;
        }
    }

	void Stats_PlayTimeCoroutine()
	{
		// Counts seconds; the total is written at multiples of 60 such as 60, 120 or 180, so at
		// most 59 seconds are unsaved before quit.
		PlayedTime++;

		if(PlayedTime % 60 == 0)
		{
			// Save each minute
			PlayerPrefs.SetInt("PlayedTime", PlayedTime);
		}
	}

    public static void AddDeath()
    {
        TotalDeaths++;
        // Deaths are written at once, unlike play time, which is written once per minute.
        PlayerPrefs.SetInt("TotalDeaths", TotalDeaths);
    }

	void OnApplicationQuit()
	{
		// Save values on Quit, this way, play time won't reset if you suddently turn off the game
		if(PlayedTime > 0)
			PlayerPrefs.SetInt("PlayedTime", PlayedTime);
		// A zero total is skipped, so no key is created for a counter that never moved.
		if(TotalDeaths > 0)
			PlayerPrefs.SetInt("TotalDeaths", TotalDeaths);
	}

	// Used by Start_Intro
	public static void RemoveRanks()
	{
		// Get current world progress
		string WorldKey = "World_" + CurrentWorldNumber.ToString("D3") + "_Unlocked_Ranks";
		// The world number is padded to three digits, so world 2 gives World_002_Unlocked_Ranks.
		string Unlocked_Ranks_Raw = PlayerPrefs.GetString(WorldKey);

		List<string> Unlocked_Ranks = new List<string>();
		List<string> NewCollection = new List<string>();

		// An empty saved string splits into one empty entry, which the filter keeps, so an empty
		// record is written back as empty.
		Unlocked_Ranks = Unlocked_Ranks_Raw.Split(","[0]).ToList();

		foreach(string Rank in Unlocked_Ranks)
		{
			// For room Room_03 of type Boss this drops Room_03_B_BOSS, Room_03_S_BOSS and
			// Room_03_G_BOSS; entries with any other rank letter or room type stay.
			if(Rank != CurrentRoomID + "_B_" + CurrentRoomType.ToString().ToUpper() && Rank != CurrentRoomID + "_S_" + CurrentRoomType.ToString().ToUpper()  && Rank != CurrentRoomID + "_G_" + CurrentRoomType.ToString().ToUpper())
			{
				NewCollection.Add(Rank);
			}
		}

		PlayerPrefs.SetString(WorldKey, string.Join(",", NewCollection.ToArray()));
	}

	// Used by start_intro
	public static void RemoveReads(bool OPs)
	{
		// Get current world progress
		string WorldKey = "World_" + CurrentWorldNumber.ToString("D3") + ((OPs) ? "_Read_OPs" : "_Read_EDs");
		// OPs picks the opening or ending record, for example World_002_Read_OPs or
		// World_002_Read_EDs.
		string Unlocked_Reads_Raw = PlayerPrefs.GetString(WorldKey);

		List<string> Unlocked_Reads = new List<string>();
		List<string> NewCollection = new List<string>();

		Unlocked_Reads = Unlocked_Reads_Raw.Split(","[0]).ToList();

		foreach(string CutScene in Unlocked_Reads)
		{
			// The trailing underscore in the prefix keeps room Room_1 from matching entries of
			// Room_10, such as OP_Room_10_A.
			if(!CutScene.StartsWith((OPs ? "OP_" : "ED_") + CurrentRoomID + "_"))
			{
				NewCollection.Add(CutScene);
			}
		}

		PlayerPrefs.SetString(WorldKey, string.Join(",", NewCollection.ToArray()));
	}
    
	public static void SaveRank()
	{
		// An empty rank tells the other overload to use CurrentRoomSelectedRank.
		SaveRank(string.Empty);
	}

	public static void SaveRank(string rank)
	{
        // Test rooms never write progress; of the other rooms, only Regular, Intro, Boss and
        // Passage can, and the rest return silently.
        if(CurrentRoomTestRoomEnabled)
		{
			Debug.LogWarning("Warning, save rank called while CurrentRoomTestRoomEnable is enabled.");
			return;
		}
		if(CurrentRoomType != RoomTypes.Regular && CurrentRoomType != RoomTypes.Intro && CurrentRoomType != RoomTypes.Boss && CurrentRoomType != RoomTypes.Passage)
		{
			return;
		}

		string BeatenRank = (rank != string.Empty) ? rank : CurrentRoomSelectedRank;
		string WorldKey = "World_" + CurrentWorldNumber.ToString("D3") + "_Unlocked_Ranks";

		// Get current world progress
		string Previous_Unlocked_Ranks = PlayerPrefs.GetString(WorldKey);

		// Replace the rank corresponding to this room
		string ValueToSave = CurrentRoomID + "_" + BeatenRank + "_" + CurrentRoomType.ToString().ToUpper();

		// Verify if it has been already saved :D
		if(Previous_Unlocked_Ranks.Split(","[0]).Contains(ValueToSave))
			return;

		// Past the duplicate check the entry is new; for room Room_03, rank G and type Regular it
		// reads Room_03_G_REGULAR.
		List<string> Unlocked_Ranks = new List<string>();

		// A blank record is replaced outright, so the list never starts with an empty entry before
		// a comma.
		if(Previous_Unlocked_Ranks.Length > 0)
		{
			Unlocked_Ranks = Previous_Unlocked_Ranks.Split(","[0]).ToList();
			Unlocked_Ranks.Add(ValueToSave);

			PlayerPrefs.SetString(WorldKey, string.Join(",", Unlocked_Ranks.ToArray()));
		}
		else
		{
			PlayerPrefs.SetString(WorldKey, ValueToSave);
		}

		// Completion is checked only after a new entry is saved, because duplicates return before
		// this point.
		SteamAchievements.CheckWorldCompletion();
	}

	public static int GetWorld()
	{
		// Title, Ending_Intro, Start_Intro and any name containing Credits map to world 0;
		// SceneNameContains also looks at CurrentRoomScheme, so a scheme containing Credits gives
		// 0 too.
		if(SceneName() == "Title" || SceneName() == "Ending_Intro" || SceneName() == "Start_Intro" || SceneNameContains("Credits"))
			return 0;

		// Other scenes must carry the world number as their second underscore part, so World_3_A
		// gives 3; a non-numeric part makes int.Parse throw.
		string[] Name = SceneName().Split("_"[0]);
		return int.Parse(Name[1]);
    }

    public static void ManualEquipObject(int item_id, bool is_hat)
    {
        // Manual equips animate and pass manual as true to the slot.
        EquipObject(item_id, is_hat, true, true);
    }

    public static void EquipObject(int item_id, bool is_hat)
    {
        // Defaults to an animated, non-manual equip.
        EquipObject(item_id, is_hat, true);
    }

    public static void EquipObject(int item_id, bool is_hat, bool animate, bool manual = false)
    {
        // The id is stored, pushed to the slot object found by tag and saved; a slot with that tag
        // must exist in the scene.
        if (is_hat == false) {
            EquippedItem = item_id;
            GameObject.FindWithTag("item_slot").GetComponent<EquipSlot>().Equip(item_id, false, animate, manual);
            PlayerPrefs.SetInt("EquippedItem", EquippedItem);
        } else {
            EquippedHat = item_id;
            GameObject.FindWithTag("hat_slot").GetComponent<EquipSlot>().Equip(item_id, true, animate, manual);
            PlayerPrefs.SetInt("EquippedHat", EquippedHat);
        }
    }

    public static string SceneName()
    {
        return SceneManager.GetActiveScene().name;
    }

    public static bool SceneNameContains(string text)
    {
        // True when either the active scene name or the current room scheme contains the text; a
        // null scheme leaves only the scene name to match.
        return (SceneManager.GetActiveScene().name.Contains(text) || (CurrentRoomScheme != null && CurrentRoomScheme.Contains(text))) ? true : false;
    }

    public static void PlaySoundAt(AudioClip clip, Vector3 pos)
    {
        // The overloads default to pitch 1, volume 1 and max_sounds 0, which selects the
        // timestamp-based repeat check instead of a count limit.
        PlaySoundAt(clip, pos, 1f, 1f, 0);
    }

    public static void PlaySoundAt(AudioClip clip, Vector3 pos, float pitch)
    {
        PlaySoundAt(clip, pos, pitch, 1f, 0);
    }

    public static void PlaySoundAt(AudioClip clip, Vector3 pos, float pitch, float volume)
    {
        PlaySoundAt(clip, pos, pitch, volume, 0);
    }

    public static void ClearSounds()
    {
        // Removes only the AudioSource components of sounds started with max_sounds 0, since only
        // those names carry the timestamp marker; count-limited sounds keep playing.
        foreach(AudioSource audio_sources in GameObject.FindObjectsOfType<AudioSource>())
        {
            if(audio_sources.name.Contains("_sound-timestamp_"))
                Destroy(audio_sources);
        }
    }

    public static void PlaySoundAt(AudioClip clip, Vector3 pos, float pitch, float volume, int max_sounds)
    {
        // Ignore null clips
        if(clip == null)
            return;

        // Real time since startup, so the timestamp ignores Time.timeScale.
        float this_moment = Time.realtimeSinceStartup;

        // With a positive max_sounds, copies of this clip are counted by exact name; for example,
        // with max 2 and two TempAudio_hit objects still alive, the call is skipped. These names
        // carry no timestamp, so the other branch never sees them.
        if (max_sounds > 0)
        {
            // Get currently playing sounds
            float current_playing_sounds = 0;
            foreach (AudioSource source in FindObjectsOfType(typeof(AudioSource)))
            {
                if (source.name == "TempAudio_" + clip.name)
                {
                    current_playing_sounds++;
                }
            }

            if (current_playing_sounds >= max_sounds)
            {
                return;
            }
        }
        else
        {
            foreach (AudioSource source in FindObjectsOfType(typeof(AudioSource)))
            {
                if (source.name.Contains("_sound-timestamp_"))
                {
                    // Clip names with underscores still match:
                    // TempAudio_hit_small_sound-timestamp_12.5 splits into five parts, and
                    // dropping the last two rejoins to TempAudio_hit_small.
                    string[] split = source.name.Split("_"[0]);
                    // The name ends in "_sound-timestamp_" followed by the start time, so the last
                    // two split parts are "sound-timestamp" and the time.
                    float last_timestamp = float.Parse(split[split.Length - 1]);

                    List<string> tmp = split.ToList();
                    tmp.RemoveAt(tmp.Count - 1);
                    // Also removes "sound-timestamp", so the joined name is "TempAudio_" plus the
                    // clip name again and a copy of this clip started within three frame lengths
                    // is skipped.
                    tmp.RemoveAt(tmp.Count - 1);

                    string sound_name = string.Join("_", tmp.ToArray());

                    // Only a match on both name and age returns; an older copy or another clip
                    // lets the loop go on.
                    if ("TempAudio_" + clip.name == sound_name && this_moment - last_timestamp <= (GemSignal.AMOUNT_OF_TIME_PER_FRAME * 3))
                    {
                        return;
                    }
                }
            }
        }

        // The name records the mode: count-limited sounds get just TempAudio_ plus the clip name,
        // and others add the marker and the start time that the check above parses.
        GameObject sound = new GameObject(max_sounds > 0 ? "TempAudio_" + clip.name : "TempAudio_" + clip.name + "_sound-timestamp_" + this_moment.ToString());
        sound.transform.position = pos;
        AudioSource a_s = sound.AddComponent<AudioSource>();
        a_s.clip = clip;
        a_s.pitch = pitch;
        a_s.volume = volume;
        a_s.Play();
        // The object is destroyed after the clip's length in seconds, which also drops it from
        // both checks above.
        GameObject.Destroy(sound, clip.length);
    }

    public static ItemInfos FindItemInfoByID(int item_id, bool is_hat)
    {
        // -1 is the id stored when nothing is equipped, so it returns null without searching.
        if(item_id == -1)
            return null;

        // The search is linear; the first entry with a matching id wins, and an unknown id gives
        // null.
        List<ItemInfos> SearchCollection = (is_hat == false) ? ItemInfoData : HatInfoData;
        foreach(ItemInfos Info in SearchCollection)
        {
            if(Info.ItemID == item_id)
            {
                return Info;
            }
        }

        return null;
    }

    public static void LoadDescriptions()
    {
        // Reads the Item_Descriptions text asset from Resources and walks it with XmlReader,
        // sending items to ItemInfoData and hats to HatInfoData.
        TextAsset _propeties = Resources.Load("Item_Descriptions") as TextAsset;

        XmlReader _xmlreader;
        _xmlreader = new XmlReader(_propeties.text);

        while (_xmlreader.Read())
        {
            // These locals are reset only on each outer read, so inside one items or hats block an
            // entry missing a tag keeps the value from the entry before it.
            int info_id = 0;
            string info_name = string.Empty;
            string info_desc = string.Empty;
            string info_shop_desc = string.Empty;

            if (_xmlreader.tagName == "items" && _xmlreader.isOpeningTag)
            {
                while (_xmlreader.Read("items"))
                {
                    if (_xmlreader.tagName == "item" && _xmlreader.isOpeningTag)
                    {
                        while (_xmlreader.Read("item"))
                        {
                            if (_xmlreader.tagName == "id" && _xmlreader.isOpeningTag)
                            {
                                // The id must be an integer or int.Parse throws; the text fields
                                // have all tab characters removed.
                                info_id = int.Parse(_xmlreader.content);
                            }

                            if (_xmlreader.tagName == "name" && _xmlreader.isOpeningTag)
                            {
                                info_name = _xmlreader.content.Replace("\t", string.Empty);
                            }

                            if (_xmlreader.tagName == "description" && _xmlreader.isOpeningTag)
                            {
                                info_desc = _xmlreader.content.Replace("\t", string.Empty);
                            }

                            if (_xmlreader.tagName == "shop_description" && _xmlreader.isOpeningTag)
                            {
                                info_shop_desc = _xmlreader.content.Replace("\t", string.Empty);
                            }
                        }

                        // One record is added per item element, after its inner reads finish.
                        ItemInfoData.Add(new ItemInfos(info_id, info_name, info_desc, info_shop_desc));
                    }
                }
            }

            if (_xmlreader.tagName == "hats" && _xmlreader.isOpeningTag)
            {
                while (_xmlreader.Read("hats"))
                {
                    if (_xmlreader.tagName == "hat" && _xmlreader.isOpeningTag)
                    {
                        while (_xmlreader.Read("hat"))
                        {
                            if (_xmlreader.tagName == "id" && _xmlreader.isOpeningTag)
                            {
                                info_id = int.Parse(_xmlreader.content);
                            }

                            if (_xmlreader.tagName == "name" && _xmlreader.isOpeningTag)
                            {
                                info_name = _xmlreader.content.Replace("\t", string.Empty);
                            }

                            if (_xmlreader.tagName == "description" && _xmlreader.isOpeningTag)
                            {
                                info_desc = _xmlreader.content.Replace("\t", string.Empty);
                            }

                            if (_xmlreader.tagName == "shop_description" && _xmlreader.isOpeningTag)
                            {
                                info_shop_desc = _xmlreader.content.Replace("\t", string.Empty);
                            }
                        }

                        // Hats are parsed the same way but stored in HatInfoData, which
                        // FindItemInfoByID searches when is_hat is true.
                        HatInfoData.Add(new ItemInfos(info_id, info_name, info_desc, info_shop_desc));
                    }
                }
            }
        }
    }
}
