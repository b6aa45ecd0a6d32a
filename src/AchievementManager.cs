/*
 * Wraps Steam user stats and achievements. Each call does nothing until the Steam manager reports
 * it is initialized, then reads or sets the value and pushes it to Steam with StoreStats only when
 * the set succeeds.
 */
using UnityEngine;
using Steamworks;

public class AchievementManager : MonoBehaviour
{

    /// <summary>
    /// Set by Awake, so the last instance to wake is the one held here.
    /// </summary>
    public static AchievementManager instance;

    private void Awake() {
        instance = this;
    }
    public void AddStat(string id)
    {
        if (!SteamManager.Initialized) { return; }
        int currentStat;
        SteamUserStats.GetStat(id, out currentStat);
        currentStat += 1;
        if (SteamUserStats.SetStat(id, currentStat))
        {
            SteamUserStats.StoreStats();
        }
    }
    /// <summary>
    /// A call with only an id binds to the one-argument overload above, so this one runs only when
    /// an amount is passed.
    /// </summary>
    public void AddStat(string id, int amount = 1)
    {
        if (!SteamManager.Initialized) { return; }
        int currentStat;
        SteamUserStats.GetStat(id, out currentStat);
        currentStat += amount;
        if (SteamUserStats.SetStat(id, currentStat))
        {
            SteamUserStats.StoreStats();
        }
    }

    public void SetAchievement(string id)
    {
        if (!SteamManager.Initialized) { return; }
        if (SteamUserStats.SetAchievement(id))
        {
            SteamUserStats.StoreStats();
        }
    }
}
