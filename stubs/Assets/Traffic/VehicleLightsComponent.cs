// Stand-in for the traffic package's vehicle lights (GleyTrafficSystem.VehicleLightsComponent): it holds the
// state of a car's main, brake and reverse lights and its blinker, which blinks twice a second by
// the time the car passes in. Nothing is lit.
using UnityEngine;

namespace GleyTrafficSystem
{
    public class VehicleLightsComponent : MonoBehaviour
    {
        bool mainLights;
        bool brakeLights;
        bool reverseLights;
        BlinkType blinker = BlinkType.Stop;
        bool blinkOn;

        /// <summary>
        /// Starts with every light off.
        /// </summary>
        public void Initialize()
        {
            mainLights = false;
            brakeLights = false;
            reverseLights = false;
            blinker = BlinkType.Stop;
            blinkOn = false;
        }

        public void SetMainLights(bool on)
        {
            mainLights = on;
        }

        public void SetBrakeLights(bool on)
        {
            brakeLights = on;
        }

        public void SetReverseLights(bool on)
        {
            reverseLights = on;
        }

        public void SetBlinker(BlinkType type)
        {
            blinker = type;
        }

        /// <summary>
        /// A blinker is on for the first half of each half second.
        /// </summary>
        public void UpdateLights(float realtimeSinceStartup)
        {
            blinkOn = blinker != BlinkType.Stop && Mathf.Repeat(realtimeSinceStartup, 0.5f) < 0.25f;
        }
    }
}
