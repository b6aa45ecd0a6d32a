/*
 * Mirrors the state of the Toggle on the same object onto an optional object, a text colour and an
 * image colour. It runs every frame and also in the editor, so the look follows the toggle while
 * editing; targets left unset are skipped.
 */
using UnityEngine;
using TMPro; 
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ToggleVisual : MonoBehaviour
{
    private Toggle toggle;

    public GameObject visualWhenToggle;
    public TextMeshProUGUI textTarget;
    public Image imageTarget;

    public Color textColorWhenToggle = Color.white;
    public Color textColorNormal = Color.white;

    public Color imageColorWhenToggle = Color.white;
    public Color imageColorNormal = Color.white;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
    }

    private void Update()
    {
        // On shows the extra object with the toggled colours; off hides it and uses the normal
        // colours.
        if(toggle.isOn)
        {
            if (visualWhenToggle)
            {
                visualWhenToggle.SetActive(true);
            }

            if (textTarget)
            {
                textTarget.color = textColorWhenToggle;
            }

            if (imageTarget)
            {
                imageTarget.color = imageColorWhenToggle;
            }
        }
        else
        {
            if (visualWhenToggle)
            {
                visualWhenToggle.SetActive(false);
            }

            if (textTarget)
            {
                textTarget.color = textColorNormal;
            }

            if (imageTarget)
            {
                imageTarget.color = imageColorNormal;
            }
        }
    }
}
