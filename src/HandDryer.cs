/*
 * Keeps a static list of enabled hand dryers and returns the one nearest a point within a
 * tolerance.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandDryer : MonoBehaviour
{
    public static List<HandDryer> handDryers = new List<HandDryer>();

    public static HandDryer GetNearest(Vector3 p, float tolerance)
    {
        // The best distance starts at the tolerance, so only dryers strictly closer count. It
        // returns null when none qualify or the list is empty.
        float distance = tolerance;
        HandDryer result = null;
        for (int i = 0; i < handDryers.Count; i++)
        {
            HandDryer handDryer = handDryers[i];
            float newDistance = Vector3.Distance(p, handDryer.transform.position);
            if (newDistance < distance)
            {
                distance = newDistance;
                result = handDryer;
            }
        }
        return result;
    }

    private void OnEnable()
    {
        handDryers.Add(this);
    }

    private void OnDisable()
    {
        handDryers.Remove(this);
    }
}
