/*
 * A wheel part of a StationCar that matters only while the car is in the Inflate state. OnReset
 * marks it damaged at random. The WheelCollider radius then starts at half its base size and grows
 * back as repairAmount rises to 100 while an InflateHand is attached. The player holds E for one
 * second to attach InflateHand.current, or to take the hand back once repair reaches 100. Show
 * writes the matching prompt or the repair percentage and schedules its clearing.
 */
using System.Collections;
using System.Collections.Generic;
using EPOOutline;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using SUPERCharacter;

public class Inflatable : MonoBehaviour, IInteractable
{
    public bool isDamaged;

    private StationCar stationCar;

    public Outlinable outlinable;

    private Collider col;

    private WheelCollider wheelCollider;

    private float baseWheelRadius;

    private float halfRadius;

    public InflateHand inflateHand;

    public float repairAmount;

    private float t;

    private void Start()
    {
        stationCar = GetComponentInParent<StationCar>();
        outlinable = GetComponent<Outlinable>();
        outlinable.enabled = false;
        col = GetComponent<Collider>();
        col.isTrigger = true;
        wheelCollider = GetComponentInParent<WheelCollider>();
        baseWheelRadius = wheelCollider.radius;
        halfRadius = baseWheelRadius / 2f;
    }

    private void Update()
    {
        if (!stationCar || stationCar.stationCarStatus != StationCarStatus.Inflate)
        {
            return;
        }
        // The outline appears only when the wheel is damaged or has a hand attached, and the
        // camera is within 50 units. The collider follows the outline, so the wheel can only be
        // targeted while it is outlined.
        outlinable.enabled = ((isDamaged || inflateHand) && Vector3.Distance(Camera.main.transform.position, transform.position) < 50f);
        if (col)
        {
            col.enabled = outlinable.enabled;
        }
        if (wheelCollider)
        {
            // For example, with a base radius of 0.4 and repairAmount 50, Lerp(0.2, 0.4, 0.5)
            // gives 0.3.
            wheelCollider.radius = (isDamaged ? Mathf.Lerp(halfRadius, baseWheelRadius, repairAmount * 0.01f) : baseWheelRadius);
        }
        if (isDamaged && inflateHand)
        {
            // Repair rises 2 per second times the tool's multiplier. A multiplier of 1 takes 50
            // seconds to go from 0 to 100.
            repairAmount += Time.deltaTime * 2f * inflateHand.inflateTool.speedMultiplier;
            if (repairAmount > 100f)
            {
                isDamaged = false;
                repairAmount = 100f;
            }
        }
    }

    public void OnReset()
    {
        if (!col)
        {
            col = GetComponent<Collider>();
        }
        // Range(0,100) yields 0 to 99, and values above 90 are 9 of those 100. A missing collider
        // never leaves the wheel damaged.
        isDamaged = Random.Range(0, 100) > 90 && col != null;
        repairAmount = 0f;
    }

    /// <summary>
    /// Attaching needs no hand here and a current one available. Taking needs an attached hand and
    /// full repair; repairAmount is pinned at 100 once it passes it.
    /// </summary>
    public bool CanTake()
    {
        if (!inflateHand && InflateHand.current)
        {
            return true;
        }
        if (inflateHand && repairAmount >= 100f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True while a hand is attached, so Usable stays true during repair and Show can display
    /// progress.
    /// </summary>
    private bool CanSee()
    {
        return inflateHand;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        if (enabled && stationCar.stationCarStatus == StationCarStatus.Inflate)
        {
            return CanTake() || CanSee();
        }
        return false;
    }

    public void Interact()
    {
        if (CanTake())
        {
            StartCoroutine(Hold());
        }
    }

    private IEnumerator Hold()
    {
        t = 0f;
        // The key must stay down for one second of frames. Releasing early leaves t below 1,
        // resets the slider and does nothing.
        while (t < 1f && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0f;
        if (!(t >= 1f))
        {
            yield break;
        }
        // Taking the hand clears the reference, so CanTake then allows attaching a hand again.
        if (inflateHand)
        {
            inflateHand.Take();
            inflateHand = null;
        }
        else if (InflateHand.current)
        {
            inflateHand = InflateHand.current;
            InflateHand.current.OnActived(transform, this);
        }
    }

    public void Show()
    {
        if (CanTake())
        {
            if (inflateHand)
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Take"), InteractKey());
            }
            else
            {
                UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Attach"), InteractKey());
            }
        }
        else
        {
            // Shows repair progress with one decimal, e.g. "%37.5".
            UIManager.instance.interactText.text = "%" + repairAmount.ToString("F1");
        }
        // Rescheduling Hide on every Show keeps the text up only while Show keeps being called.
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
