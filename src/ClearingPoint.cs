using UnityEngine;

/// <summary>
/// Manual wash bay: the car parked at positionReference is washed by the player or a washer. It
/// takes cars only once its building has been upgraded and while it is not switched off.
/// </summary>
[System.Serializable]
public class ClearingPoint
{
    public StationCar current;
    public UpgradeablePump upgradeablePump;
    public Disableable disableable;
    public Transform positionReference;
}
