/*
 * Runs one station customer, on foot or arriving by car, as a state machine that moves through
 * shopping, toilet, sink, waiting, paying and leaving, and turns the visit into a rating. Update
 * keeps a customer seated while parented to a car. Otherwise it updates animation, lets
 * BeforeCheckStates pin stationary states to their anchors, counts down stopTime and fires
 * OnStopTimeFinished, then lets CheckStates dispatch by stationCustomerStatus. The per-state
 * methods only set currentDestination and a one-shot OnDestinationReached callback, and Update
 * turns that destination into NavMeshAgent movement. Each check along the way adjusts rating and
 * adds a message, and OnBuyComplete's stop callback clamps the score to 0..5 and passes a Rating
 * to ReputationManager. Initialize must follow each enable so the visit state is rebuilt, while
 * the static stationCustomers list holds every enabled instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.UI;
using SUPERCharacter;

/// <summary>
/// Exposes the player interaction (IInteractable) and the worker interaction (NPCIInteractable). A
/// worker can only act on a customer who is smoking.
/// </summary>
public class StationCustomer : MonoBehaviour, IInteractable, NPCIInteractable
{
    /// <summary>
    /// The current step of the visit. BeforeCheckStates reads it every frame, and CheckStates
    /// dispatches on it at most once per 0.2 seconds.
    /// </summary>
    public StationCustomerStatus stationCustomerStatus;
    Animator animator;
    NavMeshAgent navMeshAgent;
    SkinnedMeshRenderer skinnedMeshRenderer;
    public GroceryLine groceryLine;

    /// <summary>
    /// A one-shot arrival callback set by the To* states. CheckStates calls it once the agent stops
    /// within stoppingDistance + 2 of currentDestination, then clears it and sets
    /// currentDestination back to zero.
    /// </summary>
    System.Action OnDestinationReached;
    /// <summary>
    /// Runs once when stopTime counts down through zero. Update copies it and nulls the field
    /// before calling it, so the callback may assign a new one. Some arrival handlers add to it
    /// with += rather than replacing it.
    /// </summary>
    System.Action OnStopTimeFinished;

    /// <summary>
    /// Every enabled customer. OnEnable adds to it and OnDisable removes from it, and Nearest scans
    /// it.
    /// </summary>
    public static List<StationCustomer> stationCustomers = new List<StationCustomer>();

    /// <summary>
    /// Vector3.zero means there is no destination, and Update only moves the agent while this is
    /// non-zero. Because zero is the sentinel, ToBuyingState treats a shelf whose NavmeshPosition
    /// is zero as missing.
    /// </summary>
    public Vector3 currentDestination;
    public AudioClip enterSound, waitingSound, afterPaySound, heySound, lookGrocerySound, goodMorningSound;
    /// <summary>
    /// Shared by both waiting-at-car states, which replay waitingSound every 40 seconds, and by
    /// PayingState, which uses it against waitingSoundDelay.
    /// </summary>
    float lastWaitingSoundPlayTime;
    /// <summary>
    /// Used only by PayingState. It is re-rolled to a whole number from 30 to 44 after each hey
    /// sound, so the intervals vary.
    /// </summary>
    float waitingSoundDelay = 30f;

    /// <summary>
    /// When no chat name is used, a random entry becomes Rating.from in OnBuyComplete. An entry
    /// that appears twice is twice as likely to be picked.
    /// </summary>
    static string[] customerNames = {"Alex","Emma","Michel","Mert","Yuri","Paula",
    "Rachel","Mustafa","Mete","Rafael","Ediz","Samet","Hasan","Clara","Lera","Muna"
    ,"Kelvin","Alvin","Dominic","Elina","Amaris","Sophia","Selena","Pearl","Sasha"
    ,"Morgan","Leroy","Elvis","Michael","Auston","Ella","Pearl","Moon","Ryan","Egna","Magne",
    "Rigrad","Sadat"};
    /// <summary>
    /// ThrowTrash picks one entry at random. A null entry means nothing is spawned on that throw.
    /// </summary>
    public GameObject[] spawnableTrashes;
    /// <summary>
    /// OnEnable reactivates every entry, then may hide one at random so customers sharing a model
    /// look different.
    /// </summary>
    public GameObject[] randomDisableObject;

    /// <summary>
    /// Assigned by Initialize. If it is missing, IdleState looks up the nearest station within 200
    /// units before doing anything else.
    /// </summary>
    StationManager station;
    /// <summary>
    /// Null for a customer on foot. Many branches split on this: a car customer waits at the car
    /// and gets back in, while a customer on foot walks to the spawn point and is deactivated.
    /// OnDisable destroys the car.
    /// </summary>
    public StationCar stationCar;
    /// <summary>
    /// While above zero, Update returns before waving, CheckStates and navigation, so the customer
    /// stays put for an emote or a task. A later assignment replaces whatever time was left.
    /// </summary>
    public float stopTime;
    /// <summary>
    /// The child named "Paper Bag", found in Awake. It is shown with hand IK targets after paying
    /// when groceries were bought, and hidden again on enable and when getting into the car.
    /// </summary>
    GameObject bagVisualObject;
    /// <summary>
    /// The name label. Its parent object is shown only when a chat name is assigned in Initialize.
    /// </summary>
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI commentText;
    /// <summary>
    /// True from the moment the cigarette emote starts until DropCigarette runs. NPCCanInteract
    /// exposes it to workers.
    /// </summary>
    public bool isUsingCigarette;
    public GameObject cigaretteVisual;
    /// <summary>
    /// Seconds of leaning at the car before smoking begins. It is rolled from 5 to 10 in
    /// ResetVariables and counted down in 0.2-second ticks by WaitingFuelState.
    /// </summary>
    float cigaretteDelay;
    Toilet toilet;
    Sink sink;
    /// <summary>
    /// Non-null while ExitingCar or EnteringCar runs. NeedToDisableNavmesh keeps the agent stopped
    /// during that time, and each coroutine clears it at its end.
    /// </summary>
    Coroutine enterExitCoroutine;
    CashRegister cashRegister;
    /// <summary>
    /// Set true once OnReachedToBuying has picked groceries at a shelf.
    /// </summary>
    public bool grocerySelected;
    /// <summary>
    /// Optional. When null, CheckSmellArea does nothing.
    /// </summary>
    public SmellArea smellArea;
    /// <summary>
    /// Optional. When null, CheckHeatArea does nothing.
    /// </summary>
    public HeatArea heatArea;
    /// <summary>
    /// Allows at most one wave attempt per visit. ResetVariables clears it.
    /// </summary>
    bool waved;
    ArcadeMachine arcadeMachine;
    /// <summary>
    /// True means the arcade is done or was skipped for this visit. It starts true in 24 of 100
    /// rolls, since Range(0, 100) &gt; 75 covers only 76 to 99.
    /// </summary>
    bool arcadePlayed;
    VendingMachine vendingMachine;
    /// <summary>
    /// True means no vending machine visit. It is forced true while an electric bill is unpaid.
    /// </summary>
    bool vendingUsed;
    /// <summary>
    /// True once the customer has sat on the bench, so the bench is visited at most once.
    /// </summary>
    bool benchSitted;
    Bench bench;
    /// <summary>
    /// Seconds spent waiting in the paying line. OnReachedToPay resets it, PayingState adds 0.2 per
    /// tick, and OnBuyComplete turns values above 40 into a penalty.
    /// </summary>
    float inLineTimer;
    /// <summary>
    /// The grocery names returned by station.GetGrocery for this visit.
    /// </summary>
    public List<string> selectedGroceries = new List<string>();
    /// <summary>
    /// Each of these four flags means the customer still wants to do that task. Each is cleared
    /// once the task is done or becomes impossible.
    /// </summary>
    bool pee = true;
    bool buy = true;
    bool wash = true;
    bool cigarette = true;
    /// <summary>
    /// The running score. ResetVariables sets the starting value, every check moves it, and
    /// OnBuyComplete clamps it to 0..5 only at the end, so an easy start has room to absorb
    /// complaints.
    /// </summary>
    int rating = 5;
    /// <summary>
    /// Messages collected during the visit. One is drawn at random as the review text when no chat
    /// message is used.
    /// </summary>
    List<string> ratingMessages = new List<string>();
    /// <summary>
    /// A separate copy of selectedGroceries taken in OnReachedToBuying. Its count decides the
    /// empty-handed exits and whether the bag is shown after paying.
    /// </summary>
    public List<string> selectedRealGroceries = new List<string>();

    /// <summary>
    /// The four "place" message sets (amazing, good, ok, new) are chosen by reputation level in
    /// Initialize. OnBuyComplete removes them again when the final rating is 3 or lower.
    /// </summary>
    static string[] amazingPlaceMessages = {
        "Amazing Place",
        "I love this place",
    };

    static string[] goodPlaceMessages = {
        "Good Place",
        "I will also recommend to my friends",
    };

    static string[] okPlaceMessages = {
        "Ok Place",
        "The owner is interested, it will be valued in the future.",
    };

    static string[] newPlaceMessages = {
        "A new place needs to be discovered",
        "Newly opened, give it a try.",
        "I think it will improve",
        "It doesn't hurt to try",
    };

    /// <summary>
    /// The message sets from here down are complaint or praise lines. Each is added at the point
    /// where the matching check changes rating.
    /// </summary>
    static string[] notFoundWashMessages = {
        "I couldn't find a place to wash my car",
        "I wish there was a place to wash my car",
    };

    static string[] notFoundRepairMessages = {
        "I couldn't find a place to have my car repaired",
        "I wish there was a place where I could fix my car",
    };

    static string[] notFoundMarketMessages = {
        "Market is unavailable",
        "Why is your market closed?",
    };

    static string[] noOneTakeCareMessages = {
        "No one takes care of us.",
        "You need to take care of your customers.",
    };
    static string[] badLookingMarketMessages = {
        "What the fuck of this market? It's literally falling apart!",
        "There are definitely bugs in this market.",
    };

    static string[] badLookingWCMessages = {
        "What kind of toilet is this, it's so small!",
        "I've never seen such a crappy toilet.",
    };

    static string[] nothingToSellMessages = {
        "They have nothing to sell",
        "I wish you could put some product on.",
    };

    static string[] fewProductsMessages = {
        "Very few products",
        "There is very little variety",
    };

    static string[] drinksNotColdMessages = {
        "Drinks are not cold",
        "I like my drink cold.",
    };

    static string[] wrongRefrigatorUsageMessages = {
        "What are these products doing in the cooler?",
        "Do these products need to be in the cooler?",
    };

    static string[] marketPricesHighMessages = {
        "Market prices are high",
        "Market prices are exorbitant",
    };

    static string[] marketPricesLowMessages = {
        "Market products are very affordable",
        "The market is very cheap, excellent!",
    };

    static string[] gasolinePricesHighMessages = {
        "Gasoline price is high",
        "What are these petrol prices?",
    };

    static string[] gasolinePricesLowMessages = {
        "Gasoline is very affordable",
        "Gas prices are so good, run!",
    };

    static string[] theyFollowedMeInToiletMessages = {
        "They followed me in the toilet!",
        "They have no respect.",
    };

    static string[] toiletsAreDirtyMessages = {
        "Toilets are dirty",
        "There is a problem with the toilets",
    };

    static string[] toiletSmellTooBadMessages = {
        "Toilet smell too bad!",
        "There's shit in the toilet!",
    };

    static string[] toiletSmellBadMessages = {
        "Toilet smell bad!",
        "There is a strange smell in the toilet",
    };

    static string[] marketSmellTooBadMessages = {
        "Market smell too bad!",
        "A grocery store couldn't smell worse.",
    };

    static string[] marketSmellBadMessages = {
        "Market smell bad!",
        "There is a strange smell in the market",
    };

    static string[] garbageFoundMessages = {
        "There is garbage everywhere",
        "They don't even pick up the trash",
    };

    static string[] dirtyFoundMessages = {
        "Very dirty place",
        "The floor is pretty bad.",
    };

    static string[] waitLongTimeInLineMessages = {
        "You wait a long time in line.",
        "It's evening while waiting in line",
    };

    static string[] donthaveSinkMessages = {
        "They don't even have sinks",
        "Where will I wash my hands?",
    };

    /// <summary>
    /// Unlike most sets, this one has three lines. Every pick uses the array length, so each line
    /// has an equal chance.
    /// </summary>
    static string[] dontHaveToiletPaperMessages = {
        "Why is there no Toilet Paper?",
        "What should I wipe my ass with?",
        "Don't use the toilet, there's no paper to wipe your ass",
    };

    static string[] donthaveSoapMessages = {
        "It shouldn't be too hard to buy a soap.",
        "I couldn't find the soap??",
    };

    static string[] donthavePaperTowelMessages = {
        "I just wanted to dry my hands :(",
        "No paper towels.",
    };

    static string[] electricPricesHighMessages = {
        "Electric price is high",
        "What are these electric prices?",
    };

    static string[] electricPricesLowMessages = {
        "Electric is very affordable",
        "Electric prices are so good, run!",
    };

    static string[] arcadePricesHighMessages = {
        "Arcade Machine price is high",
        "What are these arcade machine prices?",
    };

    static string[] arcadePricesLowMessages = {
        "Arcade Machine is very affordable",
        "Even just to play games, it's so cheap!",
    };
    static string[] noElectricityMessages = {
        "Why is there no electricity?",
        "They didn't even pay their electricity bills.",
    };
    static string[] noWaterMessages = {
        "There was no water, I couldn't go to the toilet.",
        "They didn't even pay their water bills.",
    };

    static string[] noDecorationAtMarketMessages = {
        "I wish you would decorate it a little.",
        "No decorations, very simple",
    };

    static string[] hasDecorationAtMarketMessages = {
        "The decorations are very nice!",
        "You designed it very beautifully!",
    };

    static string[] coldPlaceMessages = {
        "Place is very cold!",
        "I would get sick from the cold.",
    };

    static string[] hotPlaceMessages = {
        "Place is very hot!",
        "I literally got burned, how hot is here?",
    };

    static string[] fireMessages = {
        "A fire broke out at the station!",
        "There was a fire and I ran away without paying my money hehe",
    };

    /// <summary>
    /// Compares positions on the horizontal plane only, and keeps a customer only if it is strictly
    /// closer than the best so far, which starts at tolerance. For example, with tolerance 4 and
    /// customers at flat distances 5, 3 and 2.5, it returns the third one. An empty list, or nobody
    /// under tolerance, returns null, and on a tie the earlier entry wins.
    /// </summary>
    public static StationCustomer Nearest(Vector3 p, float tolerance = 4)
    {
        float distance = tolerance;
        StationCustomer nearest = null;

        for (int i = 0; i < StationCustomer.stationCustomers.Count; i++)
        {
            Vector3 p2 = p;
            p2.y = 0;
            Vector3 p1 = StationCustomer.stationCustomers[i].transform.position;
            p1.y = 0;
            float newDistance = Vector3.Distance(p2, p1);
            if (newDistance < distance)
            {
                distance = newDistance;
                nearest = StationCustomer.stationCustomers[i];
            }
        }

        return nearest;
    }

    public NavMeshAgent GetNavMeshAgent()
    {
        return this.navMeshAgent;
    }

    /// <summary>
    /// Forces full opacity whatever alpha the caller passed, then restarts a single 10-second
    /// HideComment timer, so a new comment always gets its full display time.
    /// </summary>
    public void OnComment(string msg, Color color)
    {
        color.a = 1;
        commentText.color = color;
        commentText.text = (msg);
        if (IsInvoking("HideComment")) CancelInvoke("HideComment");
        Invoke("HideComment", 10f);
    }

    /// <summary>
    /// While the main camera is within 15 units, the text is kept and the check is pushed back
    /// another 10 seconds. It is cleared only once the camera is farther away.
    /// </summary>
    void HideComment()
    {
        if (Vector3.Distance(transform.position, Camera.main.transform.position) < 15f)
        {
            if (IsInvoking("HideComment")) CancelInvoke("HideComment");
            Invoke("HideComment", 10f);
            return;
        }
        commentText.text = "";
    }

    /// <summary>
    /// The NavMeshPath is allocated once here and refilled by CalculatePath. The random avoidance
    /// priority, 0 to 69, spreads out which agents give way to which. The transform.Find result is
    /// dereferenced directly, so the model needs a child named "Paper Bag".
    /// </summary>
    private void Awake()
    {
        path = new NavMeshPath();
        animator = GetComponentInChildren<Animator>();
        skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        navMeshAgent = GetComponent<NavMeshAgent>();
        navMeshAgent.avoidancePriority = UnityEngine.Random.Range(0, 70);
        bagVisualObject = transform.Find("Paper Bag").gameObject;
    }

    /// <summary>
    /// Registers the customer and resets everything visible, because pooled objects come back with
    /// the state from their last visit.
    /// </summary>
    void OnEnable()
    {
        stationCustomers.Add(this);

        foreach (GameObject go in randomDisableObject)
            if (go)
                go.SetActive(true);

        // Range(0, 100) > 25 is true for 74 of the 100 values, so about three in four customers
        // have one random optional object hidden.
        if (UnityEngine.Random.Range(0, 100) > 25 && randomDisableObject.Length > 0)
            randomDisableObject[UnityEngine.Random.Range(0, randomDisableObject.Length)].SetActive(false);

        // A random Energy value, presumably varying the animation.
        animator.SetFloat("Energy", UnityEngine.Random.Range(0f, 1f));
        animator.SetBool("Carrying", false);
        if (bagVisualObject)
        {
            bagVisualObject.SetActive(false);
            GetComponentInChildren<HandIK>().manualLeftHandIK = null;
            GetComponentInChildren<HandIK>().manualRightHandIK = null;
        }
        if (cigaretteVisual)
            cigaretteVisual.SetActive(false);

        // The label starts hidden. Initialize shows it only when a chat name applies.
        if (nameText)
            nameText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Cleans up whatever the customer held when it is pooled or removed. The car goes with it, and
    /// so does its grocery line slot.
    /// </summary>
    void OnDisable()
    {
        if (stationCar)
            Destroy(stationCar.gameObject);

        stationCustomers.Remove(this);
        stationCar = null;
        if (groceryLine != null && groceryLine.stationCustomer == this)
        {
            // Only the customer at slot 0 of the register has groceries on the counter. Those
            // spawned items are destroyed and the price zeroed so the next customer starts with an
            // empty counter.
            if (groceryLine.cashRegister && groceryLine.cashRegister.groceryLines[0].stationCustomer == this && groceryLine.cashRegister.spawnedGroceries.Count > 0)
            {
                foreach (Rigidbody rb in groceryLine.cashRegister.spawnedGroceries)
                    if (rb)
                        Destroy(rb.gameObject);
                groceryLine.cashRegister.spawnedGroceries.Clear();
                groceryLine.cashRegister.currentPrice = 0;
            }

            groceryLine.stationCustomer = null;
        }

        // The agent is disabled so a pooled object does not keep pathing. Initialize or ExitingCar
        // turns it back on.
        if (navMeshAgent)
            navMeshAgent.enabled = false;
    }

    /// <summary>
    /// Only records the target. Update does the navmesh sampling and path requests, throttled.
    /// </summary>
    void SetDestination(Vector3 target)
    {
        currentDestination = target;
    }

    /// <summary>
    /// Starts a visit. A car customer plays Sitting with IK on and leaves the car through
    /// ExitingCar, while a customer on foot starts Idle with the agent enabled at once. It returns
    /// false, changing nothing beyond enabling the component, if the GameObject is inactive.
    /// </summary>
    public bool Initialize(StationManager station, StationCar stationCar = null)
    {
        this.enabled = true;
        if (!this.gameObject.activeInHierarchy) return false;
        this.station = station;
        this.stationCar = stationCar;
        if (stationCar == null)
        {
            ikActived = false;
            animator.Play("Idle", 0);
        }
        else
        {
            ikActived = true;
            animator.Play("Sitting", 0);
        }
        // ResetVariables clears ratingMessages and sets the base rating. The reputation message
        // below has to be added after this call, or it would be wiped.
        ResetVariables();

        if (nameText && ExampleIRCListener.instance)
        {
            // A chat name is tried only when more than 10 names are registered or the customer
            // came by car. Otherwise the label stays hidden as OnEnable left it.
            if (ExampleIRCListener.instance.registeredNames.Count > 10 || stationCar)
            {
                Chatter chatter = ExampleIRCListener.instance.GetRandomChatter();
                if (SlimUI.ModernMenu.UISettingsManager.twitchActive && chatter != null)
                {
                    nameText.transform.parent.gameObject.SetActive(true);
                    nameText.text = (chatter.tags.displayName);
                }
                else
                {
                    nameText.transform.parent.gameObject.SetActive(false);
                    nameText.text = ("");
                }
            }
        }

        // Level above 3 gives an amazing message, exactly 3 a good one, 2 an ok one, and 1 or less
        // a new-place one. For example, level 3 adds one random goodPlaceMessages line.
        if (ReputationManager.instance.level > 3)
            ratingMessages.Add(amazingPlaceMessages[UnityEngine.Random.Range(0, amazingPlaceMessages.Length)]);
        else if (ReputationManager.instance.level > 2)
            ratingMessages.Add(goodPlaceMessages[UnityEngine.Random.Range(0, goodPlaceMessages.Length)]);
        else if (ReputationManager.instance.level > 1)
            ratingMessages.Add(okPlaceMessages[UnityEngine.Random.Range(0, okPlaceMessages.Length)]);
        else
            ratingMessages.Add(newPlaceMessages[UnityEngine.Random.Range(0, newPlaceMessages.Length)]);

        // Only car customers, on 49 of 100 rolls (51 to 99). The wash point is checked first, and
        // the repair point only if the wash exists, so at most one of these complaints is given.
        // Index 0 of both lists must exist.
        if (UnityEngine.Random.Range(0, 100) > 50 && stationCar)
        {
            if (this.station.clearingPoints[0].upgradeablePump.currentUpgrade <= 0)
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                ratingMessages.Add(notFoundWashMessages[UnityEngine.Random.Range(0, notFoundWashMessages.Length)]);
            }
            else if (this.station.repairingPoints[0].upgradeablePump.currentUpgrade <= 0)
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                ratingMessages.Add(notFoundRepairMessages[UnityEngine.Random.Range(0, notFoundRepairMessages.Length)]);
            }
        }

        // A car customer gets its agent enabled later, inside ExitingCar, after leaving the seat.
        if (stationCar)
            this.enterExitCoroutine = StartCoroutine(ExitingCar());
        else
            this.navMeshAgent.enabled = true;

        return true;
    }

    /// <summary>
    /// Brings every per-visit field back to its start value. It also makes the random choices for
    /// this visit and finds the nearby arcade, vending machine and bench from the current position,
    /// which is the car seat for a car customer.
    /// </summary>
    void ResetVariables()
    {

        animator.SetBool("Leaning", false);
        animator.SetBool("Run", false);

        if (navMeshAgent)
            navMeshAgent.speed = 1.9f;
        cashRegister = null;
        groceryLine = null;
        OnDestinationReached = null;
        OnStopTimeFinished = null;
        enterExitCoroutine = null;
        currentDestination = Vector3.zero;
        stationCustomerStatus = StationCustomerStatus.Idle;
        ratingMessages.Clear();
        selectedGroceries = new List<string>();
        selectedRealGroceries = new List<string>();

        // Easy starts at reputation level + 6 and Medium at level + 4, while other difficulties
        // start at 5. For example, Easy at level 2 starts at 8, so three complaints still end at
        // the 5 cap.
        if (DifficultyManager.instance.difficulty == DifficultyManager.Difficulty.Easy)
            rating = ReputationManager.instance.level + 6;
        else if (DifficultyManager.instance.difficulty == DifficultyManager.Difficulty.Medium)
            rating = ReputationManager.instance.level + 4;
        else
            rating = 5;

        this.pee = true;
        this.toilet = null;
        this.sink = null;
        this.buy = true;

        this.wash = true;
        this.waved = false;
        // Smoking only after the tutorial, and on 69 of 100 rolls (31 to 99).
        this.cigarette = UnityEngine.Random.Range(0, 100) > 30 && TutorialManager.instance.IsCompleted();
        this.cigaretteDelay = UnityEngine.Random.Range(5f, 10f);
        this.arcadePlayed = UnityEngine.Random.Range(0, 100) > 75;
        this.arcadeMachine = ArcadeMachine.Get(this.transform.position);
        // The electric bill check runs when an arcade is nearby or it is night. An unpaid bill
        // removes the arcade target and gives a complaint on half the rolls (0 to 49).
        if (this.arcadeMachine || EnviroSkyMgr.instance.IsNight())
        {
            if (BillsManager.instance.HasElectricBill())
            {
                this.arcadeMachine = null;
                if (UnityEngine.Random.Range(0, 100) < 50)
                {
                    rating--;
                    GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                    ratingMessages.Add(noElectricityMessages[UnityEngine.Random.Range(0, noElectricityMessages.Length)]);
                }
            }
        }

        // Range > 60 is true on 39 of 100 rolls, so about 61% of customers want the vending
        // machine, unless the electric bill is unpaid.
        this.vendingUsed = UnityEngine.Random.Range(0, 100) > 60 || BillsManager.instance.HasElectricBill();
        this.vendingMachine = VendingMachine.Get(this.transform.position);
        this.benchSitted = false;
        this.bench = Bench.Get(this.transform.position);
    }

    /// <summary>
    /// Swings the car door between 0 and 90 degrees about its local Y axis over about one second,
    /// then snaps it to the exact end angle. The sound plays only when the camera is within 10
    /// units. Callers check stationCar.door before starting this.
    /// </summary>
    IEnumerator Door(bool open)
    {
        if (Vector3.Distance(transform.position, Camera.main.transform.position) < 10f)
        {
            if (open)
                SoundManager.instance.PlaySound(SoundManager.SoundType.CarDoorOpen);
            else
                SoundManager.instance.PlaySound(SoundManager.SoundType.CarDoorClose);
        }
        float t = 0;
        while (t < 1)
        {
            if (open)
                stationCar.door.transform.localEulerAngles = Vector3.Lerp(Vector3.zero, new Vector3(0, 90f, 0), t);
            else
                stationCar.door.transform.localEulerAngles = Vector3.Lerp(new Vector3(0, 90f, 0), Vector3.zero, t);
            t += Time.deltaTime * 1f;
            yield return new WaitForEndOfFrame();
        }
        if (open)
            stationCar.door.transform.localEulerAngles = new Vector3(0, 90f, 0);
        else
            stationCar.door.transform.localEulerAngles = Vector3.zero;
        yield break;
    }

    /// <summary>
    /// Steps out of the car in a fixed order. Open the door, wait, unparent, move with the agent
    /// off, close the door, then re-enable the agent. The agent must stay disabled while the
    /// position is lerped by hand, or it would pull the customer back.
    /// </summary>
    IEnumerator ExitingCar()
    {
        if (stationCar.door)
            yield return Door(true);
        yield return new WaitForSeconds(0.25f);
        ikActived = false;
        // Keeping world position on unparenting stops Update's seated branch from pinning the
        // customer to the seat.
        transform.SetParent(null, true);
        navMeshAgent.enabled = false;
        animator.SetInteger("EmoteIndex", 0);
        animator.SetTrigger("Emote");
        float t = 0f;
        // The exit spot is 0.75 units to the car's left and 0.25 behind the current position. It
        // snaps to the navmesh within 5 units when a point is found there, and is otherwise used
        // as it is.
        Vector3 target = transform.position + -stationCar.transform.right * 0.75f + -stationCar.transform.forward * 0.25f;

        if (NavMesh.SamplePosition(target, out NavMeshHit hit, 5, NavMesh.AllAreas))
            target = hit.position;

        // Clears pitch and roll inherited from the seat so the customer stands upright.
        Vector3 e = transform.eulerAngles;
        e.z = 0;
        e.x = 0;
        transform.eulerAngles = e;
        t = 0f;
        Vector3 startp = transform.position;
        while (t < 1)
        {
            transform.position = Vector3.Lerp(startp, target, t);

            t += Time.deltaTime * 1f;
            yield return new WaitForEndOfFrame();
        }
        if (stationCar.door)
            yield return Door(false);

        navMeshAgent.enabled = true;
        yield return new WaitForSeconds(0.5f);
        // Trash may be dropped 1.5 to 3.5 seconds after getting out.
        Invoke("ThrowTrash", Random.Range(1.5f, 3.5f));
        // The status changes only if the car still exists, so that the next CheckStates tick sends
        // the customer to lean at the car.
        if (stationCar)
            this.stationCustomerStatus = StationCustomerStatus.ToWaitingFuel;
        this.enterExitCoroutine = null;
        yield break;
    }



    /// <summary>
    /// Gets back into the car, the reverse of ExitingCar. It ends parented to the seat, which hands
    /// control to the seated branch of Update.
    /// </summary>
    IEnumerator EnteringCar()
    {
        navMeshAgent.enabled = false;
        float t = 0f;
        Vector3 startp = transform.position;
        Vector3 target = stationCar.sitPositionTransform.position + -stationCar.transform.right * 1f;
        // From more than 3 units away, the customer first slides to a point 1 unit left of the
        // seat, at half speed, which takes about two seconds.
        if (Vector3.Distance(startp, target) > 3)
        {
            while (t < 1)
            {
                transform.position = Vector3.Lerp(startp, target, t);
                t += Time.deltaTime * 0.5f;
                yield return new WaitForEndOfFrame();
            }
        }
        if (stationCar.door)
            yield return Door(true);


        if (bagVisualObject)
        {
            bagVisualObject.SetActive(false);
            this.GetComponentInChildren<HandIK>().manualLeftHandIK = null;
            this.GetComponentInChildren<HandIK>().manualRightHandIK = null;
        }
        
        animator.SetInteger("EmoteIndex", 1);
        animator.SetTrigger("Emote");

        t = 0f;
        startp = transform.position;
        Quaternion startR = transform.rotation;
        // More than 5 units from the seat, t is set to 1, which skips the glide. The customer then
        // jumps to the seat when parented below.
        if (Vector3.Distance(startp, stationCar.sitPositionTransform.position) > 5)
            t = 1;
        while (t < 1)
        {
            transform.position = Vector3.Lerp(startp, stationCar.sitPositionTransform.position, t);
            transform.rotation = Quaternion.Lerp(startR, stationCar.sitPositionTransform.rotation, t);
            t += Time.deltaTime * 3f;
            yield return new WaitForEndOfFrame();
        }

        if (stationCar.door)
            yield return Door(false);

        // The engine sound is skipped for electric cars and when the camera is 10 or more units
        // away.
        if (Vector3.Distance(transform.position, Camera.main.transform.position) < 10f && stationCar.fuelType != StationCar.FuelType.Electric)
            SoundManager.instance.PlaySound(SoundManager.SoundType.StartEngine);
        ikActived = true;
        // Parenting with zero local pose is what Update's first branch detects and keeps in place
        // every frame.
        transform.SetParent(stationCar.sitPositionTransform, true);
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;

        this.enterExitCoroutine = null;
        yield break;
    }

    /// <summary>
    /// True while the base layer plays any state not tagged Idle, such as an emote, or while an
    /// enter or exit coroutine runs. Update then stops the agent.
    /// </summary>
    bool NeedToDisableNavmesh()
    {
        if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle") || this.enterExitCoroutine != null)
            return true;
        return false;
    }

    float lastPositionChangedCheckTime;
    bool _positionChanged;
    Vector3 lastPosition;

    /// <summary>
    /// Samples movement every 0.2 seconds and caches the result in between. More than 0.1 units
    /// between samples means moving, which is about 0.5 units per second. For example, 0.05 units
    /// in 0.2 seconds counts as standing still.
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
    /// The smoothed weight for animator layer 1. It heads toward 1 while that layer is out of its
    /// Idle-tagged state and toward 0 otherwise.
    /// </summary>
    float layerWeight;
    /// <summary>
    /// True while the customer sits in the car and false once on foot.
    /// </summary>
    public bool ikActived = true;

    /// <summary>
    /// Cache for SamplePosition, refreshed at most every 0.3 seconds. _SampleHit is read by Update.
    /// </summary>
    float lastSamplePositionTime;
    bool _SamplePosition;
    NavMeshHit _SampleHit;

    /// <summary>
    /// Cache for CalculatePath, refreshed at most every 0.4 seconds. It reuses the single path
    /// object made in Awake.
    /// </summary>
    float lastCalculatePathTime;
    bool _CalculatePath;
    NavMeshPath path;

    /// <summary>
    /// Runs every frame before any agent check. For each stationary state it points
    /// currentDestination at that state's anchor and eases position and rotation toward it, with
    /// Paying moving twice as fast. This pinning works even with the agent disabled.
    /// </summary>
    void BeforeCheckStates()
    {
        if (this.stationCustomerStatus == StationCustomerStatus.Paying)
        {
            if (groceryLine != null)
            {
                SetDestination(groceryLine.waitPositionReference.position);
                transform.position = Vector3.Lerp(transform.position, groceryLine.waitPositionReference.position, Time.deltaTime * 1f);
                transform.rotation = Quaternion.Lerp(transform.rotation, groceryLine.waitPositionReference.rotation, Time.deltaTime * 2f);
            }
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.WaitingLine || this.stationCustomerStatus == StationCustomerStatus.WaitingFuel)
        {
            if (this.stationCar != null)
            {
                SetDestination(this.stationCar.leanPositionTransform.position);
                transform.position = Vector3.Lerp(transform.position, this.stationCar.leanPositionTransform.position, Time.deltaTime * 0.5f);
                transform.rotation = Quaternion.Lerp(transform.rotation, this.stationCar.leanPositionTransform.rotation, Time.deltaTime * 1f);
            }
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Peeing)
        {
            if (this.toilet != null)
            {
                SetDestination(this.toilet.sitPosition.position);
                transform.position = Vector3.Lerp(transform.position, this.toilet.sitPosition.position, Time.deltaTime * 0.5f);
                transform.rotation = Quaternion.Lerp(transform.rotation, this.toilet.sitPosition.rotation, Time.deltaTime * 1f);
            }
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Washing)
        {
            if (this.sink != null)
            {
                SetDestination(this.sink.sitPosition.position);
                transform.position = Vector3.Lerp(transform.position, this.sink.sitPosition.position, Time.deltaTime * 0.5f);
                transform.rotation = Quaternion.Lerp(transform.rotation, this.sink.sitPosition.rotation, Time.deltaTime * 1f);
            }
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ArcadeMachine)
        {
            if (this.arcadeMachine != null)
            {
                SetDestination(this.arcadeMachine.referencePosition.position);
                transform.position = Vector3.Lerp(transform.position, this.arcadeMachine.referencePosition.position, Time.deltaTime * 0.5f);
                transform.rotation = Quaternion.Lerp(transform.rotation, this.arcadeMachine.referencePosition.rotation, Time.deltaTime * 1f);
            }
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.VendingMachine)
        {
            if (this.vendingMachine != null)
            {
                SetDestination(this.vendingMachine.referencePosition.position);
                transform.position = Vector3.Lerp(transform.position, this.vendingMachine.referencePosition.position, Time.deltaTime * 0.5f);
                transform.rotation = Quaternion.Lerp(transform.rotation, this.vendingMachine.referencePosition.rotation, Time.deltaTime * 1f);
            }
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Bench)
        {
            if (this.bench != null)
            {
                SetDestination(this.bench.referencePosition.position);
                transform.position = Vector3.Lerp(transform.position, this.bench.referencePosition.position, Time.deltaTime * 0.5f);
                transform.rotation = Quaternion.Lerp(transform.rotation, this.bench.referencePosition.rotation, Time.deltaTime * 1f);
            }
            // On the bench, the customer gets up when there is no car or fuel is no longer pending
            // at a working pump, and a register is available. The bench is freed and the agent is
            // re-enabled and warped to the bench's navmesh point.
            if (!this.stationCar || this.stationCar.requiredFuel <= 0 || this.stationCar.curPump == null || !this.stationCar.curPump.gasPump)
            {
                if (this.station.GetCashRegister(this))
                {
                    this.stationCustomerStatus = StationCustomerStatus.Idle;
                    animator.SetInteger("EmoteIndex", -1);
                    if (this.bench != null)
                        this.bench.customer = null;
                    this.navMeshAgent.enabled = true;
                    if (this.bench != null)
                        this.navMeshAgent.Warp(this.bench.NavmeshPosition());
                    return;
                }
            }
            // Otherwise the agent stays disabled on the bench. That also stops CheckStates, so
            // leaving the bench is decided only in this method.
            if (this.navMeshAgent.enabled) this.navMeshAgent.enabled = false;
        }
    }
    /// <summary>
    /// Waving is allowed only while walking to buy, to the bench or to the toilet, while on the
    /// bench, or while leaning at the car for fuel.
    /// </summary>
    bool CanWave()
    {
        return this.stationCustomerStatus == StationCustomerStatus.ToBuying ||
            this.stationCustomerStatus == StationCustomerStatus.ToBench ||
            this.stationCustomerStatus == StationCustomerStatus.ToPeeing ||
            this.stationCustomerStatus == StationCustomerStatus.Bench ||
            this.stationCustomerStatus == StationCustomerStatus.WaitingFuel;
    }

    void Update()
    {
        // if transform has a parent it means we are sitting in a car
        if (transform.parent != null)
        {
            // A seated customer is kept at the seat and in a Sit-tagged state, and everything else
            // is skipped.
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
            if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("Sit"))
                animator.Play("Sitting");

            animator.SetBool("Idle", true);
            return;
        }

        // A customer who is unparented but still in a Sit-tagged animation within 15 units of the
        // nearest station's car spawn point is deactivated, which runs OnDisable cleanup.
        if (Vector3.Distance(StationManager.GetNearest(transform.position).carSpawnPointReference.position, transform.position) < 15f)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Sit"))
            {
                this.gameObject.SetActive(false);
            }
        }

        animator.SetBool("Idle", !PositionChanged());

        // Layer 1 weight moves toward 0 or 1 at rate 10 per second, so overlay animations fade in
        // and out instead of popping.
        float lw = animator.GetCurrentAnimatorStateInfo(1).IsTag("Idle") ? 0 : 1;
        layerWeight = Mathf.Lerp(layerWeight, lw, Time.deltaTime * 10f);
        animator.SetLayerWeight(1, layerWeight);

        // The stationary pinning runs before the agent checks below, so it still applies on the
        // bench, where the agent is disabled.
        BeforeCheckStates();

        // No state logic runs without an enabled agent that is on the navmesh.
        if (!navMeshAgent.enabled)
            return;

        if (!navMeshAgent.isOnNavMesh)
            return;

        // A stopped agent gets avoidance priority 0, which is Unity's highest, so moving agents
        // steer around it. A new random priority is given when it moves again.
        if (NeedToDisableNavmesh())
        {
            if (navMeshAgent && !navMeshAgent.isStopped)
            {
                navMeshAgent.isStopped = true;
                navMeshAgent.avoidancePriority = 0;
            }
        }
        else
        {
            if (navMeshAgent && navMeshAgent.isStopped)
            {
                navMeshAgent.isStopped = false;
                navMeshAgent.avoidancePriority = Random.Range(0, 70);
            }
        }

        // Counts stopTime down by deltaTime and returns even on the frame it expires, so
        // CheckStates resumes on the next frame. For example, 0.1 seconds at 0.016 seconds per
        // frame fires on the seventh frame.
        if (stopTime > 0)
        {
            stopTime -= Time.deltaTime;
            if (stopTime <= 0)
            {
                System.Action finished = OnStopTimeFinished;
                OnStopTimeFinished = null;
                if (finished != null) finished();
            }
            return;
        }

        // A wave is tried once, when the customer is in a waving state, visible on screen and
        // within 15 units of the camera.
        if (!waved && CanWave())
        {
            if (skinnedMeshRenderer && skinnedMeshRenderer.isVisible && Vector3.Distance(transform.position, Camera.main.transform.position) < 15)
                Wave();
        }
        CheckStates();
        // The destination is snapped to the navmesh within 10 units. With no complete path, the
        // agent is warped straight to the snapped point instead of walking.
        if (currentDestination != Vector3.zero && SamplePosition(currentDestination, 10f, NavMesh.AllAreas))
        {
            if (!navMeshAgent.isOnNavMesh || !CalculatePath(_SampleHit.position) || path.status != NavMeshPathStatus.PathComplete)
            {
                navMeshAgent.Warp(_SampleHit.position);
            }
            else
            {
                // While the agent's destination differs from currentDestination, the path request
                // is sent again only every fifth frame.
                if (navMeshAgent.destination != currentDestination)
                {
                    if (Time.frameCount % 5 == 0)
                        navMeshAgent.SetDestination(_SampleHit.position);
                }
            }
        }
    }

    /// <summary>
    /// Throttled NavMesh.SamplePosition. Between refreshes it returns the previous result and
    /// leaves _SampleHit unchanged, even if the target has changed.
    /// </summary>
    bool SamplePosition(Vector3 targetPosition, float maxDistance, int areaMask)
    {
        if (Time.time > lastSamplePositionTime + 0.3f)
        {
            lastSamplePositionTime = Time.time;
            _SamplePosition = NavMesh.SamplePosition(targetPosition, out this._SampleHit, maxDistance, areaMask);

        }
        return _SamplePosition;
    }

    /// <summary>
    /// Throttled path calculation into the shared path. Between refreshes it returns the last
    /// success flag.
    /// </summary>
    bool CalculatePath(Vector3 targetPosition)
    {
        if (Time.time > lastCalculatePathTime + 0.4f)
        {
            lastCalculatePathTime = Time.time;
            _CalculatePath = navMeshAgent.CalculatePath(targetPosition, this.path);
        }
        return _CalculatePath;
    }

    /// <summary>
    /// True when every name equals the first one, and also for an empty list. The empty string
    /// marks that nothing has been seen yet. For example, ["A","A"] gives true and ["A","B"] gives
    /// false at the second entry.
    /// </summary>
    bool AllGroceriesSame()
    {
        string str = "";
        for (int i = 0; i < selectedRealGroceries.Count; i++)
        {
            if (str != selectedGroceries[i])
            {
                if (str.Length > 0)
                    return false;
                else
                    str = selectedGroceries[i];
            }
        }
        return true;
    }

    /// <summary>
    /// waved is set before the roll, so a customer gets only one chance. The wave emote plays on 34
    /// of 100 rolls (66 to 99).
    /// </summary>
    private void Wave()
    {
        if (this.waved == true)
            return;

        this.waved = true;

        if (UnityEngine.Random.Range(0, 100) > 65)
        {
            animator.SetInteger("EmoteIndex", 28);
            animator.SetTrigger("Emote");
        }
    }

    /// <summary>
    /// The arrival handler at a shelf. It clears buy, plays a greeting, checks market upgrade and
    /// decoration, picks groceries, then checks stock, cooling and prices, each adjusting rating.
    /// It ends by setting a pause after which the customer heads to pay.
    /// </summary>
    void OnReachedToBuying(Shelf shelf)
    {
        if (shelf == null)
        {
            stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        buy = false;
        stationCustomerStatus = StationCustomerStatus.Buying;

        // The morning greeting plays when the time of day is strictly between 6 and 14. Otherwise
        // the ordinary enter sound plays.
        if (EnviroSkyMgr.instance.GetTimeOfDay() > 6 && EnviroSkyMgr.instance.GetTimeOfDay() < 14 && goodMorningSound)
            SoundManager.PlaySound(goodMorningSound, transform.position + Vector3.up);
        else if (enterSound)
            SoundManager.PlaySound(enterSound, transform.position + Vector3.up);

        if (GameManager.instance.marketUpgradeable.currentUpgrade < 2)
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
            ratingMessages.Add(badLookingMarketMessages[UnityEngine.Random.Range(0, badLookingMarketMessages.Length)]);
        }

        if (shelf.isCooler)
            StartCoroutine(OpenShelfDoor(shelf));

        // Any decoration within 10 units gives +1, and none gives −1, so this check always moves
        // the score.
        if (Decoration.GetNearest(transform.position, 10f))
        {
            rating++;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Happy);
            ratingMessages.Add(hasDecorationAtMarketMessages[UnityEngine.Random.Range(0, hasDecorationAtMarketMessages.Length)]);
        }
        else
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
            ratingMessages.Add(noDecorationAtMarketMessages[UnityEngine.Random.Range(0, noDecorationAtMarketMessages.Length)]);
        }
        // Only the horizontal direction is used, so the customer turns to the shelf without
        // tilting.
        Vector3 dir = shelf.transform.position - transform.position;
        dir.y = 0;
        transform.rotation = Quaternion.LookRotation(dir);
        // Wanted amount is a random 1 to 3 multiplied by the shelf upgrade + 1. For example,
        // upgrade 2 and a roll of 2 want 6 items, and getting fewer than 6 counts as few products.
        int grocerySize = UnityEngine.Random.Range(1, 4);
        grocerySize *= (shelf.upgradeablePump.currentUpgrade + 1);
        selectedGroceries = station.GetGrocery(grocerySize, shelf);
        selectedRealGroceries = selectedGroceries.ToList();
        // The pause is 2 seconds by default, 4.1 seconds with items, and 9 seconds with nothing,
        // during which CheckStates is held.
        stopTime = 2f;
        if (selectedGroceries != null)
        {
            if (selectedGroceries.Count > 0)
            {
                stopTime = 4.1f;
                animator.SetInteger("EmoteIndex", 3);
                animator.SetTrigger("Emote");
            }
            else
            {
                stopTime = 9f;
                animator.SetInteger("EmoteIndex", 22);
                animator.SetTrigger("Emote");
            }
            if (selectedGroceries.Count <= 0)
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Gross);
                ratingMessages.Add(nothingToSellMessages[UnityEngine.Random.Range(0, nothingToSellMessages.Length)]);
                // A customer on foot with nothing to buy leaves after the 9-second pause, and no
                // pay callback is set. A car customer carries on toward paying, which covers the
                // fuel.
                if (stationCar == null)
                {
                    stationCustomerStatus = StationCustomerStatus.Returning;
                    return;
                }
            }
            if (selectedGroceries.Count < grocerySize || AllGroceriesSame())
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                ratingMessages.Add(fewProductsMessages[UnityEngine.Random.Range(0, fewProductsMessages.Length)]);
            }
            // Stops at the first drink that is not cold, whether from a non-cooler shelf or an
            // unpaid electric bill, or at the first non-drink in a cooler. So at most one of these
            // two complaints is given per visit.
            for (int i = 0; i < selectedGroceries.Count; i++)
            {
                string g = selectedGroceries[i];
                Shelf.GroceryData d = GroceryManager.instance.GetGroceryData(g);
                if (d.isDrink)
                {
                    if (!shelf.isCooler || BillsManager.instance.HasElectricBill())
                    {
                        rating--;
                        GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                        ratingMessages.Add(drinksNotColdMessages[UnityEngine.Random.Range(0, drinksNotColdMessages.Length)]);
                        break;
                    }
                }
                if (!d.isDrink && shelf.isCooler)
                {
                    rating--;
                    GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                    ratingMessages.Add(wrongRefrigatorUsageMessages[UnityEngine.Random.Range(0, wrongRefrigatorUsageMessages.Length)]);
                    break;
                }
            }
            // thinking they know the true price from your price
            if (PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier > 1.1f)
            {
                // Above 1.1 the complaint comes on half the rolls, and above 1.25 it always comes.
                // For example, 1.2 gives a 50% chance and 1.3 a certain −1. The cheap side mirrors
                // this with +2 below 0.9, certain below 0.75.
                if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier > 1.25f)
                {
                    rating--;
                    GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                    ratingMessages.Add(marketPricesHighMessages[UnityEngine.Random.Range(0, marketPricesHighMessages.Length)]);
                }
            }
            else if (PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier < 0.9f)
            {
                if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier < 0.75f)
                {
                    rating += 2;
                    GameManager.instance.Emote(transform, GameManager.EmoteType.Happy);
                    ratingMessages.Add(marketPricesLowMessages[UnityEngine.Random.Range(0, marketPricesLowMessages.Length)]);
                }
            }
        }

        grocerySelected = true;
        Invoke("LookGrocerySound", 2f);
        // When the pause ends the customer heads to pay. The pickup sound plays only if something
        // was chosen.
        OnStopTimeFinished = () =>
        {
            stationCustomerStatus = StationCustomerStatus.ToPaying;
            if (selectedGroceries.Count > 0)
                SoundManager.instance.PlaySound(SoundManager.SoundType.SelectedGroceries, transform.position + Vector3.up);
        };
    }
    /// <summary>
    /// Opens a cooler shelf's animated door for 4 seconds. The shelf and its animator are checked
    /// again after the wait, since the shelf may be gone by then.
    /// </summary>
    IEnumerator OpenShelfDoor(Shelf shelf)
    {
        if (shelf)
        if (shelf.GetComponentInChildren<Animator>())
            shelf.GetComponentInChildren<Animator>().SetBool("Open", true);

        yield return new WaitForSeconds(4f);

        if (shelf)
        if (shelf.GetComponentInChildren<Animator>())
            shelf.GetComponentInChildren<Animator>().SetBool("Open", false);
    }

    /// <summary>
    /// Active while a path exists or is pending and the agent is more than stoppingDistance + 0.2
    /// from its destination. For example, with stoppingDistance 0.5 it is active beyond 0.7 units.
    /// </summary>
    bool AgentActive()
    {
        return (navMeshAgent.hasPath || navMeshAgent.pathPending) && Vector3.Distance(navMeshAgent.destination, transform.position) > navMeshAgent.stoppingDistance + 0.2f;
    }

    float lastAvoidancePriorityChangeTime;
    float lastStateCheckTime;

    /// <summary>
    /// Arrival detection runs every frame. State dispatch is throttled to one tick per 0.2 seconds,
    /// which is why the per-tick timers in the state methods add 0.2.
    /// </summary>
    void CheckStates()
    {
        if (AgentActive())
        {
            // An agent that is moving slower than 0.5 re-rolls its avoidance priority at most
            // every 3 seconds, which can free agents blocking each other.
            if (navMeshAgent.velocity.magnitude < 0.5f)
            {
                if (Time.time > lastAvoidancePriorityChangeTime + 3f)
                {
                    this.lastAvoidancePriorityChangeTime = Time.time;
                    navMeshAgent.avoidancePriority = UnityEngine.Random.Range(0, 70);
                }
            }

            return;
        }

        // The agent's destination is the navmesh-snapped point, not currentDestination itself, so
        // arrival allows stoppingDistance + 2 of slack.
        if (OnDestinationReached != null)
            if (Vector3.Distance(navMeshAgent.destination, currentDestination) < navMeshAgent.stoppingDistance + 2f)
            {
                currentDestination = Vector3.zero;
                OnDestinationReached();
                OnDestinationReached = null;
            }
        if (Time.time < lastStateCheckTime + 0.2f)
            return;
        lastStateCheckTime = Time.time;

        // The fire reaction happens once per visit, because Run stays set until ResetVariables. It
        // speeds the customer up, costs 2 points, cuts any pause to 0.1 seconds, and skips state
        // dispatch on that tick.
        if (!animator.GetBool("Run"))
        {
            if (Fire.GetNearest(transform.position) || (stationCar && stationCar.fire))
            {
                animator.SetBool("Run", true);
                navMeshAgent.speed = 3.3f;
                
                rating -= 2;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Gross);
                ratingMessages.Add(fireMessages[UnityEngine.Random.Range(0, fireMessages.Length)]);
                
                if (this.stopTime > 0.1f)
                    this.stopTime = 0.1f;
                return;
            }
        }

        if (this.stationCustomerStatus == StationCustomerStatus.Idle)
        {
            IdleState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Buying)
        {
            BuyingState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Paying)
        {
            PayingState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Peeing)
        {
            PeeingState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.WaitingLine)
        {
            WaitingLineState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToWaitingLine)
        {
            ToWaitingLineState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Returning)
        {
            ReturningState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToBuying)
        {
            ToBuyingState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToPaying)
        {
            ToPayingState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToPeeing)
        {
            ToPeeingState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToSink)
        {
            ToSinkState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Washing)
        {
            SinkState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.WaitingFuel)
        {
            WaitingFuelState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToWaitingFuel)
        {
            ToWaitingFuelState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToArcadeMachine)
        {
            ToArcadeMachineState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ArcadeMachine)
        {
            ArcadeMachineState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToBench)
        {
            ToBenchState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.Bench)
        {
            BenchState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.ToVendingMachine)
        {
            ToVendingMachineState();
        }
        else if (this.stationCustomerStatus == StationCustomerStatus.VendingMachine)
        {
            VendingMachineState();
        }
    }

    /// <summary>
    /// The first step of a visit, and the fallback whenever a task falls through. It makes sure a
    /// station is known and decides once whether a toilet is usable. Then it picks the next task in
    /// priority order: toilet, shopping, leaving.
    /// </summary>
    void IdleState()
    {
        if (!station)
        {
            station = StationManager.GetNearest(transform.position, 200f);
        }
        else
        {
            if (toilet == null && pee)
            {
                toilet = station.GetToilet();
                // An unpaid water bill takes away both the toilet and the wish to use it, with a
                // complaint on half the rolls.
                if (toilet && BillsManager.instance.HasWaterBill())
                {
                    toilet = null;
                    pee = false;
                    if (UnityEngine.Random.Range(0, 100) < 50)
                    {
                        rating--;
                        GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                        ratingMessages.Add(noWaterMessages[UnityEngine.Random.Range(0, noWaterMessages.Length)]);
                    }
                }
            }

            // With a toilet, 31 of 100 rolls (0 to 30) go to the toilet. A failed roll goes on to
            // shopping even though pee is still true.
            if (this.toilet != null && UnityEngine.Random.Range(0, 100) <= 30)
                stationCustomerStatus = StationCustomerStatus.ToPeeing;
            else if (this.buy)
                this.stationCustomerStatus = StationCustomerStatus.ToBuying;
            else
                this.stationCustomerStatus = StationCustomerStatus.Returning;
        }
    }

    /// <summary>
    /// Leaning at the car while there is no register available. Leaving the lean point sends the
    /// customer back to walk there. The waiting sound repeats every 40 seconds.
    /// </summary>
    void WaitingLineState()
    {
        if (!stationCar)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            animator.SetBool("Leaning", false);
            return;
        }
        else
            if (Vector3.Distance(transform.position, stationCar.leanPositionTransform.position) < navMeshAgent.stoppingDistance + 0.1f)
                animator.SetBool("Leaning", true);
            else
            {
                this.stationCustomerStatus = StationCustomerStatus.ToWaitingLine;
                animator.SetBool("Leaning", false);
                return;
            }

        // A customer who has already shopped goes back to pay; the others start over from Idle.
        if (station.GetCashRegister(this))
        {
            this.stationCustomerStatus = buy ? StationCustomerStatus.Idle : StationCustomerStatus.ToPaying;
            animator.SetBool("Leaning", false);
        }

        if (Time.time > lastWaitingSoundPlayTime + 40f)
        {
            lastWaitingSoundPlayTime = Time.time;
            if (waitingSound)
                SoundManager.PlaySound(waitingSound, transform.position + Vector3.up);
        }
    }


    /// <summary>
    /// On the way to wait at the car, a free vending machine, then a free arcade, then a free bench
    /// are each tried once before walking to the car. A customer on foot has no car to wait at and
    /// goes back to Idle.
    /// </summary>
    void ToWaitingLineState()
    {
        if (!vendingUsed && vendingMachine && vendingMachine.customer == null)
        {
            this.stationCustomerStatus = StationCustomerStatus.ToVendingMachine;
            return;
        }


        if (!arcadePlayed && arcadeMachine && arcadeMachine.customer == null)
        {
            this.stationCustomerStatus = StationCustomerStatus.ToArcadeMachine;
            return;
        }

        if (!benchSitted && bench && bench.customer == null)
        {
            this.stationCustomerStatus = StationCustomerStatus.ToBench;
            return;
        }

        if (!stationCar)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
        }
        else
        {
            SetDestination(this.stationCar.leanPositionTransform.position);
            OnDestinationReached = () =>
            {
                this.stationCustomerStatus = StationCustomerStatus.WaitingLine;
            };
        }
    }

    /// <summary>
    /// Leaning at the car while it fuels. The same vending, arcade and bench diversions apply, and
    /// Leaning is cleared when taking one.
    /// </summary>
    void WaitingFuelState()
    {
        if (!stationCar)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            animator.SetBool("Leaning", false);
            return;
        }

        if (!vendingUsed && vendingMachine && vendingMachine.customer == null)
        {
            this.stationCustomerStatus = StationCustomerStatus.ToVendingMachine;
            animator.SetBool("Leaning", false);
            return;
        }

        if (!arcadePlayed && arcadeMachine && arcadeMachine.customer == null)
        {
            this.stationCustomerStatus = StationCustomerStatus.ToArcadeMachine;
            animator.SetBool("Leaning", false);
            return;
        }

        if (!benchSitted && bench && bench.customer == null)
        {
            this.stationCustomerStatus = StationCustomerStatus.ToBench;
            animator.SetBool("Leaning", false);
            return;
        }

        if (Vector3.Distance(transform.position, stationCar.leanPositionTransform.position) < navMeshAgent.stoppingDistance + 0.1f)
            animator.SetBool("Leaning", true);
        else
        {
            this.stationCustomerStatus = StationCustomerStatus.ToWaitingFuel;
            animator.SetBool("Leaning", false);
            return;
        }

        // Once fuel is no longer pending at a working pump, the customer goes to Idle if a
        // register is available, or to ToWaitingLine otherwise. The method does not return here,
        // so the smoking countdown and sound below still run on this tick.
        if (this.stationCar.requiredFuel <= 0 || this.stationCar.curPump == null || !this.stationCar.curPump.gasPump)
        {
            if (station.GetCashRegister(this))
                this.stationCustomerStatus = StationCustomerStatus.Idle;
            else
                this.stationCustomerStatus = StationCustomerStatus.ToWaitingLine;
            animator.SetBool("Leaning", false);
        }

        // cigaretteDelay counts down only while the customer is leaning at the car. The state
        // runs once per 0.2-second tick, so each tick counts 0.2 seconds.
        if (this.cigarette)
        {
            // The cigarette holds the customer for 30.5 seconds, then DropCigarette(true) bins or
            // drops it. For example, a delay of 6 is used up after 30 ticks, about 6 seconds of
            // leaning.
            if (this.cigaretteDelay <= 0)
            {
                this.cigarette = false;
                this.isUsingCigarette = true;
                this.stopTime = 30.5f;
                animator.SetInteger("EmoteIndex", 29);
                animator.SetTrigger("Emote");
                if (cigaretteVisual) cigaretteVisual.SetActive(true);
                OnStopTimeFinished = () =>
                {
                    DropCigarette(true);
                };
            }
            else
            {
                cigaretteDelay -= 0.2f;
            }

        }

        if (Time.time > lastWaitingSoundPlayTime + 40f)
        {
            lastWaitingSoundPlayTime = Time.time;
            if (waitingSound)
                SoundManager.PlaySound(waitingSound, transform.position + Vector3.up);
        }
    }

    /// <summary>
    /// Walks to the car's lean point and switches to WaitingFuel on arrival. Without a car the
    /// customer returns to Idle.
    /// </summary>
    void ToWaitingFuelState()
    {
        if (!stationCar)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
        }
        else
        {
            SetDestination(stationCar.leanPositionTransform.position);
            OnDestinationReached = () =>
            {
                this.stationCustomerStatus = StationCustomerStatus.WaitingFuel;
            };
        }
    }

    /// <summary>
    /// A car that still needs fuel at a working pump sends the customer to wait by it first, so
    /// shopping starts only after fueling.
    /// </summary>
    void ToBuyingState()
    {
        if (stationCar && stationCar.requiredFuel > 0 && stationCar.curPump != null && stationCar.curPump.gasPump)
        {
            this.stationCustomerStatus = StationCustomerStatus.ToWaitingFuel;
            return;
        }

        Shelf shelf = station.GetShelf();
        if (shelf && shelf.NavmeshPosition() == Vector3.zero)
            shelf = null;

        // With no reachable shelf, a car customer still goes to pay, which covers the fuel, while
        // a customer on foot leaves.
        if (!shelf)
        {
            if (stationCar)
                stationCustomerStatus = StationCustomerStatus.ToPaying;
            else
                stationCustomerStatus = StationCustomerStatus.Returning;
            return;
        }

        SetDestination(shelf.NavmeshPosition());
        // The shelf is captured by the lambda, so the arrival handler gets the shelf chosen on
        // this tick.
        OnDestinationReached = () =>
        {
            OnReachedToBuying(shelf);
        };
    }

    /// <summary>
    /// On any tick spent in Buying without an assigned register, the customer switches to
    /// Returning.
    /// </summary>
    void BuyingState()
    {
        if (!this.cashRegister)
        {
            this.stationCustomerStatus = StationCustomerStatus.Returning;
            return;
        }
    }

    /// <summary>
    /// Gets a register and a line slot, claims the slot, and walks to its wait point.
    /// OnReachedToPay then starts Paying.
    /// </summary>
    void ToPayingState()
    {
        // A customer on foot with nothing bought does not queue. Any line slot it holds is
        // released and the register price is zeroed.
        if (selectedRealGroceries.Count <= 0 && !stationCar)
        {
            if (groceryLine.stationCustomer == this)
            {
                groceryLine.stationCustomer = null;
                if (this.cashRegister)
                    this.cashRegister.currentPrice = 0;
            }
            stationCustomerStatus = StationCustomerStatus.Returning;
            return;
        }

        if (!cashRegister)
        {
            cashRegister = station.GetCashRegister(this);
            // With no register, a car customer goes back to the car to wait. A customer on foot
            // stays in ToPaying and tries again next tick.
            if (!cashRegister)
            {
                if (stationCar)
                    stationCustomerStatus = StationCustomerStatus.ToWaitingLine;
                return;
            }
        }
        if (groceryLine == null || groceryLine.cashRegister == null)
        {
            groceryLine = cashRegister.GetGroceryLine(this);
        }


        if (groceryLine == null || groceryLine.cashRegister == null)
        {
            stationCustomerStatus = StationCustomerStatus.ToWaitingLine;
            return;
        }

        groceryLine.stationCustomer = this;

        if (groceryLine.waitPositionReference)
            SetDestination(groceryLine.waitPositionReference.position);
        else
            SetDestination(groceryLine.cashRegister.NavmeshPosition(true));

        // Resets the timer shared with PayingState's hey sound, so that sound is measured from the
        // start of the walk to the line.
        lastWaitingSoundPlayTime = Time.time;
        OnDestinationReached = () =>
        {
            OnReachedToPay();
        };
    }

    /// <summary>
    /// While queued, the customer keeps a line slot and moves toward the front, may switch to a
    /// staffed register, and counts waiting time.
    /// </summary>
    void PayingState()
    {
        if (groceryLine == null || cashRegister == null)
        {
            stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        if(selectedRealGroceries.Count <= 0 && !stationCar)
        {
            if (groceryLine.stationCustomer == this)
            {
                groceryLine.stationCustomer = null;
                if (this.cashRegister)
                    this.cashRegister.currentPrice = 0;
            }
            stationCustomerStatus = StationCustomerStatus.Returning;
            return;
        }

        int groceryLineIndex = cashRegister.GetGroceryLineIndex(groceryLine);
        // When the slot ahead is empty or its customer is inactive, the customer moves up one slot
        // per tick. Reaching slot 0 notifies the register. For example, from slot 2 with 1 and 0
        // empty, it takes two ticks to reach the front.
        if (groceryLineIndex > 0 && (cashRegister.groceryLines[groceryLineIndex - 1].stationCustomer == null || !cashRegister.groceryLines[groceryLineIndex - 1].stationCustomer.gameObject.activeInHierarchy))
        {
            GroceryLine oldGrocery = cashRegister.groceryLines[groceryLineIndex];
            groceryLine = cashRegister.groceryLines[groceryLineIndex - 1];
            groceryLine.stationCustomer = this;
            oldGrocery.stationCustomer = null;
            if (groceryLineIndex - 1 == 0)
                cashRegister.OnNewCustomer();
        }
        else if (groceryLine.stationCustomer != this)
        {
            if (cashRegister.GetGroceryLine(this) != null)
            {
                groceryLine = cashRegister.GetGroceryLine(this);
                groceryLine.stationCustomer = this;
                groceryLineIndex = cashRegister.GetGroceryLineIndex(groceryLine);
                if (groceryLineIndex == 0)
                    cashRegister.OnNewCustomer();
            }
        }
        else
        {
            if (groceryLineIndex > 0)
            {
                // Not at the front, the register has no worker and the player is not using it.
                // CheckStates ticks every 0.2 seconds, so this test passes only on ticks that fall
                // on a multiple of 30 frames.
                if (cashRegister.AssignedWorker == null && CashRegister.IsUsing != cashRegister)
                {
                    if (Time.frameCount % 30 == 0)
                    {
                        CashRegister other = station.GetCashRegister(this);
                        if (other && other != cashRegister && other.AssignedWorker)
                        {
                            GroceryLine otherLine = other.GetGroceryLine(this);
                            if (otherLine != null)
                            {
                                // The old slot is freed before taking the other register's slot.
                                // Going back to ToPaying makes the customer walk to the new line.
                                this.groceryLine.stationCustomer = null;
                                this.cashRegister = other;
                                this.groceryLine = otherLine;
                                this.groceryLine.stationCustomer = this;
                                this.stationCustomerStatus = StationCustomerStatus.ToPaying;
                                return;
                            }
                        }
                    }
                }
            }
        }

        // The hey sound repeats at a random 30 to 44 second interval while waiting.
        if (Time.time > lastWaitingSoundPlayTime + waitingSoundDelay)
        {
            lastWaitingSoundPlayTime = Time.time;
            waitingSoundDelay = UnityEngine.Random.Range(30, 45);
            if (heySound)
                SoundManager.PlaySound(heySound, transform.position + Vector3.up);
        }
        // Waiting time is counted only for customers on foot, or once the car's payout has been
        // added. The fuelling time at the pump therefore does not count as waiting in line. The
        // state runs once per 0.2-second tick, so each tick counts 0.2 seconds.
        if (stationCar == null || stationCar.payoutAdded == true)
        {
            inLineTimer += 0.2f;
        }
    }

    /// <summary>
    /// Waits for a chance to claim the toilet. Each tick claims it on 41 of 100 rolls (0 to 40) if
    /// it is free, so the customer may pause briefly. The toilet is claimed before walking so no
    /// one else takes it.
    /// </summary>
    void ToPeeingState()
    {
        if (!pee)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        if (this.toilet == null)
            this.toilet = station.GetToilet();

        if (this.toilet != null && this.toilet.customer == null && UnityEngine.Random.Range(0, 100) <= 40)
        {
            this.toilet.customer = this;
            SetDestination(this.toilet.NavmeshPosition());
            OnDestinationReached = () =>
            {
                this.stationCustomerStatus = StationCustomerStatus.Peeing;
                OnReachedToPeeing();
            };
        }
    }

    /// <summary>
    /// Falls back to Idle if the toilet object is gone while peeing.
    /// </summary>
    void PeeingState()
    {
        if (!this.toilet)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }
    }

    /// <summary>
    /// On reaching the toilet, the customer spends 10 seconds there with the nearest auto door
    /// within 6 units locked. It then moves on to the sink, shopping or leaving, and runs a series
    /// of toilet checks that can each lower the rating.
    /// </summary>
    void OnReachedToPeeing()
    {
        pee = false;

        stopTime = 10f;
        animator.SetInteger("EmoteIndex", 2);
        animator.SetTrigger("Emote");
        SoundManager.instance.PlaySound(SoundManager.SoundType.ToiletFlush, transform.position + Vector3.up, 0.5f);

        // The camera counts as following when it is within 10 units and a linecast against Terrain
        // and Default layers finds nothing between it and the customer's head.
        if (Vector3.Distance(Camera.main.transform.position, transform.position) < 10f && !Physics.Linecast(transform.position + Vector3.up, Camera.main.transform.position, LayerMask.GetMask("Terrain", "Default")))
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Gross);
            ratingMessages.Add(theyFollowedMeInToiletMessages[UnityEngine.Random.Range(0, theyFollowedMeInToiletMessages.Length)]);
        }
        AutoDoor autoDoor = AutoDoor.GetNearest(toilet.transform.position, 6);
        if (autoDoor)
            autoDoor.locker = this;
        // When the stop ends, the door is unlocked, the toilet freed and marked used, and the next
        // task chosen. On 54 of 100 rolls (46 to 99) a dirty spot appears.
        OnStopTimeFinished = () =>
        {
            if(autoDoor)
                autoDoor.locker = null;
            if (this.toilet)
            {
                this.toilet.customer = null;
                this.toilet.OnUsed();
            }
            if (this.wash)
                this.stationCustomerStatus = StationCustomerStatus.ToSink;
            else
            {
                if (this.buy)
                    this.stationCustomerStatus = StationCustomerStatus.ToBuying;
                else
                    this.stationCustomerStatus = StationCustomerStatus.Returning;
            }

            if (UnityEngine.Random.Range(0, 100) > 45)
                MakeDirty();

        };

        // Toilet paper is needed on 79 of 100 rolls (21 to 99). A missing or empty dispenser
        // within 6 units costs a point, and otherwise one use is taken.
        if (UnityEngine.Random.Range(0, 100) > 20)
        {
            ToiletPaperDispenser container = ToiletPaperDispenser.GetNearest(transform.position, 6);
            if (container == null || container.remaining <= 0)
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                ratingMessages.Add(dontHaveToiletPaperMessages[UnityEngine.Random.Range(0, dontHaveToiletPaperMessages.Length)]);
            }
            else
                container.OnUsed();
        }
        ThrowTrash();
        if (!this.toilet.dirtyness.AllClear())
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Gross);
            ratingMessages.Add(toiletsAreDirtyMessages[UnityEngine.Random.Range(0, toiletsAreDirtyMessages.Length)]);
        }
        if (GameManager.instance.wcUpgradeable.currentUpgrade < 2)
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
            ratingMessages.Add(badLookingWCMessages[UnityEngine.Random.Range(0, badLookingWCMessages.Length)]);
        }

        // A bad smell or temperature sets a 3-second stopTime, replacing what was left of the
        // 10-second stop.
        CheckSmellArea();
        CheckHeatArea();
    }

    /// <summary>
    /// Lower smell values are worse. At 25 or below the customer loses 2 points, and up to 50 loses
    /// 1. For example, smell 40 costs 1 point. The milder message is added only while rating is
    /// still above 3, and either case starts the 3-second disgust emote after one second.
    /// </summary>
    void CheckSmellArea()
    {
        if (smellArea)
        {
            if (smellArea.smell <= 25f)
            {
                rating -= 2;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Gross);
                ratingMessages.Add(toiletSmellTooBadMessages[UnityEngine.Random.Range(0, toiletSmellTooBadMessages.Length)]);
                SmellBad();
            }
            else if (smellArea.smell <= 50f)
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                if (rating > 3)
                    ratingMessages.Add(toiletSmellBadMessages[UnityEngine.Random.Range(0, toiletSmellBadMessages.Length)]);
                SmellBad();
            }
        }
    }
    /// <summary>
    /// Cold and hot each cost a point and start a 3-second shiver or heat emote. The hot message is
    /// added only while rating is still above 3.
    /// </summary>
    void CheckHeatArea()
    {
        if (heatArea)
        {
            if (heatArea.IsCold())
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                ratingMessages.Add(coldPlaceMessages[UnityEngine.Random.Range(0, coldPlaceMessages.Length)]);
                stopTime = 3f;
                animator.SetInteger("EmoteIndex", 31);
                animator.SetTrigger("Emote");
            }
            else if (heatArea.IsHot())
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                if (rating > 3)
                    ratingMessages.Add(hotPlaceMessages[UnityEngine.Random.Range(0, hotPlaceMessages.Length)]);
                stopTime = 3f;
                animator.SetInteger("EmoteIndex", 32);
                animator.SetTrigger("Emote");
            }
        }
    }

    /// <summary>
    /// A car customer walks to the car door and gets in. A customer on foot walks to the station's
    /// spawn point and is deactivated, and OnDisable cleans up.
    /// </summary>
    void ReturningState()
    {
        if (stationCar)
            SetDestination(stationCar.DoorNavmeshPosition());
        else
            SetDestination(station.customerSpawnPointReference.position);
        OnDestinationReached = () =>
        {
            if (stationCar)
                enterExitCoroutine = StartCoroutine(EnteringCar());
            else
                gameObject.SetActive(false);
        };
    }

    /// <summary>
    /// Goes to the sink nearest the customer. With no sink the customer complains and returns to
    /// Idle, with wash still true.
    /// </summary>
    void ToSinkState()
    {
        if (!wash)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        sink = station.GetSink(transform.position);
        if (!sink)
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
            ratingMessages.Add(donthaveSinkMessages[UnityEngine.Random.Range(0, donthaveSinkMessages.Length)]);
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }
        sink.customer = this;
        SetDestination(sink.NavmeshPosition());
        OnDestinationReached = () =>
        {
            OnReachedToSink();
        };
    }

    /// <summary>
    /// Clears wash on the first tick spent in Washing. A customer reaching Washing with wash
    /// already false goes to Idle.
    /// </summary>
    void SinkState()
    {
        if (!wash)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        this.wash = false;
    }

    /// <summary>
    /// The arcade is taken only if it is free or already held by this customer. Otherwise the
    /// customer gives up and returns to Idle.
    /// </summary>
    void ToArcadeMachineState()
    {
        if (!arcadeMachine || (arcadeMachine.customer != null && arcadeMachine.customer != this))
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        arcadeMachine.customer = this;
        SetDestination(arcadeMachine.NavmeshPosition());
        OnDestinationReached = () =>
        {
            OnReachedToArcadeMachine();
        };
    }

    /// <summary>
    /// Returns to Idle if the arcade is gone or another customer now holds it.
    /// </summary>
    void ArcadeMachineState()
    {
        if (!arcadeMachine || arcadeMachine.customer != this)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }
    }

    void ToVendingMachineState()
    {
        // An empty vending machine is abandoned even after it was claimed, and the claim is given
        // back.
        if (!vendingMachine || (vendingMachine.customer != null && vendingMachine.customer != this) || vendingMachine.itemsInside.Count <= 0)
        {
            if (vendingMachine && vendingMachine.customer == this)
                vendingMachine.customer = null;
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        vendingMachine.customer = this;
        SetDestination(vendingMachine.NavmeshPosition());
        OnDestinationReached = () =>
        {
            OnReachedToVendingMachine();
        };
    }

    /// <summary>
    /// Leaves the machine state if the machine is gone, another customer holds it, or it has run
    /// empty.
    /// </summary>
    void VendingMachineState()
    {
        if (!vendingMachine || vendingMachine.customer != this || vendingMachine.itemsInside.Count <= 0)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }
    }

    /// <summary>
    /// The bench is taken only if it is free or already held by this customer.
    /// </summary>
    void ToBenchState()
    {
        if (!bench || (bench.customer != null && bench.customer != this))
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }

        bench.customer = this;
        SetDestination(bench.NavmeshPosition());
        OnDestinationReached = () =>
        {
            OnReachedToBench();
        };
    }

    /// <summary>
    /// Returns to Idle if the bench is gone or another customer holds it.
    /// </summary>
    void BenchState()
    {
        if (!bench || bench.customer != this)
        {
            this.stationCustomerStatus = StationCustomerStatus.Idle;
            return;
        }
    }

    /// <summary>
    /// No stopTime is set here. How long the customer sits is decided by BeforeCheckStates, which
    /// waits for fueling to end and a register to be free.
    /// </summary>
    void OnReachedToBench()
    {
        this.stationCustomerStatus = StationCustomerStatus.Bench;
        this.benchSitted = true;
        animator.SetInteger("EmoteIndex", 27);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Plays for 25 to 45 seconds. The customer reacts to the arcade price like the market price
    /// check, pays a base of 5 times the arcade multiplier, and gains a point for playing.
    /// </summary>
    void OnReachedToArcadeMachine()
    {
        this.stationCustomerStatus = StationCustomerStatus.ArcadeMachine;
        stopTime = Random.Range(25f, 45f);
        animator.SetInteger("EmoteIndex", 26);
        animator.SetTrigger("Emote");
        arcadePlayed = true;

        if (PriceManager.instance.GetPrice(PriceManager.PriceType.ArcadeMachine).multiplier > 1.1f)
        {
            if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.ArcadeMachine).multiplier > 1.25f)
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                ratingMessages.Add(arcadePricesHighMessages[UnityEngine.Random.Range(0, arcadePricesHighMessages.Length)]);
            }
        }
        else if (PriceManager.instance.GetPrice(PriceManager.PriceType.ArcadeMachine).multiplier < 0.9f)
        {
            if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.ArcadeMachine).multiplier < 0.75f)
            {
                rating += 2;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Happy);
                ratingMessages.Add(arcadePricesLowMessages[UnityEngine.Random.Range(0, arcadePricesLowMessages.Length)]);
            }
        }

        // Near the camera the money goes straight to the player's balance, otherwise into the
        // station's cash. For example, multiplier 1.2 pays 6.
        if (Vector3.Distance(transform.position, Camera.main.transform.position) < 10)
        {
            MoneyUI.instance.AddMoney(5f * PriceManager.instance.GetPrice(PriceManager.PriceType.ArcadeMachine).multiplier);
        }
        else
        {
            station.moneyInCash += 5f * PriceManager.instance.GetPrice(PriceManager.PriceType.ArcadeMachine).multiplier;
        }
        rating++;
        GameManager.instance.Emote(transform, GameManager.EmoteType.Happy);
        arcadeMachine.playingVisualObject.SetActive(true);
        // Added to any existing callback. When play ends, the machine's playing visual is hidden,
        // the machine released, and the customer returns to Idle.
        OnStopTimeFinished += () =>
        {
            if (arcadeMachine)
            {
                arcadeMachine.playingVisualObject.SetActive(false);
                arcadeMachine.customer = null;
            }
            animator.SetInteger("EmoteIndex", -1);
            this.stationCustomerStatus = StationCustomerStatus.Idle;
        };
    }


    /// <summary>
    /// Uses the machine once, whatever the outcome.
    /// </summary>
    void OnReachedToVendingMachine()
    {
        this.vendingUsed = true;
        string item = vendingMachine.GetItem();
        // An empty item string means the machine gave nothing, and the customer gives it back and
        // returns to Idle.
        if (item.Length > 0)
        {
            this.stationCustomerStatus = StationCustomerStatus.VendingMachine;
            stopTime = 4.5f;
            animator.SetInteger("EmoteIndex", 33);
            animator.SetTrigger("Emote");
            Shelf.GroceryData groceryData = GroceryManager.instance.GetGroceryData(item);
            if (groceryData != null)
            {
                // The item is removed and paid for only when its grocery data is found, at its
                // price times the grocery multiplier. Near the camera the money goes to the
                // player, otherwise into the station's cash.
                vendingMachine.itemsInside.Remove(item);

                if (Vector3.Distance(transform.position, Camera.main.transform.position) < 10)
                {
                    MoneyUI.instance.AddMoney(groceryData.price * PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier);
                }
                else
                {
                    station.moneyInCash += groceryData.price * PriceManager.instance.GetPrice(PriceManager.PriceType.Grocery).multiplier;
                }
            }

            OnStopTimeFinished += () =>
            {
                if (vendingMachine)
                    vendingMachine.customer = null;
                this.stationCustomerStatus = StationCustomerStatus.Idle;
            };
        }
        else
        {
            vendingMachine.customer = null;
            this.stationCustomerStatus = StationCustomerStatus.Idle;
        }
    }

    /// <summary>
    /// Called by Invoke two seconds after arriving at a shelf.
    /// </summary>
    void LookGrocerySound()
    {
        if (lookGrocerySound)
            SoundManager.PlaySound(lookGrocerySound, transform.position + Vector3.up);
    }

    /// <summary>
    /// Washing takes 6 seconds with water particles, emote and sound when within 3 units of the
    /// sink. Otherwise it takes only 1 second.
    /// </summary>
    void OnReachedToSink()
    {
        stationCustomerStatus = StationCustomerStatus.Washing;
        if (sink && Vector3.Distance(transform.position, sink.transform.position) < 3f)
        {
            stopTime = 6;
            sink.GetComponentInChildren<ParticleSystem>().Play();
            animator.SetInteger("EmoteIndex", 5);
            animator.SetTrigger("Emote");
            SoundManager.instance.PlaySound(SoundManager.SoundType.HandWash, transform.position + Vector3.up);
        }
        else
        {
            stopTime = 1f;
        }

        // Soap is wanted on 93 of 100 rolls (7 to 99), and a towel on 84 (16 to 99). A hand dryer
        // within 4 units excuses a missing or empty towel dispenser.
        if (UnityEngine.Random.Range(0, 100) > 6)
        {
            SoapDispenser container = SoapDispenser.GetNearest(transform.position, 6);
            if (container == null || container.remaining <= 0)
            {
                rating--;
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                ratingMessages.Add(donthaveSoapMessages[UnityEngine.Random.Range(0, donthaveSoapMessages.Length)]);
            }
            else
                container.OnUsed();
        }
        if (UnityEngine.Random.Range(0, 100) > 15)
        {
            PaperTowelDispenser container = PaperTowelDispenser.GetNearest(transform.position, 6);
            if (container == null || container.remaining <= 0)
            {
                if (HandDryer.GetNearest(transform.position, 4f) == null)
                {
                    rating--;
                    GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                    ratingMessages.Add(donthavePaperTowelMessages[UnityEngine.Random.Range(0, donthavePaperTowelMessages.Length)]);
                }
            }
            else
                container.OnUsed();
        }
        // When washing ends, the sink is freed and its particles stopped, then the customer goes
        // shopping if buy is still true, or leaves.
        OnStopTimeFinished += () =>
        {
            if (sink)
            {
                sink.customer = null;
                sink.GetComponentInChildren<ParticleSystem>().Stop();
            }
            if (buy)
                stationCustomerStatus = StationCustomerStatus.ToBuying;
            else
                stationCustomerStatus = StationCustomerStatus.Returning;
        };
    }
    /// <summary>
    /// True for customers on foot, and for car customers until the car's payout has been added.
    /// </summary>
    public bool canSortable
    {
        get
        {
            return !stationCar || !stationCar.payoutAdded;
        }
    }

    /// <summary>
    /// On reaching the line, a missing register sends the customer back to ToPaying. Otherwise
    /// Paying starts, and a car customer reacts to the electric or fuel price.
    /// </summary>
    void OnReachedToPay()
    {
        if (!cashRegister)
        {
            stationCustomerStatus = StationCustomerStatus.ToPaying;
            return;
        }

        // Reaching slot 0 directly notifies the register, as moving up in PayingState does.
        if (cashRegister.GetGroceryLineIndex(groceryLine) == 0)
            cashRegister.OnNewCustomer();
        stationCustomerStatus = StationCustomerStatus.Paying;
        lastWaitingSoundPlayTime = Time.time;

        if (stationCar)
        {
            if (stationCar.fuelType == StationCar.FuelType.Electric)
            {
                if (PriceManager.instance.GetPrice(PriceManager.PriceType.Electric).multiplier > 1.1f)
                {
                    if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.Electric).multiplier > 1.25f)
                    {
                        rating--;
                        GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                        ratingMessages.Add(electricPricesHighMessages[UnityEngine.Random.Range(0, electricPricesHighMessages.Length)]);
                    }
                }
                else if (PriceManager.instance.GetPrice(PriceManager.PriceType.Electric).multiplier < 0.9f)
                {
                    if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.Electric).multiplier < 0.75f)
                    {
                        rating += 2;
                        GameManager.instance.Emote(transform, GameManager.EmoteType.Happy);
                        ratingMessages.Add(electricPricesLowMessages[UnityEngine.Random.Range(0, electricPricesLowMessages.Length)]);
                    }
                }
            }
            else
            {
                if (PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier > 1.1f)
                {
                    if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier > 1.25f)
                    {
                        rating--;
                        GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                        ratingMessages.Add(gasolinePricesHighMessages[UnityEngine.Random.Range(0, gasolinePricesHighMessages.Length)]);
                    }
                }
                else if (PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier < 0.9f)
                {
                    if (UnityEngine.Random.Range(0, 100) < 50 || PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier < 0.75f)
                    {
                        rating += 2;
                        GameManager.instance.Emote(transform, GameManager.EmoteType.Happy);
                        ratingMessages.Add(gasolinePricesLowMessages[UnityEngine.Random.Range(0, gasolinePricesLowMessages.Length)]);
                    }
                }
            }
        }

        // Only time spent after this point, in Paying, counts toward the long-line complaint.
        inLineTimer = 0;
    }

    void SmellBad()
    {
        StartCoroutine(SmellBadCoroutine());
    }

    /// <summary>
    /// Waits a second, then holds the customer for a 3-second disgust emote, replacing any
    /// remaining stopTime.
    /// </summary>
    IEnumerator SmellBadCoroutine()
    {
        yield return new WaitForSeconds(1f);
        this.stopTime = 3f;
        animator.SetInteger("EmoteIndex", 4);
        animator.SetTrigger("Emote");

        yield break;
    }

    /// <summary>
    /// Does nothing unless the customer is smoking. With spawn true, the butt goes into the nearest
    /// bin, or is skipped when more than 2 cigarettes lie nearby, or is thrown with a random
    /// velocity up to 4. With spawn false it is removed without trace and a warning emote follows
    /// after one second.
    /// </summary>
    public void DropCigarette(bool spawn)
    {
        if (!this.isUsingCigarette)
            return;

        this.isUsingCigarette = false;

        if (cigaretteVisual)
            cigaretteVisual.SetActive(false);

        if (spawn)
        {
            TrashBin trashBin = TrashBin.HasNearest(transform.position);
            if (trashBin)
            {
                trashBin.amount++;
                return;
            }

            if (Cigarette.HasNearest(transform.position) > 2)
                return;


            Instantiate(GameManager.instance.cigarette, transform.position + Vector3.up + transform.forward, Quaternion.identity).GetComponent<Rigidbody>().velocity = UnityEngine.Random.insideUnitSphere * 4f;

            return;
        }

        Invoke("OnWarn", 1f);
    }

    /// <summary>
    /// An immediate 2-point penalty with a disgust emote.
    /// </summary>
    public void OnTakeHit()
    {
        GameManager.instance.Emote(transform, GameManager.EmoteType.Gross);
        rating -= 2;
    }

    public void OnWarn()
    {
        animator.SetInteger("EmoteIndex", 25);
        animator.SetTrigger("Emote");
    }

    /// <summary>
    /// Reactivates the first inactive cleanable within 10 units, in the station's order. When there
    /// is none, nothing happens.
    /// </summary>
    void MakeDirty()
    {
        Cleanable[] cleanables = station.GetCleanables();
        foreach (Cleanable cl in cleanables)
        {
            if (!cl.gameObject.activeSelf && Vector3.Distance(cl.transform.position, transform.position) < 10f)
            {
                cl.gameObject.SetActive(true);
                return;
            }
        }
    }

    /// <summary>
    /// percent is the chance of not throwing. The normal 50 becomes 20 during AngryCustomers and 80
    /// during HappyCustomers. For example, at 20, rolls 0 to 19 skip, so trash comes on 80% of
    /// calls.
    /// </summary>
    void ThrowTrash()
    {
        float percent = 50;
        if (EventManager.instance.IsEventActive(EventManager.EventType.AngryCustomers))
            percent = 20f;
        else if (EventManager.instance.IsEventActive(EventManager.EventType.HappyCustomers))
            percent = 80f;

        if (UnityEngine.Random.Range(0, 100) < percent)
            return;

        TrashBin trashBin = TrashBin.HasNearest(transform.position);
        if (trashBin)
        {
            trashBin.amount++;
            return;
        }

        int nearbyTrashCount = Pickable.HasNearestTrash(transform.position);
        // With more than 3 trash items nearby, nothing more is dropped.
        if (nearbyTrashCount > 3)
            return;

        GameObject go = spawnableTrashes[UnityEngine.Random.Range(0, spawnableTrashes.Length)];
        if (go)
        {
            Vector3 pos = transform.position + Vector3.up;
            // The throw starts one unit in front, except while returning or paying.
            if (stationCustomerStatus != StationCustomerStatus.Returning && stationCustomerStatus != StationCustomerStatus.Paying)
                pos += transform.forward;

            GameObject spawned = Instantiate(go, pos, Quaternion.identity);
            spawned.GetComponent<Rigidbody>().velocity = UnityEngine.Random.insideUnitSphere * 4f;
        }
    }

    /// <summary>
    /// Called once the purchase is done. Final checks follow: smell, heat, trash, dirt and waiting
    /// time. Then a 3-second pause, after which the rating is built and sent while the money
    /// animation plays.
    /// </summary>
    public void OnBuyComplete()
    {
        CheckSmellArea();
        CheckHeatArea();

        if (station.totalTrashCount > 1)
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
            ratingMessages.Add(garbageFoundMessages[UnityEngine.Random.Range(0, garbageFoundMessages.Length)]);
        }

        if (station.dirtyCount > 2)
        {
            rating--;
            GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
            ratingMessages.Add(dirtyFoundMessages[UnityEngine.Random.Range(0, dirtyFoundMessages.Length)]);
        }

        // Waiting over 40 seconds costs 1 point, and over 90 costs 2. For example, 60 seconds
        // costs 1 point.
        if (inLineTimer > 40f)
        {
            if (inLineTimer > 90f)
            {
                GameManager.instance.Emote(transform, GameManager.EmoteType.Gross);
                rating -= 2;
            }
            else
            {
                GameManager.instance.Emote(transform, GameManager.EmoteType.Sad);
                rating -= 1;
            }

            ratingMessages.Add(waitLongTimeInLineMessages[UnityEngine.Random.Range(0, waitLongTimeInLineMessages.Length)]);
        }

        stopTime = 3f;
        animator.SetInteger("EmoteIndex", 6);
        animator.SetTrigger("Emote");
        // When the pause ends, the line slot is freed and the customer leaves. Events adjust the
        // score before it is clamped to 0..5.
        OnStopTimeFinished = () =>
        {
            groceryLine.stationCustomer = null;
            stationCustomerStatus = StationCustomerStatus.Returning;

            if (EventManager.instance.IsEventActive(EventManager.EventType.HappyCustomers))
                rating += 2;
            else if (EventManager.instance.IsEventActive(EventManager.EventType.AngryCustomers))
                rating -= 3;

            Rating r = new Rating();
            r.ratingAmount = Mathf.Clamp(rating, 0, 5);

            // A low final rating drops the positive place messages, and adds one good-place line
            // back if nothing is left. A perfect 5 with more than 4 messages is lowered to 4.
            if (r.ratingAmount <= 3)
            {
                ratingMessages.RemoveAll(x => amazingPlaceMessages.Contains(x)
                || goodPlaceMessages.Contains(x)
                || newPlaceMessages.Contains(x)
                || okPlaceMessages.Contains(x));
                if (ratingMessages.Count <= 0)
                    ratingMessages.Add(goodPlaceMessages[UnityEngine.Random.Range(0, goodPlaceMessages.Length)]);
            }
            else if (r.ratingAmount >= 5 && ratingMessages.Count > 4)
                r.ratingAmount = 4;

            Chatter chatter = ExampleIRCListener.instance ? ExampleIRCListener.instance.GetRandomChatter(r.ratingAmount) : null;
            if (SlimUI.ModernMenu.UISettingsManager.twitchActive && ExampleIRCListener.instance && chatter != null)
            {
                r.from = chatter.tags.displayName;
                // The first word of the chat message is dropped, and the second too when it is a
                // number. For example, "a 5 b c" becomes "b c", and "a b c" becomes "b c".
                string[] split = chatter.message.Split(' ');
                string join = "";

                if (split.Length > 2 && int.TryParse(split[1], out int _))
                {
                    for (int j = 2; j < split.Length; j++)
                    {
                        join += split[j];
                        if (j < split.Length - 1)
                            join += " ";
                    }
                }
                else
                {
                    for (int j = 1; j < split.Length; j++)
                    {
                        join += split[j];
                        if (j < split.Length - 1)
                            join += " ";
                    }
                }
                r.message = join;

                r.fromTwitch = true;
            }
            else
            {
                r.from = customerNames[UnityEngine.Random.Range(0, customerNames.Length)];
                r.message = ratingMessages[UnityEngine.Random.Range(0, ratingMessages.Count)];
            }
            // Experience is the final rating times a random 4 to 6, so a rating of 0 gives none.
            r.exp = r.ratingAmount * UnityEngine.Random.Range(4, 7);

            ReputationManager.instance.OnRating(r);
            ThrowTrash();
        };
        moneyAnimation = StartCoroutine(MoneyAnimation(cashRegister));
        if (afterPaySound)
            SoundManager.PlaySound(afterPaySound, transform.position + Vector3.up);

        AchievementManager.instance.AddStat("stat_customer");
    }

    public Coroutine moneyAnimation;

    /// <summary>
    /// Two seconds after paying, a money object appears at the customer with the prefab's local
    /// pose, flies to 1.3 units above the register in about half a second if one is given, and is
    /// then hidden. Afterwards the customer carries the bag if any groceries were bought.
    /// </summary>
    IEnumerator MoneyAnimation(CashRegister cr)
    {
        yield return new WaitForSeconds(2f);
        GameObject money = GameManager.instance.Spawn(GameManager.instance.money, this.transform);
        money.transform.localPosition = GameManager.instance.money.transform.localPosition;
        money.transform.localRotation = GameManager.instance.money.transform.localRotation;
        float t = 0f;
        if (cr)
        {
            t = 0f;
            Vector3 startPos = money.transform.position;
            Vector3 endPos = cr.transform.position + Vector3.up * 1.3f;
            money.transform.SetParent(null);
            while (t < 1f)
            {
                t += Time.deltaTime * 2f;
                money.transform.position = Vector3.Lerp(startPos, endPos, t);
                yield return new WaitForEndOfFrame();
            }

        }
        money.transform.SetParent(null);
        money.SetActive(false);

        if (selectedRealGroceries.Count > 0)
        {
            this.animator.SetBool("Carrying", true);
            if (bagVisualObject)
            {
                bagVisualObject.SetActive(true);
                this.GetComponentInChildren<HandIK>().manualLeftHandIK = bagVisualObject.transform.Find("Left Hand IK");
                this.GetComponentInChildren<HandIK>().manualRightHandIK = bagVisualObject.transform.Find("Right Hand IK");
            }
        }

        moneyAnimation = null;
        yield break;
    }

    Worker _assignedWorker;

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// Usable only while this component is enabled and nothing is being held.
    /// </summary>
    public bool Usable()
    {
        return enabled && Pickable.current == null;
    }

    public void Interact()
    {

    }

    /// <summary>
    /// Shows the localized "CustomerStatus_" entry from the UI table for the current status. Each
    /// call pushes the clear back by 0.1 seconds, so the text stays while Show keeps being called.
    /// </summary>
    public void Show()
    {
        UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "CustomerStatus_" + stationCustomerStatus.ToString());
        if (IsInvoking("Hide"))
            CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    public Worker AssignedWorker
    {
        get { return _assignedWorker; }
        set { _assignedWorker = value; }
    }

    /// <summary>
    /// Workers can interact only with a customer who is smoking.
    /// </summary>
    public bool NPCCanInteract()
    {
        return this.isUsingCigarette;
    }

    /// <summary>
    /// An assigned worker makes a smoking customer drop the cigarette without litter. The
    /// assignment is cleared either way.
    /// </summary>
    public void NPCInteract()
    {
        if (AssignedWorker && this.isUsingCigarette)
        {
            this.DropCigarette(false);
        }
        AssignedWorker = null;
    }
}
