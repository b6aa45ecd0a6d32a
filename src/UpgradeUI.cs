/*
 * Builds a list of purchasable upgrades of one UpgradeType each time the object is enabled. It
 * makes one instantiated uiObject row per matching entry in UpgradeManager's list. Each row's
 * click listener charges the current price from MoneyUI, raises the level, reports to
 * UpgradeManager and rebuilds the whole list. All notifications share one timer, so rapid clicks
 * still update state but send fewer messages.
 */
using System;
using Group3d.Notifications;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UpgradeUI : MonoBehaviour
{
    private void OnEnable()
    {
        Refresh();
    }
    
    void Refresh()
    {
        Extents.Clear(content);

        foreach (var upgrade in UpgradeManager.instance.upgrades)
        {
            if (upgrade.upgradeType == upgradeType)
            {
                // isMax is captured per row when the row is built. Maxed rows get a dark image,
                // gray text and a disabled first child Button.
                var isMax = upgrade.level >= upgrade.maxLevel;
                
                var uiObject = Instantiate(this.uiObject, content);
                uiObject.GetComponent<UIContent>().nameText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", upgrade.name);
                uiObject.GetComponent<UIContent>().secondNameText.text = string.Format("{0}/{1}", upgrade.level, upgrade.maxLevel);
                // The price grows with the next level. At price 500 and level 2 the cost is 500 *
                // 3 = 1500, and the counter reads 2/5.
                uiObject.GetComponent<UIContent>().descriptionText.text = isMax ? LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Max Level") : string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Upgrade"), (upgrade.price * (upgrade.level + 1)).ToString());

                if (isMax)
                {
                    uiObject.GetComponent<UIContent>().image.color = new Color(0.16f, 0.16f, 0.16f, 1);
                    uiObject.GetComponent<UIContent>().descriptionText.color = Color.gray;

                    uiObject.GetComponentInChildren<Button>().interactable = false;
                }
                
                uiObject.GetComponent<UIContent>().onClickEvent.AddListener(() =>
                {
                    // Money is checked before isMax, so a maxed row clicked without enough money
                    // shows the money warning.
                    if (MoneyUI.instance.targetCount >= upgrade.price * (upgrade.level + 1))
                    {
                        if (!isMax)
                        {
                            MoneyUI.instance.targetCount -= upgrade.price * (upgrade.level + 1);
                        
                            // Upgrade is a class, so this raises the level on the same object held
                            // in UpgradeManager's list.
                            upgrade.level++;

                            // One timer throttles all messages. If an upgrade at 10 s sends a
                            // notice, another upgrade at 12 s is still applied but sends none.
                            if (Time.time > lastNotifyTime + 3)
                            {
                                lastNotifyTime = Time.time;
                                Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Upgraded"),
                                    LocalizationSettings.StringDatabase.GetLocalizedString("UI", upgrade.name)));
                            }

                            UpgradeManager.instance.OnUpgraded(upgrade);
                        
                            // Rebuilding gives every row fresh labels, plus a freshly captured
                            // isMax and price for the new level.
                            Refresh();
                            return;
                        }
                        else
                        {
                            if (Time.time > lastNotifyTime + 2)
                            {
                                lastNotifyTime = Time.time;
                                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Already Max"), NotificationType.Warning);
                            }
                            return;
                        }
                    }
                    else
                    {
                        if (Time.time > lastNotifyTime + 3)
                        {
                            lastNotifyTime = Time.time;
                            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Not Enough Money"), NotificationType.Warning);
                        }
                    } 
                });
            }
        }
    }

    /// <summary>
    /// Shared by every row's listener. It needs a 3 second gap for upgrade and money messages, and
    /// 2 seconds for the max warning.
    /// </summary>
    private float lastNotifyTime;

    public Transform content;

    public GameObject uiObject;
    
    public UpgradeType upgradeType;
}

[Serializable]
public class Upgrade
{
    /// <summary>
    /// Used as the key in the UI localization table, for both the row name and the upgraded notice.
    /// </summary>
    public string name = "Default";
    
    public int level;

    public int maxLevel = 5;
    
    /// <summary>
    /// Base price, multiplied by the level being bought.
    /// </summary>
    public int price = 500;

    public UpgradeType upgradeType;
}
