/*
 * Lists each PriceManager price with a slider bounded by its minimum and maximum multiplier.
 * Moving a slider writes straight into price.multiplier, and the rows are rebuilt on every enable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class PricePanel : MonoBehaviour
{
    public GameObject uiObject;
    public Transform content;

    void OnEnable()
    {
        Refresh();
    }

    void Refresh()
    {
        Extents.Clear(content);

        foreach (var price in PriceManager.instance.prices)
        {

            var ui = Instantiate(uiObject, content).GetComponent<UIContent>();
            ui.nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", price.type.ToString());
            // A multiplier of 1.25 shows as "x1.25"; any value is shown with two decimals.
            ui.descriptionText.text = "x"+price.multiplier.ToString("F2");

            ui.slider.minValue = price.minMultiplier;
            ui.slider.maxValue = price.maxMultiplier;
            ui.slider.value = price.multiplier;

            ui.slider.onValueChanged.AddListener((float x) => {
                price.multiplier = x;
                ui.descriptionText.text = "x" + price.multiplier.ToString("F2");
            });
        }
    }
}
