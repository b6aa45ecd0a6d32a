using UnityEngine;

/// <summary>
/// Repair bay with a car lift. The car parked on positionReference follows it, so the lift raises
/// the car while its tyres are worked on and lowers it when they are all done; the car pays and
/// leaves only once the lift is down again. StationManager calls OnStart in its Start and OnUpdate
/// every frame.
/// </summary>
[System.Serializable]
public class RepairingPoint
{
    public StationCar current;
    public UpgradeablePump upgradeablePump;
    public Disableable disableable;
    public Transform positionReference;
    /// <summary>
    /// How far the lift raises the car, and how fast it moves in units per second.
    /// </summary>
    public float liftHeight = 1.2f;
    public float liftSpeed = 0.6f;

    Vector3 basePosition;
    float lift;

    /// <summary>
    /// The lift is down once it is back at the height taken in OnStart, and the player is not still
    /// at one of the parked car's tyres.
    /// </summary>
    public bool Usable()
    {
        if (Repairable.IsUsing && current != null && Repairable.IsUsing.GetComponentInParent<StationCar>() == current)
        {
            return false;
        }
        return lift <= 0f;
    }

    public void OnStart()
    {
        lift = 0f;
        if (positionReference)
        {
            basePosition = positionReference.position;
        }
    }

    public void OnUpdate()
    {
        // A car that was hidden, destroyed or sent off another way frees the bay, since it never
        // gives its claim back itself.
        if (current != null && (!current.gameObject.activeInHierarchy ||
            (current.stationCarStatus != StationCarStatus.ToRepairing && current.stationCarStatus != StationCarStatus.Repairing)))
        {
            current = null;
        }

        // Up while the parked car still has tyres to fix, down otherwise.
        bool up = current != null && current.stationCarStatus == StationCarStatus.Repairing && !current.AllRepaired();
        lift = Mathf.MoveTowards(lift, up ? 1f : 0f, Time.deltaTime * liftSpeed / Mathf.Max(liftHeight, 0.01f));

        if (positionReference)
        {
            positionReference.position = basePosition + Vector3.up * (liftHeight * lift);
        }
    }
}
