/*
 * Climbs a ladder by disabling the first-person controller, sliding a clamped camera from the
 * lower point to the upper point, then placing the player on the ground below raycastPoint.
 * isUsing blocks a second climb until the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SUPERCharacter;
using GleyTrafficSystem;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using TMPro;
using UnityEngine.Localization.Settings;

public class Ladder : MonoBehaviour, IInteractable
{
    public Transform lowerPoint;
    public Transform upperPoint;
    public Transform raycastPoint;

    UpgradeablePump upgradeablePump;

    void Start()
    {
        upgradeablePump = GetComponent<UpgradeablePump>();
    }

    IEnumerator Use()
    {
        // Cameras
        ClampedCamera.instance.enabled = true;
        CameraFollow.instance.carCamera.tag = "MainCamera";

        // Controller
        Demo_FirstPersonCamera.instance.enabled = false;
        Demo_FirstPersonController.instance.enabled = false;
        // The CharacterController stays off until after the direct position set at the end, and is
        // only then turned back on.
        Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = false;

        Vector3 realUpperPoint = raycastPoint.position;
        // Casts 20 units straight down, ignoring triggers. The player lands one unit above the
        // hit, or at raycastPoint itself when nothing is hit.
        if (Physics.Raycast(raycastPoint.position, -Vector3.up, out RaycastHit hit, 20, -1, QueryTriggerInteraction.Ignore))
        {
            realUpperPoint = hit.point + Vector3.up;
        }
        Vector3 startPoint = lowerPoint.position;
        Vector3 endPoint = upperPoint.position;
        Quaternion endRotation = upperPoint.rotation;
        Vector3 dir = startPoint - endPoint;
        float t = 0f;
        // Upgrade 0 gives a speed of 0.2, so t reaches 1 after 5 seconds of physics steps. Upgrade
        // 1 gives 0.4, which takes about 2.5 seconds.
        float speed = 0.1f * ((upgradeablePump.currentUpgrade + 1) * 2);
        while (t < 1f)
        {
            t += Time.fixedDeltaTime * speed;
            ClampedCamera.instance.transform.position = Vector3.Lerp(startPoint, endPoint, t);
            // The camera faces from the upper point toward the lower one for the whole climb.
            ClampedCamera.instance.transform.rotation = Quaternion.LookRotation(dir);
            yield return new WaitForFixedUpdate();
        }
        ClampedCamera.instance.enabled = false;

        Demo_FirstPersonCamera.instance.enabled = true;
        Demo_FirstPersonController.instance.enabled = true;
        Demo_FirstPersonController.instance.transform.position = realUpperPoint;
        Demo_FirstPersonController.instance.transform.rotation = endRotation;
        Demo_FirstPersonController.instance.GetComponent<CharacterController>().enabled = true;

        isUsing = false;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    bool isUsing;

    public bool Usable()
    {
        return enabled && PlayerEquipment.instance.current < 0 && !isUsing;
    }

    public void Interact()
    {
        StartCoroutine(Use());
        // The flag is set after StartCoroutine. The coroutine's first pass stops at a yield before
        // it can clear the flag, so the order is safe.
        isUsing = true;
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());

        if (IsInvoking(nameof(Hide)))
        {
            CancelInvoke(nameof(Hide));
        }
        Invoke(nameof(Hide), 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
