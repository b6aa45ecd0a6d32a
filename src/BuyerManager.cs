/*
 * Spawns shopper prefabs on the navigation mesh near a car or antique for sale, gives each one its
 * target, and sends it walking there. GetNearestSpawn picks the start point. For cars, unfinished
 * tutorials move the spawn to the house, and the arrival callback sends a notification and
 * completes WaitForBuyer.
 */
using System;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class BuyerManager : MonoBehaviour
{
    public static BuyerManager instance;

    /// <summary>
    /// Tries up to 100 random directions. Each try takes a point 5 units ahead of the item plus 20
    /// to 39 units along a random 3D direction, and snaps it to the nearest mesh point within 100.
    /// The first hit is returned. Vector3.zero means failure, and both Get overloads check for it.
    /// </summary>
    public Vector3 GetNearestSpawn(Vector3 position, Vector3 forward)
    {
        for (int i = 0; i < 100; i++)
        {
            Vector3 direction = UnityEngine.Random.insideUnitSphere.normalized;
            if (direction.magnitude < 0.5f)
            {
                direction.x = 1f;
            }
            if (NavMesh.SamplePosition(position + forward*5 + direction * UnityEngine.Random.Range(20, 40), out NavMeshHit navMeshHit, 100f, NavMesh.AllAreas))
                return navMeshHit.position;
        }
        return Vector3.zero;
    }
    
    /// <summary>
    /// A point counts as visible when its viewport x and y lie strictly between 0 and 1 and z is
    /// positive, meaning it is in front of the camera. A ray cast from the camera to just past the
    /// point marks it blocked if the first hit is anywhere other than the point.
    /// </summary>
    public bool PointInCameraView(Vector3 point)
    {
        var camera = Camera.main;
        Vector3 viewportPoint = camera.WorldToViewportPoint(point);
 
        var isInScreen = Is01(viewportPoint.x) && Is01(viewportPoint.y);
        var isInFrontView = viewportPoint.z > 0;
         
		RaycastHit hit;
        bool isBlocked = false;
        
        Vector3 direction = point - camera.transform.position;
        direction = direction.normalized;
        float distance = Vector3.Distance(camera.transform.position, point);


        if (Physics.Raycast(camera.transform.position, direction, out hit, distance + 0.05f))
        {
            if (hit.point != point)
            {
                isBlocked = true;
            }
        }

        return (isInScreen && isInFrontView && !isBlocked);
    }
    
    /// <summary>
    /// Bounds are exclusive, so a point exactly on a screen edge counts as outside.
    /// </summary>
    public bool Is01(float a) => a > 0f && a < 1f;

    private void Awake()
    {
        BuyerManager.instance = this;
    }

    public Buyer Get(CarStatus carStatus)
    {
        Vector3 nearestSpawn = this.GetNearestSpawn(carStatus.transform.position, carStatus.transform.forward);

        if (nearestSpawn == Vector3.zero)
        {
            return null;
        }

        // Until both tutorials are done, the buyer appears at the house spawn instead. A sampled
        // point must still be found first, or null is returned.
        if (!TutorialManager.instance.IsCompleted(TutorialType.WaitForBuyer) ||
            !TutorialManager.instance.IsCompleted(TutorialType.CompleteSellVehicle))
        {
            nearestSpawn = GameManager.instance.houseBuyerSpawnPosition.position;
        }
        
        Buyer buyer = Instantiate(this.buyers[UnityEngine.Random.Range(0, this.buyers.Length)].gameObject, nearestSpawn, Quaternion.identity).GetComponent<Buyer>();
        buyer.lookingCarForBuy = carStatus;
        
        // Replaces any callback set during spawn; Buyer.Update runs it once, when the buyer
        // reaches the car.
        buyer.OnDestinationReached = delegate()
        {
            Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "The buyer is waiting next to the vehicle"), NotificationType.Normal);
            TutorialManager.instance.Complete(TutorialType.WaitForBuyer);
        };
        
        // Targets 2 units in front of the car, the same spot Buyer.OnEnable uses.
        buyer.GetComponent<NavMeshAgent>().SetDestination(carStatus.transform.position + carStatus.transform.forward * 2f);
        return buyer;
    }

    public Buyer Get(Antique antique)
    {
        Vector3 nearestSpawn = this.GetNearestSpawn(antique.transform.position, antique.transform.forward);

        if (nearestSpawn == Vector3.zero)
        {
            return null;
        }
        
        Buyer buyer = Instantiate(this.buyers[UnityEngine.Random.Range(0, this.buyers.Length)].gameObject, nearestSpawn, Quaternion.identity).GetComponent<Buyer>();
        buyer.lookingAntiqueForBuy = antique;
        // Antique buyers walk to the antique itself and get no arrival callback.
        buyer.GetComponent<NavMeshAgent>().SetDestination(antique.transform.position);
        
        return buyer;
    }

    public Buyer[] buyers;
}
