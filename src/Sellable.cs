/*
 * A sellable object that the player sells by holding the interact key for about a second. A
 * completed hold pays out price, plays a poof effect, stores uniqueName as a save key and destroys
 * the object. SaveManager's save and load events keep a sold object gone: on load, an existing key
 * deactivates the object. Every 30 frames the object turns its outline on during the ClearStation
 * tutorial and off otherwise. Show sets the prompt text and schedules Hide 0.1 seconds later, so
 * the prompt stays only while Show keeps being called.
 */
using System.Collections;

using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class Sellable : MonoBehaviour, SUPERCharacter.IInteractable
{
    public int price = 10;
    public string uniqueName;
    private float holdTime;

    private void Awake()
    {
        // The handlers are attached to static events here and detached in OnDestroy, so the events
        // hold no destroyed object.
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }

    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }

    private void OnSave()
    {
        // Only an inactive object writes its key. OnLoad checks only that the key exists, so the
        // stored true is never read back.
        if (!gameObject.activeSelf)
        {
            ES3.Save(uniqueName, true);
        }
    }

    private void OnLoad()
    {
        if (ES3.KeyExists(uniqueName))
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Checked once every 30 frames, which is about twice a second at 60 fps.
        if (Time.frameCount % 30 == 0)
        {
            if (TutorialManager.instance.IsActive(TutorialType.ClearStation))
            {
                if (GetComponent<EPOOutline.Outlinable>())
                {
                    GetComponent<EPOOutline.Outlinable>().enabled = true;
                }
            }
            else
            {
                if (GetComponent<EPOOutline.Outlinable>())
                {
                    GetComponent<EPOOutline.Outlinable>().enabled = false;
                }
            }
        }
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        return enabled;
    }

    public void Interact()
    {
        StartCoroutine(Hold());
    }

    private IEnumerator Hold()
    {
        // Reset so that each Interact starts a fresh hold from zero.
        holdTime = 0;
        // The loop stops when the key is released or after about one second of holding.
        // holdTime rises by deltaTime each frame, so at 60 fps about 60 frames reach 1.
        while (holdTime < 1f && Input.GetKey(InteractKey()))
        {
            holdTime += Time.deltaTime * 1;
            UIManager.instance.interactionSlider.value = holdTime;
            yield return new WaitForEndOfFrame();
        }
        // The slider is cleared whether the hold finished or the key was let go early.
        UIManager.instance.interactionSlider.value = 0;
        if (holdTime >= 1f)
        {
            MoneyUI.instance.AddMoney(price);

            if (VFXManager.instance)
            {
                VFXManager.instance.OnPoof(transform.position);

            }
            // The key is saved at once because the object is destroyed next and will no longer
            // answer OnSave.
            ES3.Save(uniqueName, true);
            UIManager.instance.interactText.text = "";
            Destroy(gameObject);
        }
    }

    public void Show()
    {
        // "N1" gives one decimal place, so a price of 10 shows as "10.0".
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Sell"), InteractKey().ToString(), price.ToString("N1"));
        // Each call restarts the 0.1 second timer, so the text is cleared only after Show stops
        // being called.
        if (IsInvoking("Hide")) CancelInvoke("Hide");
        Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
