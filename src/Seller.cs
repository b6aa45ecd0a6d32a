/*
 * An NPC that sells either a car or an antique through a dialogue. While an antique is for sale,
 * FixedUpdate keeps it kinematic, eases it toward the hold reference and raises animator layer 1.
 * Interact seeds the dialogue with the list price. OnSell charges the dialogue's current price, or
 * the list price when that is not positive. It then transfers ownership and clears the sale field,
 * which makes Usable false. The car case is checked first, so if both fields are set, the car is
 * sold.
 */
using Group3d.Notifications;
using System.Collections.Generic;
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;

public class Seller : MonoBehaviour, IInteractable
{
    public CarStatus carForSale;
    public Antique antiqueForSale;

    [Range(5, 15)] public int tolerance = 10;

    public Dialogue dialogue;

    private Animator animator;

    public Transform holdPositionReference;

    private void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        animator.SetBool("Idle", true);
        animator.Play("Idle");
    }

    void FixedUpdate()
    {
        if (antiqueForSale)
        {
            // Setting the body kinematic every physics step keeps gravity and collisions from
            // fighting the held pose.
            antiqueForSale.rb.isKinematic = true;
            // Each step covers 10 × fixedDeltaTime of the remaining gap. At 0.02 s that is 20
            // percent, so the antique glides into place rather than snapping.
            antiqueForSale.rb.position =
                Vector3.Lerp(antiqueForSale.rb.position, holdPositionReference.position,
                    Time.fixedDeltaTime * 10);
            antiqueForSale.rb.rotation =
                Quaternion.Lerp(antiqueForSale.rb.rotation, holdPositionReference.rotation,
                    Time.fixedDeltaTime * 10);
            animator.SetLayerWeight(1, 1);
        }
        else
        {
            animator.SetLayerWeight(1, 0);
        }

        // When the car object is deactivated, the seller deactivates itself too.
        if (carForSale && !carForSale.gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled && (carForSale || antiqueForSale);
    }

    public void Interact()
    {
        if (carForSale || antiqueForSale)
        {
            // The same list price goes to the panel and becomes the dialogue's starting
            // currentPrice. OnSell later charges whatever currentPrice holds at that point.
            UIManager.instance.dialoguePanelUI.arg0 = carForSale ? carForSale.price : antiqueForSale.price;
            dialogue.currentPrice = UIManager.instance.dialoguePanelUI.arg0;
            dialogue.OnDialogueStarted();

            Vector3 direction = Camera.main.transform.position - transform.position;
            // Zeroing y keeps the seller upright, so it turns only around the vertical axis to
            // face the camera.
            direction.y = 0;
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Talk"), 
            InteractKey().ToString());
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }

        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    public void OnSell()
    {
        // The list price is the fallback. A positive dialogue price overrides it.
        int targetPrice = carForSale ? carForSale.price : antiqueForSale.price;
        if (dialogue.currentPrice > 0)
        {
            targetPrice = dialogue.currentPrice;
        }
        
        if (carForSale)
        {
            // Money is checked against and deducted from MoneyUI.targetCount. If the price is too
            // high, an error notification is sent and nothing changes.
            if (MoneyUI.instance.targetCount >= targetPrice)
            {
                // Takes the car off the static for-sale list, records it as owned with the price
                // paid, and hides its sale marker and minimap item.
                CarStatus.OnSellCars.Remove(carForSale);
                carForSale.ownedByPlayer = true;
                carForSale.purchasePrice = targetPrice;
                carForSale.onSaleVisualObject.SetActive(false);
                carForSale.minimapItem.enabled = false;
                MoneyUI.instance.targetCount -= targetPrice;
                Notifications.Send(carForSale.brand + " is now yours!",
                    NotificationType.Info);
                // With no car or antique left, Usable returns false and FixedUpdate stops watching
                // the car's active state.
                carForSale = null;
            }
            else
            {
                Notifications.Send(
                    LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"),
                    NotificationType.Error);
            }
        }
        else
        {
            if (MoneyUI.instance.targetCount >= targetPrice)
            {
                antiqueForSale.ownedByPlayer = true;
                MoneyUI.instance.targetCount -= targetPrice;
                Notifications.Send(
                    antiqueForSale.GetComponent<Pickable>().pickableName + " is now yours!", NotificationType.Info);
                // The antique is handed back to physics. With the field cleared, FixedUpdate stops
                // holding it and sets layer 1's weight to zero.
                antiqueForSale.rb.isKinematic = false;
                antiqueForSale = null;
            }
            else
            {
                Notifications.Send(
                    LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"),
                    NotificationType.Error);
            }
        }
    }
}
