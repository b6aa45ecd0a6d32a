/*
 * Runs one fuel station that the player can buy. Awake adds it to a static list, and Update spawns
 * cars, on-foot customers and police on timers scaled by dirt, night, events, reputation and
 * upgrades. Callers ask it for free service objects: pumps, registers, shelves, toilets, sinks,
 * and wash, repair and inflate points. A once-per-second CheckCleanables pass counts dirt and
 * trash among children gathered in Awake; the counts feed the HUD and slow spawning. Ownership,
 * fuel, cash, name and hired workers persist through SaveManager's save and load events, and
 * Update forces a load if none arrived within ten seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using Group3d.Notifications;
using SlimUI.ModernMenu;
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

public class StationManager : MonoBehaviour, IInteractable
{
    public string stationName = "Default";
    /// <summary>
    /// GetPump walks these in order of their pointReference z position, not list order, so list
    /// order does not decide which pump a car gets.
    /// </summary>
    public List<Pump> pumps = new List<Pump>();
    public Transform carSpawnPointReference;
    public Transform customerSpawnPointReference;
    public Transform orderSpawnPointReference;
    public Transform warehouseCustomerPositionReference;
    public Transform pumperWaitPositionReference;
    public Transform cleanerWaitPositionReference;
    public Transform washerWaitPositionReference;
    public Transform repairManWaitPositionReference;
    public Transform trashCarEnter;
    public Transform trashCarExit;
    public Transform fuelCarEnter;
    public Transform fuelCarExit;
    public Transform washExit;
    public Transform repairExit;
    public Transform autoWashExit;
    public Transform inflateExit;
    /// <summary>
    /// The getters for registers, shelves, toilets and sinks first prune entries whose objects were
    /// destroyed, so these lists may hold stale references between calls.
    /// </summary>
    public List<CashRegister> cashRegisters = new List<CashRegister>();
    public List<Shelf> shelves = new List<Shelf>();
    public List<Toilet> toilets = new List<Toilet>();
    public List<Sink> sinks = new List<Sink>();
    /// <summary>
    /// OnSave writes these workers out, and OnLoad rebuilds them by spawning prefabs looked up
    /// through hireableWorkers.
    /// </summary>
    public List<Worker> workers = new List<Worker>();
    /// <summary>
    /// These point arrays are scanned in array order by their getters, so an earlier entry is
    /// always preferred over a later free one.
    /// </summary>
    public ClearingPoint[] clearingPoints;
    public AutoClearingPoint[] autoClearingPoints;
    public RepairingPoint[] repairingPoints;
    public InflatePoint[] inflatePoints;
    public GameObject[] skidVisualObjects;
    /// <summary>
    /// Matched by the worker prefab's workerName when loading saves; the daily callback resets
    /// every entry's available flag.
    /// </summary>
    public HireableWorker[] hireableWorkers;
    /// <summary>
    /// GetRandomVehicle filters these by minimumReputationLevel, so entries above the current level
    /// are never spawned.
    /// </summary>
    public VehicleForSpawn[] stationCars;
    public VehicleForSpawn[] stationElectricCars;
    public GameObject trashCar;
    public GameObject fuelCar;
    /// <summary>
    /// Holds the cars SpawnStationCar created; destroyed or inactive entries are pruned on each
    /// spawn attempt.
    /// </summary>
    private List<GameObject> spawnedStationCars = new List<GameObject>();
    /// <summary>
    /// These four arrays are filled once in Awake from this object's children, including inactive
    /// ones; objects created later are not counted by CheckCleanables.
    /// </summary>
    private Cleanable[] cleanables;
    private Pickable[] pickableTrashes;
    private ConvertToTrash[] convertToTrash;
    private Sellable[] sellables;
    /// <summary>
    /// Shared by all stations: Awake adds each instance and OnDestroy removes it, and GetNearest
    /// searches only this list.
    /// </summary>
    public static List<StationManager> stationManagers = new List<StationManager>();
    public bool isOpen = true;
    /// <summary>
    /// Together with ownedByPlayer, this decides whether the hold-to-buy interaction is offered;
    /// buying or loading an owned save clears it.
    /// </summary>
    public bool purchaseable = true;
    public int buyPrice = 500;
    /// <summary>
    /// Base seconds between car spawns before Update applies dirt, night, event, reputation and
    /// upgrade factors and the 8-second floor.
    /// </summary>
    public float carSpawnRate = 10.0f;
    public float customerSpawnRate = 10.0f;
    private static float lastNotifyTime;
    public GameObject[] stationCustomerObjects;
    public GameObject stationPoliceObject;
    public bool ownedByPlayer = false;
    public GameObject onSaleObject;
    /// <summary>
    /// Time of the last car spawn attempt that got past the spawn-area check; Update also moves it
    /// forward while spawning is paused.
    /// </summary>
    private float lastUpdateTime;
    private float lastCustomerSpawnTime;
    private float lastPoliceSpawnTime;
    public UpgradeablePump gasTankUpgradeable;
    /// <summary>
    /// Clamped to the range 0 to maxFuel each frame that Update reaches its spawn logic; cars spawn
    /// only while it is above zero.
    /// </summary>
    public float fuel = 100.0f;
    public float fuelDecreaseRate = 0.1f;
    public float fuelPricePerGallon = 3.576f;
    public float fuelPricePerGallonForOrder = 2.0f;
    public float electricPrice = 0.4f;
    public float electricPriceForUs = 0.25f;
    public float moneyInCash = 0f;

    /// <summary>
    /// Linear scan in which maxDistance serves as the starting minimum, so a station at or beyond
    /// it is never returned and null means none is near. With the strict comparison, the first
    /// station in the list wins a tie.
    /// </summary>
    public static StationManager GetNearest(Vector3 p, float maxDistance = 200)
    {
        StationManager nearest = null;
        float minimumDist = maxDistance;
        foreach (StationManager station in stationManagers)
        {
            float dist = Vector3.Distance(p, station.transform.position);
            if (dist < minimumDist)
            {
                minimumDist = dist;
                nearest = station;
            }
        }

        return nearest;
    }

    /// <summary>
    /// Maps reputation level to a worker cap, for example level 3 gives 6 and level 6 gives 15. Any
    /// level outside 0 to 6, including higher ones, falls through to 1.
    /// </summary>
    public int MaxWorkerCount()
    {
        if (ReputationManager.instance.level == 0)
        {
            return 1;
        }
        else if (ReputationManager.instance.level == 1)
        {
            return 2;
        }
        else if (ReputationManager.instance.level == 2)
        {
            return 4;
        }
        else if (ReputationManager.instance.level == 3)
        {
            return 6;
        }
        else if (ReputationManager.instance.level == 4)
        {
            return 8;
        }
        else if (ReputationManager.instance.level == 5)
        {
            return 10;
        }
        else if (ReputationManager.instance.level == 6)
        {
            return 15;
        }

        return 1;
    }

    /// <summary>
    /// Counts pumps that have a gasPump reference, whether or not that pump is disabled or placed.
    /// </summary>
    public int GetActivePumpCount()
    {
        int count = 0;
        foreach (Pump pump in pumps)
        {
            if (pump.gasPump)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Compares distances on the ground plane by zeroing y, so height differences are ignored. A
    /// worker at (3, 10, 0) against p at the origin measures 3, which is under the default 4, so it
    /// qualifies. Only workers strictly inside the tolerance can be returned; otherwise the result
    /// is null.
    /// </summary>
    public Worker NearestWorker(Vector3 p, float tolerance = 4f)
    {
        float minimumDist = tolerance;
        Worker nearest = null;
        for (int i = 0; i < workers.Count; i++)
        {
            Vector3 position1 = p;
            position1.y = 0f;
            Vector3 position2 = workers[i].transform.position;
            position2.y = 0f;
            float dist2 = Vector3.Distance(position1, position2);
            if (dist2 < minimumDist)
            {
                minimumDist = dist2;
                nearest = workers[i];
            }
        }

        return nearest;
    }

    /// <summary>
    /// Returns the array gathered in Awake, so it is null before Awake runs.
    /// </summary>
    public Cleanable[] GetCleanables()
    {
        return cleanables;
    }

    /// <summary>
    /// Returns null when no register exists or none qualifies. SpawnCustomer and SpawnPolice pass
    /// null only to test whether any register is available.
    /// </summary>
    public CashRegister GetCashRegister(StationCustomer stationCustomer)
    {
        cashRegisters.RemoveAll(x => x == null);
        if (cashRegisters.Count == 0)
        {
            return null;
        }

        // A register that is not under a BuildingPart always counts as placed; one under a
        // BuildingPart counts only in the PLACED state. The other getters use the same test.
        CashRegister[] availables = cashRegisters
            .Where(x => !x.IsFull(stationCustomer) && (!x.GetComponentInParent<BuildingPart>() || x.GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED))
            .ToArray();
        if (availables.Length == 0)
        {
            return null;
        }

        // OrderBy on a bool puts false first, so Reverse brings staffed registers to the front.
        // For example, [A unstaffed, B staffed] becomes [A, B] after OrderBy and [B, A] after
        // Reverse, so B is returned.
        availables = availables.OrderBy(x => x.AssignedWorker != null).Reverse().ToArray();
        return availables[0];
    }

    public Toilet GetToilet()
    {
        // Picks uniformly at random among free, placed toilets, or returns null when there are
        // none.
        toilets.RemoveAll(x => x == null);
        if (toilets.Count == 0)
        {
            return null;
        }

        Toilet[] availables = toilets
            .Where(x =>
                x.customer == null && (!x.GetComponentInParent<BuildingPart>() || x.GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED))
            .ToArray();
        if (availables.Length == 0)
        {
            return null;
        }

        return availables[Random.Range(0, availables.Length)];
    }

    /// <summary>
    /// Returns the free, placed sink nearest to position, measured in full 3D distance, or null.
    /// </summary>
    public Sink GetSink(Vector3 position)
    {
        sinks.RemoveAll(x => x == null);
        if (sinks.Count == 0)
        {
            return null;
        }

        Sink[] availables = sinks.Where(x => x.customer == null && (!x.GetComponentInParent<BuildingPart>() || x.GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED))
            .ToArray();
        if (availables.Length == 0)
        {
            return null;
        }

        availables = availables.OrderBy(x => Vector3.Distance(x.transform.position, position)).ToArray();
        return availables[0];
    }

    /// <summary>
    /// Picks a random placed shelf and prefers shelves that still hold groceries. If every placed
    /// shelf is empty, an empty shelf is still returned, so callers must check groceryObjects
    /// themselves.
    /// </summary>
    public Shelf GetShelf()
    {
        shelves.RemoveAll(x => x == null);
        if (shelves.Count == 0)
        {
            return null;
        }

        Shelf[] availables = shelves.Where(x => !x.GetComponentInParent<BuildingPart>() || x.GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED).ToArray();
        if (availables.Length == 0)
        {
            return null;
        }

        Shelf[] containingGroceries = availables.Where(x => x.groceryObjects.Count > 0).ToArray();

        // This draw over all placed shelves is kept only when no shelf has groceries; otherwise it
        // is replaced by a draw from containingGroceries.
        int randomIndex = Random.Range(0, availables.Length);
        Shelf chosenOne = availables[randomIndex];

        if (containingGroceries.Length > 0)
        {
            randomIndex = Random.Range(0, containingGroceries.Length);
            chosenOne = containingGroceries[randomIndex];
        }

        return chosenOne;
    }

    /// <summary>
    /// Counts over the whole list without pruning or a placement filter.
    /// </summary>
    public int GetCoolerCount()
    {
        return shelves.Where(x => x.isCooler).Count();
    }

    /// <summary>
    /// Removes up to count items from the shelf and returns them, one pick per loop pass. When the
    /// shelf runs out, later passes add nothing, so asking for 3 from a shelf holding 2 returns 2
    /// and leaves it empty. A null shelf yields an empty list.
    /// </summary>
    public List<string> GetGrocery(int count, Shelf shelf)
    {
        List<string> groceries = new List<string>();
        if (shelf)
        {
            for (int i = 0; i < count; i++)
            {
                // Each pass takes the first item of the copy returned by Shuffle and then removes
                // that value from the real shelf. UpdateVisuals runs after every removal, not once
                // at the end.
                List<string> shuffledGroceries = shelf.groceryObjects.ToList().Shuffle().ToList();
                if (shuffledGroceries.Count > 0)
                {
                    groceries.Add(shuffledGroceries[0]);
                    shelf.groceryObjects.Remove(shuffledGroceries[0]);
                    shelf.UpdateVisuals();
                }
            }
        }

        return groceries;
    }

    /// <summary>
    /// Capacity is 100 per tank level (currentUpgrade plus one), plus 20 percent of that per Fuel
    /// Tank Capacity upgrade level. With currentUpgrade 1 and upgrade level 2, the base is 200, the
    /// extra is 200 * 20 / 100 * 2 = 80, and the result is 280.
    /// </summary>
    public float maxFuel
    {
        get
        {
            float originalValue = (100 * (gasTankUpgradeable.currentUpgrade + 1));
            float extraValue = originalValue * 20 / 100f * UpgradeManager.instance.GetUpgradeLevel("Fuel Tank Capacity");
            return originalValue + extraValue;
        }
    }

    /// <summary>
    /// Keeps pumps that have a gasPump that is enabled and placed, then returns the free one with
    /// the lowest z that supports fuelType. It returns null when none fits.
    /// </summary>
    public Pump GetPump(StationCar.FuelType fuelType)
    {
        Pump[] availables = pumps.Where(x => x.gasPump && !x.gasPump.disableable.isDisabled && (!x.gasPump.GetComponentInParent<BuildingPart>() ||
                                                                                                x.gasPump.GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED)).ToArray();
        if (availables.Length == 0)
        {
            return null;
        }

        foreach (Pump pump in availables.OrderBy(x => x.pointReference.position.z).ToList())
        {
            if (pump.currentCar == null && pump.gasPump && pump.gasPump.fuelTypes.Contains(fuelType))
            {
                return pump;
            }
        }

        return null;
    }

    /// <summary>
    /// First point in array order that is free, upgraded above level 0 and enabled; a point with no
    /// disableable component counts as enabled.
    /// </summary>
    public ClearingPoint GetClearingPoint()
    {
        foreach (ClearingPoint clearingPoint in clearingPoints)
        {
            if (clearingPoint.current == null && clearingPoint.upgradeablePump.currentUpgrade > 0)
            {
                if (!clearingPoint.disableable || !clearingPoint.disableable.isDisabled)
                {
                    return clearingPoint;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike the manual wash, this requires currentUpgrade to equal requiredLevel exactly, so any
    /// other upgrade level does not qualify.
    /// </summary>
    public AutoClearingPoint GetAutoClearingPoint()
    {
        foreach (AutoClearingPoint clearingPoint in autoClearingPoints)
        {
            if (clearingPoint.current == null && clearingPoint.upgradeablePump.currentUpgrade == clearingPoint.requiredLevel)
            {
                if (!clearingPoint.disableable || !clearingPoint.disableable.isDisabled)
                {
                    return clearingPoint;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same rule as GetClearingPoint: free, upgraded above 0, and enabled or without a disableable.
    /// </summary>
    public RepairingPoint GetRepairingPoint()
    {
        foreach (RepairingPoint repairingPoint in repairingPoints)
        {
            if (repairingPoint.current == null && repairingPoint.upgradeablePump.currentUpgrade > 0)
            {
                if (!repairingPoint.disableable || !repairingPoint.disableable.isDisabled)
                {
                    return repairingPoint;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A point qualifies only while its inflateTool exists; the enabled check reads the tool's
    /// disableable, not the point's.
    /// </summary>
    public InflatePoint GetInflatePoint()
    {
        foreach (InflatePoint inflatePoint in inflatePoints)
        {
            if (inflatePoint.current == null && inflatePoint.inflateTool)
            {
                if (!inflatePoint.inflateTool.disableable || !inflatePoint.inflateTool.disableable.isDisabled)
                {
                    return inflatePoint;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Counts occupied grocery-line slots across every register, with no pruning or placement
    /// filter.
    /// </summary>
    public int GetCustomerCountAtCashRegister()
    {
        int count = 0;
        foreach (CashRegister cashRegister in cashRegisters)
        {
            foreach (GroceryLine groceryLine in cashRegister.groceryLines)
            {
                if (groceryLine.stationCustomer)
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// A pump counts only when its car is present and reports Stable(), so cars still driving in
    /// are not counted.
    /// </summary>
    public int GetVehicleCountAtPump()
    {
        int count = 0;
        foreach (Pump pump in pumps)
        {
            if (pump.currentCar && pump.currentCar.Stable())
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Counts only manual wash points; autoClearingPoints are not included.
    /// </summary>
    public int GetVehicleCountAtWash()
    {
        int count = 0;
        foreach (ClearingPoint clearingPoint in clearingPoints)
        {
            if (clearingPoint.current)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Both counters are rewritten every second by CheckCleanables and read by Update to lengthen
    /// spawn intervals while the station is dirty.
    /// </summary>
    public int totalTrashCount = 0;
    public int dirtyCount = 0;

    /// <summary>
    /// Runs once per second through InvokeRepeating from Start. It recounts dirt and trash and,
    /// only when this is the player's nearest station, updates the shared HUD. If another station
    /// is nearest, the HUD is left to that station.
    /// </summary>
    private void CheckCleanables()
    {
        // Slider maximum is the number of cleanables and trash pickables gathered in Awake, active
        // or not. Convertibles and sellables are not part of it.
        int startCount = pickableTrashes.Length + cleanables.Length;
        totalTrashCount = 0;
        int pickableCount = 0;
        dirtyCount = 0;
        int convertableCount = 0;

        foreach (Cleanable cleanable in cleanables)
        {
            if (cleanable.gameObject.activeInHierarchy)
            {
                dirtyCount++;
            }
        }

        foreach (Pickable pickableTrash in pickableTrashes)
        {
            // Trash lying near a trash can, as reported by TrashCan.HasNearest on its rigidbody
            // position, is treated as cleared and not counted.
            if (pickableTrash && pickableTrash.gameObject.activeInHierarchy && pickableTrash.enabled &&
                !TrashCan.HasNearest(pickableTrash.rb.position))
            {
                totalTrashCount++;
                pickableCount++;
            }
        }

        foreach (ConvertToTrash trashCan in convertToTrash)
        {
            if (trashCan && trashCan.gameObject.activeInHierarchy)
            {
                totalTrashCount++;
                convertableCount++;
            }
        }

        foreach (Sellable sellable in sellables)
        {
            if (sellable && sellable.gameObject.activeInHierarchy)
            {
                totalTrashCount++;
                convertableCount++;
            }
        }

        if (UIManager.instance.nearestStation == this)
        {
            // Status text follows a fixed priority: a nearby fire first, then closed, then night
            // during the first three days, else blank.
            if (Fire.GetNearest(transform.position, 100f, 0.5f))
            {
                UIManager.instance.dirtyText.text =
                    LocalizationSettings.StringDatabase.GetLocalizedString("UI", "There was a fire!");
            }
            else if (!isOpen)
            {
                UIManager.instance.dirtyText.text =
                    LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Station Closed");
            }
            else if (EnviroSkyMgr.instance.IsNight() && EnviroSkyMgr.instance.GetCurrentDay() < 4)
            {
                UIManager.instance.dirtyText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI",
                    "Not many customers come at night.");
            }
            else
            {
                UIManager.instance.dirtyText.text = "";
            }

            // The ClearStation tutorial step completes once no pickable, convertible or sellable
            // trash remains.
            if (totalTrashCount <= 0)
            {
                TutorialManager.instance.Complete(TutorialType.ClearStation);
            }

            // The bar shows only while pickable trash or dirt remains. Convertibles pin it full;
            // otherwise it shows what is left, so startCount 20 with 3 pickables and 2 dirty shows
            // 5 of 20.
            if (pickableCount > 0 || dirtyCount > 0)
            {
                UIManager.instance.stationDirtyCanvasGroup.alpha = 1f;
                UIManager.instance.stationDirtySlider.maxValue = startCount;
                if (convertableCount > 0)
                {
                    UIManager.instance.stationDirtySlider.value = startCount;
                }
                else
                {
                    UIManager.instance.stationDirtySlider.value = pickableCount + dirtyCount;
                }
            }
            else
            {
                UIManager.instance.stationDirtyCanvasGroup.alpha = 0f;
            }
        }
        else if (!UIManager.instance.nearestStation)
        {
            UIManager.instance.dirtyText.text = "";
            UIManager.instance.stationDirtyCanvasGroup.alpha = 0f;
        }
    }

    /// <summary>
    /// Awake registers the station before any Start runs, so GetNearest already sees it at Start
    /// time.
    /// </summary>
    private void Awake()
    {
        stationManagers.Add(this);
        if (purchaseable)
        {
            onSaleObject.SetActive(true);
        }

        // Passing true includes inactive children, so dirt and trash enabled later are counted
        // once they become active.
        cleanables = GetComponentsInChildren<Cleanable>(true);
        // Only pickables of type Trash are tracked; other pickables are ignored.
        pickableTrashes = GetComponentsInChildren<Pickable>(true)
            .Where(x => x.pickableType == PickableType.Trash).ToArray();
        convertToTrash = GetComponentsInChildren<ConvertToTrash>(true);
        sellables = GetComponentsInChildren<Sellable>(true);
    }

    private void Start()
    {
        // The method is named as a string, so renaming CheckCleanables would silently stop the
        // checks. The first call comes one second after Start.
        InvokeRepeating("CheckCleanables", 1f, 1f);

        foreach (RepairingPoint repairingPoint in repairingPoints)
        {
            repairingPoint.OnStart();
        }

        // Subscribed here and removed in OnDestroy; each new day makes every hireable worker
        // available again.
        EnviroSkyMgr.instance.OnDayPassed += Instance_OnDayPassed;

        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
        // Cleared so that Update's ten-second fallback calls OnLoad if SaveManager never raises
        // its load event.
        stationLoaded = false;
    }

    private void Instance_OnDayPassed()
    {
        ResetHireableWorkers();
    }

    public void ResetHireableWorkers()
    {
        foreach (HireableWorker hireableWorker in hireableWorkers)
        {
            hireableWorker.available = true;
        }
    }

    /// <summary>
    /// Returns the first entry whose prefab workerName matches, or logs an error and returns null;
    /// OnLoad skips workers that return null.
    /// </summary>
    public HireableWorker GetHireableWorker(string w)
    {
        foreach (HireableWorker hireableWorker in hireableWorkers)
        {
            if (hireableWorker.worker.workerName == w)
            {
                return hireableWorker;
            }
        }

        Debug.LogError("Worker " + w + " is not found in hireableWorkers");
        return null;
    }

    /// <summary>
    /// One record per hired worker, stored as a list by ES3. The name selects the prefab on load,
    /// and overrideName, level, pay and the can-do flags are passed to Initialize.
    /// </summary>
    [System.Serializable]
    public struct WorkerSaveData
    {
        public string name, overrideName;
        public int level;
        public float dailyPayment;
        public Dictionary<Worker.CanDoType, bool> canDoList;
    }

    /// <summary>
    /// Checks two key schemes in turn, the transform name first and then the position string. If
    /// neither flag is saved, the station becomes owned only when the scene holds more than one
    /// GasPump. Every path ends by setting stationLoaded, which stops Update's fallback.
    /// </summary>
    private void OnLoad()
    {
        if (ES3.Load("Station_" + transform.name, false))
        {
            purchaseable = false;
            ownedByPlayer = true;
            if (onSaleObject)
            {
                onSaleObject.SetActive(false);
            }

            // ES3.Load with a default returns that default when the key is missing, so absent
            // fields keep their current values.
            fuel = ES3.Load("Station_" + transform.name + "_Fuel", fuel);
            moneyInCash = ES3.Load("Station_" + transform.name + "_MoneyInCash", moneyInCash);
            stationName = ES3.Load("Station_" + transform.name + "_Name", stationName);
            List<WorkerSaveData> workerSaveData =
                ES3.Load("Station_" + transform.name + "_Workers", new List<WorkerSaveData>());
            foreach (WorkerSaveData w in workerSaveData)
            {
                HireableWorker hireableWorker = GetHireableWorker(w.name);
                if (hireableWorker != null)
                {
                    // Each worker respawns at the customer spawn point. A saved daily payment of 1
                    // or less is replaced by 50 times the level, with level counted as at least 1.
                    // So level 3 gives 150 and level 0 gives 50.
                    GameManager.instance.Spawn(hireableWorker.worker.gameObject, customerSpawnPointReference.position,
                            customerSpawnPointReference.rotation)
                        .GetComponent<Worker>()
                        .Initialize(this, w.dailyPayment > 1f ? w.dailyPayment : 50 * Mathf.Max(w.level, 1), w.level,
                            w.overrideName, w.canDoList);
                }
            }
        }
        else if (ES3.Load("Station_" + transform.position.ToString(), false))
        {
            purchaseable = false;
            ownedByPlayer = true;
            onSaleObject.SetActive(false);
            fuel = ES3.Load("Station_" + transform.position.ToString() + "_Fuel", fuel);
            moneyInCash = ES3.Load("Station_" + transform.position.ToString() + "_MoneyInCash", moneyInCash);
            stationName = ES3.Load("Station_" + transform.position.ToString() + "_Name", stationName);
            List<WorkerSaveData> workerSaveData =
                ES3.Load("Station_" + transform.position.ToString() + "_Workers", new List<WorkerSaveData>());
            foreach (WorkerSaveData w in workerSaveData)
            {
                HireableWorker hireableWorker = GetHireableWorker(w.name);
                if (hireableWorker != null)
                {
                    GameManager.instance.Spawn(hireableWorker.worker.gameObject, customerSpawnPointReference.position,
                            customerSpawnPointReference.rotation)
                        .GetComponent<Worker>()
                        .Initialize(this, w.dailyPayment > 1f ? w.dailyPayment : 50 * Mathf.Max(w.level, 1), w.level,
                            w.overrideName, w.canDoList);
                }
            }
        }
        else
        {
            // Used when neither key scheme finds a saved flag.
            if (FindObjectsOfType<GasPump>().Length > 1)
            {
                purchaseable = false;
                ownedByPlayer = true;
                onSaleObject.SetActive(false);
            }
        }

        stationLoaded = true;
    }

    /// <summary>
    /// Only owned stations write anything. Data goes under both the name-based and the
    /// position-based keys, so either lookup in OnLoad finds it.
    /// </summary>
    private void OnSave()
    {
        if (ownedByPlayer)
        {
            ES3.Save("Station_" + transform.name, true);
            ES3.Save("Station_" + transform.name + "_Fuel", fuel);
            ES3.Save("Station_" + transform.name + "_MoneyInCash", moneyInCash);
            ES3.Save("Station_" + transform.name + "_Name", stationName);
            List<WorkerSaveData> workerSaveData = new List<WorkerSaveData>();
            foreach (Worker worker in workers)
            {
                workerSaveData.Add(new WorkerSaveData()
                {
                    name = worker.workerName,
                    overrideName = worker.overrideName,
                    level = worker.level,
                    dailyPayment = worker.dailyPayment,
                    canDoList = worker.CanDoList
                });
            }

            ES3.Save("Station_" + transform.name + "_Workers", workerSaveData);

            ES3.Save("Station_" + transform.position.ToString(), true);
            ES3.Save("Station_" + transform.position.ToString() + "_Fuel", fuel);
            ES3.Save("Station_" + transform.position.ToString() + "_MoneyInCash", moneyInCash);
            ES3.Save("Station_" + transform.position.ToString() + "_Name", stationName);
            ES3.Save("Station_" + transform.position.ToString() + "_Workers", workerSaveData);
        }
    }

    /// <summary>
    /// Unsubscribes from the static save and load events so they no longer call into a destroyed
    /// station.
    /// </summary>
    private void OnDestroy()
    {
        stationManagers.Remove(this);
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
        // The day-passed handler is removed only when the sky manager still exists.
        if (EnviroSkyMgr.instance)
            EnviroSkyMgr.instance.OnDayPassed -= Instance_OnDayPassed;
    }

    /// <summary>
    /// Stays false from Start until OnLoad finishes; Update uses it to trigger a late load.
    /// </summary>
    public bool stationLoaded = false;

    private void Update()
    {
        // In debug builds, F5 jumps the clock: before 18 it goes to 20, otherwise to 8.
        if (Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.F5))
            {
                if (EnviroSkyMgr.instance.GetTimeOfDay() < 18)
                {
                    EnviroSkyMgr.instance.SetTimeOfDay(20);
                }
                else
                {
                    EnviroSkyMgr.instance.SetTimeOfDay(8);
                }
            }
        }

        // Runs OnLoad once if no load event has arrived ten seconds into the level; OnLoad sets
        // the flag, so this does not repeat.
        if (!stationLoaded && Time.timeSinceLevelLoad > 10f)
        {
            OnLoad();
        }

        // The repair lifts run even while spawning is paused, so a repaired car can still leave.
        foreach (RepairingPoint repairingPoint in repairingPoints)
        {
            repairingPoint.OnUpdate();
        }

        // While the tutorial is incomplete and not at WaitForCustomer, both timers are pushed
        // forward. This way spawning resumes a full interval after the pause, not at once.
        if (!TutorialManager.instance.IsCompleted() && !TutorialManager.instance.IsActive(TutorialType.WaitForCustomer))
        {
            lastUpdateTime = Time.time;
            lastCustomerSpawnTime = Time.time;
            return;
        }

        if (!isOpen)
        {
            lastUpdateTime = Time.time;
            lastCustomerSpawnTime = Time.time;
            return;
        }

        // Car interval: dirt multiplies it by 1.5 and night by 15, then it is divided by
        // (reputation + 1) and by (More Vehicle level + 1), with a floor of 8. For base 10, dirty
        // and reputation 2: 10 * 1.5 / 3 = 5, clamped to 8.
        float minCarSpawnRate = carSpawnRate;
        if (dirtyCount > 0 || totalTrashCount > 0)
        {
            minCarSpawnRate *= 1.5f;
        }

        if (EnviroSkyMgr.instance.IsNight())
        {
            minCarSpawnRate *= 15;
        }

        if (EventManager.instance.IsEventActive(EventManager.EventType.CustomerRain))
        {
            minCarSpawnRate = EventManager.instance.GetMultipliedValue(minCarSpawnRate);
        }

        minCarSpawnRate /= (ReputationManager.instance.level + 1);
        minCarSpawnRate /= (UpgradeManager.instance.GetUpgradeLevel("More Vehicle") + 1);
        minCarSpawnRate = Mathf.Max(minCarSpawnRate, 8);

        // During the WaitForCustomer step the interval is fixed at 10 seconds, overriding every
        // factor above.
        if (TutorialManager.instance.IsActive(TutorialType.WaitForCustomer))
        {
            minCarSpawnRate = 10;
        }

        if (fuel > maxFuel)
        {
            fuel = maxFuel;
        }
        else if (fuel < 0)
        {
            fuel = 0;
        }

        // Needs ownership, fuel, at least one pump and no fire within 100. lastUpdateTime is reset
        // inside SpawnStationCar only after its spawn-area check passes, so a blocked spawn point
        // retries every frame.
        if (ownedByPlayer && fuel > 0 && pumps.Count > 0 &&
            !Fire.GetNearest(transform.position, 100f, 0.25f) &&
            Time.time > lastUpdateTime + minCarSpawnRate)
        {
            SpawnStationCar();
        }

        // Customer interval: dirt multiplies it by 1.75 and night by 25, then it is divided by
        // (reputation + 1) and by (More On Foot Customer level + 1), with a floor of 12. For base
        // 10 at night with reputation 1 and upgrade 1: 250 / 2 / 2 = 62.5.
        float minCustomerSpawnRate = customerSpawnRate;
        if (dirtyCount > 0 || totalTrashCount > 0)
        {
            minCustomerSpawnRate *= 1.75f;
        }

        if (EnviroSkyMgr.instance.IsNight())
        {
            minCustomerSpawnRate *= 25;
        }

        if (EventManager.instance.IsEventActive(EventManager.EventType.CustomerRain))
        {
            minCustomerSpawnRate = EventManager.instance.GetMultipliedValue(minCustomerSpawnRate);
        }

        minCustomerSpawnRate /= (ReputationManager.instance.level + 1);
        minCustomerSpawnRate /= (UpgradeManager.instance.GetUpgradeLevel("More On Foot Customer") + 1);
        minCustomerSpawnRate = Mathf.Max(minCustomerSpawnRate, 12);

        // Police come every 1200 seconds, or 600 with MorePolice active, only when the setting is
        // on and the tutorial is complete. They do not require ownership, and a closed station
        // never reaches this code.
        if (UISettingsManager.illegalActivities)
        {
            if (Time.time > lastPoliceSpawnTime +
                (EventManager.instance.IsEventActive(EventManager.EventType.MorePolice) ? 600 : 1200))
            {
                if (TutorialManager.instance.IsCompleted())
                {
                    lastPoliceSpawnTime = Time.time;
                    SpawnPolice();
                }
            }
        }

        if (ownedByPlayer && Time.time > lastCustomerSpawnTime + minCustomerSpawnRate)
        {
            lastCustomerSpawnTime = Time.time;
            SpawnCustomer();
        }
    }

    /// <summary>
    /// The cap of (reputation + 1) * 3 is checked against the shared StationCustomer list, so level
    /// 2 allows 9 in that list.
    /// </summary>
    private void SpawnCustomer()
    {
        if (StationCustomer.stationCustomers.Count >= (ReputationManager.instance.level + 1) * 3)
        {
            return;
        }

        // A customer spawns only when a register is available and the shelf drawn here holds more
        // than one grocery.
        if (GetCashRegister(null) == null || GetShelf() == null || GetShelf().groceryObjects.Count <= 1)
        {
            return;
        }

        // When Initialize reports false, another random prefab is spawned and initialized.
        if (!GameManager.instance.Spawn(
                    stationCustomerObjects[Random.Range(0, stationCustomerObjects.Length)],
                    customerSpawnPointReference.position,
                    customerSpawnPointReference.rotation)
                .GetComponent<StationCustomer>().Initialize(this)
           )
        {
            // This second spawn is the only retry; its Initialize result is not checked.
            GameManager.instance.Spawn(stationCustomerObjects[Random.Range(0, stationCustomerObjects.Length)],
                customerSpawnPointReference.position,
                customerSpawnPointReference.rotation).GetComponent<StationCustomer>().Initialize(this);
        }

        // The portal sound plays whether the first or the second spawn was used.
        SoundManager.instance.PlaySound(SoundManager.SoundType.Portal, customerSpawnPointReference.position, 1f);
    }

    /// <summary>
    /// Police need an available register and shelf. The siren plays at volume 0.2 whenever any
    /// station is the nearest one, and the portal sound plays at the spawn point.
    /// </summary>
    private void SpawnPolice()
    {
        if (GetCashRegister(null) == null || GetShelf() == null)
        {
            return;
        }

        GameManager.instance.Spawn(stationPoliceObject, customerSpawnPointReference.position,
                customerSpawnPointReference.rotation)
            .GetComponent<Police>().Initialize(this);

        if (UIManager.instance.nearestStation)
        {
            SoundManager.instance.PlaySound(SoundManager.SoundType.Siren, 0.2f);
        }

        SoundManager.instance.PlaySound(SoundManager.SoundType.Portal, customerSpawnPointReference.position, 1f);
    }

    private Coroutine fuelCarSpawnCoroutine;
    /// <summary>
    /// Covers the wait between a request and the actual Instantiate, when FuelCar.instance does not
    /// yet exist.
    /// </summary>
    private bool fuelCarPending;

    /// <summary>
    /// Only one fuel car may exist or wait to spawn at a time. If the existing one is already
    /// exiting, it is destroyed so the next request can succeed, but this call still returns false.
    /// </summary>
    public bool SpawnFuelCar(float amount)
    {
        if (FuelCar.instance || fuelCarPending)
        {
            Notifications.Send(
                LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already In Progress"));
            if (FuelCar.instance && FuelCar.instance.carStatus == Car.CarStatus.Exiting)
            {
                Destroy(FuelCar.instance.gameObject);
            }

            return false;
        }

        Notifications.Send(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Fuel Car On The Way"));

        // Set before the coroutine starts, so a second request during the wait is refused by the
        // check above.
        fuelCarPending = true;
        fuelCarSpawnCoroutine = StartCoroutine(TryToSpawnFuelCar(amount));

        return true;
    }

    /// <summary>
    /// Polls every half second until no Node, Player or NPC collider lies within 5 units of the
    /// spawn point. It then clears the pending flag and spawns; Initialize runs only if the prefab
    /// carries a FuelCar.
    /// </summary>
    IEnumerator TryToSpawnFuelCar(float amount)
    {
        while (Physics.CheckSphere(carSpawnPointReference.position, 5f,
                   LayerMask.GetMask("Node", "Player", "NPC")))
        {
            yield return new WaitForSeconds(0.5f);
        }

        fuelCarPending = false;
        FuelCar spawnedFuelCar = Instantiate(fuelCar, carSpawnPointReference.position,
            carSpawnPointReference.rotation).GetComponent<FuelCar>();
        if (spawnedFuelCar)
        {
            spawnedFuelCar.Initialize(this, amount);
        }
    }

    /// <summary>
    /// Unlike the fuel car, there is no pending flag here. A request during the wait stops the
    /// running coroutine and starts a new one, so the most recent trashCan is the one passed to the
    /// car.
    /// </summary>
    private Coroutine trashCarSpawnCoroutine;

    public void SpawnTrashCar(TrashCan trashCan)
    {
        if (TrashCar.instance)
        {
            Notifications.Send(
                LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already In Progress"));
            if (TrashCar.instance.carStatus == Car.CarStatus.Exiting)
            {
                Destroy(TrashCar.instance.gameObject);
            }

            return;
        }

        Notifications.Send(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Trash Car On The Way"));


        if (trashCarSpawnCoroutine != null)
        {
            StopCoroutine(trashCarSpawnCoroutine);
        }

        trashCarSpawnCoroutine = StartCoroutine(TryToSpawnTrashCar(trashCan));
    }

    /// <summary>
    /// Same polling rule as TryToSpawnFuelCar. No flag is cleared here, since none is set for the
    /// trash car.
    /// </summary>
    IEnumerator TryToSpawnTrashCar(TrashCan trashCan)
    {
        while (Physics.CheckSphere(carSpawnPointReference.position, 5f,
                   LayerMask.GetMask("Node", "Player", "NPC")))
        {
            yield return new WaitForSeconds(0.5f);
        }

        TrashCar spawnedTrashCar = Instantiate(trashCar, carSpawnPointReference.position,
            carSpawnPointReference.rotation).GetComponent<TrashCar>();
        if (spawnedTrashCar)
        {
            spawnedTrashCar.Initialize(this, trashCan);
        }
    }

    private void SpawnStationCar()
    {
        int activeCarCount = 0;
        for (int i = 0; i < spawnedStationCars.Count; i++)
        {
            if (spawnedStationCars[i])
            {
                activeCarCount++;
            }
        }

        // Drops destroyed or deactivated cars before the spawn checks.
        spawnedStationCars.RemoveAll(x => x == null || !x.activeSelf);

        // Uses a wider 10-unit radius than the service cars, and also includes the Utility layer.
        if (Physics.CheckSphere(carSpawnPointReference.position, 10f,
                LayerMask.GetMask("Node", "Player", "NPC", "Utility")))
        {
            return;
        }

        // From here on, failed checks still count as an attempt, so the next try waits a full
        // interval.
        lastUpdateTime = Time.time;

        if (cashRegisters.Count <= 0)
        {
            return;
        }

        List<StationCar.FuelType> availableFuelTypes = GetAvailableFuelTypes();
        if (availableFuelTypes.Count <= 0)
        {
            return;
        }

        // Each fuel type offered by a free pump has the same chance, however many pumps offer it.
        // The non-electric vehicle drawn first is replaced only when Electric is chosen.
        StationCar.FuelType chosenType = availableFuelTypes[Random.Range(0, availableFuelTypes.Count)];
         VehicleForSpawn chosenVehicle = GetRandomVehicle(false);
        if (chosenType == StationCar.FuelType.Electric)
        {
            chosenVehicle = GetRandomVehicle(true);
        }

        // GetAvailableFuelTypes ignores disabled or unplaced pumps, so this confirms that a usable
        // pump of the chosen type exists before spawning.
        if (GetPump(chosenType) == null)
        {
            return;
        }

        // The car spawns one unit above the spawn point.
        GameObject stationCarObject = GameManager.instance.Spawn(chosenVehicle.vehicle,
            carSpawnPointReference.position + Vector3.up,
            carSpawnPointReference.rotation);
        // fuelType is assigned before Initialize, which claims a pump of that type.
        stationCarObject.GetComponent<StationCar>().fuelType = chosenType;
        stationCarObject.GetComponent<StationCar>().Initialize(this);

        // Tracked so that the next attempt can prune it once it is destroyed or inactive.
        spawnedStationCars.Add(stationCarObject);
    }

    /// <summary>
    /// Filters the chosen array by minimumReputationLevel and picks uniformly. At least one entry
    /// must be unlocked at the current level, because the index is drawn from the filtered list.
    /// </summary>
    private VehicleForSpawn GetRandomVehicle(bool electric)
    {
        List<VehicleForSpawn> availableVehicles = new List<VehicleForSpawn>();

        if (electric)
        {
            foreach (VehicleForSpawn vehicle in stationElectricCars)
            {
                if (ReputationManager.instance.level >= vehicle.minimumReputationLevel)
                {
                    availableVehicles.Add(vehicle);
                }
            }
        }
        else
        {
            foreach (VehicleForSpawn vehicle in stationCars)
            {
                if (ReputationManager.instance.level >= vehicle.minimumReputationLevel)
                {
                    availableVehicles.Add(vehicle);
                }
            }
        }

        return availableVehicles[Random.Range(0, availableVehicles.Count)];
    }

    /// <summary>
    /// Collects the distinct fuel types of pumps that have a gasPump and no current car, in
    /// first-seen order; disabled and placement state are not checked.
    /// </summary>
    private List<StationCar.FuelType> GetAvailableFuelTypes()
    {
        List<StationCar.FuelType> availableFuelTypes = new List<StationCar.FuelType>();
        foreach (Pump pump in pumps)
        {
            if (pump.gasPump && pump.currentCar == null)
            {
                foreach (StationCar.FuelType fuelType in pump.gasPump.fuelTypes)
                {
                    if (!availableFuelTypes.Contains(fuelType))
                    {
                        availableFuelTypes.Add(fuelType);
                    }
                }
            }
        }

        return availableFuelTypes;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// Offered only while the component is enabled and the station is for sale and not owned.
    /// </summary>
    public bool Usable()
    {
        return enabled && purchaseable && !ownedByPlayer;
    }

    public void Interact()
    {
        StartCoroutine(Hold());
    }

    /// <summary>
    /// Hold progress from 0 to 1, shown on the shared interaction slider.
    /// </summary>
    float t = 0f;

    /// <summary>
    /// Progress grows by 0.5 per second, so the key must be held for two seconds. Releasing it
    /// early ends the loop, resets the slider and buys nothing.
    /// </summary>
    IEnumerator Hold()
    {
        t = 0f;
        while (t < 1f && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 0.5f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0f;
        if (t >= 1f)
        {
            TryToBuy();
        }
    }

    /// <summary>
    /// The price is buyPrice times the order multiplier, so 500 at 1.5 costs 750. With too little
    /// money, nothing happens and no message is sent.
    /// </summary>
    private void TryToBuy()
    {
        if (MoneyUI.instance.targetCount >= buyPrice * DifficultyManager.instance.GetOrderMultiplier())
        {
            MoneyUI.instance.targetCount -= buyPrice * DifficultyManager.instance.GetOrderMultiplier();
            purchaseable = false;
            ownedByPlayer = true;
            onSaleObject.SetActive(false);
            TutorialManager.instance.Complete(TutorialType.BuyStation);
            SoundManager.instance.PlaySound(SoundManager.SoundType.Purchase, 0.5f);
        }
    }

    /// <summary>
    /// Each call reschedules Hide 0.1 seconds ahead, so the prompt clears shortly after calls stop.
    /// The price is shown with N0 grouping and no decimals.
    /// </summary>
    public void Show()
    {
        UIManager.instance.interactText.text =
            string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Purchase"),
                InteractKey().ToString()) + "\n" + (buyPrice * DifficultyManager.instance.GetOrderMultiplier())
            .ToString("N0") + "$";
        if (IsInvoking(nameof(Hide)))
        {
            CancelInvoke(nameof(Hide));
        }

        Invoke(nameof(Hide), 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    /// <summary>
    /// Editor-only drawing: pump points as black spheres, car entry paths yellow, exit paths white,
    /// shared service exits blue, trash-car routes red, fuel-car routes cyan.
    /// </summary>
    private void OnDrawGizmos()
    {
        foreach (Pump pump in pumps)
        {
            Gizmos.color = Color.black;
            Gizmos.DrawSphere(pump.pointReference.position, 1f);
            Gizmos.color = Color.yellow;
            DrawPath(pump.enterPositionReferencesForCar);
            Gizmos.color = Color.white;
            DrawPath(pump.exitPositionReferencesForCar);
            Gizmos.color = Color.black;
            DrawPath(pump.autoWashEnter);
            Gizmos.color = Color.black;
            DrawPath(pump.repairEnter);
            Gizmos.color = Color.black;
            DrawPath(pump.washEnter);
        }

        Gizmos.color = Color.blue;
        DrawPath(washExit);
        DrawPath(repairExit);
        DrawPath(autoWashExit);

        Gizmos.color = Color.red;
        DrawPath(trashCarEnter);
        DrawPath(trashCarExit);

        Gizmos.color = Color.cyan;
        DrawPath(fuelCarEnter);
        DrawPath(fuelCarExit);
    }

    // Draws a line with a specified width.
    public static void DrawLine(Vector3 p1, Vector3 p2, float width)
    {
        // Wider lines are drawn as several parallel lines; width 2 gives 3 lines, and width 0
        // gives a single plain line.
        int count = 1 + Mathf.CeilToInt(width); // how many lines are needed.
        if (count == 1)
        {
            Gizmos.DrawLine(p1, p2);
        }
        else
        {
            // Camera.current is set only while a camera renders, so outside gizmo drawing this
            // logs an error and draws nothing.
            Camera c = Camera.current;
            if (c == null)
            {
                Debug.LogError("Camera.current is null");
                return;
            }

            Vector3 scp1 = c.WorldToScreenPoint(p1);
            Vector3 scp2 = c.WorldToScreenPoint(p2);

            Vector3 v1 = (scp2 - scp1).normalized; // line direction
            Vector3 v2 = Vector3.Cross(v1, Vector3.forward); // get perpendicular pane

            for (int i = 0; i < count; i++)
            {
                // Offsets are in screen pixels, so the apparent width stays fixed whatever the
                // zoom. For width 2 and count 3, i = 0, 1 and 2 give offsets of -0.99, 0 and +0.99
                // pixels along v2.
                Vector3 o = 0.99f * v2 * width * ((float)i / ((float)count - 1) - 0.5f);
                Vector3 p12 = c.ScreenToWorldPoint(scp1 + o);
                Vector3 p22 = c.ScreenToWorldPoint(scp2 + o);
                Gizmos.DrawLine(p12, p22);
            }
        }
    }

    private void DrawPath(Transform t)
    {
        if (!t || t.childCount <= 1)
        {
            return;
        }

        Vector3 startPoint = t.GetChild(0).position;
        Gizmos.DrawSphere(startPoint, 0.5f);
        for (int i = 1; i < t.childCount; i++)
        {
            Vector3 endPoint = t.GetChild(i).position;
            DrawLine(startPoint, endPoint, 2f);
            Gizmos.DrawSphere(endPoint, 0.25f);

            startPoint = endPoint;
        }
    }
}
