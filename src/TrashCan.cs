/*
 * A trash can that registers itself in a static list and accepts pickables through its trigger or
 * through a direct interaction. Items that enter the trigger after travelling more than 5 units
 * from where they were thrown get a poof effect and are compared against a record distance shared
 * by all cans. A record brings a notification, a sound and, from 40 units, an achievement. Each
 * rigidbody earns 2 reputation points once per can. When the player holds no item, holding the key
 * for about a second calls a trash car from the nearest station, with a 60-second cooldown; that
 * car later calls Clear, which deactivates nearby pickables. While the call-trash-vehicle tutorial
 * runs, the can's outline is shown.
 */
using Group3d.Notifications;
using SUPERCharacter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using EPOOutline;

public class TrashCan : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Every can adds itself in Start and removes itself in OnDestroy; HasNearest scans this list.
    /// </summary>
    public static List<TrashCan> trashCans = new List<TrashCan>();

    float lastInteractTime;
    public Outlinable bodyOutline;

    /// <summary>
    /// Returns true as soon as any live can lies strictly within 5 units of the point; destroyed
    /// entries fail the Unity null check and are skipped.
    /// </summary>
    public static bool HasNearest(Vector3 point)
    {
        for (int i = 0; i < trashCans.Count; i++)
        {
            if (trashCans[i] && Vector3.Distance(trashCans[i].transform.position, point) < 5)
            {
                return true;
            }
        }
        return false;
    }

    void Start()
    {
        trashCans.Add(this);

        // Replaces the Inspector value with the outline on this object, which may be null; the
        // tutorial handlers check for that.
        bodyOutline = GetComponent<Outlinable>();

        TutorialManager.instance.GetTutorial(TutorialType.CallTrashVehicle).OnStartAction += OnTutorialStart;
        TutorialManager.instance.GetTutorial(TutorialType.CallTrashVehicle).OnCompleteAction += OnTutorialComplete;

        // Handles a tutorial that is already active when this can starts by turning the outline on
        // immediately.
        if (TutorialManager.instance.IsActive(TutorialType.CallTrashVehicle))
        {
            OnTutorialStart();
        }
    }

    void OnTutorialStart()
    {
        if (bodyOutline)
        {
            bodyOutline.enabled = true;
        }
    }

    void OnTutorialComplete()
    {
        if (bodyOutline)
        {
            bodyOutline.enabled = false;
        }
    }

    private void OnDestroy()
    {
        trashCans.Remove(this);

        // Skips unsubscribing when the manager no longer exists, for example when it was destroyed
        // first.
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.CallTrashVehicle).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.CallTrashVehicle).OnCompleteAction -= OnTutorialComplete;
        }
    }

    /// <summary>
    /// Static, so one record, starting at 0, is shared by all cans.
    /// </summary>
    private static float record;

    /// <summary>
    /// Rigidbodies this can has already counted; each earns reputation only once here.
    /// </summary>
    List<Rigidbody> trashes = new List<Rigidbody>();

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<Pickable>())
        {
            // Drops entries whose objects were destroyed, so the Contains checks only see live
            // bodies.
            trashes.RemoveAll(x => x == null);

            // An item still held by the player is released first so it no longer follows the hand.
            if (Pickable.current == other.GetComponentInParent<Pickable>())
            {
                Pickable.current.OnThrow(0, false);
            }

            float distance = Vector3.Distance(other.GetComponentInParent<Pickable>().throwStartPos, other.GetComponentInParent<Pickable>().rb.position);
            // Example: an item thrown from 12.3 units away that this can has not counted gets the
            // poof; if 12.3 beats the record, it becomes the record and the message shows "12.3".
            if (distance > 5 && !trashes.Contains(other.attachedRigidbody))
            {
                if (VFXManager.instance)
                {
                    VFXManager.instance.OnPoof(other.transform.position);
                }

                if (distance > record)
                {
                    record = distance;
                    Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "New Records"), distance.ToString("F1")), NotificationType.Info, null);

                    SoundManager.instance.PlaySound(SoundManager.SoundType.NewRecord);
                    if (distance >= 40)
                    {
                        AchievementManager.instance.SetAchievement("Highscore");
                    }
                }
                else
                {
                    SoundManager.instance.PlaySound(SoundManager.SoundType.EnteredTrashCan);
                }
            }
            else if (!trashes.Contains(other.attachedRigidbody))
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.EnteredTrashCan);
            }
            else
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.EnteredTrashCan);
            }

            // The first entry of a rigidbody adds 2 reputation points; later entries of the same
            // body add none.
            if (!trashes.Contains(other.attachedRigidbody))
            {
                trashes.Add(other.attachedRigidbody);
                ReputationManager.instance.OnGainExp(2, "Clear Point");
            }

            // Pulls the item toward the can's centre at speed 5.
            other.attachedRigidbody.velocity = (transform.position - other.transform.position).normalized * 5;
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Holding a Trash-type pickable always makes the can usable.
        bool canInteractWithPickable = Pickable.current && Pickable.current.pickableType == PickableType.Trash;
        // Calling the car needs the tutorial to be fully completed or the call step to be active.
        bool canInteractWithTutorial = (TutorialManager.instance.IsCompleted() || TutorialManager.instance.IsActive(TutorialType.CallTrashVehicle));
        // The call path also needs empty hands and 60 seconds since the last call; since
        // lastInteractTime starts at 0, the first call is only possible once Time.time passes 60.
        return enabled && (canInteractWithPickable || (canInteractWithTutorial && ((Time.time > lastInteractTime + 60 && !Pickable.current)
            || canInteractWithPickable)));
    }

    public void Interact()
    {
        // Drops a held trash item in directly: it is released, moved one unit above the can and
        // counted once.
        if (Pickable.current && Pickable.current.pickableType == PickableType.Trash)
        {
            var rb = Pickable.current.rb;
            Pickable.current.OnThrow(0, false);
            rb.MovePosition(transform.position + Vector3.up);

            SoundManager.instance.PlaySound(SoundManager.SoundType.EnteredTrashCan);
            if (!trashes.Contains(rb))
            {
                trashes.Add(rb);
                ReputationManager.instance.OnGainExp(2, "Clear Point");
            }
        }
        else if (Time.time > lastInteractTime + 60)
        {
            StartCoroutine(Hold());
        }
    }

    /// <summary>
    /// Iterates over a snapshot, so changes to Pickable.pickables during the loop do not affect it.
    /// Reputation equals the number of items deactivated; seven pickables within 6 units give 7
    /// points. The notification is sent even when nothing was cleared.
    /// </summary>
    public void Clear()
    {
        Pickable[] pickablesCopy = Pickable.pickables.ToArray();
        int total = 0;
        for (int i = 0; i < pickablesCopy.Length; i++)
        {
            if (pickablesCopy[i] && Vector3.Distance(pickablesCopy[i].rb.position, transform.position) <= 6)
            {
                pickablesCopy[i].gameObject.SetActive(false);
                total++;
            }

        }

        ReputationManager.instance.OnGainExp(total, "Clear Point");


        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Trash Can Cleared"), NotificationType.Info, null);


    }

    public void Show()
    {
        if (Pickable.current && Pickable.current.pickableType == PickableType.Trash)
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Clear"), InteractKey().ToString());
        }
        else
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Call Trash Car"), InteractKey().ToString());
        }
        // Each call restarts the 0.1 s Hide timer, so the text stays while Show keeps being called
        // and clears 0.1 s after the last call.
        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    /// <summary>
    /// Hold progress from 0 to 1, shown on the interaction slider.
    /// </summary>
    float t;
    IEnumerator Hold()
    {
        t = 0f;
        // Fills at 1 per second, so the key must be held for about one second; releasing early
        // ends the loop with t below 1, and nothing is called.
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        // The slider is reset whether or not the hold finished.
        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1)
        {
            Hide();
            // Starts the 60-second cooldown checked by Usable and Interact.
            lastInteractTime = Time.time;
            // Uses the nearest station within 200 units and passes this can, so the car knows
            // which can to clear.
            StationManager.GetNearest(transform.position, 200f).SpawnTrashCar(this);
            TutorialManager.instance.Complete(TutorialType.CallTrashVehicle);

            SoundManager.instance.PlaySound(SoundManager.SoundType.CallTrashCar);
        }
    }
}
