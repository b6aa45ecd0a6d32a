/*
 * Registers every live fuel can in a shared static list from Start to OnDestroy, and can show its
 * amount, prefixed with %, in the interact text.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FuelCan : MonoBehaviour, SUPERCharacter.IInteractable
{
    public static List<FuelCan> fuelCans = new List<FuelCan>();
    public float amount;
    private void Start()
    {
        fuelCans.Add(this);
    }
    private void OnDestroy()
    {
        fuelCans.Remove(this);
    }
    public KeyCode InteractKey() => KeyCode.F;
    public bool Usable() => enabled;
    public void Interact()
    {
    }

    public void Show()
    {
        UIManager.instance.interactText.text = "%" + amount.ToString("F1");
        if (IsInvoking(nameof(Hide))) CancelInvoke(nameof(Hide));
        // Each Show restarts a 0.1 s timer, so the text stays while Show keeps being called and
        // clears shortly after the calls stop.
        Invoke(nameof(Hide), 0.1f);
    }
    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
