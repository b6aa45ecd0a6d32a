// Stand-in for the Enviro sky package's manager (EnviroSkyMgr): the day clock. The hours advance
// with game time so that a full day lasts Time.cycleLengthInMinutes; the day counter goes up at
// midnight (OnDayPassed), and OnNightTime and OnDayTime fire when night begins and ends. Night is
// from 19:00 to 6:00. Nothing is drawn.
using System;
using UnityEngine;

public class EnviroSkyMgr : MonoBehaviour
{
    public static EnviroSkyMgr instance;

    // Day 1 is the first day of year 1 in GetDateAsDateTime.
    static readonly DateTime firstDay = new DateTime(1, 1, 1);

    const float NightStart = 19f;
    const float NightEnd = 6f;

    /// <summary>
    /// The clock's settings and time. (Inside this class UnityEngine.Time is named in full.)
    /// </summary>
    public EnviroTime Time = new EnviroTime();

    public event Action OnDayPassed;
    public event Action OnDayTime;
    public event Action OnNightTime;

    // The last day or night state the events told of.
    bool night;

    private void Awake()
    {
        instance = this;
        night = IsNight();
    }

    private void Update()
    {
        if (Time.cycleLengthInMinutes > 0)
        {
            Time.timeOfDay += UnityEngine.Time.deltaTime * 24.0 / (Time.cycleLengthInMinutes * 60.0);
        }
        while (Time.timeOfDay >= 24)
        {
            Time.timeOfDay -= 24;
            Time.days++;
            OnDayPassed?.Invoke();
        }

        if (night != IsNight())
        {
            night = !night;
            if (night)
            {
                OnNightTime?.Invoke();
            }
            else
            {
                OnDayTime?.Invoke();
            }
        }
    }

    public bool IsNight()
    {
        return Time.timeOfDay >= NightStart || Time.timeOfDay < NightEnd;
    }

    public int GetCurrentDay()
    {
        return Time.days;
    }

    /// <summary>
    /// The hour of the day with its fraction: 13.5 is half past one in the afternoon.
    /// </summary>
    public float GetTimeOfDay()
    {
        return (float)Time.timeOfDay;
    }

    /// <summary>
    /// Moves the clock to the hour on the same day; a change between day and night is told on the
    /// next frame.
    /// </summary>
    public void SetTimeOfDay(float hours)
    {
        Time.timeOfDay = Mathf.Repeat(hours, 24f);
    }

    /// <summary>
    /// "HH:mm", for example "09:05".
    /// </summary>
    public string GetTimeString()
    {
        int minutes = (int)(Time.timeOfDay * 60);
        return (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00");
    }

    public DateTime GetDateAsDateTime()
    {
        return firstDay.AddDays(Time.days - 1).AddTicks((long)Math.Round(Time.timeOfDay * TimeSpan.TicksPerHour));
    }

    /// <summary>
    /// Restores a date from GetDateAsDateTime: the day and the time. No event fires; the game
    /// applies the night state itself after loading.
    /// </summary>
    public void SetTime(DateTime date)
    {
        Time.days = (date.Date - firstDay).Days + 1;
        Time.timeOfDay = date.TimeOfDay.Ticks / (double)TimeSpan.TicksPerHour;
        night = IsNight();
    }
}

[Serializable]
public class EnviroTime
{
    /// <summary>
    /// How many minutes of game time a full day lasts.
    /// </summary>
    public float cycleLengthInMinutes = 60f;

    // The day counter, from 1, and the hour of the day with its fraction.
    [SerializeField] internal int days = 1;
    [SerializeField] internal double timeOfDay = 8;

    /// <summary>
    /// The hour of the day, 0 to 23.
    /// </summary>
    public int Hours => (int)timeOfDay;
}
