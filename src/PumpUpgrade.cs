/*
 * Serializable holder for an array of GameObjects, editable as a nested Inspector field.
 */
using UnityEngine;

[System.Serializable]
public class PumpUpgrade
{
    public GameObject[] enableObjects;
}
