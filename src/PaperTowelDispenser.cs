/*
 * A paper towel dispenser that both the player and worker NPCs refill, and that other code draws
 * from through OnUsed. A static list of enabled dispensers backs GetNearest and the order checks.
 * remaining drops by a random amount on each use and is restored to max by a loose paper towel or
 * a matching box. hasVisualObject shows whether any stock is left.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Localization.Settings;
using SUPERCharacter;

public class PaperTowelDispenser : MonoBehaviour, IInteractable, NPCIInteractable
{
    public static List<PaperTowelDispenser> paperTowelDispensers = new List<PaperTowelDispenser>();

    /// <summary>
    /// Returns the closest dispenser that has stock and lies strictly within tolerance, or null if
    /// none qualifies.
    /// </summary>
    public static PaperTowelDispenser GetNearest(Vector3 p, float tolerance)
    {
        float distance = tolerance;
        PaperTowelDispenser nearest = null;
        for (int i = 0; i < paperTowelDispensers.Count; i++)
        {
            var dispenser = paperTowelDispensers[i];
            if (dispenser.remaining > 0)
            {
                float dist = Vector3.Distance(p, dispenser.transform.position);
                if (dist < distance)
                {
                    distance = dist;
                    nearest = dispenser;
                }
            }
        }
        return nearest;
    }

    public int max = 100;
    public GameObject hasVisualObject;
    public int remaining;

    private void OnEnable()
    {
        paperTowelDispensers.Add(this);
    }

    private void OnDisable()
    {
        paperTowelDispensers.Remove(this);
    }

    private void Start()
    {
        CheckVisual();
    }

    public void OnUsed()
    {
        if (remaining > 0)
        {
            // Random.Range excludes its upper int bound, so a use takes 1 to 4 normally and 2 to 6
            // while AngryCustomers is active. With 3 left and a draw of 4, remaining goes to -1
            // and is clamped to 0 below.
            remaining -= EventManager.instance.IsEventActive(EventManager.EventType.AngryCustomers) ? Random.Range(2, 7) : Random.Range(1, 5);
        }
        if (remaining < 0)
        {
            remaining = 0;
        }

        CheckVisual();
    }

    private void CheckVisual()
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
        // Each check guards the next: the held item must be a Box whose order has a spawn object
        // carrying a Pickable of type PaperTowel. Callers check Pickable.current before calling
        // this.
        return Pickable.current.GetComponent<Box>() && Pickable.current.GetComponent<Box>().order.spawnObject && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>() && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>().pickableType == PickableType.PaperTowel;
    }

    public void Interact()
    {
        // Only a dispenser below max accepts a refill, and any refill sets it straight to max. A
        // dispenser at 99 of 100 still uses up a whole item.
        if (remaining < max)
        {
            if (Pickable.current)
            {
                if (Pickable.current.pickableType == PickableType.PaperTowel || HaveBox())
                {
                    remaining = max;

                    CheckVisual();

                    // Destroy PickableObject
                    if (Pickable.current.pickableType == PickableType.PaperTowel)
                    {
                        Destroy(Pickable.current.gameObject);
                    }
                    else
                    {
                        // A box at its last unit is used up by this refill, as on the worker's
                        // path.
                        if (Pickable.current.GetComponent<Box>().amount > 1)
                        {
                            Pickable.current.GetComponent<Box>().amount -= 1;
                        }
                        else
                        {
                            Destroy(Pickable.current.GetComponent<Box>().gameObject);
                        }
                    }

                    SoundManager.instance.PlaySound(SoundManager.SoundType.AddItem, 1f);
                }
            }
        }
    }

    public void Show()
    {
        // While stock is left, the count is shown, such as 37/100. Only an empty dispenser shows
        // the add prompt or the need prompt.
        if (remaining > 0)
        {
            UIManager.instance.interactText.text = remaining.ToString() + "/" + max.ToString();
        }
        else
        {
            if (Pickable.current && (Pickable.current.pickableType == PickableType.PaperTowel || HaveBox()))
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Add"), InteractKey().ToString());
            }
            else
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need"), LocalizationSettings.StringDatabase.GetLocalizedString("Items", "Paper Towel"));
            }
        }

        if (IsInvoking(nameof(Hide)))
        {
            CancelInvoke(nameof(Hide));
        }
        Invoke(nameof(Hide), 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    Worker _assignedWorker;

    public Worker AssignedWorker
    {
        get
        {
            return _assignedWorker;
        }
        set
        {
            _assignedWorker = value;
        }
    }

    public bool NPCCanInteract()
    {
        // Workers may interact only when fewer than 5 remain.
        return remaining < 5;
    }

    /// <summary>
    /// Worker refill path: a carried Box loses one unit, or is destroyed at its last unit, and the
    /// dispenser goes to max. A carried object without a Box changes nothing.
    /// </summary>
    public void AddCarryingObject(Rigidbody carryingObject)
    {
        if (carryingObject)
        {
            Box box = carryingObject.GetComponent<Box>();
            if (box)
            {
                if (box.amount <= 1)
                {
                    Destroy(box.gameObject);
                }
                else
                {
                    box.amount--;
                }

                remaining = max;
                CheckVisual();
            }
        }
    }

    public void NPCInteract()
    {
        // This only releases the assigned worker. The refill itself happens in AddCarryingObject.
        AssignedWorker = null;
    }
}
