/*
 * Lets the player hold F for about one second to move the cash held by the nearest station into
 * the player's money. Start finds the station once, with no range limit. Usable needs cash in the
 * register and a hidden cursor. Show must be called every frame, because its text clears 0.1
 * seconds after the last call.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using SUPERCharacter;
using System.Collections;
public class CollectMoney : MonoBehaviour, IInteractable
{
    private StationManager stationManager;
    float t;
    private void Start()
    {
        stationManager = StationManager.GetNearest(transform.position, Mathf.Infinity);
    }
    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }
    public bool Usable()
    {
        return stationManager != null && stationManager.moneyInCash > 0 && (!Cursor.visible);
    }
    public void Interact()
    {
        if (stationManager.moneyInCash > 0)
        {
            StartCoroutine(Hold());
        }
    }
    IEnumerator Hold()
    {
        t = 0;
        // t rises by deltaTime, so a full hold takes one second; releasing earlier ends the loop
        // with t below 1, and nothing is collected.
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1)
        {
            // The whole amount is paid and the register zeroed together, only after a completed
            // hold.
            MoneyUI.instance.AddMoney(stationManager.moneyInCash);
            stationManager.moneyInCash = 0;
            
        }
    }
    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Collect"), InteractKey().ToString(), stationManager.moneyInCash.ToString("N1"));
        if (IsInvoking("Hide")) { CancelInvoke("Hide"); }
        Invoke("Hide", 0.1f);
    }
    void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }
}
