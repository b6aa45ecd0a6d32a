/*
 * Drives the panel for one shelf. Initialize opens the shelf's animator (with a cooler sound),
 * fills the item filter dropdown, the storage text and the cashier toggle, then builds one row for
 * each catalog grocery that is on this shelf or lying loose. GetStock(shelf) groups the shelf's
 * stored names into catalog data entries, while GetStock() groups non-draggable grocery objects
 * and non-building boxes in the world by name. A row's first click moves items off the shelf and
 * its second click moves loose items or box units onto it; both then call Initialize again to
 * rebuild the whole panel. OnDisable closes the animator that Initialize opened.
 */
using Group3d.Notifications;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;

public class ShelfPanel : MonoBehaviour
{
    /// <summary>
    /// Row prefab instantiated under content for each listed grocery; it must carry a UIContent
    /// component, since every row reads its texts, image and click events from it.
    /// </summary>
    public GameObject uiObject;
    public Transform content;
    /// <summary>
    /// Turned on only when the row loop created no rows.
    /// </summary>
    public GameObject nothingTextObject;
    public Toggle cashierCanFillToggle;
    /// <summary>
    /// Shows the count of stored names against the number of fakeVisualPoints, e.g. 3/8.
    /// </summary>
    public TextMeshProUGUI storageText;

    /// <summary>
    /// Set by Initialize and read by OnDisable and OnCashierCanFillChanged; it stays null until the
    /// first Initialize, which is why OnDisable checks it.
    /// </summary>
    private Shelf curShelf;

    /// <summary>
    /// Option 0 is the localized All entry and option i+1 is catalog entry i, so the value written
    /// to selectedItemIndex carries that offset of one.
    /// </summary>
    public TMP_Dropdown itemSelectionDropdown;

    [System.Serializable]
    public class Stock
    {
        public string name;

        public List<Shelf.GroceryData> groceryDatas = new List<Shelf.GroceryData>();
        public List<GroceryObject> groceryObjects = new List<GroceryObject>();
        public List<Box> boxes = new List<Box>();

        /// <summary>
        /// The default name is replaced by the GetStock methods right after construction.
        /// </summary>
        public Stock()
        {
            this.name = "Empty";
            this.groceryObjects = new List<GroceryObject>();
            this.groceryDatas = new List<Shelf.GroceryData>();
            this.boxes = new List<Box>();
        }

        /// <summary>
        /// Used for the Not Found fallback of GetFromStock; its lists are empty, so Count returns
        /// 0.
        /// </summary>
        public Stock(string name)
        {
            this.name = name;
            this.groceryObjects = new List<GroceryObject>();
            this.groceryDatas = new List<Shelf.GroceryData>();
            this.boxes = new List<Box>();
        }

        /// <summary>
        /// Each grocery object and data entry counts as one unit and each box counts as its amount;
        /// e.g. 2 objects plus boxes of 6 and 4 gives 12.
        /// </summary>
        public int Count()
        {
            int c = groceryObjects.Count;
            c += groceryDatas.Count;
            for (int i = 0; i < boxes.Count; i++)
            {
                c += boxes[i].amount;
            }
            return c;
        }
    }

    /// <summary>
    /// Linear search by exact name that returns the first matching index or -1; the grouping loops
    /// use -1 to decide between creating a Stock and appending to one.
    /// </summary>
    private int Contains(List<Stock> stock, string name)
    {
        for (int i = 0; i < stock.Count; i++)
        {
            if(stock[i].name == name)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Looks up each stored name on the shelf as catalog data and groups by that data's
    /// groceryName; a name stored three times yields three entries, so the group's count equals how
    /// often the name is stored.
    /// </summary>
    private List<Stock> GetStock(Shelf shelf)
    {
        List<Stock> stocks = new List<Stock>();
        for(int i = 0; i < shelf.groceryObjects.Count; i++)
        {
            string name = shelf.groceryObjects[i];
            Shelf.GroceryData data = GroceryManager.instance.GetGroceryData(name);
            int index = Contains(stocks, data.groceryName);
            if(index < 0)
            {
                Stock stock = new Stock();
                stock.name = data.groceryName;
                stock.groceryDatas.Add(data);
                stocks.Add(stock);
            }
            else
            {
                stocks[index].groceryDatas.Add(data);
            } 
        }
        return stocks;
    }

    /// <summary>
    /// Gathers loose supply in the world: registered grocery objects that are not draggable, keyed
    /// by name, and boxes whose order has no building part, keyed by order name. Objects and boxes
    /// with the same name share one Stock.
    /// </summary>
    private List<Stock> GetStock()
    {
        List<Stock> stock = new List<Stock>();
        for (int i = 0; i < GroceryObject.groceryObjects.Count; i++)
        {
            GroceryObject groceryObject = GroceryObject.groceryObjects[i];
            if (groceryObject.draggable == false)
            {
                // Stripping (Clone) lets instantiated copies group under the catalog name, e.g.
                // Milk(Clone) becomes Milk.
                string groceryName = groceryObject.groceryName.Replace("(Clone)", "");
                int index = Contains(stock, groceryName);
                if (index < 0)
                {
                    Stock s = new Stock();
                    s.name = groceryName;
                    s.groceryObjects.Add(groceryObject);
                    stock.Add(s);
                }
                else
                {
                    stock[index].groceryObjects.Add(groceryObject);
                }
            }
        }
        for (int i = 0; i < Box.boxes.Count; i++)
        {
            Box box = Box.boxes[i];
            if (box.order.buildingPart == null)
            {
                int index = Contains(stock, box.order.name);
                if (index < 0)
                {
                    Stock s = new Stock();
                    s.name = box.order.name;
                    s.boxes.Add(box);
                    stock.Add(s);
                }
                else
                {
                    stock[index].boxes.Add(box);
                }
            }
        }
        return stock;
    }

    /// <summary>
    /// Returns the first Stock with this name, or an empty placeholder, so callers can call Count
    /// without a null check.
    /// </summary>
    private Stock GetFromStock(List<Stock> stocks, string name)
    {
        for (int i = 0; i < stocks.Count; i++)
        {
            if (stocks[i].name == name)
            {
                return stocks[i];
            }
        }
        return new Stock("Not Found");
    }

    private void OnDisable()
    {
        // GetComponentInChildren searches the shelf and its children, so an animator on a child
        // door is found.
        if(curShelf && curShelf.GetComponentInChildren<Animator>())
        {
            curShelf.GetComponentInChildren<Animator>().SetBool("Open", false);
            if (curShelf.isCooler)
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.CoolerClose, 1f);
            }
        }
    }

    public void Initialize(Shelf shelf)
    {
        curShelf = shelf;
        if (curShelf.GetComponentInChildren<Animator>())
        {
            curShelf.GetComponentInChildren<Animator>().SetBool("Open", true);
            if (curShelf.isCooler)
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.CoolerOpen, 1f);
            }
        }
        // Dropdown options: index 0 is All, then one entry per catalog grocery in catalog order.
        List<string> names = new List<string>();

        names.Add(LocalizationSettings.StringDatabase.GetLocalizedString("Items", "All"));

        // Stays at All (0) when selectedItemIndex matches no option; e.g. a selectedItemIndex of 3
        // selects catalog entry 2.
        int select = 0;
        for (int i = 0; i < GroceryManager.instance.groceryDatas.Length; i++)
        {
            int index = i;
            if (index + 1 == shelf.selectedItemIndex)
            {
                select = index + 1;
            }
            names.Add(LocalizationSettings.StringDatabase.GetLocalizedString("Items", GroceryManager.instance.groceryDatas[index].groceryName));
        }
        itemSelectionDropdown.ClearOptions();
        itemSelectionDropdown.AddOptions(names);
        // The value is set without notifying, so the rebuild does not write back to the shelf
        // through the listener.
        itemSelectionDropdown.SetValueWithoutNotify(select);
        itemSelectionDropdown.RefreshShownValue();
        // Initialize runs again after every click, so the old listeners are removed to keep a
        // single handler bound to the current shelf.
        itemSelectionDropdown.onValueChanged.RemoveAllListeners();
        itemSelectionDropdown.onValueChanged.AddListener((int x) =>
        {
            shelf.selectedItemIndex = x;
        });

        storageText.text = string.Format("{0}/{1}", shelf.groceryObjects.Count, shelf.fakeVisualPoints.Length);

        // Set without notifying, so loading the shelf's value does not fire the toggle's change
        // event.
        cashierCanFillToggle.SetIsOnWithoutNotify(shelf.cashierCanFill);


        // Old rows are cleared and the stock lists are gathered fresh on every call; each row's
        // click handlers capture these lists.
        Extents.Clear(content);
        List<Stock> stock = GetStock();
        List<Stock> shelfStock = GetStock(shelf);
        for (int i = 0; i < GroceryManager.instance.groceryDatas.Length; i++)
        {
            Shelf.GroceryData data = GroceryManager.instance.groceryDatas[i];
            Stock onShelf = GetFromStock(shelfStock, data.groceryName);
            Stock looseStock = GetFromStock(stock, data.groceryName);
            // A row appears only for catalog groceries found on the shelf or loose; all others are
            // skipped.
            if (onShelf.Count() > 0 || looseStock.Count() > 0)
            {
                GameObject row = Instantiate(uiObject, content);
                row.GetComponent<UIContent>().nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Items", data.groceryName);
                // The per-type cap grows with the shelf's upgrade level: maxInShelf 10 at upgrade
                // 2 gives 30.
                int maxCount = (data.maxInShelf * (shelf.upgradeablePump.currentUpgrade + 1));
                // Shows the shelf count against the cap, e.g. 4/30, and the loose supply in
                // parentheses.
                row.GetComponent<UIContent>().descriptionText.text = onShelf.Count().ToString() + '/' + maxCount.ToString();
                row.GetComponent<UIContent>().secondDescriptionText.text = '(' + looseStock.Count().ToString() + ')';
                Order order = OrderManager.instance.GetOrder(data.groceryName);
                // A row with no matching order keeps the prefab's image.
                if (order != null)
                {
                    row.GetComponent<UIContent>().image.sprite = order.icon;
                }
                // First click removes one item, up to 5 with Left Shift (never more than
                // maxCount), or maxCount with Left Control.
                row.GetComponent<UIContent>().onClickEvent.AddListener(() =>
                {
                    int count = 1;
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        count = Mathf.Min(5, maxCount);
                    }
                    else if (Input.GetKey(KeyCode.LeftControl))
                    {
                        count = maxCount;
                    }
                    // Each pass spawns one item from the matching group of the captured shelfStock
                    // and drops its data entry, so passes beyond the shelf's count find nothing
                    // and spawn nothing.
                    for (int i2 = 0; i2 < count; i2++)
                    {
                        for (int j = 0; j < shelfStock.Count; j++)
                        {
                            if (shelfStock[j].name == data.groceryName)
                            {
                                for (int k = 0; k < shelfStock[j].groceryDatas.Count; k++)
                                {
                                    int index = k;
                                    if (shelfStock[j].groceryDatas[index] != null)
                                    {
                                        // Spawns one unit above the shelf and one unit to its
                                        // left, using the shelf's rotation.
                                        Instantiate(shelfStock[j].groceryDatas[index].spawnObject, shelf.transform.position + (Vector3.up) + (-shelf.transform.right), shelf.transform.rotation);
                                        // List.Remove drops only the first stored occurrence of
                                        // the name, matching the one spawned item.
                                        shelf.groceryObjects.Remove(data.groceryName);
                                        shelf.UpdateVisuals();
                                        shelfStock[j].groceryDatas.RemoveAt(index);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    SoundManager.instance.PlaySound(SoundManager.SoundType.RemoveItem, 0.4f);
                    // Rebuilding refreshes the counts and rebinds every row to newly gathered
                    // stock lists.
                    Initialize(shelf);
                });
                // Second click adds one item, 5 with Left Shift, or maxCount with Left Control;
                // the whole batch stops with a notification as soon as the type cap or the shelf's
                // capacity is reached.
                row.GetComponent<UIContent>().onSecondClickEvent.AddListener(() =>
                {
                    int count = 1;
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        count = 5;
                    }
                    else if (Input.GetKey(KeyCode.LeftControl))
                    {
                        count = maxCount;
                    }
                    for (int i3 = 0; i3 < count; i3++)
                    {
                        // The shelf is counted again on each pass, so a Shift or Ctrl batch stops
                        // at the type's cap.
                        if (GetFromStock(GetStock(shelf), data.groceryName).Count() >= maxCount)
                        {
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You cannot add more of this product"));
                            return;
                        }
                        // This is checked after the type cap, so the cap message wins when both
                        // limits apply.
                        if (shelf.IsFull())
                        {
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Shelf Full"));
                            return;
                        }
                        // Loose grocery objects are used before box units.
                        bool added = false;
                        for (int j = 0; j < stock.Count; j++)
                        {
                            if (stock[j].name == data.groceryName)
                            {
                                for (int k = 0; k < stock[j].groceryObjects.Count; k++)
                                {
                                    int index = k;
                                    // Unity's bool conversion skips entries whose object has been
                                    // destroyed since the list was gathered.
                                    if (stock[j].groceryObjects[index])
                                    {
                                        // The object is handed to the shelf and then dropped from
                                        // the captured list, so the next pass takes a different
                                        // one.
                                        shelf.OnAddItemToShelf(stock[j].groceryObjects[index], true);
                                        stock[j].groceryObjects.RemoveAt(index);
                                        added = true;
                                        break;
                                    }
                                }
                                if (!added)
                                {
                                    for (int k = 0; k < stock[j].boxes.Count; k++)
                                    {
                                        int index = k;
                                        // Boxes that are already emptied or destroyed are skipped.
                                        if (stock[j].boxes[index] && stock[j].boxes[index].amount > 0)
                                        {
                                            // If the shelf refuses the name, the box keeps its
                                            // units and this pass adds nothing.
                                            if (!shelf.OnAddItemToShelf(stock[j].boxes[index].order.name, true))
                                            {
                                                break;
                                            }
                                            // The last unit destroys the box; amount is set to
                                            // zero first, so later passes skip the box even before
                                            // Unity's deferred destroy takes effect.
                                            if (stock[j].boxes[index].amount <= 1)
                                            {
                                                stock[j].boxes[index].amount = 0;
                                                Destroy(stock[j].boxes[index].gameObject);
                                                break;
                                            }
                                            else
                                            {
                                                stock[j].boxes[index].amount--;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The add sound plays once per pass, whether or not a source was found.
                        SoundManager.instance.PlaySound(SoundManager.SoundType.AddItem, 0.4f);
                    }
                    Initialize(shelf);
                });
            }
        }
        nothingTextObject.SetActive(content.childCount <= 0);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Writes straight to the shelf set by the most recent Initialize.
    /// </summary>
    public void OnCashierCanFillChanged(bool state)
    {
        curShelf.cashierCanFill = state;
    }
}
