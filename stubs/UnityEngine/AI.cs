// Stand-in for Unity's navigation (UnityEngine.AI and the AI Navigation package), kept plain: the
// whole ground is walkable, so a sampled position is the point itself and an agent walks straight
// to its destination at its speed.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshData : Object { }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>The ground (height 0) is walkable everywhere, so the nearest point is the one on the
        /// ground at the same place, when it is within reach.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            float distance = Math.Abs(sourcePosition.y);
            bool found = distance <= maxDistance;
            hit = new NavMeshHit { position = found ? new Vector3(sourcePosition.x, 0, sourcePosition.z) : Vector3.zero, distance = found ? distance : 0, hit = found };
            return found;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120;
        public float acceleration { get; set; } = 8;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public int avoidancePriority { get; set; } = 50;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;

        [NonSerialized] Vector3 m_Destination;
        [NonSerialized] bool m_HasPath;
        [NonSerialized] bool m_IsStopped;
        [NonSerialized] Vector3 m_Velocity;

        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;

        public bool pathPending => false;

        public bool hasPath => m_HasPath;

        public Vector3 destination
        {
            get { return m_HasPath ? m_Destination : transform.position; }
            set { SetDestination(value); }
        }

        public bool isStopped
        {
            get { return m_IsStopped; }
            set
            {
                Check();
                m_IsStopped = value;
                if (value) m_Velocity = Vector3.zero;
            }
        }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float remainingDistance
        {
            get
            {
                Check();
                return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0;
            }
        }

        // Unity refuses these calls on an agent that is not on the navmesh.
        void Check()
        {
            if (!isOnNavMesh) throw new InvalidOperationException("\"" + (this ? name : "agent") + "\" can only be called on an active agent that has been placed on a NavMesh.");
        }

        public bool SetDestination(Vector3 target)
        {
            Check();
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public void ResetPath()
        {
            Check();
            m_HasPath = false;
            m_Velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_HasPath = false;
            m_Velocity = Vector3.zero;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            Check();
            return NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path);
        }

        internal override bool EngineLoop => true;

        // Each frame the agent walks straight toward its destination until it is within its stopping
        // distance (it stops just inside it, keeping its path); it turns to face where it walks. An
        // agent that reaches the destination itself has no path left.
        internal override void EngineUpdate()
        {
            if (!m_HasPath || m_IsStopped)
            {
                m_Velocity = Vector3.zero;
                return;
            }
            Vector3 pos = transform.position;
            Vector3 d = m_Destination - pos;
            float dist = d.magnitude;
            float step = speed * Time.deltaTime;
            if (dist <= Math.Max(stoppingDistance, 0.01f))
            {
                m_Velocity = Vector3.zero;
                if (dist <= 0.01f) m_HasPath = false;
                return;
            }
            float move = Math.Min(step, dist - Math.Max(0, stoppingDistance - 0.01f));
            Vector3 dir = d / dist;
            m_Velocity = Time.deltaTime > 0 ? dir * (move / Time.deltaTime) : Vector3.zero;
            if (updatePosition) transform.position = pos + dir * move;
            Vector3 flat = new Vector3(dir.x, 0, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
            if (stoppingDistance <= 0 && move >= dist - 1e-4f)
            {
                m_Velocity = Vector3.zero;
                m_HasPath = false;
            }
        }
    }

    public enum NavMeshObstacleShape
    {
        Capsule,
        Box
    }

    public class NavMeshObstacle : Behaviour
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        public bool carving { get; set; }
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Box;
    }
}

namespace Unity.AI.Navigation
{
    using UnityEngine;
    using UnityEngine.AI;

    public class NavMeshSurface : MonoBehaviour
    {
        public NavMeshData navMeshData { get; set; }

        /// <summary>The whole ground is walkable: nothing to rebuild.</summary>
        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
