using UnityEngine;

/// <summary>
/// Wash tunnel: the car is pulled from positionReference to exitPositionReference while the
/// animator's "Active" bool and the audio source run. It opens only at exactly requiredLevel.
/// </summary>
[System.Serializable]
public class AutoClearingPoint
{
    public StationCar current;
    public UpgradeablePump upgradeablePump;
    public Disableable disableable;
    public int requiredLevel = 1;
    public Animator animator;
    public AudioSource audioSource;
    public Transform positionReference;
    public Transform exitPositionReference;
}
