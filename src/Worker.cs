/*
 * Drives a station employee NPC. Each frame it counts down any timed action. On a throttled tick,
 * an idle worker scans the station for the first job its type and permission list allow, claims
 * that object through AssignedWorker and walks there. Jobs chain through two callbacks:
 * OnDestinationReached fires once the NavMeshAgent arrives and usually sets stopTime plus
 * OnStopTimeFinished, which Update calls when the countdown ends and which may start another walk
 * or countdown. While stopTime runs, the agent is disabled and the worker is eased toward an
 * anchor such as a pump, till or chair. Initialize must run to attach the worker to a station,
 * register it and subscribe the nightly salary payment, which can make the worker quit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using SUPERCharacter;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Group3d.Notifications;
using TMPro;
using UnityEngine.InputSystem.LowLevel;

/// <summary>
/// SelectionBase makes a click on any child mesh in the Unity scene view select this object, so the
/// whole worker rig is picked as one unit.
/// </summary>
[SelectionBase]
public class Worker : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Default display name. GetName uses overrideName instead whenever that string is non-empty.
    /// </summary>
    [SerializeField] public string workerName = "Alex";
    public string overrideName = "";
    /// <summary>
    /// Level speeds up both timed actions and the WorkSpeed animator parameter by
    /// speedAdditionForLevel per level, and it also shortens the sit break in StartSitting.
    /// </summary>
    [SerializeField] public int level = 1;
    public StationManager station;
    /// <summary>
    /// Permission keys checked through CanDo before each job search. A key only matters inside the
    /// worker-type branch of Update that asks for it.
    /// </summary>
    public enum CanDoType
    {
        WashCars, ExtinguishFire, CleanFloor, CleanToilet, FillDispensers, Sell, FillShelves, OrderFuel, OrderGrocery, OrderToiletStuff,
        RepairTires, InflateTires, FillFuel, FillFuelTank, FillTrashCar, CleanTrashBins, CleanTrash, WarnCustomers, FillElectric,
    }
    /// <summary>
    /// Idle means the worker is free to look for a job. Every other value marks a job in progress
    /// that the non-idle branch of Update watches, and Quitting is never reset back to Idle.
    /// </summary>
    public WorkerState workerState;
    public WorkerType workerType;
    public NavMeshAgent navMeshAgent;
    public Animator animator;
    /// <summary>
    /// Called once, then cleared, at the end of Update when the agent no longer has an active path.
    /// Job searches set it before calling SetDestination.
    /// </summary>
    private Action OnDestinationReached;
    /// <summary>
    /// Invoked by Update when stopTime counts down past zero. The callback may set stopTime again
    /// and replace itself to chain a further timed phase.
    /// </summary>
    private Action OnStopTimeFinished;
    /// <summary>
    /// Remaining duration of the current timed action, counted in level-scaled seconds. While it is
    /// above zero, Update only counts down and holds the worker at an anchor.
    /// </summary>
    private float stopTime;
    /// <summary>
    /// How long the worker must stand still before wandering again. Awake randomises it, and each
    /// wander then picks a new value between 4 and 15 seconds.
    /// </summary>
    private float wanderDelay = 2f;
    /// <summary>
    /// Seconds that must pass after the last sit break before Update looks for a chair again. Awake
    /// replaces this with a random value between 200 and 500.
    /// </summary>
    private float sitDelay = 120f;
    /// <summary>
    /// The object currently being worked on. The non-idle branch of Update treats a null value as
    /// the end of the job and returns the worker to Idle.
    /// </summary>
    public NPCIInteractable currentTarget;
    /// <summary>
    /// Time of the last wander or movement. Used with wanderDelay to decide when an idle worker
    /// that stands still picks a new wander spot.
    /// </summary>
    private float wanderTime;
    public float dailyPayment;
    public GameObject firstVisualItem;
    public GameObject secondVisualItem;
    public GameObject thirdVisualItem;
    /// <summary>
    /// Object held in front of the worker. FixedUpdate moves it each physics step and steers the
    /// hand IK onto it; its gravity is off while carried and back on when released.
    /// </summary>
    public Rigidbody carryingObject;
    public TextMeshProUGUI nameText;
    private NavMeshPath path;
    /// <summary>
    /// Watchdog for non-idle jobs, set to 20 or 30 when a job is claimed. It only drops by
    /// updateDelay per throttled tick while the animator is in an Idle-tagged state, so a worker
    /// left standing that long gives the job up.
    /// </summary>
    private float resetTimer;
    public Transform manualRightHandIk;
    /// <summary>
    /// Per-worker job permissions. A missing key counts as allowed and CanDo inserts it as true; a
    /// null dictionary allows every job.
    /// </summary>
    public Dictionary<CanDoType, bool> CanDoList = new Dictionary<CanDoType, bool>();
    private ComputerPartMain computerPartMain;
    private Chair chair;
    private float lastSittingTime;
    /// <summary>
    /// Cache for PositionChanged: the position and time of the last sample and its result, which
    /// stays valid between samples.
    /// </summary>
    private Vector3 lastPosition;
    private float lastPositionChangedCheckTime;
    private bool _positionChanged;
    /// <summary>
    /// HandIK found under the worker in Awake. FixedUpdate points its manual hand targets at the
    /// carried object or clears them.
    /// </summary>
    private HandIK handIK;
    private float lastHandIKCheckTime;
    public StationCar currentCar;
    /// <summary>
    /// Till claimed by a Market worker. It stays assigned, so the worker keeps returning to it and
    /// wanders around it.
    /// </summary>
    public CashRegister currentCashRegister;
    /// <summary>
    /// Target handed to the NavMeshAgent at the end of Update. Vector3.zero means no destination,
    /// and it is what gets stored once the destination is reached.
    /// </summary>
    public Vector3 currentDestination;
    /// <summary>
    /// Last time the worker started or finished a till interaction. Market workers only look for
    /// boxes to stock once 15 seconds have passed since then.
    /// </summary>
    private float lastCashRegisterInteractTime;
    private float lastUpdateTime;
    /// <summary>
    /// Added per level to the multiplier 1 + level × this value. With the default 0.5, a level 2
    /// worker runs timers and work animations at twice the speed.
    /// </summary>
    [SerializeField] public float speedAdditionForLevel = 0.5f;
    /// <summary>
    /// Interval between job-logic ticks in Update. Awake picks 0.3 to 0.7 seconds, which spreads
    /// the workers' scans over different frames; the resetTimer watchdog is also decremented by
    /// this amount.
    /// </summary>
    private float updateDelay = 0.2f;
    public string GetName => overrideName.Length > 0 ? overrideName : workerName;

    /// <summary>
    /// Looks up whether this worker may do a job. A null list allows everything, and a key not in
    /// the list is added as true and allowed. Because of this, CleanTrash and CleanTrashBins, which
    /// FillCanDoList never adds, are enabled for cleaners.
    /// </summary>
    bool CanDo(CanDoType what)
    {
        if (CanDoList == null)
        {
            return true;
        }
        if(CanDoList.ContainsKey(what))
        {
            return CanDoList[what];
        }
        CanDoList.Add(what, true);
        return true;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// Caches components and randomises timing so workers spawned together act out of step. Job
    /// ticks run every 0.3 to 0.7 seconds, the first sit break comes after 200 to 500 seconds and
    /// the first wander after 2 to 10. Avoidance priority is 70 to 98, since the integer
    /// Random.Range excludes its upper bound.
    /// </summary>
    void Awake()
    {
        path = new NavMeshPath();
        handIK = GetComponentInChildren<HandIK>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        animator = GetComponentInChildren<Animator>();
        updateDelay = UnityEngine.Random.Range(0.3f, 0.7f);
        sitDelay = UnityEngine.Random.Range(200f, 500f);
        wanderDelay = UnityEngine.Random.Range(2f, 10f);
        // Starts on the Idle state but clears the Idle bool. Once the agent runs, Update sets that
        // bool every frame from PositionChanged.
        animator.Play("Idle");
        animator.SetBool("Idle", false);
        navMeshAgent.avoidancePriority = UnityEngine.Random.Range(70, 99);
    }

    /// <summary>
    /// Builds the default permissions a quarter second after Start, which leaves time for
    /// Initialize to supply its own list first. FillCanDoList keeps any non-empty list it finds.
    /// </summary>
    void Start()
    {
        Invoke("FillCanDoList", 0.25f);
    }

    /// <summary>
    /// Fills default permissions from workerType only when the list is null or empty. Each type
    /// gets just the jobs its Update branch offers. Any other type leaves the list empty, and CanDo
    /// then inserts and allows every key it is asked about.
    /// </summary>
    void FillCanDoList()
    {
        if (CanDoList!=null && CanDoList.Count > 0)
        {
            return;
        }

        // A new dictionary is created so that a null list is replaced rather than filled.
        CanDoList = new Dictionary<CanDoType, bool>();

        switch (workerType)
        {
            case WorkerType.Pump:
                {
                    CanDoList.Add(CanDoType.FillFuel, true);
                    CanDoList.Add(CanDoType.FillElectric, true);
                    CanDoList.Add(CanDoType.FillFuelTank, true);
                    break;
                }
            case WorkerType.Wash:
                {
                    CanDoList.Add(CanDoType.WashCars, true);
                    CanDoList.Add(CanDoType.ExtinguishFire, true);
                    break;
                }
            case WorkerType.Market:
                {
                    CanDoList.Add(CanDoType.Sell, true);
                    CanDoList.Add(CanDoType.FillShelves, true);
                    break;
                }
            case WorkerType.Manager:
                {
                    CanDoList.Add(CanDoType.WarnCustomers, true);
                    CanDoList.Add(CanDoType.OrderFuel, true);
                    CanDoList.Add(CanDoType.OrderGrocery, true);
                    CanDoList.Add(CanDoType.OrderToiletStuff, true);
                    break;
                }
            case WorkerType.Repair:
                {
                    CanDoList.Add(CanDoType.RepairTires, true);
                    CanDoList.Add(CanDoType.InflateTires, true);
                    break;
                }
            case WorkerType.Clean:
                {
                    CanDoList.Add(CanDoType.CleanFloor, true);
                    CanDoList.Add(CanDoType.CleanToilet, true);
                    CanDoList.Add(CanDoType.FillDispensers, true);
                    CanDoList.Add(CanDoType.FillTrashCar, true);
                    break;
                }
        }
    }

    /// <summary>
    /// Reports the worker as interactable while the component is enabled and Pickable.current is
    /// null.
    /// </summary>
    public bool Usable()
    {
        return enabled && Pickable.current == null;
    }

    public void Interact()
    {

    }

    /// <summary>
    /// Fills the shared interact text and keeps it for 0.1 seconds. Each call cancels the pending
    /// Hide and schedules a new one, so the text stays only while Show keeps being called.
    /// </summary>
    public void Show()
    {
        if (workerType == WorkerType.Manager && workerState == WorkerState.Idle && (!computerPartMain || !computerPartMain.IsCompleted))
        {
            // An idle manager without a completed computer shows a setup hint instead of the name,
            // localised state and WorkerType_ key built from the type name.
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Need Computer Setup To Order");
        }
        else
        {
            UIManager.instance.interactText.text = GetName + "\n" + LocalizationSettings.StringDatabase.GetLocalizedString("UI", workerState.ToString()) + "\n" + LocalizationSettings.StringDatabase.GetLocalizedString("UI", "WorkerType_" + workerType.ToString());
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        // Clears the shared interact text. Show schedules this call.
        UIManager.instance.interactText.text = "";
    }

    /// <summary>
    /// Runs the two-phase refuel once the worker is at the pump. If the car accepts the nozzle
    /// (canPut(false)), emote 12 plays for 5 seconds, then emote 13 for 9; otherwise emotes 14 and
    /// 15 play for 5 seconds each. If the car has left or refuses interaction, nothing is
    /// scheduled, and the already cleared target sends the worker back to Idle on the next tick.
    /// </summary>
    void StartPumping(Pump pump)
    {
        if (pump.currentCar && pump.currentCar.NPCCanInteract())
        {
            if (pump.currentCar.canPut(false))
            {
                stopTime = 5f;
                OnStopTimeFinished = () =>
                {
                    animator.SetInteger("EmoteIndex", 13);
                    animator.SetTrigger("Emote");
                    stopTime = 9f;
                    // Replacing the callback from inside itself chains the second phase. Only this
                    // final phase releases the target and car and calls NPCInteract on whatever
                    // car is then at the pump.
                    OnStopTimeFinished = () =>
                    {
                        currentTarget = null;
                        currentCar = null;
                        if (pump.currentCar)
                        {
                            pump.currentCar.NPCInteract();
                        }
                    };
                };
                animator.SetInteger("EmoteIndex", 12);
                animator.SetTrigger("Emote");
            }
            else
            {
                stopTime = 5f;
                OnStopTimeFinished = () =>
                {
                    animator.SetInteger("EmoteIndex", 15);
                    animator.SetTrigger("Emote");
                    stopTime = 5f;
                    OnStopTimeFinished = () =>
                    {
                        currentTarget = null;
                        currentCar = null;
                        if (pump.currentCar)
                        {
                            pump.currentCar.NPCInteract();
                        }
                    };
                };
                animator.SetInteger("EmoteIndex", 14);
                animator.SetTrigger("Emote");
            }
        }
    }

    /// <summary>
    /// Three-step stocking run, started when the worker reaches a box. First comes 5.5 seconds of
    /// pickup with emote 19, then a walk to the shelf carrying the box, then 6 seconds of placing
    /// with emote 24 before the shelf receives the box. The pickup is dropped if the box was
    /// destroyed or is now Pickable.current, which leaves the target null and returns the worker to
    /// Idle.
    /// </summary>
    void TakeBoxToShelf(Box box, Shelf shelf)
    {
        stopTime = 5.5f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (box && Pickable.current != box.GetComponent<Pickable>())
            {
                box.NPCInteract();
                // Turning gravity off lets FixedUpdate hold the box in front of the worker. The
                // fresh watchdog and the Placing state keep the job alive during the walk.
                carryingObject = box.GetComponent<Rigidbody>();
                carryingObject.useGravity = false;
                shelf.AssignedWorker = this;
                currentTarget = shelf;
                resetTimer = 20f;
                workerState = WorkerState.Placing;
                // This runs inside a stop-time callback, after Update has already cleared the
                // previous OnDestinationReached, so the new arrival handler survives.
                OnDestinationReached = () =>
                {
                    stopTime = 6f;
                    OnStopTimeFinished = () =>
                    {
                        currentTarget = null;
                        if (shelf)
                        {
                            shelf.AddCarryingObject(box.GetComponent<Rigidbody>());
                        }
                    };
                    animator.SetInteger("EmoteIndex", 24);
                    animator.SetTrigger("Emote");
                    // Gravity comes back and the carry reference is dropped as the placing
                    // animation starts, so FixedUpdate stops moving the box. The shelf only takes
                    // the box when the 6-second timer ends.
                    if (carryingObject)
                    {
                        carryingObject.useGravity = true;
                    }
                    carryingObject = null;
                };
                SetDestination(shelf.NavmeshPosition());
            }
        };
        animator.SetInteger("EmoteIndex", 19);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Same pickup, carry and place sequence as TakeBoxToShelf, ending with the box handed to the
    /// vending machine chosen when the job was claimed.
    /// </summary>
    void TakeBoxToVendingMachine(VendingMachine vendingMachine, Box box)
    {
        stopTime = 5.5f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (box && Pickable.current != box.GetComponent<Pickable>())
            {
                box.NPCInteract();
                carryingObject = box.GetComponent<Rigidbody>();
                carryingObject.useGravity = false;
                vendingMachine.AssignedWorker = this;
                currentTarget = vendingMachine;
                resetTimer = 20f;
                workerState = WorkerState.Placing;
                OnDestinationReached = () =>
                {
                    stopTime = 6f;
                    OnStopTimeFinished = () =>
                    {
                        currentTarget = null;
                        if (vendingMachine)
                        {
                            vendingMachine.AddCarryingObject(box.GetComponent<Rigidbody>());
                        }
                    };
                    animator.SetInteger("EmoteIndex", 24);
                    animator.SetTrigger("Emote");
                    if (carryingObject)
                    {
                        carryingObject.useGravity = true;
                    }
                    carryingObject = null;
                };
                SetDestination(vendingMachine.NavmeshPosition());
            }
        };
        animator.SetInteger("EmoteIndex", 19);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Loads trash into the trash car: emote 23 runs for 3 seconds, then NPCInteract is called on
    /// the trash car if one still exists.
    /// </summary>
    void StartLoadingTrashCar()
    {
        stopTime = 3f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (TrashCar.instance)
            {
                TrashCar.instance.NPCInteract();
            }
        };
        animator.SetInteger("EmoteIndex", 23);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Manager fuel order at the computer: emote 35 runs for 16 seconds, then the purchase is
    /// checked again, because the fuel level, the fuel truck and the computer can all change during
    /// the wait.
    /// </summary>
    void StartFuelOrder()
    {
        stopTime = 16f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            // Same conditions as the job search: fuel at or below 20 and no fuel truck present.
            if (computerPartMain && computerPartMain.NPCCanInteract() && station.fuel<=20f && !FuelCar.instance)
            {
                computerPartMain.NPCInteract();
                // Price per gallon, adjusted by an active discount event or, failing that, an
                // active increase event, which passes true to GetMultipliedValue.
                float fuelPrice = station.fuelPricePerGallonForOrder;
                if (EventManager.instance.IsEventActive(EventManager.EventType.GasolinePriceDiscount))
                {
                    fuelPrice = EventManager.instance.GetMultipliedValue(fuelPrice);
                }
                else if (EventManager.instance.IsEventActive(EventManager.EventType.GasolinePriceIncrease))
                {
                    fuelPrice = EventManager.instance.GetMultipliedValue(fuelPrice, true);
                }
                
                // The whole shortfall is ordered when either the balance or the station cash alone
                // covers it; otherwise half is ordered when either covers half. Example: maxFuel
                // 1000, fuel 10 and price 2 give a shortfall of 990 costing 1980. With 1500 in the
                // balance, the full order is rejected and half, 495 gallons for 990, is chosen.
                float missingFuel = station.maxFuel - station.fuel;
                float orderAmount = 0;
                if (MoneyUI.instance.targetCount >= missingFuel * fuelPrice || station.moneyInCash >= missingFuel * fuelPrice)
                {
                    orderAmount = missingFuel;
                }
                else if (MoneyUI.instance.targetCount >= missingFuel*0.5f * fuelPrice || station.moneyInCash >= missingFuel*0.5f * fuelPrice)
                {
                    orderAmount = missingFuel*0.5f;
                }

                // Orders of 5 gallons or less are dropped. This includes the case where neither
                // half nor full can be afforded (orderAmount stays 0).
                if (orderAmount > 5f)
                {
                    // Payment is taken only after SpawnFuelCar succeeds: from the balance if it
                    // alone covers the cost, otherwise from the station cash. The affordability
                    // test above ensures one of the two does.
                    float cost = orderAmount * fuelPrice;
                    if (station.SpawnFuelCar(orderAmount))
                    {
                        if (MoneyUI.instance.targetCount >= cost)
                        {
                            MoneyUI.instance.targetCount -= cost;
                        }
                        else if (station.moneyInCash >= cost)
                        {
                            station.moneyInCash -= cost;
                        }
                    }
                }
            }
        };
        animator.SetInteger("EmoteIndex", 35);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Inflates a car's tyres: emote 19 runs for 5.5 seconds, then NPCInteract is called on
    /// whichever car is at the point by then, if it accepts interaction.
    /// </summary>
    void StartInflating(InflatePoint inflatePoint)
    {
        stopTime = 5.5f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (inflatePoint.current && inflatePoint.current.NPCCanInteract())
            {
                inflatePoint.current.NPCInteract();
            }
        };
        animator.SetInteger("EmoteIndex", 19);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Collects a loose trash item after 5.5 seconds of emote 19, provided the item still exists.
    /// </summary>
    void StartPickingUpTrash(Pickable trash)
    {
        stopTime = 5.5f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (trash)
            {
                trash.NPCInteract();
            }
        };
        animator.SetInteger("EmoteIndex", 19);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// After 16 seconds at the computer, places 1 to 3 random grocery orders (the integer
    /// Random.Range excludes 4), provided the computer is still usable and the station still needs
    /// grocery. Each order is priced, adjusted by any grocery event, paid from the balance or else
    /// the station cash, and delivered by a new CargoMan. An order that neither source can cover
    /// alone is skipped.
    /// </summary>
    void StartGroceryOrder()
    {
        stopTime = 16f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (computerPartMain && computerPartMain.NPCCanInteract() && OrderManager.instance.IsStationNeedGrocery(station))
            {
                computerPartMain.NPCInteract();
                int orderCount = UnityEngine.Random.Range(1, 4);
                for (int i = 0; i < orderCount; i++)
                {
                    Order order = OrderManager.instance.GetRandomGroceryOrder();
                    // The quantity is addAmount clamped to at least 1. The
                    // cost is unit price times quantity, for example price 4 with addAmount 0
                    // costs 4.
                    int quantity = Mathf.Max(order.addAmount, 1);
                    float cost = order.price * quantity;
                    if (EventManager.instance.IsEventActive(EventManager.EventType.GroceryPriceDiscount))
                    {
                        cost = EventManager.instance.GetMultipliedValue(cost);
                    }
                    else if (EventManager.instance.IsEventActive(EventManager.EventType.GroceryPriceIncrease))
                    {
                        cost = EventManager.instance.GetMultipliedValue(cost, true);
                    }
                    if (MoneyUI.instance.targetCount >= cost || station.moneyInCash >= cost)
                    {
                        // Both payment branches set spawned, so every paid order gets its
                        // delivery.
                        bool spawned = false;
                        if (MoneyUI.instance.targetCount >= cost)
                        {
                            MoneyUI.instance.targetCount -= cost;
                            spawned = true;
                        }
                        else
                        {
                            station.moneyInCash -= cost;
                            spawned = true;
                        }

                        if (spawned)
                        {
                            // The courier spawns at the customer spawn point and receives the
                            // station, the order and the clamped quantity.
                            GameManager.instance.Spawn(GameManager.instance.cargoMan, station.customerSpawnPointReference.position, station.customerSpawnPointReference.rotation).GetComponent<CargoMan>().Initialize(station, order, quantity);
                        }
                    }
                }
            }
        };
        animator.SetInteger("EmoteIndex", 35);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Orders one restroom supply after 16 seconds at the computer. The flags captured at decision
    /// time pick the item in the order paper towel, soap, air freshener, with toilet paper as the
    /// fallback when none is set. No price event is applied here; the cost is price ×
    /// max(addAmount, 1), paid from the balance or else the station cash.
    /// </summary>
    void StartToiletStuffOrder(bool needPaperTowel, bool needSoap, bool needAirFreshener)
    {
        stopTime = 16f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (computerPartMain && computerPartMain.NPCCanInteract())
            {
                computerPartMain.NPCInteract();
                Order order = OrderManager.instance.GetToiletPaperOrder();
                if (needPaperTowel)
                {
                    order = OrderManager.instance.GetPaperTowelOrder();
                }
                else if (needSoap)
                {
                    order = OrderManager.instance.GetSoapOrder();
                }
                else if (needAirFreshener)
                {
                    order = OrderManager.instance.GetAirFreshenerOrder();
                }
                if (order != null)
                {
                    int quantity = Mathf.Max(order.addAmount, 1);
                    float cost = order.price * quantity;
                    if (MoneyUI.instance.targetCount >= cost || station.moneyInCash >= cost)
                    {
                        bool spawned = false;
                        if (MoneyUI.instance.targetCount >= cost)
                        {
                            MoneyUI.instance.targetCount -= cost;
                            spawned = true;
                        }
                        else
                        {
                            station.moneyInCash -= cost;
                            spawned = true;
                        }

                        if (spawned)
                        {
                            GameManager.instance.Spawn(GameManager.instance.cargoMan, station.customerSpawnPointReference.position, station.customerSpawnPointReference.rotation).GetComponent<CargoMan>().Initialize(station, order, quantity);
                        }
                    }
                }
            }
        };
        animator.SetInteger("EmoteIndex", 35);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Repairs the car at the repair point. The screw sound plays, emote 11 runs for 16 seconds,
    /// and NPCInteract is called on the car that is there when the timer ends. The facing direction
    /// has its height zeroed so the worker turns only around the vertical axis.
    /// </summary>
    void StartRepairing(RepairingPoint repairingPoint)
    {
        stopTime = 16f;
        SoundManager.instance.PlaySound(SoundManager.SoundType.Screw, transform.position + Vector3.up, 1f);
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (repairingPoint.current && repairingPoint.current.NPCCanInteract())
            {
                repairingPoint.current.NPCInteract();
            }
        };
        animator.SetInteger("EmoteIndex", 11);
        animator.SetTrigger("Emote");
        Vector3 dr = transform.position - repairingPoint.current.transform.position;
        dr.y = 0;
        transform.rotation = Quaternion.LookRotation(-dr);
    }

    /// <summary>
    /// Two-phase car wash. Phase one shows the first tool and plays emote 9 for 11 seconds, facing
    /// the car. Phase two swaps to the second tool, turns to the car again, plays emote 10 for 19
    /// seconds and aims the right-hand IK at a point 2 units above the car. At the end the car gets
    /// NPCInteract, the tools are hidden and the manual IK target is cleared.
    /// </summary>
    void StartWashing(ClearingPoint clearingPoint)
    {
        stopTime = 11f;
        OnStopTimeFinished = () =>
        {
            if (clearingPoint.current)
            {
                if (firstVisualItem)
                {
                    firstVisualItem.SetActive(false);
                }
                if (secondVisualItem)
                {
                    secondVisualItem.SetActive(true);
                }
                Vector3 dr = transform.position - clearingPoint.current.transform.position;
                dr.y = 0;
                transform.rotation = Quaternion.LookRotation(-dr);

                stopTime = 19f;
                OnStopTimeFinished = () =>
                {
                    currentTarget = null;
                    if (clearingPoint.current)
                    {
                        clearingPoint.current.NPCInteract();
                    }
                    if (firstVisualItem)
                    {
                        firstVisualItem.SetActive(false);
                    }
                    if (secondVisualItem)
                    {
                        secondVisualItem.SetActive(false);
                    }
                    if (GetComponentInChildren<HandIK>())
                    {
                        GetComponentInChildren<HandIK>().manualRightHandIK = null;
                    }
                };
                animator.SetInteger("EmoteIndex", 10);
                animator.SetTrigger("Emote");
                if (manualRightHandIk && GetComponentInChildren<HandIK>())
                {
                    Vector3 rr = clearingPoint.current.transform.position + Vector3.up * 2f - manualRightHandIk.position;
                    manualRightHandIk.rotation = Quaternion.LookRotation(rr);
                    GetComponentInChildren<HandIK>().manualRightHandIK = manualRightHandIk;
                }
            }
        };
        animator.SetInteger("EmoteIndex", 9);
        animator.SetTrigger("Emote");
        Vector3 dr2 = transform.position - clearingPoint.current.transform.position;
        dr2.y = 0;
        transform.rotation = Quaternion.LookRotation(-dr2);
        if (firstVisualItem)
        {
            firstVisualItem.SetActive(true);
        }
        if (secondVisualItem)
        {
            secondVisualItem.SetActive(false);
        }

    }

    /// <summary>
    /// Same pickup, carry and place sequence as TakeBoxToShelf, but for a loose grocery item
    /// carried by its own rigid body. The shelf receives it only if both the shelf and the item
    /// still exist.
    /// </summary>
    void TakeGroceryToShelf(GroceryObject box, Shelf shelf)
    {
        stopTime = 5.5f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (box && Pickable.current != box.GetComponent<Pickable>())
            {
                box.NPCInteract();
                carryingObject = box.rigid;
                carryingObject.useGravity = false;
                shelf.AssignedWorker = this;
                currentTarget = shelf;
                resetTimer = 20f;
                workerState = WorkerState.Placing;
                OnDestinationReached = () =>
                {
                    stopTime = 6f;
                    OnStopTimeFinished = () =>
                    {
                        currentTarget = null;
                        if (shelf && box)
                        {
                            shelf.AddCarryingObject(box.rigid);
                        }
                    };
                    animator.SetInteger("EmoteIndex", 24);
                    animator.SetTrigger("Emote");
                    if (carryingObject)
                    {
                        carryingObject.useGravity = true;
                    }
                    carryingObject = null;
                };
                SetDestination(shelf.NavmeshPosition());
            }
        };
        animator.SetInteger("EmoteIndex", 19);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Loose-grocery version of TakeBoxToVendingMachine, carrying the item's own rigid body.
    /// </summary>
    void TakeGroceryToVendingMachine(VendingMachine vendingMachine, GroceryObject box)
    {
        stopTime = 5.5f;
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (box && Pickable.current != box.GetComponent<Pickable>())
            {
                box.NPCInteract();
                carryingObject = box.rigid;
                carryingObject.useGravity = false;
                vendingMachine.AssignedWorker = this;
                currentTarget = vendingMachine;
                resetTimer = 20f;
                workerState = WorkerState.Placing;
                OnDestinationReached = () =>
                {
                    stopTime = 6f;
                    OnStopTimeFinished = () =>
                    {
                        currentTarget = null;
                        if (vendingMachine)
                        {
                            vendingMachine.AddCarryingObject(box.rigid);
                        }
                    };
                    animator.SetInteger("EmoteIndex", 24);
                    animator.SetTrigger("Emote");
                    if (carryingObject)
                    {
                        carryingObject.useGravity = true;
                    }
                    carryingObject = null;
                };
                SetDestination(vendingMachine.NavmeshPosition());
            }
        };
        animator.SetInteger("EmoteIndex", 19);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Fights a fire for 19 seconds: shows the second tool, turns toward the fire, plays emote 10
    /// and aims the right-hand IK at the fire. When the timer ends, the fire gets NPCInteract, the
    /// tools are hidden and the IK target is cleared. If the fire is already gone on arrival, the
    /// timer still runs, but the worker neither turns nor animates.
    /// </summary>
    void StartExtinguishing(Fire fire)
    {
        stopTime = 19f;
        OnStopTimeFinished = () =>
        {
            if (fire)
            {
                fire.NPCInteract();
            }
            if (firstVisualItem)
            {
                firstVisualItem.SetActive(false);
            }
            if (secondVisualItem)
            {
                secondVisualItem.SetActive(false);
            }

            if (GetComponentInChildren<HandIK>())
            {
                GetComponentInChildren<HandIK>().manualRightHandIK = null;
            }
        };
        if (firstVisualItem)
        {
            firstVisualItem.SetActive(false);
        }
        if (secondVisualItem)
        {
            secondVisualItem.SetActive(true);
        }
        if (fire)
        {
            Vector3 dr = transform.position - fire.transform.position;
            dr.y = 0;
            transform.rotation = Quaternion.LookRotation(-dr);
            animator.SetInteger("EmoteIndex", 10);
            animator.SetTrigger("Emote");
            if (manualRightHandIk && GetComponentInChildren<HandIK>())
            {
                Vector3 rr = fire.transform.position - manualRightHandIk.position;
                manualRightHandIk.rotation = Quaternion.LookRotation(rr);
                GetComponentInChildren<HandIK>().manualRightHandIK = manualRightHandIk;
            }
        }
    }

    /// <summary>
    /// Sit break of 60 / level units of stopTime, which Update also runs down faster with level. At
    /// level 2 with the default 0.5 addition, that is 30 units used at 2 per second, so 15 seconds.
    /// The chair body is kinematic while seated; afterwards the chair is released, the sitDelay
    /// clock restarts and EmoteIndex resets to -1.
    /// </summary>
    void StartSitting()
    {
        stopTime = 60f / Mathf.Max(level, 1f);
        OnStopTimeFinished = () =>
        {
            lastSittingTime = Time.time;
            currentTarget = null;
            if (chair)
            {
                chair.current = null;
                if (chair.GetComponent<Rigidbody>())
                {
                    chair.GetComponent<Rigidbody>().isKinematic = false;
                }
            }
            chair = null;
            animator.SetInteger("EmoteIndex", -1);
        };
        animator.SetInteger("EmoteIndex", 27);
        animator.SetTrigger("Emote");
        if (chair.GetComponent<Rigidbody>())
        {
            chair.GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    /// <summary>
    /// Warns a customer: the warn sound plays, emote 34 runs for 16 seconds, and NPCInteract is
    /// called on the customer at the end if it still accepts it. The flattened direction is checked
    /// for zero because LookRotation needs a non-zero vector.
    /// </summary>
    void StartWarning(StationCustomer npc)
    {
        stopTime = 16f;
        SoundManager.instance.PlaySound(SoundManager.SoundType.Warn, transform.position + Vector3.up, 0.3f);
        OnStopTimeFinished = () =>
        {
            currentTarget = null;
            if (npc && npc.NPCCanInteract())
            {
                npc.NPCInteract();
            }
        };
        animator.SetInteger("EmoteIndex", 34);
        animator.SetTrigger("Emote");
        Vector3 dr = transform.position - npc.transform.position;
        dr.y = 0;
        if (dr != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(-dr);
        }
    }

    /// <summary>
    /// Attaches a hired worker to its station. It registers in station.workers, stores pay, level,
    /// name and permissions, subscribes the nightly salary handler, enables the agent and starts
    /// wandering. A null or empty canDoList is replaced by type defaults if FillCanDoList has not
    /// run yet; after that, a null list leaves CanDo allowing every job.
    /// </summary>
    public void Initialize(StationManager stationManager, float dailyPayment, int level, string overrideName, Dictionary<CanDoType, bool> canDoList)
    {
        station = stationManager;
        station.workers.Add(this);
        this.dailyPayment = dailyPayment;
        this.level = level;
        this.overrideName = overrideName;
        CanDoList = canDoList;
        EnviroSkyMgr.instance.OnNightTime += Instance_OnNightTime;
        animator.Play("Idle");
        animator.SetBool("Idle", false);
        navMeshAgent.enabled = true;
        Wander();
    }

    /// <summary>
    /// Pays the daily salary each night from the balance, or else from the station cash; the two
    /// are never combined. Example: a salary of 100 with 60 in the balance and 50 in cash cannot be
    /// paid, so a notification is shown and the worker quits.
    /// </summary>
    private void Instance_OnNightTime()
    {
        float salary = dailyPayment;
        if (MoneyUI.instance.targetCount >= salary)
        {
            MoneyUI.instance.targetCount -= salary;
        }
        else if (station.moneyInCash >= salary)
        {
            station.moneyInCash -= salary;
        }
        else
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not enough money to pay salary"), NotificationType.Info);
            DoQuit();
        }
    }

    /// <summary>
    /// Undoes the registration from Initialize, so the station list and the night event no longer
    /// refer to this worker. The sky manager is checked first because it may already be gone.
    /// </summary>
    void OnDestroy()
    {
        if (station)
        {
            station.workers.Remove(this);
        }
        if (EnviroSkyMgr.instance != null)
        {
            EnviroSkyMgr.instance.OnNightTime -= Instance_OnNightTime;
        }
    }

    /// <summary>
    /// Only records the target. The end of the next throttled Update tick samples it onto the
    /// NavMesh and hands it to the agent, or warps there when no complete path exists.
    /// </summary>
    void SetDestination(Vector3 target)
    {
        currentDestination = target;
    }

    /// <summary>
    /// Sends the worker to the customer spawn point in the Quitting state, which the non-idle
    /// branch never resets. On arrival, a portal sound plays and the object is destroyed, which
    /// runs OnDestroy's clean-up.
    /// </summary>
    public void DoQuit()
    {
        workerState = WorkerState.Quitting;
        OnDestinationReached = () =>
        {
            SoundManager.instance.PlaySound(SoundManager.SoundType.Portal, station.customerSpawnPointReference.position, 1f);
            Destroy(gameObject);
        };
        SetDestination(station.customerSpawnPointReference.position);
    }

    /// <summary>
    /// Reports whether the worker moved more than 0.1 units over the last 0.2-second window.
    /// Between samples it returns the cached answer, so several calls in a frame agree.
    /// </summary>
    bool PositionChanged()
    {
        if (Time.time > lastPositionChangedCheckTime + 0.2f)
        {
            lastPositionChangedCheckTime = Time.time;
            _positionChanged = Vector3.Distance(transform.position, lastPosition) > 0.1f;
            lastPosition = transform.position;
        }
        return _positionChanged;
    }


    /// <summary>
    /// Keeps the carried object at a hold point 1.1 units up and 0.5 forward. Each step closes the
    /// fraction fixedDeltaTime × 20 of the gap, which is 0.4 at the default 50 Hz physics rate.
    /// </summary>
    void FixedUpdate()
    {
        if (carryingObject)
        {
            carryingObject.position = Vector3.Lerp(carryingObject.position, transform.position + Vector3.up * 1.1f + transform.forward * 0.5f, Time.fixedDeltaTime * 20f);
            carryingObject.rotation = Quaternion.Lerp(carryingObject.rotation, transform.rotation, Time.fixedDeltaTime * 20f);
            // Hand targets refresh at most every 0.4 seconds. They use the object's Left Hand IK
            // and Right Hand IK children when a left one exists, otherwise the object's own
            // transform for both hands.
            if (handIK && Time.fixedTime > lastHandIKCheckTime + 0.4f)
            {
                lastHandIKCheckTime = Time.fixedTime;
                if (carryingObject.transform.Find("Left Hand IK"))
                {
                    handIK.manualLeftHandIK = carryingObject.transform.Find("Left Hand IK");
                    handIK.manualRightHandIK = carryingObject.transform.Find("Right Hand IK");
                }
                else
                {
                    handIK.manualLeftHandIK = carryingObject.transform;
                    handIK.manualRightHandIK = carryingObject.transform;
                }
            }
        }
        else if (handIK && Time.fixedTime > lastHandIKCheckTime + 0.4f)
        {
            // With nothing carried, the manual hand targets are cleared on the same 0.4-second
            // cadence.
            lastHandIKCheckTime = Time.fixedTime;
            handIK.manualLeftHandIK = null;
            handIK.manualRightHandIK = null;
        }
    }

    /// <summary>
    /// Per-frame worker loop. It first looks for a station within 200 units if none is set. Then it
    /// refreshes the name tag, runs any timed action and gates the agent on animation. Only every
    /// updateDelay seconds does it run job selection or the watchdog, followed by destination
    /// handling and the arrival callback.
    /// </summary>
    void Update()
    {
        if (!station)
        {
            station = StationManager.GetNearest(transform.position, 200f);
            return;
        }
        // The name tag shows only an override name and is blank otherwise. It is rewritten on
        // every 60th frame only.
        if (Time.frameCount % 60 == 0 && nameText)
        {
            if (overrideName != null && overrideName.Length > 0)
            {
                nameText.text = overrideName;
            }
            else
            {
                nameText.text = "";
            }
        }

        // Timed actions tick every frame, ahead of the throttle, and scale with 1 + level ×
        // speedAdditionForLevel. A 16-second order therefore takes 8 seconds at level 2 with the
        // default 0.5.
        if (stopTime > 0f)
        {
            stopTime -= Time.deltaTime * (1f + level * speedAdditionForLevel);
            // The agent is re-enabled before the callback, so a callback that starts a new walk
            // finds it running. The callback may also set stopTime again to chain another phase.
            if (stopTime <= 0f)
            {
                if (navMeshAgent)
                {
                    navMeshAgent.enabled = true;
                }
                OnStopTimeFinished();
            }
            else
            {
                // During a timed action the agent is off so the worker can be positioned directly,
                // eased at deltaTime × 2 toward the first matching anchor. In order: the served
                // car's pump position at the worker's height, the claimed till while Idle or
                // Selling, the computer chair's manager spot while Ordering, or the chair seat
                // while Sitting. Otherwise the worker only turns toward currentDestination.
                if (navMeshAgent)
                {
                    navMeshAgent.enabled = false;
                }
                if (currentCar)
                {
                    Vector3 pumpPosition = currentCar.pumpPosition.position;
                    pumpPosition.y = transform.position.y;
                    transform.position = Vector3.Lerp(transform.position, pumpPosition, Time.deltaTime * 2f);
                    transform.rotation = Quaternion.Lerp(transform.rotation, currentCar.pumpPosition.rotation, Time.deltaTime * 2f);
                }
                else if (currentCashRegister && (workerState == WorkerState.Idle || workerState == WorkerState.Selling))
                {
                    transform.position = Vector3.Lerp(transform.position, currentCashRegister.cashierPositionReference.position, Time.deltaTime * 2f);
                    transform.rotation = Quaternion.Lerp(transform.rotation, currentCashRegister.cashierPositionReference.rotation, Time.deltaTime * 2f);
                }
                else if (computerPartMain && workerState == WorkerState.Ordering)
                {
                    transform.position = Vector3.Lerp(transform.position, computerPartMain.GetChair().managerPositionReference.position, Time.deltaTime * 2f);
                    transform.rotation = Quaternion.Lerp(transform.rotation, computerPartMain.GetChair().managerPositionReference.rotation, Time.deltaTime * 2f);
                }
                else if (chair && workerState == WorkerState.Sitting)
                {
                    transform.position = Vector3.Lerp(transform.position, chair.sitPositionForWorker.position, Time.deltaTime * 2f);
                    transform.rotation = Quaternion.Lerp(transform.rotation, chair.sitPositionForWorker.rotation, Time.deltaTime * 2f);
                }
                else if (currentDestination != Vector3.zero)
                {
                    Vector3 direction = (currentDestination - transform.position);
                    direction.y = 0;
                    if (direction != Vector3.zero)
                    {
                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime * 5);
                    }
                }
            }
            // Returning here means no job logic, path update or arrival check runs until the timer
            // expires.
            return;
        }

        // The agent comes back on after a timed action, but it is switched off again while
        // animator layer 0 is in a state tagged Disable. With the agent off, nothing below runs
        // this frame.
        if (navMeshAgent && !navMeshAgent.enabled)
        {
            navMeshAgent.enabled = true;
        }
        if (navMeshAgent && navMeshAgent.enabled)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Disable"))
            {
                navMeshAgent.enabled = false;
            }
        }
        if (!navMeshAgent.enabled)
        {
            return;
        }

        // The Idle animation plays whenever PositionChanged sees no movement. WorkSpeed uses the
        // same 1 + level × speedAdditionForLevel multiplier as the timers.
        animator.SetBool("Idle", !PositionChanged());
        float speedForAnimation = 1f;
        speedForAnimation += level * speedAdditionForLevel;
        animator.SetFloat("WorkSpeed", speedForAnimation);

        // Everything below runs only once per updateDelay: the job scan, the watchdog, the path
        // request and the arrival check.
        if (Time.time < lastUpdateTime + updateDelay)
        {
            return;
        }
        lastUpdateTime = Time.time;

        // An idle worker tries jobs in a fixed priority order for its type and stops at the first
        // one it can claim. Claiming sets the target, a 20 or 30 watchdog, a state, an arrival
        // callback and a destination, then returns. With no job found, the worker may look for a
        // chair and otherwise wanders.
        if (workerState == WorkerState.Idle)
        {
            #region Idle
            // Walking speed is 2 plus 0.35 per Worker Speed upgrade level. The run animation
            // starts at 3, first reached at upgrade level 3 (2 + 3 × 0.35 = 3.05), while level 2
            // gives 2.7 and still walks.
            float speed = 2;
            speed += UpgradeManager.instance.GetUpgradeLevel("Worker Speed") * 0.35f;
            animator.SetBool("Run", speed >= 3f);
            navMeshAgent.speed = speed;
            #region Pump
            if (workerType == WorkerType.Pump)
            {
                #region Fuel Car
                // Pump workers first serve the fuel truck when it exists, is free or already
                // theirs, and accepts interaction. At its navmesh point they play emote 23 for 4
                // seconds, then call NPCInteract on it.
                if (FuelCar.instance && CanDo(CanDoType.FillFuelTank))
                {
                    if (FuelCar.instance.AssignedWorker == null || FuelCar.instance.AssignedWorker == this)
                    {
                        if (FuelCar.instance.NPCCanInteract())
                        {
                            // Writing AssignedWorker makes other workers skip this object. The
                            // same free-or-mine test guards every job search below.
                            FuelCar.instance.AssignedWorker = this;
                            currentTarget = FuelCar.instance;
                            resetTimer = 20f;
                            workerState = WorkerState.Pumping;
                            OnDestinationReached = () =>
                            {
                                stopTime = 4f;
                                OnStopTimeFinished = () =>
                                {
                                    currentTarget = null;
                                    if (FuelCar.instance)
                                    {
                                        FuelCar.instance.NPCInteract();
                                    }
                                };
                                animator.SetInteger("EmoteIndex", 23);
                                animator.SetTrigger("Emote");
                            };
                            SetDestination(FuelCar.instance.navmeshPosition.position);
                            return;
                        }
                    }
                }
                #endregion

                #region Custom Cars
                // Customer cars are tried pump by pump, nearest pump first, measured to each
                // pump's reference point. A pump whose first fuel type is Electric needs the
                // FillElectric permission; any other pump needs FillFuel.
                List<Pump> pumps = station.pumps.OrderBy(x => Vector3.Distance(transform.position, x.pointReference.position)).ToList();
                for (int i = 0; i < pumps.Count; i++)
                {
                    Pump pump = pumps[i];
                    if (pump != null && pump.gasPump && pump.currentCar)
                    {
                        if (pump.currentCar.AssignedWorker == null || pump.currentCar.AssignedWorker == this)
                        {
                            if (pump.currentCar.NPCCanInteract() && (CanDo(CanDoType.FillElectric) && pump.gasPump.fuelTypes[0] == StationCar.FuelType.Electric || (pump.gasPump.fuelTypes[0] != StationCar.FuelType.Electric && CanDo(CanDoType.FillFuel))))
                            {
                                currentTarget = pump.currentCar;
                                resetTimer = 20f;
                                workerState = WorkerState.Pumping;
                                // currentCar makes Update ease the worker onto the car's pump
                                // position while the pumping timers run.
                                currentCar = pump.currentCar;
                                pump.currentCar.AssignedWorker = this;
                                OnDestinationReached = () =>
                                {
                                    StartPumping(pump);
                                };
                                // The worker walks to the car's door point unless a NavMesh point
                                // exists within 3 units of the car's pump position, in which case
                                // that point is used.
                                Vector3 destination = pump.currentCar.DoorNavmeshPosition();
                                if (pump.currentCar.pumpPosition && NavMesh.SamplePosition(pump.currentCar.pumpPosition.position, out var hit, 3f, NavMesh.AllAreas))
                                {
                                    destination = hit.position;
                                }
                                SetDestination(destination);
                                return;
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region Market
            else if (workerType == WorkerType.Market)
            {
                #region Sell
                // Market workers claim a till once and keep it. With no till, they claim the first
                // register that is free or already theirs and fall through to stocking in the same
                // tick. With a till that accepts interaction, they walk there and serve for 8.5
                // seconds of emote 16.
                if (CanDo(CanDoType.Sell))
                {
                    if (currentCashRegister)
                    {
                        if (currentCashRegister.NPCCanInteract())
                        {
                            currentTarget = currentCashRegister;
                            resetTimer = 20f;
                            workerState = WorkerState.Selling;
                            // The time is stamped when the walk starts and again after serving,
                            // which holds off box stocking for 15 seconds either way.
                            lastCashRegisterInteractTime = Time.time;
                            OnDestinationReached = () =>
                            {
                                stopTime = 8.5f;
                                OnStopTimeFinished = () =>
                                {
                                    currentTarget = null;
                                    if (currentCashRegister)
                                    {
                                        currentCashRegister.NPCInteract();
                                    }
                                    lastCashRegisterInteractTime = Time.time;
                                };
                                animator.SetInteger("EmoteIndex", 16);
                                animator.SetTrigger("Emote");
                            };
                            SetDestination(currentCashRegister.NavmeshPosition(false));
                            return;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < station.cashRegisters.Count; i++)
                        {
                            if (station.cashRegisters[i].AssignedWorker == null || station.cashRegisters[i].AssignedWorker == this)
                            {
                                station.cashRegisters[i].AssignedWorker = this;
                                currentCashRegister = station.cashRegisters[i];
                                break;
                            }
                        }
                    }
                }
                #endregion

                #region Boxes
                // Stocking starts only once 15 seconds have passed since the last till
                // interaction. Boxes are tried before loose grocery items.
                if (Time.time > lastCashRegisterInteractTime + 15f && CanDo(CanDoType.FillShelves))
                {
                    List<Box> boxes = Box.boxes;
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        var box = boxes[i];
                        if (box.order.spawnObject)
                        {
                            if (box.AssignedWorker == null || box.AssignedWorker == this)
                            {
                                // A box qualifies when its order spawns a grocery item and it lies
                                // free with gravity on (carried objects have it off). It must also
                                // not be Pickable.current, have a NavMesh point within 10 units,
                                // and be within 100 units of the station.
                                if (box.order.spawnObject.GetComponent<GroceryObject>() &&
                                    box.GetComponent<Rigidbody>().useGravity &&
                                    Pickable.current != box.GetComponent<Pickable>() &&
                                    NavMesh.SamplePosition(box.transform.position, out NavMeshHit boxHit, 10f, NavMesh.AllAreas) && Vector3.Distance(box.transform.position, station.transform.position) < 100f)
                                {
                                    var groceryData = GroceryManager.instance.GetGroceryData(box.order.spawnObject.GetComponent<GroceryObject>().groceryName);
                                    if (groceryData != null)
                                    {
                                        for (int j = 0; j < station.shelves.Count; j++)
                                        {
                                            Shelf shelf = station.shelves[j];
                                            if (shelf.cashierCanFill)
                                            {
                                                // A shelf with selectedItemIndex 0 or less accepts
                                                // any grocery. Otherwise the index is 1-based into
                                                // groceryDatas, so index 3 must match the name of
                                                // groceryDatas[2].
                                                if (shelf.selectedItemIndex <= 0 ||
                                                    GroceryManager.instance.groceryDatas[shelf.selectedItemIndex - 1].groceryName == groceryData.groceryName)
                                                {
                                                    // With no coolers at the station any shelf will do.
                                                    // With coolers, drinks only go to cooler shelves and
                                                    // other groceries only to non-cooler shelves.
                                                    if (station.GetCoolerCount() <= 0 ||
                                                        (groceryData.isDrink && shelf.isCooler) ||
                                                        (!groceryData.isDrink && !shelf.isCooler))
                                                    {
                                                        if (!shelf.IsFull() && shelf.CanAdd(groceryData))
                                                        {
                                                            box.AssignedWorker = this;
                                                            currentTarget = box;
                                                            resetTimer = 20f;
                                                            workerState = WorkerState.Taking;
                                                            OnDestinationReached = () =>
                                                            {
                                                                TakeBoxToShelf(box, shelf);
                                                            };
                                                            SetDestination(boxHit.position);
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // When no shelf fits, the box goes to the first vending
                                        // machine holding at most one item, provided the spawned
                                        // item may be added to a vending machine.
                                        for (int j = 0; j < VendingMachine.vendingMachines.Count; j++)
                                        {
                                            VendingMachine vendingMachine = VendingMachine.vendingMachines[j];
                                            if (vendingMachine.itemsInside.Count <= 1 && box.order.spawnObject && box.order.spawnObject.GetComponent<Pickable>().canAddToVendingMachine)
                                            {
                                                box.AssignedWorker = this;
                                                currentTarget = box;
                                                resetTimer = 20f;
                                                workerState = WorkerState.Taking;
                                                OnDestinationReached = () =>
                                                {
                                                    TakeBoxToVendingMachine(vendingMachine, box);
                                                };
                                                SetDestination(boxHit.position);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Loose grocery items follow the same shelf and vending machine rules. Items
                    // marked draggable are skipped.
                    List<GroceryObject> groceryObjects = GroceryObject.groceryObjects;
                    for (int i = 0; i < groceryObjects.Count; i++)
                    {
                        var box = groceryObjects[i];
                        if (box && !box.draggable)
                        {
                            if (box.AssignedWorker == null || box.AssignedWorker == this)
                            {
                                if (box.rigid && box.rigid.useGravity &&
                                    Pickable.current != box.GetComponent<Pickable>() &&
                                    NavMesh.SamplePosition(box.transform.position, out NavMeshHit boxHit, 10f, NavMesh.AllAreas) &&
                                    Vector3.Distance(box.transform.position, station.transform.position) < 100f)
                                {
                                    var groceryData = GroceryManager.instance.GetGroceryData(box.groceryName);
                                    if (groceryData != null)
                                    {
                                        for (int j = 0; j < station.shelves.Count; j++)
                                        {
                                            Shelf shelf = station.shelves[j];
                                            if (shelf.cashierCanFill)
                                            {
                                                if (shelf.selectedItemIndex <= 0 ||
                                                    GroceryManager.instance.groceryDatas[shelf.selectedItemIndex - 1].groceryName == groceryData.groceryName)
                                                {
                                                    if (station.GetCoolerCount() <= 0 ||
                                                        (groceryData.isDrink && shelf.isCooler) ||
                                                        (!groceryData.isDrink && !shelf.isCooler))
                                                    {
                                                        if (!shelf.IsFull() && shelf.CanAdd(groceryData))
                                                        {
                                                            box.AssignedWorker = this;
                                                            currentTarget = box;
                                                            resetTimer = 20f;
                                                            workerState = WorkerState.Taking;
                                                            OnDestinationReached = () =>
                                                            {
                                                                TakeGroceryToShelf(box, shelf);
                                                            };
                                                            SetDestination(boxHit.position);
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        for (int j = 0; j < VendingMachine.vendingMachines.Count; j++)
                                        {
                                            VendingMachine vendingMachine = VendingMachine.vendingMachines[j];
                                            if (vendingMachine.itemsInside.Count <= 1 && box.GetComponent<Pickable>().canAddToVendingMachine)
                                            {
                                                box.AssignedWorker = this;
                                                currentTarget = box;
                                                resetTimer = 20f;
                                                workerState = WorkerState.Taking;
                                                OnDestinationReached = () =>
                                                {
                                                    TakeGroceryToVendingMachine(vendingMachine, box);
                                                };
                                                SetDestination(boxHit.position);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region Wash
            else if (workerType == WorkerType.Wash)
            {
                #region Fire
                // Wash workers handle fires first. They claim the first fire that is free or
                // already theirs and has a NavMesh point within 10 units.
                if (CanDo(CanDoType.ExtinguishFire))
                {
                    List<Fire> fires = Fire.fires;
                    for (int i = 0; i < fires.Count; i++)
                    {
                        Fire fire = fires[i];
                        if (fire.AssignedWorker == null || fire.AssignedWorker == this)
                        {
                            if (NavMesh.SamplePosition(fire.transform.position, out NavMeshHit fireHit, 10f, NavMesh.AllAreas))
                            {
                                fire.AssignedWorker = this;
                                currentTarget = fire;
                                resetTimer = 20f;
                                workerState = WorkerState.Extinguishing;
                                OnDestinationReached = () =>
                                {
                                    StartExtinguishing(fire);
                                };
                                SetDestination(fireHit.position);
                                return;
                            }
                        }
                    }
                }
                #endregion

                #region Cars
                // A car is washed only while in the Clearing status. The walk target is the
                // NavMesh point nearest its first dirt patch with dirtyness above zero, so a car
                // with no dirt left is skipped.
                if (CanDo(CanDoType.WashCars))
                {
                    ClearingPoint[] clearingPoints = station.clearingPoints;
                    for (int i = 0; i < clearingPoints.Length; i++)
                    {
                        ClearingPoint clearingPoint = clearingPoints[i];
                        if (clearingPoint.current)
                        {
                            if (clearingPoint.current.AssignedWorker == null || clearingPoint.current.AssignedWorker == this)
                            {
                                if (clearingPoint.current.stationCarStatus == StationCarStatus.Clearing && clearingPoint.current.NPCCanInteract())
                                {
                                    Transform dirtTransform = null;
                                    foreach (Dirt dirt in clearingPoint.current.dirtyness.dirts)
                                    {
                                        if (dirt.dirtyness > 0)
                                        {
                                            dirtTransform = dirt.projector.transform;
                                            break;
                                        }
                                    }
                                    if (dirtTransform && NavMesh.SamplePosition(dirtTransform.position, out NavMeshHit hit, 10f, NavMesh.AllAreas))
                                    {
                                        clearingPoint.current.AssignedWorker = this;
                                        currentTarget = clearingPoint.current;
                                        resetTimer = 20f;
                                        workerState = WorkerState.Washing;
                                        OnDestinationReached = () =>
                                        {
                                            StartWashing(clearingPoint);
                                        };
                                        SetDestination(hit.position);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region Repair
            else if (workerType == WorkerType.Repair)
            {
                #region Repair Points
                // Repair workers serve cars in the Repairing status before cars waiting to be
                // inflated. Both jobs walk to the car's door point and use the Repairing state.
                if (CanDo(CanDoType.RepairTires))
                {
                    RepairingPoint[] repairingPoints = station.repairingPoints;
                    for (int i = 0; i < repairingPoints.Length; i++)
                    {
                        RepairingPoint repairingPoint = repairingPoints[i];
                        if (repairingPoint.current)
                        {
                            if (repairingPoint.current.AssignedWorker == null || repairingPoint.current.AssignedWorker == this)
                            {
                                if (repairingPoint.current.stationCarStatus == StationCarStatus.Repairing && repairingPoint.current.NPCCanInteract())
                                {
                                    repairingPoint.current.AssignedWorker = this;
                                    currentTarget = repairingPoint.current;
                                    resetTimer = 20f;
                                    workerState = WorkerState.Repairing;
                                    OnDestinationReached = () =>
                                    {
                                        StartRepairing(repairingPoint);
                                    };
                                    SetDestination(repairingPoint.current.DoorNavmeshPosition());
                                    return;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Inflate Points
                if (CanDo(CanDoType.InflateTires))
                {
                    InflatePoint[] inflatePoints = station.inflatePoints;
                    for (int i = 0; i < inflatePoints.Length; i++)
                    {
                        InflatePoint inflatePoint = inflatePoints[i];
                        if (inflatePoint.current)
                        {
                            if (inflatePoint.current.AssignedWorker == null || inflatePoint.current.AssignedWorker == this)
                            {
                                if (inflatePoint.current.stationCarStatus == StationCarStatus.Inflate && inflatePoint.current.NPCCanInteract())
                                {
                                    inflatePoint.current.AssignedWorker = this;
                                    currentTarget = inflatePoint.current;
                                    resetTimer = 20f;
                                    workerState = WorkerState.Repairing;
                                    OnDestinationReached = () =>
                                    {
                                        StartInflating(inflatePoint);
                                    };
                                    SetDestination(inflatePoint.current.DoorNavmeshPosition());
                                    return;
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region Clean
            else if (workerType == WorkerType.Clean)
            {
                #region Trash Car
                // Clean workers try jobs in this order: trash car, toilets, trash bins, dispenser
                // refills, loose trash, then floor cleanables.
                if (TrashCar.instance && CanDo(CanDoType.FillTrashCar))
                {
                    if (TrashCar.instance.AssignedWorker == null || TrashCar.instance.AssignedWorker == this)
                    {
                        if (TrashCar.instance.NPCCanInteract())
                        {
                            TrashCar.instance.AssignedWorker = this;
                            currentTarget = TrashCar.instance;
                            resetTimer = 20f;
                            workerState = WorkerState.Clearing;
                            OnDestinationReached = () =>
                            {
                                StartLoadingTrashCar();
                            };
                            SetDestination(TrashCar.instance.navmeshPosition.position);
                            return;
                        }
                    }
                }
                #endregion

                #region Toilets
                // A toilet is claimed through its dirtyness object while it is not all clear.
                // Cleaning takes 7.85 seconds of emote 21 with the third tool shown, after which
                // all tools are hidden.
                if (CanDo(CanDoType.CleanToilet))
                {
                    List<Toilet> toilets = station.toilets;
                    for (int i = 0; i < toilets.Count; i++)
                    {
                        Toilet toilet = toilets[i];
                        if (toilet.dirtyness.AssignedWorker == null || toilet.dirtyness.AssignedWorker == this)
                        {
                            if (!toilet.dirtyness.AllClear())
                            {
                                toilet.dirtyness.AssignedWorker = this;
                                currentTarget = toilet.dirtyness;
                                resetTimer = 20f;
                                workerState = WorkerState.Clearing;
                                OnDestinationReached = () =>
                                {
                                    stopTime = 7.85f;
                                    OnStopTimeFinished = () =>
                                    {
                                        currentTarget = null;
                                        if (toilet)
                                        {
                                            toilet.dirtyness.NPCInteract();
                                        }
                                        if (thirdVisualItem)
                                        {
                                            thirdVisualItem.SetActive(false);
                                        }
                                        if (secondVisualItem)
                                        {
                                            secondVisualItem.SetActive(false);
                                        }
                                        if (firstVisualItem)
                                        {
                                            firstVisualItem.SetActive(false);
                                        }
                                    };
                                    animator.SetInteger("EmoteIndex", 21);
                                    animator.SetTrigger("Emote");
                                    if (thirdVisualItem)
                                    {
                                        thirdVisualItem.SetActive(true);
                                    }
                                    if (secondVisualItem)
                                    {
                                        secondVisualItem.SetActive(false);
                                    }
                                    if (firstVisualItem)
                                    {
                                        firstVisualItem.SetActive(false);
                                    }
                                };
                                SetDestination(toilet.NavmeshPosition());
                                return;
                            }
                        }
                    }
                }
                #endregion

                #region TrashBin
                // Trash bins that accept interaction are emptied after 5 seconds of emote 19.
                if (CanDo(CanDoType.CleanTrashBins))
                {
                    List<TrashBin> trashBins = TrashBin.trashBins;
                    for (int i = 0; i < trashBins.Count; i++)
                    {
                        TrashBin trashBin = trashBins[i];
                        if (trashBin.AssignedWorker == null || trashBin.AssignedWorker == this)
                        {
                            if (trashBin.NPCCanInteract())
                            {
                                trashBin.AssignedWorker = this;
                                currentTarget = trashBin;
                                resetTimer = 20f;
                                workerState = WorkerState.Clearing;
                                OnDestinationReached = () =>
                                {
                                    stopTime = 5f;
                                    OnStopTimeFinished = () =>
                                    {
                                        currentTarget = null;
                                        if (trashBin)
                                        {
                                            trashBin.NPCInteract();
                                        }
                                    };
                                    animator.SetInteger("EmoteIndex", 19);
                                    animator.SetTrigger("Emote");
                                };
                                SetDestination(trashBin.NavmeshPosition());
                                return;
                            }
                        }
                    }
                }
                #endregion

                #region Dispensers
                // Refill runs use the same pickup, carry and place pattern as shelf stocking, with
                // the box contents choosing the dispenser list. An Equippable named Fragrance
                // Spray goes to an air freshener dispenser; otherwise the Pickable type Soap,
                // PaperTowel or ToiletPaper picks the matching list.
                if (CanDo(CanDoType.FillDispensers))
                {
                    List<Box> boxes = Box.boxes;
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        var box = boxes[i];
                        if (box.order.spawnObject)
                        {
                            if (box.AssignedWorker == null || box.AssignedWorker == this)
                            {
                                if (box.order.spawnObject.GetComponent<Pickable>() &&
                                    box.GetComponent<Rigidbody>().useGravity &&
                                    Pickable.current != box.GetComponent<Pickable>() &&
                                    NavMesh.SamplePosition(box.transform.position, out NavMeshHit boxHit, 10f, NavMesh.AllAreas))
                                {
                                    Equippable equippable = box.order.spawnObject.GetComponent<Equippable>();
                                    if (equippable)
                                    {
                                        if (equippable.itemName == "Fragrance Spray")
                                        {
                                            for (int j = 0; j < AirFreshenerDispenser.airFreshenerDispensers.Count; j++)
                                            {
                                                AirFreshenerDispenser dispenser = AirFreshenerDispenser.airFreshenerDispensers[j];
                                                // The dispenser's height is replaced by the
                                                // worker's, so the NavMesh sample within 5 units is
                                                // taken at the worker's floor level. The dispenser
                                                // must also accept interaction.
                                                Vector3 doorPos = dispenser.transform.position;
                                                doorPos.y = transform.position.y;
                                                if (NavMesh.SamplePosition(doorPos, out NavMeshHit dispenserHit, 5f, NavMesh.AllAreas))
                                                {
                                                    if (dispenser.NPCCanInteract())
                                                    {
                                                        box.AssignedWorker = this;
                                                        currentTarget = box;
                                                        resetTimer = 20f;
                                                        workerState = WorkerState.Taking;
                                                        OnDestinationReached = () =>
                                                        {
                                                            stopTime = 5.5f;
                                                            OnStopTimeFinished = () =>
                                                            {
                                                                currentTarget = null;
                                                                if (box && Pickable.current != box.GetComponent<Pickable>())
                                                                {
                                                                    box.NPCInteract();
                                                                    carryingObject = box.GetComponent<Rigidbody>();
                                                                    carryingObject.useGravity = false;
                                                                    dispenser.AssignedWorker = this;
                                                                    currentTarget = dispenser;
                                                                    resetTimer = 20f;
                                                                    workerState = WorkerState.Placing;
                                                                    OnDestinationReached = () =>
                                                                    {
                                                                        stopTime = 6f;
                                                                        OnStopTimeFinished = () =>
                                                                        {
                                                                            currentTarget = null;
                                                                            if (dispenser && box)
                                                                            {
                                                                                dispenser.AddCarryingObject(box.GetComponent<Rigidbody>());
                                                                            }
                                                                        };
                                                                        animator.SetInteger("EmoteIndex", 24);
                                                                        animator.SetTrigger("Emote");
                                                                        if (carryingObject)
                                                                        {
                                                                            carryingObject.useGravity = true;
                                                                        }
                                                                        carryingObject = null;
                                                                    };
                                                                    SetDestination(dispenserHit.position);
                                                                }
                                                            };
                                                            animator.SetInteger("EmoteIndex", 19);
                                                            animator.SetTrigger("Emote");
                                                        };
                                                        SetDestination(boxHit.position);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Pickable pickable = box.order.spawnObject.GetComponent<Pickable>();
                                        if (pickable.pickableType == PickableType.Soap)
                                        {
                                            // Soap refills follow the same sequence, using the
                                            // soap dispenser list.
                                            for (int j = 0; j < SoapDispenser.soapDispensers.Count; j++)
                                            {
                                                SoapDispenser dispenser = SoapDispenser.soapDispensers[j];
                                                Vector3 doorPos = dispenser.transform.position;
                                                doorPos.y = transform.position.y;
                                                if (NavMesh.SamplePosition(doorPos, out NavMeshHit dispenserHit, 5f, NavMesh.AllAreas))
                                                {
                                                    if (dispenser.NPCCanInteract())
                                                    {
                                                        box.AssignedWorker = this;
                                                        currentTarget = box;
                                                        resetTimer = 20f;
                                                        workerState = WorkerState.Taking;
                                                        OnDestinationReached = () =>
                                                        {
                                                            stopTime = 5.5f;
                                                            OnStopTimeFinished = () =>
                                                            {
                                                                currentTarget = null;
                                                                if (box && Pickable.current != box.GetComponent<Pickable>())
                                                                {
                                                                    box.NPCInteract();
                                                                    carryingObject = box.GetComponent<Rigidbody>();
                                                                    carryingObject.useGravity = false;
                                                                    dispenser.AssignedWorker = this;
                                                                    currentTarget = dispenser;
                                                                    resetTimer = 20f;
                                                                    workerState = WorkerState.Placing;
                                                                    OnDestinationReached = () =>
                                                                    {
                                                                        stopTime = 6f;
                                                                        OnStopTimeFinished = () =>
                                                                        {
                                                                            currentTarget = null;
                                                                            if (dispenser && box)
                                                                            {
                                                                                dispenser.AddCarryingObject(box.GetComponent<Rigidbody>());
                                                                            }
                                                                        };
                                                                        animator.SetInteger("EmoteIndex", 24);
                                                                        animator.SetTrigger("Emote");
                                                                        if (carryingObject)
                                                                        {
                                                                            carryingObject.useGravity = true;
                                                                        }
                                                                        carryingObject = null;
                                                                    };
                                                                    SetDestination(dispenserHit.position);
                                                                }
                                                            };
                                                            animator.SetInteger("EmoteIndex", 19);
                                                            animator.SetTrigger("Emote");
                                                        };
                                                        SetDestination(boxHit.position);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                        else if (pickable.pickableType == PickableType.PaperTowel)
                                        {
                                            // Paper towel refills follow the same sequence, using
                                            // the paper towel dispenser list.
                                            for (int j = 0; j < PaperTowelDispenser.paperTowelDispensers.Count; j++)
                                            {
                                                PaperTowelDispenser dispenser = PaperTowelDispenser.paperTowelDispensers[j];
                                                Vector3 doorPos = dispenser.transform.position;
                                                doorPos.y = transform.position.y;
                                                if (NavMesh.SamplePosition(doorPos, out NavMeshHit dispenserHit, 5f, NavMesh.AllAreas))
                                                {
                                                    if (dispenser.NPCCanInteract())
                                                    {
                                                        box.AssignedWorker = this;
                                                        currentTarget = box;
                                                        resetTimer = 20f;
                                                        workerState = WorkerState.Taking;
                                                        OnDestinationReached = () =>
                                                        {
                                                            stopTime = 5.5f;
                                                            OnStopTimeFinished = () =>
                                                            {
                                                                currentTarget = null;
                                                                if (box && Pickable.current != box.GetComponent<Pickable>())
                                                                {
                                                                    box.NPCInteract();
                                                                    carryingObject = box.GetComponent<Rigidbody>();
                                                                    carryingObject.useGravity = false;
                                                                    dispenser.AssignedWorker = this;
                                                                    currentTarget = dispenser;
                                                                    resetTimer = 20f;
                                                                    workerState = WorkerState.Placing;
                                                                    OnDestinationReached = () =>
                                                                    {
                                                                        stopTime = 6f;
                                                                        OnStopTimeFinished = () =>
                                                                        {
                                                                            currentTarget = null;
                                                                            if (dispenser && box)
                                                                            {
                                                                                dispenser.AddCarryingObject(box.GetComponent<Rigidbody>());
                                                                            }
                                                                        };
                                                                        animator.SetInteger("EmoteIndex", 24);
                                                                        animator.SetTrigger("Emote");
                                                                        if (carryingObject)
                                                                        {
                                                                            carryingObject.useGravity = true;
                                                                        }
                                                                        carryingObject = null;
                                                                    };
                                                                    SetDestination(dispenserHit.position);
                                                                }
                                                            };
                                                            animator.SetInteger("EmoteIndex", 19);
                                                            animator.SetTrigger("Emote");
                                                        };
                                                        SetDestination(boxHit.position);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                        else if (pickable.pickableType == PickableType.ToiletPaper)
                                        {
                                            // Toilet paper refills follow the same sequence, using
                                            // the toilet paper dispenser list.
                                            for (int j = 0; j < ToiletPaperDispenser.toiletPaperDispensers.Count; j++)
                                            {
                                                ToiletPaperDispenser dispenser = ToiletPaperDispenser.toiletPaperDispensers[j];
                                                Vector3 doorPos = dispenser.transform.position;
                                                doorPos.y = transform.position.y;
                                                if (NavMesh.SamplePosition(doorPos, out NavMeshHit dispenserHit, 5f, NavMesh.AllAreas))
                                                {
                                                    if (dispenser.NPCCanInteract())
                                                    {
                                                        box.AssignedWorker = this;
                                                        currentTarget = box;
                                                        resetTimer = 20f;
                                                        workerState = WorkerState.Taking;
                                                        OnDestinationReached = () =>
                                                        {
                                                            stopTime = 5.5f;
                                                            OnStopTimeFinished = () =>
                                                            {
                                                                currentTarget = null;
                                                                if (box && Pickable.current != box.GetComponent<Pickable>())
                                                                {
                                                                    box.NPCInteract();
                                                                    carryingObject = box.GetComponent<Rigidbody>();
                                                                    carryingObject.useGravity = false;
                                                                    dispenser.AssignedWorker = this;
                                                                    currentTarget = dispenser;
                                                                    resetTimer = 20f;
                                                                    workerState = WorkerState.Placing;
                                                                    OnDestinationReached = () =>
                                                                    {
                                                                        stopTime = 6f;
                                                                        OnStopTimeFinished = () =>
                                                                        {
                                                                            currentTarget = null;
                                                                            if (dispenser && box)
                                                                            {
                                                                                dispenser.AddCarryingObject(box.GetComponent<Rigidbody>());
                                                                            }
                                                                        };
                                                                        animator.SetInteger("EmoteIndex", 24);
                                                                        animator.SetTrigger("Emote");
                                                                        if (carryingObject)
                                                                        {
                                                                            carryingObject.useGravity = true;
                                                                        }
                                                                        carryingObject = null;
                                                                    };
                                                                    SetDestination(dispenserHit.position);
                                                                }
                                                            };
                                                            animator.SetInteger("EmoteIndex", 19);
                                                            animator.SetTrigger("Emote");
                                                        };
                                                        SetDestination(boxHit.position);
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Trash
                // Loose trash is collected only when TrashCan.HasNearest reports no trash can near
                // its rigid body position and the trash has a NavMesh point within 10 units.
                if (CanDo(CanDoType.CleanTrash))
                {
                    List<Pickable> pickables = Pickable.pickables;
                    for (int i = 0; i < pickables.Count; i++)
                    {
                        Pickable trash = pickables[i];
                        if (trash.pickableType == PickableType.Trash)
                        {
                            if (trash.AssignedWorker == null || trash.AssignedWorker == this)
                            {
                                if (trash.NPCCanInteract() && TrashCan.HasNearest(trash.rb.position) == false && NavMesh.SamplePosition(trash.transform.position, out NavMeshHit hit, 10f, NavMesh.AllAreas))
                                {
                                    trash.AssignedWorker = this;
                                    currentTarget = trash;
                                    resetTimer = 20f;
                                    workerState = WorkerState.Clearing;
                                    OnDestinationReached = () =>
                                    {
                                        StartPickingUpTrash(trash);
                                    };
                                    SetDestination(hit.position);
                                    return;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Cleaning Artifacts
                // Floor cleanables come from the station. On arrival, one of two animations is
                // picked at random.
                if (CanDo(CanDoType.CleanFloor))
                {
                    Cleanable[] cleanables = station.GetCleanables();
                    for (int i = 0; i < cleanables.Length; i++)
                    {
                        Cleanable cleanable = cleanables[i];
                        if (cleanable.AssignedWorker == null || cleanable.AssignedWorker == this)
                        {
                            if (cleanable.NPCCanInteract() && NavMesh.SamplePosition(cleanable.transform.position, out NavMeshHit hit, 10f, NavMesh.AllAreas))
                            {
                                cleanable.AssignedWorker = this;
                                currentTarget = cleanable;
                                resetTimer = 20f;
                                workerState = WorkerState.Clearing;
                                OnDestinationReached = () =>
                                {
                                    // The finish callback is assigned before stopTime here. Update
                                    // only calls it once the duration chosen below has run out.
                                    OnStopTimeFinished = () =>
                                    {
                                        currentTarget = null;
                                        if (cleanable)
                                        {
                                            cleanable.NPCInteract();
                                        }
                                        if (firstVisualItem)
                                        {
                                            firstVisualItem.SetActive(false);
                                        }
                                        if (secondVisualItem)
                                        {
                                            secondVisualItem.SetActive(false);
                                        }
                                        if (thirdVisualItem)
                                        {
                                            thirdVisualItem.SetActive(false);
                                        }
                                    };
                                    // Random.Range(0, 100) returns 0 to 99, so values 51 to 99 (49
                                    // chances in 100) give the 9-second emote 17 with the first
                                    // tool. The other 51 give the 9.5-second emote 20 with the
                                    // second tool.
                                    if (UnityEngine.Random.Range(0, 100) > 50)
                                    {
                                        stopTime = 9f;
                                        animator.SetInteger("EmoteIndex", 17);
                                        animator.SetTrigger("Emote");
                                        if (firstVisualItem)
                                        {
                                            firstVisualItem.SetActive(true);
                                        }
                                        if (secondVisualItem)
                                        {
                                            secondVisualItem.SetActive(false);
                                        }
                                        if (thirdVisualItem)
                                        {
                                            thirdVisualItem.SetActive(false);
                                        }
                                    }
                                    else
                                    {
                                        stopTime = 9.5f;
                                        animator.SetInteger("EmoteIndex", 20);
                                        animator.SetTrigger("Emote");
                                        if (secondVisualItem)
                                        {
                                            secondVisualItem.SetActive(true);
                                        }
                                        if (firstVisualItem)
                                        {
                                            firstVisualItem.SetActive(false);
                                        }
                                        if (thirdVisualItem)
                                        {
                                            thirdVisualItem.SetActive(false);
                                        }
                                    }
                                };
                                SetDestination(hit.position);
                                return;
                            }
                        }
                    }
                }
                #endregion
            }
            #endregion

            #region Manager
            else if (workerType == WorkerType.Manager)
            {
                #region Warning
                // Managers first warn the first customer that exists and accepts interaction, with
                // a 30 watchdog. The warning starts only if the customer still exists on arrival.
                if (CanDo(CanDoType.WarnCustomers))
                {
                    List<StationCustomer> stationCustomers = StationCustomer.stationCustomers;
                    for (int i = 0; i < stationCustomers.Count; i++)
                    {
                        var npc = stationCustomers[i];
                        if (npc && npc.NPCCanInteract())
                        {
                            npc.AssignedWorker = this;
                            currentTarget = npc;
                            resetTimer = 30f;
                            workerState = WorkerState.Warning;
                            OnDestinationReached = () =>
                            {
                                if (npc)
                                {
                                    StartWarning(npc);
                                }
                            };
                            SetDestination(npc.transform.position);
                            return;
                        }
                    }
                }
                #endregion

                #region Computer
                // Without a computer, the manager fetches one with ComputerPartMain.Get, registers
                // itself as its manager and ends the tick. With one, orders are placed only while
                // it is completed and accepts interaction.
                if (computerPartMain)
                {
                    if (computerPartMain.IsCompleted && computerPartMain.NPCCanInteract())
                    {
                        #region Order Fuel
                        // Fuel is ordered first, when the station holds 20 or less and no fuel
                        // truck exists.
                        if (station.fuel <= 20f && !FuelCar.instance && CanDo(CanDoType.OrderFuel))
                        {
                            computerPartMain.AssignedWorker = this;
                            currentTarget = computerPartMain;
                            resetTimer = 30f;
                            workerState = WorkerState.Ordering;
                            OnDestinationReached = () =>
                            {
                                StartFuelOrder();
                            };
                            SetDestination(computerPartMain.NavmeshPosition());
                            return;
                        }
                        #endregion

                        #region Order Grocery
                        if (CanDo(CanDoType.OrderGrocery))
                        {
                            // Grocery and restroom-supply orders wait while any CargoMan exists,
                            // so no new delivery is ordered while one is present.
                            if (CargoMan.cargoMans.Count <= 0 && OrderManager.instance.IsStationNeedGrocery(station))
                            {
                                computerPartMain.AssignedWorker = this;
                                currentTarget = computerPartMain;
                                resetTimer = 30f;
                                workerState = WorkerState.Ordering;
                                OnDestinationReached = () =>
                                {
                                    StartGroceryOrder();
                                };
                                SetDestination(computerPartMain.NavmeshPosition());
                                return;
                            }
                        }
                        #endregion

                        #region Order Toilet Stuff
                        if (CanDo(CanDoType.OrderToiletStuff))
                        {
                            // The four needs are captured now and passed to the order callback, so
                            // the item chosen reflects the state when the decision was made, not
                            // on arrival.
                            bool needPaperTowel = OrderManager.instance.IsStationNeedPaperTowel(station);
                            bool needToiletPaper = OrderManager.instance.IsStationNeedToiletPaper(station);
                            bool needSoap = OrderManager.instance.IsStationNeedSoap(station);
                            bool needAirFreshener = OrderManager.instance.IsStationNeedAirFreshener(station);
                            if (CargoMan.cargoMans.Count <= 0 && (needPaperTowel || needToiletPaper || needSoap || needAirFreshener))
                            {
                                computerPartMain.AssignedWorker = this;
                                currentTarget = computerPartMain;
                                resetTimer = 30f;
                                workerState = WorkerState.Ordering;
                                OnDestinationReached = () =>
                                {
                                    StartToiletStuffOrder(needPaperTowel, needSoap, needAirFreshener);
                                };
                                SetDestination(computerPartMain.NavmeshPosition());
                                return;
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    computerPartMain = ComputerPartMain.Get(transform.position);
                    if (computerPartMain)
                    {
                        computerPartMain.manager = this;
                        return;
                    }
                }
                #endregion
            }
            #endregion
            #endregion

            #region Chair
            // Any worker type that found no job reaches this check. Once sitDelay seconds have
            // passed since the last break, it claims a chair from Chair.Get by setting
            // chair.current, then walks there to sit.
            if (chair == null && Time.time > lastSittingTime + sitDelay)
            {
                chair = Chair.Get(transform.position);
                if (chair)
                {
                    chair.current = this;
                    currentTarget = chair;
                    resetTimer = 20f;
                    workerState = WorkerState.Sitting;
                    OnDestinationReached = () =>
                    {
                        StartSitting();
                    };
                    SetDestination(chair.NavmeshPosition());
                    return;
                }
            }
            #endregion

            #region Wander
            // Wandering starts only after the worker has stood still for wanderDelay. Each wander
            // rolls a new delay of 4 to 15 seconds.
            if (PositionChanged())
            {
                wanderTime = Time.time;
            }
            else
            {
                if (Time.time > wanderTime + wanderDelay)
                {
                    wanderTime = Time.time;
                    wanderDelay = UnityEngine.Random.Range(4f, 15f);
                    Wander();
                }
            }
            #endregion
        }
        else
        {
            // A busy worker never wanders, so its wander clock is kept current.
            wanderTime = Time.time;
            // The watchdog drops only while the worker stands in an Idle-tagged animation state,
            // so walking and animated work do not use it up. With 20 and an updateDelay of 0.5, 40
            // such ticks release the job.
            if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle"))
            {
                resetTimer -= updateDelay;
            }
            if (currentTarget == null || resetTimer <= 0f)
            {
                // Quitting is exempt so the worker keeps heading out. Any other job ends by
                // dropping a carried object back to physics and returning to Idle.
                if (workerState != WorkerState.Quitting)
                {
                    if (carryingObject)
                    {
                        carryingObject.useGravity = true;
                        carryingObject = null;
                    }
                    workerState = WorkerState.Idle;
                }
            }
        }

        // The stored destination is snapped to the NavMesh within 10 units. If the agent is off
        // the mesh or cannot compute a complete path, the worker is warped there. Otherwise the
        // agent gets a new destination when its current one differs from the stored one.
        if (currentDestination != Vector3.zero)
        {
            if (NavMesh.SamplePosition(currentDestination, out NavMeshHit destinationHit, 10f, NavMesh.AllAreas))
            {
                if (!navMeshAgent.isOnNavMesh || !navMeshAgent.CalculatePath(destinationHit.position, path) || path.status != NavMeshPathStatus.PathComplete)
                {
                    navMeshAgent.Warp(destinationHit.position);
                }
                else
                {
                    if (navMeshAgent.destination != currentDestination)
                    {
                        navMeshAgent.SetDestination(destinationHit.position);
                    }
                }
            }
        }

        // Arrival means the agent has no active path. The target and destination are cleared
        // before the callback runs, and the callback is nulled afterwards. A handler must
        // therefore not assign OnDestinationReached directly; steps needing a second walk assign
        // it from a stop-time callback instead.
        if (!AgentActive())
        {
            if (OnDestinationReached != null)
            {
                currentTarget = null;
                currentDestination = Vector3.zero;
                OnDestinationReached();
                OnDestinationReached = null;
            }
        }
    }

    /// <summary>
    /// True while the agent has a path or is computing one and is still farther from its
    /// destination than the stopping distance. A worker with no path at all counts as arrived.
    /// </summary>
    bool AgentActive()
    {
        return (navMeshAgent.hasPath || navMeshAgent.pathPending) && Vector3.Distance(navMeshAgent.destination, transform.position) > navMeshAgent.stoppingDistance;
    }

    /// <summary>
    /// Picks a random NavMesh point around the worker's usual post. Market workers use 10 units
    /// around their till and managers 10 around their computer. Washers, pump, cleaning and repair
    /// workers use 6 around their station wait point, and anyone else uses 40 around the station
    /// itself.
    /// </summary>
    void Wander()
    {
        if (workerType == WorkerType.Market && currentCashRegister)
        {
            SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent, currentCashRegister.NavmeshPosition(false), 10f));
        }
        else if (workerType == WorkerType.Wash)
        {
            SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent, station.washerWaitPositionReference.position, 6f));
        }
        else if (workerType == WorkerType.Pump)
        {
            SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent, station.pumperWaitPositionReference.position, 6f));
        }
        else if (workerType == WorkerType.Clean)
        {
            SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent, station.cleanerWaitPositionReference.position, 6f));
        }
        else if (workerType == WorkerType.Repair)
        {
            SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent, station.repairManWaitPositionReference.position, 6f));
        }
        else if (workerType == WorkerType.Manager && computerPartMain)
        {
            SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent, computerPartMain.NavmeshPosition(), 10f));
        }
        else
        {
            SetDestination(NavmeshExtension.RandomNavmeshLocation(navMeshAgent, station.transform.position, 40f));
        }
    }
}
