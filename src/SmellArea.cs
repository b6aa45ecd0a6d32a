/*
 * Tracks a smell value for each area that decays by 0.02 per second within 0 to 100 and is saved
 * and loaded as Smell_ plus saveName through the SaveManager events. Areas sit in a static list
 * while enabled so that GetNearest can find them. Entering the trigger marks the area as current
 * for the player or as the customer's smellArea, and the matching exit clears that only if it
 * still points to this area.
 */
using System.Collections.Generic;
using UnityEngine;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;
using SUPERCharacter;

public class SmellArea : MonoBehaviour
{
    public float smell = 100;
    public static List<SmellArea> smellAreas = new List<SmellArea>();
    public static SmellArea current;
    public string saveName = "Default";
    private float lastNotifyTime;
    /// <summary>
    /// Returns the closest area strictly within tolerance, or null if there is none; on a tie the
    /// earlier list entry is kept.
    /// </summary>
    public static SmellArea GetNearest(Vector3 p, float tolerance = 10)
    {
        float distance = tolerance;
        SmellArea nearest = null;

        for (int i = 0; i < smellAreas.Count; i++)
        {
            SmellArea s = smellAreas[i];
            float d = Vector3.Distance(p, s.transform.position);
            if (d < distance)
            {
                distance = d;
                nearest = s;
            }
        }

        return nearest;
    }

    private void Start()
    {
        // A kinematic Rigidbody makes trigger events fire for colliders that have no Rigidbody of
        // their own, without physics moving the area.
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }
        else
        {
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
        }
    }

    private void OnEnable()
    {
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
        smellAreas.Add(this);
    }

    private void OnDisable()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
        smellAreas.Remove(this);
    }

    private void OnSave()
    {
        // Areas that share a saveName also share one save key.
        ES3.Save("Smell_" + saveName, smell);
    }

    private void OnLoad()
    {
        // The current value serves as the default when no key is stored.
        smell = ES3.Load("Smell_" + saveName, smell);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<SUPERCharacterAIO>())
        {
            current = this;
            // Warns the player at a smell of 50 or below, at most once every 120 seconds per area.
            if (smell <= 50f && Time.time > lastNotifyTime + 120f)
            {
                lastNotifyTime = Time.time;
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "This Place Smells Bad"));
            }
        }
        else if (other.GetComponentInParent<StationCustomer>())
        {
            other.GetComponentInParent<StationCustomer>().smellArea = this;
        }
    }

    private void FixedUpdate()
    {
        // At 0.02 per second, a full 100 takes about 5000 seconds to reach 0.
        smell -= Time.fixedDeltaTime * 0.02f;
        smell = Mathf.Clamp(smell, 0, 100);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<SUPERCharacterAIO>() && current == this)
        {
            current = null;
        }
        else if (other.GetComponentInParent<StationCustomer>() && other.GetComponentInParent<StationCustomer>().smellArea == this)
        {
            other.GetComponentInParent<StationCustomer>().smellArea = null;
        }
    }

    private void OnDestroy()
    {
        // Clears the static reference so it does not keep pointing at a destroyed area.
        if (current == this)
        {
            current = null;
        }
    }
}
