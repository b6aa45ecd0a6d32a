/*
 * Interactable that opens the bus station UI panel. It does so only once the CompleteSellVehicle
 * tutorial step is completed and at least 10 seconds after the panel's last recorded interaction.
 */
using UnityEngine;
using TMPro;
using SUPERCharacter;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;

public class BusStation : MonoBehaviour, IInteractable
{
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    public void Interact()
    {
        if (!TutorialManager.instance.IsCompleted(TutorialType.CompleteSellVehicle))
        {
            // The tutorial notice is throttled to once every 5 seconds through a timestamp shared
            // on TutorialManager.
            if(Time.time > TutorialManager.lastTutorialNotificationTime + 5f)
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"), NotificationType.Info);
                TutorialManager.lastTutorialNotificationTime = Time.time;
            }
            return;
        }
        if(Time.time < BusStationUIPanel.lastInteractTime + 10f)
        {
            return;
        }
        UIManager.instance.busStationPanelObject.SetActive(true);
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());
        // Each call restarts the 0.1 s Hide timer, so the prompt stays while Show keeps being
        // called and clears about 0.1 s after the last call.
        if (IsInvoking("Hide"))
            CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }
    private void Hide() => UIManager.instance.interactText.text = "";
}
