// Stand-in for Steamworks.NET (namespace Steamworks) and its SteamManager drop-in script: a client that is
// always running, keeps achievements in memory for the run (printing "achievement ACH_X" on standard output
// for each one newly stored, where Steam would pop up), and names the user after this machine's account.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized { get { return true; } }
}

namespace Steamworks
{
	public struct GameOverlayActivated_t
	{
		public byte m_bActive;
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		static readonly List<Callback<T>> registered = new List<Callback<T>>();
		readonly DispatchDelegate handler;

		Callback(DispatchDelegate func) { handler = func; }

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> c = new Callback<T>(func);
			registered.Add(c);
			return c;
		}

		/// <summary>Raises the callback to every handler, as the client would (not a Steamworks API).</summary>
		public static void Raise(T param) { foreach (Callback<T> c in registered.ToList()) c.handler(param); }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return Environment.UserName; }
	}

	public static class SteamUserStats
	{
		/// <summary>The achievement ids the game names (SteamAchievements.cs and its callers).</summary>
		public static readonly string[] Names =
		{
			"ACH_2SPOOKY4ME", "ACH_BE_GENTLE", "ACH_BONE_OF_SWORD", "ACH_BUNNY_HOP", "ACH_CARELESS_SPEND", "ACH_CBD",
			"ACH_CRAWL_CHAOS", "ACH_DIAM_UNBREAK", "ACH_ECO_BUBBLE", "ACH_FIRE_PLAY", "ACH_GOD_THUNDER", "ACH_HAMMER_ANVIL",
			"ACH_HEART_GOLD", "ACH_HORTICULTURE", "ACH_KILLER_CHAMBER", "ACH_KING_COURT", "ACH_MAD_HATTER", "ACH_MONSTER_GIRL",
			"ACH_NOT_A_LORD", "ACH_SEWAGE_WORK", "ACH_SORCERER_APPR", "ACH_TEA_BAG", "ACH_TOP_HAT", "ACH_TRUTH_HURT",
			"ACH_WAIT_DREAMING", "ACH_ZA_WARUDO"
		};
		static readonly HashSet<string> achieved = new HashSet<string>();
		static readonly HashSet<string> stored = new HashSet<string>();

		/// <summary>The achievements stored so far in this run (not a Steamworks API).</summary>
		public static IEnumerable<string> Stored { get { return stored.OrderBy(s => s, StringComparer.Ordinal); } }

		public static bool RequestCurrentStats() { return true; }
		public static uint GetNumAchievements() { return (uint)Names.Length; }
		public static string GetAchievementName(uint iAchievement) { return iAchievement < Names.Length ? Names[iAchievement] : ""; }

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = achieved.Contains(pchName);
			return Names.Contains(pchName);
		}

		public static bool SetAchievement(string pchName) { return Names.Contains(pchName) && achieved.Add(pchName) | true; }
		public static bool ClearAchievement(string pchName) { achieved.Remove(pchName); return Names.Contains(pchName); }
		/// <summary>Stores the achievements set; each one newly stored prints a line, as Steam's pop-up would show it.</summary>
		public static bool StoreStats()
		{
			foreach (string a in achieved.Except(stored).OrderBy(s => s, StringComparer.Ordinal)) Console.WriteLine("achievement " + a);
			stored.Clear();
			stored.UnionWith(achieved);
			return true;
		}
		public static bool ResetAllStats(bool bAchievementsToo) { if (bAchievementsToo) { achieved.Clear(); stored.Clear(); } return true; }
	}
}
