/*
 * A trigger zone with a temperature that the player and station customers can stand in. Every 30
 * seconds Update recomputes heat from day or night, a random offset, active temperature events and
 * nearby air conditioners. Entering the zone sets the static current area for the player, with a
 * rate-limited cold or hot notice, or sets heatArea on a customer. Exiting clears both. Heat is
 * saved and loaded through ES3 only while the area is enabled. A loaded value holds only until the
 * next recompute.
 */
using System;
using System.Collections.Generic;
using Group3d.Notifications;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class HeatArea : MonoBehaviour
{
    public static List<HeatArea> heatAreas = new List<HeatArea>();

    public float heat = 20f;

    /// <summary>
    /// Points to the area the player last entered. It is cleared only when that same area is exited
    /// or destroyed.
    /// </summary>
    public static HeatArea current;

    /// <summary>
    /// Forms the save key "Heat_" + saveName. Areas that share a saveName overwrite each other's
    /// saved heat.
    /// </summary>
    public string saveName = "Default";

    private float lastNotifyTime;

    private float lastTemperatureUpdateTime;

    /// <summary>
    /// Same nearest search as elsewhere: only areas strictly closer than maxDistance count, and
    /// null is returned if none do.
    /// </summary>
    public static HeatArea GetNearest(Vector3 point, float maxDistance = 50f)
    {
        HeatArea result = null;
        float distance = maxDistance;
        foreach (HeatArea heatArea in heatAreas)
        {
            float newDistance = Vector3.Distance(point, heatArea.transform.position);
            if (newDistance < distance)
            {
                distance = newDistance;
                result = heatArea;
            }
        }
        return result;
    }

    private void Start()
    {
        // A kinematic rigidbody lets the zone's trigger callbacks fire without physics moving it.
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }
        else
        {
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }
    }

    private void OnEnable()
    {
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
        heatAreas.Add(this);
    }

    private void OnDisable()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
        heatAreas.Remove(this);
    }

    private void OnSave()
    {
        ES3.Save("Heat_" + saveName, heat);
    }

    private void OnLoad()
    {
        // When no value is saved, the current heat serves as the default and is kept.
        heat = ES3.Load("Heat_" + saveName, heat);
    }

    /// <summary>
    /// Heat of 10 or below counts as cold and 30 or above as hot. Values in between are neither.
    /// </summary>
    public bool IsCold()
    {
        return heat <= 10f;
    }

    public bool IsHot()
    {
        return heat >= 30f;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<SUPERCharacterAIO>())
        {
            current = this;
            if (IsCold())
            {
                // One 120-second cooldown per area is shared by the cold and hot messages.
                if (Time.time > lastNotifyTime + 120f)
                {
                    lastNotifyTime = Time.time;
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "This place is very cold"), NotificationType.Normal);
                }
            }
            else if (IsHot() && Time.time > lastNotifyTime + 120f)
            {
                lastNotifyTime = Time.time;
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "This place is very hot"), NotificationType.Normal);
            }
        }
        else if (other.GetComponentInParent<StationCustomer>())
        {
            other.GetComponentInParent<StationCustomer>().heatArea = this;
        }
    }

    private void Update()
    {
        // lastTemperatureUpdateTime starts at 0, so the first recompute happens once game time
        // passes 30 seconds.
        if (!(Time.time > lastTemperatureUpdateTime + 30f))
        {
            return;
        }
        lastTemperatureUpdateTime = Time.time;
        int airConditionerCount = AirConditioner.HasNearest(transform.position);
        if (BillsManager.instance.HasElectricBill())
        {
            // While HasElectricBill is true, air conditioners have no effect.
            airConditionerCount = 0;
        }
        float baseHeat = !EnviroSkyMgr.instance.IsNight() ? 20 : 10;
        // The integer Range excludes its upper bound, giving -5 to 5. Before events, day heat is
        // therefore 15 to 25 and night heat 5 to 15.
        baseHeat += UnityEngine.Random.Range(-5, 6);
        if (EventManager.instance.IsEventActive(EventManager.EventType.ExtremeTemperature))
        {
            baseHeat += 10f;
        }
        else if (EventManager.instance.IsEventActive(EventManager.EventType.ExtremeColdness))
        {
            baseHeat -= 10f;
        }
        // Each air conditioner adds or removes 5 only outside 15..28. For example, night base 10
        // with roll -2 gives 8, and one unit makes it 13. Day 20 + 5 + 10 (event) gives 35, and
        // two units make it 25.
        float newHeat = baseHeat;
        if (newHeat < 15f)
        {
            newHeat += 5 * airConditionerCount;
        }
        else if (newHeat > 28f)
        {
            newHeat -= 5 * airConditionerCount;
        }
        heat = newHeat;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<SUPERCharacterAIO>() && current == this)
        {
            current = null;
        }
        else if (other.GetComponentInParent<StationCustomer>() && other.GetComponentInParent<StationCustomer>().heatArea == this)
        {
            other.GetComponentInParent<StationCustomer>().heatArea = null;
        }
    }

    private void OnDestroy()
    {
        if (current == this)
        {
            current = null;
        }
    }
}
