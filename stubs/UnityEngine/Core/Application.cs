// Stand-in for the Unity engine: Application (paths, levels, quit, log callback, screenshots), RuntimePlatform, SystemLanguage, ThreadPriority.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        PS3 = 9,
        XBOX360 = 10,
        Android = 11,
        LinuxPlayer = 13,
        PS4 = 25,
        XboxOne = 27,
        SamsungTVPlayer = 28,
        WiiU = 30,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
        English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic,
        Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
        Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, Unknown,
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4,
    }

    /// <summary>
    /// Paths come from FrameLoop.SetPaths, else the environment (UNITY_DATA_PATH,
    /// UNITY_STREAMING_ASSETS_PATH, UNITY_PERSISTENT_DATA_PATH), else defaults (./Data,
    /// dataPath/StreamingAssets, a folder under the system temp). Levels are names only (see
    /// FrameLoop.SetLevels): loading one destroys every root GameObject not marked
    /// DontDestroyOnLoad at the start of the next frame and sends OnLevelWasLoaded.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback s_LogCallback;
        internal static readonly List<string> s_Levels = new List<string>();
        internal static string s_LoadedLevelName = "";
        internal static int s_LoadedLevel;
        internal static bool s_QuitRequested;
        internal static string s_DataPath;
        internal static string s_StreamingAssetsPath;
        internal static string s_PersistentDataPath;
        /// <summary>
        /// This is a fixed setting, WindowsPlayer unless changed, whereas Unity reports the
        /// platform that the player actually runs on.
        /// </summary>
        internal static RuntimePlatform s_Platform = RuntimePlatform.WindowsPlayer;
        /// <summary>
        /// Also fixed, English unless changed, whereas Unity reads the language from the operating
        /// system.
        /// </summary>
        internal static SystemLanguage s_SystemLanguage = SystemLanguage.English;
        internal static bool s_IsEditor;

        public static string dataPath
        {
            get { return s_DataPath ?? Env("UNITY_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return s_StreamingAssetsPath ?? Env("UNITY_STREAMING_ASSETS_PATH") ?? dataPath + "/StreamingAssets"; }
        }

        /// <summary>Created on first use, as the engine guarantees it exists.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = s_PersistentDataPath ?? Env("UNITY_PERSISTENT_DATA_PATH")
                    ?? Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        private static string Env(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static bool isEditor
        {
            get { return s_IsEditor; }
        }

        public static bool isPlaying
        {
            // This stub always gives true; Unity gives false in the editor outside play mode.
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return s_Platform; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return s_SystemLanguage; }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static string loadedLevelName
        {
            get { return s_LoadedLevelName; }
        }

        public static int levelCount
        {
            get { return s_Levels.Count; }
        }

        public static void LoadLevel(string name)
        {
            LoadLevelAsync(name);
        }

        /// <summary>Null for a level that is not in FrameLoop.SetLevels (any name goes while none are set).</summary>
        public static AsyncOperation LoadLevelAsync(string name)
        {
            int index = s_Levels.IndexOf(name);
            if (index < 0 && s_Levels.Count > 0)
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return new AsyncOperation(() => SceneRegistry.LoadLevel(name, Math.Max(0, index)));
        }

        /// <summary>Sets a flag: FrameLoop.Run then sends OnApplicationQuit and returns.</summary>
        public static void Quit()
        {
            s_QuitRequested = true;
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            s_LogCallback = handler;
        }

        internal static void Reset()
        {
            s_LogCallback = null;
            s_Levels.Clear();
            s_LoadedLevelName = "";
            s_LoadedLevel = 0;
            s_QuitRequested = false;
            s_DataPath = null;
            s_StreamingAssetsPath = null;
            s_PersistentDataPath = null;
            s_Platform = RuntimePlatform.WindowsPlayer;
            s_SystemLanguage = SystemLanguage.English;
            s_IsEditor = false;
            runInBackground = false;
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.BelowNormal;
        }

        /// <summary>Writes a blank (black) PNG of the screen size times superSize, so that a run can see the file.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 0)
        {
            int scale = Math.Max(1, superSize);
            try
            {
                PngFile.WriteBlank(Path.GetFullPath(filename), Screen.width * scale, Screen.height * scale);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to store screen shot (" + filename + "): " + e.Message);
            }
        }
    }
}
