/*
 * Drives a police officer with a NavMeshAgent. Initialize sends it to a shelf's navigation point.
 * On arrival it stops for 6 s with an emote, then removes and counts every "Drug" item on every
 * shelf of the station. A coroutine then applies a fine and sends notices, walks the officer to
 * the nearest station's customer spawn point and destroys it there. Update carries out the two
 * one-shot callbacks, and ragdolling the officer fines the player.
 */
using Group3d.Notifications;
using SlimUI.ModernMenu;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class Police : MonoBehaviour
{
    private Animator animator;

    private NavMeshAgent navMeshAgent;

    /// <summary>
    /// A one-shot callback: Update runs it on arrival and then clears it.
    /// </summary>
    private Action OnDestinationReached;

    /// <summary>
    /// Runs when the stop countdown reaches zero.
    /// </summary>
    private Action OnStopTimeFinished;

    private float stopTime;
    public TextMeshProUGUI nameText;
    private void Awake()
    {
        animator = GetComponent<Animator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
    }
    private void OnEnable()
    {
        if (nameText && ExampleIRCListener.instance)
        {
            var chatter = ExampleIRCListener.instance.GetRandomPoliceChatter();
            // A viewer's display name is shown only when the Twitch option is on and a chatter was
            // returned.
            if (UISettingsManager.twitchActive && chatter != null)
            {
                nameText.transform.parent.gameObject.SetActive(true);
                nameText.text = chatter.tags.displayName;
            }
            else
            {
                nameText.transform.parent.gameObject.SetActive(false);
                // Empty text means there is no viewer name, and later messages choose their
                // non-viewer wording from that.
                nameText.text = "";
            }
        }

    }
    private void Start()
    {
        // Each ragdoll event adds a 350 Penalty bill. The viewer version of the message receives
        // the name as its first format argument.
        GetComponentInChildren<Ragdollable>().OnRagdollAction += delegate
        {
            BillsManager.instance.OnBill(BillsManager.BillType.Penalty, 350);
            if (nameText.text.Length > 0)
            {
                string msg = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You attacked the viewer police!");
                Notifications.Send(string.Format(msg, nameText.text));
            }
            else Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You attacked the police!"));
        };
    }
    public void Initialize(StationManager stationManager)
    {
        try
        {
            Vector3 position = Vector3.zero;
            foreach (Shelf shelf in stationManager.shelves)
            {
                // Vector3.zero means "no position", and the loop keeps the last shelf that has
                // one.
                if (shelf.NavmeshPosition() != Vector3.zero)
                {
                    position = shelf.NavmeshPosition();
                }
            }
            // Update does nothing while the agent is disabled, so the officer starts acting from
            // here.
            navMeshAgent.enabled = true;
            if (position != Vector3.zero)
            {
                OnDestinationReached = delegate
                {
                    // isStopped switches Update from checking for arrival to counting down
                    // stopTime.
                    navMeshAgent.isStopped = true;
                    stopTime = 6;
                    animator.SetInteger("EmoteIndex",7);
                    animator.SetTrigger("Emote");
                    SoundManager.instance.PlaySound(SoundManager.SoundType.Police, transform.position + Vector3.up);
                    OnStopTimeFinished = delegate
                    {
                        int drugCount = 0;
                        // Clears drugs from every shelf of the station, not only the one the
                        // officer walked to.
                        foreach (Shelf shelf in stationManager.shelves)
                        {
                            foreach (string product in shelf.groceryObjects)
                            {
                                if (product == "Drug")
                                {
                                    drugCount++;
                                }
                            }
                            shelf.groceryObjects.RemoveAll(x => x == "Drug");
                            shelf.UpdateVisuals();
                        }
                        StartCoroutine(OnDrugSearchProcessEnded(drugCount));
                    };
                };
                navMeshAgent.SetDestination(position);
            }
            else
            {
                // With no shelf position, the officer is removed at once.
                Destroy(gameObject);
            }
        }
        catch
        {
            // Any exception during setup, such as a null stationManager, also removes the officer.
            Destroy(gameObject);
        }
    }
    IEnumerator OnDrugSearchProcessEnded(int count)
    {
        // The 200 fine is fixed whatever the count. The viewer message receives the count as {0}
        // and the name as {1}. There is a 4 s pause before leaving; with nothing found, the
        // officer leaves at once.
        if (count > 0)
        {
            animator.SetInteger("EmoteIndex", 8);
            animator.SetTrigger("Emote");
            if (nameText.text.Length > 0)
            {
                string msg = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Drug Found By Viewer");
                {
                    Notifications.Send(string.Format(msg, count, nameText.text));
                }
            }
            else
            {
                string msg = LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Drug Found");
                Notifications.Send(string.Format(msg, count));
            }
            BillsManager.instance.OnBill(BillsManager.BillType.Penalty, 200);
            AchievementManager.instance.SetAchievement("Police Caught");
            SoundManager.instance.PlaySound(SoundManager.SoundType.PoliceFoundDrug, transform.position + Vector3.up);
            yield return new WaitForSeconds(4);
        }
        else
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Found nothing illegal"));
        }
        // Movement resumes, and the new arrival callback destroys the officer when it reaches the
        // spawn point.
        navMeshAgent.isStopped = false;
        OnDestinationReached = delegate
        {
            Destroy(gameObject);
        };
        // Heads for the customer spawn point of the station nearest the officer's current
        // position, with 1000f passed as the range.
        navMeshAgent.SetDestination(StationManager.GetNearest(transform.position, 1000f).customerSpawnPointReference.position);
    }

    private void Update()
    {
        if (!navMeshAgent || !navMeshAgent.enabled) return;
        if (navMeshAgent.isStopped)
        {
            // While stopped, only the countdown runs; once stopTime is 0 or less, nothing more
            // happens until the agent moves again.
            if (stopTime > 0)
            {
                stopTime -= Time.deltaTime;
                if (stopTime <= 0)
                {
                    // Fires once, because stopTime is no longer above zero afterwards.
                    OnStopTimeFinished();
                }
            }
        }
        else if (navMeshAgent.hasPath && !navMeshAgent.pathPending && navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance)
        {
            if (OnDestinationReached != null)
            {
                OnDestinationReached();
                OnDestinationReached = null;
                // On the arrival frame, the animator update below is skipped.
                return;
            }
        }
        // Idle plays when the agent is stopped or moving slower than 0.2 units/s.
        animator.SetBool("Idle", navMeshAgent.isStopped || navMeshAgent.velocity.magnitude < 0.2f);
    }
}
