/*
 * Edits the name of the station nearest the main camera, with no distance limit; the field is
 * filled on enable, and SetName writes to whichever station is nearest at that moment.
 */
using TMPro;
using UnityEngine;

public class StationSignEditPanel : MonoBehaviour
{
    public TMP_InputField nameInputField;

    private void OnEnable()
    {
        nameInputField.text = StationManager.GetNearest(Camera.main.transform.position, float.PositiveInfinity).stationName;
    }

    public void SetName(string n)
    {
        StationManager.GetNearest(Camera.main.transform.position, float.PositiveInfinity).stationName = n;
    }
}
