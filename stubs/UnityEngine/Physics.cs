// Stand-in for Unity's physics, kept plain: colliders have world bounds (boxes around their shape);
// ray, line, sphere and overlap queries test those bounds; each fixed step integrates non-kinematic
// bodies (gravity down to the ground at height 0, wheels driving a car along its forward axis) and
// sends trigger and collision messages for overlapping bounds when one side has a body.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;

        public Collider collider => m_Collider;
        public GameObject gameObject => m_Collider.gameObject;
        public Transform transform => m_Collider.transform;
        public Rigidbody rigidbody => m_Collider.attachedRigidbody;
        public Vector3 relativeVelocity => m_RelativeVelocity;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger { get; set; }

        public PhysicMaterial material { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        /// <summary>The world-space box around the collider's shape.</summary>
        public Bounds bounds => WorldBox(LocalCenter, LocalSize);

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;

        internal bool Live => m_Enabled && !m_Destroyed && gameObject.activeInHierarchy && !Engine.IsPrefab(gameObject);

        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            Quaternion r = transform.rotation;
            Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
            return new Bounds(transform.TransformPoint(center), ext * 2);
        }

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class PhysicMaterial : Object { }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Vector3.one * radius * 2;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;

        internal override Vector3 LocalCenter => center;

        internal override Vector3 LocalSize
        {
            get
            {
                var s = Vector3.one * radius * 2;
                s[direction] = Math.Max(height, radius * 2);
                return s;
            }
        }
    }

    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
        public Mesh sharedMesh { get; set; }

        internal override Vector3 LocalCenter => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
        internal override Vector3 LocalSize => sharedMesh != null ? sharedMesh.bounds.size : Vector3.one;
    }

    public struct WheelHit
    {
        public Vector3 point { get; set; }
        public float sidewaysSlip { get; set; }
        public Collider collider { get; set; }
    }

    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float mass { get; set; } = 20;
        public float suspensionDistance { get; set; } = 0.3f;
        [field: NonSerialized] public float rpm { get; internal set; }
        [field: NonSerialized] internal float spin;

        /// <summary>The ground is everywhere.</summary>
        public bool isGrounded => Live;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 0.5f, radius * 2, radius * 2);

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center);
            quat = transform.rotation * Quaternion.Euler(spin, steerAngle, 0);
        }

        public bool GetGroundHit(out WheelHit hit)
        {
            // The hit point is always one radius below the wheel's position, and collider and
            // sidewaysSlip are left at their defaults, while Unity fills the hit from the actual
            // contact.
            hit = new WheelHit { point = transform.position - transform.up * radius };
            return isGrounded;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        [field: NonSerialized] public Vector3 velocity { get; private set; }

        /// <summary>
        /// True when the capsule's bottom is within 0.05 of height 0, while Unity's value comes
        /// from the collisions of the last Move.
        /// </summary>
        public bool isGrounded => transform.position.y - height * 0.5f + center.y <= 0.05f;

        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2);

        /// <summary>Moves by the motion, not below the ground at height 0.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 p = transform.position + motion;
            float bottom = center.y - height * 0.5f;
            CollisionFlags flags = CollisionFlags.None;
            if (p.y + bottom < 0)
            {
                p.y = -bottom;
                flags = CollisionFlags.Below;
            }
            velocity = Time.deltaTime > 0 ? (p - transform.position) / Time.deltaTime : Vector3.zero;
            transform.position = p;
            return flags;
        }
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        [field: NonSerialized] public Vector3 velocity { get; set; }
        [field: NonSerialized] public Vector3 angularVelocity { get; set; }
        [NonSerialized] internal Vector3 force;
        [NonSerialized] internal Vector3 torque;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// Sets the transform at once, while Unity moves a kinematic body during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;

        public void MoveRotation(Quaternion r) => transform.rotation = r;

        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);

        public void AddForce(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: force += f * mass; break;
                case ForceMode.Impulse: velocity += f / mass; break;
                case ForceMode.VelocityChange: velocity += f; break;
            }
        }

        /// <summary>
        /// The position is ignored, so no torque arises, while Unity also turns the body.
        /// </summary>
        public void AddForceAtPosition(Vector3 f, Vector3 position) => AddForce(f);

        public void AddTorque(Vector3 t) => torque += t;

        /// <summary>
        /// The mode is ignored and torque is later divided by mass alone, while Unity applies the
        /// mode and the inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 t, ForceMode mode) => torque += t;

        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }

        internal void Integrate(float dt)
        {
            if (isKinematic)
            {
                force = torque = velocity = angularVelocity = Vector3.zero;
                return;
            }
            var wheels = GetComponentsInChildren<WheelCollider>().Where(w => w.Live).ToArray();
            Vector3 v = velocity + force / mass * dt;
            if (useGravity) v += Physics.gravity * dt;
            Vector3 w = angularVelocity + torque / mass * dt;
            force = torque = Vector3.zero;
            if (wheels.Length > 0) v = Drive(wheels, v, dt, ref w);
            v *= Math.Max(0, 1 - drag * dt);
            w *= Math.Max(0, 1 - angularDrag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            // Any one rotation flag stops all rotation, while Unity freezes only the flagged axes.
            if ((constraints & RigidbodyConstraints.FreezeRotation) != 0) w = Vector3.zero;

            Vector3 p = transform.position + v * dt;
            float lowest = Lowest(p - transform.position);
            if (lowest < 0)
            {
                p.y -= lowest;
                if (v.y < 0) v.y = 0;
                if (wheels.Length == 0) { v.x *= 0.9f; v.z *= 0.9f; w *= 0.9f; }
            }
            transform.position = p;
            if (w.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
            velocity = v;
            angularVelocity = w;
        }

        // Lowest point of the body's colliders after a move, relative to the ground at height 0.
        float Lowest(Vector3 move)
        {
            float lowest = float.MaxValue;
            foreach (var c in GetComponentsInChildren<Collider>())
                if (c.Live && !c.isTrigger && !(c is WheelCollider)) lowest = Math.Min(lowest, c.bounds.min.y + move.y);
            foreach (var wc in GetComponentsInChildren<WheelCollider>())
                if (wc.Live) lowest = Math.Min(lowest, wc.transform.position.y + move.y - wc.radius);
            return lowest == float.MaxValue ? 0 : lowest;
        }

        // Wheels keep the body rolling along its forward axis: motor torque speeds it up, brake torque
        // slows it, and the steering wheels' mean angle turns it about its up axis.
        Vector3 Drive(WheelCollider[] wheels, Vector3 v, float dt, ref Vector3 w)
        {
            Vector3 fwd = transform.forward;
            fwd.y = 0;
            fwd = fwd.normalized;
            float speed = Vector3.Dot(v, fwd);
            float motor = 0, brake = 0, steer = 0, radius = 0;
            int steering = 0;
            foreach (var wc in wheels)
            {
                motor += wc.motorTorque;
                brake += wc.brakeTorque;
                radius += wc.radius;
                if (wc.steerAngle != 0) { steer += wc.steerAngle; steering++; }
            }
            radius = Math.Max(0.1f, radius / wheels.Length);
            float m = Math.Max(1, mass);
            speed += motor / (m * radius) * dt;
            float slow = brake / (m * radius) * dt + 0.3f * dt;
            speed = Math.Abs(speed) <= slow ? 0 : speed - Math.Sign(speed) * slow;

            if (steering > 0 && Math.Abs(speed) > 0.01f)
            {
                float front = wheels.Max(x => transform.InverseTransformPoint(x.transform.position).z);
                float back = wheels.Min(x => transform.InverseTransformPoint(x.transform.position).z);
                float wheelBase = Math.Max(1, front - back);
                float yawRate = speed * (float)Math.Tan(steer / steering * Mathf.Deg2Rad) / wheelBase;
                transform.rotation = Quaternion.AngleAxis(yawRate * dt * Mathf.Rad2Deg, Vector3.up) * transform.rotation;
                fwd = transform.forward;
                fwd.y = 0;
                fwd = fwd.normalized;
            }
            w = Vector3.zero;
            foreach (var wc in wheels)
            {
                wc.rpm = speed / (2 * Mathf.PI * wc.radius) * 60;
                wc.spin = Mathf.Repeat(wc.spin + wc.rpm * 6 * dt, 360);
            }
            return fwd * speed + new Vector3(0, v.y, 0);
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
            gravity = new Vector3(0, -9.81f, 0);
        }

        static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in Engine.Colliders())
            {
                var col = (Collider)c;
                if (!col.Live) continue;
                if (col.isTrigger && !triggers) continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                yield return col;
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The nearest collider whose bounds the ray enters within the distance; colliders that
        /// hold the origin are not hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            bool found = false;
            foreach (var c in Live(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                if (b.Contains(ray.origin)) continue;
                if (!b.IntersectRay(ray, out float d) || d > best) continue;
                best = d;
                found = true;
                Vector3 p = ray.GetPoint(d);
                hitInfo = new RaycastHit { m_Collider = c, point = p, distance = d, normal = Normal(b, p) };
            }
            return found;
        }

        static Vector3 Normal(Bounds b, Vector3 p)
        {
            Vector3 local = p - b.center;
            Vector3 e = b.extents;
            float nx = e.x > 0 ? Math.Abs(local.x) / e.x : 0, ny = e.y > 0 ? Math.Abs(local.y) / e.y : 0, nz = e.z > 0 ? Math.Abs(local.z) / e.z : 0;
            if (nx >= ny && nx >= nz) return new Vector3(Math.Sign(local.x), 0, 0);
            if (ny >= nz) return new Vector3(0, Math.Sign(local.y), 0);
            return new Vector3(0, 0, Math.Sign(local.z));
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Linecast(start, end, out _, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Live(layerMask, queryTriggerInteraction).Any(c => c.bounds.SqrDistance(position) <= radius * radius);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Live(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((collider1, collider2));
                ignored.Add((collider2, collider1));
            }
            else
            {
                ignored.Remove((collider1, collider2));
                ignored.Remove((collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignored.Contains((collider1, collider2));

        static bool Moves(Collider c) => c is CharacterController || c.attachedRigidbody != null;

        // One fixed step: bodies move, then Enter/Stay/Exit go to both sides of every overlapping pair
        // in which one side has a body (or is a character controller).
        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.Bodies())
                if (!rb.m_Destroyed && rb.gameObject.activeInHierarchy && !Engine.IsPrefab(rb.gameObject))
                    rb.Integrate(dt);

            var live = Engine.Colliders().Cast<Collider>().Where(c => c.Live && !(c is WheelCollider)).ToArray();
            var boxes = live.Select(c => c.bounds).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var order = Enumerable.Range(0, live.Length).OrderBy(i => boxes[i].min.x).ToArray();
            for (int oi = 0; oi < order.Length; oi++)
            {
                int i = order[oi];
                Collider a = live[i];
                bool am = Moves(a);
                for (int oj = oi + 1; oj < order.Length; oj++)
                {
                    int j = order[oj];
                    if (boxes[j].min.x > boxes[i].max.x) break;
                    Collider b = live[j];
                    if (!am && !Moves(b)) continue;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    if (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (ignored.Contains((a, b))) continue;
                    var key = a.m_InstanceId < b.m_InstanceId ? (a, b) : (b, a);
                    now.Add(key);
                }
            }
            foreach (var pair in now)
            {
                bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
                if (touching.Contains(pair)) { if (trigger) Send(pair, 1); }
                else Send(pair, trigger ? 0 : 3);
            }
            foreach (var pair in touching)
                if (!now.Contains(pair) && (pair.Item1.isTrigger || pair.Item2.isTrigger)) Send(pair, 2);
            touching = now;
        }

        static void Send((Collider a, Collider b) pair, int kind)
        {
            Deliver(pair.a, pair.b, kind);
            Deliver(pair.b, pair.a, kind);
        }

        // Messages go to the collider's object and, when it is elsewhere, to its body's object.
        static void Deliver(Collider self, Collider other, int kind)
        {
            if (self.m_Destroyed || other.m_Destroyed) return;
            object arg = other;
            if (kind == 3)
            {
                var rb = other.attachedRigidbody;
                arg = new Collision { m_Collider = other, m_RelativeVelocity = (rb != null ? rb.velocity : Vector3.zero) - (self.attachedRigidbody != null ? self.attachedRigidbody.velocity : Vector3.zero) };
            }
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var go in targets)
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled && mb.m_Awoken && !mb.m_Destroyed) Engine.SendTrigger(c, kind, arg);
        }
    }

    public static class Physics2D
    {
        /// <summary>
        /// Always empty, while Unity finds the 2D colliders in the circle.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => new Collider2D[0];
    }

    public class Collider2D : Component { }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        public Vector2 position { get; set; }
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }

        /// <summary>
        /// Mass is ignored for both modes, while Unity divides by mass. Changing velocity or
        /// position here never moves the transform.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;

        /// <summary>
        /// The mode and the inertia are ignored.
        /// </summary>
        public void AddTorque(float torque, ForceMode2D mode) => angularVelocity += torque;
    }
}
