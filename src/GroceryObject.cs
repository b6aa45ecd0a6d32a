/*
 * Registers every enabled grocery object in a static list and lets the player drag it with the
 * mouse. OnDrag pulls the rigidbody toward the cursor's world point at a height the caller gives,
 * and switches gravity off while dragging. Gravity comes back 0.1 seconds after the last OnDrag
 * call. Initialize must run first, because it sets draggable and makes the body non-kinematic. An
 * NPC interaction only clears the assigned worker.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroceryObject : MonoBehaviour, SUPERCharacter.NPCIInteractable
{
    public bool draggable;

    private Vector3 mainPoint;

    private bool dragging;

    public Rigidbody rigid;

    public Vector3 offset;

    private Worker _assignedWorker;

    /// <summary>
    /// OnEnable adds to this list and OnDisable removes from it, so only enabled objects are
    /// listed.
    /// </summary>
    public static List<GroceryObject> groceryObjects = new List<GroceryObject>();

    public string groceryName = "Default";

    /// <summary>
    /// Activating the object fires OnEnable, which registers it in groceryObjects.
    /// </summary>
    public void Initialize(Vector3 point)
    {
        mainPoint = point;
        draggable = true;

        rigid.isKinematic = false;
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        groceryObjects.Add(this);
    }

    private void OnDisable()
    {
        groceryObjects.Remove(this);
    }

    private void Awake()
    {
        rigid = GetComponent<Rigidbody>();
    }

    public void OnDrag(float y)
    {
        if (!draggable)
        {
            return;
        }
        // A depth of 1 places the point one unit in front of the camera. Its y is then replaced by
        // the caller's height.
        Vector3 position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1f));
        position.y = y;
        position += offset;
        // The step is deltaTime * 9 of the remaining distance. At 60 fps that is about 0.15, so
        // each call closes roughly 15% of the gap.
        rigid.position = Vector3.Lerp(rigid.position, position, Time.deltaTime * 9f);
        rigid.angularDrag = 8f;
        rigid.useGravity = false;
        // Cancelling and re-invoking pushes the restore back on every call. Gravity and normal
        // angular drag return only after OnDrag stops being called for 0.1 seconds.
        if (IsInvoking("EnableGravity"))
        {
            CancelInvoke("EnableGravity");
        }
        Invoke("EnableGravity", 0.1f);
    }

    private void EnableGravity()
    {
        rigid.useGravity = true;
        rigid.angularDrag = 0.5f;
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
        AssignedWorker = null;
    }
}
