/*
 * Adds per-waypoint traffic data to WaypointSettingsBase: the allowed vehicle types, an integer
 * maxSpeed, and flags named giveWay, enter, exit, speedLocked and carsLocked.
 */
using GleyUrbanAssets;
using System.Collections.Generic;
using UnityEngine;

namespace GleyTrafficSystem
{
    /// <summary>
    /// Settings for each waypoint
    /// </summary>
    public class WaypointSettings : WaypointSettingsBase
    {
        public List<VehicleTypes> allowedCars;
        public int maxSpeed;
        public bool giveWay;
        public bool enter;
        public bool exit;
        public bool speedLocked;
        public bool carsLocked;
    }
}
