/*
 * Shows speed and fuel for the car passed to Initialize, reading its rigidbody and fuel in every
 * LateUpdate. Until a car is set, it updates nothing. Each display element is optional and skipped
 * when unassigned.
 */
using GleyTrafficSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VehicleDashboardUI : MonoBehaviour
{
    public void Initialize(PlayerCar playerCar)
    {
        current = playerCar;
        gameObject.SetActive(true);
    }

    private void LateUpdate()
    {
        if (!current) return;

        // m/s times 3.6 gives km/h, which is then scaled by 1.5, so 10 m/s shows 54.
        var kmh = current.rb.velocity.magnitude * 3.6f * 1.5f;

        if (kmhText)
        {
            kmhText.text = kmh.ToString("0");
        }
        
        if (KMHNeedle)
        {
            // The needle turns one degree per displayed unit, negated on Z so it sweeps clockwise.
            // A reading of 54 gives -54.
            KMHNeedleRotation = kmh;
            KMHNeedle.transform.eulerAngles = new Vector3(KMHNeedle.transform.eulerAngles.x ,KMHNeedle.transform.eulerAngles.y ,-KMHNeedleRotation);
        }

        if (fuelNeedle)
        {
            // Maps the fuel fraction onto a 270 degree sweep, so half a tank turns 135 degrees.
            fuelNeedleRotation = current.fuel / current.fuelCapacity * 270;
            fuelNeedle.transform.eulerAngles = new Vector3(fuelNeedle.transform.eulerAngles.x ,fuelNeedle.transform.eulerAngles.y ,-fuelNeedleRotation);
        }

        if (fuelWarner)
        {
            // Above a fuel value of 10 the warner stays dark red. At 10 or below it turns bright
            // red.
            if (current.fuel > 10)
            {
                fuelWarner.color = new Color(0.197f, 0, 0, 1);
            }
            else
            {
                fuelWarner.color = Color.red;
            }
        }
    }

    public TextMeshProUGUI kmhText;

    public TextMeshProUGUI driftScoreText;
    
    public TextMeshProUGUI driftMultiplierText;

    public Image KMHNeedle;

    public Image fuelNeedle;
    
    public Image fuelWarner;
    
    float KMHNeedleRotation;

    float fuelNeedleRotation;

    PlayerCar current;
}
