/*
 * Lets the player shove a rigidbody by holding the interact key. Interact starts a coroutine that
 * fills the shared interaction slider while the key stays down. Once the slider is full, the
 * coroutine adds a velocity change along the camera's forward direction with some lift. Show
 * writes the prompt and re-arms a 0.1 second timer that clears it, so the prompt lasts only while
 * Show keeps being called.
 */
using System.Collections;
using SUPERCharacter;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class PushCar : MonoBehaviour, IInteractable
{
    private Rigidbody rb;
    private float t;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// A pending clear dies with the object, so the prompt is cleared here instead of being left on
    /// screen.
    /// </summary>
    private void OnDestroy()
    {
        if (IsInvoking("Hide"))
        {
            Hide();
        }
    }

    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(
            LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Push"),
            InteractKey().ToString());
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }

        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }

    private IEnumerator Hold()
    {
        t = 0;
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            // t rises by 0.5 per second, so reaching 1 takes two seconds of holding. Releasing
            // earlier leaves t below 1, and no force is applied.
            t += Time.deltaTime * 0.5f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }

        UIManager.instance.interactionSlider.value = 0;

        if (t >= 1)
        {
            // A camera facing (0,0,1) gives (0,2,6). VelocityChange adds this straight to the
            // velocity, regardless of mass.
            Vector3 force = Camera.main.transform.forward * 6 + Vector3.up * 2;
            rb.AddForce(force, ForceMode.VelocityChange);
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        // Pushing needs a non-kinematic body and a finished tutorial.
        return enabled && !rb.isKinematic && TutorialManager.instance.IsCompleted();
    }

    public void Interact()
    {
        StartCoroutine(Hold());
    }
}
