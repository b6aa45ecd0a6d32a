// The host's part of the engine stand-in, used by example/ and the tests only: register scene
// builders, load a scene, run frames on simulated time, press keys, set the data path, read the log
// and clear the world between runs. Also Unity's SceneManager, which loads the registered builders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>The simulated length of one frame, in seconds.</summary>
        public static float frameTime = 1f / 30f;

        /// <summary>Every Debug line, "[Type] message".</summary>
        public static readonly List<string> log = new List<string>();

        /// <summary>Exceptions thrown by the game's code and caught by the loop, as Unity logs them.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        /// <summary>Writes each log line to the console as it comes.</summary>
        public static bool echo;

        /// <summary>Set once the game calls Application.Quit.</summary>
        public static bool quitRequested;

        /// <summary>What Resources.Load answers, by path.</summary>
        public static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();

        internal static void Write(LogType type, object message)
        {
            if (message is Exception e) exceptions.Add(e);
            string line = "[" + type + "] " + message;
            log.Add(line);
            if (echo) Console.WriteLine(line);
        }

        public static string dataPath
        {
            get { return Application.persistentDataPath; }
            set
            {
                System.IO.Directory.CreateDirectory(value);
                Application.persistentDataPath = value;
                PlayerPrefs.Forget();
            }
        }

        /// <summary>Registers what SceneManager.LoadScene(name) builds: the builder runs with messages held
        /// back, then Awake and OnEnable run for what it made, as when Unity opens a scene.</summary>
        public static void RegisterScene(string name, Action build) => SceneManagement.SceneManager.Register(name, build);

        /// <summary>Loads a registered scene now, unloading all but DontDestroyOnLoad objects.</summary>
        public static void LoadScene(string name) => SceneManagement.SceneManager.LoadNow(name);

        /// <summary>Marks an object as a prefab asset: it gets no messages, is not found in the scene and is
        /// what Instantiate copies.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.m_IsPrefab = true;
            return go;
        }

        /// <summary>Wires a persistent call into an event, as a scene does in the inspector: the method by
        /// name, with the event's own arguments or, when given, a fixed argument.</summary>
        public static void Wire(Events.UnityEventBase e, Object target, string method) =>
            e.m_PersistentCalls.Add(new Events.PersistentCall { target = target, methodName = method });

        public static void Wire(Events.UnityEventBase e, Object target, string method, object argument)
        {
            var call = new Events.PersistentCall { target = target, methodName = method, hasArgument = true };
            switch (argument)
            {
                case string s: call.stringArgument = s; break;
                case float f: call.floatArgument = f; break;
                case int i: call.intArgument = i; break;
                case bool b: call.boolArgument = b; break;
                case Enum en: call.intArgument = Convert.ToInt32(en); break;
                default: call.objectArgument = (Object)argument; break;
            }
            e.m_PersistentCalls.Add(call);
        }

        public static void Frame() => Engine.Frame(frameTime);

        /// <summary>Runs frames until the given simulated (unscaled) seconds have passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds - frameTime * 0.5f;
            while (Time.realtimeSinceStartup < end) Frame();
        }

        /// <summary>Runs frames until the condition holds or the seconds run out; answers the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.realtimeSinceStartup + maxSeconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup >= end) return false;
                Frame();
            }
            return true;
        }

        /// <summary>Presses a key (or mouse button) for one frame.</summary>
        public static void Press(KeyCode key) => Input.Queue(key, true, true);

        /// <summary>Holds a key down from the next frame until it is released.</summary>
        public static void Hold(KeyCode key) => Input.Queue(key, true, false);

        public static void Release(KeyCode key) => Input.Queue(key, false, false);

        public static void SetAxis(string axisName, float value) => Input.SetAxis(axisName, value);

        public static void SetMousePosition(Vector2 position) => Input.mousePosition = position;

        /// <summary>Destroys every object and starts time, input and the log afresh.</summary>
        public static void Reset()
        {
            Engine.Clear();
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            SceneManagement.SceneManager.Reset();
            log.Clear();
            exceptions.Clear();
            resources.Clear();
            quitRequested = false;
            Random.InitState(1);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_Name;
        internal int m_BuildIndex;

        public string name => m_Name;
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active;
        static string pending;
        static (string name, AsyncOperation op)? pendingAsync;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Register(string name, Action build)
        {
            if (!names.Contains(name)) names.Add(name);
            builders[name] = build;
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => pending = sceneName;

        public static void LoadScene(int sceneBuildIndex) => pending = names[sceneBuildIndex];

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            pendingAsync = (sceneName, op);
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(names[sceneBuildIndex]);

        internal static void LoadNow(string name)
        {
            if (!builders.TryGetValue(name, out var build))
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered.");
            Engine.UnloadScene();
            active = new Scene { m_Name = name, m_BuildIndex = names.IndexOf(name) };
            Time.LevelLoaded();
            Engine.BuildScene(build);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void ProcessPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            LoadNow(name);
        }

        // An async load reaches 0.9 after a frame and finishes at the end of a frame once activation is
        // allowed.
        internal static void AfterFrame()
        {
            if (pendingAsync == null) return;
            var (name, op) = pendingAsync.Value;
            if (op.m_Progress < 0.9f)
            {
                op.m_Progress = 0.9f;
                return;
            }
            if (!op.allowSceneActivation) return;
            pendingAsync = null;
            LoadNow(name);
            op.Complete();
        }

        internal static void Reset()
        {
            active = default(Scene);
            pending = null;
            pendingAsync = null;
        }
    }
}
