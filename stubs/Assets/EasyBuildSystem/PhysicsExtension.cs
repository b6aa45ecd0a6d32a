// Stand-in for the Easy Build System package's physics helper (PhysicsExtension): what overlaps a
// turned box, by the colliders' bounds as the engine stand-in's physics uses them.
using System.Collections.Generic;
using UnityEngine;

namespace EasyBuildSystem.Features.Runtime.Extensions
{
    public static class PhysicsExtension
    {
        /// <summary>
        /// The colliders in the layers whose bounds overlap the box (of the given size, centred on
        /// the position and turned by the rotation), or the T each of them is or belongs to.
        /// </summary>
        public static T[] GetNeighborsType<T>(Vector3 position, Vector3 size, Quaternion rotation, LayerMask layerMask, QueryTriggerInteraction query)
        {
            Vector3 half = size * 0.5f;
            Vector3 x = rotation * new Vector3(half.x, 0, 0);
            Vector3 y = rotation * new Vector3(0, half.y, 0);
            Vector3 z = rotation * new Vector3(0, 0, half.z);
            Vector3 extents = new Vector3(
                Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            Bounds box = new Bounds(position, extents * 2);
            bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);

            List<T> found = new List<T>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || !collider.gameObject.activeInHierarchy || (collider.isTrigger && !triggers))
                {
                    continue;
                }
                if ((layerMask.value & (1 << collider.gameObject.layer)) == 0 || !collider.bounds.Intersects(box))
                {
                    continue;
                }
                T item = collider is T self ? self : collider.GetComponentInParent<T>();
                if (item != null && !found.Contains(item))
                {
                    found.Add(item);
                }
            }
            return found.ToArray();
        }
    }
}
