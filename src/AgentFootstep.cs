/*
 * Plays a quiet footstep sound while this object's NavMeshAgent is moving and the object is within
 * 10 units of the main camera, and spaces the steps closer together as the agent gets faster.
 */
using UnityEngine;
using UnityEngine.AI;

public class AgentFootstep : MonoBehaviour
{
    NavMeshAgent navMeshAgent;
    static float footstepDelay = 0.85f;

    float lastFootstepTime = 0f;

    bool IsMoving()
    {
        if (navMeshAgent.enabled && navMeshAgent.isOnNavMesh && !navMeshAgent.isStopped)
        {
            // Below 0.2 units per second the agent counts as standing still, even when it is not
            // stopped.
            return navMeshAgent.velocity.magnitude > 0.2f;
        }
        return false;
    }

    private void Awake()
    {
        navMeshAgent = GetComponent<NavMeshAgent>();
    }

    private void Update()
    {
        // The gap between steps is the delay divided by agent speed, so at speed 3.5 a step plays
        // about every 0.24 seconds.
        if (navMeshAgent != null && IsMoving() && Time.time > lastFootstepTime + footstepDelay / navMeshAgent.speed && Vector3.Distance(Camera.main.transform.position, transform.position) < 10f)
        {
            lastFootstepTime = Time.time;
            SoundManager.instance.PlaySound(SoundManager.SoundType.Footstep, 0.25f);
        }
    }
}
