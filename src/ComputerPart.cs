/*
 * A placeable computer part that adds itself to a shared static list, which stations scan when
 * filling their slots. Each second, unless its partName is "Table", it links to the first station
 * whose requirements hold it as found. A monitor linked to a completed station passes interaction
 * on to that station, and Show keeps a use prompt on screen only while it keeps being called.
 */
using UnityEngine;
using SUPERCharacter;
using UnityEngine.Localization.Settings;
using System.Collections.Generic;

public class ComputerPart : MonoBehaviour, IInteractable
{
    public static List<ComputerPart> computerParts = new List<ComputerPart>();


    public ComputerPartType computerPartType;
    public Rigidbody rb;
    public float maxDistance = 3f;

    public Transform cameraPositionReference;
    public Transform managerPositionReference;
    public GameObject canvasObject;

    public string partName = "Default";

    public ComputerPartMain connectedComputer;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        computerParts.Add(this);
        if (partName == "Table") return;
        InvokeRepeating("CheckConnectedComputer", 1, 1);
    }

    void OnDestroy()
    {
        computerParts.Remove(this);
    }

    void CheckConnectedComputer()
    {
        // The first station listing this part wins; if none does, the link is cleared below.
        foreach(ComputerPartMain c in ComputerPartMain.computerPartMains)
        {
            foreach(ComputerPartRequirement cc in c.computerPartRequirements)
            {
                if(cc.found == this)
                {
                    connectedComputer = c;
                    return;
                }
            }
        }

        connectedComputer = null;
    }

    public KeyCode InteractKey()
    {
        return KeyCode.F;
    }

    public bool Usable()
    {
        return enabled && connectedComputer && computerPartType == ComputerPartType.Monitor && connectedComputer.Usable();
    }

    public void Interact()
    {
        connectedComputer.Interact();
    }

    public void Show()
    {
        UIManager.instance.secondInteractText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Press to Use"), InteractKey().ToString());

        if (IsInvoking("Hide"))
            CancelInvoke("Hide");

        // Each Show pushes Hide back to 0.1 s later, so the prompt vanishes soon after Show stops
        // being called.
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.secondInteractText.text = "";
    }
}
