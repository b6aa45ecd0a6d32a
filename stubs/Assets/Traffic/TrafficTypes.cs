// Stand-in for the traffic package's shared types (the GleyTrafficSystem namespace of the game's copy of it):
// blinker states, vehicle types, drive actions, intersection types and traffic light colours, with
// the values the game names, and the base of an intersection.
using UnityEngine;

namespace GleyTrafficSystem
{
    public enum BlinkType
    {
        Stop,
        BlinkLeft,
        BlinkRight
    }

    /// <summary>
    /// The kinds of traffic vehicle a waypoint allows; the game names none.
    /// </summary>
    public enum VehicleTypes
    {
    }

    public enum SpecialDriveActionTypes
    {
        StopInDistance,
        AvoidReverse
    }

    /// <summary>
    /// The kinds of intersection; the game names none.
    /// </summary>
    public enum IntersectionType
    {
    }

    public enum TrafficLightsColor
    {
        Red,
        Yellow,
        Green
    }

    /// <summary>
    /// An intersection of the road network, as the intersection events pass them on.
    /// </summary>
    public class GenericIntersection : MonoBehaviour
    {
    }
}
