using System.Collections.Generic;
using UnityEngine;

namespace GleyTrafficSystem
{
    /// <summary>
    /// Various types of behavior for picking spawn waypoints for cars.
    /// </summary>
    public class GetBestNeighbor
    {
        static GleyUrbanAssets.GridManager gridManager;
        /// <summary>
        /// Get a semi-random waypoint.
        /// Keep in mind that the waypoint grid is actually a combination of individual "micro" grids.
        /// Each micro grid contains a list of road waypoints based on certain conditions.
        /// This method picks up one of the micro grids randomly then picks a random waypoint from this micro grid
        /// </summary>
        /// <param name="neighbors">Grid coordinates</param>
        /// <param name="position">Position in world space</param>
        /// <param name="direction">Direction in world space</param>
        /// <param name="vehicleType">Vehicle Types</param>
        /// <returns>Semi-random waypoint index</returns>
        public static int GetRandomSpawnWaypoint(List<Vector2Int> neighbors, Vector3 position, Vector3 direction, VehicleTypes vehicleType)
        {
            // The grid manager is fetched once and cached for later calls, so the urban manager
            // must exist by the first call.
            if (gridManager == null)
            {
                gridManager = GleyUrbanAssets.UrbanManager.urbanManagerInstance.GetGridManager();
            }
            // neighbors must not be empty: Random.Range(0, 0) returns 0 and indexing an empty list
            // throws. Only one cell is tried, so a cell without spawn waypoints gives -1 even when
            // other cells have some.
            Vector2Int bestNeighbor = neighbors[Random.Range(0, neighbors.Count)];
            List<GleyUrbanAssets.SpawnWaypoint> bestNeighbors = gridManager.GetSpawnWaypointsForCell(bestNeighbor, vehicleType);
            if (bestNeighbors.Count>0)
            {
                return bestNeighbors[Random.Range(0, bestNeighbors.Count)].waypointIndex;
            }
            // -1 means no spawn waypoint was found for this vehicle type.
            return -1;
        }

        /// <summary>
        /// Returns a random waypoint from the cell that best matches a given direction
        /// </summary>
        /// <param name="neighbors">Grid coordinates</param>
        /// <param name="position">Position in world space</param>
        /// <param name="direction">Direction in world space</param>
        /// <param name="vehicleType">Vehicle Types</param>
        /// <returns>Waypoint index from the cell that best matches the desired direction</returns>
        public static int GetForwardSpawnWaypoint(List<Vector2Int> neighbors, Vector3 position, Vector3 direction, VehicleTypes vehicleType)
        {
            if (gridManager == null)
            {
                gridManager = GleyUrbanAssets.UrbanManager.urbanManagerInstance.GetGridManager();
            }
            // Picks the cell whose centre lies at the smallest angle from direction. If neighbors
            // is empty or every angle is exactly 180, cell (0,0) is used.
            Vector2Int bestNeighbor = Vector2Int.zero;
            float minAngle = 180;
            for (int i = 0; i < neighbors.Count; i++)
            {
                float angle = Vector3.Angle(gridManager.GetCellPosition(neighbors[i]) - position, direction);
                if (angle<minAngle)
                {
                    bestNeighbor = neighbors[i];
                    minAngle = angle;
                }
            }

            // Like the random variant, returns -1 when the chosen cell has no matching spawn
            // waypoint.
            List<GleyUrbanAssets.SpawnWaypoint> bestNeighbors = gridManager.GetSpawnWaypointsForCell(bestNeighbor, vehicleType);
            if (bestNeighbors.Count > 0)
            {
                return bestNeighbors[Random.Range(0, bestNeighbors.Count)].waypointIndex;
            }
            return -1;
       
        }
    }
}
