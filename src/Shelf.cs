/*
 * A station shelf stores grocery names in groceryObjects and shows a visual copy of each in one
 * fakeVisualPoints slot. Start registers the shelf with the nearest StationManager within 200
 * units, hooks the tutorial outline and builds the visuals. Items come from the player through
 * Interact, either a held grocery or one unit of a held box, and from workers through
 * AddCarryingObject. Callers check IsFull for slot capacity, then OnAddItemToShelf checks a
 * per-product cap of maxInShelf times (currentUpgrade + 1), appends the name and rebuilds the
 * visuals. With nothing in hand, Interact opens the shelf panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using Group3d.Notifications;
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

public class Shelf : MonoBehaviour, IInteractable, NPCIInteractable
{
    /// <summary>
    /// Holds names, not objects. Index i is shown in fakeVisualPoints[i].
    /// </summary>
    public List<string> groceryObjects = new List<string>();
    public bool isCooler = false;
    public StationManager stationManager;
    public Transform navmeshReference;
    /// <summary>
    /// The number of points is the shelf's total capacity used by IsFull.
    /// </summary>
    public Transform[] fakeVisualPoints;
    private EPOOutline.Outlinable outlinable;
    public UpgradeablePump upgradeablePump;
    public bool cashierCanFill = true;
    public int selectedItemIndex = 0;
    private Worker _assignedWorker;

    public bool IsFull()
    {
        // Counts items of all products together, while the per-product cap is checked separately.
        return groceryObjects.Count >= fakeVisualPoints.Length;
    }

    public bool CanAdd(GroceryData groceryData)
    {
        var stock = GetStock();
        // For example, maxInShelf 5 with currentUpgrade 1 allows 5 × 2 = 10 of one product.
        if (GetFromStock(stock, groceryData.groceryName).Count() >= groceryData.maxInShelf * (upgradeablePump.currentUpgrade + 1)) return false;

        return true;
    }


    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    /// <summary>
    /// Samples the navmesh within 5 units of navmeshReference, or of the shelf when it is unset.
    /// The hit is accepted only if it lies within 5 units of the shelf. Vector3.zero is returned
    /// when no hit qualifies or sampling throws.
    /// </summary>
    public Vector3 NavmeshPosition()
    {
        try
        {
            NavMeshHit hit;
            if (NavMesh.SamplePosition(navmeshReference ? navmeshReference.position : transform.position, out hit, 5f, NavMesh.AllAreas))
            {
                if (Vector3.Distance(hit.position, transform.position) < 5)
                    return hit.position;
            }
        }
        catch
        {

        }

        return Vector3.zero;
    }

    private void Start()
    {
        outlinable = GetComponent<EPOOutline.Outlinable>();
        upgradeablePump = GetComponentInChildren<UpgradeablePump>();
        // A shelf with no station within 200 units destroys itself instead of registering.
        stationManager = StationManager.GetNearest(transform.position, 200f);
        if (stationManager) stationManager.shelves.Add(this);
        else Destroy(gameObject);

        TutorialManager.instance.GetTutorial(TutorialType.PlaceGroceryToShelf).OnStartAction += OnTutorialStart;
        TutorialManager.instance.GetTutorial(TutorialType.PlaceGroceryToShelf).OnCompleteAction += OnTutorialComplete;


        // If the tutorial was already running when the shelf appeared, its start event has passed,
        // so the handler is called directly.
        if (TutorialManager.instance.IsActive(TutorialType.PlaceGroceryToShelf))
        {
            OnTutorialStart();
        }

        UpdateVisuals();
    }

    private void OnTutorialStart()
    {
        if (outlinable)
        {
            outlinable.enabled = true;
        }
    }

    private void OnTutorialComplete()
    {
        if (outlinable)
        {
            outlinable.enabled = false;
        }
    }

    private void OnDestroy()
    {
        if (stationManager)
            stationManager.shelves.Remove(this);
        // Unsubscribing is skipped when the tutorial manager no longer exists.
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.PlaceGroceryToShelf).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.PlaceGroceryToShelf).OnCompleteAction -= OnTutorialComplete;

        }
    }

    public void UpdateVisuals()
    {
        // Null entries are removed first so that list indexes line up with slot indexes.
        groceryObjects.RemoveAll(x => x == null);
        for (int i = 0; i < fakeVisualPoints.Length; ++i)
        {
            fakeVisualPoints[i].Clear();

            // With 3 names and 5 points, slots 0 to 2 get models and slots 3 and 4 get none.
            if (i < groceryObjects.Count)
            {
                var groceryData = GroceryManager.instance.GetGroceryData(groceryObjects[i]);
                // A name with no grocery data still takes its slot but gets no model.
                if (groceryData != null)
                {
                    var newModel = Instantiate(groceryData.spawnObject, fakeVisualPoints[i].transform.position, fakeVisualPoints[i].transform.rotation, fakeVisualPoints[i]);
                    // The copy is visual only. Removing the grocery, pickable, physics and
                    // collider components keeps it from being picked up or simulated. The grocery
                    // is switched off first, so it leaves the loose-grocery list at once.
                    newModel.GetComponent<GroceryObject>().enabled = false;
                    Destroy(newModel.GetComponent<GroceryObject>());
                    Destroy(newModel.GetComponent<Pickable>());
                    Destroy(newModel.GetComponent<Rigidbody>());
                    Destroy(newModel.GetComponentInChildren<Collider>());
                }
            }
        }
    }

    public bool OnAddItemToShelf(string groceryName, bool fromPlayer)
    {
        // When the name has no grocery data, the cap check is skipped and the name is still added.
        var groceryData = GroceryManager.instance.GetGroceryData(groceryName);

        if (groceryData != null)
        {
            var stock = GetStock();

            if (GetFromStock(stock, groceryName).Count() >= groceryData.maxInShelf * (upgradeablePump.currentUpgrade + 1))
            {
                if (fromPlayer)
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You cannot add more of this product"), NotificationType.Regular);
                }
                return false;
            }
        }

        groceryObjects.Add(groceryName);
        // The tutorial is completed on every successful add from either source.
        TutorialManager.instance.Complete(TutorialType.PlaceGroceryToShelf);

        UpdateVisuals();
        return true;
    }

    /// <summary>
    /// Linear search that returns the index of the first entry with that name, or -1.
    /// </summary>
    private int Contains(List<ShelfPanel.Stock> stock, string name)
    {
        for (int i = 0; i < stock.Count; i++)
        {
            int index = i;
            if (stock[index].name == name)
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// Groups the stored names into one Stock per product in first-seen order. [Milk, Soda, Milk]
    /// gives Milk with two data entries and Soda with one.
    /// </summary>
    private List<ShelfPanel.Stock> GetStock()
    {
        var stock = new List<ShelfPanel.Stock>();

        for (int i = 0; i < groceryObjects.Count; i++)
        {
            var groceryName = groceryObjects[i];
            var groceryData = GroceryManager.instance.GetGroceryData(groceryName);

            int index = Contains(stock, groceryData.groceryName);
            if (index < 0)
            {
                var s = new ShelfPanel.Stock();
                s.name = groceryData.groceryName;
                s.groceryDatas.Add(groceryData);
                stock.Add(s);
            }
            else
            {
                stock[index].groceryDatas.Add(groceryData);
            }
        }

        return stock;

    }

    private ShelfPanel.Stock GetFromStock(List<ShelfPanel.Stock> stocks, string name)
    {
        for (int i = 0; i < stocks.Count; i++)
            if (stocks[i].name == name)
                return stocks[i];
        // A new "Not Found" entry is returned instead of null, so the cap checks need no null
        // test.
        return new ShelfPanel.Stock("Not Found");
    }

    public bool OnAddItemToShelf(GroceryObject groceryObject, bool fromPlayer)
    {
        // A missing object or grocery manager rejects the add before anything changes.
        if (!groceryObject || !GroceryManager.instance)
        {
            return false;
        }

        var groceryData = GroceryManager.instance.GetGroceryData(groceryObject.groceryName);

        if (groceryData != null)
        {
            var stock = GetStock();

            if (GetFromStock(stock, groceryObject.groceryName).Count() >= groceryData.maxInShelf * (upgradeablePump.currentUpgrade + 1))
            {
                if (fromPlayer)
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You cannot add more of this product"), NotificationType.Regular);
                }
                return false;
            }
        }

        groceryObjects.Add(groceryObject.groceryName);
        // The held object is destroyed only after its name is stored. A rejected add leaves it in
        // the player's hand. It is switched off first, so it leaves the loose-grocery list at once.
        groceryObject.enabled = false;
        Destroy(groceryObject.gameObject);
        TutorialManager.instance.Complete(TutorialType.PlaceGroceryToShelf);

        UpdateVisuals();
        return true;
    }

    [Serializable]
    public class GroceryData
    {
        public string groceryName;
        public float price;
        public int maxInShelf;
        public GameObject spawnObject;
        public bool isDrink;
    }

    /// <summary>
    /// True when the held pickable is a grocery, or is a box whose order spawns a grocery pickable.
    /// </summary>
    private bool HaveItem()
    {
        if (Pickable.current)
        {
            if (Pickable.current.pickableType == PickableType.Grocery) return true;
            else if (Pickable.current.GetComponent<Box>() && Pickable.current.GetComponent<Box>().order.spawnObject)
            {
                if (Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>())
                {
                    if (Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>().pickableType == PickableType.Grocery)
                    {
                        return true;
                    }
                }

            }
        }

        return false;
    }

    public void DropAll()
    {
        // The names are copied to an array and the position and direction are passed by value. The
        // coroutine runs on GameManager, so later changes to this shelf do not affect it.
        GameManager.instance.StartCoroutine(DropAllAsync(groceryObjects.ToArray(), transform.position, -transform.right));
    }

    private IEnumerator DropAllAsync(string[] groceryNames, Vector3 pos, Vector3 right)
    {
        for (int i = 0; i < groceryNames.Length; ++i)
        {
            var groceryData = GroceryManager.instance.GetGroceryData(groceryNames[i]);
            if (groceryData != null)
            {
                // Each item spawns one unit up and one unit along -transform.right, 0.1 seconds
                // apart. Unknown names are skipped without waiting.
                Instantiate(groceryData.spawnObject, pos + Vector3.up + right, Quaternion.identity);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }

    public bool Usable()
    {
        // Only works on a placed building part (or a shelf that is no part), and not while the
        // hammer is active.
        return enabled && (!GetComponentInParent<BuildingPart>() || GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED) && !Hammer.Active();
    }

    public void Interact()
    {
        if (HaveItem())
        {
            if (Pickable.current.pickableType == PickableType.Grocery)
            {
                // Slot capacity is checked here because OnAddItemToShelf checks only the
                // per-product cap.
                if (IsFull())
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Shelf Full"), NotificationType.Regular);
                    return;
                }

                // This overload destroys the held grocery when the add is accepted.
                OnAddItemToShelf(Pickable.current.GetComponent<GroceryObject>(), true);
                SoundManager.instance.PlaySound(SoundManager.SoundType.AddItem, 1);
            }
            else if (Pickable.current.GetComponent<Box>() && Pickable.current.GetComponent<Box>().order.spawnObject)
            {
                if (Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>())
                {
                    if (Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>().pickableType == PickableType.Grocery)
                    {
                        if (IsFull())
                        {
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Shelf Full"), NotificationType.Regular);
                            return;
                        }

                        var box = Pickable.current.GetComponent<Box>();
                        // The box's order name is used as the grocery name. Each press moves one
                        // unit out of the box.
                        if (OnAddItemToShelf(box.order.name, true))
                        {
                            // The box object is destroyed when its last unit is used. Otherwise
                            // only its count drops.
                            if (box.amount <= 1)
                                Destroy(box.gameObject);
                            else box.amount--;

                            SoundManager.instance.PlaySound(SoundManager.SoundType.AddItem, 1);
                        }
                    }

                }
            }
        }
        else UIManager.instance.shelfPanel.Initialize(this);
    }

    public void Show()
    {
        // A held grocery or grocery box shows the add prompt and empty hands show the use prompt.
        // Holding anything else shows no prompt.
        if (HaveItem())
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Add"), InteractKey().ToString());
            if (IsInvoking("Hide")) CancelInvoke("Hide");
            Invoke("Hide", 0.1f);
        }
        else if (Pickable.current == null)
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());
            if (IsInvoking("Hide")) CancelInvoke("Hide");
            Invoke("Hide", 0.1f);
        }
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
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

    public bool NPCCanInteract()
    {
        return true;
    }

    public void NPCInteract()
    {
        // Does nothing. Workers deliver items through AddCarryingObject.
        return;
    }

    public void AddCarryingObject(Rigidbody carryingObject)
    {
        // Cleared first, so the worker is released from this shelf even when delivery stops early.
        AssignedWorker = null;
        if (carryingObject)
        {
            var box = carryingObject.GetComponent<Box>();

            if (box)
            {
                // The count is copied because box.amount drops during the loop. The loop stops
                // when the shelf fills and leaves the rest in the box. A capped add leaves amount
                // unchanged, and the loop uses up its count.
                int count = box.amount;
                for (int i = 0; i < count; ++i)
                {
                    if (IsFull())
                    {
                        return;
                    }

                    if (OnAddItemToShelf(box.order.name, false))
                    {
                        if (box.amount <= 1)
                            Destroy(box.gameObject);
                        else box.amount--;
                    }
                }
            }

            var groceryObject = carryingObject.GetComponent<GroceryObject>();
            if (groceryObject)
            {
                // A loose grocery is added only while a slot is free. Otherwise it stays where it
                // is.
                if (IsFull())
                {
                    return;
                }

                if (OnAddItemToShelf(groceryObject.groceryName, false))
                {
                    // The carried grocery is destroyed only when its name was accepted.
                    Destroy(groceryObject.gameObject);
                }
            }
        }
    }
}
