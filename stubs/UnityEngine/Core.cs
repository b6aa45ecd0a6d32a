// Stand-in for Unity's Time, Debug, Application, Screen, QualitySettings, Cursor, PlayerPrefs,
// Resources, Gizmos and LayerMask: they hold values; time moves by the simulated step only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float m_DeltaTime;

        public static float time { get; private set; }
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : m_DeltaTime;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            // There is no clamp to Unity's Time.maximumDeltaTime here, so one large dt passes into
            // deltaTime and time whole.
            m_DeltaTime = dt * timeScale;
            time += m_DeltaTime;
            timeSinceLevelLoad += m_DeltaTime;
        }

        internal static void LevelLoaded() => timeSinceLevelLoad = 0;

        internal static void Reset()
        {
            m_DeltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = timeSinceLevelLoad = fixedTime = time = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1;
            frameCount = 0;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>
        /// This is always false here; Unity answers true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Host.Write(LogType.Log, message);
        /// <summary>
        /// The context argument is ignored here; Unity uses it to point the console entry at that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Host.Write(LogType.Log, message);
        public static void LogWarning(object message) => Host.Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Host.Write(LogType.Warning, message);
        public static void LogError(object message) => Host.Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Host.Write(LogType.Error, message);
        public static void LogException(Exception exception) => Host.Write(LogType.Exception, exception);
        public static void ClearDeveloperConsole() { }
    }

    public static class Application
    {
        /// <summary>
        /// This is a fixed value here; Unity returns the version set for the project.
        /// </summary>
        public static string version => "1.0";

        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "GasStation");

        /// <summary>Whether the build is the untampered one: this stand-in is not, and says so.</summary>
        public static bool genuine => false;

        /// <summary>
        /// This only raises a flag for the host; Unity ends the player.
        /// </summary>
        public static void Quit() => Host.quitRequested = true;

        /// <summary>
        /// This only logs the address; Unity opens it in the browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>
        /// The list is fixed here; Unity lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        public static void SetResolution(int w, int h, bool fullscreen) =>
            SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>
    /// Key/value settings kept in one JSON file under the data path and written on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string storePath;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (store == null || storePath != FilePath)
                {
                    storePath = FilePath;
                    store = File.Exists(storePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(storePath)) : new Store();
                }
                return store;
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0);
        public static float GetFloat(string key, float defaultValue) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;

        /// <summary>
        /// Each Set writes the file at once, and a key set as one type is removed from the other
        /// two. Unity writes on Save or on quit.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; Save(); }

        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        public static void DeleteAll()
        {
            store = new Store();
            Save();
        }

        static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
        }

        internal static void Forget() => store = null;
    }

    public static class Resources
    {
        /// <summary>Answers what the host registered under the path, or null.</summary>
        public static T Load<T>(string path) where T : Object => Host.resources.TryGetValue(path, out var o) ? o as T : null;

        public static Object Load(string path) => Host.resources.TryGetValue(path, out var o) ? o : null;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;

        // The project's layers, by number.
        internal static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "NPC", "Node", "Terrain", "Utility", "Rope", "PW_Object_Small", "",
            "PW_Object_Medium", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
