/*
 * Models a buildable trash bin that takes carried items and is emptied into a trash bag. A bin
 * joins the static list only once its building part is placed, and only then can it be used. Its
 * capacity grows with its UpgradeablePump level. When it is full, the player holds the key for
 * about a second to spawn a bag and empty it. A worker assigned to a full bin empties it without a
 * bag.
 */
using System.Collections;
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization.Settings;
using EasyBuildSystem.Features.Runtime.Buildings.Part;

public class TrashBin : MonoBehaviour, IInteractable, NPCIInteractable
{
    public static List<TrashBin> trashBins = new List<TrashBin>();

    public int amount;
    public int maxAmount
    {
        get
        {
            // Capacity is 15 per level counting from zero: upgrade 0 holds 15, upgrade 2 holds 45.
            return 15 * (GetComponent<UpgradeablePump>().currentUpgrade + 1);
        }
    }

    public GameObject trashObject;

    /// <summary>
    /// Returns the first listed bin within 12 units that still has room, not necessarily the
    /// closest; null if none.
    /// </summary>
    public static TrashBin HasNearest(Vector3 point)
    {
        for (int i = 0; i < trashBins.Count; i++)
        {
            if (Vector3.Distance(trashBins[i].transform.position, point) < 12f && trashBins[i].amount < trashBins[i].maxAmount)
            {
                return trashBins[i];
            }
        }

        return null;
    }

    bool placed;

    IEnumerator Start()
    {
        // Waits until a BuildingPart component exists and reports PLACED; until then placed stays
        // false and Usable rejects interaction.
        yield return new WaitUntil(() => GetComponent<BuildingPart>() && GetComponent<BuildingPart>().State == BuildingPart.StateType.PLACED);

        placed = true;
        trashBins.Add(this);
    }

    void OnDestroy()
    {
        if (trashBins.Contains(this))
        {
            trashBins.Remove(this);
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled && placed && !Hammer.Active();
    }

    public void Interact()
    {
        if (amount >= maxAmount)
        {
            // A full bin ignores carried items and starts the hold-to-empty routine instead.
            StartCoroutine(Hold());
            return;
        }

        // Any carried item except a trash bag counts as one unit, whatever it is, and is
        // destroyed.
        if (Pickable.current && Pickable.current.pickableName != "Trash Bag")
        {
            amount++;
            Destroy(Pickable.current.gameObject);
            SoundManager.instance.PlaySound(SoundManager.SoundType.EnteredTrashCan, 0.5f);
            ReputationManager.instance.OnGainExp(2, "Clear Point");
        }
    }

    public void Show()
    {
        if (amount >= maxAmount)
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Clear"), InteractKey().ToString());
            
        }
        else if (Pickable.current && Pickable.current.pickableName != "Trash Bag")
        {
            UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Add to trash"), InteractKey().ToString());
            
        }
        else
        {
            UIManager.instance.interactText.text = string.Format("{0}/{1}", amount, maxAmount);
        
        }

        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    float t;

    IEnumerator Hold()
    {
        t = 0;

        // t rises by deltaTime each frame while the key is held, so emptying takes about one
        // second. Releasing earlier exits the loop with t below 1 and leaves the bin full.
        while (t < 1 && Input.GetKey(InteractKey()))
        {
           
            t += Time.deltaTime * (1);
            
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;

        if (t >= 1)
        {
            // The bag spawns one unit above the bin and is launched upward at 4 units per second.
            Rigidbody bag = Instantiate(trashObject, transform.position + Vector3.up, Quaternion.identity).GetComponent<Rigidbody>();
            bag.velocity = Vector3.up * 4f;

            amount = 0;
            SoundManager.instance.PlaySound(SoundManager.SoundType.ConvertToTrash, 0.5f);
        }
    }

    public Vector3 NavmeshPosition()
    {
        NavMeshHit hit;
        if (NavMesh.SamplePosition(transform.position, out hit, 3f, NavMesh.AllAreas))
        {
            return hit.position;
        }
        else
        {
            return Vector3.zero;
        }
        
    }

    private Worker _assignedWorker;
    public Worker AssignedWorker { get => _assignedWorker; set => _assignedWorker = value; }

    public bool NPCCanInteract()
    {
        return amount >= maxAmount;
    }

    public void NPCInteract()
    {
        AssignedWorker = null;
        // A worker empties the bin directly, with no bag spawned.
        amount = 0;
    }
}
