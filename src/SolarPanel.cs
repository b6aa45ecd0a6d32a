/*
 * While it is not night and the shared electric usage is above zero, each enabled panel lowers
 * that usage by 0.3 per second times its upgrade level plus one, so the panels stack. Interacting
 * does nothing; Show reports whether the panel is producing and shows the current usage to one
 * decimal.
 */
using System.Collections.Generic;
using UnityEngine;
using SUPERCharacter;
using UnityEngine.Localization.Settings;

public class SolarPanel : MonoBehaviour, IInteractable
{
    public static List<SolarPanel> solarPanels = new List<SolarPanel>();
    private UpgradeablePump upgradeablePump;
    private void Start()
    {
        // FixedUpdate reads this cached component, so the panel needs an UpgradeablePump on the
        // same object.
        upgradeablePump = GetComponent<UpgradeablePump>();
    }
    private void OnEnable()
    {
        solarPanels.Add(this);
    }
    private void OnDisable()
    {
        solarPanels.Remove(this);
    }

    private void FixedUpdate()
    {
        if(!EnviroSkyMgr.instance.IsNight() && BillsManager.instance.electricUsage > 0)
        {
            // E.g. at upgrade 1 a panel removes 0.6 per second; the check comes before the
            // subtraction, so the last step can leave usage slightly below zero.
            BillsManager.instance.electricUsage -= Time.fixedDeltaTime * 0.3f * (upgradeablePump.currentUpgrade + 1);
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return this.enabled && !Hammer.Active();
    }

    public void Interact()
    {

    }

    public void Show()
    {
        if(!EnviroSkyMgr.instance.IsNight())
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Generates Electricity");
        else
            UIManager.instance.interactText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Does Not Produce Electricity");

        UIManager.instance.secondInteractText.text = BillsManager.instance.electricUsage.ToString("F1");

        // Restarts the 0.1 s hide timer, which clears both interact texts.
        if (this.IsInvoking("Hide"))
            this.CancelInvoke("Hide");

        this.Invoke("Hide", 0.1f);
    }
    private void Hide()
    {
        UIManager.instance.interactText.text = "";
        UIManager.instance.secondInteractText.text = "";
    }
}
