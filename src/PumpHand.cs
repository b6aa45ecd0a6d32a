/*
 * A fuel nozzle. The player takes it by holding E, it is carried as PumpHand.current, which
 * PlayerPicking positions, and OnActived attaches it to a car target. Start records the nozzle's
 * home position, rotation and parent. OnDeactived restores collisions between the car and the pump
 * and returns the nozzle home. A static list of enabled nozzles supports GetNearest, and Show/Hide
 * light up the nozzle and its prompt while it is targeted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using SUPERCharacter;
using EPOOutline;

public class PumpHand : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Home position recorded in Start. PlayerPicking releases the nozzle when the player is more
    /// than 8 units from it.
    /// </summary>
    [HideInInspector] public Vector3 baseNozzlePos;

    [HideInInspector] public Quaternion baseNozzleRot;

    [HideInInspector] public Transform baseNozzleParent;

    public Vector3 rotationOffset;
    /// <summary>
    /// The nozzle in the player's hand, or null.
    /// </summary>
    public static PumpHand current;
    /// <summary>
    /// True while the nozzle is attached to a car.
    /// </summary>
    public bool activated;
    /// <summary>
    /// Kept up to date by OnEnable and OnDisable, so it lists only enabled nozzles.
    /// </summary>
    public static List<PumpHand> PumpHands = new List<PumpHand>();

    public StationCar stationCar;

    public GasPump gasPump;

    public static PumpHand GetNearest(Vector3 p)
    {
        PumpHand result = null;
        // Considers only nozzles within 6 units that are neither attached nor held. Example: free
        // nozzles at 3 and 5 units give the one at 3.
        float min = 6;
        foreach (PumpHand pumpHand in PumpHands)
        {
            float d = Vector3.Distance(p, pumpHand.transform.position);
            if (d < min && !pumpHand.activated && current != pumpHand)
            {
                result = pumpHand;
                min = d;
            }
        }



        return result;
    }

    public void OnActived(Transform target, StationCar stationCar, bool fromPlayer = true)
    {
        transform.position = target.position;
        transform.rotation = target.rotation * Quaternion.Euler(rotationOffset);
        // The nozzle snaps to the target first, and keeping the world pose when parenting holds
        // that placement.
        transform.SetParent(target, true);
        if (fromPlayer)
        {
            // Only a call from the player clears the held reference; otherwise current is left as
            // it is.
            current = null;
        }
        activated = true;
        this.stationCar = stationCar;
        TutorialManager.instance.Complete(TutorialType.PutPumpToVehicle);

        if (gasPump && target.GetComponentInParent<Rigidbody>())
        {
            // Every collider under the car's Rigidbody stops colliding with every collider of the
            // pump.
            foreach(Collider x in target.GetComponentInParent<Rigidbody>().GetComponentsInChildren<Collider>())
            {
                foreach(Collider y in gasPump.GetComponentsInChildren<Collider>())
                {
                    Physics.IgnoreCollision(x, y, true);
                }
            }
        }
    }

    public void OnDeactived(bool fromPlayer = false)
    {
        // Uses the current parent to find the car, so it must run before the nozzle is parented
        // back home.
        if (gasPump && transform.parent && transform.parent.GetComponentInParent<Rigidbody>())
        {
            foreach (Collider x in transform.parent.GetComponentInParent<Rigidbody>().GetComponentsInChildren<Collider>())
            {
                foreach (Collider y in gasPump.GetComponentsInChildren<Collider>())
                {
                    Physics.IgnoreCollision(x, y, false);
                }
            }
        }
        transform.position = baseNozzlePos;
        transform.rotation = baseNozzleRot;
        transform.SetParent(baseNozzleParent, true);
        if (fromPlayer)
        {
            current = null;
        }
        activated = false;
        stationCar = null;

        if (baseNozzleParent && baseNozzleParent.GetComponentInChildren<Rope.RopeController>())
        {
            // Passes the current time to the rope controller's forceRefreshTimer.
            baseNozzleParent.GetComponentInChildren<Rope.RopeController>().forceRefreshTimer = Time.time;
        }
    }
    private void Start()
    {
        baseNozzlePos = transform.position;
        baseNozzleRot = transform.rotation;
        baseNozzleParent = transform.parent;
        outlinable = GetComponent<Outlinable>();
        outlinable.enabled = false;

        gasPump = GetComponentInParent<GasPump>();
        gameObject.layer = 23;

        // Hooks the TakePump tutorial highlight, and turns the outline on at once if that tutorial
        // is already active.
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.TakePump).OnStartAction += OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.TakePump).OnCompleteAction += OnTutorialComplete;
            if (TutorialManager.instance.IsActive(TutorialType.TakePump))
            {
                OnTutorialStart();
            }
        }

    }
    private void Update()
    {
        // Every 60 frames, an attached nozzle whose pump no longer exists destroys itself.
        if (activated && Time.frameCount % 60 == 0 && !gasPump)
        {
            Destroy(gameObject);
        }
    }
    private void OnEnable()
    {
        PumpHands.Add(this);
    }
    private void OnDisable()
    {
        PumpHands.Remove(this);
    }

    void OnTutorialStart()
    {
        GetComponent<Outlinable>().enabled = true;

    }
    void OnTutorialComplete()
    {
        GetComponent<Outlinable>().enabled = false;
    }
    private void OnDestroy()
    {
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.TakePump).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.TakePump).OnCompleteAction -= OnTutorialComplete;
        }
    }

    Outlinable outlinable;

    /// <summary>
    /// Hold progress from 0 to 1; the take succeeds at 1.
    /// </summary>
    float t = 0;
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Usable when enabled, with no nozzle and no equipment in hand, no car or a car needing no
        // more fuel, and the WaitForCustomer tutorial not active.
        return (enabled && current == null && PlayerEquipment.instance.current < 0 &&
                (stationCar == null || stationCar.requiredFuel <= 0) && !TutorialManager.instance.IsActive(TutorialType.WaitForCustomer));
    }

    public void Interact()
    {
        if (current == null && PlayerEquipment.instance.current < 0)
        {
            if (stationCar == null || stationCar.requiredFuel <= 0)
            {
                StartCoroutine(Hold());
            }
        }
    }



    IEnumerator Hold()
    {
        t = 0;
        // Fills at (Working Speed level + 1) per second; at level 1 the hold takes 0.5 s. Letting
        // go of E ends the loop early.
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1 * (UpgradeManager.instance.GetUpgradeLevel("Working Speed") + 1);
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        // The slider is reset whether or not the hold finished.
        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1)
        {
            // Taken off a car: its collisions with the pump come back before the nozzle leaves it.
            if (activated) OnDeactived();
            // Unparented so the nozzle follows the hold point freely.
            transform.SetParent(null, true);
            current = this;
            activated = false;
            // Completes TakePumpFromVehicle when it is the active tutorial, and TakePump
            // otherwise.
            if (TutorialManager.instance.IsActive(TutorialType.TakePumpFromVehicle))
            {
                TutorialManager.instance.Complete(TutorialType.TakePumpFromVehicle);
            }
            else
            {
                TutorialManager.instance.Complete(TutorialType.TakePump);
            }
            SoundManager.instance.PlaySound(SoundManager.SoundType.Pick);
        }
    }



    #region InteractHandler

    public void Show()
    {
        // The prompt fills in the key name, "E".
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Take"), InteractKey().ToString());

        GetComponent<Outlinable>().enabled = true;
        // Repeated Show calls keep pushing Hide 0.1 s later, so the prompt and outline clear 0.1 s
        // after targeting stops.
        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {

        UIManager.instance.interactText.text = "";
        GetComponent<Outlinable>().enabled = false;
    }
    #endregion
}
