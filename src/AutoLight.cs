/*
 * Switches a child Light, and a child named "Lens Flare" if one exists, on at night and off by
 * day. Lights with checkBill set stay off while an electric bill is unpaid. As an interactable,
 * holding F while no equipment is selected lets the player drag the intensity with vertical mouse
 * movement. The UI slider shows the level during the drag, and the slider range is restored when
 * the key is released.
 */
using Group3d.Notifications;
using SUPERCharacter;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class AutoLight : MonoBehaviour, IInteractable
{
    private Light lightComponent;

    public bool checkBill;

    private float baseIntensity;

    private float minIntensity;

    private float maxIntensity;

    private float lastUpdateTime;

    private void Start()
    {
        lightComponent = GetComponentInChildren<Light>();
        if (lightComponent)
        {
            // Sets the adjustable range to 20 either side of the starting intensity, e.g. a light
            // at 30 can be dragged between 10 and 50.
            baseIntensity = lightComponent.intensity;
            minIntensity = lightComponent.intensity - 20f;
            maxIntensity = lightComponent.intensity + 20f;
        }
    }

    private void Update()
    {
        // Re-evaluated at most once per second.
        if (Time.time > lastUpdateTime + 1f)
        {
            lastUpdateTime = Time.time;
            if (EnviroSkyMgr.instance.IsNight())
            {
                // A night with an unpaid bill falls through to OnDayTime, so the light is switched
                // off.
                if (!checkBill || !BillsManager.instance.HasElectricBill())
                {
                    OnNightTime();
                    return;
                }
            }
            OnDayTime();
        }
    }

    private void OnDayTime()
    {
        if (lightComponent)
        {
            lightComponent.enabled = false;
            if (lightComponent.transform.Find("Lens Flare"))
            {
                lightComponent.transform.Find("Lens Flare").gameObject.SetActive(false);
            }
        }
    }

    private void OnNightTime()
    {
        if (lightComponent)
        {
            lightComponent.enabled = true;
            if (lightComponent.transform.Find("Lens Flare"))
            {
                lightComponent.transform.Find("Lens Flare").gameObject.SetActive(true);
            }
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        if (enabled)
        {
            // Usable only while nothing is equipped, that is, while the equipment index is
            // negative.
            return PlayerEquipment.instance.current < 0;
        }
        return false;
    }

    public void Interact()
    {
        // Stopping earlier coroutines first prevents two Hold loops from writing the intensity at
        // once.
        StopAllCoroutines();
        StartCoroutine(Hold());
    }

    private IEnumerator Hold()
    {
        UIManager.instance.interactionSlider.minValue = minIntensity;
        UIManager.instance.interactionSlider.maxValue = maxIntensity;
        // The loop ends when the key is released or the light is destroyed. Each step moves
        // intensity by mouse Y times the fixed timestep times 250, then clamps it to the range set
        // in Start.
        while (Input.GetKey(InteractKey()) && lightComponent)
        {
            UIManager.instance.interactionSlider.value = lightComponent.intensity;
            lightComponent.intensity += Input.GetAxis("Mouse Y") * Time.fixedDeltaTime * 250f;
            lightComponent.intensity = Mathf.Clamp(lightComponent.intensity, minIntensity, maxIntensity);
            yield return new WaitForFixedUpdate();
        }
        // Resets the shared slider to 0..1 at 0 for other interactables.
        UIManager.instance.interactionSlider.minValue = 0f;
        UIManager.instance.interactionSlider.maxValue = 1f;
        UIManager.instance.interactionSlider.value = 0f;
    }

    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Change Intensity"), InteractKey());
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        // The prompt clears 0.1 seconds after the last Show, so it stays visible only while Show
        // keeps being called.
        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }
}
