/*
 * Toggles a door between a closed local yaw of 0 and an open yaw of openAngle, negated when
 * reversed. The player reaches it through Interact and characters through NPCInteract. The player
 * path is refused until the OpenEmails tutorial is complete, with a notice at most once every 5
 * seconds. Either path flips doorOpen, stops any swing in progress, plays the matching sound and
 * starts a new swing coroutine, which turns the collider off while it runs. Show writes a use
 * prompt that clears itself 0.1 seconds after the most recent Show call.
 */
using UnityEngine;
using SUPERCharacter;
using UnityEngine.Localization.Settings;

using System.Collections;

using TMPro;

public class Door : MonoBehaviour, IInteractable, NPCIInteractable
{
    private Worker _assignedWorker;

    public Worker AssignedWorker { get => _assignedWorker; set => _assignedWorker = value; }

    public bool reverse;

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Turning this component off makes the door unusable for the player but not for
        // characters.
        return enabled;
    }

    public float openAngle = -105;

    public bool doorOpen;

    public void Interact()
    {
        if(!TutorialManager.instance.IsCompleted(TutorialType.OpenEmails))
        {
            // The last-notice time is a static on TutorialManager. A refused press 3 seconds after
            // the previous notice is therefore silent.
            if(Time.time > TutorialManager.lastTutorialNotificationTime + 5)
            {
                Group3d.Notifications.Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need to complete tutorial first"));
                TutorialManager.lastTutorialNotificationTime = Time.time;
            }
            return;
        }
        doorOpen = !doorOpen;
        // Without this, an opening and a closing coroutine could both drive the rotation in the
        // same frame.
        StopAllCoroutines();
        if(doorOpen)
        {
            SoundManager.instance.PlaySound(SoundManager.SoundType.DoorOpen, 1);
            StartCoroutine(OpenDoor());
        }
        else {
            SoundManager.instance.PlaySound(SoundManager.SoundType.DoorClose, 1);
            StartCoroutine(CloseDoor());
        }
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());
        // Restarting the timer on each call keeps the prompt up while calls continue and clears it
        // 0.1 seconds after they stop.
        if(IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    IEnumerator CloseDoor()
    {
        var alpha = 0f;
        // The collider stays off for the whole swing and is turned back on only when the loop
        // finishes.
        if (GetComponent<Collider>()) { GetComponent<Collider>().enabled = false; }
        while (alpha < 1)
        {
            // Lerping from the current rotation with a rising alpha closes a larger share of the
            // remaining gap each frame. At 0.5 per second, alpha passes 1 after about 2 seconds
            // and the loop ends.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(0, 0, 0), alpha);
            alpha += Time.deltaTime * 0.5f;
            yield return new WaitForEndOfFrame();
        }
        if (GetComponent<Collider>()) { GetComponent<Collider>().enabled = true; }
    }

    IEnumerator OpenDoor()
    {
        var alpha = 0f;
        // The target is measured from the closed yaw of 0 that CloseDoor returns to, so a swing
        // begun partway still ends at the open angle. Reverse flips the direction, e.g. -105
        // becomes +105.
        var newY = reverse ? -openAngle : openAngle;
        if (GetComponent<Collider>()) { GetComponent<Collider>().enabled = false; }
        while (alpha < 1)
        {
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(0, newY, 0), alpha);
            alpha += Time.deltaTime * 0.5f;
            yield return new WaitForEndOfFrame();
        }
        if (GetComponent<Collider>()) { GetComponent<Collider>().enabled = true; }
    }

    public bool NPCCanInteract()
    {
        // Characters may always use the door, whatever the tutorial state or whether the component
        // is enabled.
        return true;
    }

    public void NPCInteract()
    {
        doorOpen = !doorOpen;
        // Stops an unfinished swing, the player's or a character's, as Interact does.
        StopAllCoroutines();
        if(doorOpen)
        {
            // Unlike the player path, the sound is placed one unit above the door.
            SoundManager.instance.PlaySound(SoundManager.SoundType.DoorOpen, transform.position + Vector3.up, 1f);
            // Runs on this door, so either StopAllCoroutines cancels it. The tutorial check does
            // not apply to characters.
            StartCoroutine(OpenDoor());
        }
        else {
            SoundManager.instance.PlaySound(SoundManager.SoundType.DoorClose, transform.position + Vector3.up, 1f);
            StartCoroutine(CloseDoor());
        }
    }
}
