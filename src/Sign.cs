/*
 * Holds editable text for a sign. Pressing E while it is usable opens the sign edit panel for this
 * sign, and every 60th frame the TextMeshPro label copies the text field, so edits show up within
 * 60 frames.
 */
using UnityEngine;
using SUPERCharacter;
using TMPro;
using UnityEngine.Localization.Settings;
using EasyBuildSystem.Features.Runtime.Buildings.Part;

public class Sign : MonoBehaviour, IInteractable
{
    public TextMeshPro nameText;
    public string text;
    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Usable while the hammer is inactive, and only when the sign is either not part of a
        // building or its building part is placed.
        return this.enabled && !Hammer.Active() && (!this.GetComponentInParent<BuildingPart>() || this.GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED);
    }

    public void Interact()
    {
        UIManager.instance.signEditPanel.Initialize(this);
    }

    public void Show()
    {
        UIManager.instance.interactText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());

        // Each call restarts the 0.1 s hide timer, so the prompt stays up while Show keeps being
        // called and clears 0.1 s after the last call.
        if (this.IsInvoking("Hide"))
            this.CancelInvoke("Hide");

        this.Invoke("Hide", 0.1f);
    }

    private void Hide()
    {
        UIManager.instance.interactText.text = "";
    }

    private void Update()
    {
        if(Time.frameCount % 60 == 0)
        {
            UpdateTexts();
        }
    }

    private void UpdateTexts()
    {
        nameText.text = text;
    }
}
