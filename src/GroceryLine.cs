using UnityEngine;

/// <summary>
/// One place in a register's checkout queue: the customer standing in it and where they wait.
/// The register sets cashRegister on each of its lines in Start.
/// </summary>
[System.Serializable]
public class GroceryLine
{
    public StationCustomer stationCustomer;
    public Transform waitPositionReference;
    public CashRegister cashRegister;
}
