/*
 * Runs an ordered series of tutorial steps, each gated by a required in-game day. Next starts the
 * first eligible incomplete step and records it as current. While tutorials are on, OnUpdate and
 * Complete act mainly on that current step, and a hidden tutorial canvas (alpha 0) means the
 * tutorial is finished. Each completed step is stored as an ES3 key on save; on load, key
 * existence restores the flags, the day cycle length is set and a starting mail is scheduled. Day
 * rollovers advance the series, and completing PlaceCloset fast-forwards time to 21:00.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Group3d.Notifications;
using SlimUI.ModernMenu;

public class TutorialManager : MonoBehaviour
{
    //Singletons
    public static TutorialManager instance;

    public TutorialType current;
    public Tutorial[] tutorials;

    public static float lastTutorialNotificationTime;

    private void Start()
    {
        // Start subscribes to OnLoad and Awake subscribes to OnSave; OnDestroy removes both.
        GetTutorial(TutorialType.PlaceCloset).OnCompleteAction += () => StartCoroutine(OnNeedToEndDay());
        EnviroSkyMgr.instance.OnDayPassed += OnDayPassed;
        SaveManager.OnLoad += OnLoad;
    }

    private void OnDayPassed()
    {
        // Does nothing while the tutorial panel is still visible, so a day rollover advances only
        // once the previous step's panel is hidden.
        if (UIManager.instance.tutorialCanvasGroup.alpha > 0)
            return;

        if (!UISettingsManager.tutorial)
            return;

        // Becomes true if any step is still incomplete.
        bool IsNextDayAction = false;

        foreach (var t in tutorials)
        {
            if (!t.completed)
                IsNextDayAction = true;
        }

        if (IsNextDayAction)
            Next();
    }
    /// <summary>
    /// Sets the day cycle to one minute and checks each frame until the hour is exactly 21, then
    /// restores the previous cycle length.
    /// </summary>
    IEnumerator OnNeedToEndDay()
    {
        float defCycle = EnviroSkyMgr.instance.Time.cycleLengthInMinutes;
        EnviroSkyMgr.instance.Time.cycleLengthInMinutes = 1;
        while (EnviroSkyMgr.instance.Time.Hours != 21)
            yield return new WaitForEndOfFrame();
        EnviroSkyMgr.instance.Time.cycleLengthInMinutes = defCycle;
    }

    private void Awake()
    {
        instance = this;

        SaveManager.OnSave += OnSave;

    }
    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    /// <summary>
    /// Falls back to the first step when no type matches, so callers always get a step.
    /// </summary>
    public Tutorial GetTutorial(TutorialType type)
    {
        foreach (var item in tutorials)
            if (item.tutorialType == type)
                return item;
        return tutorials[0];
    }

    /// <summary>
    /// Only completed steps get a key, and the stored value is always true.
    /// </summary>
    private void OnSave()
    {
        foreach (var item in tutorials)
        {
            if (item.completed)
                ES3.Save("Tutorial_" + item.tutorialType.ToString(), true);
        }
    }
    /// <summary>
    /// Clears every flag first, so completion left over from a previous load does not carry over.
    /// Completion then depends only on whether the key exists.
    /// </summary>
    private void OnLoad()
    {
        foreach (var item in tutorials)
            item.completed = false;

        foreach (var item in tutorials)
        {
            if (ES3.KeyExists("Tutorial_" + item.tutorialType.ToString()))
                item.completed = true;
        }
        bool IsNextDayAction = false;

        if (UISettingsManager.tutorial)
        {
            foreach (var tutorial in tutorials)
            {
                // Also counts a completed step whose required day is still ahead as pending.
                if (!tutorial.completed || EnviroSkyMgr.instance.GetCurrentDay() < tutorial.requiredDay)
                    IsNextDayAction = true;
            }
        }

        if (IsNextDayAction)
        {
            Next();
            // Day 1 uses a 300-minute cycle; later days take the cycle length from the difficulty
            // settings.
            if (EnviroSkyMgr.instance.GetCurrentDay() > 1)
                EnviroSkyMgr.instance.Time.cycleLengthInMinutes = DifficultyManager.instance.GetCycleLengthMultiplier();
            else
                EnviroSkyMgr.instance.Time.cycleLengthInMinutes = 300;
        }
        else
        {
            UIManager.instance.tutorialCanvasGroup.alpha = 0;
            EnviroSkyMgr.instance.Time.cycleLengthInMinutes = DifficultyManager.instance.GetCycleLengthMultiplier();
        }

        // Sends the Mother mail one second later, unless that mail is already present.
        Invoke(nameof(CheckStartMail), 1f);
    }
    void CheckStartMail()
    {
        if (MailManager.Contains("Mother"))
            return;

        MailManager.OnGetEmail(new MailManager.Email()
        {
            from = "Mother",
            message = "Mother_Mail",
            date = DateTime.Now,
        });
    }
    void OnTutorialEndedMail()
    {
        if (MailManager.Contains("Uncle"))
            return;

        MailManager.OnGetEmail(new MailManager.Email()
        {
            from = "Uncle",
            message = "Uncle_Mail",
            date = DateTime.Now,
        });
        AchievementManager.instance.SetAchievement("Educated");
    }

    /// <summary>
    /// Walks steps in array order and starts the first incomplete step whose requiredDay has been
    /// reached and whose extra condition passes.
    /// </summary>
    public void Next()
    {
        if (UISettingsManager.tutorial)
        {
            //loop foreach and find first incomplete tutorial
            foreach (var t in tutorials)
            {
                if (!t.completed && EnviroSkyMgr.instance && EnviroSkyMgr.instance.GetCurrentDay() >= t.requiredDay)
                {
                    //check is attachmend completed
                    if (t.tutorialType == TutorialType.UpgradeWC)
                    {
                        // UpgradeWC is offered only while its outlined pump exists with
                        // currentUpgrade at 1 or lower.
                        if (!(t.outlinable && t.outlinable.GetComponentInParent<UpgradeablePump>() && t.outlinable.GetComponentInParent<UpgradeablePump>().currentUpgrade <= 1))
                            continue;
                    }
                    else if (t.tutorialType == TutorialType.HirePumper)
                    {
                        // HirePumper is skipped unless the station nearest the main camera has a
                        // non-null, empty worker list.
                        if (!(Camera.main && StationManager.GetNearest(Camera.main.transform.position, Mathf.Infinity) && StationManager.GetNearest(Camera.main.transform.position, Mathf.Infinity).workers != null && StationManager.GetNearest(Camera.main.transform.position, Mathf.Infinity).workers.Count <= 0))
                            continue;
                    }
                    else if(t.tutorialType == TutorialType.UpgradePump)
                    {
                        if (UpgradeablePump.IsUpgradePumpCompleted())
                            continue;
                    }

                    //activate tutorial
                    t.OnStart();

                    current = t.tutorialType;
                    return;
                }
            }
            // Reached when no step qualifies, including when pending steps still wait for their
            // day. The congratulation and Uncle mail fire only while the panel is visible, and the
            // line after this hides it.
            if (UIManager.instance.tutorialCanvasGroup.alpha > 0)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Congratz! You completed the tutorial"));

                Invoke(nameof(OnTutorialEndedMail), 5f);
            }
        }

        //not found tutorial, all tutorials are complete
        UIManager.instance.tutorialCanvasGroup.alpha = 0;
    }
    /// <summary>
    /// Ignored unless the type is current; only the first incomplete matching step is updated.
    /// </summary>
    public void OnUpdate(TutorialType tutorialType, string description)
    {
        if (current != tutorialType)
            return;

        foreach (var t in tutorials)
        {
            if (!t.completed && t.tutorialType == tutorialType && current == tutorialType)
            {
                t.OnUpdate(description);
                break;
            }
        }
    }

    /// <summary>
    /// True while the current step's required day is still in the future, or once the tutorial
    /// canvas is hidden.
    /// </summary>
    public bool IsCompleted()
    {
        if (GetTutorial(current).requiredDay > EnviroSkyMgr.instance.GetCurrentDay())
            return true;

        return UIManager.instance && UIManager.instance.tutorialCanvasGroup && UIManager.instance.tutorialCanvasGroup.alpha <= 0;
    }
    /// <summary>
    /// True when tutorials are off or when the current step has any positive requiredDay. Otherwise
    /// it returns the matching step's flag, or false if no step matches.
    /// </summary>
    public bool IsCompleted(TutorialType tutorialType)
    {
        if (UISettingsManager.tutorial)
        {
            if (GetTutorial(current).requiredDay > 0)
                return true;

            foreach (var t in tutorials)
            {
                if (t.tutorialType == tutorialType)
                    return t.completed;
            }
        }
        else
        {
            return true;
        }

        return false;
    }
    public bool IsActive(TutorialType tutorialType)
    {
        if (IsCompleted())
            return false;

        return current == tutorialType;
    }
    /// <summary>
    /// With tutorials on, a non-current type is ignored unless the current step's day is still
    /// ahead. Only the first incomplete matching step completes.
    /// </summary>
    public void Complete(TutorialType tutorialType)
    {
        if (UISettingsManager.tutorial && (current != tutorialType && GetTutorial(current).requiredDay <= EnviroSkyMgr.instance.GetCurrentDay()))
            return;

        foreach (var t in tutorials)
        {
            if (!t.completed && t.tutorialType == tutorialType)
            {
                t.OnComplete();
                break;
            }
        }
    }
}
