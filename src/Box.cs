/*
 * Cargo boxes register in a static list while enabled, so the static helpers can find boxes within
 * a range of a point. Initialize stores the order and amount and gives the box its own copy of the
 * icon material, showing the order's icon. Each Interact spawns the order's object above the box
 * and uses up one of the amount, destroying the box at zero. Show sets a prompt that clears itself
 * unless Show is called again within 0.1 s.
 */
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Box : MonoBehaviour, IInteractable, NPCIInteractable
{
    /// <summary>
    /// OnEnable adds to this list and OnDisable removes from it, so disabled boxes never match the
    /// range queries.
    /// </summary>
    public static List<Box> boxes = new List<Box>();
    Animator animator;
    public Rigidbody rb;
    public Order order;
    public int amount;
    public int upgradeLevel;
    public float durability;

    private Worker _assignedWorker;
    private Material iconMaterial;

    /// <summary>
    /// The distance must be strictly less than range, so a box exactly at range does not count;
    /// this returns on the first match.
    /// </summary>
    public static bool HasNearests(Vector3 point, float range)
    {
        for (int i = 0; i < boxes.Count; i++)
        {
            if (Vector3.Distance(boxes[i].transform.position, point) < range)
            {
                return true;
            }
        }
        return false;
    }
    public static List<Box> GetNearests(Vector3 point, float range)
    {
        List<Box> result = new List<Box>();
        for (int i = 0; i < boxes.Count; i++)
        {
            if (Vector3.Distance(boxes[i].transform.position, point) < range)
            {
                result.Add(boxes[i]);
            }
        }
        return result;
    }
    private void OnEnable()
    {
        boxes.Add(this);
    }
    private void OnDisable()
    {
        boxes.Remove(this);
        // A pending Hide means this box's prompt is still showing, so it is cleared here rather
        // than left behind.
        if (IsInvoking("Hide"))
            UIManager.instance.secondInteractText.text = "";
    }
    private void OnDestroy()
    {
        // The icon material made in Initialize goes with the box.
        Destroy(iconMaterial);
    }
    void Start()
    {
        animator = GetComponentInChildren<Animator>();
        rb = GetComponent<Rigidbody>();
    }
    public void Initialize(Order order, int amount = 1)
    {
        this.order = order;
        this.amount = amount;

        try
        {
            // iconMaterial is assigned before SetTexture, so OnDestroy still frees the copy if a
            // later step throws.
            Material objectMaterial = iconMaterial = new Material(transform.Find("SM_CargoBox_Icon").GetComponent<MeshRenderer>().sharedMaterial);
            objectMaterial.SetTexture("_BaseMap", order.icon.texture);
            transform.Find("SM_CargoBox_Icon").GetComponent<MeshRenderer>().sharedMaterial = objectMaterial;
        }
        catch { }
    }
    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }
    public bool Usable()
    {
        // This measures to the spawn point of the station nearest this box, with no range limit;
        // the box must be within 60 units of it.
        var position = StationManager.GetNearest(transform.position, Mathf.Infinity).orderSpawnPointReference.position;
        return 
            enabled &&
            order.buildingPart == null &&
             Vector3.Distance(transform.position, position) <= 60 &&
            GetComponent<Rigidbody>().useGravity &&
            PlayerEquipment.instance.current < 0; // no box is taken
    }
    public void Interact()
    {
        Instantiate(order.spawnObject, transform.position + Vector3.up * 2, transform.rotation);
        // With amount 3, three calls spawn three objects; the third brings amount to 0, clears the
        // prompt and destroys the box.
        amount--;
        if (amount <= 0)
        {
            Hide();
            Destroy(gameObject);
        }
        else
        {
            if (animator)
            {
                animator.SetTrigger("Hit");
            }
        }
    }
    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Take One"), InteractKey().ToString());
        if (IsInvoking("Hide"))
            CancelInvoke("Hide");
        // Each call pushes Hide 0.1 s later, so the text stays up only while Show keeps being
        // called.
        Invoke("Hide", .1f);
    }
    private void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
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

    public bool NPCCanInteract()
    {
        return true;
    }

    public void NPCInteract()
    {
        if (animator)
        {
            animator.SetTrigger("Hit");
        }
        // This frees the box for another worker; unlike Interact, it leaves amount unchanged and
        // spawns nothing.
        this.AssignedWorker = null;
    }
}
