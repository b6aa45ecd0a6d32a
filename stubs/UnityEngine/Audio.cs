// Stand-in for Unity's audio: sources keep playing between Play and Stop, and nothing is heard.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1;
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] bool m_Playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }

        /// <summary>
        /// Here isPlaying stays true after Play until Stop or Pause, whatever the clip's length or
        /// loop. In Unity, a clip that does not loop stops on its own.
        /// </summary>
        public bool isPlaying => m_Playing && isActiveAndEnabled;

        public void Play() => m_Playing = true;

        public void Stop() => m_Playing = false;

        public void Pause() => m_Playing = false;

        public void PlayOneShot(AudioClip clip) { }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        [NonSerialized] readonly System.Collections.Generic.Dictionary<string, float> values = new System.Collections.Generic.Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
