// Stand-in for the Atmospheric Height Fog package's scene fog (HeightFogGlobal): it holds the
// day-to-night blend the game eases (timeOfDay, 0 day to 1 night) and is switched by its enabled
// flag. Nothing is drawn.
using UnityEngine;

namespace AtmosphericHeightFog
{
    public class HeightFogGlobal : MonoBehaviour
    {
        public float timeOfDay;
    }
}
