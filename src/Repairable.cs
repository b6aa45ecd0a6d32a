/*
 * Runs a screw minigame on a part of a station car under repair. While the left mouse button is
 * held, a ray on the "Rope" layer picks the nearest screw and turns it. In phase one, once all
 * screws are out, a loose physics copy is flung away. In phase two, once all screws are back in,
 * the part is marked completed. The static IsUsing lets only one part be worked on at a time, and
 * a 60 s timer forces completion if no phase coroutine is running when it fires.
 */
using EPOOutline;
using SUPERCharacter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Repairable : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Shared by all instances; while it is set, Usable returns false for every part.
    /// </summary>
    public static Repairable IsUsing;

    [System.Serializable]
    public class Screw
    {
        public Transform transform;
        public float amount;

        public Vector3 baseTarget;
        public Vector3 removeTarget;

        public void OnRotate(bool remove)
        {
            if (remove)
            {
                if (amount >= 1) return;

                // At upgrade level L, a full turn-out takes 1/(L+1) seconds of holding: 1 s at
                // level 0, 0.5 s at level 1. The sound plays once, on the frame the limit is
                // crossed.
                amount += Time.deltaTime * 1f * (UpgradeManager.instance.GetUpgradeLevel("Working Speed") + 1);
                if (amount >= 1)
                {
                    SoundManager.instance.PlaySound(SoundManager.SoundType.Screw, 0.5f);
                }
            }
            else
            {
                if (amount <= 0) return;

                amount -= Time.deltaTime * 1f * (UpgradeManager.instance.GetUpgradeLevel("Working Speed") + 1);
                if (amount <= 0)
                {
                    SoundManager.instance.PlaySound(SoundManager.SoundType.Screw, 0.5f);
                }
            }

            // Reached only when amount moved, because the early returns skip both the rotation and
            // the position update.
            transform.RotateAround(transform.position, transform.up, 1);
            // Lerp clamps any overshoot past 0 or 1.
            transform.localPosition = Vector3.Lerp(baseTarget, removeTarget, amount);
        }

    }

    public bool completed;
    public bool remove = true;

    StationCar stationCar;
    Outlinable outlinable;
    SphereCollider sphereCollider;
    public Transform cameraPositionReference;

    public Screw[] screws;
    
    MeshRenderer[] meshRenderers;

    Inflatable inflatable;
    Coroutine onCompleteCoroutine;

    /// <summary>
    /// Returns the screw nearest to the hit point, or null only when screws is empty.
    /// </summary>
    Screw GetScrew(Vector3 point)
    {
        Screw screw = null;
        float dist = Mathf.Infinity;

        foreach (var item in screws)
        {
            var magnitude = Vector3.Distance(point, item.transform.position);
            if (magnitude < dist)
            {
                dist = magnitude;
                screw = item;
            }
        }

        return screw;
    }

    private void Start()
    {
        sphereCollider = GetComponent<SphereCollider>();
        // The collider and outline stay off until Update turns them on during a repair.
        sphereCollider.enabled = false;

        outlinable = GetComponent<Outlinable>();
        outlinable.enabled = false;

        inflatable = GetComponent<Inflatable>();

        stationCar = GetComponentInParent<StationCar>();

        meshRenderers = GetComponentsInChildren<MeshRenderer>();

        StartCoroutine(SetTarget());

        // Reparented while keeping its world position, so the camera target no longer follows this
        // object.
        cameraPositionReference.SetParent(transform.parent, true);
        cameraPositionReference.LookAt(transform.position);

        OnClose();
    }

    public void OnReset()
    {
        if(!sphereCollider) sphereCollider = GetComponent<SphereCollider>();

        // Random.Range(0, 100) > 50 is true for 49 of 100 values, so roughly half of resets need
        // no repair. A part with no screws or no collider is always completed.
        completed = Random.Range(0, 100) > 50 || screws.Length == 0 || sphereCollider == null;
        remove = true;
        onCompleteCoroutine = null;

        foreach (var item in screws)
        {
            item.amount = 0;
        }
    }

    IEnumerator SetTarget()
    {
        foreach (var item in screws)
        {
            // Screws move under the same parent so their localPosition and InverseTransformPoint
            // share one space. The positions are captured after the end of the frame, and
            // removeTarget is 0.04 units along each screw's up axis.
            item.transform.SetParent(transform.parent, true);
        }

        yield return new WaitForEndOfFrame();

        foreach (var item in screws)
        {
            item.baseTarget = item.transform.localPosition;
            item.removeTarget = transform.parent.InverseTransformPoint(item.transform.position + item.transform.up * 0.04f);
        }
    }

    private void Update()
    {
        if (stationCar && stationCar.stationCarStatus == StationCarStatus.Repairing)
        {
            // The outline and collider are shown only while the part is usable and the camera is
            // within 50 units.
            outlinable.enabled = Usable() && Vector3.Distance(Camera.main.transform.position, transform.position) < 50;
            if (sphereCollider)
            {
                sphereCollider.enabled = outlinable.enabled;
            }
        }

        if (IsUsing == this)
        {
            // Escape, Space or right click leaves the minigame without completing it.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse1))
            {
                IsUsing = null;
                OnClose();
            }
            else
            {
                if (Input.GetKey(KeyCode.Mouse0))
                {
                    var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                    if (Physics.Raycast(ray, out var hit, 30, LayerMask.GetMask("Rope"), QueryTriggerInteraction.Ignore))
                    {
                        var screw = GetScrew(hit.point);
                        if (screw != null)
                        {
                            screw.OnRotate(remove);
                            
                            // The null check starts at most one completion coroutine per phase.
                            if(CanComplete() && onCompleteCoroutine == null)
                            {
                                if (remove)
                                {
                                    onCompleteCoroutine = StartCoroutine(OnFirstPhaseCompleted());
                                }
                                else
                                {
                                    onCompleteCoroutine = StartCoroutine(OnCompleted());
                                }
                            }


                            // The 60 s fallback timer starts on the first turn and is not
                            // restarted while it is pending.
                            if (!IsInvoking("DelayedComplete"))
                            {
                                Invoke("DelayedComplete", 60);
                            }
                        }
                        else
                        {
                            // With no screws, any hit on the layer completes the part directly.
                            onCompleteCoroutine = StartCoroutine(OnCompleted());
                        }
                    }
                }
            }


            // Eases the camera toward the reference point at a rate of Time.deltaTime*5 per frame.
            Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, cameraPositionReference.position, Time.deltaTime * 5);
            Camera.main.transform.LookAt(transform, Vector3.up);
        }
    }

    void DelayedComplete()
    {
        // Skips if a phase coroutine is running, so it does not cut that phase short.
        if (onCompleteCoroutine != null) return;

        completed = true;

        if (IsUsing == this)
        {
            IsUsing = null;
            OnClose();
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled && !completed && stationCar && stationCar.stationCarStatus == StationCarStatus.Repairing && IsUsing == null;
    }

    public void Interact()
    {
        // Hides the third-person model and shows the screws; OnClose hides the screws again.
        IsUsing = this;

        SUPERCharacterAIO.instance._3rdPersonCharacterAnimator.gameObject.SetActive(false);

        foreach (var item in screws)
        {
            item.transform.gameObject.SetActive(true);
        }

        PlayerEquipment.instance.OnDeselect(false);
    }

    /// <summary>
    /// The 0.9 and 0.1 thresholds give slack; with an empty screws array this returns true.
    /// </summary>
    bool CanComplete()
    {
        if (remove)
        {
            foreach (var item in screws)
            {
                if (item.amount < 0.9f) return false;
            }
        }
        else
        {
            foreach (var item in screws)
            {
                if (item.amount > 0.1f) return false;
            }
        }

        return true;   
    }

    IEnumerator OnFirstPhaseCompleted()
    {
        // The copy takes the removed part's place: it is put on layer 23, given a solid collider,
        // stripped of Repairable and Inflatable so it cannot be interacted with, pushed away from
        // the camera at 2 to 4 units/s, and destroyed after 20 s.
        var looseCopy = Instantiate(this.gameObject, transform.position, transform.rotation);
        var rb = looseCopy.AddComponent<Rigidbody>();
        rb.gameObject.layer = 23;

        rb.GetComponent<Collider>().enabled = true;
        rb.GetComponent<Collider>().isTrigger = false;

        rb.GetComponent<Outlinable>().enabled = false;

        Destroy(rb.GetComponent<Repairable>());
        if(rb.GetComponent<Inflatable>()){
            Destroy(rb.GetComponent<Inflatable>());
        }
        rb.angularDrag = 5;
        rb.AddForce(-Camera.main.transform.forward * Random.Range(2,5),ForceMode.VelocityChange);
        Destroy(rb.gameObject, 20);

        // The original is hidden for 1 s, then switched to phase two by setting remove to false;
        // clearing onCompleteCoroutine lets phase two's completion start.
        foreach (var item in meshRenderers)
        {
            item.enabled = false;
        }
        yield return new WaitForSeconds(1);
        foreach (var item in meshRenderers)
        {
            item.enabled = true;
        }
        remove = false;
        onCompleteCoroutine = null;
    }

    /// <summary>
    /// Waits 1 s, then marks the part completed, releases IsUsing, hides the screws and grants the
    /// achievement.
    /// </summary>
    IEnumerator OnCompleted()
    {
        yield return new WaitForSeconds(1);

        completed = true;
        IsUsing = null;
        OnClose();

        AchievementManager.instance.SetAchievement("Fix A Tire");
    }

    void OnClose()
    {
        foreach (var item in screws)
        {
            // Also called from Start, so screws are hidden until Interact shows them.
            item.transform.gameObject.SetActive(false);
        }
    }

    public void Show()
    {
        // Same prompt pattern as Purchaseable: Hide clears the text 0.1 s after the last call.
        UIManager.instance.interactText.text = string.Format(
    LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Repair"),
    InteractKey().ToString());

        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", .1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
