// Stand-in for the Unity engine: QualitySettings, which keeps the level and vSyncCount it is given.

namespace UnityEngine
{
    /// <summary>
    /// Only stores the level, clamped to the six fixed names, and vSyncCount; unlike Unity, no
    /// rendering setting changes.
    /// </summary>
    public static class QualitySettings
    {
        private static int s_Level = 3;

        public static string[] names
        {
            get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; }
        }

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_Level = index < 0 ? 0 : index >= names.Length ? names.Length - 1 : index;
        }

        internal static void Reset()
        {
            s_Level = 3;
            vSyncCount = 1;
        }
    }
}
