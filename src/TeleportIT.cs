/*
 * Lets the player send an object either to the nearest station's order spawn point or to the house
 * item position, chosen by teleportToStation. Usable allows this only when the object is more than
 * 60 units from that destination. Interact starts a hold that completes after one second with the
 * key held. Show and Hide manage a prompt that disappears 0.1 seconds after Show stops being
 * called.
 */
using System.Collections;
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class TeleportIT : MonoBehaviour, IInteractable
{
    public bool teleportToStation = true;

    private float t;

    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        // The nearest station is measured from the object's current position, and the same choice
        // is recomputed when the hold completes.
        var targetPosition = teleportToStation ? StationManager.GetNearest(transform.position, Mathf.Infinity).orderSpawnPointReference.position : GameManager.instance.houseItemPositionReference.position;
        
        // For example, an object 45 units from the destination cannot be sent, while one 61 units
        // away can.
        return enabled && Vector3.Distance(transform.position, targetPosition) > 60;
    }

    public void Interact()
    {
        StartCoroutine(Hold());
    }

    private IEnumerator Hold()
    {
        t = 0;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            // t rises by 1 per second, so a full hold takes one second. Releasing early leaves the
            // object where it is.
            t += Time.deltaTime * 1;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;

        if (t >= 1)
        {
            var targetPosition = teleportToStation
                ? StationManager.GetNearest(transform.position, Mathf.Infinity).orderSpawnPointReference.position
                : GameManager.instance.houseItemPositionReference.position;
            
            // Both the rigidbody and the transform are moved, so the physics body and the
            // transform agree at the destination.
            if (GetComponent<Rigidbody>())
            {
                GetComponent<Rigidbody>().position = targetPosition;
            }
            transform.position = targetPosition;
        }
    }

    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Send"), 
            InteractKey().ToString(), teleportToStation ? LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Station") : LocalizationSettings.StringDatabase.GetLocalizedString("UI", "House"));
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }

        Invoke("Hide", 0.1f);
    }
    
    private void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }
}
