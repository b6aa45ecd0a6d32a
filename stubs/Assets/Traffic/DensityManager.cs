// Stand-in for the traffic package's density manager (GleyTrafficSystem.DensityManager): the city's traffic
// vehicles, taken from the scene when it starts, and removing one by its index, which takes it off
// the list and off the road.
using System.Collections.Generic;
using UnityEngine;

namespace GleyTrafficSystem
{
    public class DensityManager : MonoBehaviour
    {
        public TrafficVehicles trafficVehicles = new TrafficVehicles();

        private void Start()
        {
            foreach (VehicleComponent vehicle in FindObjectsOfType<VehicleComponent>())
            {
                vehicle.index = trafficVehicles.GetVehicleList().Count;
                trafficVehicles.GetVehicleList().Add(vehicle);
                DensityEvents.TriggerVehicleAddedEvent(vehicle.index);
            }
        }

        public void RemoveVehicle(int vehicleIndex)
        {
            VehicleComponent vehicle = trafficVehicles.GetVehicleList().Find(v => v != null && v.GetIndex() == vehicleIndex);
            if (vehicle != null)
            {
                trafficVehicles.GetVehicleList().Remove(vehicle);
                vehicle.gameObject.SetActive(false);
            }
        }
    }

    public class TrafficVehicles
    {
        readonly List<VehicleComponent> vehicles = new List<VehicleComponent>();

        public List<VehicleComponent> GetVehicleList()
        {
            return vehicles;
        }
    }

    /// <summary>
    /// A traffic vehicle, known to the density manager by its index.
    /// </summary>
    public class VehicleComponent : MonoBehaviour
    {
        internal int index;

        public int GetIndex()
        {
            return index;
        }
    }
}
