/*
 * Sells an order as an object in the world. When the player interacts and MoneyUI's targetCount
 * covers the price, the price is deducted, a cardboard box carrying the order is spawned one unit
 * above this object, and this object is destroyed. Otherwise a localized "Not Enough Money"
 * notification is sent. Show writes the prompt and schedules Hide 0.1 s later, so the prompt only
 * stays visible while Show keeps being called.
 */
using Group3d.Notifications;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Purchaseable : MonoBehaviour, IInteractable
{
    public Order order;
    public float price;
    public int amount;

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    public void Interact()
    {
        // Uses >=, so a balance exactly equal to the price is enough to buy.
        if (MoneyUI.instance.targetCount >= price)
        {
            MoneyUI.instance.targetCount -= price;
            // A building-part order always ships as one unit named after the part, even if amount
            // is larger; other orders ship `amount` units as a Placeable named after the order.
            if (order.buildingPart)
            {
                var box = Instantiate(GameManager.instance.cardboardBoxObject, transform.position + Vector3.up, transform.rotation);
                box.AddComponent<Box>().Initialize(order, 1);
                box.GetComponent<Pickable>().buildingPart = order.buildingPart;
                box.GetComponent<Pickable>().pickableName = order.buildingPart.GetGeneralSettings.Name;
                // Boxes of any category other than "House" are flagged to teleport to the station.
                box.AddComponent<TeleportIT>().teleportToStation = order.category != "House";
            }
            else
            {
                var box = Instantiate(GameManager.instance.cardboardBoxObject, transform.position + Vector3.up, transform.rotation);
                box.AddComponent<Box>().Initialize(order, amount);
                box.GetComponent<Pickable>().pickableName = order.name;
                box.GetComponent<Pickable>().pickableType = PickableType.Placeable;
                box.AddComponent<TeleportIT>().teleportToStation = order.category != "House";
            }

            Destroy(gameObject);
        }
        else
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));
        }
    }


    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Purchase"),
            InteractKey().ToString(),
            LocalizationSettings.StringDatabase.GetLocalizedString("Items", order.name) + string.Format("({0})", amount),
            price.ToString("N1"));

        // Restarts the 0.1 s timer, so Hide only fires once Show stops being called every frame.
        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", .1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
