/*
 * Lets the player sleep through to 9 o'clock. Interact starts the Sleeping coroutine. It fades out
 * and speeds the sky clock until the hour reads 9, then restores the normal cycle length for the
 * difficulty. It waits until at least 4 seconds have passed, resets customers, traffic, workers
 * and the cart, sounds the alarm, and five real seconds later grants an achievement, saves and
 * fades back in. A 120 second cooldown (5 in debug builds) gates sleeping, and Show reports when
 * it is not yet allowed.
 */
using SUPERCharacter;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Bed : MonoBehaviour, IInteractable
{
    private bool sleeping;

    private float lastInteractTime;

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        if (enabled)
        {
            return !sleeping;
        }
        return false;
    }

    public void Interact()
    {
        // lastInteractTime starts at 0, so outside debug builds the first sleep is only possible
        // after 120 seconds of play.
        if (Time.time > lastInteractTime + (Debug.isDebugBuild ? 5 : 120))
        {
            lastInteractTime = Time.time;
            sleeping = true;
            StartCoroutine(Sleeping());
            // Fallback in case the sequence is still not finished after 15 seconds: the fade is
            // forced off so the screen does not stay black.
            Invoke("CheckBlackScreen", 15f);
            TutorialManager.instance.Complete(TutorialType.Sleep);
        }
    }

    private void CheckBlackScreen()
    {
        if (FadeController.Instance && !FadeController.Instance.IsFinish)
        {
            FadeController.Instance.ForceDisable();
        }
    }

    private IEnumerator Sleeping()
    {
        if (FadeController.Instance)
        {
            FadeController.Instance.FadeOut(1f);
        }
        // Errors in each step are swallowed so the coroutine still reaches its end, where sleeping
        // is reset.
        try
        {
            if (SoundManager.instance)
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.Sleeping, 0.5f);
            }
        }
        catch
        {
        }
        yield return new WaitForSecondsRealtime(1f);
        try
        {
            if (OrderManager.instance)
            {
                OrderManager.instance.lastSleepDay = 0;
            }
            if (UIManager.instance)
            {
                UIManager.instance.canEyeBlink = true;
            }
        }
        catch
        {
        }
        float passedTime = 0f;
        if (EnviroSkyMgr.instance)
        {
            EnviroSkyMgr.instance.Time.cycleLengthInMinutes = 0.3f;
            // If the clock already reads hour 9, this loop is skipped and no time is
            // fast-forwarded.
            while (EnviroSkyMgr.instance.Time.Hours != 9)
            {
                passedTime += Time.deltaTime;
                try
                {
                    if (UIManager.instance && UIManager.instance.menuObject.activeSelf)
                    {
                        UIManager.instance.menuObject.SetActive(false);
                    }
                    // Reapplied every frame so nothing else can restore the normal speed
                    // mid-sleep. The menu is also kept closed.
                    if (EnviroSkyMgr.instance.Time.cycleLengthInMinutes != 0.3f)
                    {
                        EnviroSkyMgr.instance.Time.cycleLengthInMinutes = 0.3f;
                    }
                }
                catch
                {
                }
                yield return new WaitForEndOfFrame();
            }
            EnviroSkyMgr.instance.Time.cycleLengthInMinutes = DifficultyManager.instance.GetCycleLengthMultiplier();
        }
        // Pads the black screen to at least 4 seconds after a quick fast-forward, or whenever
        // there is no sky manager.
        while (passedTime < 4f)
        {
            passedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        try
        {
            EmergencyPanel.ResetCustomers();
            EmergencyPanel.ResetTraffic();
            EmergencyPanel.ResetWorkers();
            EmergencyPanel.ResetCart();
            if (SoundManager.instance)
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.Alarm, 0.5f);
            }
        }
        catch
        {
        }
        yield return new WaitForSecondsRealtime(5f);
        try
        {
            if (AchievementManager.instance)
            {
                AchievementManager.instance.SetAchievement("ZZZZ");
            }
            if (SaveManager.instance)
            {
                SaveManager.instance.Save();
            }
        }
        catch
        {
        }
        if (FadeController.Instance)
        {
            FadeController.Instance.FadeIn(2f);
        }
        sleeping = false;
    }

    public void Show()
    {
        if (Time.time > lastInteractTime + (Debug.isDebugBuild ? 5 : 120))
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Sleep"), InteractKey());
        }
        else
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You cant sleep right now");
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
