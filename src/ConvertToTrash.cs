/*
 * A clearable spot that the player holds E on for one second. On success it frees its Pickable
 * children into the scene, plays effects, grants 3 experience and hides itself. Its cleared state
 * persists through SaveManager under uniqueName: saving writes true only while the object is
 * hidden, and loading hides it if the key exists at all, whatever its value. Its outline shows
 * only while the ClearStation tutorial step is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using SUPERCharacter;
using System.Collections;
public class ConvertToTrash : MonoBehaviour, IInteractable
{
    float t;
    public string uniqueName;
    private void Awake()
    {
        SaveManager.OnSave += OnSave;
        SaveManager.OnLoad += OnLoad;
    }
    private void OnDestroy()
    {
        SaveManager.OnSave -= OnSave;
        SaveManager.OnLoad -= OnLoad;
    }
    void OnSave()
    {
        if (!gameObject.activeSelf)
        {
            ES3.Save(uniqueName, true);
        }
    }
    void OnLoad()
    {
        if (ES3.KeyExists(uniqueName))
        {
            gameObject.SetActive(false);
        }
    }
    private void Update()
    {
        // The tutorial check runs once every 30 frames rather than every frame.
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
    IEnumerator Hold()
    {
        t = 0;
        // Releasing the key before one second leaves the spot untouched.
        while (t < 1 && Input.GetKey(InteractKey()))
        {
            t += Time.deltaTime * 1f;
            UIManager.instance.interactionSlider.value = t;
            yield return new WaitForEndOfFrame();
        }
        UIManager.instance.interactionSlider.value = 0;
        if (t >= 1)
        {
            // Walks the children from the last index, because SetParent removes each moved child
            // and shifts the ones after it.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                if (transform.GetChild(i).GetComponent<Pickable>())
                {
                    // Each child is activated and moved to this object's parent before this object
                    // is hidden, so it stays visible and keeps its world position.
                    transform.GetChild(i).gameObject.SetActive(true);
                    transform.GetChild(i).SetParent(transform.parent, true);
                }
            }
            if (VFXManager.instance)
            {
                VFXManager.instance.OnPoof(transform.position);
            }
            SoundManager.instance.PlaySound(SoundManager.SoundType.ConvertToTrash, 1);
            ReputationManager.instance.OnGainExp(3, "Clear Point");
            gameObject.SetActive(false);
        }
    }
    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Hold to Clear"), InteractKey().ToString());
        if (IsInvoking("Hide")) { CancelInvoke("Hide"); }
        Invoke("Hide", 0.1f);
    }
    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
