using UnityEngine;

/// <summary>
/// Toggles two object sets on day/night events; handlers are hooked once in Start and unhooked in
/// OnDestroy.
/// </summary>
public class DayNightDisableObjects : MonoBehaviour
{
    public GameObject[] disableObjectsWhenNight;
    public GameObject[] disableObjectsWhenDay;

    void Start()
    {
        EnviroSkyMgr.instance.OnNightTime += Instance_OnNightTime;
        EnviroSkyMgr.instance.OnDayTime += Instance_OnDayTime;

        SaveManager.OnLoad += OnLoad;
    }

    void OnDestroy()
    {
        // The sky manager may already be gone during scene teardown.
        if (EnviroSkyMgr.instance != null)
        {
            EnviroSkyMgr.instance.OnNightTime -= Instance_OnNightTime;
            EnviroSkyMgr.instance.OnDayTime -= Instance_OnDayTime;
        }

        SaveManager.OnLoad -= OnLoad;
    }

    void OnLoad()
    {
        // Load only reapplies night, assuming objects already start in their day state.
        if (EnviroSkyMgr.instance.IsNight())
            Instance_OnNightTime();
    }

    void Instance_OnDayTime()
    {
        Poker[] pokers = FindObjectsOfType<Poker>();
        bool pokerNearby = false;

        // Daytime is postponed while any poker table is within 15 units of the camera, retrying
        // every 10 s until the player leaves.
        foreach (Poker t in pokers)
        {
            if (Vector3.Distance(t.transform.position, Camera.main.transform.position) < 15)
            {
                pokerNearby = true;
            }
        }

        if (pokerNearby)
        {
            Invoke("Instance_OnDayTime", 10);
            return;
        }

        foreach (GameObject t in disableObjectsWhenNight)
            t.SetActive(true);

        foreach (GameObject t in disableObjectsWhenDay)
            t.SetActive(false);
    }

    void Instance_OnNightTime()
    {
        // A postponed day retry no longer applies once night has begun.
        CancelInvoke("Instance_OnDayTime");

        foreach (GameObject t in disableObjectsWhenNight)
            t.SetActive(false);

        foreach (GameObject t in disableObjectsWhenDay)
            t.SetActive(true);
    }
}
