/*
 * Sends every box within the sibling Cart's carryRange to the warehouse point, and lets the player
 * undo that for 15 seconds. A one-second hold of F sends when backupList is empty, remembering the
 * boxes and starting backupRestoreDelay. A hold while the list has entries brings them back above
 * the cart and clears it. Update counts the delay down and clears the list at zero, which ends the
 * restore option. Show chooses the restore or send prompt from the same list.
 */
using System.Collections;
using System.Collections.Generic;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.Localization.Settings;

/// <summary>
/// Guarantees the Cart that Usable and Hold fetch for carryRange.
/// </summary>
[RequireComponent(typeof(Cart))]
public class CartSendToWarehouse : MonoBehaviour, SUPERCharacter.IInteractable
{
    /// <summary>
    /// Boxes from the last send; a non-empty list means the next hold restores instead of sending.
    /// </summary>
    private List<Box> backupList = new List<Box>();
    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        if (enabled)
        {
            // Usable when there is something to restore or at least one box is in range, and only
            // after the tutorial is complete.
            return (backupList.Count > 0 || Box.HasNearests(transform.position, GetComponent<Cart>().carryRange))&& TutorialManager.instance.IsCompleted();
        }

        return false;
    }

    public void Interact()
    {
        StartCoroutine(Hold());
    }

    float holdTime = 0;
    /// <summary>
    /// Seconds left to restore; set to 15 on each send and counted down in Update.
    /// </summary>
    float backupRestoreDelay = 0;
    void Update()
    {
        if (backupRestoreDelay > 0)
        {
            backupRestoreDelay -= Time.deltaTime;
            if (backupRestoreDelay <= 0)
            {
                // Fires once per countdown: for example 0.01 minus a 0.016 frame gives -0.006, the
                // list is cleared, and the outer check then stays false.
                ResetBackup();
            }
        }
    }

    void ResetBackup()
    {
        backupList.Clear();
    }
    IEnumerator Hold()
    {
        holdTime = 0;
        while (holdTime<1f && Input.GetKey(InteractKey()))
        {
            holdTime += Time.deltaTime * 1f;
            UIManager.instance.interactionSlider.value = holdTime;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;
        if (holdTime >= 1f)
        {
            if (backupList.Count>0)
            {
                foreach (var box in backupList)
                {
                    if (box)
                    {
                        // Every restored box goes to the same point 2 m above the cart; both the
                        // Rigidbody and the transform positions are written.
                        Vector3 pos = transform.position + Vector3.up*2f;
                        if (box.GetComponent<Rigidbody>())
                        {
                            box.GetComponent<Rigidbody>().position = pos;
                        }
                        box.transform.position = pos;
                    }
                }
                ResetBackup();
            }
            else
            {
                List<Box> boxes = Box.GetNearests(transform.position, GetComponent<Cart>().carryRange);
                // The returned list itself becomes the backup, so a later restore moves exactly
                // these boxes.
                backupList = boxes;
                backupRestoreDelay = 15;
                foreach (Box box in boxes)
                {
                    if (box)
                    {
                        // All sent boxes land on the single warehouse reference position.
                        Vector3 pos = GameManager.instance.warehouseItemPositionReference.position;
                        if (box.GetComponent<Rigidbody>())
                        {
                            box.GetComponent<Rigidbody>().position = pos;
                        }
                        box.transform.position = pos;
                    }
                }
                
                Notifications.Send( string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Boxes Sent"),boxes.Count));
            }
        }
    }

    public void Show()
    {
        if (backupList.Count > 0)
        {
            // The remaining time is shown with one decimal, e.g. 12.345 becomes 12.3.
            UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Hold to Restore"),InteractKey().ToString(),backupRestoreDelay.ToString("F1"));
        }
        else
        {
            UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Hold to Send Boxes To Warehouse"),InteractKey().ToString());
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide",0.1f);
    }

    void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }

}
