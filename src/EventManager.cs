/*
 * Runs one timed world event at a time, checked once per in-game day. After a random gap of days
 * it either starts a random EventType or lets the Twitch listener start one, and it ends the
 * active event once its end day arrives. Other code asks IsEventActive for a type and scales
 * values with GetMultipliedValue, which reads floatData as a percentage. The event, the day the
 * last one started or ended, and the gap are saved and loaded through ES3.
 */
using System;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class EventManager : MonoBehaviour
{
    public static EventManager instance;

    int lastEventDay;

    [Serializable]
    public class Event
    {
        public EventType eventType;
        public int eventEndDay;
        public float floatData;
    }

    [Serializable]
    public enum EventType
    {
        GasolinePriceDiscount,
        GroceryPriceDiscount,
        CustomerRain,
        AngryCustomers,
        HappyCustomers,
        GasolinePriceIncrease,
        GroceryPriceIncrease,
        MoreThief,
        MorePolice,
        ExtremeTemperature,
        ExtremeColdness,
    }

    int eventDelay = 2;



    public Event currentEvent;

    public bool IsEventActive()
    {
        // An Event with eventEndDay 0, such as the default loaded when nothing is saved, counts as
        // no event.
        return currentEvent != null && currentEvent.eventEndDay > 0;
    }
    public bool IsEventActive(EventType eventType)
    {
        return IsEventActive() && currentEvent.eventType == eventType;
    }

    /// <summary>
    /// floatData is a percentage of value: value 50 with floatData 10 gives 45, or 55 with add.
    /// This needs an event in currentEvent, so check IsEventActive first.
    /// </summary>
    public float GetMultipliedValue(float value, bool add = false)
    {
        var mul = (value * currentEvent.floatData) / 100.0f;
        if (add) return value + mul;
        else return value - mul;
    }
    private int RemainingDay()
    {
        return currentEvent.eventEndDay - EnviroSkyMgr.instance.GetCurrentDay();
    }
    private void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        EnviroSkyMgr.instance.OnDayPassed += OnDayPassed;
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }
    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }
    private void OnSave()
    {
        ES3.Save("CurrentEvent", currentEvent);
        ES3.Save("lastEventDay", lastEventDay);
        ES3.Save("eventDelay", eventDelay);
    }

    private void OnLoad()
    {
        currentEvent = ES3.Load<Event>("CurrentEvent", new Event());
        lastEventDay = ES3.Load("lastEventDay", 0);
        eventDelay = ES3.Load<int>("eventDelay", eventDelay);
        UpdateEventText();
    }

    void OnDayPassed()
    {
        // No events start or end until the tutorial is completed and events are enabled in the
        // settings.
        if (!TutorialManager.instance.IsCompleted() || !SlimUI.ModernMenu.UISettingsManager.events)
            return;

        if (!IsEventActive())
        {
            if (EnviroSkyMgr.instance.GetCurrentDay() >= lastEventDay + eventDelay)
            {
                // While the IRC connection is up and Twitch is on, the next event is handed to the
                // listener instead of being picked at random.
                if (!ExampleIRCListener.instance.IRC.connected || !SlimUI.ModernMenu.UISettingsManager.twitchActive)
                {
                    // Get event count 
                    Array values = Enum.GetNames(typeof(EventType));
                    // Generate a random index
                    EventType randomType = (EventType)UnityEngine.Random.Range(0, values.Length);
                    OnEvent(randomType);
                }
                else
                {
                    ExampleIRCListener.instance.OnTwitchEventStarted();
                }
            }
        }
        // if active check end day
        else
        {
            // An event started on day 10 with a 2-day span ends on the day-12 tick, which also
            // becomes lastEventDay. With a delay of 4, the next event starts on day 16.
            if (EnviroSkyMgr.instance.GetCurrentDay() >= currentEvent.eventEndDay)
            {
                OnEventEnded();
            }
        }
        UpdateEventText();
    }

    // This function is for external call
    public void OnEvent(EventType eventType)
    {
        Event newEvent = new Event();
        newEvent.eventType = eventType;

        if (eventType == EventType.GasolinePriceDiscount)
        {
            newEvent.eventEndDay = EnviroSkyMgr.instance.GetCurrentDay() + 2;
            // floatData comes from integer ranges with exclusive upper bounds, here 3 to 19
            // percent. Types without their own branch keep floatData 0 and last 2 days.
            newEvent.floatData = UnityEngine.Random.Range(3, 20);
        }
        else if (eventType == EventType.GasolinePriceIncrease)
        {
            newEvent.eventEndDay = EnviroSkyMgr.instance.GetCurrentDay() + 2;
            newEvent.floatData = UnityEngine.Random.Range(3, 10);
        }
        else if (eventType == EventType.GroceryPriceDiscount)
        {
            newEvent.eventEndDay = EnviroSkyMgr.instance.GetCurrentDay() + 3;
            newEvent.floatData = UnityEngine.Random.Range(3, 20);
        }
        else if (eventType == EventType.GroceryPriceIncrease)
        {
            newEvent.eventEndDay = EnviroSkyMgr.instance.GetCurrentDay() + 2;
            newEvent.floatData = UnityEngine.Random.Range(3, 10);
        }
        else if (eventType == EventType.CustomerRain)
        {
            newEvent.eventEndDay = EnviroSkyMgr.instance.GetCurrentDay() + 2;
            newEvent.floatData = UnityEngine.Random.Range(5, 40);
        }
        else
        {
            newEvent.eventEndDay = EnviroSkyMgr.instance.GetCurrentDay() + 2;

        }

        // Next Event delay
        eventDelay = UnityEngine.Random.Range(3, 6);
        lastEventDay = EnviroSkyMgr.instance.GetCurrentDay();

        currentEvent = newEvent;

        SoundManager.instance.PlaySound(SoundManager.SoundType.NewEvent);
        UpdateEventText();
    }
    public void UpdateEventText()
    {
        if (!IsEventActive()) return;
        // Looks up the UI key EventType_ plus the enum name, then fills {0} with the rounded
        // percentage and {1} with the days left.
        UIManager.instance.currentEventName.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "EventType_" + currentEvent.eventType.ToString()), currentEvent.floatData.ToString("F0"), RemainingDay().ToString("F0"));
    }
    public void OnEventEnded()
    {
        currentEvent = null;
        lastEventDay = EnviroSkyMgr.instance.GetCurrentDay();
    }
}
