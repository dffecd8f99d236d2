// Stand-in for the Unity engine: Time, game time advanced by the frame loop (a fixed step per frame, scaled by timeScale).

namespace UnityEngine
{
    /// <summary>
    /// Driven by FrameLoop.Step: every frame adds FrameLoop.DeltaTime seconds (1/30 by default)
    /// times timeScale to the game time, and the unscaled amount to realtimeSinceStartup, so
    /// runs are repeatable. fixedTime follows the game time in steps of fixedDeltaTime.
    /// </summary>
    public static class Time
    {
        internal static double s_Time;
        internal static double s_Realtime;
        internal static double s_FixedTime;
        internal static double s_LevelLoadTime;
        internal static float s_DeltaTime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        public static float time
        {
            get { return (float)s_Time; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_Realtime; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(s_Time - s_LevelLoadTime); }
        }

        public static float fixedTime
        {
            get { return (float)s_FixedTime; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float unscaledDelta)
        {
            s_FrameCount++;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            s_Time += s_DeltaTime;
            s_Realtime += unscaledDelta;
            while (s_FixedTime + s_FixedDeltaTime <= s_Time + 1e-9)
            {
                s_FixedTime += s_FixedDeltaTime;
            }
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_Realtime = 0;
            s_FixedTime = 0;
            s_LevelLoadTime = 0;
            s_DeltaTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
        }
    }
}
