using UnityEngine;

/// <summary>
/// Tyre bay: the car waits at positionReference while its damaged tyres are pumped. The inflate
/// tool placed nearest to it links itself in inflateTool; without one the bay takes no cars.
/// </summary>
[System.Serializable]
public class InflatePoint
{
    public StationCar current;
    public InflateTool inflateTool;
    public Transform positionReference;
}
