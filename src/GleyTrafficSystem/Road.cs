/*
 * A road type for the traffic system that adds nothing to GleyUrbanAssets.RoadBase.
 */
using UnityEngine;

namespace GleyTrafficSystem
{
    public class Road : GleyUrbanAssets.RoadBase
    {
    }
}
