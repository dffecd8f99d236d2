// Stand-in for the Unity engine: Profiler (memory figures from the .NET runtime) and StackTraceUtility.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>The managed heap stands for Mono's; the process figures for the engine's.</summary>
    public static class Profiler
    {
        public static uint GetMonoHeapSize()
        {
            return Clamp(GC.GetGCMemoryInfo().HeapSizeBytes);
        }

        public static uint GetMonoUsedSize()
        {
            return Clamp(GC.GetTotalMemory(false));
        }

        public static uint GetTotalAllocatedMemory()
        {
            return Clamp(Environment.WorkingSet);
        }

        public static uint GetTotalReservedMemory()
        {
            using (Process p = Process.GetCurrentProcess())
            {
                return Math.Max(GetTotalAllocatedMemory(), Clamp(p.PrivateMemorySize64));
            }
        }

        public static uint GetTotalUnusedReservedMemory()
        {
            return GetTotalReservedMemory() - GetTotalAllocatedMemory();
        }

        /// <summary>Width * height * 4 for an object with a size (textures), else 0.</summary>
        public static int GetRuntimeMemorySize(Object o)
        {
            if (o == null)
            {
                return 0;
            }
            var w = o.GetType().GetProperty("width");
            var h = o.GetType().GetProperty("height");
            if (w != null && h != null && w.PropertyType == typeof(int) && h.PropertyType == typeof(int))
            {
                return (int)w.GetValue(o) * (int)h.GetValue(o) * 4;
            }
            return 0;
        }

        private static uint Clamp(long value)
        {
            return (uint)Math.Max(0L, Math.Min(uint.MaxValue, value));
        }
    }

    public static class StackTraceUtility
    {
        /// <summary>The caller's stack, one frame a line.</summary>
        public static string ExtractStackTrace()
        {
            return new StackTrace(1, true).ToString();
        }
    }
}
