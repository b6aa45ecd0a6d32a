/*
 * Holds the rating list and the reputation level and experience, saved and loaded through
 * SaveManager's events under ES3 keys. OnRating stores a rating and awards its exp through
 * OnGainExp. Reaching requiredExp raises the level, resets exp to 0, and triples the threshold
 * before scaling it by the difficulty multiplier. Level 6 is the cap, after which no more exp is
 * gained.
 */
using Group3d.Notifications;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

[System.Serializable]
public class Rating
{
    /// <summary>
    /// isReaded is set by RatingPanel; fromTwitch decides whether message is raw text or a
    /// localization key.
    /// </summary>
    public int ratingAmount;
    public string message;
    public string from;
    public int exp;
    public bool isReaded;
    public bool fromTwitch;
}

public class ReputationManager : MonoBehaviour
{
    public static ReputationManager instance;

    public List<Rating> ratings = new List<Rating>();

    public int level;
    public int exp;
    public int requiredExp = 400;

    private void Awake()
    {
        // Set in Awake, so other scripts can use it from Start onward.
        instance = this;
    }

    void Start()
    {
        SaveManager.OnLoad += OnLoad;
        SaveManager.OnSave += OnSave;
    }

    private void OnDestroy()
    {
        SaveManager.OnLoad -= OnLoad;
        SaveManager.OnSave -= OnSave;
    }

    public bool IsMaxLevel()
    {
        return level >= 6;
    }

    void OnLoad()
    {
        // The current values serve as defaults when a key is missing from the save.
        level = ES3.Load("ReputationLevel", level);
        exp = ES3.Load("ReputationExp", exp);
        requiredExp = ES3.Load("ReputationRequiredExp", requiredExp);
        ratings = ES3.Load("Ratings", ratings);

        if (ReputationStarsUI.instance)
        {
            ReputationStarsUI.instance.CheckStars();
        }
    }

    void OnSave()
    {
        ES3.Save("ReputationLevel", level);
        ES3.Save("ReputationExp", exp);
        ES3.Save("ReputationRequiredExp", requiredExp);
        ES3.Save("Ratings", ratings);
    }

    public void OnRating(Rating rating)
    {
        // Trims only when there are more than 70 entries, so the list holds at most 71 after the
        // add.
        if (ratings.Count > 70)
        {
            ratings.RemoveAt(0);
        }

        ratings.Add(rating);

        OnGainExp(rating.exp);
    }

    public void OnGainExp(int amount, string type = "Rating Point")
    {
        // Non-positive amounts are ignored, as are all gains once the level reaches 6.
        if (amount <= 0 || IsMaxLevel()) return;

        exp += amount;

        ReputationStarsUI.instance.OnAdd(amount, type);

        if (exp >= requiredExp)
        {
            level++;
            // Leftover exp beyond the threshold is dropped. For example, 400 becomes 1200 before
            // scaling, and 1800 with a multiplier of 1.5.
            exp = 0;
            requiredExp *= 3;
            requiredExp = Mathf.RoundToInt(requiredExp * DifficultyManager.instance.GetReputationExpMultiplier());
            SoundManager.instance.PlaySound(SoundManager.SoundType.ReputationLevelUp);
            ReputationStarsUI.instance.CheckStars();
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Maximum number of employees increased"));

            if (level >= 6)
            {
                AchievementManager.instance.SetAchievement("Six Star");
            }
        }
    }

    public bool HasUnread()
    {
        // True if any rating has not yet been shown in RatingPanel.
        foreach (var item in ratings)
        {
            if (!item.isReaded) return true;
        }

        return false;
    }
}
