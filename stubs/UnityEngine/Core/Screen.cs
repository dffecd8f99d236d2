// Stand-in for the Unity engine: Screen (size, resolutions, cursor flags), Cursor, CursorMode and Event.
using System;

namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    /// <summary>1280 x 720 windowed by default; SetResolution changes it at once.</summary>
    public static class Screen
    {
        private static int s_Width = 1280;
        private static int s_Height = 720;
        private static Resolution[] s_Resolutions = DefaultResolutions();

        public static int width
        {
            get { return s_Width; }
        }

        public static int height
        {
            get { return s_Height; }
        }

        public static bool fullScreen { get; set; }

        public static bool showCursor { get; set; } = true;

        public static bool lockCursor { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = Math.Max(1, width);
            s_Height = Math.Max(1, height);
            fullScreen = fullscreen;
        }

        public static Resolution currentResolution
        {
            get { return Make(s_Width, s_Height); }
        }

        /// <summary>The supported modes; the host may replace them with SetResolutions.</summary>
        public static Resolution[] resolutions
        {
            get { return (Resolution[])s_Resolutions.Clone(); }
        }

        public static void SetResolutions(params Resolution[] modes)
        {
            s_Resolutions = modes == null ? new Resolution[0] : (Resolution[])modes.Clone();
        }

        private static Resolution Make(int w, int h)
        {
            var r = new Resolution();
            r.width = w;
            r.height = h;
            r.refreshRate = 60;
            return r;
        }

        private static Resolution[] DefaultResolutions()
        {
            return new[] { Make(800, 600), Make(1024, 768), Make(1280, 720), Make(1366, 768), Make(1600, 900), Make(1920, 1080) };
        }

        internal static void Reset()
        {
            s_Width = 1280;
            s_Height = 720;
            s_Resolutions = DefaultResolutions();
            fullScreen = false;
            showCursor = true;
            lockCursor = false;
        }
    }

    /// <summary>SetCursor keeps what it was given (host side: LastTexture, LastHotspot, LastMode).</summary>
    public static class Cursor
    {
        public static Texture2D LastTexture { get; private set; }

        public static Vector2 LastHotspot { get; private set; }

        public static CursorMode LastMode { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            LastTexture = texture;
            LastHotspot = hotspot;
            LastMode = cursorMode;
        }
    }

    /// <summary>Event.current is set only while OnGUI runs; keyCode is the first key that went down this frame.</summary>
    public sealed class Event
    {
        public static Event current { get; set; }

        public KeyCode keyCode { get; set; }
    }
}
