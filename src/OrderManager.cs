/*
 * Decides whether supplies need reordering, looks up orderable items by name or at random, and
 * runs a daily charge for the zanamaExtra option. Each IsStationNeed check finds the first empty
 * spot and reports a need unless a matching box lies within 100 units of it. OnDayPassed, hooked
 * up in Start, charges the option every three days and turns it off when money is short. The
 * option's state and pay day pass through OnSave and OnLoad.
 */
using UnityEngine;
using System.Linq;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;

public class OrderManager : MonoBehaviour
{
    public static OrderManager instance;

    public Order[] orderables;

    public bool zanamaExtra;
    /// <summary>
    /// Day on which the zanamaExtra fee was last charged or the option was turned on.
    /// </summary>
    int lastZonamaPayDay;

    public int lastSleepDay;

    public bool IsStationNeedGrocery(StationManager station)
    {
        // Only the first empty shelf decides the result, because the method returns on that shelf
        // and never checks later ones. Null shelves are skipped.
        for (int i = 0; i < station.shelves.Count; i++)
        {
            if (station.shelves[i] && station.shelves[i].groceryObjects.Count <= 0)
            {
                for (int j = 0; j < Box.boxes.Count; j++)
                {
                    // A box counts only if it is a Market order, names known grocery data, and
                    // sits within 100 units of the empty shelf. One such box is enough to return
                    // false.
                    if (Box.boxes[j] && Box.boxes[j].order.category == "Market")
                    {
                        if (GroceryManager.instance.GetGroceryData(Box.boxes[j].order.name) != null)
                        {
                            if (Vector3.Distance(Box.boxes[j].transform.position, station.shelves[i].transform.position) < 100)
                            {
                                return false;
                            }
                        }
                    }
                }
                // No box lies near the empty shelf, so a reorder is needed.
                return true;
            }
        }
        return false;
    }

    public bool IsStationNeedToiletPaper(StationManager station)
    {
        // Same rule as the grocery check, run over every registered toilet paper dispenser and
        // matching boxes by the exact order name "Toilet Paper".
        for (int i = 0; i < ToiletPaperDispenser.toiletPaperDispensers.Count; i++)
        {
            if (ToiletPaperDispenser.toiletPaperDispensers[i] && ToiletPaperDispenser.toiletPaperDispensers[i].remaining <= 0)
            {
                for (int j = 0; j < Box.boxes.Count; j++)
                {
                    if (Box.boxes[j] && Box.boxes[j].order.name == "Toilet Paper")
                    {
                        if (Vector3.Distance(Box.boxes[j].transform.position, ToiletPaperDispenser.toiletPaperDispensers[i].transform.position) < 100)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        return false;
    }

    public bool IsStationNeedPaperTowel(StationManager station)
    {
        // Same as the toilet paper check, using paper towel dispensers and "Paper Towel" boxes.
        for (int i = 0; i < PaperTowelDispenser.paperTowelDispensers.Count; i++)
        {
            if (PaperTowelDispenser.paperTowelDispensers[i] && PaperTowelDispenser.paperTowelDispensers[i].remaining <= 0)
            {
                for (int j = 0; j < Box.boxes.Count; j++)
                {
                    if (Box.boxes[j] && Box.boxes[j].order.name == "Paper Towel")
                    {
                        if (Vector3.Distance(Box.boxes[j].transform.position, PaperTowelDispenser.paperTowelDispensers[i].transform.position) < 100)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        return false;
    }

    public bool IsStationNeedSoap(StationManager station)
    {
        // Same as the toilet paper check, using soap dispensers and "Soap" boxes.
        for (int i = 0; i < SoapDispenser.soapDispensers.Count; i++)
        {
            if (SoapDispenser.soapDispensers[i] && SoapDispenser.soapDispensers[i].remaining <= 0)
            {
                for (int j = 0; j < Box.boxes.Count; j++)
                {
                    if (Box.boxes[j] && Box.boxes[j].order.name == "Soap")
                    {
                        if (Vector3.Distance(Box.boxes[j].transform.position, SoapDispenser.soapDispensers[i].transform.position) < 100)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        return false;
    }

    public bool IsStationNeedAirFreshener(StationManager station)
    {
        // Same as the toilet paper check, using air freshener dispensers and "Fragrance Spray"
        // boxes.
        for (int i = 0; i < AirFreshenerDispenser.airFreshenerDispensers.Count; i++)
        {
            if (AirFreshenerDispenser.airFreshenerDispensers[i] && AirFreshenerDispenser.airFreshenerDispensers[i].remaining <= 0)
            {
                for (int j = 0; j < Box.boxes.Count; j++)
                {
                    if (Box.boxes[j] && Box.boxes[j].order.name == "Fragrance Spray")
                    {
                        if (Vector3.Distance(Box.boxes[j].transform.position, AirFreshenerDispenser.airFreshenerDispensers[i].transform.position) < 100)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        return false;
    }

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;

        EnviroSkyMgr.instance.OnDayPassed += OnDayPassed;
    }

    private void OnDayPassed()
    {
        if (zanamaExtra)
        {
            // Charges once the current day is three past the last pay day. If the option was
            // activated on day 10, the fee is taken on day 13, then day 16, and so on.
            if (EnviroSkyMgr.instance.GetCurrentDay() >= lastZonamaPayDay + 3)
            {
                lastZonamaPayDay = EnviroSkyMgr.instance.GetCurrentDay();

                // The fee is taken from targetCount only if it covers the full 249.99. Otherwise
                // the option is turned off and the player is notified, and there is no partial
                // charge.
                if (MoneyUI.instance.targetCount >= 249.99f)
                {
                    MoneyUI.instance.targetCount -= 249.99f;
                }
                else
                {
                    zanamaExtra = false;

                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not enough money for zonama extra"), NotificationType.Normal);
                }
            }
        }

        lastSleepDay++;
        // Starting from 0, the first day change makes 1 and the second makes 2, which resets the
        // counter and sets the achievement. Any other code that writes this public field shifts
        // that count.
        if (lastSleepDay > 1)
        {
            lastSleepDay = 0;

            AchievementManager.instance.SetAchievement("24/7");
        }
    }

    private void OnSave()
    {
        ES3.Save("ZonamaExtra", zanamaExtra);
        ES3.Save("ZonamaExtraPayDay", lastZonamaPayDay);
    }

    private void OnLoad()
    {
        // Missing keys load as off and day 0.
        zanamaExtra = ES3.Load("ZonamaExtra", false);
        lastZonamaPayDay = ES3.Load("ZonamaExtraPayDay", 0);
    }

    public Order GetOrder(string orderName)
    {
        // Returns the first orderable whose name matches exactly, or null when none does.
        foreach(var order in orderables)
        {
            if (order.name == orderName)
            {
                return order;
            }
        }
        return null;
    }

    public Order GetRandomOrder()
    {
        // Random.Range with ints excludes the upper bound, so every index is possible. An empty
        // array makes this throw.
        return orderables[Random.Range(0, orderables.Length)];
    }

    public Order GetRandomGroceryOrder()
    {
        // Filters to Market orders first. If there are none, the index below is out of range.
        Order[] groceryOrders = orderables.Where(x => x.category == "Market").ToArray();

        return groceryOrders[Random.Range(0, groceryOrders.Length)];
    }

    public Order GetToiletPaperOrder()
    {
        for (int i = 0; i < orderables.Length; i++)
        {
            if (orderables[i].name == "Toilet Paper")
            {
                return orderables[i];
            }
        }
        return null;
    }

    public Order GetPaperTowelOrder()
    {
        for (int i = 0; i < orderables.Length; i++)
        {
            if (orderables[i].name == "Paper Towel")
            {
                return orderables[i];
            }
        }
        return null;
    }

    public Order GetSoapOrder()
    {
        for (int i = 0; i < orderables.Length; i++)
        {
            if (orderables[i].name == "Soap")
            {
                return orderables[i];
            }
        }
        return null;
    }

    public Order GetAirFreshenerOrder()
    {
        for (int i = 0; i < orderables.Length; i++)
        {
            if (orderables[i].name == "Fragrance Spray")
            {
                return orderables[i];
            }
        }
        return null;
    }

    public void OnZonamaExtraActivated()
    {
        // Starting the pay cycle today puts the first charge three days out.
        lastZonamaPayDay = EnviroSkyMgr.instance.GetCurrentDay();
    }
}
