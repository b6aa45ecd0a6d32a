/*
 * Drives the fuel-ordering screen of the station nearest the player. The slider chooses a target
 * fuel level, and Update turns the gap above current fuel into an ordered amount and a price each
 * frame. OnOrder spends that price when a fuel car is sent. The screen also shows reputation and
 * lets the station be opened or closed once the tutorial is done. price, orderedAmount and
 * orderableAmount are fields so OnOrder uses the values from the last Update.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;
using SUPERCharacter;

public class FuelPanel : MonoBehaviour
{
    public Slider fuelSlider;
    public TextMeshProUGUI priceText, stationOpenText, eventText, reputationLevelText;
    public Toggle stationOpenToggle;
    StationManager station;
    float price = 0f;
    float orderedAmount = 0f;
    float orderableAmount = 0f;
    /// <summary>
    /// Orders must exceed this amount before a price is shown or an order goes through.
    /// </summary>
    private static float min = 15;

    private void OnEnable()
    {
        station = StationManager.GetNearest(SUPERCharacterAIO.instance.transform.position);
        stationOpenText.text = station.isOpen ? LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Station Open") : LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Station Closed");
        stationOpenToggle.SetIsOnWithoutNotify(station.isOpen);
        if (ReputationManager.instance.IsMaxLevel())
        {
            reputationLevelText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already Max");
        }
        else
        {
            reputationLevelText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Level"), ReputationManager.instance.level) + "\n" + ReputationManager.instance.exp.ToString() + "/" + ReputationManager.instance.requiredExp.ToString();
        }
        // The slider measures fuel level, so its range matches the tank size.
        fuelSlider.maxValue = station.maxFuel;
        fuelSlider.value = station.fuel;
    }
    private void Update()
    {
        // Keeps the slider from sitting below the actual level, for example once fuel has been
        // delivered.
        if (station.fuel > fuelSlider.value)
            fuelSlider.value = station.fuel;

        orderableAmount = station.maxFuel - station.fuel;
        fuelSlider.GetComponentInChildren<TextMeshProUGUI>().text = "%" + station.fuel.ToString("F2") + " / %" + fuelSlider.maxValue.ToString("F2");
        // Example: fuel 40 with the slider at 70 orders 30, and at a unit price of 2 that costs
        // 60.
        orderedAmount = fuelSlider.value - station.fuel;
        float unitPrice = station.fuelPricePerGallonForOrder;
        eventText.text = "";
        // The discount is checked first, so if both events are active only the discount is
        // applied.
        if (EventManager.instance.IsEventActive(EventManager.EventType.GasolinePriceDiscount))
        {
            unitPrice = EventManager.instance.GetMultipliedValue(unitPrice);
            eventText.text = "%" + EventManager.instance.currentEvent.floatData.ToString("F0");
            eventText.color = Color.green;
        } else if(EventManager.instance.IsEventActive(EventManager.EventType.GasolinePriceIncrease)) {
            unitPrice = EventManager.instance.GetMultipliedValue(unitPrice, true);
            eventText.text = "%" + EventManager.instance.currentEvent.floatData.ToString("F0");
            eventText.color = Color.red;
        }
        price = orderedAmount * unitPrice;
        // While a fuel car exists no price is shown, whatever amount is chosen.
        if (FuelCar.instance)
        {
            priceText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Fuel Car On The Way");
        } else if (orderableAmount > min)
        {
            if (orderedAmount > min)
            {
                // Green or red only shows whether the money target covers the price; nothing is
                // charged here.
                if (MoneyUI.instance.targetCount >= price)
                {
                    priceText.color = Color.green;
                } else
                {
                    priceText.color = Color.red;
                }
                priceText.text = price.ToString("N1") + "$";
            } else
            {
                priceText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You Must Choose Amount");
            }
        } else
        {
            priceText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Tank is already full");
        }
        
    }

    public void OnOrder()
    {
        // Ordering is allowed once the whole tutorial is done, or while its fuel-order step is the
        // active one.
        if (!TutorialManager.instance.IsCompleted() && !TutorialManager.instance.IsActive(TutorialType.OrderFuel))
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Complete Tutorial First"));
            return;
        }
        if (orderedAmount > min)
        {
            if(MoneyUI.instance.targetCount >= price)
            {
                // Money is taken only when SpawnFuelCar reports success, so a refused spawn costs
                // nothing.
                if (StationManager.GetNearest(Camera.main.transform.position).SpawnFuelCar(orderedAmount))
                {
                    MoneyUI.instance.targetCount -= price;
                    TutorialManager.instance.Complete(TutorialType.OrderFuel);
                }
            }
            else
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));
            }
        }
        else
        {
            // At or below the 15 minimum, a tank with more than 5 units of room gets the
            // choose-amount notice and otherwise the tank-full notice.
            if(orderableAmount > 5)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You Must Choose Amount"));
            }
            else
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Tank is already full"));
            }
            
        }
    }

    public void StationOpenClose()
    {
        // Unlike ordering, opening or closing needs the whole tutorial finished.
        if(!TutorialManager.instance.IsCompleted())
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Complete Tutorial First"));
            return;
        }
        station.isOpen = !station.isOpen;
        stationOpenText.text = station.isOpen ? LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Station Open") : LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Station Closed");
    }
}
