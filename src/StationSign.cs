/*
 * Drives a station's sign. At start it binds to the nearest StationManager, and every 60 frames it
 * rewrites each name and price label from that station's values times the current PriceManager
 * multipliers. As an interactable it opens the sign edit panel on E, is blocked while the Hammer
 * is active, and shows a short-lived prompt.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SUPERCharacter;
using UnityEngine.Localization.Settings;

public class StationSign : MonoBehaviour, IInteractable
{
    public TextMeshPro[] nameTexts;
    public TextMeshPro[] priceTexts;
    public TextMeshPro[] electricPriceTexts;

    private StationManager stationManager;
    
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled && !Hammer.Active();
    }

    public void Interact()
    {
        UIManager.instance.stationSignEditPanelObject.SetActive(true);
    }

    public void Show()
    {
        // Repeated Show calls keep cancelling and rescheduling Hide, so the prompt clears about
        // 0.1 s after the calls stop.
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());

        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    void Start()
    {
        // An infinite tolerance binds the sign to whichever station is closest, however far away.
        stationManager = StationManager.GetNearest(transform.position, Mathf.Infinity);

        UpdateTexts();
    }

    private void Update()
    {
        if (Time.frameCount % 60 == 0)
        {
            UpdateTexts();
        }
    }

    private void UpdateTexts()
    {
        foreach (var a in priceTexts)
        {
            // The shown price is the base price times the multiplier with two decimals; for
            // example 3.5 × 1.2 gives "4.20$", with separators following the current culture.
            a.text = (stationManager.fuelPricePerGallon * PriceManager.instance.GetPrice(PriceManager.PriceType.Fuel).multiplier).ToString("N2") + "$";
        }

        foreach (var a in nameTexts)
        {
            a.text = stationManager.stationName;
        }

        foreach (var a in electricPriceTexts)
        {
            a.text = (stationManager.electricPrice * PriceManager.instance.GetPrice(PriceManager.PriceType.Electric).multiplier).ToString("N2") + "$";
        }
    }
}
