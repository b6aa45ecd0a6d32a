/*
 * Button handlers that get a stuck game going again, each resetting one thing: the player's
 * position, traffic, customers, workers, carts, tools, vehicles in repair points or the player's
 * own cars. Each button method calls a public static reset that can also be called directly, and
 * some also send a notification or achievement. The traffic, customer, worker and cart resets wrap
 * their work in a catch that swallows any exception, so a failure stops that reset part-way with
 * no message.
 */
using UnityEngine;
using SUPERCharacter;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using TMPro;
using UnityEngine.AI;
using GleyTrafficSystem;
using UnityEngine.Events;
using Group3d.Notifications;
public class EmergencyPanel : MonoBehaviour
{
    public void OnClickToResetMyPosition()
    {
        // The CharacterController is switched off around the move because, while enabled, it would
        // override a direct change to the transform.
        SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = false;
        // Always the first station's customer spawn point, raised one unit.
        SUPERCharacterAIO.instance.transform.position = StationManager.stationManagers[0].customerSpawnPointReference.position + Vector3.up;
        SUPERCharacterAIO.instance.GetComponent<CharacterController>().enabled = true;
        Notifications.Send("Position Resetted");
    }
    public void OnClickToResetTraffic()
    {
        ResetTraffic();
        AchievementManager.instance.SetAchievement("Reset Traffic");
        Notifications.Send("Traffic Resetted");
    }
    public static void ResetTraffic()
    {
        try
        {
            foreach (StationCar stationCar in FindObjectsOfType<StationCar>())
            {
                // Idle station cars stay; cars in any other state are destroyed.
                if (stationCar.stationCarStatus != StationCarStatus.Idle)
                {
                    Destroy(stationCar.gameObject);
                }
            }
            foreach (Car item in FindObjectsOfType<Car>())
            {
                // Each traffic Car runs WorstCaseScenario before it is destroyed.
                item.WorstCaseScenario();
                Destroy(item.gameObject);
            }
            DensityManager densityManager = FindObjectOfType<DensityManager>();
            if (densityManager)
            {
                // Walks the list from its end, since RemoveVehicle shrinks it.
                for (int i = densityManager.trafficVehicles.GetVehicleList().Count - 1; i >= 0; i--)
                {
                    densityManager.RemoveVehicle(densityManager.trafficVehicles.GetVehicleList()[i].GetIndex());
                }
            }
        }
        catch
        {

        }
    }
    public void OnClickToResetCustomers()
    {
        ResetCustomers();
    }
    public static void ResetCustomers()
    {
        try
        {
            foreach (StationCustomer item in FindObjectsOfType<StationCustomer>())
            {
                    Destroy(item.gameObject);
            }
        }
        catch
        {

        }
    }
    public void OnClickToResetWorkers()
    {
        ResetWorkers();
    }
    public static void ResetWorkers()
    {
        try
        {
            foreach (Worker item in FindObjectsOfType<Worker>())
            {
                item.animator.Play("Idle");
                item.navMeshAgent.enabled = true;
                item.navMeshAgent.ResetPath();
                // Each worker is warped, not walked, to the customer spawn point of the station
                // nearest to it, and its state, destination and targets are cleared so it starts
                // again from Idle.
                item.navMeshAgent.Warp(StationManager.GetNearest(item.transform.position, Mathf.Infinity).customerSpawnPointReference.position);
                item.animator.Play("Idle");
                item.workerState = WorkerState.Idle;
                item.currentDestination = Vector3.zero;
                item.currentTarget = null;
                item.currentCar = null;
            }
        }
        catch
        {

        }
    }
    public void OnClickToResetCart()
    {
        ResetCart();
    }
    public static void ResetCart()
    {
        try
        {
            foreach (Cart item in FindObjectsOfType<Cart>())
            {
                item.ResetIt();
            }
        }
        catch
        {

        }
    }
    public void OnClickToResetTools()
    {
        ResetTools();
    }
    public static void ResetTools()
    {
        foreach (Equippable item in FindObjectsOfType<Equippable>())
        {
            // Each tool goes to the order spawn point of the station nearest to that tool.
            item.transform.position = StationManager.GetNearest(item.transform.position, Mathf.Infinity).orderSpawnPointReference.position;
        }
    }
    public void OnClickToResetRepair()
    {
        ResetRepair();
    }
    public static void ResetRepair()
    {
        // The station is chosen by how near it is to the main camera, and the current vehicle at
        // each of its repairing points is destroyed.
        foreach (RepairingPoint point in StationManager.GetNearest(Camera.main.transform.position, Mathf.Infinity).repairingPoints)
        {
            if (point.current)
            {
                Destroy(point.current.gameObject);
            }
        }
    }
    public void OnClickToResetMyCars()
    {
        // Does nothing until the SellCar tutorial step is completed.
        if(TutorialManager.instance.IsCompleted(TutorialType.SellCar)) 
        {
            ResetMyCars();
        }
        
    }
    public static void ResetMyCars() {
        CarStatus[] carStatuses = FindObjectsOfType<CarStatus>();
        // slot walks the home slots in turn and wraps to 0, so with more owned cars than slots some
        // share a position.
        int slot = 0;
        foreach (CarStatus car in carStatuses)
        {
            if (car.ownedByPlayer)
            {
                car.transform.position = GameManager.instance.carPositionReferences[slot].position;
                car.transform.rotation = GameManager.instance.carPositionReferences[slot].rotation;
                    // The Rigidbody's velocities are zeroed and its pose is set along with the
                    // transform, so physics neither carries the car on nor moves it back.
                    if (car.GetComponent<Rigidbody>())
                    {
                        car.GetComponent<Rigidbody>().velocity = Vector3.zero;
                        car.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
                        car.GetComponent<Rigidbody>().position = GameManager.instance.carPositionReferences[slot].position;
                        car.GetComponent<Rigidbody>().rotation = GameManager.instance.carPositionReferences[slot].rotation;
                    }
                slot++;
                // With 3 home positions and 5 owned cars, the cars fill slots 0, 1, 2, 0, 1; cars
                // not owned by the player stay where they are.
                if (slot >= GameManager.instance.carPositionReferences.Length)
                {
                    slot = 0;
                }
            }
        }
        Notifications.Send("Cars sent to home");
    }
}
