/*
 * Drives a thief NPC that walks to a box, pauses to grab it, then heads to the nearest station's
 * customer spawn point and destroys itself along with the box. Initialize chains the steps through
 * the OnDestinationReached and OnStopTimeFinished delegates, which Update fires when the
 * NavMeshAgent arrives or the pause timer runs out. The static thief field points at the active
 * thief from Initialize until that thief is disabled. Ragdolling the thief drops any carried box
 * back into the world, grants 5 exp and sends a notification. OnEnable labels the thief with a
 * random chat viewer's name when Twitch is active.
 */
using UnityEngine;
using UnityEngine.AI;
using TMPro;
using SlimUI.ModernMenu;
using UnityEngine.Localization.Settings;
using Group3d.Notifications;

public class Thief : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize; OnDisable clears it only when it still points at this instance, so
    /// disabling an older thief does not clear a newer one.
    /// </summary>
    public static Thief thief;

    Animator animator;
    NavMeshAgent navMeshAgent;
    /// <summary>
    /// Update calls this once on arrival and then sets it to null, so each stage must assign the
    /// next handler.
    /// </summary>
    System.Action OnDestinationReached;
    System.Action OnStopTimeFinished;
    float stopTime;
    public GameObject boxVisual;
    /// <summary>
    /// The real box, kept inactive while carried; boxVisual is shown on the thief in its place.
    /// </summary>
    Stolenable takenBox;
    public TextMeshProUGUI nameText;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        navMeshAgent = GetComponent<NavMeshAgent>();
    }

    private void OnEnable()
    {
        // With no viewer name the label is hidden and the text emptied; later notifications treat
        // empty text as a plain thief.
        if (nameText && ExampleIRCListener.instance)
        {
            Chatter chatter = ExampleIRCListener.instance.GetRandomThiefChatter();

            if(UISettingsManager.twitchActive && chatter != null)
            {
                nameText.transform.parent.gameObject.SetActive(true);
                nameText.text = chatter.tags.displayName;
            }
            else
            {
                nameText.transform.parent.gameObject.SetActive(false);
                nameText.text = "";
            }
        }
    }

    private void Start()
    {
        GetComponentInChildren<Ragdollable>().OnRagdollAction += delegate
        {
            if(takenBox)
            {
                // Both the Transform and the Rigidbody are moved, so the dropped box reappears at
                // the carried visual's spot rather than where it was taken.
                takenBox.transform.position = boxVisual.transform.position;
                takenBox.GetComponent<Rigidbody>().position = boxVisual.transform.position;
                takenBox.gameObject.SetActive(true);
                boxVisual.SetActive(false);
            }

            ReputationManager.instance.OnGainExp(5, "Right Behavior Point");

            if(nameText.text.Length > 0)
            {
                Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You got viewer!"), nameText.text));
            }
            else
            {
                Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "You got thief!"));
            }
        };
    }

    private void OnDisable()
    {
        if(thief == this)
        {
            thief = null;
        }
    }

    public void Initialize(Stolenable box)
    {
        thief = this;

        Vector3 destination = Vector3.zero;

        // Looks for a NavMesh point within 5 units of the box; if none is found, destination stays
        // zero and the thief destroys itself.
        if(NavMesh.SamplePosition(box.transform.position, out NavMeshHit hit, 5F, NavMesh.AllAreas))
        {
            destination = hit.position;
        }

        navMeshAgent.enabled = true;

        if (destination != Vector3.zero)
        {
            OnDestinationReached = delegate
            {
                navMeshAgent.isStopped = true;
                stopTime = 2.5F;

                OnStopTimeFinished = delegate
                {
                    navMeshAgent.isStopped = false;

                    // Takes the box only if it still exists, is under 7 units away and is not the
                    // one the player holds; otherwise the thief still walks off, empty-handed.
                    if (box && Vector3.Distance(box.transform.position, transform.position) < 7F && Pickable.current != box.GetComponent<Pickable>())
                    {
                        try
                        {
                            // Clones the icon material so only this visual shows the order's icon;
                            // if any lookup fails, the old icon stays and the steal goes on.
                            var material = new Material(boxVisual.transform.Find("SM_CargoBox_Icon").GetComponent<MeshRenderer>().sharedMaterial);
                            material.SetTexture("_BaseMap", box.GetComponent<Box>().order.icon.texture);
                            boxVisual.transform.Find("SM_CargoBox_Icon").GetComponent<MeshRenderer>().sharedMaterial = material;
                        }
                        catch
                        {

                        }

                        boxVisual.SetActive(true);
                        takenBox = box;
                        takenBox.gameObject.SetActive(false);
                        animator.SetLayerWeight(1, 1F);

                        if (UIManager.instance.nearestStation)
                        {
                            SoundManager.instance.PlaySound(SoundManager.SoundType.Haha);
                        }
                    }

                    // Set here, not inside the first arrival handler, because Update sets
                    // OnDestinationReached to null right after invoking it and would erase a
                    // handler assigned during that call.
                    OnDestinationReached = delegate
                    {
                        if (takenBox)
                        {
                            var itemOrder = takenBox.GetComponent<Box>();

                            if (itemOrder)
                            {
                                if (nameText.text.Length > 0)
                                {
                                    Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Thief viewer stole an item"), nameText.text, LocalizationSettings.StringDatabase.GetLocalizedString("Items", itemOrder.order.name)));
                                }
                                else
                                {
                                    Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "The thief stole an item"), LocalizationSettings.StringDatabase.GetLocalizedString("Items", itemOrder.order.name)));
                                }
                            }
                            else
                            {
                                if (nameText.text.Length > 0)
                                {
                                    Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Thief viewer stole an item"), nameText.text, takenBox.name));
                                }
                                else
                                {
                                    Notifications.Send(string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "The thief stole an item"), takenBox.name));
                                }
                            }

                            // The thief is destroyed on reaching the exit whether or not it
                            // carries a box.
                            Destroy(takenBox.gameObject);
                            AchievementManager.instance.SetAchievement("Get Robbed");
                        }

                        Destroy(gameObject);
                    };

                    navMeshAgent.SetDestination(StationManager.GetNearest(transform.position, 1000).customerSpawnPointReference.position);
                };

                animator.SetTrigger("Take");

            };

            navMeshAgent.SetDestination(destination);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        if (navMeshAgent == null || !navMeshAgent.enabled)
            return;

        if (navMeshAgent.isStopped)
        {
            // Counts down only while stopped; stopTime is left at or below zero, so
            // OnStopTimeFinished fires once per pause.
            if (stopTime > 0F)
            {
                stopTime -= Time.deltaTime;

                if (stopTime <= 0F)
                {
                    OnStopTimeFinished.Invoke();
                }
            }
        }
        else if (navMeshAgent.hasPath && !navMeshAgent.pathPending && navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance)
        {
            if (OnDestinationReached != null)
            {
                OnDestinationReached.Invoke();
                OnDestinationReached = null;
                return;
            }
        }

        // Idle when stopped or moving slower than 0.2 units per second.
        animator.SetBool("Idle", navMeshAgent.isStopped || navMeshAgent.velocity.magnitude < 0.2F);
    }
}
