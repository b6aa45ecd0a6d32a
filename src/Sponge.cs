/*
 * While the left mouse button is held, scrubs whatever is under the screen centre, drives the
 * sponge animation and wears the held equipment. A 4-unit raycast picks the target. A station car
 * that is not clearing is refused with a throttled notice. Otherwise a Dirtyness component first
 * gets foam, then gets cleaned, and pays a one-time reward when fully clear. Failing that, a car's
 * or toilet's own dirtiness is lowered.
 */
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Sponge : MonoBehaviour
{
    public Animator animator;
    public LayerMask layerToHit;
    public GameObject foamObject;
    /// <summary>
    /// Static, so the 3-second notice throttle is shared by every sponge.
    /// </summary>
    public static float lastNotifyTime;

    private void Awake()
    {
        animator = GetComponentInParent<Animator>();
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.Mouse0))
        {
            animator.SetBool("Using", true);
            if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 10f)),
                out var hitInfo, 4f, layerToHit, QueryTriggerInteraction.Ignore))
            {
                var car = hitInfo.collider.GetComponentInParent<StationCar>();
                if (car &&
                    car.stationCarStatus != StationCarStatus.Clearing)
                {
                    if (Time.time > lastNotifyTime + 3f)
                    {
                        lastNotifyTime = Time.time;
                        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Can't Be Done Here"));
                    }

                    // Returning here also skips the equipment wear at the end of the method.
                    return;
                }
                if (hitInfo.collider.GetComponentInParent<Dirtyness>())
                {
                    // While HasNearest is false for the hit point, a foam object is spawned,
                    // parented to the hit collider and recorded; cleaning at 0.02 happens only
                    // where it is true.
                    if (!hitInfo.collider.GetComponentInParent<Dirtyness>().HasNearest(hitInfo.point))
                    {
                        var foam = Instantiate(foamObject, hitInfo.point,
                            Quaternion.LookRotation(hitInfo.normal), hitInfo.collider.transform);
                        hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects.Add(foam);
                    }
                    else
                    {
                        hitInfo.collider.GetComponentInParent<Dirtyness>().OnChanged(hitInfo.point, decrease: true, 0.02f);
                        if (hitInfo.collider.GetComponentInParent<Dirtyness>().AllClear())
                        {
                            hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects.Clear();
                            // The flag lets the reward pay once until it is set again; integer
                            // Random.Range gives 2 to 9.
                            if (hitInfo.collider.GetComponentInParent<Dirtyness>().CanTakeMoneyForClear)
                            {
                                hitInfo.collider.GetComponentInParent<Dirtyness>().CanTakeMoneyForClear = false;
                                MoneyUI.instance.AddMoney(Random.Range(2, 10), 1f);
                            }
                        }
                    }
                }
                else if (car)
                {
                    car.dirtyness.OnChanged(hitInfo.point, decrease: true, 0.01f);
                }
                else if (hitInfo.collider.GetComponentInParent<Toilet>())
                {
                    hitInfo.collider.GetComponentInParent<Toilet>().dirtyness.OnChanged(hitInfo.point, decrease: true, 0.02f);
                }
            }

            if (PlayerEquipment.instance.GetCurrent())
                PlayerEquipment.instance.GetCurrent().OnUse(Time.deltaTime * 0.4f);
        }
        else
        {
            animator.SetBool("Using", false);
        }
    }
}
