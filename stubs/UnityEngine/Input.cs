// Stand-in for Unity's legacy Input and the Input System package (UnityEngine.InputSystem): keys,
// mouse buttons and axes that the host presses, holds, releases and sets. No gamepad is attached.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press, bool tap)> pending = new List<(KeyCode, bool, bool)>();
        static readonly HashSet<KeyCode> releaseNext = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// The pointer stays at a fixed (960, 540, 0) until the host sets it, whereas Unity reports
        /// where the mouse really is.
        /// </summary>
        public static Vector3 mousePosition { get; internal set; } = new Vector3(960, 540, 0);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// An axis the host has not set reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis name that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;

        internal static void Queue(KeyCode key, bool press, bool tap) => pending.Add((key, press, tap));

        internal static void SetAxis(string name, float value) => axes[name] = value;

        // Presses queued by the host take effect at the start of the next frame; a tap is released
        // one frame later.
        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            foreach (var k in releaseNext)
                if (held.Remove(k)) up.Add(k);
            releaseNext.Clear();
            foreach (var p in pending)
            {
                if (p.press)
                {
                    if (held.Add(p.key)) down.Add(p.key);
                    if (p.tap) releaseNext.Add(p.key);
                }
                else if (held.Remove(p.key)) up.Add(p.key);
            }
            pending.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            pending.Clear();
            releaseNext.Clear();
            axes.Clear();
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class ButtonControl
    {
        readonly KeyCode key;

        internal ButtonControl(KeyCode key) { this.key = key; }

        public bool wasPressedThisFrame => Input.GetKeyDown(key);
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public ButtonControl f5Key { get; } = new ButtonControl(KeyCode.F5);
        public ButtonControl f6Key { get; } = new ButtonControl(KeyCode.F6);
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl(KeyCode.Mouse0);
    }

    public class Gamepad
    {
        /// <summary>No gamepad is attached.</summary>
        public static Gamepad current => null;
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
}
