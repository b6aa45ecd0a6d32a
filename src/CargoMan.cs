/*
 * Runs a delivery worker that carries a box from where it was enabled to a station's order spawn
 * point, drops the ordered goods, walks back, and deactivates itself. OnEnable records the start
 * position, resets the carry state and registers the worker in cargoMans. Initialize must follow,
 * since it uses the agent fetched there and builds the chain of callbacks. Update drives that
 * chain: arrival fires OnDestinationReached once, and the countdown of stopTime fires
 * OnStopTimeFinished. Being knocked into ragdoll drops the goods where the box is and posts a
 * rating; the completed flag keeps the goods to one spawn per trip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
public class CargoMan : MonoBehaviour
{
    private Animator animator;
    /// <summary>
    /// These callbacks are replaced as the trip moves from walking out, to pausing, to returning.
    /// </summary>
    private Action OnDestinationReached;
    private Action OnStopTimeFinished;
    private float stopTime;
    private NavMeshAgent navMeshAgent;
    private Vector3 startPos;
    public Order order;
    public int orderAmount;
    public GameObject boxVisual;
    private bool completed;
    private StationManager toStation;
    private float layerWeight;
    private Material iconMaterial;
    private void OnEnable()
    {
        this.animator = base.GetComponent<Animator>();
        this.navMeshAgent = base.GetComponent<NavMeshAgent>();
        // Return target: the position held when the object was enabled.
        this.startPos = base.transform.position;
        this.animator.SetBool("Carrying", true);
        this.boxVisual.SetActive(true);
        this.completed = false;
        CargoMan.cargoMans.Add(this);
    }
    private void OnDisable()
    {
        CargoMan.cargoMans.Remove(this);
    }
    private void Start()
    {
        // SpawnBox(false) drops the goods at the carried box's position. If the box was already
        // delivered, completed makes this a no-op, but the rating is still posted.
        base.GetComponentInChildren<Ragdollable>().OnRagdollAction += delegate ()
        {
            this.SpawnBox(false);
            Rating rating = new Rating();
            rating.from = "Zonama";
            rating.message = "Bastard beat me";
            rating.exp = 0;
            rating.ratingAmount = 0;
            ReputationManager.instance.OnRating(rating);
        };
    }
    public void Initialize(StationManager station, Order order, int amount)
    {
        this.order = order;
        this.orderAmount = amount;
        this.toStation = station;
        // Captured by the closures below, so the worker faces this point on arrival.
        Vector3 pos = this.toStation.orderSpawnPointReference.position;
        // A missing icon child, renderer or order icon is swallowed, and the box keeps its current
        // material.
        try
        {
            Transform icon = this.boxVisual.transform.Find("SM_CargoBox_Icon");
            // A copy, so that setting the texture does not change the shared material used by
            // other boxes.
            Material material = new Material(icon.GetComponent<MeshRenderer>().sharedMaterial);
            material.SetTexture("_BaseMap", this.order.icon.texture);
            icon.GetComponent<MeshRenderer>().sharedMaterial = material;
            // The previous trip's copy is released, so a pooled worker keeps only one.
            Destroy(iconMaterial);
            iconMaterial = material;
        }
        catch
        {
        }
        this.navMeshAgent.enabled = true;
        // With zanamaExtra the worker runs at 3.5 instead of 1.9, pauses 0.5 s instead of 2.4 s,
        // and skips the emote and sound.
        if (OrderManager.instance.zanamaExtra)
        {
            this.animator.SetBool("Run", true);
            this.navMeshAgent.speed = 3.5f;
        }
        else
        {
            this.animator.SetBool("Run", false);
            this.navMeshAgent.speed = 1.9f;
        }
        Action returnToStart = null;
        Action leaveScene = null;
        // Example without zanamaExtra: on arrival it stops and faces the spawn point, spawns the
        // goods after 0.75 s, waits 2.4 s, walks back to startPos, and deactivates on arrival.
        this.OnDestinationReached = delegate()
        {
            this.animator.SetBool("Carrying", false);
            this.navMeshAgent.isStopped = true;
            // Flattened to the horizontal plane, so LookRotation only turns the worker about its
            // vertical axis.
            Vector3 forward = new Vector3(pos.x, 0f, pos.z) - new Vector3(base.transform.position.x, 0f, base.transform.position.z);
            forward.y = 0f;
            base.transform.rotation = Quaternion.LookRotation(forward);
            this.stopTime = 0.75f;
            float wTime = 0.5f;
            if (!OrderManager.instance.zanamaExtra)
            {
                wTime = 2.4f;
                this.animator.SetInteger("EmoteIndex", 18);
                this.animator.SetTrigger("Emote");
                SoundManager.instance.PlaySound(SoundManager.SoundType.CargoMan, base.transform.position, 1f);
            }
            this.OnStopTimeFinished = delegate ()
            {
                this.SpawnBox(true);
                this.stopTime = wTime;
                Action onStopTimeFinished;
                // returnToStart and leaveScene are built only once per Initialize and reused from
                // these locals.
                if ((onStopTimeFinished = returnToStart) == null)
                {
                    onStopTimeFinished = (returnToStart = delegate ()
                    {
                        this.navMeshAgent.isStopped = false;
                        Action onDestinationReached;
                        if ((onDestinationReached = leaveScene) == null)
                        {
                            onDestinationReached = (leaveScene = delegate ()
                            {
                                // Nulling the agent makes Update skip all work; OnEnable fetches
                                // it again when the object is enabled next.
                                this.navMeshAgent = null;
                                base.gameObject.SetActive(false);
                            });
                        }
                        this.OnDestinationReached = onDestinationReached;
                        this.navMeshAgent.SetDestination(this.startPos);
                    });
                }
                this.OnStopTimeFinished = onStopTimeFinished;
            };
        };
        this.navMeshAgent.SetDestination(pos);
    }
    private void SpawnBox(bool toSpawnPoint)
    {
        if (this.completed)
        {
            return;
        }
        this.completed = true;
        // true uses the station's spawn point, and false (the ragdoll case) uses where the carried
        // box is.
        Transform spawnPoint = toSpawnPoint ? this.toStation.orderSpawnPointReference : this.boxVisual.transform;
        this.boxVisual.SetActive(false);
        if (this.order.buildingPart)
        {
            // One box per unit, so an amount of 3 spawns 3 boxes.
            for (int i = 0; i < this.orderAmount; i++)
            {
                GameObject box = Instantiate(GameManager.instance.cardboardBoxObject, spawnPoint.position, spawnPoint.rotation);
                box.AddComponent<Box>().Initialize(this.order, this.orderAmount);
                box.GetComponent<Pickable>().buildingPart = this.order.buildingPart;
                box.GetComponent<Pickable>().pickableName = this.order.buildingPart.GetGeneralSettings.Name;
            }
        }
        else
        {
            // Zero or a negative amount spawns the order's object directly, without a box.
            if (this.orderAmount > 0)
            {
                GameObject box = Instantiate(GameManager.instance.cardboardBoxObject, spawnPoint.position, spawnPoint.rotation);
                box.AddComponent<Box>().Initialize(this.order, this.orderAmount);
                box.GetComponent<Pickable>().pickableName = this.order.name;
                box.GetComponent<Pickable>().pickableType = PickableType.Placeable;
            }
            else
            {
                Instantiate(this.order.spawnObject, spawnPoint.position, spawnPoint.rotation);
            }
            if (this.order.name == "Cola")
            {
                TutorialManager.instance.Complete(TutorialType.WaitForColaOrder);
            }
        }
        // The arrival sound plays only when the camera is within 10 units.
        if (Vector3.Distance(Camera.main.transform.position, base.transform.position) < 10f)
        {
            SoundManager.instance.PlaySound(SoundManager.SoundType.OnOrderArrive, 1f);
        }
    }
    private void Update()
    {
        // Also true after leaveScene nulls the agent.
        bool agentOff = !navMeshAgent || !navMeshAgent.enabled;
        if (!agentOff)
        {
            // Eases the weight of layer 1 toward 0 while its state is tagged Idle, and toward 1
            // otherwise. At 60 fps each frame closes about a sixth of the gap.
            float target = (this.animator.GetCurrentAnimatorStateInfo(1).IsTag("Idle")) ? 0f : 1f;
            this.layerWeight = Mathf.Lerp(this.layerWeight, target, Time.deltaTime * 10f);
            this.animator.SetLayerWeight(1, this.layerWeight);
            if (this.navMeshAgent.isStopped)
            {
                // Counts down only while stopped. The callback fires once on crossing zero and may
                // set stopTime again for the next pause.
                if (this.stopTime > 0f)
                {
                    this.stopTime -= Time.deltaTime;
                    if (this.stopTime <= 0f)
                    {
                        Action onStopTimeFinished = this.OnStopTimeFinished;
                        if (onStopTimeFinished != null)
                        {
                            onStopTimeFinished();
                        }
                    }
                }
            }
            else if (this.navMeshAgent.hasPath && !this.navMeshAgent.pathPending && this.navMeshAgent.remainingDistance <= this.navMeshAgent.stoppingDistance)
            {
                if (this.OnDestinationReached != null)
                {
                    this.OnDestinationReached();
                    // Cleared so that arrival fires once; returnToStart assigns the next handler
                    // later. The return skips the Idle update for this frame.
                    this.OnDestinationReached = null;
                    return;
                }
            }
            // Idle is shown while stopped or moving slower than 0.2.
            this.animator.SetBool("Idle", (this.navMeshAgent.isStopped || this.navMeshAgent.velocity.magnitude < 0.2f));
        }
    }
    /// <summary>
    /// Holds each enabled worker; OnEnable and OnDisable keep it current.
    /// </summary>
    public static List<CargoMan> cargoMans = new List<CargoMan>();
}
