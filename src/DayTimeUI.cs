using UnityEngine;
using TMPro;
using Group3d.Notifications;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class DayTimeUI : MonoBehaviour
{
    public TextMeshProUGUI dayText, timeText;

    private float lastMinuteUpdate;
    void Start()
    {
        // The day hook is attached only after a load, since EnviroSkyMgr is expected to be ready
        // by then.
        SaveManager.OnLoad += OnLoad;
        LocalizationSettings.Instance.OnSelectedLocaleChanged += Instance_OnSelectedLocaleChanged;
    }

    private void Instance_OnSelectedLocaleChanged(Locale locale)
    {
        // Reformats the day text with the new locale's template.
        OnDayPassed();
    }

    void OnDestroy()
    {
        SaveManager.OnLoad -= OnLoad;
        LocalizationSettings.Instance.OnSelectedLocaleChanged -= Instance_OnSelectedLocaleChanged;
        // The sky manager may already be gone during scene teardown.
        if (EnviroSkyMgr.instance != null)
        {
            EnviroSkyMgr.instance.OnDayPassed -= OnDayPassed;
        }
    }

    void OnLoad()
    {
        EnviroSkyMgr.instance.OnDayPassed += OnDayPassed;

        OnDayPassed();
        OnMinutePassed();
    }

    // Update is called once per frame
    void Update()
    {
        // The clock text is refreshed at most once per second of game time.
        if(Time.time > lastMinuteUpdate + 1) // EnviroSkyMgr.instance.seconds changes rapidly too, creates unnecessary load
        {
            lastMinuteUpdate = Time.time;
            OnMinutePassed();
        }
    }

    void OnDayPassed() {
        try
        {
            dayText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "DAY"), EnviroSkyMgr.instance.GetCurrentDay());
        } catch (System.Exception) {
            // Called very early in the game, best not interrupt
        }
    }

    void OnMinutePassed() {
        timeText.text = EnviroSkyMgr.instance.GetTimeString();
    }
}
