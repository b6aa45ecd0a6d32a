// Stand-in for Steamworks.NET, for what the game uses of it: a Steam client that is always
// running, user stats and achievements kept in memory for the session, and the overlay, which
// logs the page it would open.
using System.Collections.Generic;
using UnityEngine;

public static class SteamManager
{
    /// <summary>
    /// The client is running.
    /// </summary>
    public static bool Initialized => true;
}

namespace Steamworks
{
    public enum EActivateGameOverlayToWebPageMode
    {
        k_EActivateGameOverlayToWebPageMode_Default
    }

    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        static readonly HashSet<string> achievements = new HashSet<string>();

        /// <summary>
        /// Every stat name is known; one never set reads 0.
        /// </summary>
        public static bool GetStat(string name, out int data)
        {
            stats.TryGetValue(name, out data);
            return true;
        }

        public static bool SetStat(string name, int data)
        {
            stats[name] = data;
            return true;
        }

        public static bool SetAchievement(string name)
        {
            if (achievements.Add(name))
            {
                Debug.Log("Steam achievement unlocked: " + name);
            }
            return true;
        }

        /// <summary>
        /// Whether the achievement has been set, the read side of SetAchievement.
        /// </summary>
        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = achievements.Contains(name);
            return true;
        }

        /// <summary>
        /// Stats stay in memory; there is no server to upload them to.
        /// </summary>
        public static bool StoreStats()
        {
            return true;
        }
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToWebPage(string url, EActivateGameOverlayToWebPageMode mode)
        {
            Debug.Log("Steam overlay opens " + url);
        }
    }
}
