/*
 * A customer vehicle at a fuel station drives itself along waypoints, parks at a pump to be
 * fuelled, and may then visit an inflate, wash or repair point before leaving. Each service is
 * paid for as it finishes. Initialize resets the per-visit state and claims a pump for the car's
 * fuel type. Each physics step, FixedUpdate calls CheckTarget, a state machine on stationCarStatus
 * that picks motor, steering and brake values and moves targetTransform through child transforms
 * of the pump or manager; FixedUpdate then applies those values to the wheel colliders. The player
 * attaches or removes a pump hand through Usable, Interact and Hold, and workers act through
 * NPCCanInteract and NPCInteract. A visit ends by deactivating the GameObject, and OnDisable then
 * releases the pump, the hand and the auto-wash point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GleyTrafficSystem;
using UnityEngine.AI;
using SUPERCharacter;
using EPOOutline;
using UnityEngine.Localization.Settings;

public class StationCar : MonoBehaviour, IInteractable, NPCIInteractable
{
    /// <summary>
    /// A group of renderers whose material slot `index` is replaced by the tinted material
    /// Initialize builds. The first group's first renderer also supplies the source material, and
    /// its visibility decides whether CheckTarget may force-move the car.
    /// </summary>
    [System.Serializable]
    public class ColorTarget
    {
        public MeshRenderer[] meshRenderers;
        public int index;
    }
    /// <summary>
    /// Initialize asks the manager for a pump of this type. Electric fuelling is charged at
    /// electricPrice and adds to the bills' electric usage; the other types drain the manager's
    /// fuel instead.
    /// </summary>
    [System.Serializable]
    public enum FuelType
    {
        Regular, MidGrade, Premium, Electric
    };
    /// <summary>
    /// FixedUpdate applies curSteering to axles flagged steering, and motor and brake torque to
    /// axles flagged motor.
    /// </summary>
    public List<AxleInfo> axleInfos;
    public Transform centerOfMass;
    /// <summary>
    /// Initialize halves this from baseMaxMotorTorque while any tire is damaged, so a car with a
    /// flat drives with half the torque.
    /// </summary>
    public float maxMotorTorque = 60f;
    /// <summary>
    /// Captured from maxMotorTorque only while still zero, so a halved value from one visit is
    /// never taken as the base on a later visit.
    /// </summary>
    float baseMaxMotorTorque;
    /// <summary>
    /// Used instead of maxMotorTorque when the car faces its target and is 12 units or closer, so
    /// it slows on the final approach.
    /// </summary>
    public float slowMotorTorque = 30f;
    public float brakeTorque = 1000f;
    /// <summary>
    /// Scaled by a steer factor between 0 and 1.5 in CheckTarget, so the wheels can turn up to one
    /// and a half times this angle.
    /// </summary>
    public float maxSteeringAngle;
    VehicleLightsComponent lightsComponent;
    bool brake;
    Rigidbody rb;
    /// <summary>
    /// The waypoint the car is heading to. Stable, CheckTarget and FixedUpdate all measure their
    /// distances to it, and while it is null CheckTarget only brakes.
    /// </summary>
    public Transform targetTransform;
    public StationCarStatus stationCarStatus;
    public Transform[] ropePositionTransforms;
    /// <summary>
    /// While the target is more than 20 units away the large trigger is on; between 3.5 and 20
    /// units only the small one is. Either one feeds OnTriggerEnter, which records the obstacle.
    /// </summary>
    public Collider frontTrigger;
    public Collider frontTriggerSmall;
    public FuelType fuelType;
    /// <summary>
    /// Set once the last entry waypoint of a service is passed. The next arrival, at the service
    /// point's own positionReference, then switches the car into the service state.
    /// </summary>
    bool goDirect;
    public Transform steeringWheelTransform;
    public Transform exitPositionTransform;
    public Transform enterPositionTransform;
    public Transform leanPositionTransform;
    public Transform sitPositionTransform;
    public Transform pumpPosition;
    public Outlinable bodyOutline;
    /// <summary>
    /// Its x size is widened to 3 while the car is parked for washing or inflating, and set back to
    /// baseNavmeshObstacleXSize when it leaves or is reinitialized.
    /// </summary>
    NavMeshObstacle navMeshObstacle;
    float baseNavmeshObstacleXSize;
    /// <summary>
    /// Index of the current child under whichever waypoint parent the state uses. Each arrival adds
    /// one to it, and each change of state sets it back to 0.
    /// </summary>
    int currentPointIndexOnManager;

    StationManager currentManager;
    /// <summary>
    /// Time spent braking behind an obstacle. Once it passes 7.5 seconds the car reverses instead.
    /// </summary>
    float obstacleTime;
    float obstacleTimeLockDelay = 2f;
    /// <summary>
    /// Counts down after the obstacle has gone, so the car keeps braking for obstacleTimeLockDelay
    /// seconds before it drives on.
    /// </summary>
    float obstacleTimeLock;
    public Vector3 inverseTransformPoint;
    public float angleBetweenVectors;
    /// <summary>
    /// Seconds the car has been moving slower than 0.8 while not kinematic. CheckTarget deactivates
    /// the car when this passes the timeout for its state.
    /// </summary>
    float cannotMoveTime;
    /// <summary>
    /// The pump claimed in Initialize. Its currentCar points back to this car until the car leaves
    /// or is disabled.
    /// </summary>
    public Pump curPump;
    /// <summary>
    /// The hand attached to this car. Fuelling only counts while it is set and activated.
    /// </summary>
    PumpHand curPumpHand;

    /// <summary>
    /// Fuel still to deliver. Initialize sets it to 0, and arriving at the pump sets it to an
    /// integer from 35 to 59. While filling it drops by fixedDeltaTime times the pump's speed
    /// multiplier.
    /// </summary>
    public float requiredFuel = 10f;
    /// <summary>
    /// The amount drawn at the pump. The payout and the percentage are both scaled against it.
    /// </summary>
    float requiredFuelBase;
    /// <summary>
    /// Turns every mesh collider convex, including those on inactive children, because Unity only
    /// supports convex mesh colliders on a non-kinematic rigidbody.
    /// </summary>
    private void Awake()
    {
        MeshCollider[] colliders = GetComponentsInChildren<MeshCollider>(true);
        foreach (MeshCollider col in colliders)
        {
            col.convex = true;
        }
    }
    void Start()
    {
        navMeshObstacle = GetComponent<NavMeshObstacle>();
        if (navMeshObstacle)
        {
            baseNavmeshObstacleXSize = navMeshObstacle.size.x;
        }
        audioSource = GetComponent<AudioSource>();
        dirtyness = GetComponent<Dirtyness>();        
        // Reads the Rigidbody directly, because rb is only cached a few lines further down.
        GetComponent<Rigidbody>().centerOfMass = centerOfMass.localPosition;
        lightsComponent = gameObject.GetComponent<VehicleLightsComponent>();
        lightsComponent.Initialize();
        rb = GetComponent<Rigidbody>();
        // Replaces the inspector value with the child named "Steering Wheel"; FixedUpdate checks
        // it for null before it rotates it.
        steeringWheelTransform = transform.Find("Steering Wheel");
        // Collects every child mesh renderer into the outline but keeps it hidden; it is only
        // shown while one of the pump tutorials runs.
        if (bodyOutline)
        {
            bodyOutline.AddAllChildRenderersToRenderingList(RenderersAddingMode.MeshRenderer, true);
            bodyOutline.enabled = false;
        }
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.PutPumpToVehicle).OnStartAction += OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.PutPumpToVehicle).OnCompleteAction += OnTutorialComplete;

            TutorialManager.instance.GetTutorial(TutorialType.TakePumpFromVehicle).OnStartAction += OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.TakePumpFromVehicle).OnCompleteAction += OnTutorialComplete;

            // The tutorial's start event has already fired if it was running before this car
            // existed, so the outline is switched on straight away.
            if (TutorialManager.instance.IsActive(TutorialType.PutPumpToVehicle) || TutorialManager.instance.IsActive(TutorialType.TakePumpFromVehicle))
            {
                OnTutorialStart();
            }
        }
        WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();
        foreach(WheelCollider wheel in wheels)
        {
            wheel.gameObject.layer = 15;
        }
    }
    /// <summary>
    /// True only while fuel is still needed, an activated hand is attached and the manager is open.
    /// CheckTarget fuels only while this holds, and Interact and canPut refuse a new hand while it
    /// does.
    /// </summary>
    public bool filling
    {
        get
        {
            return requiredFuel > 0f && curPumpHand && curPumpHand.activated && currentManager.isOpen;
        }
    }
    /// <summary>
    /// Samples the navmesh within 10 units of a point 1 unit to the car's left of the door. It
    /// falls back to the door position if nothing is found, and to the car position if there is no
    /// door.
    /// </summary>
    public Vector3 DoorNavmeshPosition()
    {
        if (door)
        {
            if (NavMesh.SamplePosition(door.transform.position + (-transform.right * 1.0f), out NavMeshHit hit, 10f, NavMesh.AllAreas))
            {
                return hit.position;
            }
            else
            {
                return door.position;
            }
        }
        else
        {
            return transform.position;
        }
    }
    /// <summary>
    /// Restarts the car for a new visit. It clears payouts, fuel, the worker, the obstacle and wash
    /// progress, claims a pump, repaints the body and seats a new customer. It has to run before
    /// the car drives, because CheckTarget dereferences currentManager and curPump.
    /// </summary>
    public void Initialize(StationManager manager)
    {
        cannotMoveTime = 0f;
        stationCarStatus = StationCarStatus.Entering;
        payout = 0f;
        payoutAdded = false;
        predictedPayout = 0f;
        requiredFuel = 0f;
        requiredFuelBase = 0f;
        autoClearLerpAmount = 0f;
        AssignedWorker = null;
        fire = null;
        // Each visit draws its own delay between 0.75 and 2 seconds, so cars that were blocked at
        // the same moment generally set off at different times.
        obstacleTimeLockDelay = Random.Range(0.75f, 2f);
        goDirect = false;
        wateredAmount = 0f;
        currentManager = manager;
        currentPointIndexOnManager = 0;

        // A previous visit may have ended while the car was parked kinematic, so physics is turned
        // back on here.
        if (rb)
        {
            rb.isKinematic = false;
        }
        obstacle = null;
        // Undoes any widening from a wash or inflate stop in an earlier visit.
        if (navMeshObstacle)
        {
            Vector3 temp = navMeshObstacle.size;
            temp.x = baseNavmeshObstacleXSize;
            navMeshObstacle.size = temp;
        }
        // If the station has no pump of this fuel type, the car deactivates at once and the rest
        // of the setup is skipped.
        Pump pump = currentManager.GetPump(fuelType);
        if(pump != null)
        {
            curPump = pump;
            curPump.currentCar = this;
        }
        else
        {
            gameObject.SetActive(false);
            return;
        }
        // Repair parts and tires are reset before AllInflated is asked below, so the torque
        // reflects this visit's damage.
        repairables = GetComponentsInChildren<Repairable>();
        foreach (Repairable repairable in repairables)
        {
            repairable.OnReset();
        }
        inflatables = GetComponentsInChildren<Inflatable>();
        foreach (Inflatable inflatable in inflatables)
        {
            inflatable.OnReset();
        }

        if (baseMaxMotorTorque == 0f)
        {
            baseMaxMotorTorque = maxMotorTorque;
        }
        // For example, with a base of 60 and one damaged tire, the car drives with 30 until the
        // next Initialize.
        if (!AllInflated())
        {
            maxMotorTorque = baseMaxMotorTorque / 2f;
        }
        else
        {
            maxMotorTorque = baseMaxMotorTorque;
        }

        // Entry starts at child 0 of the pump's entry waypoint parent.
        targetTransform = curPump.enterPositionReferencesForCar.GetChild(currentPointIndexOnManager);
        // One new material is cloned from the first target's slot and given a random HSV colour
        // and metallic value. All targets share it, and Update later drives its smoothness. Any
        // exception, such as a bad slot index, is logged and leaves the existing materials in
        // place.
        if (colorTargets.Length > 0)
        {
            try
            {
                Color color = Random.ColorHSV();
                mat = new Material(colorTargets[0].meshRenderers[0].sharedMaterials[colorTargets[0].index]);
                mat.color = color;
                mat.SetColor("_BaseColor", color);
                mat.SetFloat("_Metallic", Random.Range(0f, 1f));
                mat.name = "GeneratedMaterial";
                for (int i = 0; i < colorTargets.Length; i++)
                {
                    int ind = colorTargets[i].index;
                    foreach (MeshRenderer meshRenderer in colorTargets[i].meshRenderers)
                    {
                        Material[] matArray = meshRenderer.sharedMaterials;
                        matArray[ind] = mat;
                        meshRenderer.sharedMaterials = matArray;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.StackTrace + " " + e.Message);
            }
        }
        // The prefab index is chosen once per visit. SpawnCustomer reuses it if it has to replace
        // a missing customer.
        customerSpawnIndex = Random.Range(0, currentManager.stationCustomerObjects.Length);
        // The previous visit's customer is hidden before a new one is spawned.
        if (customer)
        {
            customer.gameObject.SetActive(false);
        }
        // The customer is parented to the seat so it rides along with the car, and it plays the
        // sitting animation.
        customer = GameManager.instance.Spawn(currentManager.stationCustomerObjects[customerSpawnIndex], sitPositionTransform.position, sitPositionTransform.rotation).GetComponent<StationCustomer>();
        customer.transform.SetParent(sitPositionTransform, true);
        customer.GetComponentInChildren<Animator>().Play("Sitting");

        // The headlights are set to match night or day only when the visit starts.
        if (transform.Find("Lights"))
        {
            transform.Find("Lights").gameObject.SetActive(EnviroSkyMgr.instance.IsNight());
        }
    }
    void OnTutorialStart()
    {
        if (bodyOutline)
        {
            bodyOutline.enabled = true;
        }
    }
    void OnTutorialComplete()
    {
        if (bodyOutline)
        {
            bodyOutline.enabled = false;
        }
    }
    /// <summary>
    /// Runs whenever the car is deactivated, which is how every ending in this class removes it. It
    /// resets the UI, the pump, the hand, any forced move and the auto-wash machine.
    /// </summary>
    private void OnDisable()
    {
        if (customer)
        {
            customer.gameObject.SetActive(false);
        }
        // A nonzero t means Hold was partway through a press. Disabling stops that coroutine, so
        // the slider is cleared here.
        if(t > 0f)
        {
            UIManager.instance.interactionSlider.value = 0f;
        }
        // The pump is released only if it has not already been handed to another car.
        if (curPump != null && curPump.currentCar == this)
        {
            curPump.currentCar = null;
        }
        if (curPumpHand)
        {
            curPumpHand.OnDeactived();
            curPumpHand = null;
        }
        // A forced move cut short by the removal gives the colliders it switched off back.
        if (movedColliders != null)
        {
            foreach (Collider col in movedColliders)
            {
                col.enabled = true;
            }
            movedColliders = null;
        }
        // The wash animation and sound are stopped only when this car is the one the auto-wash
        // point is serving.
        if(autoClearingPoint != null)
        {
            if (autoClearingPoint.current == this)
            {
                if (autoClearingPoint.animator)
                {
                    autoClearingPoint.animator.SetBool("Active", false);
                }
                if (autoClearingPoint.audioSource)
                {
                    autoClearingPoint.audioSource.Stop();
                }
            }
        }
    }
    private void OnDestroy()
    {
        // Subscribed once in Start, so a pooled car keeps its handlers until it is destroyed.
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.PutPumpToVehicle).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.PutPumpToVehicle).OnCompleteAction -= OnTutorialComplete;

            TutorialManager.instance.GetTutorial(TutorialType.TakePumpFromVehicle).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.TakePumpFromVehicle).OnCompleteAction -= OnTutorialComplete;
        }
    }
    /// <summary>
    /// True once the car is within 5 cm of its target. SpawnCustomer waits for this before seating
    /// the customer.
    /// </summary>
    public bool Stable()
    {
        return rb && targetTransform && Vector3.Distance(rb.position, targetTransform.position) < 0.05f;
    }
    /// <summary>
    /// Waits until the car settles at the pump, respawns the customer if it is gone, and then
    /// initializes it. If the customer cannot be initialized, both the customer and the car are
    /// deactivated and the visit ends.
    /// </summary>
    IEnumerator SpawnCustomer()
    {
        yield return new WaitUntil(() => Stable());
        if (!customer)
        {
            customer = GameManager.instance.Spawn(currentManager.stationCustomerObjects[customerSpawnIndex], sitPositionTransform.position, sitPositionTransform.rotation).GetComponent<StationCustomer>();
            customer.transform.SetParent(sitPositionTransform, true);
            customer.GetComponentInChildren<Animator>().Play("Sitting");
        }
        if (!customer || !customer.GetComponent<StationCustomer>().Initialize(currentManager, this))
        {
            if (customer)
            {
                customer.gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
            yield break;
        }
        TutorialManager.instance.Complete(TutorialType.WaitForCustomer);
    }
    // The colliders a forced move has switched off, until it switches them on again.
    List<Collider> movedColliders;
    /// <summary>
    /// Glides the rigidbody straight to a point with every collider switched off, so it passes
    /// through whatever was blocking it. If the target is lower the car keeps its height; otherwise
    /// it aims 1 unit above. For example, from y 5 a target at y 3 stays at 5, while a target at y
    /// 7 becomes 8.
    /// </summary>
    IEnumerator MoveTarget(Vector3 target)
    {
        List<Collider> cols = movedColliders = new List<Collider>();
        foreach (Collider col in GetComponentsInChildren<Collider>())
        {
            col.enabled = false;
            cols.Add(col);
        }
        // This local t hides the field t, so the Hold progress and the slider reset in OnDisable
        // are not affected.
        float t = 0f;
        Vector3 startPos = rb.position;
        if(target.y < startPos.y)
        {
            target.y = startPos.y;
        }
        else
        {
            target.y += 1;
        }
        // Vector3.Lerp clamps at 1. The car therefore reaches the target after one second of fixed
        // steps and then holds there for the second second; with a 0.02 step that is 50 moving
        // steps and 50 holding steps.
        while (t < 2f)
        {
            t += Time.fixedDeltaTime;
            rb.position = Vector3.Lerp(startPos, target, t);
            yield return new WaitForFixedUpdate();
        }
        // Clearing the obstacle lets CheckTarget leave the blocked branch and drive again.
        obstacle = null;
        foreach (Collider col in cols)
        {
            col.enabled = true;
        }
        movedColliders = null;
    }
    /// <summary>
    /// Runs once per physics step from FixedUpdate. It updates the stuck timer, engine volume and
    /// fuelling, then either handles an obstacle, steers toward the target, or on arrival advances
    /// the waypoint or state. Slope flags adjust the motor and brake at the end.
    /// </summary>
    void CheckTarget()
    {
        bool downSlope = false;
        bool upSlope = false;
        if(targetTransform)
        {
            if (!rb.isKinematic)
            {
                // Slow movement builds up cannotMoveTime. The limit is 15 seconds near the start
                // of entry (index below 2), 10 seconds while exiting and 30 seconds otherwise. For
                // example, a car stuck at entry index 1 for just over 15 seconds is deactivated.
                if (rb.velocity.magnitude < 0.8f)
                {
                    cannotMoveTime += Time.fixedDeltaTime;
                    float stuckTimeout = 30f;
                    if (stationCarStatus == StationCarStatus.Entering && currentPointIndexOnManager < 2)
                    {
                        stuckTimeout = 15f;
                    }
                    else if (stationCarStatus == StationCarStatus.Exiting)
                    {
                        stuckTimeout = 10f;
                    }
                    if (cannotMoveTime > stuckTimeout)
                    {
                        gameObject.SetActive(false);
                    }
                }
                else
                {
                    cannotMoveTime = 0f;
                }
            }
            else
            {
                // A kinematic car is parked on purpose, so it never counts as stuck.
                cannotMoveTime = 0f;
            }

            // The engine sound eases toward silence while parked and toward full volume while
            // driving, closing a fraction of 2 times fixedDeltaTime of the gap each step.
            if (audioSource)
            {
                if (rb.isKinematic)
                {
                    audioSource.volume = Mathf.Lerp(audioSource.volume, 0f, Time.fixedDeltaTime * 2f);
                }
                else
                {
                    audioSource.volume = Mathf.Lerp(audioSource.volume, 1f, Time.fixedDeltaTime * 2f);
                }
            }
            if (stationCarStatus == StationCarStatus.Idle)
            {
                // Every 30th frame, while no fire is known, the car looks for the nearest one. If
                // it gets one, any remaining fuel above 0.1 is cut to 0.1, so fuelling ends almost
                // at once.
                if(Time.frameCount % 30 == 0 && !fire)
                {
                    fire = Fire.GetNearest(transform.position);
                    if (fire && requiredFuel > 0.1f)
                    {
                        requiredFuel = 0.1f;
                    }
                }
                if (filling)
                {
                    // Operator precedence reads this as (not electric and the manager has fuel) or
                    // electric, so electric cars fill even when the station's fuel is empty.
                    if (fuelType != FuelType.Electric && currentManager.fuel > 0 || fuelType == FuelType.Electric)
                    {
                        if (curPump.gasPump)
                        {
                            // The total price is worked out once, on the first fuelling step: the
                            // base amount times the pump speed times the price times both
                            // multipliers. For example, 40 units at speed 1, price 3 and
                            // multipliers of 1 gives 120.
                            if (predictedPayout <= 0f)
                            {
                                if (fuelType != FuelType.Electric)
                                {
                                    predictedPayout = requiredFuelBase * curPump.gasPump.speedMultiplier * (currentManager.fuelPricePerGallon * PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier * curPump.gasPump.priceMultiplier);
                                }
                                else
                                {
                                    predictedPayout = requiredFuelBase * curPump.gasPump.speedMultiplier * (currentManager.electricPrice * PriceManager.instance.GetPrice(PriceManager.PriceType.Electric).multiplier * curPump.gasPump.priceMultiplier);
                                }
                            }
                            requiredFuel -= Time.fixedDeltaTime * curPump.gasPump.speedMultiplier;

                            if (fuelType != FuelType.Electric)
                            {
                                // Station stock falls at the manager's own rate per second,
                                // separate from how fast requiredFuel falls.
                                currentManager.fuel -= Time.fixedDeltaTime * currentManager.fuelDecreaseRate;
                            }
                            else
                            {
                                BillsManager.instance.electricUsage += Time.fixedDeltaTime * currentManager.electricPriceForUs;
                            }
                            // The payout grows in a straight line from 0 to predictedPayout as the
                            // remaining fuel falls. With 40 base and 10 left the fraction is 0.25,
                            // giving 90 of 120. Once the remaining fuel drops below zero, Lerp
                            // clamps and the full amount is paid.
                            payout = Mathf.Lerp(predictedPayout, 0f, requiredFuel / requiredFuelBase);
                        }
                    }
                }
                // This check runs on every Idle step once fuel is done, not just once.
                if (requiredFuel <= 0f && TutorialManager.instance)
                {
                    TutorialManager.instance.Complete(TutorialType.WaitForVehicleToFillUp);
                }
            }
            float dist = Vector3.Distance(rb.position, targetTransform.position);
            // A wash ends when every dirt patch is clear. The car then exits through the auto or
            // manual wash exit, and the manager's wash price of 35 times the multiplier is paid.
            // It goes through MoneyUI when the camera is within 30 units, and into the station's
            // cash otherwise.
            if (stationCarStatus == StationCarStatus.Clearing)
            {
                if (dirtyness.AllClear())
                {
                    if(autoClearingPoint != null)
                    {
                        autoClearingPoint.current = null;
                        currentPointIndexOnManager = 0;
                        currentExitReference = currentManager.autoWashExit;
                        targetTransform = currentManager.autoWashExit.GetChild(currentPointIndexOnManager);
                        if (autoClearingPoint.animator)
                        {
                            autoClearingPoint.animator.SetBool("Active", false);
                        }
                        if (autoClearingPoint.audioSource)
                        {
                            autoClearingPoint.audioSource.Stop();
                        }
                    }
                    else if(clearingPoint != null)
                    {
                        clearingPoint.current = null;
                        currentPointIndexOnManager = 0;
                        currentExitReference = currentManager.washExit;
                        targetTransform = currentManager.washExit.GetChild(currentPointIndexOnManager);
                    }
                    goDirect = false;
                    stationCarStatus = StationCarStatus.Exiting;
                    Hose.lastNotifyTime = Time.time;
                    Sponge.lastNotifyTime = Time.time;
                    if (navMeshObstacle)
                    {
                        Vector3 temp = navMeshObstacle.size;
                        temp.x = baseNavmeshObstacleXSize;
                        navMeshObstacle.size = temp;
                    }
                    rb.isKinematic = false;
                    if (Vector3.Distance(transform.position, Camera.main.transform.position) < 30f)
                    {
                        MoneyUI.instance.AddMoney(35f * PriceManager.instance.GetPrice(PriceManager.PriceType.Wash).multiplier);
                    }
                    else
                    {
                        currentManager.moneyInCash += 35f * PriceManager.instance.GetPrice(PriceManager.PriceType.Wash).multiplier;
                    }
                }
                else
                {
                    // In the auto wash, progress grows by 0.015 times the upgrade level (at least
                    // 1) per second and carries the car from the entry pose to the exit pose. At
                    // level 1 that takes about 67 seconds and at level 2 about 33. At 1 the car is
                    // forced clean.
                    if (autoClearingPoint != null)
                    {
                        autoClearLerpAmount += Time.fixedDeltaTime * 0.015f * Mathf.Max(autoClearingPoint.upgradeablePump.currentUpgrade, 1);
                        if (autoClearLerpAmount >= 1f)
                        {
                            dirtyness.SetAllClear();
                        }
                        rb.position = Vector3.Lerp(autoClearingPoint.positionReference.position, autoClearingPoint.exitPositionReference.position, autoClearLerpAmount);
                        rb.rotation = Quaternion.Lerp(autoClearingPoint.positionReference.rotation, autoClearingPoint.exitPositionReference.rotation, autoClearLerpAmount);
                    }
                    else
                    {
                        // In a manual wash the parked car keeps easing onto its spot while workers
                        // or the player clean it.
                        rb.position = Vector3.Lerp(rb.position, targetTransform.position, Time.fixedDeltaTime * 1f);
                        rb.rotation = Quaternion.Lerp(rb.rotation, targetTransform.rotation, Time.fixedDeltaTime * 1f);
                    }
                }
            }
            else
            {
                // Handles the car while an obstacle is ahead or the lock delay is still running. A
                // parked, kinematic car skips this and carries on with its state logic.
                if ((obstacle || obstacleTimeLock > 0f) && !rb.isKinematic)
                {
                    if (obstacle)
                    {
                        obstacleTimeLock = obstacleTimeLockDelay;
                        // An obstacle that has been deactivated is dropped, which lets the lock
                        // delay start counting down.
                        if (!obstacle.gameObject.activeInHierarchy)
                        {
                            obstacle = null;
                        }
                        // The horn sounds at most once every 35 seconds while the car is blocked.
                        // lastHonkTime is shared with the waiting honk.
                        if (Time.time > lastHonkTime + 35f)
                        {
                            lastHonkTime = Time.time;
                            SoundManager.instance.PlaySound(SoundManager.SoundType.HonkLong, transform.position, 0.4f);
                        }
                    }
                    else
                    {
                        obstacleTimeLock -= Time.fixedDeltaTime;
                    }

                    // After 7.5 seconds blocked, the car reverses at full torque. If the blocker
                    // is another station car, the timer restarts, and when nothing on the Ignore
                    // Raycast, Utility or Player layers is within 2.5 units of the target and the
                    // car is not rendered by any camera, it is moved straight to the target.
                    if (obstacleTime > 7.5f)
                    {
                        if (obstacle)
                        {
                            if (obstacle.GetComponentInParent<StationCar>())
                            {
                                obstacleTime = 0f;
                                if (!Physics.CheckSphere(targetTransform.position, 2.5f, LayerMask.GetMask("Ignore Raycast", "Utility", "Player"), QueryTriggerInteraction.Ignore))
                                {
                                    if (!colorTargets[0].meshRenderers[0].isVisible && gameObject.activeSelf)
                                    {
                                        StartCoroutine(MoveTarget(targetTransform.position));
                                    }
                                }
                            }
                            inverseTransformPoint = transform.InverseTransformPoint(obstacle.transform.position);
                        }
                        steering = 0f;
                        motor = -maxMotorTorque;
                        brake = false;
                    }
                    else
                    {
                        // Before the 7.5-second mark the car only brakes and counts up the time.
                        brake = true;
                        obstacleTime += Time.fixedDeltaTime;
                    }
                }
                else
                {
                    // Beyond 3.5 units the car drives toward the target; within that distance the
                    // arrival logic below runs.
                    if (dist > 3.5f)
                    {
                        if (dist > 20f)
                        {
                            frontTrigger.enabled = true;
                            frontTriggerSmall.enabled = false;
                        }
                        else
                        {
                            frontTrigger.enabled = false;
                            frontTriggerSmall.enabled = true;
                        }
                        obstacleTime = 0;
                        Vector3 diff = targetTransform.position - rb.position;
                        // A target more than 1 unit below or above the car sets the slope flags
                        // used at the end of CheckTarget.
                        if (diff.y < -1f)
                        {
                            downSlope = true;
                        }
                        else if (diff.y > 1f)
                        {
                            upSlope = true;
                        }
                        diff.y = 0f;
                        Vector3 xzFwd = transform.forward;
                        xzFwd.y = 0f;
                        // The angle is measured in the horizontal plane, because both vectors have
                        // their y component set to 0.
                        angleBetweenVectors = Vector3.Angle(diff.normalized, xzFwd);
                        
                        brake = false;
                        // The car steers only when it points more than 3 degrees away from the
                        // target; otherwise it drives straight.
                        if (angleBetweenVectors > 3f)
                        {
                            inverseTransformPoint = transform.InverseTransformPoint(targetTransform.position);
                            // The steer factor is half the target's sideways offset, capped at 1,
                            // or 1.5 when the target lies more than 6 units to the right. For
                            // example, an offset of 1.2 gives 0.6, an offset of -4 gives 1, and an
                            // offset of 7 gives 1.5.
                            float steerFactor = Mathf.Abs(inverseTransformPoint.x) * 0.5f;

                            if (inverseTransformPoint.x > 6f)
                            {
                                steerFactor = 1.5f;
                            }
                            else if (steerFactor > 1f)
                            {
                                steerFactor = 1f;
                            }
                            // Offsets within 0.25 units either side count as straight ahead.
                            float dead = 0.25f;
                            if (inverseTransformPoint.x < -dead)
                            {
                                steering = -maxSteeringAngle * steerFactor;
                            }
                            else if (inverseTransformPoint.x > dead)
                            {
                                steering = maxSteeringAngle * steerFactor;
                            }
                            else
                            {
                                steering = 0f;
                            }
                            motor = maxMotorTorque;
                            // Torque doubles while exiting past the second waypoint, or when
                            // steering at full factor, so the car does not stall in tight turns.
                            if (stationCarStatus == StationCarStatus.Exiting && currentPointIndexOnManager > 1)
                            {
                                motor *= 2f;
                            }
                            else if(steerFactor >= 1f)
                            {
                                motor *= 2f;
                            }
                        }
                        else
                        {
                            // When heading straight, the car uses full torque beyond 12 units and
                            // the slow torque closer in. Exiting past index 1 triples it.
                            steering = 0f;
                            if (dist > 12f)
                            {
                                motor = maxMotorTorque;
                            }
                            else
                            {
                                motor = slowMotorTorque;
                            }
                            if (stationCarStatus == StationCarStatus.Exiting && currentPointIndexOnManager > 1)
                            {
                                motor *= 3f;
                            }
                        }
                    }
                    else
                    {
                        obstacleTime = 0;
                        motor = 0f;

                        // The index is advanced before the state checks, so the tests below
                        // compare the next index with childCount.
                        currentPointIndexOnManager++;
                        if (stationCarStatus == StationCarStatus.Entering)
                        {
                            // After the last entry waypoint, the car heads for the pump's own
                            // point.
                            if (currentPointIndexOnManager >= curPump.enterPositionReferencesForCar.childCount)
                            {
                                currentPointIndexOnManager = 0;
                                stationCarStatus = StationCarStatus.ToPump;
                                targetTransform = curPump.pointReference;
                            }
                            else
                            {
                                targetTransform = curPump.enterPositionReferencesForCar.GetChild(currentPointIndexOnManager);
                            }
                        }
                        else if (stationCarStatus == StationCarStatus.ToPump)
                        {
                            // On reaching the pump, the car parks kinematic, draws its fuel need
                            // and starts the customer coroutine.
                            stationCarStatus = StationCarStatus.Idle;
                            currentPointIndexOnManager = 0;
                            requiredFuel = Random.Range(35, 60);
                            requiredFuelBase = requiredFuel;
                            StartCoroutine(SpawnCustomer());
                            rb.isKinematic = true;
                            SoundManager.instance.PlaySound(SoundManager.SoundType.HonkShort, transform.position, 0.4f);
                        }
                        else if (stationCarStatus == StationCarStatus.Idle)
                        {
                            // A parked car stays within 3.5 units, so this branch runs on every
                            // physics step. The index keeps counting up until departure sets it
                            // back to 0.
                            brake = true;
                            motor = 0f;
                            steering = 0f;

                            // At a pump without a gas pump there is nothing to fuel. The car
                            // leaves as soon as its customer is gone, or is seated and returning.
                            if (!curPump.gasPump)
                            {
                                if(customer == null || !customer.gameObject.activeSelf || (customer.transform.parent && customer.stationCustomerStatus == StationCustomerStatus.Returning))
                                {
                                    rb.isKinematic = false;
                                    stationCarStatus = StationCarStatus.Exiting;
                                    currentPointIndexOnManager = 0;
                                    currentExitReference = curPump.exitPositionReferencesForCar;
                                    targetTransform = currentExitReference.GetChild(currentPointIndexOnManager);
                                    curPump.currentCar = null;
                                    curPumpHand = null;
                                }
                            }
                            else
                            {
                                // A fuelled car leaves once its fuel is done, its customer is gone
                                // or returning, and no activated hand is attached.
                                if (requiredFuel <= 0f && (customer == null || !customer.gameObject.activeSelf || (customer.transform.parent && customer.stationCustomerStatus == StationCustomerStatus.Returning)) && (curPumpHand == null || !curPumpHand.activated))
                                {
                                    clearingPoint = currentManager.GetClearingPoint();
                                    autoClearingPoint = currentManager.GetAutoClearingPoint();
                                    repairingPoint = currentManager.GetRepairingPoint();
                                    inflatePoint = currentManager.GetInflatePoint();
                                    rb.isKinematic = false;
                                    // Inflating comes first whenever a tire is damaged and a point
                                    // is free, even at night. Washing and repair happen only in
                                    // daytime. When both are possible, rand runs from 0 to 99, so
                                    // 0 to 50 picks repair (51 in 100) and 51 to 99 picks washing
                                    // (49 in 100).
                                    bool canWash = !dirtyness.AllClear() && (clearingPoint != null || autoClearingPoint != null) && !EnviroSkyMgr.instance.IsNight();
                                    bool canRepair = !AllRepaired() && repairingPoint != null && !EnviroSkyMgr.instance.IsNight();
                                    bool canInflate = !AllInflated() && inflatePoint != null;
                                    float rand = Random.Range(0, 100);
                                    if (canInflate)
                                    {
                                        inflatePoint.current = this;
                                        stationCarStatus = StationCarStatus.ToInflate;
                                        currentPointIndexOnManager = 0;
                                        targetTransform = curPump.inflateEnter.GetChild(currentPointIndexOnManager);
                                    }
                                    else if (canWash && (!canRepair || !(rand <= 50)) && !EnviroSkyMgr.instance.IsNight())
                                    {
                                        // The auto wash is chosen over a manual wash bay whenever
                                        // one is free.
                                        if(autoClearingPoint != null)
                                        {
                                            autoClearingPoint.current = this;
                                            stationCarStatus = StationCarStatus.ToClearing;
                                            currentPointIndexOnManager = 0;
                                            targetTransform = curPump.autoWashEnter.GetChild(currentPointIndexOnManager);
                                        }
                                        else
                                        {
                                            clearingPoint.current = this;
                                            stationCarStatus = StationCarStatus.ToClearing;
                                            currentPointIndexOnManager = 0;
                                            targetTransform = curPump.washEnter.GetChild(currentPointIndexOnManager);
                                        }
                                        
                                    }
                                    else if (canRepair && (!canWash || !(rand > 50)) && !EnviroSkyMgr.instance.IsNight())
                                    {
                                        repairingPoint.current = this;
                                        stationCarStatus = StationCarStatus.ToRepairing;
                                        currentPointIndexOnManager = 0;
                                        targetTransform = curPump.repairEnter.GetChild(currentPointIndexOnManager);
                                    }
                                    else
                                    {
                                        stationCarStatus = StationCarStatus.Exiting;
                                        currentPointIndexOnManager = 0;
                                        currentExitReference = curPump.exitPositionReferencesForCar;
                                        targetTransform = currentExitReference.GetChild(currentPointIndexOnManager);
                                    }
                                    // On about 49 departures in 100, any inactive skid marks
                                    // within 3 units of the car are switched on.
                                    if (Random.Range(0, 100) > 50)
                                    {
                                        for (int i = 0; i < currentManager.skidVisualObjects.Length; i++)
                                        {
                                            if (!currentManager.skidVisualObjects[i].activeSelf)
                                            {
                                                if(Vector3.Distance(currentManager.skidVisualObjects[i].transform.position, transform.position) < 3f)
                                                {
                                                    currentManager.skidVisualObjects[i].SetActive(true);
                                                }
                                            }
                                        }
                                    }
                                    // The pump and hand are freed so the next car can claim the
                                    // pump.
                                    curPump.currentCar = null;
                                    curPumpHand = null;
                                }
                                else
                                {
                                    // While waiting, the car eases onto the pump point. It honks
                                    // at most once every 60 seconds if the fuel is done, no hand
                                    // is active, the customer is gone and nobody is at the cash
                                    // register.
                                    rb.position = Vector3.Lerp(rb.position, targetTransform.position, Time.fixedDeltaTime * 1f);
                                    rb.rotation = Quaternion.Lerp(rb.rotation, targetTransform.rotation, Time.fixedDeltaTime * 1f);
                                    if(requiredFuel <= 0f && (curPumpHand == null || !curPumpHand.activated) && (customer == null || !customer.gameObject.activeSelf) && (CashRegister.IsUsing == null && Time.time > (lastHonkTime + 60f)))
                                    {
                                        lastHonkTime = Time.time;
                                        SoundManager.instance.PlaySound(SoundManager.SoundType.HonkLong, transform.position, 0.4f);
                                    }
                                }
                            }
                        }
                        else if (stationCarStatus == StationCarStatus.ToClearing)
                        {
                            // Reaching a wash takes two phases: the entry waypoints, then the
                            // point's positionReference with goDirect set. Arriving there starts
                            // Clearing. An auto wash also starts its animation and sound, while a
                            // manual bay widens the navmesh obstacle to 3.
                            if (autoClearingPoint != null)
                            {
                                if (goDirect)
                                {
                                    stationCarStatus = StationCarStatus.Clearing;
                                    rb.isKinematic = true;
                                    autoClearingPoint.animator.SetBool("Active", true);
                                    autoClearingPoint.audioSource.Play();
                                }
                                else if (currentPointIndexOnManager >= curPump.autoWashEnter.childCount)
                                {
                                    currentPointIndexOnManager = 0;
                                    goDirect = true;
                                    targetTransform = autoClearingPoint.positionReference;
                                }
                                else
                                {
                                    targetTransform = curPump.autoWashEnter.GetChild(currentPointIndexOnManager);
                                }
                            }
                            else
                            {
                                if (goDirect)
                                {
                                    stationCarStatus = StationCarStatus.Clearing;
                                    rb.isKinematic = true;
                                    if (navMeshObstacle)
                                    {
                                        Vector3 temp = navMeshObstacle.size;
                                        temp.x = 3;
                                        navMeshObstacle.size = temp;
                                    }
                                }
                                else if (currentPointIndexOnManager >= curPump.washEnter.childCount)
                                {
                                    currentPointIndexOnManager = 0;
                                    goDirect = true;
                                    targetTransform = clearingPoint.positionReference;
                                }
                                else
                                {
                                    targetTransform = curPump.washEnter.GetChild(currentPointIndexOnManager);
                                }
                            }
                        }
                        else if (stationCarStatus == StationCarStatus.ToRepairing)
                        {
                            // repairCount records how many parts were unfinished on arrival, at
                            // least 1, and the repair pay is based on it.
                            if (goDirect)
                            {
                                stationCarStatus = StationCarStatus.Repairing;
                                rb.isKinematic = true;
                                repairCount = GetRepairableCount();
                            }
                            else if (currentPointIndexOnManager >= curPump.repairEnter.childCount)
                            {
                                currentPointIndexOnManager = 0;
                                goDirect = true;
                                targetTransform = repairingPoint.positionReference;
                            }
                            else
                            {
                                targetTransform = curPump.repairEnter.GetChild(currentPointIndexOnManager);
                            }
                        }
                        else if (stationCarStatus == StationCarStatus.Repairing)
                        {
                            // The car leaves only when every part is repaired and the repair point
                            // reports Usable. The pay is 25 times (upgrade + 1) times repairCount
                            // times the multiplier. For example, upgrade 1 with 3 parts gives 150.
                            if (AllRepaired())
                            {
                                goDirect = false;
                                if(repairingPoint.Usable())
                                {
                                    repairingPoint.current = null;
                                    stationCarStatus = StationCarStatus.Exiting;
                                    currentPointIndexOnManager = 0;
                                    currentExitReference = currentManager.repairExit;
                                    targetTransform = currentManager.repairExit.GetChild(currentPointIndexOnManager);
                                    rb.isKinematic = false;
                                    float rate = 25 * (repairingPoint.upgradeablePump.currentUpgrade + 1);
                                    if (Vector3.Distance(transform.position, Camera.main.transform.position) < 30f)
                                    {
                                        MoneyUI.instance.AddMoney(rate * repairCount * PriceManager.instance.GetPrice(PriceManager.PriceType.Repair).multiplier);
                                    }
                                    else
                                    {
                                        currentManager.moneyInCash += rate * repairCount * PriceManager.instance.GetPrice(PriceManager.PriceType.Repair).multiplier;
                                    }
                                }
                                else
                                {
                                    rb.position = Vector3.Lerp(rb.position, targetTransform.position, Time.fixedDeltaTime * 3f);
                                    rb.rotation = Quaternion.Lerp(rb.rotation, targetTransform.rotation, Time.fixedDeltaTime * 1f);
                                }
                            }
                            else
                            {
                                // While parts remain, the car keeps easing onto its repair spot.
                                rb.position = Vector3.Lerp(rb.position, targetTransform.position, Time.fixedDeltaTime * 1f);
                                rb.rotation = Quaternion.Lerp(rb.rotation, targetTransform.rotation, Time.fixedDeltaTime * 1f);
                            }
                        }
                        else if (stationCarStatus == StationCarStatus.ToInflate)
                        {
                            // The same two-phase approach as washing. On arrival, inflateCount
                            // records the damaged tires and the navmesh obstacle is widened.
                            if (goDirect)
                            {
                                stationCarStatus = StationCarStatus.Inflate;
                                rb.isKinematic = true;
                                inflateCount = GetInflateCount();
                                if (navMeshObstacle)
                                {
                                    Vector3 temp = navMeshObstacle.size;
                                    temp.x = 3;
                                    navMeshObstacle.size = temp;
                                }
                            }
                            else if (currentPointIndexOnManager >= curPump.inflateEnter.childCount)
                            {
                                currentPointIndexOnManager = 0;
                                goDirect = true;
                                targetTransform = inflatePoint.positionReference;
                            }
                            else
                            {
                                targetTransform = curPump.inflateEnter.GetChild(currentPointIndexOnManager);
                            }
                        }
                        else if (stationCarStatus == StationCarStatus.Inflate)
                        {
                            // The car leaves once no tire is damaged and every inflate hand is
                            // removed. The pay is 15 per tire counted on arrival times the
                            // multiplier, so 2 tires give 30 at a multiplier of 1.
                            if (AllInflated() && AllInflateHandsRemoved())
                            {
                                goDirect = false;
                                inflatePoint.current = null;
                                stationCarStatus = StationCarStatus.Exiting;
                                currentPointIndexOnManager = 0;
                                currentExitReference = currentManager.inflateExit;
                                targetTransform = currentManager.inflateExit.GetChild(currentPointIndexOnManager);
                                rb.isKinematic = false;
                                if (Vector3.Distance(transform.position, Camera.main.transform.position) < 30f)
                                {
                                    MoneyUI.instance.AddMoney((15 * inflateCount) * PriceManager.instance.GetPrice(PriceManager.PriceType.Inflate).multiplier);
                                }
                                else
                                {
                                    currentManager.moneyInCash += (15 * inflateCount) * PriceManager.instance.GetPrice(PriceManager.PriceType.Inflate).multiplier;
                                }

                                if (navMeshObstacle)
                                {
                                    Vector3 temp = navMeshObstacle.size;
                                    temp.x = baseNavmeshObstacleXSize;
                                    navMeshObstacle.size = temp;
                                }

                                foreach (Inflatable inflatable in inflatables)
                                {
                                    if (inflatable.outlinable)
                                    {
                                        inflatable.outlinable.enabled = false;
                                    }
                                }
                            }
                            else
                            {
                                rb.position = Vector3.Lerp(rb.position, targetTransform.position, Time.fixedDeltaTime * 1f);
                                rb.rotation = Quaternion.Lerp(rb.rotation, targetTransform.rotation, Time.fixedDeltaTime * 1f);
                            }
                        }
                        else if (stationCarStatus == StationCarStatus.Exiting)
                        {
                            // After the last exit waypoint, the car deactivates, which ends the
                            // visit.
                            if (currentPointIndexOnManager >= currentExitReference.childCount)
                            {
                                gameObject.SetActive(false);
                            }
                            else
                            {
                                targetTransform = currentExitReference.GetChild(currentPointIndexOnManager);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Without a target the car stands still with its brakes on.
            motor = 0f;
            brake = true;
        }

        // Downhill, torque is cut above a speed of 1 and the brakes come on above 5. Uphill,
        // torque doubles on top of the earlier factors, so exiting straight uphill uses 6 times
        // maxMotorTorque.
        if (downSlope)
        {
            if (rb.velocity.magnitude > 1f)
            {
                motor = 0;
                if(rb.velocity.magnitude > 5f)
                {
                    brake = true;
                }
            }
        }
        else if (upSlope)
        {
            motor *= 2f;
        }
        // A parked car never passes torque or steering to FixedUpdate, whatever the branches above
        // chose.
        if (rb.isKinematic)
        {
            motor = 0;
            steering = 0;
        }
    }

    /// <summary>
    /// Only the first qualifying collider becomes the obstacle, and others are ignored until it is
    /// cleared. Triggers, layers 8, 10, 19 and 23, anything under a Worker and colliders named
    /// "Fake Collider" never count.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (!obstacle && !col.isTrigger)
        {
            if(col.gameObject.layer != 8 && col.gameObject.layer != 10 && col.gameObject.layer != 19 && col.gameObject.layer != 23)
            {
                if (!col.GetComponentInParent<Worker>())
                {
                    if(col.name != "Fake Collider")
                    {
                        obstacle = col;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only leaving the recorded obstacle clears it; other colliders leaving change nothing.
    /// </summary>
    private void OnTriggerExit(Collider col)
    {
        if(obstacle == col)
        {
            obstacle = null;
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// The player can act only on a parked, fuelling car. The car must not already have an active
    /// hand while the player holds one, and the player's hand must not belong to a different gas
    /// pump. There must also be a hand to put on or take off.
    /// </summary>
    public bool Usable()
    {
        bool alreadyHasActiveHand = PumpHand.current && curPumpHand && curPumpHand.activated;
        bool heldHandFromOtherPump = PumpHand.current && PumpHand.current.gasPump && curPump != null && curPump.gasPump && PumpHand.current.gasPump != curPump.gasPump;

        return enabled && stationCarStatus == StationCarStatus.Idle && !alreadyHasActiveHand && !heldHandFromOtherPump && (canTake() || canPut(true));
    }

    /// <summary>
    /// Starts the hold-to-attach press when fuel is needed and the player holds a hand. Once
    /// fuelling is done, it passes the press to the attached hand instead.
    /// </summary>
    public void Interact()
    {
        if(!filling && curPump != null && requiredFuel > 0f && PumpHand.current)
        {
            StartCoroutine(Hold());
        }
        else if(curPumpHand && curPumpHand.activated && requiredFuel <= 0f)
        {
            curPumpHand.Interact();
        }
    }

    /// <summary>
    /// The player must hold the key for 1 / (Working Speed level + 1) seconds, for example 0.5
    /// seconds at level 1. Releasing early clears the slider and attaches nothing.
    /// </summary>
    IEnumerator Hold()
    {
        t = 0f;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            t += (Time.deltaTime * 1f) * (UpgradeManager.instance.GetUpgradeLevel("Working Speed") + 1);
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0f;
        if (t >= 1)
        {
            Transform ropePoint = ropePositionTransforms[0];
            float minDistance = float.PositiveInfinity;
            // Picks the rope point closest to the gas pump. Without a gas pump the first rope
            // point is used.
            foreach (Transform child in ropePositionTransforms)
            {
                if (curPump.gasPump)
                {
                    float tempDist = Vector3.Distance(child.position, curPump.gasPump.transform.position);
                    if (tempDist < minDistance)
                    {
                        minDistance = tempDist;
                        ropePoint = child;
                    }
                }
            }
            curPumpHand = PumpHand.current;
            PumpHand.current.OnActived(ropePoint, this);
            SoundManager.instance.PlaySound(SoundManager.SoundType.Drop, 1f);
        }
        t = 0f;
    }

    /// <summary>
    /// For the player no nearby hand is needed, because the player brings one. For an NPC,
    /// PumpHand.GetNearest must find one near the car.
    /// </summary>
    public bool canPut(bool forPlayer)
    {
        return !filling && requiredFuel > 0f && curPumpHand == null && (forPlayer || PumpHand.GetNearest(rb.position));
    }

    public bool canTake()
    {
        return requiredFuel <= 0f && curPumpHand && curPumpHand.activated;
    }

    /// <summary>
    /// Tells a worker whether there is work to do in the current state. Only manual washes count as
    /// work. A repair counts only while none of this car's parts is in use, and tires that already
    /// have a hand attached count as handled.
    /// </summary>
    public bool NPCCanInteract()
    {
        if (stationCarStatus == StationCarStatus.Idle)
        {
            if (canPut(false) || canTake())
            {
                return true;
            }
        }
        else if (stationCarStatus == StationCarStatus.Clearing)
        {
            if(autoClearingPoint == null)
            {
                if (!dirtyness.AllClear())
                {
                    return true;
                }
            }
        }
        else if (stationCarStatus == StationCarStatus.Repairing)
        {
            foreach (Repairable repairable in repairables)
            {
                if (repairable == Repairable.IsUsing)
                {
                    return false;
                }
            }
            if (!AllRepaired())
            {
                return true;
            }
        }
        else if(stationCarStatus == StationCarStatus.Inflate)
        {
            if (!AllInflated(true))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does one unit of work per call and clears the assigned worker first, so a worker has to be
    /// reassigned for each step.
    /// </summary>
    public void NPCInteract()
    {
        AssignedWorker = null;
        if (stationCarStatus == StationCarStatus.Idle)
        {
            // If the attached hand is the one the player holds, the car forgets it first. canTake
            // is then false, and canPut may become true.
            if(curPumpHand == PumpHand.current)
            {
                curPumpHand = null;
            }
            if (canTake())
            {
                curPumpHand.OnDeactived();
                SoundManager.instance.PlaySound(SoundManager.SoundType.Drop, curPumpHand.transform.position, 1f);
                curPumpHand = null;
                return;
            }
            else if (canPut(false))
            {
                PumpHand nearest = PumpHand.GetNearest(rb.position);
                if (!nearest)
                {
                    return;
                }
                curPumpHand = nearest;
                nearest.OnActived(ropePositionTransforms[0], this, false);
                SoundManager.instance.PlaySound(SoundManager.SoundType.Drop, curPumpHand.transform.position, 1f);
                return;
            }
        }
        else if (stationCarStatus == StationCarStatus.Clearing)
        {
            // Each call clears one dirty patch, adds 0.2 to the watered amount that drives the
            // paint smoothness, and adds 0.55 to the water bill.
            foreach (Dirt dirt in dirtyness.dirts)
            {
                if (dirt.dirtyness > 0f)
                {
                    dirt.dirtyness = 0f;
                    dirtyness.OnChanged(dirt.projector.transform.position, false, 0.5f);
                    break;
                }
            }
            wateredAmount += 0.2f;
            BillsManager.instance.waterUsage += 0.55f;
            return;
        }
        else if (stationCarStatus == StationCarStatus.Repairing)
        {
            // Finishes the first unfinished part only.
            foreach (Repairable repairable in repairables)
            {
                if(repairable.completed == false)
                {
                    repairable.completed = true;
                    return;
                }
            }
        }
        else if (stationCarStatus == StationCarStatus.Inflate)
        {
            // Fixes the first damaged tire that has no hand attached.
            foreach (Inflatable inflatable in inflatables)
            {
                if (inflatable.inflateHand == null && inflatable.isDamaged)
                {
                    inflatable.isDamaged = false;
                    return;
                }
            }
        }
        return;
    }

    /// <summary>
    /// Reports fuelling progress as a percentage, for example 75 when 10 of 40 units remain.
    /// </summary>
    public float GetPercentage()
    {
        return (1f - (requiredFuel / requiredFuelBase)) * 100f;
    }

    /// <summary>
    /// Shows the fill or take prompt and schedules Hide in 0.1 seconds. Each call restarts that
    /// delay, so the text stays only while Show keeps being called.
    /// </summary>
    public void Show()
    {
        if(PumpHand.current && canPut(true))
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Fill"), InteractKey().ToString());
        }
        else if (canTake())
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Take"), InteractKey().ToString());
        }
        if(IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    /// <summary>
    /// Moves the wheel's first child to the collider's simulated world pose; a wheel collider
    /// without a child is skipped.
    /// </summary>
    public void ApplyLocalPositionToVisuals(WheelCollider collider)
    {
        if (collider.transform.childCount == 0)
        {
            return;
        }

        Transform visualWheel = collider.transform.GetChild(0);
        collider.GetWorldPose(out Vector3 position, out Quaternion rotation);
        visualWheel.transform.position = position;
        visualWheel.transform.rotation = rotation;
    }

    float curSteering;
    /// <summary>
    /// Only the material generated in Initialize gets its smoothness from the watered amount, so
    /// washing visibly adds shine.
    /// </summary>
    private void Update()
    {
        if (mat)
        {
            mat.SetFloat("_Smoothness", wateredAmount);
        }
    }
    /// <summary>
    /// Runs CheckTarget first. Every 30th frame it then deactivates the car if no station is near,
    /// if it has fallen more than 10 units below the nearest station, or if it is spinning or
    /// moving faster than 100. After that it applies the controls.
    /// </summary>
    public void FixedUpdate()
    {
        CheckTarget();

        if (Time.frameCount % 30 == 0)
        {
            if(StationManager.GetNearest(rb.position) == null)
            {
                gameObject.SetActive(false);
                return;
            }
            if (rb.position.y < StationManager.GetNearest(rb.position).transform.position.y - 10f)
            {
                gameObject.SetActive(false);
                return;
            }

            if (!rb.isKinematic)
            {
                if (rb.velocity.magnitude > 100f || rb.angularVelocity.magnitude > 100f)
                {
                    gameObject.SetActive(false);
                    return;
                }
            }
        }
        
        // The steering follows its target faster when the waypoint is far: 3 within 4 units, 6 up
        // to 9 units, and 11 beyond that.
        float lerpSpeed = 3f;
        if (targetTransform)
        {
            float dist = Vector3.Distance(rb.position, targetTransform.position);
            if (dist > 9f)
            {
                lerpSpeed = 11f;
            }
            else if(dist > 4f)
            {
                lerpSpeed = 6f;
            }
        }
        curSteering = Mathf.Lerp(curSteering, steering, Time.fixedDeltaTime * lerpSpeed);

        if(steeringWheelTransform)
        {
            steeringWheelTransform.localEulerAngles = new Vector3(0, 0, -curSteering);
        }

        // Torques and wheel visuals are updated only while the car is not kinematic, so parked
        // wheels keep their last pose.
        if (!rb.isKinematic)
        {
            foreach (AxleInfo axleInfo in axleInfos)
            {
                if (axleInfo.steering)
                {
                    axleInfo.leftWheel.steerAngle = curSteering;
                    axleInfo.rightWheel.steerAngle = curSteering;
                }
                if (axleInfo.motor)
                {
                    axleInfo.leftWheel.motorTorque = motor;
                    axleInfo.rightWheel.motorTorque = motor;
                    if (brake)
                    {
                        axleInfo.leftWheel.brakeTorque = brakeTorque;
                        axleInfo.rightWheel.brakeTorque = brakeTorque;
                    }
                    else
                    {
                        axleInfo.leftWheel.brakeTorque = 0f;
                        axleInfo.rightWheel.brakeTorque = 0f;
                    }
                }

                ApplyLocalPositionToVisuals(axleInfo.leftWheel);
                ApplyLocalPositionToVisuals(axleInfo.rightWheel);
            }
        }        
        // The gas cap stays open while an activated hand is attached and closed at other times.
        if (gasCap)
        {
            if (curPumpHand != null && curPumpHand.activated)
            {
                gasCap.transform.localEulerAngles = gasCapOpenedEuler;
            }
            else
            {
                gasCap.transform.localEulerAngles = Vector3.zero;
            }
        }
    }
    /// <summary>
    /// DoorNavmeshPosition reads door, and FixedUpdate opens gasCap to gasCapOpenedEuler.
    /// </summary>
    public Transform door, gasCap, steeringWheel, steeringWheelLeftIK, steeringWheelRightIK;
    public Vector3 gasCapOpenedEuler;
    AudioSource audioSource;
    float autoClearLerpAmount;
    public ColorTarget[] colorTargets;
    Material mat;
    /// <summary>
    /// Reset to 0 in Initialize and raised by 0.2 on each NPC wash step. Update copies it to the
    /// material's smoothness.
    /// </summary>
    public float wateredAmount;
    float motor, steering;
    /// <summary>
    /// The nearby fire found while parked. Finding one cuts the fuel need to 0.1.
    /// </summary>
    public Fire fire;
    int customerSpawnIndex;
    /// <summary>
    /// The parent of the exit waypoints for the service the car is leaving from. Exiting walks its
    /// children in order.
    /// </summary>
    Transform currentExitReference;
    /// <summary>
    /// Set by OnTriggerEnter and cleared when it exits, is deactivated, or a forced move ends.
    /// </summary>
    public Collider obstacle;
    /// <summary>
    /// Progress of the hold-to-attach press, from 0 to 1, mirrored on the interaction slider.
    /// </summary>
    float t;
    Inflatable[] inflatables;
    Repairable[] repairables;
    Worker _assignedWorker;
    public Worker AssignedWorker
    {
        get
        {
            return _assignedWorker;
        }
        set
        {
            _assignedWorker = value;
        }
    }
    /// <summary>
    /// Returns true when the car has no repairables, since nothing is left unfinished.
    /// </summary>
    public bool AllRepaired()
    {
        foreach (Repairable repairable in repairables)
        {
            if (!repairable.completed)
            {
                return false;
            }
        }
        return true;
    }
    int repairCount;
    int inflateCount;
    /// <summary>
    /// Counts unfinished parts but never returns less than 1, so a repair visit always pays for at
    /// least one part.
    /// </summary>
    int GetRepairableCount()
    {
        int i = 0;
        foreach (Repairable repairable in repairables)
        {
            if (!repairable.completed)
            {
                i++;
            }
        }
        return Mathf.Max(i, 1);
    }
    /// <summary>
    /// With checkHand set, a damaged tire that already has a hand attached counts as done, so
    /// workers skip tires already being inflated.
    /// </summary>
    public bool AllInflated(bool checkHand = false)
    {
        foreach (Inflatable inflatable in inflatables)
        {
            if (inflatable.isDamaged)
            {
                if (!checkHand || !inflatable.inflateHand)
                {
                    return false;
                }
            }
        }
        return true;
    }
    public bool AllInflateHandsRemoved()
    {
        foreach (Inflatable inflatable in inflatables)
        {
            if (inflatable.inflateHand)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Like the repair count, the result is at least 1, so an inflate visit pays for at least one
    /// tire.
    /// </summary>
    int GetInflateCount()
    {
        int i = 0;
        foreach (Inflatable inflatable in inflatables)
        {
            if (inflatable.isDamaged)
            {
                i++;
            }
        }
        return Mathf.Max(i, 1);
    }
    /// <summary>
    /// The fuel pay so far. It rises with fuelling progress and reaches predictedPayout when the
    /// fill completes.
    /// </summary>
    public float payout;
    public float predictedPayout;
    public bool payoutAdded;
    public StationCustomer customer;
    /// <summary>
    /// The service points this car reserved by setting their current to itself. They are released
    /// when the service ends.
    /// </summary>
    ClearingPoint clearingPoint;
    AutoClearingPoint autoClearingPoint;
    public Dirtyness dirtyness;
    RepairingPoint repairingPoint;
    InflatePoint inflatePoint;
    /// <summary>
    /// Shared by the 35-second blocked honk and the 60-second waiting honk, so either one delays
    /// the other.
    /// </summary>
    float lastHonkTime;
}
