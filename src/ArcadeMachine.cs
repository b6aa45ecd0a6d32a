/*
 * Keeps a static list of arcade machines placed through the building system and lets callers pick
 * a free one near a position. Start waits until the BuildingPart reports PLACED before adding the
 * machine. Get collects machines within 100 units whose customer slot is empty and returns one at
 * random, or null if there are none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using EasyBuildSystem.Features.Runtime.Buildings.Part;

public class ArcadeMachine : MonoBehaviour
{
    public static List<ArcadeMachine> arcadeMachines = new List<ArcadeMachine>();
    public static ArcadeMachine Get(Vector3 pos)
    {
        List<ArcadeMachine> machineFounds = new List<ArcadeMachine>();
        for (int i = 0; i < arcadeMachines.Count; i++)
        {
            if (arcadeMachines[i] != null && Vector3.Distance(arcadeMachines[i].referencePosition.position, pos) < 100 && arcadeMachines[i].customer == null)
            {
                machineFounds.Add(arcadeMachines[i]);
            }
        }
        if (machineFounds.Count > 0)
        {
            return machineFounds[Random.Range(0, machineFounds.Count)];
        }
        return null;
    }
    public StationCustomer customer;
    public Transform referencePosition;
    public GameObject playingVisualObject;
    public Vector3 NavmeshPosition()
    {
        NavMeshHit hit;
        // Searches all navmesh areas (-1) within 3 units of the reference point; Vector3.zero
        // signals that nothing was found.
        if(NavMesh.SamplePosition(referencePosition.position, out hit, 3f, -1))
        {
            return hit.position;
        }
        return Vector3.zero;
    }
    IEnumerator Start() {
        yield return new WaitUntil(() => GetComponent<BuildingPart>() && GetComponent<BuildingPart>().State == BuildingPart.StateType.PLACED);
        arcadeMachines.Add(this);
    }
    private void OnDestroy() {
        arcadeMachines.Remove(this);
    }
}
