// Stand-in for the smaller Unity modules and packages src names: Video, Playables, the render
// pipeline's volumes and decals (UnityEngine.Rendering, .Universal), the legacy Animation component,
// UnityEngine.Serialization, UnityEngine.TextCore and UnityEngine.InputSystem.LowLevel. They hold
// values; nothing is played or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        [NonSerialized] string m_Clip;

        public bool isPlaying => m_Clip != null;

        /// <summary>
        /// Always returns true and leaves isPlaying true for good in this stub, unlike Unity, which
        /// returns false for a clip it doesn't have and stops playing when the clip ends.
        /// </summary>
        public bool Play(string animation)
        {
            m_Clip = animation;
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SelectionBaseAttribute : Attribute { }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        [NonSerialized] bool m_Playing;

        public string url { get; set; }
        public bool isPlaying => m_Playing;
        public double time { get; set; }

        /// <summary>
        /// Only sets a flag in this stub: time never advances and playback never ends, unlike
        /// Unity's VideoPlayer.
        /// </summary>
        public void Play() => m_Playing = true;
        public void Stop() => m_Playing = false;
        public void Pause() => m_Playing = false;
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        public void Play() { }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    [Serializable]
    public class ClampedFloatParameter
    {
        public float min;
        public float max;
        float m_Value;

        public ClampedFloatParameter(float value, float min, float max)
        {
            this.min = min;
            this.max = max;
            this.value = value;
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, min, max); }
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Tonemapping : VolumeComponent { }

    public class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0.5f, 0, 1);
    }

    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0, 0, 1);
    }

    public class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0, 0, 1);
    }

    public enum AntialiasingMode
    {
        None,
        FastApproximateAntialiasing,
        SubpixelMorphologicalAntiAliasing
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing { get; set; }
        public int rendererIndex { get; private set; }

        public void SetRenderer(int index) => rendererIndex = index;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }

    public class DecalProjector : MonoBehaviour
    {
        public float fadeFactor { get; set; } = 1;
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct KeyboardState { }
}
