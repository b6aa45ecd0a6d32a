/*
 * A fuel delivery vehicle that drives in on the Car base movement and waits idle at the station.
 * Initialize must run first: it wires the enter and exit points from the StationManager and makes
 * this car the static instance. On arrival its outline lights. Either the player holding E or a
 * worker then adds orderAmount to the station fuel and sends the car away. WorstCaseScenario also
 * credits the order unless the car is already exiting. The InteractWithFuelVehicle tutorial step
 * toggles the outline through its start and complete events.
 */
using System.Collections;
using System.Collections.Generic;
using SUPERCharacter;
using UnityEngine;
using Group3d.Notifications;
using UnityEngine.Localization.Settings;
using EPOOutline;

public class FuelCar : Car, IInteractable, NPCIInteractable
{
    public StationManager stationManager;
    public float orderAmount;
    public static FuelCar instance;
    public Transform navmeshPosition;
    private Worker _assignedWorker;
    public Worker AssignedWorker
    {
        get
        {
            return _assignedWorker;
        }
        set
        {
            _assignedWorker = value;
        }
    }

    Outlinable bodyOutline;
    public void Initialize(StationManager stationManager, float orderAmount)
    {
        this.stationManager = stationManager;
        this.orderAmount = orderAmount;
        enterTransform = stationManager.fuelCarEnter;
        exitTransform = stationManager.fuelCarExit;
        // The car drives to the first child of the enter point.
        targetTransform = enterTransform.GetChild(0);
        // Only the last initialized fuel car is kept; it is cleared when that car is disabled or
        // the player finishes unloading.
        instance = this;
        AssignedWorker = null;
    }

    public override void Start()
    {
        base.Start();
        bodyOutline = GetComponent<Outlinable>();
        // Subscribes to the tutorial events; if the step is already active, its start event has
        // passed, so the outline is lit directly.
        if (TutorialManager.instance != null)
        {
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithFuelVehicle).OnStartAction += OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithFuelVehicle).OnCompleteAction += OnTutorialComplete;
            if (TutorialManager.instance.IsActive(TutorialType.InteractWithFuelVehicle))
            {
                OnTutorialStart();
            }
        }
    }

    private void OnDisable()
    {
        if (instance == this) instance = null;
    }

    private void OnDestroy()
    {
        if (TutorialManager.instance != null)
        {
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithFuelVehicle).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithFuelVehicle).OnCompleteAction -= OnTutorialComplete;
        }
    }

    void OnTutorialStart()
    {
        if (bodyOutline)
        {
            bodyOutline.enabled = true;
        }
    }

    void OnTutorialComplete()
    {
        if (bodyOutline)
        {
            bodyOutline.enabled = false;
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Only an idle car can be unloaded, by the player or by a worker.
        return enabled && carStatus == CarStatus.Idle;
    }

    public void Interact()
    {
        if (carStatus == CarStatus.Idle)
        {
            StartCoroutine(Hold());
        }
    }
    float t;
    IEnumerator Hold()
    {
        t = 0;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            // 0.6 per second, so a full hold takes about 1.67 s; releasing E early ends with
            // nothing credited, and the next hold restarts from 0.
            t += Time.deltaTime * 0.6f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;
        // A worker may have unloaded the car during the hold; it is then already leaving.
        if (t >= 1 && carStatus == CarStatus.Idle)
        {
            stationManager.fuel += orderAmount;
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Fuel Tank Filled"));
            GetComponent<Outlinable>().enabled = false;
            SoundManager.instance.PlaySound(SoundManager.SoundType.FuelCarComplete, 1);
            if (TutorialManager.instance != null)
                TutorialManager.instance.Complete(TutorialType.InteractWithFuelVehicle);
            Exit();
            // Clears the static reference once the player has unloaded.
            instance = null;
        }
    }

    public bool NPCCanInteract()
    {
        return Usable();
    }

    /// <summary>
    /// Credits the same fuel as the player path but sends no notification or sound and leaves
    /// instance as it is.
    /// </summary>
    public void NPCInteract()
    {
        stationManager.fuel += orderAmount;
        if (TutorialManager.instance != null)
            TutorialManager.instance.Complete(TutorialType.InteractWithFuelVehicle);
        GetComponent<Outlinable>().enabled = false;
        Exit();
        AssignedWorker = null;
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Complete"), InteractKey().ToString());
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    public override void OnEnterComplete()
    {
        base.OnEnterComplete();
        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Fuel Tank Reached To Station"));
        GetComponent<Outlinable>().enabled = true;
    }

    public override void WorstCaseScenario()
    {
        base.WorstCaseScenario();
        // Credits the order unless the status is Exiting.
        if (stationManager != null && carStatus != CarStatus.Exiting)
        {
            stationManager.fuel += orderAmount;
        }
    }
}
