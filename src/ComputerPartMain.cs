/*
 * A workstation that is complete only when every requirement slot holds a nearby, physics-active
 * ComputerPart. Every half second, while the player is within 10 units, it refills its slots and
 * either shows the slot status on its canvas or hides that canvas. The player can use a completed
 * station, which sets the static IsUsing so Update pulls the main camera to the monitor's view
 * until OnClose. Get picks a completed station at random for callers that need one with no
 * manager.
 */
using Group3d.Notifications;
using SUPERCharacter;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// One slot of a station: the part type it needs, the part filling it or null, and the icon shown
/// in the status list.
/// </summary>
[System.Serializable]
public class ComputerPartRequirement
{
    public ComputerPartType computerPartType;
    public ComputerPart found;
    public Sprite icon;
    public ComputerPartRequirement(ComputerPartType computerPartType)
    {
        this.computerPartType = computerPartType;
        found = null;
    }
}

public class ComputerPartMain : MonoBehaviour, IInteractable, NPCIInteractable
{
    public static List<ComputerPartMain> computerPartMains = new List<ComputerPartMain>();

    private bool _isCompleted;
    public ComputerPartRequirement[] computerPartRequirements;

    public GameObject uiObject;
    public Transform content;

    /// <summary>
    /// Static, so at most one station drives the camera at a time.
    /// </summary>
    public static ComputerPartMain IsUsing;
    public Worker manager;

    private Worker _assignedWorker;

    public bool IsCompleted
    {
        get
        {
            return _isCompleted;
        }
    }

    public Vector3 NavmeshPosition()
    {
        try
        {
            // Samples within 5 units of the chair if there is one, else of the station, and
            // accepts the hit only if it lies within 5 units of the station itself.
            if (NavMesh.SamplePosition(GetChair() ? GetChair().transform.position : transform.position, out NavMeshHit navMeshHit, 5, NavMesh.AllAreas) && Vector3.Distance(navMeshHit.position, transform.position) < 5)
            {
                return navMeshHit.position;
            }
        }
        catch { }

        // Returned when sampling fails, when the hit is too far, or when anything in the block
        // throws.
        return Vector3.zero;
    }

    public static ComputerPartMain Get(Vector3 pos)
    {
        List<ComputerPartMain> computerPartsMain = new List<ComputerPartMain>();
        for (int i = 0; i < computerPartMains.Count; i++)
        {
            // A candidate must exist, be complete, lie under 100 units from pos and have no
            // manager; one is chosen uniformly at random, or null is returned when none qualify.
            if (computerPartMains[i] && computerPartMains[i].IsCompleted && Vector3.Distance(computerPartMains[i].transform.position, pos) < 100 && computerPartMains[i].manager == null)
            {
                computerPartsMain.Add(computerPartMains[i]);
            }
        }

        if (computerPartsMain.Count > 0)
        {
            return computerPartsMain[Random.Range(0, computerPartsMain.Count)];
        }

        return null;
    }

    public ComputerPart GetMonitor()
    {
        foreach (ComputerPartRequirement c in computerPartRequirements)
        {
            if (c.computerPartType == ComputerPartType.Monitor && c.found)
            {
                return c.found;
            }
        }

        return null;
    }

    public ComputerPart GetChair()
    {
        foreach (ComputerPartRequirement c in computerPartRequirements)
        {
            if (c.computerPartType == ComputerPartType.Chair && c.found)
            {
                return c.found;
            }
        }

        return null;
    }

    private void Start()
    {
        computerPartMains.Add(this);
        InvokeRepeating("SearchForParts", 0.5f, 0.5f);
    }

    private void OnDestroy()
    {
        computerPartMains.Remove(this);
    }

    void Update()
    {
        if (IsUsing == this)
        {
            // A factor of deltaTime × 10 closes about a sixth of the remaining gap per frame at 60
            // fps, so the camera eases in rather than snapping.
            Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, GetMonitor().cameraPositionReference.position, Time.deltaTime * 10);
            Camera.main.transform.rotation = Quaternion.Lerp(Camera.main.transform.rotation, GetMonitor().cameraPositionReference.rotation, Time.deltaTime * 10);

            if (!GetMonitor().canvasObject.activeSelf)
                GetMonitor().canvasObject.SetActive(true);
        }
    }

    public void OnClose()
    {
        IsUsing = null;
        GetMonitor().canvasObject.SetActive(false);
    }

    void SearchForParts()
    {
        // Skipped when the player is more than 10 units away, so the slots and the status list
        // freeze until the player returns.
        if (Vector3.Distance(transform.position, SUPERCharacterAIO.instance.transform.position) > 10)
            return;

        foreach (ComputerPartRequirement c in computerPartRequirements)
        {
            // A slot keeps its part while the part stays within its own maxDistance. Otherwise the
            // slot is emptied and refilled with the first registered part of the right type that
            // is in range, non-kinematic and using gravity.
            if (c.found == null || Vector3.Distance(transform.position, c.found.transform.position) > c.found.maxDistance)
            {
                c.found = null;

                foreach (ComputerPart cc in ComputerPart.computerParts)
                {
                    if (cc.computerPartType == c.computerPartType && Vector3.Distance(transform.position, cc.transform.position) <= cc.maxDistance && cc.rb.isKinematic == false && cc.rb.useGravity)
                    {
                        c.found = cc;
                        break;
                    }
                }
            }
        }

        _isCompleted = true;
        foreach (ComputerPartRequirement c in computerPartRequirements)
        {
            if (c.found == null)
            {
                _isCompleted = false;
            }
        }

        if (!_isCompleted)
        {
            content.GetComponentInParent<Canvas>(true).enabled = true;
            // The list is cleared and rebuilt on every tick while the station is incomplete, with
            // one row per requirement: 0/1 in red or 1/1 in green.
            Extents.Clear(content);
            foreach (ComputerPartRequirement requ in computerPartRequirements)
            {
                UIContent ui = Instantiate(uiObject, content).GetComponent<UIContent>();
                ui.image.sprite = requ.icon;

                if (requ.found == null)
                {
                    ui.nameText.color = Color.red;
                    ui.nameText.text = "0/1";
                }
                else
                {
                    ui.nameText.color = Color.green;
                    ui.nameText.text = "1/1";
                }


            }
        }
        else
        {
            content.GetComponentInParent<Canvas>(true).enabled = false;
            // Reached on every tick while the station is complete and the player is near.
            AchievementManager.instance.SetAchievement("PC Setup");
        }

    }

    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        return IsCompleted;
    }

    public void Interact()
    {
        IsUsing = this;
        SoundManager.instance.PlaySound(SoundManager.SoundType.ComputerStartup, 1);
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());

        if (IsInvoking("Hide"))
            CancelInvoke("Hide");

        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    public Worker AssignedWorker { get => _assignedWorker; set => _assignedWorker = value; }

    public bool NPCCanInteract()
    {
        return true;
    }

    public void NPCInteract()
    {
        // An NPC interaction only clears the assigned worker.
        AssignedWorker = null;
    }
}
