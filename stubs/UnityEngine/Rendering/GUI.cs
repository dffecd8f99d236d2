// Stand-in for the Unity engine: GUI immediate-mode controls (draw nothing, return the unchanged value; a host can click a button).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        private static readonly List<string> _pendingClicks = new List<string>();

        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static Color backgroundColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static bool enabled { get; set; } = true;

        /// <summary>
        /// Host-side hook: the next GUI.Button or GUILayout.Button showing exactly this text
        /// returns true, once (while GUI.enabled). Several calls queue several clicks.
        /// </summary>
        public static void ClickButton(string label)
        {
            _pendingClicks.Add(label ?? "");
        }

        /// <summary>Host-side read-back: the button texts still waiting to be clicked.</summary>
        public static IReadOnlyList<string> PendingClicks
        {
            get { return _pendingClicks.AsReadOnly(); }
        }

        internal static bool TakeClick(string text)
        {
            if (!enabled)
            {
                return false;
            }
            return _pendingClicks.Remove(text ?? "");
        }

        public static bool Button(Rect position, string text)
        {
            return TakeClick(text);
        }

        public static void Label(Rect position, string text)
        {
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void SetNextControlName(string name)
        {
        }

        public static void FocusControl(string name)
        {
        }
    }
}
