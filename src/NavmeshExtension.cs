/*
 * Extension methods that pick a random point on the navigation mesh within a radius, around the
 * agent's own position or around a given point. Both add a random offset inside a sphere of that
 * radius and then snap it to the nearest mesh position within the same radius.
 */
using UnityEngine;
using UnityEngine.AI;

public static class NavmeshExtension 
{
    public static Vector3 RandomNavmeshLocation(this NavMeshAgent agent, float radius)
    {
        Vector3 randomDirection = Random.insideUnitSphere * radius;
        randomDirection += agent.transform.position;
        NavMeshHit hit;
        Vector3 finalPosition = Vector3.zero;
        // Area mask 1 samples only navmesh area index 0. If no mesh point lies within radius of
        // the offset, Vector3.zero is returned, which is the same value as a hit at the world
        // origin.
        if (NavMesh.SamplePosition(randomDirection, out hit, radius, 1))
        {
            finalPosition = hit.position;
        }
        return finalPosition;
    }
    
    /// <summary>
    /// Works like the overload above, but the offset is centred on point instead of the agent's
    /// position, and a failed sample also returns Vector3.zero.
    /// </summary>
    public static Vector3 RandomNavmeshLocation(this NavMeshAgent agent, Vector3 point, float radius)
    {
        Vector3 randomDirection = Random.insideUnitSphere * radius;
        randomDirection += point;
        NavMeshHit hit;
        Vector3 finalPosition = Vector3.zero;
        if (NavMesh.SamplePosition(randomDirection, out hit, radius, 1))
        {
            finalPosition = hit.position;
        }
        return finalPosition;
    }
}
