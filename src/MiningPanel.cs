/*
 * Shows one row per coin in CoinManager.instance.coins, lets the player buy coins with money and
 * sell them back, and offers a dropdown that picks the coin to mine. Start sets the static
 * instance and fills the dropdown with a localized "None" entry followed by each coin name.
 * Refresh runs on every enable and after each buy or sell, creating a new row under content for
 * each coin. Buying checks and subtracts MoneyUI.instance.targetCount directly. Selling goes
 * through MoneyUI.instance.AddMoney.
 */
using Group3d.Notifications;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class MiningPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this panel's Start has run.
    /// </summary>
    public static MiningPanel instance;

    public GameObject uiObject;
    public Transform content;
    public TMP_Dropdown miningDropdown;

    void Start()
    {
        instance = this;

        var options = new List<string>();
        options.Add(LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "None"));
        foreach (var coin in CoinManager.instance.coins)
        {
            options.Add(coin.name);
        }

        miningDropdown.ClearOptions();
        miningDropdown.AddOptions(options);

        // Stores the raw dropdown index, so 0 is the "None" entry and index 1 stands for coins[0].
        miningDropdown.onValueChanged.AddListener(x => {
            CoinManager.instance.selectedCoinToMine = x;
        });

        // Shows the stored choice without firing the listener registered just above.
        miningDropdown.SetValueWithoutNotify(CoinManager.instance.selectedCoinToMine);
    }

    void OnEnable()
    {
        Refresh();
    }

    public void Refresh()
    {
        Extents.Clear(content);

        foreach (var coin in CoinManager.instance.coins)
        {
            var ui = Instantiate(uiObject, content).GetComponent<UIContent>();
            ui.nameText.text = coin.name;
            ui.descriptionText.text = coin.value.ToString("N1");
            ui.secondDescriptionText.text = "x" + coin.haveAmount;

            // A price that fell below oldValue shows red; an unchanged or higher price shows
            // green.
            if (coin.value < coin.oldValue)
            {
                ui.descriptionText.color = Color.red;    
            }
            else
            {
                ui.descriptionText.color = Color.green;
            }

            ui.onClickEvent.AddListener(() => {
                var amount = 1;
                // Left Shift buys 10 at once: at value 2.5 that costs 25, and nothing is bought
                // unless the full 25 is available.
                if (Input.GetKey(KeyCode.LeftShift)) amount = 10;
                if (MoneyUI.instance.targetCount >= coin.value * amount)
                {
                    MoneyUI.instance.targetCount -= coin.value * amount;

                    coin.haveAmount += amount;
                    ui.secondDescriptionText.text = "x" + coin.haveAmount;

                    Refresh();
                }
                else
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"), NotificationType.Info);
                }
            });
    
            ui.onSecondClickEvent.AddListener(() => {
                var amount = 1;
                // Shift sells up to 10 but never more than owned: owning 4 sells all 4. Owning
                // none gives amount 0, which passes the check and adds no money.
                if (Input.GetKey(KeyCode.LeftShift)) amount = Mathf.Min(coin.haveAmount, 10);
 
                if (coin.haveAmount >= amount)
                {
                    MoneyUI.instance.AddMoney(coin.value * amount);

                    coin.haveAmount-=amount;
                    ui.secondDescriptionText.text = "x" + coin.haveAmount;

                    Refresh();
                }
                else
                {
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough"), NotificationType.Info);
                }
            });
        }
    }
}
