/*
 * A hammer-toggled open/closed switch for a station part. Usable refuses when the script is
 * disabled, the hammer isn't held, the tutorial is unfinished, the parent Durability is damaged, a
 * child gas pump is locked, or an UpgradeablePump whose first upgrade is a repair has no upgrade
 * yet. Interact flips isDisabled, updates the label and wears the held tool.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using SUPERCharacter;
using TMPro;

public class Disableable : MonoBehaviour, IInteractable
{
    public bool isDisabled;
    public TextMeshPro disabledText;
    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }
    public bool Usable()
    {
        if (!enabled || !Hammer.Active() || !TutorialManager.instance.IsCompleted())
        {
            return false;
        }
        if (GetComponentInParent<Durability>() && GetComponentInParent<Durability>().IsDamaged())
        {
            return false;

        }
        if (GetComponentInChildren<GasPump>() && !GetComponentInChildren<GasPump>().isUnlocked)
        {
            return false;
        }
        // For example, firstIsRepair true with currentUpgrade 0 blocks use, while currentUpgrade 1
        // lets it pass.
        if (GetComponent<UpgradeablePump>() && GetComponent<UpgradeablePump>().firstIsRepair && GetComponent<UpgradeablePump>().currentUpgrade <= 0)
        {
            return false;
        }
        return true;
    }
    public void Interact()
    {
        // Re-checks the hammer here, so the toggle and the tool wear only happen while it is held.
        if (Hammer.Active())
        {
            isDisabled = !isDisabled;
            if (disabledText)
            {
                if (isDisabled)
                {
                    disabledText.text = LocalizationSettings.StringDatabase.GetLocalizedString("Menu", "Disabled");
                }
                else
                {
                    disabledText.text = "";
                }
            }
            if (PlayerEquipment.instance.GetCurrent())
            {
                PlayerEquipment.instance.GetCurrent().OnUse(1f);
            }
        }
    }
    public void Show()
    {
        // The prompt names the next action: a disabled part offers Open, an enabled one offers
        // Close.
        if (isDisabled)
        {
            UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Open"), InteractKey().ToString());
        }
        else
        {
            UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Close"), InteractKey().ToString());
        }
        if (IsInvoking("Hide")) { CancelInvoke("Hide"); }
        Invoke("Hide", 0.1f);
    }
    void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }
}
