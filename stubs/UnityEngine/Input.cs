// Stand-in for the Unity engine: Input (buttons, keys and axes fed by the host's typed commands) and KeyCode. Not Unity's code; written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<string> s_held = new HashSet<string>();
        static readonly HashSet<string> s_down = new HashSet<string>();
        static readonly HashSet<string> s_up = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly List<(string name, bool down, bool release)> s_queue = new List<(string, bool, bool)>();
        static readonly List<string> s_releaseNext = new List<string>();
        static readonly Dictionary<KeyCode, string> s_keyNames = new Dictionary<KeyCode, string>();
        static readonly string[] s_mouseNames = { "Mouse0", "Mouse1", "Mouse2", "Mouse3", "Mouse4", "Mouse5", "Mouse6" };

        // A button or key name: down on the next frame, up on the frame after.
        public static void Press(string name) => s_queue.Add((name, true, true));

        // Down on the next frame, held until released.
        public static void Hold(string name) => s_queue.Add((name, true, false));

        // Up on the next frame.
        public static void Release(string name) => s_queue.Add((name, false, true));

        // The value GetAxis returns until it is set again.
        public static void SetAxis(string name, float value) => s_axes[name] = value;

        /// <summary>
        /// An axis never set gives 0 here, whereas Unity throws an ArgumentException for an axis
        /// not defined in its Input Manager. The value comes back exactly as set, without the
        /// sensitivity and gravity smoothing Unity can apply.
        /// </summary>
        public static float GetAxis(string axisName) => axisName != null && s_axes.TryGetValue(axisName, out float v) ? v : 0f;

        /// <summary>
        /// Unknown button names give false here rather than Unity's ArgumentException. Buttons and
        /// keys share one set of held names, so a button is down only when that same name was
        /// pressed.
        /// </summary>
        public static bool GetButton(string buttonName) => buttonName != null && s_held.Contains(buttonName);

        public static bool GetButtonDown(string buttonName) => buttonName != null && s_down.Contains(buttonName);

        public static bool GetButtonUp(string buttonName) => buttonName != null && s_up.Contains(buttonName);

        public static bool GetKey(KeyCode key) => s_held.Contains(KeyName(key));

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(KeyName(key));

        public static bool GetKeyUp(KeyCode key) => s_up.Contains(KeyName(key));

        public static bool GetMouseButton(int button) => button >= 0 && button < s_mouseNames.Length && s_held.Contains(s_mouseNames[button]);

        static string KeyName(KeyCode key)
        {
            if (!s_keyNames.TryGetValue(key, out string name))
            {
                name = key.ToString();
                s_keyNames[key] = name;
            }
            return name;
        }

        internal static void BeginFrame()
        {
            foreach (string name in s_releaseNext) Up(name);
            s_releaseNext.Clear();
            foreach (var (name, down, release) in s_queue)
            {
                if (down)
                {
                    Down(name);
                    if (release) s_releaseNext.Add(name);
                }
                else
                {
                    Up(name);
                }
            }
            s_queue.Clear();
        }

        static void Down(string name)
        {
            if (s_held.Add(name)) s_down.Add(name);
        }

        static void Up(string name)
        {
            if (s_held.Remove(name)) s_up.Add(name);
        }

        internal static void EndFrame()
        {
            s_down.Clear();
            s_up.Clear();
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_axes.Clear();
            s_queue.Clear();
            s_releaseNext.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }
}
