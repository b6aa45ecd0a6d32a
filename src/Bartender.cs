/*
 * Sells coffee or beer at a fixed price. Interact takes the money, triggers the "Ready" animation
 * and three seconds later hands the player equipment item 6 for coffee or 7 for beer. While that
 * delay is pending, Usable is false and Interact does nothing, so one order cannot be paid twice.
 * Show writes a localized prompt with the price, which clears 0.1 seconds after the last call.
 */
using SUPERCharacter;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Bartender : MonoBehaviour, IInteractable
{
    public int price = 10;

    public bool isCoffee = true;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        if (enabled)
        {
            return !IsInvoking("OnReady");
        }
        return false;
    }

    public void Interact()
    {
        // Without enough money nothing happens and no message is shown.
        if (MoneyUI.instance.targetCount >= price && !IsInvoking("OnReady"))
        {
            MoneyUI.instance.targetCount -= price;
            animator.SetTrigger("Ready");
            Invoke("OnReady", 3f);
        }
    }

    private void OnReady()
    {
        PlayerEquipment.instance.OnUse(isCoffee ? 6 : 7);
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Buy"), InteractKey(), LocalizationSettings.StringDatabase.GetLocalizedString("UI", isCoffee ? "Coffee" : "Beer")) + "\n" + $"{price}$";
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
}
