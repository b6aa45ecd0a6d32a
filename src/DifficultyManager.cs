/*
 * Holds the chosen difficulty as a singleton and turns it into fixed multipliers that other
 * systems read. The value is loaded from the save, falling back to the menu's choice, and written
 * back on save. Loading Easy or Hard also grants that mode's achievement.
 */
using UnityEngine;
public class DifficultyManager : MonoBehaviour
{
    public static DifficultyManager instance;
    public Difficulty difficulty = Difficulty.Medium;
    public enum Difficulty{
        Easy,
        Medium,
        Hard
    }
    /// <summary>
    /// Easy 0.75, Medium 1, Hard 1.5; any other value falls back to 1.
    /// </summary>
    public float GetOrderMultiplier() {
        if (difficulty == Difficulty.Easy) {
            return 0.75f;
        }
        if (difficulty == Difficulty.Medium) {
            return 1f;
        }
        if (difficulty == Difficulty.Hard) {
            return 1.5f;
        }
        return 1f;
    }
    /// <summary>
    /// Only Hard changes this factor, to 1.4.
    /// </summary>
    public float GetFamilyCarMultiplier() {
        if (difficulty == Difficulty.Easy) {
            return 1f;
        }
        if (difficulty == Difficulty.Medium) {
            return 1f;
        }
        if (difficulty == Difficulty.Hard) {
            return 1.4f;
        }
        return 1f;
    }
    public float GetReputationExpMultiplier() {
        if (difficulty == Difficulty.Easy) {
            return 0.75f;
        }
        if (difficulty == Difficulty.Medium) {
            return 1f;
        }
        if (difficulty == Difficulty.Hard) {
            return 1.5f;
        }
        return 1f;
    }
    /// <summary>
    /// Only Hard changes this factor, doubling it to 2.
    /// </summary>
    public float GetWorkerMultiplier() {
        if (difficulty == Difficulty.Easy) {
            return 1f;
        }
        if (difficulty == Difficulty.Medium) {
            return 1f;
        }
        if (difficulty == Difficulty.Hard) {
            return 2f;
        }
        return 1f;
    }
    /// <summary>
    /// Runs the other way from the rest: Easy 2, Medium 1, Hard 0.5.
    /// </summary>
    public float GetPokerMultiplier()
    {
        if (difficulty == Difficulty.Easy)
        {
            return 2f;
        }
        if (difficulty == Difficulty.Medium)
        {
            return 1f;
        }
        if (difficulty == Difficulty.Hard)
        {
            return 0.5f;
        }
        return 1f;
    }
    /// <summary>
    /// Unlike the others, this returns a length rather than a factor around 1: Easy 70, Medium 60,
    /// and Hard or any other value 50.
    /// </summary>
    public float GetCycleLengthMultiplier()
    {
        if (difficulty == Difficulty.Easy)
        {
            return 70f;
        }
        if (difficulty == Difficulty.Medium)
        {
            return 60f;
        }
        return 50f;
    }
    private void Awake()
    {
        instance = this;
        // Subscribed in Awake, before TutorialManager (in Start), so the difficulty is loaded
        // before the day length is read from it.
        SaveManager.OnLoad += OnLoad;
    }
    private void Start()
    {
        // The save handler is added in Start, unlike the load handler; OnDestroy removes both.
        SaveManager.OnSave += OnSave;
    }
    private void OnDestroy()
    {
        SaveManager.OnLoad -= OnLoad;
        SaveManager.OnSave -= OnSave;
    }
    private void OnLoad()
    {
        // ES3 returns the second argument when the key is absent, so a new game takes the
        // difficulty picked in the menu.
        difficulty = ES3.Load("Difficulty", MenuManager.difficulty);
        if (difficulty == Difficulty.Easy)
        {
            AchievementManager.instance.SetAchievement("Easy Mode");
        }
        else if (difficulty == Difficulty.Hard)
        {
            AchievementManager.instance.SetAchievement("Hard Mode");
        }
    }
    private void OnSave()
    {
        ES3.Save("Difficulty", difficulty);
    }
}
