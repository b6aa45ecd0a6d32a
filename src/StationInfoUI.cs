/*
 * Shows small badges for the nearest station: low fuel, and how many customers wait at the cash
 * register, pumps and wash. Every thirtieth frame all badges are hidden and only those with
 * something to report are shown again, so a badge disappears once its count drops to zero. Nothing
 * is shown while UIManager has no nearest station.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class StationInfoUI : MonoBehaviour
{
    public GameObject pumpInfoObject;
    public GameObject marketInfoObject;
    public GameObject washInfoObject;
    public GameObject fuelInfoObject;

    public TextMeshProUGUI pumpInfoText;
    public TextMeshProUGUI marketInfoText;
    public TextMeshProUGUI washInfoText;
    public TextMeshProUGUI fuelInfoText;

    private void Start()
    {
        DisableAll();
    }

    private void Update()
    {
        // At 60 frames per second this refresh runs twice a second.
        if(Time.frameCount % 30 == 0)
        {
            DisableAll();

            if (UIManager.instance.nearestStation)
            {
                // Fuel of 25 or less shows the localized low warning.
                if(UIManager.instance.nearestStation.fuel <= 25f)
                {
                    fuelInfoText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "LOW");
                    fuelInfoObject.SetActive(true);
                }

                var marketCustomerCount = UIManager.instance.nearestStation.GetCustomerCountAtCashRegister();

                // A count of 3 shows as "x3"; a count of zero leaves the badge hidden.
                if (marketCustomerCount > 0)
                {
                    marketInfoText.text = "x" + marketCustomerCount;
                    marketInfoObject.SetActive(true);
                }

                var pumpCustomerCount = UIManager.instance.nearestStation.GetVehicleCountAtPump();

                if (pumpCustomerCount > 0)
                {
                    pumpInfoText.text = "x" + pumpCustomerCount;
                    pumpInfoObject.SetActive(true);
                }

                var washCustomerCount = UIManager.instance.nearestStation.GetVehicleCountAtWash();

                if (washCustomerCount > 0)
                {
                    washInfoText.text = "x" + washCustomerCount;
                    washInfoObject.SetActive(true);
                }
            }
          
        }
    }

    private void DisableAll()
    {
        pumpInfoObject.SetActive(false);
        marketInfoObject.SetActive(false);
        washInfoObject.SetActive(false);
        fuelInfoObject.SetActive(false);
    }
}
