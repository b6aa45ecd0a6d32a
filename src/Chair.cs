/*
 * Lets the player sit in a chair by swapping the first-person controller for a camera pinned to
 * sitPosition, and keeps a static registry that NPC workers search. Start and OnDestroy add each
 * chair to chairs and remove it. Get returns the first free, upright chair with a worker seat
 * within 100 units. NavmeshPosition supplies a nearby NavMesh point to walk to. While isUsing is
 * this chair, Update holds the camera at the seat, and E, F or Space after a one-second cooldown
 * stands the player up.
 */
using System.Collections.Generic;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;

public class Chair : MonoBehaviour, IInteractable, NPCIInteractable
{
    public Transform sitPosition;
    public Transform sitPositionForWorker;
    /// <summary>
    /// Shared by all chairs; Usable requires it null, so the player occupies at most one.
    /// </summary>
    public static Chair isUsing;
    private float lastInteractTime;

    public string saveName;
    /// <summary>
    /// Worker occupying the chair; Get and Usable both require it to be null.
    /// </summary>
    public Worker current;
    public static List<Chair> chairs = new List<Chair>();
    
    public static Chair Get(Vector3 pos)
    {
        for (int i = 0; i < chairs.Count; i++)
        {
            // The 80-degree tilt limit skips a chair lying on its side (about 90 degrees from
            // world up); the search is linear and the first match wins.
            if (chairs[i]
                &&chairs[i].sitPositionForWorker
                && chairs[i].current == null
                &&Vector3.Distance(chairs[i].transform.position,pos)<100
                && Vector3.Angle(chairs[i].transform.up, Vector3.up) < 80)  
            {
                return chairs[i];
            }
        }

        return null;
    }

    public Vector3 NavmeshPosition()
    {
        try
        {
            if (NavMesh.SamplePosition(transform.position, out var hit, 5, NavMesh.AllAreas))
            {
                // Vector3.zero signals that no point was found within 5 units; an exception from
                // the query gives the same result.
                return Vector3.Distance(hit.position, transform.position) < 5 ? hit.position : Vector3.zero;
            }
        }
        catch
        {
            // ignored
        }

        return Vector3.zero;
    }

    void Start()
    {
        chairs.Add(this);
    }

    private void OnDestroy()
    {
        chairs.Remove(this);
    }

    private Worker _assignedWorker;

    public Worker AssignedWorker
    {
        get => _assignedWorker;
        set => _assignedWorker = value;
    }

    // Update is called once per frame
    void Update()
    {
        if (isUsing==this)
        {
            // The cooldown stops the press that seated the player from standing them straight back
            // up.
            if ((Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.Space)) && Time.time > lastInteractTime + 1.0f)
            {
                isUsing = null;
                lastInteractTime = Time.time;
                ClampedCamera.instance.enabled = false;
                Demo_FirstPersonCamera.instance.enabled = true;
                Demo_FirstPersonController.instance.enabled = true;
                Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = true;
                // A chair with a Rigidbody becomes dynamic again once vacated.
                if (GetComponent<Rigidbody>())
                {
                    GetComponent<Rigidbody>().isKinematic = false;
                }
                return;
            }
            // The camera is pinned exactly to the seat every frame, without easing.
            ClampedCamera.instance.transform.position = sitPosition.position;
            ClampedCamera.instance.transform.rotation = sitPosition.rotation;
        }
    }
    
    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        // Besides being free of the player and any worker, a chair cannot be re-entered within a
        // second of the last sit or stand.
        return enabled && isUsing == null && current==null && Time.time > lastInteractTime + 1.0f;
    }

    /// <summary>
    /// Sitting takes effect on the press, with no hold.
    /// </summary>
    public void Interact()
    {
        lastInteractTime = Time.time;
        ClampedCamera.instance.enabled = true;

        GleyTrafficSystem.CameraFollow.instance.carCamera.tag = "MainCamera";
        Demo_FirstPersonCamera.instance.enabled = false;
        Demo_FirstPersonController.instance.enabled = false;
        Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = false;
        isUsing = this;
        ClampedCamera.instance.transform.position = sitPosition.position;
        ClampedCamera.instance.transform.rotation = sitPosition.rotation;
        // A chair with a Rigidbody is made kinematic while occupied so it stays still.
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }

        if (PlayerEquipment.instance.current >= 0)
        {
            PlayerEquipment.instance.OnDeselect(false);
        }
    }

    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI","Press to Use"),InteractKey().ToString());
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

    /// <summary>
    /// Workers may always interact; NPCInteract has no body.
    /// </summary>
    public bool NPCCanInteract()
    {
        return true;
    }

    public void NPCInteract()
    {
    }
}
