/*
 * Models a soap dispenser whose remaining units are used up through OnUsed and refilled to max.
 * The player refills it with E while holding soap, or a box whose order spawns soap; a worker
 * refills it through AddCarryingObject with a carried box. A refill from a box takes one unit and
 * destroys the box at its last unit. Enabled dispensers sit in a static list, and GetNearest only
 * returns dispensers that still hold soap.
 */
using System.Collections.Generic;
using UnityEngine;
using SUPERCharacter;
using UnityEngine.Localization.Settings;

public class SoapDispenser : MonoBehaviour, IInteractable, NPCIInteractable
{
    public static List<SoapDispenser> soapDispensers = new List<SoapDispenser>();
    public GameObject hasVisualObject;
    public int remaining;
    public int max = 100;
    private Worker _assignedWorker;
    /// <summary>
    /// Returns the nearest dispenser strictly within tolerance that still has soap, or null if
    /// there is none.
    /// </summary>
    public static SoapDispenser GetNearest(Vector3 p, float tolerance)
    {
        float distance = tolerance;
        SoapDispenser nearest = null;

        for (int i = 0; i < soapDispensers.Count; i++)
        {
            SoapDispenser s = soapDispensers[i];
            if (s.remaining <= 0)
            {
                continue;
            }
            float d = Vector3.Distance(p, s.transform.position);
            if (d < distance)
            {
                distance = d;
                nearest = s;
            }
        }

        return nearest;
    }
    private void OnEnable()
    {
        soapDispensers.Add(this);
    }
    private void OnDisable()
    {
        soapDispensers.Remove(this);
    }
    private void Start()
    {
        CheckVisual();
    }
    public void OnUsed()
    {
        // Each use takes a random 1 to 5 units, or 2 to 7 during the angry customers event (the
        // integer Range excludes its maximum), then clamps at 0; e.g. 3 left minus 5 gives 0.
        if (remaining > 0)
            remaining -= EventManager.instance.IsEventActive(EventManager.EventType.AngryCustomers) ? Random.Range(2, 8) : Random.Range(1, 6);

        if (remaining < 0)
        {
            remaining = 0;
        }
        CheckVisual();
    }
    private void CheckVisual()
    {
        // The visual is shown whenever any soap remains.
        hasVisualObject.SetActive(remaining > 0);
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return this.enabled;
    }

    /// <summary>
    /// True when the held object is a box whose order spawns a soap pickable; each link in the
    /// chain is checked before the next one is read. Callers check Pickable.current first.
    /// </summary>
    private bool HaveBox()
    {
        return Pickable.current.GetComponent<Box>() && Pickable.current.GetComponent<Box>().order.spawnObject && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>() && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>().pickableType == PickableType.Soap;
    }

    public void Interact()
    {
        // Refills only when the dispenser is below max and the player is holding something.
        if (remaining < max && Pickable.current)
        {
            if (Pickable.current.pickableType == PickableType.Soap || HaveBox())
            {
                // A refill always sets the count to max, however much was left, at the cost of one
                // soap or one box unit.
                remaining = max;
                CheckVisual();
                // Loose soap is consumed outright.
                if (Pickable.current.pickableType == PickableType.Soap)
                {
                    GameObject.Destroy(Pickable.current.gameObject);
                }
                else
                {
                    // A box at its last unit is used up by this refill, as on the worker's path.
                    if(Pickable.current.GetComponent<Box>().amount > 1)
                    {
                        Pickable.current.GetComponent<Box>().amount--;
                    }
                    else
                    {
                        GameObject.Destroy(Pickable.current.GetComponent<Box>().gameObject);
                    }
                }
                SoundManager.instance.PlaySound(SoundManager.SoundType.AddItem, 1f);
            }
        }
    }

    public void Show()
    {
        // Priority: the remaining count, then an add prompt when holding soap or a soap box,
        // otherwise a message that soap is needed.
        if(remaining > 0)
        {
            UIManager.instance.interactText.text = remaining.ToString() + "/" + max.ToString();
        }
        else if (Pickable.current && (Pickable.current.pickableType == PickableType.Soap || HaveBox()))
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Add"), InteractKey().ToString());
        }
        else
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need"), LocalizationSettings.StringDatabase.GetLocalizedString("Items", "Soap"));
        }

        // Restarts the 0.1 s hide timer on each call, so the text clears shortly after the last
        // call.
        if (this.IsInvoking("Hide"))
            this.CancelInvoke("Hide");

        this.Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    /// <summary>
    /// Cleared by NPCInteract.
    /// </summary>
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
        // Reports that NPC work is wanted once fewer than 5 units remain.
        return remaining < 5;
    }

    /// <summary>
    /// Worker refill: unlike Interact, this path accepts any box and refills even a dispenser that
    /// is not low; a carried object that is not a box does nothing.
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
                    GameObject.Destroy(box.gameObject);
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
        // Only releases the assignment; the refill itself happens in AddCarryingObject.
        AssignedWorker = null;
    }
}
