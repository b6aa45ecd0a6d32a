/*
 * Keeps a static list of enabled lamps, adding each lamp on enable and removing it on disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class Lamp : MonoBehaviour
{
    public static List<Lamp> lamps = new List<Lamp>();

    private void OnEnable()
    {
        lamps.Add(this);
    }

    private void OnDisable()
    {
        lamps.Remove(this);
    }
}
