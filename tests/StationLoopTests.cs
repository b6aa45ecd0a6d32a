/*
 * Checks the station's customer loop once the station is open. Two cars arrive, and one is made to
 * treat the other as an obstacle and move past it. A car then settles at a pump offering its fuel
 * type, with its customer waiting for fuel. Last, a walk-in customer with no car joins a grocery
 * line at the register carrying selected groceries. Waits run 60 to 90 s of Host time because
 * arrivals come from the game's own spawning.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StationLoopTests : GameTest
    {
        [Fact]
        public void CarsDriveToTheirPumpsAndWalkInsQueueAtTheRegister()
        {
            OpenStation();

            // The second car is held up behind the first and moved past it; removed during that
            // move, it has its colliders back for its next visit.
            StationCar[] cars = null;
            // The array is assigned inside the condition so the last scan's result is still
            // available after the wait.
            Assert.True(Host.RunUntil(() => (cars = Object.FindObjectsOfType<StationCar>()).Length == 2, 60));
            var mover = cars.OrderBy(c => c.transform.position.x).First();
            // The car with the smaller x is given the other car's collider as its obstacle.
            mover.obstacle = cars.First(c => c != mover).GetComponent<Collider>();
            // Its own collider turning off marks the start of the move past the obstacle.
            Assert.True(Host.RunUntil(() => !mover.GetComponent<Collider>().enabled, 15));
            mover.gameObject.SetActive(false);
            // Deactivated during that move, the car must still have every collider enabled,
            // inactive children included.
            Assert.All(mover.GetComponentsInChildren<Collider>(true), c => Assert.True(c.enabled));

            Assert.True(Host.RunUntil(() => World.station.pumps.Any(p => p.currentCar && p.currentCar.Stable()
                && Vector3.Distance(p.currentCar.transform.position, p.pointReference.position) < 1
                && p.currentCar.customer.stationCustomerStatus == StationCustomerStatus.WaitingFuel), 90));
            var pump = World.station.pumps.First(p => p.currentCar && p.currentCar.Stable());
            Assert.Contains(pump.currentCar.fuelType, pump.gasPump.fuelTypes);
            // While waiting for fuel, the customer has no parent transform.
            Assert.Null(pump.currentCar.customer.transform.parent);

            // A walk-in is a line's customer that has no stationCar.
            Assert.True(Host.RunUntil(() => World.register.groceryLines.Any(l => l.stationCustomer && !l.stationCustomer.stationCar), 90));
            var walkIn = World.register.groceryLines.First(l => l.stationCustomer).stationCustomer;
            Assert.NotEmpty(walkIn.selectedGroceries);
        }
    }
}
