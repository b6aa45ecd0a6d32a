/*
 * Lets the player buy a fixed item from a trader NPC by pressing E, up to maxSalePerDay purchases
 * per in-game day. The sale counter resets when EnviroSkyMgr raises OnDayPassed, and traders
 * flagged illegal can be used only while the illegal activities setting is on.
 */
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using SlimUI.ModernMenu;

public class Trader : MonoBehaviour, SUPERCharacter.IInteractable
{
    public GameObject objectToSale;
    public int price;
    int saleCount;
    public int maxSalePerDay = 3;
    public Transform spawnPointReference;
    Animator animator;
    public bool isIllegal;

    private void Start()
    {
        EnviroSkyMgr.instance.OnDayPassed += Instance_OnDayPassed;
        animator = GetComponent<Animator>();
    }

    private void Instance_OnDayPassed()
    {
        saleCount = 0;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled && (!isIllegal || UISettingsManager.illegalActivities);
    }

    public void Interact()
    {
        if(saleCount >= maxSalePerDay)
        {
            return;
        }

        // Money comes out of MoneyUI.targetCount, and the item spawns at spawnPointReference's
        // position and rotation.
        if(MoneyUI.instance.targetCount >= price)
        {
            MoneyUI.instance.targetCount -= price;
            saleCount += 1;

            animator.SetTrigger("Sell");
            Instantiate(objectToSale, spawnPointReference.position, spawnPointReference.rotation);
        }
        else
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"));
        }
    }

    public void Show()
    {
        if(saleCount >= maxSalePerDay)
        {
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "I can't sell any more today");
        }
        else
        {
            // Price uses N1, so 250 shows as 250.0 in an English culture.
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Purchase"), InteractKey().ToString(), LocalizationSettings.StringDatabase.GetLocalizedString("Items", objectToSale.name), price.ToString("N1"));
        }

        // Each Show restarts a 0.1 second Hide timer, so the prompt stays while Show keeps being
        // called and clears shortly after it stops.
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }

        Invoke("Hide", 0.1F);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
