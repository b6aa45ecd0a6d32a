/*
 * Three static lookups give a fixed special drive action for each kind of obstacle: StopInDistance
 * for the player and for dynamic objects, AvoidReverse for buildings.
 */
using UnityEngine;

namespace GleyTrafficSystem
{
    public class AvailableInteractions
    {
        public static SpecialDriveActionTypes PlayerInteraction()
        {
            return SpecialDriveActionTypes.StopInDistance;
        }

        public static SpecialDriveActionTypes BuildingInteraction()
        {
            return SpecialDriveActionTypes.AvoidReverse;
        }

        public static SpecialDriveActionTypes DynamicObjectInteraction()
        {
            return SpecialDriveActionTypes.StopInDistance;
        }
    }
}
