/*
 * Lets the player take an inflation nozzle by holding the key, attach it to a target, and return
 * it to its rest pose. The static current marks the nozzle in hand, so no second one can be taken
 * while it is set. Take unparents the nozzle. OnActived parents it to a target and stops the
 * target's body colliding with the tool, and OnDeactived puts it back and restores those
 * collisions after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SUPERCharacter;
using TMPro;
using UnityEngine.Localization.Settings;

public class InflateHand : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Set by Take, and cleared by OnActived or OnDeactived only when fromPlayer is true.
    /// </summary>
    public static InflateHand current;
    public Inflatable inflatable;
    [HideInInspector]
    public Vector3 baseNozzlePos;
    [HideInInspector]
    public Quaternion baseNozzleRot;
    [HideInInspector]
    public Transform baseNozzleParent;

    public Vector3 rotationOffset;

    public InflateTool inflateTool;

    void Start()
    {
        inflateTool = GetComponentInParent<InflateTool>();

        // The pose is captured at start and again whenever the nozzle is taken from its rest (see
        // Take), so a tool moved later still gets its nozzle back where it now rests.
        baseNozzlePos = transform.position;
        baseNozzleRot = transform.rotation;
        baseNozzleParent = transform.parent;

        gameObject.layer = 23;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Usable only when no nozzle is in hand, when any attached inflatable's CanTake agrees,
        // and when the player has nothing equipped (a negative index).
        return !current && (!inflatable || inflatable.CanTake()) && PlayerEquipment.instance.current < 0;
    }

    public void Interact()
    {
        if (inflatable)
        {
            inflatable.Interact();
            return;
        }

        StartCoroutine(Hold());
    }

    float t;

    IEnumerator Hold()
    {
        t = 0;
        // t grows by real seconds, so about one second of continuous holding reaches 1. Releasing
        // earlier ends the loop with t below 1, and nothing is taken.
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1;
            UIManager.instance.interactionSlider.value = t;

            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0;

        if (t >= 1)
        {
            Take();
        }
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Take"), InteractKey().ToString());

        // Restarting the 0.1 s timer keeps the prompt up as long as Show is called again within
        // that window, and clears it soon after the calls stop.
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

    public void Take()
    {
        // Not on an inflatable, the nozzle is at rest on its tool.
        if (!inflatable)
        {
            baseNozzlePos = transform.position;
            baseNozzleRot = transform.rotation;
        }
        transform.SetParent(null);

        current = this;

        SoundManager.instance.PlaySound(SoundManager.SoundType.Pick, 1f);
    }

    public void OnActived(Transform target, Inflatable inflatable, bool fromPlayer = true)
    {
        transform.position = target.position;
        transform.rotation = target.rotation * Quaternion.Euler(rotationOffset);
        transform.SetParent(target);

        if (fromPlayer)
            current = null;

        this.inflatable = inflatable;

        // Every collider under the target's rigidbody is paired with every tool collider, so a
        // body with 3 colliders and a tool with 2 gives 6 ignored pairs.
        if (inflateTool && target.GetComponentInParent<Rigidbody>())
        {
            Collider[] bodyColliders = target.GetComponentInParent<Rigidbody>().GetComponentsInChildren<Collider>();
            Collider[] toolColliders = inflateTool.GetComponentsInChildren<Collider>();
            foreach (var col1 in bodyColliders)
            {
                foreach (var col2 in toolColliders)
                {
                    Physics.IgnoreCollision(col1, col2);
                }
            }
        }
    }

    public void OnDeactived(bool fromPlayer)
    {
        // The old parent is read here, before SetParent below replaces it, so the coroutine gets
        // the body the nozzle was attached to.
        StartCoroutine(ReverseIgnore(transform.parent));

        transform.position = baseNozzlePos;
        transform.rotation = baseNozzleRot;
        transform.SetParent(baseNozzleParent);

        if (fromPlayer)
            current = null;

        inflatable = null;
    }

    IEnumerator ReverseIgnore(Transform p)
    {
        yield return new WaitForSeconds(2f);
        if (inflateTool && p && p.GetComponentInParent<Rigidbody>())
        {
            Collider[] bodyColliders = p.GetComponentInParent<Rigidbody>().GetComponentsInChildren<Collider>();
            Collider[] toolColliders = inflateTool.GetComponentsInChildren<Collider>();
            foreach (var col1 in bodyColliders)
            {
                foreach (var col2 in toolColliders)
                {
                    Physics.IgnoreCollision(col1, col2, false);
                }
            }
        }
    }
}
