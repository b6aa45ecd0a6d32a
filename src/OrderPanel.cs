/*
 * Runs the ordering tablet: a catalogue of OrderManager.instance.orderables filtered by category
 * and search text, a shopping cart of item names, and delayed delivery of paid orders. A click on
 * a catalogue row appends the item's name to shoppingCart. RefreshShoppingCart groups the cart by
 * name, prices each group and adds shipping into totalPrice, which OnOrder then charges. OnOrder
 * starts one coroutine per distinct name on the player's SUPERCharacterAIO, staggered by position.
 * Each coroutine either drops House items at a fixed point or spawns a CargoMan at a station.
 * preparingOrderAmount counts coroutines still waiting and appears in the active-orders text.
 */
using Group3d.Notifications;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// Catalogue entry. category is compared with the literal strings "Market" and "House" and with the
/// tab names; maxOrderCount caps the row's slider; addAmount multiplies how many cart entries one
/// click adds.
/// </summary>
[System.Serializable]
public class Order
{
    public string name;
    public Sprite icon;
    public string category;
    public float price;
    public GameObject spawnObject;
    public EasyBuildSystem.Features.Runtime.Buildings.Part.BuildingPart buildingPart;
    public int maxOrderCount;
    public int addAmount;
}

public class OrderPanel : MonoBehaviour
{
    public static OrderPanel instance;

    /// <summary>
    /// Holds one entry per unit, repeated by name, so three "Cola" strings mean three units; counts
    /// come from GetOrderCount.
    /// </summary>
    public List<string> shoppingCart = new List<string>();

    public GameObject uiObject;
    public GameObject shoppingCartUiObject;
    public Transform content;
    public Transform shoppingCartContent;
    public GameObject orderButtonVisualFeedback;
    public TextMeshProUGUI priceText;
    public TextMeshProUGUI shippingCostText;
    public TextMeshProUGUI basketCostText;
    public TextMeshProUGUI activeOrdersText;
    public Toggle allToggle;

    private TabletTutorialFeedback highlightedTutorialFeedback;

    /// <summary>
    /// Linear scan that returns 0 when the name is absent.
    /// </summary>
    int GetOrderCount(string orderName)
    {
        int amount = 0;
        foreach (var item in shoppingCart)
        {
            if (item == orderName)
            {
                amount++;
            }
        }
        return amount;
    }

    /// <summary>
    /// Opening the panel empties the cart, so an unpaid cart from an earlier visit is discarded,
    /// and the order-button highlight is hidden.
    /// </summary>
    void OnEnable()
    {
        instance = this;

        orderButtonVisualFeedback.SetActive(false);
        this.shoppingCart.Clear();

        Refresh();
    }

    /// <summary>
    /// An empty string means no filter. The tab handlers and Search set these and then rebuild.
    /// </summary>
    string category = "";
    string searchKey = "";

    void Refresh()
    {
        Extents.Clear(content);

        foreach (var order in OrderManager.instance.orderables)
        {
            if (category.Length > 0 && order.category != category) continue;

            // The match is case-insensitive because both sides are upper-cased, and it tests the
            // localized name rather than order.name.
            if (searchKey.Length > 0 && !LocalizationSettings.StringDatabase.GetLocalizedString("Items", order.name).ToUpper().Contains(searchKey.ToUpper())) continue;


            var ui = Instantiate(uiObject, content).GetComponent<UIContent>();

            // With addAmount 6 the row reads, for example, "Cola(6)".
            if (order.addAmount > 1)
                ui.nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Items", order.name) + string.Format("({0})", order.addAmount);
            else
                ui.nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Items", order.name);

            ui.image.sprite = order.icon;

            ui.secondDescriptionText.color = Color.white;

            // Market items take the grocery event multiplier while such an event is active; every
            // other category takes the difficulty order multiplier. RefreshShoppingCart repeats
            // this rule, so the two must stay in step.
            var realOrderPrice = order.price;
            
            if(order.category == "Market")
            {
                if (EventManager.instance.IsEventActive(EventManager.EventType.GroceryPriceDiscount))
                {
                    realOrderPrice = EventManager.instance.GetMultipliedValue(realOrderPrice, false);
                    // The badge shows currentEvent.floatData with no decimals, after a "%" sign.
                    ui.secondDescriptionText.text = "%" + EventManager.instance.currentEvent.floatData.ToString("F0");
                    ui.secondDescriptionText.color = Color.green;
                }
                else if (EventManager.instance.IsEventActive(EventManager.EventType.GroceryPriceIncrease))
                {
                    realOrderPrice = EventManager.instance.GetMultipliedValue(realOrderPrice, true);
                    ui.secondDescriptionText.text = "%" + EventManager.instance.currentEvent.floatData.ToString("F0");
                    ui.secondDescriptionText.color = Color.red;
                }
            }
            else
            {
                realOrderPrice = realOrderPrice * DifficultyManager.instance.GetOrderMultiplier();
            }

            ui.descriptionText.text = realOrderPrice.ToString("N2") + "$";

            // The slider picks how many batches one click adds, from 1 to maxOrderCount.
            ui.slider.minValue = 1;
            ui.slider.maxValue = order.maxOrderCount;

            ui.onClickEvent.AddListener(()=> {
                SoundManager.instance.PlaySound(SoundManager.SoundType.UIClick, 1);

                // The cart grows by the slider's count times addAmount (at least one) per click.
                int addedCount = Mathf.RoundToInt(ui.slider.value);

                // For example, addAmount 6 with the slider at 2 adds 12 entries, and addAmount 0
                // with the slider at 3 adds 3.
                for (int i = 0; i < Mathf.Max(order.addAmount, 1) * addedCount; i++)
                {
                    shoppingCart.Add(order.name);
                }

                RefreshShoppingCart();

                // While any of the five ordering tutorials is active, adding to the cart lights up
                // the order button and hides the highlighted row's visual target.
                if (TutorialManager.instance)
                {
                    if (TutorialManager.instance.IsActive(TutorialType.OrderCashRegister) || TutorialManager.instance.IsActive(TutorialType.OrderGasPump) || 
                        TutorialManager.instance.IsActive(TutorialType.OrderCloset) || TutorialManager.instance.IsActive(TutorialType.OrderShelf) ||
                            TutorialManager.instance.IsActive(TutorialType.OrderCola))
                    {
                        orderButtonVisualFeedback.SetActive(true);

                        if (highlightedTutorialFeedback)
                        {
                            highlightedTutorialFeedback.visualTarget.SetActive(false);
                        }
                    }
                }

            });

            // Keeps the label inside the slider showing the rounded count.
            ui.slider.onValueChanged.AddListener((float x) => {
                ui.slider.GetComponentInChildren<TextMeshProUGUI>().text = Mathf.RoundToInt(x).ToString();
            });

            // A row is highlighted only when its name matches the active ordering tutorial. The
            // final else can therefore only be reached by "Closet".
            if (TutorialManager.instance)
            {
                if ( (TutorialManager.instance.IsActive(TutorialType.OrderCashRegister) && order.name == "Cash Register") ||
                (TutorialManager.instance.IsActive(TutorialType.OrderGasPump) && order.name == "Gas Pump") ||
                (TutorialManager.instance.IsActive(TutorialType.OrderCloset) && order.name == "Closet") ||
                (TutorialManager.instance.IsActive(TutorialType.OrderShelf) && order.name == "Shelf") ||
                (TutorialManager.instance.IsActive(TutorialType.OrderCola) && order.name == "Cola")
                 )
                {
                    if (order.name == "Cash Register")
                    {
                        ui.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.OrderCashRegister);
                    }
                    else if (order.name == "Gas Pump")
                    {
                        ui.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.OrderGasPump);
                    }
                    else if (order.name == "Shelf")
                    {
                        ui.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.OrderShelf);
                    }
                    else if (order.name == "Cola")
                    {
                        ui.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.OrderCola);
                    }
                    else
                    {
                        ui.GetComponent<TabletTutorialFeedback>().tutorialType.Add(TutorialType.OrderCloset);
                    }

                    ui.GetComponent<TabletTutorialFeedback>().enabled = true;
                    // Kept so the click handler can hide its visual target; if several rows
                    // qualify, the last one built is the one kept.
                    highlightedTutorialFeedback = ui.GetComponent<TabletTutorialFeedback>();
                }
            }

        }

        // At night only the night message is shown. Otherwise the text lists waiting coroutines
        // and live CargoMan entries, on separate lines when both apply.
        var activeString = "";
        if (EnviroSkyMgr.instance.IsNight())
        {
            activeString = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "No orders at night");
        }
        else
        {
            if (preparingOrderAmount > 0)
            {
                activeString += string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Order Preparing"), preparingOrderAmount);
            }

            if (CargoMan.cargoMans.Count > 0)
            {
                if (activeString.Length > 0) activeString += "\n";
                activeString += string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Order On The Way"), CargoMan.cargoMans.Count);
            }
        }
        activeOrdersText.text = activeString;

        RefreshShoppingCart();
    }

    /// <summary>
    /// The category handlers ignore their bool argument: each one sets its category and rebuilds,
    /// and All clears the filter.
    /// </summary>
    public void All(bool state)
    {
        category = "";
        Refresh();
    }

    public void Station(bool state)
    {
        category = "Station";
        Refresh();
    }

    public void Market(bool state)
    {
        category = "Market";
        Refresh();
    }

    public void Toilet(bool state)
    {
        category = "Toilet";
        Refresh();
    }

    public void House(bool state)
    {
        category = "House";
        Refresh();
    }
    public void Others(bool state)
    {
        category = "Others";
        Refresh();
    }

    public void Search(string key)
    {
        searchKey = key;
        Refresh();
    }

    /// <summary>
    /// Written only by RefreshShoppingCart and read by OnOrder, so every cart change must be
    /// followed by a refresh before OnOrder charges.
    /// </summary>
    private float totalPrice = 0;
    void RefreshShoppingCart()
    {
        Extents.Clear(shoppingCartContent);

        totalPrice = 0;

        // Collects distinct names in first-seen order.
        var orderNames = new List<string>();
        foreach (var item in shoppingCart)
        {
            if (!orderNames.Contains(item))
            {
                orderNames.Add(item);
            }
        }

        foreach (var orderName in orderNames)
        {
            var order = OrderManager.instance.GetOrder(orderName);

            var ui = Instantiate(shoppingCartUiObject, shoppingCartContent).GetComponent<UIContent>();
            ui.nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Items", order.name) + string.Format("x{0}", GetOrderCount(orderName));
            ui.image.sprite = order.icon;

            // A plain click removes one entry, Left Shift removes 5 and Left Control removes 50.
            // Removal stops early once no entry of that name is left. Shift takes precedence when
            // both keys are held.
            ui.onClickEvent.AddListener(()=> {
                SoundManager.instance.PlaySound(SoundManager.SoundType.UIClick, 1);
                int amount = 1;
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    amount = 5;
                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    amount = 50;
                }
                for (int i = 0; i < amount; i++)
                {
                    if (shoppingCart.Contains(orderName))
                        shoppingCart.Remove(orderName);
                }
                RefreshShoppingCart();
            });

            // For example, price 10 with an order multiplier of 1.5 and three entries adds 45 to
            // the basket.
            var realOrderPrice = order.price;

            if(order.category == "Market")
            {
                if (EventManager.instance.IsEventActive(EventManager.EventType.GroceryPriceDiscount))
                {
                    realOrderPrice = EventManager.instance.GetMultipliedValue(realOrderPrice, false);
                }
                else if (EventManager.instance.IsEventActive(EventManager.EventType.GroceryPriceIncrease))
                {
                    realOrderPrice = EventManager.instance.GetMultipliedValue(realOrderPrice, true);
                }
            }
            else
            {
                realOrderPrice = realOrderPrice * DifficultyManager.instance.GetOrderMultiplier();
            }

            totalPrice += realOrderPrice * GetOrderCount(orderName);
        }

        var basketPrice = totalPrice;

        // The flat 50 is added even to an empty cart; OnOrder returns early on an empty cart, so
        // it is never charged alone.
        var shippingPrice = 50;

        //zonana extra
        if (OrderManager.instance.zanamaExtra)
        {
            shippingPrice = 0;
        }

        totalPrice += shippingPrice;

        // For example, a basket of 120 plus shipping of 50 displays as 170.0.
        priceText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Total Price"), totalPrice.ToString("N1"));

        // Red when money is below the total, as OnOrder refuses it then.
        if (MoneyUI.instance.targetCount >= totalPrice)
        {
            priceText.color = Color.black;
        }
        else
        {
            priceText.color = Color.red;
        }

        basketCostText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Basket Price"), basketPrice.ToString("N1"));
        shippingCostText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Shipping Cost"), shippingPrice.ToString("N1"));
    }

    /// <summary>
    /// Charges the cached totalPrice, dispatches each distinct name with its count, then empties
    /// the cart and refreshes the totals.
    /// </summary>
    public void OnOrder()
    {
        if (shoppingCart.Count <= 0) return;

        // Nothing is deducted when money is short, so the cart is kept for a later attempt.
        if (MoneyUI.instance.targetCount < totalPrice)
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"), NotificationType.Info);
            return;
        }

        orderButtonVisualFeedback.SetActive(false);

        MoneyUI.instance.targetCount -= totalPrice;

        var orderNames = new List<string>();
        foreach (var item in shoppingCart)
        {
            if (!orderNames.Contains(item))
            {
                orderNames.Add(item);
            }
        }

        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Order Complete"), NotificationType.Info);
        // Starts at 1, so the first distinct item waits one unit of the base delay and the second
        // waits two.
        int i = 1;
        foreach (var item in orderNames)
        {
            var order = OrderManager.instance.GetOrder(item);
            OnOrdered(order, GetOrderCount(item), i);

            i++;
        }

        shoppingCart.Clear();

        RefreshShoppingCart();

        SoundManager.instance.PlaySound(SoundManager.SoundType.Order, 0.3f);
    }

    void OnOrdered(Order order, int orderAmount, int index)
    {
        // The coroutine runs on the player character, so it keeps going after this panel is
        // disabled. The destination is the station nearest the player at the moment of ordering.
        SUPERCharacter.SUPERCharacterAIO.instance.StartCoroutine(OnOrderCoroutine(order, orderAmount, StationManager.GetNearest(SUPERCharacter.SUPERCharacterAIO.instance.transform.position, Mathf.Infinity), index));

    }

    /// <summary>
    /// Incremented when a delivery coroutine starts waiting and decremented when it finishes;
    /// Refresh reads it.
    /// </summary>
    int preparingOrderAmount = 0;

    /// <summary>
    /// First advances the tutorial step or achievement stat that matches the item name, then waits,
    /// then delivers.
    /// </summary>
    IEnumerator OnOrderCoroutine(Order order, int orderAmount, StationManager toStation, int index)
    {
        if (order.name == "Cash Register")
        {
            TutorialManager.instance.Complete(TutorialType.OrderCashRegister);

            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("Tutorial", "You can press [TAB] to close Tablet"), NotificationType.Info);
        }
        else if (order.name == "Gas Pump")
        {
            TutorialManager.instance.Complete(TutorialType.OrderGasPump);

            AchievementManager.instance.AddStat("stat_buygaspump");
        }
        else if (order.name == "Closet")
        {
            TutorialManager.instance.Complete(TutorialType.OrderCloset);
        }
        else if (order.name == "Shelf")
        {
            TutorialManager.instance.Complete(TutorialType.OrderShelf);
        }
        else if (order.name == "Cola")
        {
            TutorialManager.instance.Complete(TutorialType.OrderCola);
        }
        else if (order.name == "Vending Machine")
        {
            AchievementManager.instance.AddStat("stat_buyvendingmachine");
        }
        else if (order.name == "Arcade Machine")
        {
            AchievementManager.instance.AddStat("stat_buyarcademachine");
        }
        else if (order.name == "Cat Decoration")
        {
            AchievementManager.instance.SetAchievement("Pop Cat");
        }

        preparingOrderAmount++;

        // With index k: before the tutorial is completed the wait is 3k seconds. After it, the
        // wait is 50k seconds, then daytime, then fewer than 2 cargo men; the third item therefore
        // waits at least 150 seconds. When zanamaExtra is set, the wait is 2k seconds, then
        // daytime, then fewer than 4 cargo men.
        if (!OrderManager.instance.zanamaExtra)
        {
            if (!TutorialManager.instance.IsCompleted())
            {
                yield return new WaitForSeconds(3 * index);
            }
            else
            {
                yield return new WaitForSeconds(50 * index);
                yield return new WaitUntil(() => !EnviroSkyMgr.instance.IsNight());
                yield return new WaitUntil(() => CargoMan.cargoMans.Count < 2);
            }
        }
        else
        {
            yield return new WaitForSeconds(2 * index);
            yield return new WaitUntil(() => !EnviroSkyMgr.instance.IsNight());
            yield return new WaitUntil(() => CargoMan.cargoMans.Count < 4);
        }

        // Random.Range with ints excludes the upper bound, so this adds 1 to 4 whole seconds.
        yield return new WaitForSeconds(Random.Range(1, 5));

        preparingOrderAmount--;

        // House orders appear at houseItemPositionReference and raise Mother's mental value and
        // Girlfriend's love by 5 when those exist. Other categories are brought by a CargoMan
        // spawned at the station's customer spawn point.
        if (order.category == "House")
        {
            var position = GameManager.instance.houseItemPositionReference;
            // With a buildingPart, one box is made per unit, and each box is initialized with the
            // full orderAmount.
            if (order.buildingPart)
            {
                for (int i = 0; i < orderAmount; i++)
                {
                    var box = Instantiate(GameManager.instance.cardboardBoxObject, position.position, position.rotation);
                    box.AddComponent<Box>().Initialize(order, orderAmount);
                    box.GetComponent<Pickable>().buildingPart = order.buildingPart;
                    box.GetComponent<Pickable>().pickableName = order.buildingPart.GetGeneralSettings.Name;
                }
            }
            else if (orderAmount > 0)
            {
                var box = Instantiate(GameManager.instance.cardboardBoxObject, position.position, position.rotation);
                box.AddComponent<Box>().Initialize(order, orderAmount);
                box.GetComponent<Pickable>().pickableName = order.name;
                box.GetComponent<Pickable>().pickableType = PickableType.Placeable;
            }
            else
            {
                // Reached only when orderAmount is 0 or less; the object is spawned directly, with
                // no box.
                Instantiate(order.spawnObject, position.position, position.rotation);

            }

            if (Mother.instance)
            {
                Mother.instance.ChangeMental(5);
            }

            if (Girlfriend.instance)
            {
                Girlfriend.instance.ChangeLove(5);
            }
        }
        else
        {
            var cargoMan = GameManager.instance.Spawn(GameManager.instance.cargoMan, toStation.customerSpawnPointReference.position, toStation.customerSpawnPointReference.rotation);
            cargoMan.GetComponent<CargoMan>().Initialize(toStation, order, orderAmount);

            SoundManager.instance.PlaySound(SoundManager.SoundType.Portal, toStation.customerSpawnPointReference.position, 1);
        }

        // Counted once per distinct item, not once per unit.
        AchievementManager.instance.AddStat("stat_order");
    }

    /// <summary>
    /// Takes 249.99 from targetCount. It does nothing while already active or when money is short,
    /// and it only notifies until the tutorial is completed.
    /// </summary>
    public void BuyZonamaExtra()
    {
        if (OrderManager.instance.zanamaExtra || MoneyUI.instance.targetCount < 249.99f) return;

        if (!TutorialManager.instance.IsCompleted())
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"), NotificationType.Info);
        }
        else
        {
            MoneyUI.instance.targetCount -= 249.99f;
            OrderManager.instance.zanamaExtra = true;
            OrderManager.instance.OnZonamaExtraActivated();
            allToggle.isOn = true;
        }
    }

    /// <summary>
    /// Clears the flag and returns nothing of the price paid.
    /// </summary>
    public void CancelZonamaExtra()
    {
        if (!OrderManager.instance.zanamaExtra) return;

        OrderManager.instance.zanamaExtra = false;
        allToggle.isOn = true;
    }

}
