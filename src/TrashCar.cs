/*
 * A car spawned for one station and one trash can; Initialize stores both, routes the car through
 * the station's enter and exit transforms and sets the static instance. When the car arrives, its
 * outline turns on and a notification is sent. While the car is Idle, the player can hold the key
 * for about 1.33 s, or a worker NPC can interact; both clear the can and send the car away with
 * Exit. The player path also completes the interact-with-trash-vehicle tutorial, whose start and
 * completion toggle the outline. WorstCaseScenario clears the can unless the car is already
 * exiting.
 */
using Group3d.Notifications;
using SUPERCharacter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using EPOOutline;

public class TrashCar : Car, IInteractable, NPCIInteractable
{
    public StationManager stationManager;
    public TrashCan trashCan;

    /// <summary>
    /// Set by Initialize and set back to null when the player's hold completes.
    /// </summary>
    public static TrashCar instance;

    private Outlinable bodyOutline;

    public Transform navmeshPosition;

    /// <summary>
    /// Worker assigned to this car; NPCInteract sets it back to null.
    /// </summary>
    private Worker _assignedWorker;
    public Worker AssignedWorker
    {
        get { return _assignedWorker; }
        set { _assignedWorker = value; }
    }

    public void Initialize(StationManager stationManager, TrashCan trashCan)
    {
        this.stationManager = stationManager;
        this.trashCan = trashCan;
        enterTransform = stationManager.trashCarEnter;
        exitTransform = stationManager.trashCarExit;
        // The car's first target is the first child of the station's enter transform.
        targetTransform = enterTransform.GetChild(0);

        instance = this;
    }

    public override void Start()
    {
        base.Start();

        bodyOutline = GetComponent<Outlinable>();

        // Tutorial hooks are only added when a TutorialManager exists.
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithTrashVehicle).OnStartAction += OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithTrashVehicle).OnCompleteAction += OnTutorialComplete;

            if (TutorialManager.instance.IsActive(TutorialType.InteractWithTrashVehicle))
            {
                OnTutorialStart();
            }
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

    private void OnDestroy()
    {
        if (TutorialManager.instance)
        {
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithTrashVehicle).OnStartAction -= OnTutorialStart;
            TutorialManager.instance.GetTutorial(TutorialType.InteractWithTrashVehicle).OnCompleteAction -= OnTutorialComplete;
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }



    public bool Usable()
    {
        // Interaction is only possible while the car is Idle.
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
        t = 0f;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            // Fills at 0.75 per second, so completing takes about 1.33 s of holding.
            t += Time.deltaTime * 0.75f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1)
        {
            trashCan.Clear();
            bodyOutline.enabled = false;
            TutorialManager.instance.Complete(TutorialType.InteractWithTrashVehicle);

            SoundManager.instance.PlaySound(SoundManager.SoundType.TrashCarInteract);

            // Clears the static reference before the car leaves.
            instance = null;
            Exit();


        }
    }

    public bool NPCCanInteract()
    {
        return Usable();
    }

    /// <summary>
    /// Clears and exits like the player path, but without the tutorial, the sound or resetting
    /// instance, and then releases the assigned worker.
    /// </summary>
    public void NPCInteract()
    {
        trashCan.Clear();
        bodyOutline.enabled = false;
        Exit();
        AssignedWorker = null;
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Complete"), InteractKey().ToString());
        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    public override void OnEnterComplete()
    {
        base.OnEnterComplete();
        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Trash Car Reached To Station"), NotificationType.Info, null);

        // The outline turns on when the car arrives, regardless of the tutorial; a completed
        // interaction turns it off.
        bodyOutline.enabled = true;
    }

    public override void WorstCaseScenario()
    {
        base.WorstCaseScenario();
        // Adds to the base handling by clearing the assigned can, unless the car is already
        // exiting.
        if (trashCan && carStatus != CarStatus.Exiting)
        {
            trashCan.Clear();
        }
    }
}
