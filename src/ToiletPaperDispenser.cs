/*
 * Models a refillable toilet paper dispenser. Enabled dispensers register in a static list, which
 * GetNearest searches for the closest one with paper left. Each use removes a random amount, and
 * the roll model shows only while some paper remains. The player refills it to max by carrying a
 * roll or a box of rolls. A worker is sent when fewer than 5 remain and refills it from a carried
 * box.
 */
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class ToiletPaperDispenser : MonoBehaviour, IInteractable, NPCIInteractable
{
    public static List<ToiletPaperDispenser> toiletPaperDispensers = new List<ToiletPaperDispenser>();

    public static ToiletPaperDispenser GetNearest(Vector3 p, float tolerance)
    {
        float distance = tolerance;
        ToiletPaperDispenser nearest = null;

        for (int i = 0; i < toiletPaperDispensers.Count; i++)
        {
            ToiletPaperDispenser dispenser = toiletPaperDispensers[i];
            // Empty dispensers are skipped; the result is the closest stocked one strictly inside
            // tolerance, or null.
            if (dispenser.remaining > 0)
            {
                float d = Vector3.Distance(p, dispenser.transform.position);
                if (d < distance)
                {
                    nearest = dispenser;
                    distance = d;
                }
            }
        }

        return nearest;
    }

    private void OnEnable()
    {
        toiletPaperDispensers.Add(this);
    }

    private void OnDisable()
    {
        toiletPaperDispensers.Remove(this);
    }


    public GameObject hasVisualObject;
    public int remaining;

    public int max = 100;

    void Start()
    {
        CheckVisual();
    }

    public void OnUsed()
    {
        // Integer Range excludes its upper bound, so a use takes 1 to 4, or 3 to 6 during the
        // AngryCustomers event; for example, 2 left minus 5 becomes 0 after the clamp below.
        if (remaining > 0) remaining -= EventManager.instance.IsEventActive(EventManager.EventType.AngryCustomers) ? Random.Range(3, 7) : Random.Range(1, 5);
        if (remaining < 0) remaining = 0;

        CheckVisual();
    }

    void CheckVisual()
    {
        hasVisualObject.SetActive(remaining > 0);
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    bool HaveBox()
    {
        // True when the carried object is a Box whose ordered item is a toilet paper Pickable.
        return Pickable.current.GetComponent<Box>() && Pickable.current.GetComponent<Box>().order.spawnObject && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>() && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>().pickableType == PickableType.ToiletPaper;
    }

    public void Interact()
    {
        // Needs a carried object and a dispenser that is not full. A refill sets remaining to max
        // whatever was left, so 40 becomes 100.
        if (remaining < max && Pickable.current)
        {
            if (Pickable.current.pickableType == PickableType.ToiletPaper || HaveBox())
            {
                remaining = max;
                CheckVisual();
                if (Pickable.current.pickableType == PickableType.ToiletPaper)
                {
                    // A single roll is used up entirely.
                    Destroy(Pickable.current.gameObject);
                }
                else
                {
                    // A box at its last unit is destroyed; otherwise one unit is taken and the box
                    // stays.
                    if (Pickable.current.GetComponent<Box>().amount > 1) Pickable.current.GetComponent<Box>().amount--;
                    else Destroy(Pickable.current.GetComponent<Box>().gameObject);

                }

                SoundManager.instance.PlaySound(SoundManager.SoundType.AddItem, 1f);
            }
        }
    }

    public void Show()
    {
        if (remaining > 0)
        {
            // While stocked, the prompt is just the count, such as "37/100", even when the player
            // carries a refill.
            UIManager.instance.interactText.text = remaining.ToString() + "/" + max.ToString();
        }
        else
        {
            if (Pickable.current && (Pickable.current.pickableType == PickableType.ToiletPaper || HaveBox()))
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Add"), InteractKey().ToString());
            }
            else
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need"), LocalizationSettings.StringDatabase.GetLocalizedString("Items", "Toilet Paper"));
            }
        }

        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    private Worker _assignedWorker;
    public Worker AssignedWorker { get => _assignedWorker; set => _assignedWorker = value; }

    public bool NPCCanInteract()
    {
        // A worker is sent only when fewer than 5 remain.
        return remaining < 5;
    }

    /// <summary>
    /// Refills to max from a carried Box, taking one unit from it; a null or non-box object changes
    /// nothing.
    /// </summary>
    public void AddCarryingObject(Rigidbody carryingObject)
    {
        if (carryingObject != null)
        {
            Box box = carryingObject.GetComponent<Box>();
            if (box != null)
            {
                // Staff use destroys the box at amount 1 or less, as the player path does.
                if (box.amount <= 1)
                {
                    Destroy(box.gameObject);
                }
                else box.amount--;

                remaining = max;
                CheckVisual();
            }
        }
    }

    public void NPCInteract()
    {
        // Only releases the worker assignment; for a worker the refill happens in
        // AddCarryingObject.
        AssignedWorker = null;
    }
}
