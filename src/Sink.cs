/*
 * At start, registers the sink with the station manager within 200 units, or destroys the sink
 * when no manager is found. NavmeshPosition returns the nearest navmesh point within 3 units of
 * sitPosition, or Vector3.zero when sampling fails.
 */
using UnityEngine;
using UnityEngine.AI;

public class Sink : MonoBehaviour
{
    public StationCustomer customer;
    private StationManager stationManager;
    public Transform sitPosition;
    public Vector3 NavmeshPosition()
    {
        if (NavMesh.SamplePosition(sitPosition.position, out NavMeshHit hit, 3f, NavMesh.AllAreas))
        {
            return hit.position;
        }
        return Vector3.zero;
    }

    private void Start()
    {
        stationManager = StationManager.GetNearest(transform.position, 200);
        if (stationManager == false)
        {
            Destroy(gameObject);
            return;
        }
        stationManager.sinks.Add(this);
    }
}
