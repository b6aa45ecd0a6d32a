/*
 * Periodically tries to send a thief after the object it sits on. While thieves are enabled in
 * settings, Update calls CallThief once per interval. The interval is 120 seconds, 40 during the
 * MoreThief event, or 10 when GameManager.cracked is set. A thief spawns at the nearest station's
 * customer spawn point only if no thief exists, the object is within 15 units of that station's
 * order spawn point and the tutorial is done. A security camera within 16 units blocks the spawn,
 * but only while HasElectricBill returns false.
 */
using UnityEngine;
using SlimUI.ModernMenu;

public class Stolenable : MonoBehaviour
{
    private float stolenableRange = 15;
    private float delay = 120;

    private float lastCheckTime;
    private void OnEnable()
    {
        // Restarting the timer here means a freshly enabled object waits a full interval before
        // its first attempt.
        lastCheckTime = Time.time;
    }

    bool IsOutside()
    {
        // Returns true when the object lies within 15 units of the nearest station's order spawn
        // point.
        return Vector3.Distance(transform.position, StationManager.GetNearest(transform.position, Mathf.Infinity).orderSpawnPointReference.position) <
               stolenableRange;
    }

    private void Update()
    {
        if (!UISettingsManager.thief) return;
        float value = delay;
        if (EventManager.instance.IsEventActive(EventManager.EventType.MoreThief))
        {
            value = delay / 3;            
        }

        if (GameManager.cracked)
        {
            value = 10;
        }
        
        if (Time.time > lastCheckTime + value)
        {
            lastCheckTime = Time.time;
            CallThief();
        }
    }

    void CallThief()
    {
        bool isNearSecuirtyCamera = !BillsManager.instance.HasElectricBill() &&
                                    SecurityCamera.GetNearest(transform.position, stolenableRange + 1) != null;
        bool targetBool = Thief.thief == null && IsOutside() && TutorialManager.instance.IsCompleted();

        // With cracked set, every attempt spawns a thief, regardless of cameras, an existing
        // thief, distance or the tutorial.
        if (GameManager.cracked)
        {
            isNearSecuirtyCamera = false;
            targetBool = true;
        }
        if (targetBool && !isNearSecuirtyCamera)
        {
            var targetSpawnPoint = StationManager.GetNearest(transform.position, Mathf.Infinity).customerSpawnPointReference;
            GameManager.instance
                .Spawn(GameManager.instance.thief, targetSpawnPoint.position,
                    targetSpawnPoint.rotation).GetComponent<Thief>().Initialize(this);
        }
    }
}
