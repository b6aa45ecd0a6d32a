/*
 * Tracks benches customers can sit on. A bench joins the shared list only after its BuildingPart
 * reports PLACED, and it leaves the list when destroyed. Get returns a random bench with no
 * customer whose reference point is within 100 units, or null if none is.
 */
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Bench : MonoBehaviour
{
    public static List<Bench> benches = new List<Bench>();

    public StationCustomer customer;

    public Transform referencePosition;

    public static Bench Get(Vector3 pos)
    {
        List<Bench> list = new List<Bench>();
        for (int i = 0; i < benches.Count; i++)
        {
            if (benches[i] && Vector3.Distance(benches[i].referencePosition.position, pos) < 100f && benches[i].customer == null)
            {
                list.Add(benches[i]);
            }
        }
        if (list.Count > 0)
        {
            return list[Random.Range(0, list.Count)];
        }
        return null;
    }

    public Vector3 NavmeshPosition()
    {
        // Samples the navmesh within 3 units of a point one unit in front of the bench, on all
        // areas. It returns Vector3.zero when nothing is found.
        if (NavMesh.SamplePosition(transform.position + transform.forward, out var hit, 3f, -1))
        {
            return hit.position;
        }
        return Vector3.zero;
    }

    private IEnumerator Start()
    {
        // Waits until the part is placed, so benches still being positioned by the building system
        // are never handed out.
        yield return new WaitUntil(() => GetComponent<BuildingPart>() && GetComponent<BuildingPart>().State == BuildingPart.StateType.PLACED);
        benches.Add(this);
    }

    private void OnDestroy()
    {
        benches.Remove(this);
    }
}
