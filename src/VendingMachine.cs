/*
 * Stores item names added by the player or a worker NPC, up to a cap set by the child
 * UpgradeablePump's level. Customers are matched to it through the static Get. A machine joins the
 * static list only after its BuildingPart is placed and leaves it when destroyed. Get picks at
 * random among listed machines within 100 units that have no customer and at least one item.
 * DropAll spawns each stored item's object in front of the machine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using SUPERCharacter;
using EasyBuildSystem.Features.Runtime.Bases;
using EasyBuildSystem.Features.Runtime.Buildings.Manager;
using UnityEngine.Localization.Settings;

public class VendingMachine : MonoBehaviour, IInteractable, NPCIInteractable
{
    /// <summary>
    /// Holds only machines whose BuildingPart has reached the placed state.
    /// </summary>
    public static List<VendingMachine> vendingMachines = new List<VendingMachine>();

    public List<string> itemsInside = new List<string>();

    public StationCustomer customer;
    public Transform referencePosition;

    UpgradeablePump upgradeablePump;

    /// <summary>
    /// Example: of three nearby machines, one with a customer and one empty, the third is always
    /// returned. Returns null when no machine qualifies.
    /// </summary>
    public static VendingMachine Get(Vector3 pos)
    {
        List<VendingMachine> list = new List<VendingMachine>();
        for (int i = 0; i < vendingMachines.Count; i++)
        {
            if (vendingMachines[i])
                if (Vector3.Distance(vendingMachines[i].referencePosition.position, pos) < 100)
                {
                    if (vendingMachines[i].customer == null)
                    {
                        if (vendingMachines[i].itemsInside.Count > 0)
                            list.Add(vendingMachines[i]);
                    }
                }
        }

        if (list.Count > 0)
        {
            return list[Random.Range(0, list.Count)];
        }
        return null;
    }

    public string GetItem()
    {
        // Picks a random name without removing it. Returns an empty string when the machine is
        // empty.
        if (itemsInside.Count > 0)
        {
            return itemsInside[Random.Range(0, itemsInside.Count)];
        }
        return string.Empty;
    }

    public Vector3 NavmeshPosition()
    {
        NavMeshHit hit;
        // Snaps to the navmesh within 3 units on all areas (-1). Returns Vector3.zero when nothing
        // is found.
        if (NavMesh.SamplePosition(referencePosition.position, out hit, 3f, -1))
        {
            return hit.position;
        }
        return Vector3.zero;
    }

    IEnumerator Start()
    {
        upgradeablePump = GetComponentInChildren<UpgradeablePump>();

        // Polls every frame, so a machine that is never placed is never registered.
        yield return new WaitUntil(() => GetComponent<BuildingPart>() && GetComponent<BuildingPart>().State == BuildingPart.StateType.PLACED);
        vendingMachines.Add(this);
    }
    void OnDestroy()
    {
        vendingMachines.Remove(this);
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }
    public int MaxCount()
    {
        // 20 items per level: level 0 holds 20 and level 2 holds 60.
        return 20 * (upgradeablePump.currentUpgrade + 1);
    }
    bool CanAdd()
    {
        // A held item can be added directly, or as a Box whose ordered object allows vending.
        if (upgradeablePump && itemsInside.Count < MaxCount() && Pickable.current && (Pickable.current.canAddToVendingMachine
            || (Pickable.current.GetComponent<Box>() && Pickable.current.GetComponent<Box>().order.spawnObject && Pickable.current.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>().canAddToVendingMachine)))
            return true;
        return false;
    }
    public bool Usable()
    {
        return enabled && !Hammer.Active();
    }
    public void Interact()
    {
        if (!CanAdd())
            return;

        if (Pickable.current.canAddToVendingMachine)
        {
            itemsInside.Add(Pickable.current.pickableName);
            Destroy(Pickable.current.gameObject);
        }
        else
        {
            // Each press takes one unit from a held Box, e.g. a box of 3 needs three presses and
            // is destroyed on the last.
            Pickable.current.GetComponent<Box>().amount -= 1;
            itemsInside.Add(Pickable.current.GetComponent<Box>().order.name);
            if (Pickable.current.GetComponent<Box>().amount <= 0)
            {
                Destroy(Pickable.current.gameObject);
            }
        }
    }

    public void Show()
    {
        if (CanAdd())
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Add"), InteractKey().ToString()) + string.Format("\n{0}/{1}", itemsInside.Count, MaxCount());
        }
        else
        {
            UIManager.instance.interactText.text = string.Format("{0}/{1}", itemsInside.Count, MaxCount());
        }
        if (IsInvoking("Hide"))
            CancelInvoke("Hide");
        Invoke("Hide", .1f);
    }
    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    public void DropAll()
    {
        // Runs on GameManager with a copied array and captured position, so spawning can go on
        // after this machine is destroyed.
        GameManager.instance.StartCoroutine(DropAllAsync(itemsInside.ToArray(), transform.position, transform.forward));
    }
    IEnumerator DropAllAsync(string[] itemNames, Vector3 pos, Vector3 forward)
    {
        for (int i = 0; i < itemNames.Length; i++)
        {
            // Names without grocery data are skipped with no delay. Each found item spawns one
            // unit up and one forward, 0.1 s apart.
            Shelf.GroceryData d = GroceryManager.instance.GetGroceryData(itemNames[i]);
            if (d != null)
            {
                Instantiate(d.spawnObject, pos + Vector3.up + forward, Quaternion.identity);
                yield return new WaitForSeconds(.1f);
            }
        }
    }

    public Worker AssignedWorker { get => _assignedWorker; set { _assignedWorker = value; } }
    Worker _assignedWorker;

    public bool NPCCanInteract()
    {
        // Workers restock only machines holding fewer than 3 items.
        return itemsInside.Count < 3;
    }

    public void NPCInteract()
    {
    }

    public void AddCarryingObject(Rigidbody carryingObject)
    {
        if (carryingObject)
        {
            if (carryingObject.GetComponent<Pickable>().canAddToVendingMachine)
            {
                itemsInside.Add(carryingObject.GetComponent<Pickable>().pickableName);
                Destroy(carryingObject.gameObject);
            }
            else if (carryingObject.GetComponent<Box>() && carryingObject.GetComponent<Box>().order.spawnObject.GetComponent<Pickable>().canAddToVendingMachine)
            {
                // Adds as many units as fit, e.g. a box of 10 at 15/20 adds 5 and keeps the box
                // with 5 left.
                int counter = carryingObject.GetComponent<Box>().amount;

                for (int i = 0; i < counter; i++)
                {
                    if (itemsInside.Count < MaxCount())
                    {
                        itemsInside.Add(carryingObject.GetComponent<Box>().order.name);
                        carryingObject.GetComponent<Box>().amount -= 1;
                    }
                }
                if (carryingObject.GetComponent<Box>().amount <= 0)
                {
                    Destroy(carryingObject.gameObject);
                }
            }

        }
        // Cleared on every call, even with a null object, so the machine can be assigned to
        // another worker.
        AssignedWorker = null;
    }
}
