/*
 * Links game progress to Steam achievements through static methods backed by one MonoBehaviour. On
 * enable it clears its flags. The first Update asks Steam for current stats and stores the
 * returned flag in StatsReceived. If that flag is true, Update runs every completion check against
 * PlayerPrefs data and then caches the tea-bag and bunny-hop states. The unlock, lock and query
 * methods do nothing, or return false, until StatsReceived is set. Each new unlock is stored and
 * followed by CheckTheKillerChamber, and integer IDs map to Steam names through
 * SteamAchievement_GetStringID.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using Steamworks;

public class SteamAchievements : MonoBehaviour
{
    /// <summary>
    /// Points at the most recently enabled component, even when Steam is not initialized and the
    /// component then deactivates itself.
    /// </summary>
    public static SteamAchievements instance = null;

    private bool RequestedStats = false;
    /// <summary>
    /// Static so that the static unlock and query methods can gate on it. It holds the value that
    /// RequestCurrentStats returned.
    /// </summary>
    private static bool StatsReceived = false;
    static private int TotalAchievements = 0;

    /// <summary>
    /// Cached copies of two achievement states, filled by UpdateTeaBagAndBunnyHop so that other
    /// code can read them without a Steam call. Both stay false until stats are flagged as
    /// received.
    /// </summary>
    public static bool TeaBagUnlocked = false;  
    public static bool BunnyHopUnlocked = false;

    void OnEnable()
    {
        instance = this;
        
        // Without Steam the component deactivates before the flags are reset, so Update never runs
        // and the static calls see StatsReceived as it was last left.
        if (!SteamManager.Initialized)
        {
            gameObject.SetActive(false);
            return;
        }

        TeaBagUnlocked = false;
        BunnyHopUnlocked = false;

        // Clearing both flags makes the next Update request stats again and rerun every check,
        // once per enable.
        RequestedStats = false;
        StatsReceived = false;
    }

    // Update is called once per frame
    void Update()
    {
        // RequestedStats is set before the request, so a false result is not retried on every
        // frame.
        if (!RequestedStats)
        {
            RequestedStats = true;
            StatsReceived = SteamUserStats.RequestCurrentStats();
            if (StatsReceived)
            {               
                // Each check may queue unlocks through UnlockSteamAchievement. The tea-bag and
                // bunny-hop cache is refreshed after all of them are issued.
                CheckWorldCompletion();
                CheckItemCompletion();
                CheckZaWarudoCompletion();
                CheckCurseCompletion();
                CheckTheKillerChamber();
                UpdateTeaBagAndBunnyHop();
            }
        }
    }

    public static void ResetStats()
    {
        // Passing true resets achievements as well as stats. Nothing happens until stats are
        // flagged as received.
        if (StatsReceived) SteamUserStats.ResetAllStats(true);
    }

    public static void UnlockSteamAchievement(string ID)
    {
        StaticCoroutine.DoCoroutine(CoUnlockSteamAchievement(ID), null);
    }

    public static void UnlockSteamAchievement(string ID, float delay)
    {
        StaticCoroutine.DoCoroutine(CoUnlockSteamAchievement(ID, delay), null);
    }

    /// <summary>
    /// Waits only when the delay is positive. It sets and stores the achievement only if it is not
    /// already set, so repeated calls for the same ID do nothing after the first.
    /// </summary>
    public static IEnumerator CoUnlockSteamAchievement(string ID, float delay = 0f)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        if (StatsReceived)
        {
            bool Stat;
            SteamUserStats.GetAchievement(ID, out Stat);
            if (!Stat)
            {
                SteamUserStats.SetAchievement(ID);
                SteamUserStats.StoreStats(); 
                // Every new unlock recounts the totals, so unlocking the last ordinary achievement
                // triggers ACH_KILLER_CHAMBER. Once that one is set, the count equals the total
                // and no further unlock follows.
                CheckTheKillerChamber();
            }
        }
    }


    public static void LockSteamAchievement(string ID)
    {
        if (StatsReceived)
        {
            bool Stat;
            SteamUserStats.GetAchievement(ID, out Stat);
            // Clears the achievement only if it is set. No StoreStats call follows on this path.
            if (Stat)
            {
                SteamUserStats.ClearAchievement(ID);
            }
        }
    }


    /// <summary>
    /// Returns false both when the achievement is locked and when stats were never flagged as
    /// received.
    /// </summary>
    static public bool IsSteamAchievementUnlocked(string ID)
    {
        if (StatsReceived)
        {
            bool Stat;
            SteamUserStats.GetAchievement(ID, out Stat);
            return Stat;
        }
        return false;
    }

    public static void UpdateTeaBagAndBunnyHop()
    {
        TeaBagUnlocked = IsSteamAchievementUnlocked("ACH_TEA_BAG");
        BunnyHopUnlocked = IsSteamAchievementUnlocked("ACH_BUNNY_HOP");
    }

    public static void CheckTheKillerChamber()
    {
        uint TotalAchievements = SteamUserStats.GetNumAchievements();
        uint iUnlocked = 0;
        for (uint iStat = 0; iStat < TotalAchievements; iStat++)
        {
            string sAchIndexName = SteamUserStats.GetAchievementName(iStat);
            bool Stat;
            SteamUserStats.GetAchievement(sAchIndexName, out Stat);
            if (Stat) iUnlocked++;
        }
        
        // Fires when exactly one achievement is still locked, e.g. 26 defined and 25 unlocked.
        // With zero defined, 0 - 1 wraps to uint.MaxValue, so nothing fires. The 0.85 s delay goes
        // through the coroutine, which checks the state again before setting it.
        if (iUnlocked == TotalAchievements - 1) UnlockSteamAchievement("ACH_KILLER_CHAMBER", 0.85f);
    }

    public static void CheckCurseCompletion()
    {
        // GetString yields an empty string for a missing key, hence the Length check. Entries are
        // counted by splitting on the char taken from ";"[0]. For example, "a;b;c" gives 3 and
        // unlocks only ACH_WAIT_DREAMING, while six or more also unlock ACH_CRAWL_CHAOS. A
        // trailing ';' adds one empty entry to the count.
        string CurseRoomsCleared = PlayerPrefs.GetString("CurseRoomsCleared");
        int RoomsCleared = 0;
        if (CurseRoomsCleared.Length > 0)
        {
            RoomsCleared = CurseRoomsCleared.Split(";"[0]).Length;
        }
        if (RoomsCleared >= 1)
        {
            UnlockSteamAchievement("ACH_WAIT_DREAMING");
            if (RoomsCleared >= 6) UnlockSteamAchievement("ACH_CRAWL_CHAOS");
        }
    }

    public static void CheckZaWarudoCompletion()
    {
        // GetInt returns 0 for a missing key, so the 50-hit threshold is reached only through
        // saved counts.
        int ZaWarudoHits = PlayerPrefs.GetInt("ZA_WARUDO");
        if (ZaWarudoHits >= 50) UnlockSteamAchievement("ACH_ZA_WARUDO");
    }

    public static void CheckItemCompletion()
    {
        //Check mad hatter
        if (ItemsComplete("Hats"))
        {
            UnlockSteamAchievement("ACH_MAD_HATTER");            
        }

        //Check CBD
        if (ItemsComplete("Items"))
        {
            UnlockSteamAchievement("ACH_CBD");
        }
    }

    /// <summary>
    /// True when the comma-separated list under PrefName has 15 or more entries; an empty or
    /// missing value returns false. Duplicate and empty entries count toward the 15.
    /// </summary>
    static private bool ItemsComplete(string PrefName)
    {
        string BagItems = PlayerPrefs.GetString(PrefName);
        if (BagItems.Length > 0)
        {
            string[] Names = BagItems.Split(","[0]);
            if (Names.Length >= 15)
            {
                return true;
            }
        }
        return false;
    }    

    public static void CheckWorldCompletion()
    {       
        //World 1
        bool World1Done = true;
        // Each world's unlocked ranks are stored as a comma-separated list. An empty value splits
        // to one empty string, so every Contains check fails and the world counts as undone. World
        // 1 needs 1_1_B_INTRO plus the B, S and G REGULAR ranks for levels 1 to 7, e.g.
        // 1_4_S_REGULAR.
        string World1 = PlayerPrefs.GetString("World_001_Unlocked_Ranks");
        string[] World1Ranks = World1.Split(","[0]);
        if (!World1Ranks.Contains("1_1_B_INTRO")) World1Done = false;
        else
        {
            for (int i = 1; i <= 7; i++)
            {
                if (!World1Ranks.Contains("1_" + i + "_B_REGULAR") || !World1Ranks.Contains("1_" + i + "_S_REGULAR") || !World1Ranks.Contains("1_" + i + "_G_REGULAR"))
                {
                    World1Done = false;
                    break;
                }
            }
        }

        //World 2
        bool World2Done = true;
        string World2 = PlayerPrefs.GetString("World_002_Unlocked_Ranks");
        string[] World2Ranks = World2.Split(","[0]);
        // Worlds 2 to 4 share one shape: a B rank on the level 7 PASSAGE key, plus the B, S and G
        // REGULAR ranks for levels 1 to 6 and 8, with level 7 skipped.
        if (!World2Ranks.Contains("2_7_B_PASSAGE")) World2Done = false;
        else
        {
            for (int i = 1; i <= 8; i++)
            {
                if (i == 7) continue;
                if (!World2Ranks.Contains("2_" + i + "_B_REGULAR") || !World2Ranks.Contains("2_" + i + "_S_REGULAR") || !World2Ranks.Contains("2_" + i + "_G_REGULAR"))
                {
                    World2Done = false;
                    break;
                }
            }
        }

        //World 3
        bool World3Done = true;
        string World3 = PlayerPrefs.GetString("World_003_Unlocked_Ranks");
        string[] World3Ranks = World3.Split(","[0]);
        if (!World3Ranks.Contains("3_7_B_PASSAGE")) World3Done = false;
        else
        {
            for (int i = 1; i <= 8; i++)
            {
                if (i == 7) continue;
                if (!World3Ranks.Contains("3_" + i + "_B_REGULAR") || !World3Ranks.Contains("3_" + i + "_S_REGULAR") || !World3Ranks.Contains("3_" + i + "_G_REGULAR"))
                {
                    World3Done = false;
                    break;
                }
            }
        }

        //World 4
        bool World4Done = true;
        string World4 = PlayerPrefs.GetString("World_004_Unlocked_Ranks");
        string[] World4Ranks = World4.Split(","[0]);
        if (!World4Ranks.Contains("4_7_B_PASSAGE")) World4Done = false;
        else
        {
            for (int i = 1; i <= 8; i++)
            {
                if (i == 7) continue;
                if (!World4Ranks.Contains("4_" + i + "_B_REGULAR") || !World4Ranks.Contains("4_" + i + "_S_REGULAR") || !World4Ranks.Contains("4_" + i + "_G_REGULAR"))
                {
                    World4Done = false;
                    break;
                }
            }
        }

        //World 5
        bool World5Done = true;
        string World5 = PlayerPrefs.GetString("World_005_Unlocked_Ranks");
        string[] World5Ranks = World5.Split(","[0]);
        // World 5 has no extra key and needs only the B, S and G ranks for levels 1 to 7.
        for (int i = 1; i <= 7; i++)
        {
            if (!World5Ranks.Contains("5_" + i + "_B_REGULAR") || !World5Ranks.Contains("5_" + i + "_S_REGULAR") || !World5Ranks.Contains("5_" + i + "_G_REGULAR"))
            {
                World5Done = false;
                break;
            }
        }


        // Each finished world unlocks its own achievement independently of the others.
        if (World1Done) UnlockSteamAchievement("ACH_SEWAGE_WORK");
        if (World2Done) UnlockSteamAchievement("ACH_KING_COURT");
        if (World3Done) UnlockSteamAchievement("ACH_HORTICULTURE");
        if (World4Done) UnlockSteamAchievement("ACH_HAMMER_ANVIL");
        if (World5Done) UnlockSteamAchievement("ACH_SORCERER_APPR");
    }

    
    /// <summary>
    /// The integer overloads translate through SteamAchievement_GetStringID first.
    /// </summary>
    public static void UnlockSteamAchievement(int ID)
    {
        UnlockSteamAchievement(SteamAchievement_GetStringID(ID));
    }

    public static void LockSteamAchievement(int ID)
    {
        LockSteamAchievement(SteamAchievement_GetStringID(ID));
    }

    /// <summary>
    /// Maps 1 to 26 to Steam names; any other number returns string.Empty.
    /// </summary>
    public static string SteamAchievement_GetStringID (int ID)
    {
        string SteamAchID = string.Empty;
        
        switch (ID)
        {
            case 1:     //1st
                SteamAchID = "ACH_BE_GENTLE";        
            break;
            case 2:     //2nd
                SteamAchID = "ACH_HEART_GOLD";
            break;
            case 3:     //3rd
                SteamAchID = "ACH_DIAM_UNBREAK";
            break;
            case 4:     //4th
                SteamAchID = "ACH_SEWAGE_WORK";
            break;
            case 5:     //5th
                SteamAchID = "ACH_TRUTH_HURT";
            break;
            case 6:     //6th
                SteamAchID = "ACH_KING_COURT";
            break;
            case 7:     //7th
                SteamAchID = "ACH_BONE_OF_SWORD";
            break;
            case 8:     //8th
                SteamAchID = "ACH_HORTICULTURE";
            break;
            case 9:     //9th
                SteamAchID = "ACH_MONSTER_GIRL";
            break;
            case 10:     //10th
                SteamAchID = "ACH_HAMMER_ANVIL";
            break;
            case 11:     //11th
                SteamAchID = "ACH_FIRE_PLAY";
            break;
            case 12:     //12th
                SteamAchID = "ACH_SORCERER_APPR";
            break;
            case 13:     //13th
                SteamAchID = "ACH_2SPOOKY4ME";
            break;
            case 14:     //14th
                SteamAchID = "ACH_CARELESS_SPEND";
            break;
            case 15:     //15th
                SteamAchID = "ACH_ECO_BUBBLE";
            break;
            case 16:     //16th
                SteamAchID = "ACH_MAD_HATTER";
            break;
            case 17:     //17th
                SteamAchID = "ACH_CBD";                
            break;
            case 18:     //18th
                SteamAchID = "ACH_TOP_HAT";
            break;
            case 19:     //19th
                SteamAchID = "ACH_TEA_BAG";
            break;
            case 20:     //20th
                SteamAchID = "ACH_BUNNY_HOP";
            break;
            case 21:     //21st
                SteamAchID = "ACH_GOD_THUNDER";
            break;
            case 22:     //22nd
                SteamAchID = "ACH_ZA_WARUDO";
            break;
            case 23:     //23rd
                SteamAchID = "ACH_NOT_A_LORD";
            break;
            case 24:     //24th
                SteamAchID = "ACH_WAIT_DREAMING";
            break;
            case 25:     //25th
                SteamAchID = "ACH_CRAWL_CHAOS";
            break;
            case 26:     //26th
                SteamAchID = "ACH_KILLER_CHAMBER";
            break;
        }
        return SteamAchID;
    }
    
}
