using UnityEngine;

/// <summary>
/// A customer car prefab and the reputation level from which stations start sending it.
/// </summary>
[System.Serializable]
public class VehicleForSpawn
{
    public GameObject vehicle;
    public int minimumReputationLevel;
}
