// Stand-in for the rope package's controller (Rope.RopeController), the hose from a pump to its
// nozzle: the game sets forceRefreshTimer to the time at which the rope must be rebuilt after the
// nozzle jumps; nothing is drawn, so it only holds the value.
using UnityEngine;

namespace Rope
{
    public class RopeController : MonoBehaviour
    {
        public float forceRefreshTimer;
    }
}
