/*
 * Keeps doors open while people are near them. Every enabled AutoDoor is listed in a shared static
 * registry, and GetNearest searches that list by distance. Update runs at most every half second.
 * It opens whichever of the three door components is present when a station customer or worker is
 * close, or when the player is close while holding a pickable item. It then schedules Close two
 * seconds later. Setting locker holds the door shut instead: Update closes it and skips the open
 * checks until the locker leaves or is disabled.
 */
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using SojaExiles;
using SUPERCharacter;
using System.Collections.Generic;
using UnityEngine;

public class AutoDoor : MonoBehaviour
{
    /// <summary>
    /// Kept current by OnEnable and OnDisable, so disabled doors are never returned by GetNearest.
    /// </summary>
    public static List<AutoDoor> autoDoors = new List<AutoDoor>();

    private opencloseDoor opencloseDoor;

    private opencloseDoorAnimation opencloseDoorAnimation;

    private Door door;

    public StationCustomer locker;

    private float lastCheckTime;

    public bool closeAfter = true;

    public bool openAutomaticallyForPlayer = true;

    /// <summary>
    /// Starting nearestDistance at range means only doors strictly closer than range can win. If
    /// none is, the result is null.
    /// </summary>
    public static AutoDoor GetNearest(Vector3 p, float range=6f)
    {
        AutoDoor nearest = null;
        float nearestDistance = range;
        for (int i = 0; i < autoDoors.Count; i++)
        {
            float distance = Vector3.Distance(autoDoors[i].transform.position, p);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = autoDoors[i];
            }
        }
        return nearest;
    }

    private void OnEnable()
    {
        autoDoors.Add(this);
    }

    private void OnDisable()
    {
        autoDoors.Remove(this);
    }

    private void Awake()
    {
        opencloseDoor = GetComponent<opencloseDoor>();
        opencloseDoorAnimation = GetComponent<opencloseDoorAnimation>();
        door = GetComponent<Door>();
    }

    private void Update()
    {
        // Throttles the checks to one pass per 0.5 seconds of game time.
        if (Time.time < lastCheckTime + 0.5f)
        {
            return;
        }
        lastCheckTime = Time.time;
        if (locker)
        {
            // The lock is dropped once the locker is inactive or more than 5 units away. The door
            // is still shut on this pass and reopens at the earliest on the next check.
            if (!locker.gameObject.activeInHierarchy || Vector3.Distance(base.transform.position, locker.transform.position) > 5f)
            {
                locker = null;
            }
            // Returning early here means a locked door never runs the auto-open checks below.
            if (door && door.doorOpen)
            {
                door.NPCInteract();
            }
            return;
        }
        StationCustomer stationCustomer = StationCustomer.Nearest(base.transform.position, 2.5f);
        Worker worker = StationManager.GetNearest(base.transform.position).NearestWorker(base.transform.position, 2.5f);
        // The open range is 2.5 units for NPCs and 5.5 for the player, and the player only counts
        // while Pickable.current is set.
        if (((stationCustomer != null) || (worker != null)) | (openAutomaticallyForPlayer && (Pickable.current != null) && Vector3.Distance(SUPERCharacterAIO.instance.transform.position, base.transform.position) < 5.5))
        {
            if ((opencloseDoor != null) && !opencloseDoor.open)
            {
                opencloseDoor.Open();
            }
            if ((opencloseDoorAnimation != null) && !opencloseDoorAnimation.open)
            {
                opencloseDoorAnimation.Open();
            }
            if ((door != null) && !door.doorOpen)
            {
                door.NPCInteract();
            }
            // Each pass that still sees someone near cancels the pending Close and reschedules it.
            // The close is pushed back every half second until nobody has triggered an open for 2
            // seconds.
            if (closeAfter)
            {
                if (IsInvoking("Close"))
                {
                    CancelInvoke("Close");
                }
                Invoke("Close", 2f);
            }
        }
    }

    /// <summary>
    /// Uses a wider 4-unit radius than opening, so people in the doorway keep it open; while the
    /// player's camera is within 10 units it tries again 2 seconds later.
    /// </summary>
    private void Close()
    {
        StationCustomer stationCustomer = StationCustomer.Nearest(base.transform.position, 4f);
        Worker worker = StationManager.GetNearest(base.transform.position).NearestWorker(base.transform.position, 4f);
        if ((stationCustomer != null) || (worker != null) || (Vector3.Distance(Camera.main.transform.position, base.transform.position) < 10f))
        {
            if (IsInvoking("Close"))
            {
                CancelInvoke("Close");
            }
            Invoke("Close", 2f);
        }
        else
        {
            // Each component is closed only if it reports open, which mirrors the guards used for
            // opening.
            if ((opencloseDoor != null) && opencloseDoor.open)
            {
                opencloseDoor.Close();
            }
            if ((opencloseDoorAnimation != null) && opencloseDoorAnimation.open)
            {
                opencloseDoorAnimation.Close();
            }
            if ((door != null) && door.doorOpen)
            {
                door.NPCInteract();
            }
        }
    }
}
