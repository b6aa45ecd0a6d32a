/*
 * Accumulates electricity and water usage once per in-game day from counts of powered and plumbed
 * objects. Every fourth day it turns the totals into bills. Bills live in a static list that is
 * saved and loaded along with the usage totals and the last billing day. HasElectricBill and
 * HasWaterBill let other components refuse to work while a bill is unpaid, and they also post a
 * "Bill Exists" notice at most once per minute.
 */
using Group3d.Notifications;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class BillsManager : MonoBehaviour
{
    [Serializable]
    public class Bill
    {
        public BillType billType;

        public float payout;

        public DateTime date;
    }

    [Serializable]
    public enum BillType
    {
        Electric,
        Water,
        Penalty
    }

    public static BillsManager instance;

    public static List<Bill> bills = new List<Bill>();

    public float electricPrice = 0.12f;

    public float waterPrice = 0.05f;

    private int lastBillDay;

    public float electricUsage;

    public float waterUsage;

    /// <summary>
    /// Shared by both bill checks, so the notice is throttled across electric and water together.
    /// </summary>
    private float lastNotifyTime;

    public bool HasElectricBill()
    {
        foreach (Bill bill in bills)
        {
            if (bill.billType == BillType.Electric)
            {
                if (Time.time > lastNotifyTime + 60f)
                {
                    lastNotifyTime = Time.time;
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Bill Exists"));
                }
                return true;
            }
        }
        return false;
    }

    public bool HasWaterBill()
    {
        foreach (Bill bill in bills)
        {
            if (bill.billType == BillType.Water)
            {
                if (Time.time > lastNotifyTime + 60f)
                {
                    lastNotifyTime = Time.time;
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Bill Exists"));
                }
                return true;
            }
        }
        return false;
    }

    private void Awake()
    {
        instance = this;
        // Subscribing in Awake means save and load events reach this manager even before its Start
        // runs.
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }

    private void Start()
    {
        EnviroSkyMgr.instance.OnDayPassed += CheckBillDate;
    }

    private void CheckBillDate()
    {
        try
        {
            // Per-day units, e.g. 2 coolers, 10 lamps and 1 solar panel add 11 plus 14 minus 8,
            // which is 17. Solar panels can push the total below zero, and that deficit carries
            // into the next days.
            electricUsage += StationManager.GetNearest(Camera.main.transform.position).GetCoolerCount() * 5.5f;
            electricUsage += HandDryer.handDryers.Count * 2f;
            electricUsage += Lamp.lamps.Count * 1.4f;
            electricUsage += SecurityCamera.Cameras.Count * 1.85f;
            electricUsage += ArcadeMachine.arcadeMachines.Count * 3.1f;
            electricUsage += AirConditioner.airConditioners.Count * 2.75f;
            electricUsage += Television.televisions.Count * 1.75f;
            electricUsage += StationManager.GetNearest(Camera.main.transform.position).cashRegisters.Count * 2.5f;
            electricUsage -= SolarPanel.solarPanels.Count * 8f;
            waterUsage += StationManager.GetNearest(Camera.main.transform.position).toilets.Count * 3.5f;
            waterUsage += StationManager.GetNearest(Camera.main.transform.position).sinks.Count * 6f;
        }
        catch
        {
        }
        // A bill is raised when at least 4 days have passed since the last one. With lastBillDay
        // at 0, the first comes on day 4. Four days at 17 units give 68 times 0.12, or 8.16.
        if (EnviroSkyMgr.instance.GetCurrentDay() >= lastBillDay + 4)
        {
            lastBillDay = EnviroSkyMgr.instance.GetCurrentDay();
            // A total of 1 or less produces no bill and keeps accumulating, negative totals
            // included.
            if (electricUsage > 1f)
            {
                OnBill(BillType.Electric, electricUsage * electricPrice);
                electricUsage = 0f;
            }
            if (waterUsage > 1f)
            {
                OnBill(BillType.Water, waterUsage * waterPrice);
                waterUsage = 0f;
            }
        }
    }

    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    private void OnSave()
    {
        ES3.Save("Bills", bills);
        ES3.Save("BillDay", lastBillDay);
        ES3.Save("ElectricUsage", electricUsage);
        ES3.Save("WaterUsage", waterUsage);
    }

    private void OnLoad()
    {
        // Defaults replace the in-memory values when a key is missing, so a save without bills
        // clears the list.
        bills = ES3.Load("Bills", new List<Bill>());
        lastBillDay = ES3.Load("BillDay", 0);
        electricUsage = ES3.Load("ElectricUsage", 0f);
        waterUsage = ES3.Load("WaterUsage", 0f);
    }

    public void OnBill(BillType type, float payout)
    {
        Bill bill = new Bill();
        bill.billType = type;
        bill.payout = payout;
        bill.date = EnviroSkyMgr.instance.GetDateAsDateTime();
        bills.Add(bill);
        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "New bill arrived"));
        SoundManager.instance.PlaySound(SoundManager.SoundType.Bill, 1f);
    }
}
