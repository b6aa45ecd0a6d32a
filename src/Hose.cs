/*
 * Sprays water while the left mouse button is held and HasWaterBill is false. Each frame it plays
 * the effects, adds water usage and casts a 6-unit ray from the screen centre. A car not in the
 * Clearing state gets a throttled "can't be done here" notice and nothing else. Otherwise the hit
 * can water a car, clean a Cleanable, and reduce the nearest fire. Failing a fire, it removes foam
 * or dirt from a Dirtyness, a car or a toilet, paying money once a Dirtyness is fully clear.
 * Releasing stops emission and sound.
 */
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class Hose : MonoBehaviour
{
    public Animator animator;

    public ParticleSystem particle;

    public LayerMask layerToHit;

    private bool playing;

    private AudioSource audioSource;

    /// <summary>
    /// Static, so the 3-second notification throttle is shared by every hose.
    /// </summary>
    public static float lastNotifyTime;

    private void Awake()
    {
        animator = GetComponentInParent<Animator>();
        audioSource = GetComponent<AudioSource>();
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.Mouse0) && !BillsManager.instance.HasWaterBill())
        {
            animator.SetBool("Using", true);
            if (!particle.isPlaying)
            {
                particle.Play(withChildren: true);
                audioSource.Play();
            }
            // Stopping uses StopEmitting, so old particles can still be alive. On the first frame
            // of a new spray they are cleared.
            if (!playing && particle.particleCount > 0)
            {
                particle.Clear(withChildren: true);
            }
            playing = true;
            // Usage grows by 1 per second held, whether or not anything is hit.
            BillsManager.instance.waterUsage += Time.deltaTime * 1f;
            if (!Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 10f)), out var hitInfo, 6f, layerToHit))
            {
                // Equipment wear still applies when the ray hits nothing.
                if (PlayerEquipment.instance.GetCurrent())
                {
                    PlayerEquipment.instance.GetCurrent().OnUse(Time.deltaTime * 0.2f);
                }
                return;
            }
            StationCar car = hitInfo.collider.GetComponentInParent<StationCar>();
            // This branch returns before the wear call at the end, so that frame costs no
            // equipment wear.
            if (car && car.stationCarStatus != StationCarStatus.Clearing)
            {
                if (Time.time > lastNotifyTime + 3f)
                {
                    lastNotifyTime = Time.time;
                    Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Can't Be Done Here"), NotificationType.Normal);
                }
                return;
            }
            else
            {
                if (car)
                {
                    // Adds 0.2 per second of spraying.
                    car.wateredAmount += Time.deltaTime * 0.2f;
                }
                if (hitInfo.collider.GetComponent<Cleanable>())
                {
                    hitInfo.collider.GetComponent<Cleanable>().OnClean(0.1f);
                }
                // A fire near the hit point takes priority. While one is found, no Dirtyness, car
                // or toilet cleaning happens that frame.
                Fire nearest = Fire.GetNearest(hitInfo.point, 6f, 0f);
                if (nearest)
                {
                    // Fire drops 0.3 per second, so a fireAmount of 1 would take about 3.3 seconds
                    // to put out.
                    nearest.fireAmount -= Time.deltaTime * 0.3f;
                    if (nearest.fireAmount <= 0f)
                    {
                        Destroy(nearest.gameObject);
                    }
                }
                else if (hitInfo.collider.GetComponentInParent<Dirtyness>())
                {
                    // With foam near the hit point, one foam object is removed per frame and dirt
                    // drops by 0.5, and the reward is 10 to 19. Without foam, dirt drops by 0.02
                    // and the reward is 2 to 9 (the integer Range excludes its upper bound).
                    if (hitInfo.collider.GetComponentInParent<Dirtyness>().HasNearest(hitInfo.point))
                    {
                        GameObject nearestFoam = hitInfo.collider.GetComponentInParent<Dirtyness>().GetNearest(hitInfo.point);
                        if (hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects.Contains(nearestFoam))
                        {
                            hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects.Remove(nearestFoam);
                        }
                        Destroy(nearestFoam);
                        hitInfo.collider.GetComponentInParent<Dirtyness>().OnChanged(hitInfo.point, decrease: true, 0.5f);
                        if (hitInfo.collider.GetComponentInParent<Dirtyness>().AllClear())
                        {
                            // Once fully clear, the remaining foam particle systems are stopped
                            // and the list is emptied. Clearing CanTakeMoneyForClear means the
                            // reward is paid only once.
                            foreach (GameObject foamObject in hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects)
                            {
                                if (foamObject.GetComponent<ParticleSystem>())
                                {
                                    foamObject.GetComponent<ParticleSystem>().Stop();
                                }
                            }
                            hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects.Clear();
                            if (hitInfo.collider.GetComponentInParent<Dirtyness>().CanTakeMoneyForClear)
                            {
                                hitInfo.collider.GetComponentInParent<Dirtyness>().CanTakeMoneyForClear = false;
                                MoneyUI.instance.AddMoney(Random.Range(10, 20));
                            }
                        }
                    }
                    else
                    {
                        hitInfo.collider.GetComponentInParent<Dirtyness>().OnChanged(hitInfo.point, decrease: true, 0.02f);
                        if (hitInfo.collider.GetComponentInParent<Dirtyness>().AllClear())
                        {
                            foreach (GameObject foamObject in hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects)
                            {
                                if (foamObject.GetComponent<ParticleSystem>())
                                {
                                    foamObject.GetComponent<ParticleSystem>().Stop();
                                }
                            }
                            hitInfo.collider.GetComponentInParent<Dirtyness>().foamObjects.Clear();
                            if (hitInfo.collider.GetComponentInParent<Dirtyness>().CanTakeMoneyForClear)
                            {
                                hitInfo.collider.GetComponentInParent<Dirtyness>().CanTakeMoneyForClear = false;
                                MoneyUI.instance.AddMoney(Random.Range(2, 10));
                            }
                        }
                    }
                }
                else if (car)
                {
                    // The car's own dirtiness is used only when the hit collider has no Dirtyness
                    // parent.
                    car.dirtyness.OnChanged(hitInfo.point, decrease: true, 0.01f);
                }
                else if (hitInfo.collider.GetComponentInParent<Toilet>())
                {
                    hitInfo.collider.GetComponentInParent<Toilet>().dirtyness.OnChanged(hitInfo.point, decrease: true, 0.02f);
                }
            }
            if (PlayerEquipment.instance.GetCurrent())
            {
                PlayerEquipment.instance.GetCurrent().OnUse(Time.deltaTime * 0.2f);
            }
        }
        else
        {
            // Also runs when the water bill blocks use. Emission stops but existing particles
            // finish, and playing resets so the next spray clears them.
            animator.SetBool("Using", false);
            if (!particle.isStopped)
            {
                particle.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
                audioSource.Stop();
            }
            playing = false;
        }
    }
}
