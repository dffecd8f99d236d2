// Stand-in for the Unity engine: Input, whose state a caller or the Player sets (keys, mouse, axes, touches), and Touch.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }
    }

    /// <summary>
    /// Host side: SetKey, SetMouseButton, SetMousePosition, SetAxis, AddInputString, SetTouches
    /// and SetJoystickNames. A key or button change shows at the start of the next frame
    /// (FrameLoop.Step), where GetKeyDown/GetKeyUp are true for that one frame; typed text is
    /// in inputString for one frame. Axes, mouse position, touches and joystick names show at once.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Current = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Previous = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static string s_PendingString = "";
        private static string s_InputString = "";
        private static Vector3 s_MousePosition;
        private static Touch[] s_Touches = new Touch[0];
        private static string[] s_JoystickNames = new string[0];

        public static bool GetKey(KeyCode key)
        {
            return s_Current.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Current.Contains(key) && !s_Previous.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !s_Current.Contains(key) && s_Previous.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        /// <summary>0 for an axis never set.</summary>
        public static float GetAxis(string axisName)
        {
            // An axis never set gives 0 here, and a set value comes back at once with no
            // smoothing; Unity throws an ArgumentException for an axis not defined in its input
            // settings and eases keyboard axes by their sensitivity and gravity.
            return s_Axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        public static Vector3 mousePosition
        {
            // Only the last value given to SetMousePosition (Vector3.zero after Reset), not the
            // pointer position that Unity reads from the device.
            get { return s_MousePosition; }
        }

        public static string inputString
        {
            get { return s_InputString; }
        }

        public static int touchCount
        {
            get { return s_Touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])s_Touches.Clone(); }
        }

        public static string[] GetJoystickNames()
        {
            return (string[])s_JoystickNames.Clone();
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                s_Pending.Add(key);
            }
            else
            {
                s_Pending.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool down)
        {
            SetKey(KeyCode.Mouse0 + button, down);
        }

        public static void SetMousePosition(Vector3 position)
        {
            s_MousePosition = position;
        }

        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        public static void AddInputString(string text)
        {
            s_PendingString += text;
        }

        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        public static void SetJoystickNames(params string[] names)
        {
            s_JoystickNames = names == null ? new string[0] : (string[])names.Clone();
        }

        internal static void BeginFrame()
        {
            s_Previous = s_Current;
            s_Current = new HashSet<KeyCode>(s_Pending);
            s_InputString = s_PendingString;
            s_PendingString = "";
        }

        /// <summary>The first key that went down this frame, for Event.current.</summary>
        internal static KeyCode FirstKeyDown()
        {
            foreach (KeyCode key in s_Current)
            {
                if (!s_Previous.Contains(key))
                {
                    return key;
                }
            }
            return KeyCode.None;
        }

        internal static void Reset()
        {
            s_Pending.Clear();
            s_Current = new HashSet<KeyCode>();
            s_Previous = new HashSet<KeyCode>();
            s_Axes.Clear();
            s_PendingString = "";
            s_InputString = "";
            s_MousePosition = Vector3.zero;
            s_Touches = new Touch[0];
            s_JoystickNames = new string[0];
        }
    }
}
