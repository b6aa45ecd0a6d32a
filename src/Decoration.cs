/*
 * Keeps a static list of every started Decoration so other code can look one up by position.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;
using TMPro;
using UnityEngine.Rendering.Universal;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using SUPERCharacter;
public class Decoration : MonoBehaviour
{
    public static List<Decoration> decorations = new List<Decoration>();
    /// <summary>
    /// Returns the decoration closest to p that is strictly nearer than tolerance, or null; with
    /// tolerance 5, decorations at 3 and 4 units give the one at 3, and one at exactly 5 is never
    /// returned.
    /// </summary>
    public static Decoration GetNearest(Vector3 p, float tolerance)
    {
        float nearestDistance = tolerance;
        Decoration nearest = null;
        for (int i = 0; i < decorations.Count; i++)
        {
            Decoration decoration = decorations[i];
            float distance = Vector3.Distance(p, decoration.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = decoration;
            }
        }
        return nearest;
    }
    private void Start()
    {
        decorations.Add(this);
    }
    void OnDestroy()
    {
        decorations.Remove(this);
    }
}
