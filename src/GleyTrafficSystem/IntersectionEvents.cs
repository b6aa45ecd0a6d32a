/*
 * Holds a serializable pair of intersection type and index. Also holds a static event through
 * which a caller can broadcast the current list of active intersections to every subscriber.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GleyTrafficSystem
{
    [System.Serializable]
    public struct IntersectionData
    {
        public IntersectionType type;
        public int index;

        public IntersectionData(IntersectionType type, int index)
        {
            this.type = type;
            this.index = index;
        }
    }

    public class IntersectionEvents : MonoBehaviour
    {
        public delegate void ActiveIntersectionsChanged(List<GenericIntersection> activeIntersections);
        public static event ActiveIntersectionsChanged onActiveIntersectionsChanged;

        public static void TriggetActiveIntersectionsChangedEvent(List<GenericIntersection> activeIntersections)
        {
            // The null check skips raising the event when nobody has subscribed, since invoking it
            // then would throw.
            if (onActiveIntersectionsChanged != null)
            {
                onActiveIntersectionsChanged(activeIntersections);
            }
        }
    }
}
