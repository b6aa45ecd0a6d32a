/*
 * Once its building part, if it has one, reaches the placed state, the tool claims the closest
 * unclaimed inflate point of the station found near it with a 200 radius.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EasyBuildSystem.Examples.Bases.Scripts.FirstPerson;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using SUPERCharacter;

public class InflateTool : MonoBehaviour
{
    public Disableable disableable;

    public float speedMultiplier = 1f;

    IEnumerator Start()
    {
        disableable = GetComponentInParent<Disableable>();

        if (GetComponentInParent<BuildingPart>())
        {
            yield return new WaitUntil(() => GetComponentInParent<BuildingPart>().State == BuildingPart.StateType.PLACED);
        }

        InflatePoint nearestPoint = null;
        float dist = Mathf.Infinity;
        foreach(var point in StationManager.GetNearest(transform.position, 200).inflatePoints)
        {
            float distance = Vector3.Distance(transform.position, point.positionReference.position);
            // Points already holding a tool are skipped. If every point is claimed, nearestPoint
            // stays null and nothing is assigned.
            if (!point.inflateTool && distance < dist)
            {
                dist = distance;
                nearestPoint = point;
            }
        }
        if (nearestPoint != null)
        {
            nearestPoint.inflateTool = this;
        }
    }
}
