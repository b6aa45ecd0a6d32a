// Stand-in for the urban assets core under the traffic package (GleyUrbanAssets): the bases of a
// road and of a waypoint, and the grid of spawn waypoints. The urban manager builds the grid from
// the scene's waypoints the first time it is asked for: each waypoint, numbered in that order, is a
// spawn waypoint in the square cell under it for the vehicle types it allows.
using System.Collections.Generic;
using GleyTrafficSystem;
using UnityEngine;

namespace GleyUrbanAssets
{
    public class RoadBase : MonoBehaviour
    {
    }

    public class WaypointSettingsBase : MonoBehaviour
    {
    }

    public class SpawnWaypoint
    {
        public int waypointIndex;
        internal List<VehicleTypes> allowedVehicles;
    }

    public class GridManager
    {
        // The side of a cell, in metres.
        const float CellSize = 50f;

        readonly Dictionary<Vector2Int, List<SpawnWaypoint>> cells = new Dictionary<Vector2Int, List<SpawnWaypoint>>();

        internal GridManager(WaypointSettingsBase[] waypoints)
        {
            for (int i = 0; i < waypoints.Length; i++)
            {
                Vector3 position = waypoints[i].transform.position;
                Vector2Int cell = new Vector2Int(Mathf.FloorToInt(position.x / CellSize), Mathf.FloorToInt(position.z / CellSize));
                if (!cells.TryGetValue(cell, out List<SpawnWaypoint> list))
                {
                    list = new List<SpawnWaypoint>();
                    cells[cell] = list;
                }
                WaypointSettings settings = waypoints[i] as WaypointSettings;
                list.Add(new SpawnWaypoint { waypointIndex = i, allowedVehicles = settings != null ? settings.allowedCars : null });
            }
        }

        /// <summary>
        /// The centre of the cell, on the ground.
        /// </summary>
        public Vector3 GetCellPosition(Vector2Int cell)
        {
            return new Vector3((cell.x + 0.5f) * CellSize, 0, (cell.y + 0.5f) * CellSize);
        }

        public List<SpawnWaypoint> GetSpawnWaypointsForCell(Vector2Int cell, VehicleTypes vehicleType)
        {
            List<SpawnWaypoint> found = new List<SpawnWaypoint>();
            if (cells.TryGetValue(cell, out List<SpawnWaypoint> list))
            {
                foreach (SpawnWaypoint waypoint in list)
                {
                    if (waypoint.allowedVehicles != null && waypoint.allowedVehicles.Contains(vehicleType))
                    {
                        found.Add(waypoint);
                    }
                }
            }
            return found;
        }
    }

    public class UrbanManager : MonoBehaviour
    {
        public static UrbanManager urbanManagerInstance;

        GridManager gridManager;

        private void Awake()
        {
            urbanManagerInstance = this;
        }

        public GridManager GetGridManager()
        {
            if (gridManager == null)
            {
                gridManager = new GridManager(FindObjectsOfType<WaypointSettingsBase>());
            }
            return gridManager;
        }
    }
}
