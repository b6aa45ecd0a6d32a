/*
 * Links a placeable air conditioner to the nearest heat area once it is placed, and shows that
 * area's temperature when the player looks at it. A shared list of units lets other code count how
 * many working units lie near a point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using UnityEngine.Localization.Settings;

public class AirConditioner : MonoBehaviour, SUPERCharacter.IInteractable
{
    public HeatArea heatArea;
    public static List<AirConditioner> airConditioners = new List<AirConditioner>();

    /// <summary>
    /// Returns a count, not a flag. Each listed unit within 10 units that is not disabled adds one,
    /// and destroyed entries fail the null test and are skipped.
    /// </summary>
    public static int HasNearest(Vector3 point)
    {
        int count = 0;
        for (int i = 0; i < airConditioners.Count; i++)
        {
            if (airConditioners[i] && Vector3.Distance(airConditioners[i].transform.position, point) < 10f && !airConditioners[i].GetComponent<Disableable>().isDisabled)
            {
                count++;
            }
        }
        return count;
    }

    IEnumerator Start()
    {
        // When the unit sits under a building part, it waits until that part reaches the placed
        // state before it picks a heat area within 50 units and joins the list.
        if (GetComponentInParent<BuildingPart>())
        {
            yield return new WaitUntil(() => GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED);
        }
        heatArea = HeatArea.GetNearest(transform.position, 50f);
        airConditioners.Add(this);
    }

    void OnDestroy()
    {
        if (airConditioners.Contains(this))
            airConditioners.Remove(this);
    }

    public KeyCode InteractKey()
    {
        return KeyCode.E;
    }

    public bool Usable()
    {
        // Usable stays false until Start has assigned a heat area.
        return enabled && heatArea && !Hammer.Active();
    }

    public void Interact()
    {
    }

    public void Show()
    {
        UIManager.instance.interactText.text = heatArea.heat.ToString("F0") + "°";
        // Every Show pushes the hide back to 0.1 seconds later, so the temperature stays visible
        // only while Show keeps being called.
        if (IsInvoking("Hide"))
        {
            CancelInvoke("Hide");
        }
        Invoke("Hide", 0.1f);
    }

    void Hide()
    {
        UIManager.instance.interactText.text = "";
    }
}
