/*
 * Runs a refillable fragrance dispenser that, while it has charges, spends one charge each minute
 * to scent a nearby smell area. The player refills it with an active spray can or a held box of
 * Fragrance Spray, and a worker refills it by handing over a carried box or item. The charge count
 * drives both the visual object and the interaction text, and every enabled dispenser sits in a
 * shared list so GetNearest can find ones that still have charges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using TMPro;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using UnityEngine.Localization.Settings;

public class AirFreshenerDispenser : MonoBehaviour, SUPERCharacter.IInteractable, SUPERCharacter.NPCIInteractable
{
    /// <summary>
    /// OnEnable adds to this list and OnDisable removes from it, so GetNearest only sees enabled
    /// dispensers.
    /// </summary>
    static public List<AirFreshenerDispenser> airFreshenerDispensers = new List<AirFreshenerDispenser>();

    float lastUsedTime = 0f;

    /// <summary>
    /// CheckVisual shows this object only while charges remain.
    /// </summary>
    public GameObject hasVisualObject;
    public int remaining = 0;
    public int max = 100;

    Worker _assignedWorker;

    /// <summary>
    /// Finds the closest dispenser that still has charges and lies strictly nearer than tolerance.
    /// Because the search distance starts at the tolerance, it returns null when no dispenser
    /// qualifies.
    /// </summary>
    public static AirFreshenerDispenser GetNearest(Vector3 p, float tolerance)
    {
        float distance = tolerance;
        AirFreshenerDispenser nearest = null;
        for (int i = 0; i < airFreshenerDispensers.Count; i++)
        {
            var dispenser = airFreshenerDispensers[i];
            if (dispenser.remaining <= 0)
                continue;
            float dis = Vector3.Distance(p, dispenser.transform.position);
            if (dis < distance)
            {
                distance = dis;
                nearest = dispenser;
            }
        }
        return nearest;
    }

    void OnEnable()
    {
        airFreshenerDispensers.Add(this);
    }

    void OnDisable()
    {
        airFreshenerDispensers.Remove(this);
    }

    void Start()
    {
        CheckVisual();
    }

    private void Update()
    {
        // Once a minute, while it has charges, it adds 10 smell to an area within 20 units, capped
        // at 100, and uses a charge even when no area is found.
        if (Time.time > lastUsedTime + 60f)
        {
            lastUsedTime = Time.time;
            var smell = SmellArea.GetNearest(transform.position, 20f);
            if (smell && remaining > 0)
            {
                smell.smell += 10f;
                if (smell.smell > 100f)
                {
                    smell.smell = 100f;
                }
            }
            if (remaining > 0 && GetComponentInChildren<ParticleSystem>())
            {
                GetComponentInChildren<ParticleSystem>().Play();
            }
            OnUsed();
        }
    }

    public void OnUsed()
    {
        // The count never goes below zero, so an empty dispenser stays at zero on later ticks.
        if (remaining > 0f)
        {
            remaining--;
        }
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

    /// <summary>
    /// True only when the held pickable is a Box whose order spawns an Equippable named exactly
    /// "Fragrance Spray". Each link is tested before the next one is read.
    /// </summary>
    bool HaveBox()
    {
        return Pickable.current && Pickable.current.GetComponent<Box>() && Pickable.current.GetComponent<Box>().order.spawnObject && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Equippable>() && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Equippable>().itemName == "Fragrance Spray";
    }

    public void Interact()
    {
        // A refill needs room below max and either a spray can in hand or a fitting box, and the
        // can is checked first.
        if (remaining < max && (SprayCan.Active() || HaveBox()))
        {
            if (SprayCan.Active())
            {
                // Charges come from the can's durability rounded down, so 37.8 gives 37. OnUse is
                // then called on the can with an amount far above that durability.
                remaining = Mathf.FloorToInt(PlayerEquipment.instance.GetCurrent().durability);
                PlayerEquipment.instance.GetCurrent().OnUse(9999f);
            }
            else
            {
                remaining = max;
                // A box at its last unit is destroyed; otherwise one unit is taken.
                if (Pickable.current.GetComponent<Box>().amount > 1)
                {
                    Pickable.current.GetComponent<Box>().amount--;
                }
                else
                {
                    Destroy(Pickable.current.GetComponent<Box>().gameObject);
                }
            }
            CheckVisual();
            SoundManager.instance.PlaySound(SoundManager.SoundType.AddItem);
        }
    }

    public void Show()
    {
        // Charges are shown before any refill hint, so a partly full dispenser shows its count
        // even when the player could top it up.
        if (remaining > 0)
        {
            UIManager.instance.interactText.text = remaining.ToString() + "/" + max.ToString();
        }
        else if (SprayCan.Active() || HaveBox())
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Add"), InteractKey().ToString());
        }
        else
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You need"), LocalizationSettings.StringDatabase.GetLocalizedString("Items", "Fragrance Spray"));
        }
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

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

    /// <summary>
    /// Workers are offered this dispenser only when fewer than 5 charges remain.
    /// </summary>
    public bool NPCCanInteract()
    {
        return remaining < 5;
    }

    /// <summary>
    /// A carried box gives up one unit, or is destroyed at its last unit, and a carried item
    /// without a Box is destroyed whole. Either way the charges go to max. The box test comes
    /// first, so an object that has both is handled as a box.
    /// </summary>
    public void AddCarryingObject(Rigidbody carryingObject)
    {
        if (carryingObject)
        {
            var box = carryingObject.GetComponent<Box>();
            var equippable = carryingObject.GetComponent<Equippable>();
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
            else if (equippable)
            {
                Destroy(equippable.gameObject);
                remaining = max;
                CheckVisual();
            }
        }
    }

    public void NPCInteract()
    {
        // The worker link is cleared once the worker has interacted.
        AssignedWorker = null;
    }
}
