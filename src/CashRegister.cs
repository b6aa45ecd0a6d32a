/*
 * Runs a checkout counter where customers queue in grocery lines and the front customer's
 * groceries appear as physics objects on the counter. The player drags those objects through a
 * trigger to scan them into a running total, then holds the interact key to take payment. Start
 * registers the counter with the nearest station manager and links each line back to it. Update
 * trims and reorders the queue, folds a finished car's fuel payout into currentPrice, refreshes
 * the price and hint texts, and, while the static IsUsing points here, handles camera, dragging
 * and exit input. CanComplete gates both the player's Hold and a worker's NPCInteract; each clears
 * the spawned objects and calls OnBuyComplete on the front customer.
 */
using System.Collections;
using System.Collections.Generic;
using Group3d.Notifications;
using SUPERCharacter;
using TMPro;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using EPOOutline;

public class CashRegister : MonoBehaviour, IInteractable, NPCIInteractable
{
    /// <summary>
    /// Set in Start to the nearest station manager within 200 units; the register destroys itself
    /// if none is found.
    /// </summary>
    public StationManager stationManager;
    /// <summary>
    /// priceText shows the running total and beAwareText shows status hints; Update refreshes both
    /// only while the camera is within 10 units.
    /// </summary>
    public TextMeshPro priceText,beAwareText;
    /// <summary>
    /// Running total for the front customer: scanned grocery prices plus the car's fuel payout once
    /// it has been folded in. It is reset to 0 on completion, and on a new customer who has no car.
    /// </summary>
    public float currentPrice;
    /// <summary>
    /// Each child is a spawn point for one grocery; OnNewCustomer cycles through them in child
    /// order.
    /// </summary>
    public Transform enterPositionsParent;
    /// <summary>
    /// cameraPositionReference is the pose the main camera eases toward while the register is in
    /// use; cashierPositionReference is the point sampled for a worker's navmesh position.
    /// </summary>
    public Transform cameraPositionReference,cashierPositionReference;
    /// <summary>
    /// Element 0 is the paying slot and the rest are queue slots; many members index element 0
    /// directly, so the array must not be empty.
    /// </summary>
    public GroceryLine[] groceryLines;
    /// <summary>
    /// Cursor into the children of enterPositionsParent.
    /// </summary>
    private int index;
    /// <summary>
    /// Hit distance of the grocery picked with the mouse.
    /// </summary>
    float depth;
    /// <summary>
    /// Its y height is passed to GroceryObject.OnDrag as the carry height.
    /// </summary>
    public Transform carryYReference;
    /// <summary>
    /// The register the player is currently operating, or null; Usable refuses while any register
    /// is set here, so only one is operated at a time.
    /// </summary>
    public static CashRegister IsUsing;
    /// <summary>
    /// Extra camera rotation, eased toward -40 degrees on x while the right mouse button is held.
    /// </summary>
    Vector3 rotationOffset;
    public LayerMask groceryObjectLayer;
    /// <summary>
    /// Names still to be scanned. OnNewCustomer assigns the customer's own selectedGroceries list
    /// by reference, so removals here also change the customer's list.
    /// </summary>
    List<string> groceries = new List<string>();
    /// <summary>
    /// Rigidbodies spawned for the current customer; they are destroyed when a new customer arrives
    /// or a sale completes.
    /// </summary>
    public List<Rigidbody> spawnedGroceries = new List<Rigidbody>();
    /// <summary>
    /// Grocery grabbed by the last left click, or null if that click missed.
    /// </summary>
    GroceryObject draggingObject;


    Worker _assignedWorker;

    /// <summary>
    /// Worker responsible for this register; IsWorkerHere checks whether this worker is within 5
    /// units.
    /// </summary>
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
    /// Single key used for prompts, for entering and exiting use, and for the hold-to-complete.
    /// </summary>
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// Samples the navmesh within 5 units of the front line's wait point for customers, or of the
    /// cashier point otherwise, and returns Vector3.zero when no navmesh point is found.
    /// </summary>
    public Vector3 NavmeshPosition(bool forCustomer = true)
    {
        if(NavMesh.SamplePosition(forCustomer ? groceryLines[0].waitPositionReference.position : cashierPositionReference.position, out NavMeshHit hit, 5, NavMesh.AllAreas))
        {
            return hit.position;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Returns -1 when g is not one of this register's lines.
    /// </summary>
    public int GetGroceryLineIndex(GroceryLine g)
    {
        for(int i = 0; i < groceryLines.Length; i++)
        {
            if(groceryLines[i] == g)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the first line, in array order, that is empty or already holds this customer. With
    /// lines [A, empty, C], asking for C returns the empty line at index 1, not C's own line; the
    /// result is null only when every line holds someone else.
    /// </summary>
    public GroceryLine GetGroceryLine(StationCustomer stationCustomer)
    {
        foreach(GroceryLine line in groceryLines)
        {
            if(!line.stationCustomer || line.stationCustomer == stationCustomer)
            {
                return line;
            }
        }

        return null;
    }

    /// <summary>
    /// True if at least one line holds a customer.
    /// </summary>
    public bool IsAnyCustomer()
    {
        foreach(GroceryLine line in groceryLines)
        {
            if(line.stationCustomer)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// False as soon as any line is empty or held by this customer, so it is true exactly when
    /// GetGroceryLine would return null.
    /// </summary>
    public bool IsFull(StationCustomer stationCustomer)
    {
        foreach(GroceryLine line in groceryLines)
        {
            if(line.stationCustomer == null || line.stationCustomer == stationCustomer)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Sums the front car's predicted fuel payout and the scaled prices of the customer's
    /// selectedRealGroceries. With a predicted payout of 20, groceries priced 2 and 3 and a
    /// multiplier of 1.5, the result is 20 + 3 + 4.5 = 27.5.
    /// </summary>
    float GetTotalPredictedPayout()
    {
        float total = 0;
        if(groceryLines[0].stationCustomer && groceryLines[0].stationCustomer.stationCar)
        {
            total += groceryLines[0].stationCustomer.stationCar.predictedPayout;
        }
        if (groceryLines[0].stationCustomer && groceryLines[0].stationCustomer.selectedRealGroceries.Count > 0)
        {
            foreach (string grocery in groceryLines[0].stationCustomer.selectedRealGroceries)
            {
                Shelf.GroceryData groceryData = GroceryManager.instance.GetGroceryData(grocery);
                total += groceryData.price * PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier;
            }
        }

        return total;
    }

    /// <summary>
    /// Highlights the register while the CompleteCashRegister tutorial is running.
    /// </summary>
    public Outlinable outlinable;
    void Start()
    {
        stationManager = StationManager.GetNearest(transform.position, 200);
        if(!stationManager)
        {
            Destroy(gameObject);
            return;
        }
        stationManager.cashRegisters.Add(this);

        foreach (GroceryLine line in groceryLines)
        {
            line.cashRegister = this;
        }
        
        // If the tutorial is already active when the register spawns, its start event has already
        // fired, so the highlight is turned on directly.
        if(TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.CompleteCashRegister).OnStartAction += OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.CompleteCashRegister).OnCompleteAction += OnTutorialComplete;
            if(TutorialManager.instance.IsActive(TutorialType.CompleteCashRegister))
            {
                OnTutorialStart();
            }
        }
    }

    void OnTutorialStart()
    {
        outlinable.enabled = true;
    }

    void OnTutorialComplete()
    {
        outlinable.enabled = false;
    }

    /// <summary>
    /// Removes the register from the station list and unsubscribes, so the tutorial events no
    /// longer call into a destroyed register.
    /// </summary>
    private void OnDestroy()
    {
        if(stationManager)
        {
            stationManager.cashRegisters.Remove(this);
        }
        if(TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.CompleteCashRegister).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.CompleteCashRegister).OnCompleteAction -= OnTutorialComplete;
        }
    }

    /// <summary>
    /// Swaps the front customer with a queued one when the front customer has strayed more than 2
    /// units from the front wait point and a queued customer is within 3 units of it. The swap is
    /// skipped while groceries are spawned, so a checkout already in progress keeps its slot.
    /// </summary>
    public void Sort()
    {
        if (spawnedGroceries.Count > 0) return;
        if(groceryLines[0].stationCustomer && Vector3.Distance(groceryLines[0].waitPositionReference.position, groceryLines[0].stationCustomer.transform.position) > 2)
        {
            for (int i = 1; i < groceryLines.Length; i++)
            {
                StationCustomer stationCustomer = groceryLines[i].stationCustomer;
                if(groceryLines[i].stationCustomer && Vector3.Distance(groceryLines[0].waitPositionReference.position, stationCustomer.transform.position) < 3)
                {
                    StationCustomer previousFront = groceryLines[0].stationCustomer;
                    groceryLines[0].stationCustomer = stationCustomer;
                    groceryLines[i].stationCustomer = previousFront;

                    stationCustomer.groceryLine = groceryLines[0];
                    previousFront.groceryLine = groceryLines[i];

                    // Moves the charge back onto the displaced car. Once Update has folded the
                    // payout in, the car's payout is 0, so the car's payout becomes the whole
                    // currentPrice. For example, 20 fuel already in the total becomes payout 20,
                    // currentPrice 0 and payoutAdded false, and Update adds it again when that car
                    // is back in front.
                    if(previousFront.stationCar && previousFront.stationCar.payoutAdded)
                    {
                        this.currentPrice -= previousFront.stationCar.payout;
                        previousFront.stationCar.payout = currentPrice;
                        currentPrice = 0;
                        previousFront.stationCar.payoutAdded = false;
                    }
                    
                    // Loads and spawns the new front customer's groceries.
                    OnNewCustomer();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Stricter swap: the front customer must be more than 10 units from the wait point and marked
    /// canSortable, and a queued customer must be within 4 units of its own wait point. Any
    /// displaced car takes over currentPrice whether or not its payout had been added.
    /// </summary>
    void SortCustomersInLine()
    {
        if(groceryLines[0].stationCustomer && Vector3.Distance(groceryLines[0].waitPositionReference.position, groceryLines[0].stationCustomer.transform.position) > 10 && groceryLines[0].stationCustomer.canSortable)
        {
            for (int i = 1; i < groceryLines.Length; i++)
            {
                if(groceryLines[i].stationCustomer && Vector3.Distance(groceryLines[i].waitPositionReference.position, groceryLines[i].stationCustomer.transform.position) < 4)
                {
                    int j = i;
                    StationCustomer previousFront = groceryLines[0].stationCustomer;
                    StationCustomer stationCustomer = groceryLines[j].stationCustomer;
                    groceryLines[0].stationCustomer = stationCustomer;
                    groceryLines[j].stationCustomer = previousFront;

                    stationCustomer.groceryLine = groceryLines[0];
                    previousFront.groceryLine = groceryLines[j];

                    if(!previousFront.stationCar)
                    {
                        break;
                    }

                    currentPrice -= previousFront.stationCar.payout;
                    previousFront.stationCar.payout = currentPrice;
                    currentPrice = 0;
                    previousFront.stationCar.payoutAdded = false;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Cached result of a check that the camera is more than 10 units away, refreshed at most every
    /// 0.5 seconds (500 * 0.001); it lets Update skip text and outline work for distant registers.
    /// </summary>
    bool _isAwayFromPlayer;
    float lastAwayCheckTime;
    private bool IsAwayFromPlayer
    {
        get
        {
            if(Time.time > lastAwayCheckTime + 500 * 0.001f)
            {
                lastAwayCheckTime = Time.time;
                _isAwayFromPlayer = Vector3.Distance(Camera.main.transform.position, transform.position) > 10;
                
            }
            return _isAwayFromPlayer;
        }
    }
    void Update()
    {
        // Once every 60 frames, destroys queued customers that are inactive or more than 90 units
        // from their wait point, then reorders the queue. Destroy takes effect at the end of the
        // frame, so Sort still sees these customers on this pass.
        if(Time.frameCount % 60 == 0)
        {
            foreach (GroceryLine line in groceryLines)
            {
                if(line.stationCustomer)
                {
                    if(!line.stationCustomer.gameObject.activeInHierarchy || Vector3.Distance(line.stationCustomer.transform.position, line.waitPositionReference.position) > 90)
                    {
                        Destroy(line.stationCustomer.gameObject);
                    }
                }
            }
            Sort();
        }
       // A front customer counts as arrived within 1 unit of the wait point.
       if(groceryLines[0].stationCustomer && Vector3.Distance(groceryLines[0].stationCustomer.transform.position, groceryLines[0].waitPositionReference.position) < 1)
        {
            if(groceryLines[0].stationCustomer.stationCar)
            {
                StationCar stationCar = groceryLines[0].stationCustomer.stationCar;
                
                // The car is ready to charge if it carries a payout, has already added one, or is
                // not at a gas pump; otherwise the player is told the vehicle is not filled.
                if(stationCar.payout > 0 || stationCar.payoutAdded || stationCar.curPump == null || !stationCar.curPump.gasPump)
                {
                    // While fueling, the display shows the total plus the payout so far without
                    // adding it to currentPrice.
                    if(stationCar.filling)
                    {
                        float total = currentPrice;
                        total += stationCar.payout;
                        if(!IsAwayFromPlayer)
                        {
                            priceText.text = total.ToString("F2") + "$";
                            beAwareText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI","Fueling");
                        }
                        
                    }
                    else
                    {
                        // Folds the payout in once. With currentPrice 5 and payout 20,
                        // currentPrice becomes 25, predictedPayout becomes 20, payout becomes 0
                        // and payoutAdded becomes true, so later frames skip this block.
                        if (stationCar.payout > 0)
                        {
                            currentPrice += stationCar.payout;
                            stationCar.predictedPayout = stationCar.payout;
                            stationCar.payout = 0;
                            stationCar.payoutAdded = true;
                        }
                        if (!IsAwayFromPlayer)
                        {
                            priceText.text = currentPrice.ToString("F2") + "$";
                            if (CanComplete(true))
                            {
                                beAwareText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Complete"), InteractKey().ToString());
                            }
                            else if (groceries.Count > 0)
                            {
                                beAwareText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Grocery Left"), groceries.Count);
                            }
                            else
                            {
                                beAwareText.text = "";
                            }
                        }
                    }
                }
                else
                {
                    if (!IsAwayFromPlayer)
                    {
                        priceText.text = currentPrice.ToString("F2") + "$";
                        beAwareText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI","Vehicle is not filled!");
                    }
                    // Flashes the car outline for 3 seconds while the player operates this
                    // register; the coroutine field keeps more than one flash from starting.
                    if(CashRegister.IsUsing == this && stationCar.bodyOutline && showOutlineCoroutine == null)
                    {
                        showOutlineCoroutine = StartCoroutine(ShowOutline(stationCar));
                    }
                }
            }
            else
            {
                // A customer without a car needs only the groceries scanned.
                if (!IsAwayFromPlayer)
                {
                    priceText.text = currentPrice.ToString("F2") + "$";
                    if (CanComplete(true))
                    {
                        beAwareText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Complete"), InteractKey().ToString());
                    }
                    else
                    {
                        beAwareText.text = "";
                    }
                }
            }
        }
        else
        {
            // With no one at the front, the text shows the exit prompt while in use, or else the
            // cash held by the station.
            if (!IsAwayFromPlayer)
            {
                priceText.text = "";
                if (CashRegister.IsUsing == this)
                {
                    beAwareText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Press to Exit"), InteractKey().ToString());
                }
                else
                {
                    if (stationManager.moneyInCash > 0)
                    {
                        beAwareText.text = stationManager.moneyInCash.ToString("N1") + "$";
                    }
                    else
                    {
                        beAwareText.text = "";
                    }
                }
            }
        }


        //outline pad if your away than ignore
        if(!IsAwayFromPlayer)
        {
            // A grocery is outlined while still unscanned (mass below 10; Register sets 31), while
            // no worker is handling the register, and while the camera is within 8 units.
            foreach (Rigidbody grocery in spawnedGroceries)
            {
                if (grocery && grocery.GetComponent<Outlinable>())
                {
                    grocery.GetComponent<Outlinable>().enabled = grocery.mass < 10 && !IsWorkerHere() && Vector3.Distance(Camera.main.transform.position, transform.position) < 8;
                }
            }
        }

        //player interactables
        if (CashRegister.IsUsing == this)
        {
            // Escape or Space leaves the register at once.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space))
            {
                CashRegister.IsUsing = null;
                UIManager.instance.pressToLookCanvasGroup.alpha = 0;
            }
            else if (Input.GetKeyDown(InteractKey()))
            {
                // The interact key completes the sale when possible. Otherwise it exits, but only
                // if more than 0.5 seconds have passed since lastInteractTime, which Interact sets
                // on entering.
                if (CanComplete(true))
                {
                    Interact();
                }
                else
                {
                    if(Time.time > lastInteractTime + 500 * 0.001f)
                    {
                        CashRegister.IsUsing = null;
                        lastInteractTime = Time.time;
                        UIManager.instance.pressToLookCanvasGroup.alpha = 0;
                    }
                }
            }
            else if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                // Cleared before the raycast, so a click that misses drops any grabbed object.
                draggingObject = null;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 15, groceryObjectLayer))
                {
                    if (hit.collider.GetComponentInParent<GroceryObject>())
                    {
                        depth = hit.distance;
                        draggingObject = hit.collider.GetComponentInParent<GroceryObject>();
                    }
                }
            }
            else if (Input.GetKey(KeyCode.Mouse0) && draggingObject)
            {
                // While the button stays down, the grabbed grocery follows at the carry height.
                draggingObject.OnDrag(carryYReference.position.y);
            }
            if (Input.GetKey(KeyCode.Mouse1))
            {
                // The right mouse button tilts the camera to -40 degrees at rate 3, and it eases
                // back at rate 2 when released.
                rotationOffset = Vector3.Lerp(rotationOffset, new Vector3(-40, 0, 0), Time.deltaTime * 3);
            }
            else
            {
                rotationOffset = Vector3.Lerp(rotationOffset, Vector3.zero, Time.deltaTime * 2);
            }

            // Each frame eases the camera toward the reference pose, with rotationOffset applied
            // on top.
            Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, cameraPositionReference.position, Time.deltaTime * 10);
            Camera.main.transform.rotation = Quaternion.Lerp(Camera.main.transform.rotation, cameraPositionReference.rotation * Quaternion.Euler(rotationOffset), Time.deltaTime * 10);
        }
    }

    Coroutine showOutlineCoroutine;
    /// <summary>
    /// Enables the car outline for 3 seconds and skips disabling it if the car has since been
    /// destroyed. Clearing the field afterwards allows the next flash.
    /// </summary>
    IEnumerator ShowOutline(StationCar car)
    {
        car.bodyOutline.enabled = true;
        yield return new WaitForSeconds(3);
        if(car)
        {
            car.bodyOutline.enabled = false;
        }
        showOutlineCoroutine = null;
    }

    /// <summary>
    /// Any collider under a GroceryObject entering the scan trigger is offered to Register.
    /// </summary>
    private void OnTriggerEnter(Collider col)
    {
        if (col.GetComponentInParent<GroceryObject>())
        {
            Register(col.GetComponentInParent<GroceryObject>());
        }
    }

    /// <summary>
    /// Charges a grocery only while its name is still listed and its mass is below 10. Setting the
    /// mass to 31 marks it scanned, so re-entering the trigger does not charge it twice. Remove
    /// drops one occurrence, so a name listed twice needs two objects. A price of 2 with a
    /// multiplier of 1.5 adds 3.
    /// </summary>
    void Register(GroceryObject grocery)
    {
        if (groceries.Contains(grocery.groceryName) && grocery.GetComponent<Rigidbody>().mass < 10)
        {
            Shelf.GroceryData data = GroceryManager.instance.GetGroceryData(grocery.groceryName);
            groceries.Remove(grocery.groceryName);
            currentPrice += data.price * PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier;
            SoundManager.instance.PlaySound(SoundManager.SoundType.CashRegisterScan);
            grocery.GetComponent<Rigidbody>().mass = 31;
        }
    }

    /// <summary>
    /// The player may start only when no register is in use and the front customer is within 1 unit
    /// of the register itself, is Paying and has no money animation running. The player must also
    /// not be holding a Pickable, and more than 0.5 seconds must have passed since the last
    /// interaction.
    /// </summary>
    public bool Usable()
    {
        bool available = groceryLines[0] != null && groceryLines[0].stationCustomer && Vector3.Distance(groceryLines[0].stationCustomer.transform.position, transform.position) < 1 && groceryLines[0].stationCustomer.stationCustomerStatus == StationCustomerStatus.Paying && groceryLines[0].stationCustomer.moneyAnimation == null;
        return !CashRegister.IsUsing && available && Pickable.current == null && Time.time > lastInteractTime + .5f;
    }

    /// <summary>
    /// Reads the front customer without a null check; CanComplete calls it only after confirming
    /// that customer exists.
    /// </summary>
    bool IsNear()
    {
        return Vector3.Distance(groceryLines[0].stationCustomer.transform.position, transform.position) < 2;
    }
    /// <summary>
    /// The player path also requires every grocery to be scanned, while the worker path skips that.
    /// Both paths need a front customer with stopTime at or below 0, whose car has been charged or
    /// is not at a pump, and who stands within 2 units of the register.
    /// </summary>
    private bool CanComplete(bool forPlayer)
    {
        if (groceryLines[0] == null) return false;
        if (!forPlayer || groceries.Count <= 0)
        {
            if (groceryLines[0].stationCustomer && groceryLines[0].stationCustomer.stopTime <= 0)
            {
                if (!groceryLines[0].stationCustomer.stationCar || groceryLines[0].stationCustomer.stationCar.payoutAdded || groceryLines[0].stationCustomer.stationCar.curPump == null || !groceryLines[0].stationCustomer.stationCar.curPump.gasPump)
                {
                    return IsNear();
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Does nothing without a front customer. Otherwise it destroys the previous objects, takes the
    /// customer's list, and keeps currentPrice when a car is present because a payout may already
    /// be in it.
    /// </summary>
    public void OnNewCustomer()
    {
        if(!groceryLines[0].stationCustomer)
        {
            return;
        }

        foreach (Rigidbody grocery in spawnedGroceries)
        {
            if(grocery)
            {
                Destroy(grocery.gameObject);
            }
        }
        spawnedGroceries.Clear();

        groceries = groceryLines[0].stationCustomer.selectedGroceries;
        index = 0;
        if(groceryLines[0].stationCustomer.stationCar == null)
        {
            currentPrice = 0;
        }
        foreach (string grocery in groceries)
        {
            Shelf.GroceryData data = GroceryManager.instance.GetGroceryData(grocery);
            // Unknown names are skipped and logged only in debug builds; the spawn point is not
            // advanced.
            if (data == null)
            {
                if(Debug.isDebugBuild)
                {
                    Debug.LogError(grocery + " not found, report to Robin");
                }
                continue;
            }
            GameObject obj = Instantiate(data.spawnObject, enterPositionsParent.GetChild(index).position, enterPositionsParent.GetChild(index).rotation);
            Rigidbody rb = obj.GetComponent<Rigidbody>();
            // Removes Pickable so the item can only be dragged at the counter, not picked up
            // normally.
            Destroy(rb.GetComponent<Pickable>());
            if(rb.GetComponent<GroceryObject>())
            {
                rb.GetComponent<GroceryObject>().Initialize(enterPositionsParent.GetChild(index).position);
                spawnedGroceries.Add(rb);
            }
            else
            {
                // A prefab without a GroceryObject is destroyed and skipped without using a spawn
                // point.
                Destroy(rb.gameObject);
                continue;
            }
            // After the last enter position the next grocery goes back to the first.
            index++;
            if (index >= enterPositionsParent.childCount)
            {
                index = 0;
            }
        }
    }

    float lastInteractTime;
    /// <summary>
    /// Blocked until the TakePumpFromVehicle tutorial is complete, with the warning sent at most
    /// every 5 seconds. After that, it either starts the completion hold or enters register mode.
    /// </summary>
    public void Interact()
    {
        if(!TutorialManager.instance.IsCompleted(TutorialType.TakePumpFromVehicle))
        {
            if(Time.time > TutorialManager.lastTutorialNotificationTime + 5)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI","You need to complete tutorial first"), NotificationType.TutorialUIWarn);
                TutorialManager.lastTutorialNotificationTime = Time.time;
            }
            return;
        }
        if (groceryLines[0].stationCustomer && Vector3.Distance(groceryLines[0].stationCustomer.transform.position, groceryLines[0].waitPositionReference.position) < 1)
        {
            if (CanComplete(true))
            {
                StartCoroutine(Hold());
            }
            else
            {
                CashRegister.IsUsing = this;
                lastInteractTime = Time.time;
                // Hides the third-person character model while the camera sits at the counter.
                SUPERCharacterAIO.instance._3rdPersonCharacterAnimator.gameObject.SetActive(false);
                draggingObject = null;
                UIManager.instance.pressToLookCanvasGroup.alpha = 1;
                index = 0;
                // Spawned groceries whose prefab name, without "(Clone)", is still listed go back
                // onto the spawn points in order; already scanned ones stay where they are.
                foreach (Rigidbody grocery in spawnedGroceries)
                {
                    if (grocery && groceries.Contains(grocery.name.Replace("(Clone)","")))
                    {
                        grocery.position = enterPositionsParent.GetChild(index).position;
                        grocery.rotation = enterPositionsParent.GetChild(index).rotation;
                        index++;
                    }
                }

                // Puts away equipment and drops any held pickable before the player uses the
                // counter.
                if (PlayerEquipment.instance.current >= 0)
                {
                    PlayerEquipment.instance.OnDeselect(false);
                }

                if (Pickable.current)
                {
                    Pickable.current.OnThrow(0, false);
                }
            }
        }
    }

    float t;
    /// <summary>
    /// Fills the interaction slider over 1 second while the key is held; at 60 fps that is about 60
    /// frames. Releasing early resets the slider and pays nothing. On success, currentPrice goes to
    /// the player's money, the objects are cleared and the customer finishes.
    /// </summary>
    IEnumerator Hold()
    {
        t = 0f;
        while (t < 1f && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1f)
        {
            MoneyUI.instance.AddMoney(currentPrice);
            currentPrice = 0;
            foreach (Rigidbody grocery in spawnedGroceries)
            {
                if (grocery)
                {
                    Destroy(grocery.gameObject);
                }
            }
            spawnedGroceries.Clear();
            groceryLines[0].stationCustomer.OnBuyComplete();

            SoundManager.instance.PlaySound(SoundManager.SoundType.CashRegisterComplete);
            TutorialManager.instance.Complete(TutorialType.CompleteCashRegister);
        }
    }

    /// <summary>
    /// A worker cannot act while the player operates this register.
    /// </summary>
    public bool NPCCanInteract()
    {
        if(CashRegister.IsUsing == this)
        {
            return false;
        }
        return CanComplete(false);
    }

    /// <summary>
    /// Prices every still-unscanned name, then sends the whole total to the station's cash instead
    /// of the player's money. With currentPrice 20 and two remaining items priced 2 and 4 at
    /// multiplier 1, 26 goes to moneyInCash. Clearing groceries also clears the customer's own
    /// list.
    /// </summary>
    public void NPCInteract()
    {
        if(NPCCanInteract())
        {
            foreach (string grocery in groceries)
            {
                Shelf.GroceryData data = GroceryManager.instance.GetGroceryData(grocery);
                currentPrice += data.price * PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier;
            }
            this.stationManager.moneyInCash += currentPrice;
            currentPrice = 0;
            groceries.Clear();
            foreach (Rigidbody grocery in spawnedGroceries)
            {
                if (grocery)
                {
                    Destroy(grocery.gameObject);
                }
            }
            spawnedGroceries.Clear();
            groceryLines[0].stationCustomer.OnBuyComplete();
            TutorialManager.instance.Complete(TutorialType.CompleteCashRegister);
            SoundManager.instance.PlaySound(SoundManager.SoundType.CashRegisterComplete, transform.position + Vector3.up);
        }
    }

    /// <summary>
    /// True only when no register at all is in player use and the assigned worker is within 5
    /// units.
    /// </summary>
    private bool IsWorkerHere()
    {
        if(CashRegister.IsUsing == null && AssignedWorker && Vector3.Distance(AssignedWorker.transform.position,transform.position) < 5)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the interaction prompt and restarts a 0.1-second timer to Hide, so the text stays while
    /// Show is called every frame and clears shortly after the calls stop.
    /// </summary>
    public void Show()
    {
        if(IsWorkerHere())
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI","Employee Takes Care");
        }
        else if (groceryLines[0].stationCustomer && Vector3.Distance(groceryLines[0].stationCustomer.transform.position, groceryLines[0].waitPositionReference.position) < 1)
        {
            if (CanComplete(true))
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Hold to Complete"), InteractKey().ToString());
            }
            else if(groceryLines[0].stationCustomer.stationCar && !groceryLines[0].stationCustomer.stationCar.payoutAdded)
            {
                UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI","Vehicle is not filled!");
            }
            else
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Press to Use"), InteractKey().ToString());
            }
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", .1f);
    }

    /// <summary>
    /// Clears the prompt set by Show.
    /// </summary>
    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
