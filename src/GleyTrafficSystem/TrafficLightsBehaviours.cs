/*
 * Shows one traffic-light colour at a time by activating that colour's objects and deactivating
 * the other two groups. DefaultBehaviour picks the groups from the current colour, and SetLight
 * applies the state to each object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GleyTrafficSystem
{
    /// <summary>
    /// Defines traffic lights behavior for intersections
    /// </summary>
    public class TrafficLightsBehaviours
    {
        public static void DefaultBehaviour(TrafficLightsColor currentRoadColor, List<GameObject> redLightObjects, List<GameObject> yellowLightObjects, List<GameObject> greenLightObjects, string name)
        {
            // Any colour value other than Red, Yellow or Green matches no case, so every light
            // object keeps its current state.
            switch (currentRoadColor)
            {
                case TrafficLightsColor.Red:
                    SetLight(true, redLightObjects, name);
                    SetLight(false, yellowLightObjects, name);
                    SetLight(false, greenLightObjects, name);
                    break;
                case TrafficLightsColor.Yellow:
                    SetLight(false, redLightObjects, name);
                    SetLight(true, yellowLightObjects, name);
                    SetLight(false, greenLightObjects, name);
                    break;
                case TrafficLightsColor.Green:
                    SetLight(false, redLightObjects, name);
                    SetLight(false, yellowLightObjects, name);
                    SetLight(true, greenLightObjects, name);
                    break;
            }
        }

        /// <summary>
        /// SetActive is called only when an object's state differs, so calling this every frame
        /// costs little once the lights have settled. Null entries are skipped with a warning that
        /// names the intersection, and the remaining objects are still processed.
        /// </summary>
        static void SetLight(bool active, List<GameObject> lightObjects, string name)
        {
            for (int i = 0; i < lightObjects.Count; i++)
            {
                if (lightObjects[i] != null)
                {
                    if (lightObjects[i].activeSelf != active)
                    {
                        lightObjects[i].SetActive(active);
                    }
                }
                else
                {
                    Debug.LogWarning("Intersection " + name + " has null red light objects");
                }
            }
        }
    }
}
