/*
 * Fills the trade screen's four lists: cars for sale, the player's own cars, antiques to buy and
 * owned antiques offered for sale. Every row is rebuilt on each Refresh call. Refresh runs when
 * the panel is enabled and again after a car's sale status changes, and the enabled panel becomes
 * the static instance. Buy rows never spend money: if the player can afford the item, they only
 * reveal it on the minimap and move the shared GameController marker to it. Sell rows toggle a
 * car's listing or open the vehicle detail view.
 */
using Group3d.Notifications;
using MTAssets.EasyMinimapSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class TradeUI : MonoBehaviour
{
    public static TradeUI instance;
    public Transform buyContent;
    public Transform sellContent;
    public GameObject uiObjectForBuy;
    public GameObject uiObjectForSell;
    public VehicleDetailUI vehicleDetailUI;

    public Transform antiqueBuyContent;
    public Transform antiqueSellContent;
    public GameObject uiObjectForAntiqueBuy;
    public GameObject uiObjectForAntiqueSell;

    private void OnEnable()
    {
        instance = this;
        Refresh();
    }

    public void Refresh()
    {
        Extents.Clear(buyContent);
        Extents.Clear(sellContent);

        foreach (var car in CarStatus.OnSellCars)
        {
            var row = Instantiate(uiObjectForBuy, buyContent);
            row.GetComponent<UIContent>().nameText.text = car.brand + " " + car.model;
            row.GetComponent<UIContent>().secondNameText.text = car.year;
            // N0 gives thousands separators and no decimals, so 12500 shows as 12,500$ in an
            // English culture.
            row.GetComponent<UIContent>().descriptionText.text = car.price.ToString("N0") + "$";
            row.GetComponent<UIContent>().rawImage.texture = car.image;
            
            row.GetComponent<UIContent>().onClickEvent.AddListener(delegate
            {
                // Affordability is checked against MoneyUI.targetCount, but nothing is deducted
                // here.
                if(MoneyUI.instance.targetCount >= car.price)
                {
                    car.minimapItem.enabled = true;
                    GameController.instance.marker.transform.position = car.transform.position;
                    GameController.instance.marker.gameObject.SetActive(true);
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Car Marked On Minimap [M]"));
                }
                else
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"), NotificationType.Warning);
                }
            });
        }

        foreach(var car in CarStatus.AllCars)
        {
            // Only player-owned cars get a sell row, and the price shown is overridePrice rather
            // than price.
            if(car.ownedByPlayer)
            {
                var row = Instantiate(uiObjectForSell, sellContent);
                row.GetComponent<UIContent>().nameText.text = car.brand + " " + car.model;
                row.GetComponent<UIContent>().secondNameText.text = car.year;
                row.GetComponent<UIContent>().descriptionText.text = car.overridePrice.ToString("N0") + "$";
                row.GetComponent<UIContent>().rawImage.texture = car.image;
                // A car in OnSellCarsByPlayer gets On Sale in blue; any other car gets Not On Sale
                // in red.
                row.GetComponent<UIContent>().secondDescriptionText.text = CarStatus.OnSellCarsByPlayer.Contains(car) ? LocalizationSettings.StringDatabase.GetLocalizedString("UI", "On Sale") : LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not On Sale");
                row.GetComponent<UIContent>().image.color = CarStatus.OnSellCarsByPlayer.Contains(car) ? new Color32(72, 154, 241, 255) : new Color32(241, 75, 72, 255);

                row.GetComponent<UIContent>().onClickEvent.AddListener(delegate
                {
                    // Until the tutorial is done, a click only sends a reminder, at most once
                    // every 5 seconds through the shared lastTutorialNotificationTime.
                    if(!TutorialManager.instance.IsCompleted())
                    {
                        if(Time.time > TutorialManager.lastTutorialNotificationTime + 5F)
                        {
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"));
                            TutorialManager.lastTutorialNotificationTime = Time.time;
                        }

                        return;
                    }

                    // Listing is toggled only for a car with a price above zero, and Refresh then
                    // rebuilds the rows so the label and colour match; a car with no such price
                    // opens the detail view instead.
                    if(car.overridePrice > 0)
                    {
                        car.ChangeSellStatus();
                        Refresh();
                    }
                    else
                    {
                        vehicleDetailUI.Initizalize(car);
                    }
                });

                // The second button opens the detail view whatever the price.
                row.GetComponent<UIContent>().onSecondClickEvent.AddListener(delegate
                {
                    vehicleDetailUI.Initizalize(car);
                });
            }
        }

        Extents.Clear(antiqueBuyContent);
        Extents.Clear(antiqueSellContent);

        foreach (var sculpture in Antique.antiques)
        {
            Vector3 antiquePosition = sculpture.transform.position;

            // An owned antique counts as offered only if the nearest station within 200 units is
            // player-owned and its warehouse customer position is under 10 units away; the on-sale
            // visual object follows the same test.
            if (sculpture.ownedByPlayer)
            {
                StationManager station = StationManager.GetNearest(antiquePosition, 200F);

                if (station && station.ownedByPlayer && Vector3.Distance(station.warehouseCustomerPositionReference.position, antiquePosition) < 10F)
                {
                    var row = Instantiate(uiObjectForAntiqueSell, antiqueSellContent);
                    row.GetComponent<UIContent>().nameText.text = sculpture.GetComponent<Pickable>().pickableName;
                    row.GetComponent<UIContent>().descriptionText.text = sculpture.price.ToString("N0") + "$";

                    row.GetComponent<UIContent>().onClickEvent.AddListener(delegate
                    {
                        // Shows where the antique waits for its buyers.
                        GameController.instance.marker.transform.position = sculpture.transform.position;
                        GameController.instance.marker.gameObject.SetActive(true);
                    });

                    sculpture.onSaleVisualObject.SetActive(true);
                }
                else
                {
                    sculpture.onSaleVisualObject.SetActive(false);
                }
            }
            else
            {
                // Antiques the player does not own go to the buy list, with the same
                // afford-then-mark behaviour as cars.
                var row = Instantiate(uiObjectForAntiqueBuy, antiqueBuyContent);
                row.GetComponent<UIContent>().nameText.text = sculpture.GetComponent<Pickable>().pickableName;
                row.GetComponent<UIContent>().descriptionText.text = sculpture.price.ToString("N0") + "$";

                row.GetComponent<UIContent>().onClickEvent.AddListener(delegate
                {
                    if (MoneyUI.instance.targetCount >= sculpture.price)
                    {
                        sculpture.minimapItem.enabled = true;
                        GameController.instance.marker.transform.position = sculpture.transform.position;
                        GameController.instance.marker.gameObject.SetActive(true);
                        Notifications.Send("Antique Marked On Minimap [M]");
                    }
                    else
                    {
                        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"), NotificationType.Warning);
                    }
                });
            }
        }
    }
}
