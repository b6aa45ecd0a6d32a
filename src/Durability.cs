/*
 * Gives an object hit points that damage wears down and a hammer hold repairs for money. Enabled
 * instances sit in a static list, so Get can collect every one within a radius. OnTakeDamage
 * destroys the object with effects at zero. Interact and Hold restore it to full after a hold sped
 * up by the Working Speed upgrade, charging a price that grows with the damage taken.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using TMPro;
using UnityEngine.Rendering.Universal;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using SUPERCharacter;
public class Durability : MonoBehaviour, IInteractable
{
    public static List<Durability> durabilities = new List<Durability>();
    public float durability = 100;
    public float maxDurability;
    bool destroying;
    public float lastTakeDamageTime;
    /// <summary>
    /// Returns a new list of every enabled, live instance strictly within tolerance of pos, 7 units
    /// by default.
    /// </summary>
    public static List<Durability> Get(Vector3 pos, float tolerance = 7f)
    {
        List<Durability> nearby = new List<Durability>();
        for (int i = 0; i < durabilities.Count; i++)
        {
            if (durabilities[i] && Vector3.Distance(durabilities[i].transform.position, pos) < tolerance)
            {
                nearby.Add(durabilities[i]);
            }
        }
        return nearby;
    }
    private void Awake()
    {
        // The starting value, 100 unless set otherwise, becomes the maximum, so a repair restores
        // what the object began with.
        maxDurability = durability;
    }
    private void OnEnable()
    {
        durabilities.Add(this);
    }
    private void OnDisable()
    {
        durabilities.Remove(this);
    }
    private void OnDestroy()
    {
        // A pending Hide invoke is dropped along with the object, so the prompt text is cleared
        // right away instead.
        if (IsInvoking("Hide")) { Hide(); }
    }
    public void OnTakeDamage(float amount = 5)
    {
        // Destroy takes effect at the end of the frame, so without this flag further hits in the
        // same frame would repeat the break effects.
        if (destroying)
        {
            return;
        }
        durability -= amount;
        lastTakeDamageTime = Time.time;
        if (durability <= 0)
        {
            destroying = true;
            VFXManager.instance.OnBreak(transform.position + Vector3.up * 0.75f);
            SoundManager.instance.PlaySound(SoundManager.SoundType.Explode, transform.position + Vector3.up, 1);
            Destroy(gameObject);
        }
    }
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }
    public bool IsDamaged()
    {
        return durability < maxDurability;
    }
    public bool Usable()
    {
        return enabled && IsDamaged();
    }
    float GetRepairPrice()
    {
        // Uses the price of the order whose name matches this object without the "(Clone)" suffix,
        // or 160 if no order matches.
        Order repairedOrder = OrderManager.instance.GetOrder(transform.name.Replace("(Clone)", ""));
        float originalPrice = 160;
        if (repairedOrder != null)
        {
            originalPrice = repairedOrder.price;
        }
        // The price is originalPrice times the missing share: 160 with durability 75 of 100 gives
        // 160 - 160 * 75 / 100 = 40, and full health gives 0.
        float sellValue = Mathf.Min(originalPrice - originalPrice * (durability / maxDurability * 100) / 100, originalPrice);
        if (sellValue < 0)
        {
            sellValue = originalPrice;
        }
        return sellValue;
    }

    float t;
    public void Interact()
    {
        // Money is checked at the start and again after the hold, at the price for the
        // durability then.
        if (Hammer.Active() && MoneyUI.instance.targetCount >= GetRepairPrice())
        {
            StartCoroutine(Hold());
        }
    }
    IEnumerator Hold()
    {
        t = 0;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            // At level 0 the hold fills in one second; level 2 triples the rate, to about a third
            // of a second.
            t += Time.deltaTime * 1f * (UpgradeManager.instance.GetUpgradeLevel("Working Speed") + 1);
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1 && MoneyUI.instance.targetCount >= GetRepairPrice())
        {
            // Durability hasn't changed since the check, so GetRepairPrice returns the same amount
            // here.
            MoneyUI.instance.targetCount -= GetRepairPrice();
            VFXManager.instance.OnPoof(transform.position + Vector3.up);
            durability = maxDurability;
            if (PlayerEquipment.instance.GetCurrent())
            {
                PlayerEquipment.instance.GetCurrent().OnUse(1f);
            }
        }
    }
    public void Show()
    {
        if (Hammer.Active())
        {
            UIManager.instance.fourthInteractionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Repair"), InteractKey().ToString()) + "\n" + GetRepairPrice().ToString("N2") + "$";
        }
        else
        {
            UIManager.instance.fourthInteractionText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Durability"), durability.ToString("F1"));
        }
        if (IsInvoking("Hide")) { CancelInvoke("Hide"); }
        Invoke("Hide", 0.1f);
    }
    void Hide()
    {
        UIManager.instance.fourthInteractionText.text = "";
    }
}
