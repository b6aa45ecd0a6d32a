// Stand-in for the traffic package's engine sound (GleyTrafficSystem.EngineSoundComponent): it holds whether
// the engine sounds, its volume and the pitch that follows the engine's rpm. Nothing is heard.
using UnityEngine;

namespace GleyTrafficSystem
{
    public class EngineSoundComponent : MonoBehaviour
    {
        bool playing;
        float volume;
        float pitch = 1;

        public void Initialize()
        {
            playing = false;
            volume = 0;
            pitch = 1;
        }

        public void Play(float volume)
        {
            playing = true;
            this.volume = volume;
        }

        public void Stop()
        {
            playing = false;
        }

        /// <summary>
        /// The pitch rises from 1 at rest to 3 at the top rpm.
        /// </summary>
        public void UpdateEngineSound(float rpm, float maxRpm, float volume)
        {
            this.volume = volume;
            pitch = 1 + 2 * Mathf.Clamp01(maxRpm > 0 ? Mathf.Abs(rpm) / maxRpm : 0);
        }
    }
}
