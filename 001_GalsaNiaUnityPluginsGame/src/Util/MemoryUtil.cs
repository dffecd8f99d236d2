/*
 * Forces repeated full garbage collections and can log the Mono heap figures before and after.
 * ForceGarbageCollection keeps collecting until two readings of GC.GetTotalMemory agree. Only in
 * debug builds, and only when a reason is given, it then logs the used and reserved Mono heap
 * sizes in megabytes and the change in used size. PrintUsedMonoMem logs the current figures every
 * time it is called.
 */
using System;
using System.Text;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class MemoryUtil
    {

        /// <summary>
        /// Invokes the garbage collector (GC) until the used heap size no longer changes. This is nessesary because multiple invocations of the GC free more and more memorry. Till the free memory don't changes.
        /// </summary>
        public static void ForceGarbageCollection(string reason = null)
        {
            uint heapSizeMonoMemBefore = Profiler.GetMonoHeapSize();
            uint usedMonoMemBefore = Profiler.GetMonoUsedSize();

            // before starts at long.MaxValue so that the loop body runs at least once.
            long before = long.MaxValue;
            long after = 0;
            while (before != after)
            {
                // The loop ends only when a full collection pass leaves the total memory reading
                // unchanged.
                before = GC.GetTotalMemory(false);
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
                after = GC.GetTotalMemory(true);
            }
            // Both values are cast to long before subtracting, so a drop in used memory gives a
            // negative diff instead of wrapping around as uint.
            long diff = (long)Profiler.GetMonoUsedSize() - (long)usedMonoMemBefore;
            if (!string.IsNullOrEmpty(reason) && Debug.isDebugBuild)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("Forced GC!");
                builder.AppendLine(reason);
                // Dividing by 1024 * 1024.0 turns bytes into megabytes as a double; 3145728 bytes
                // prints as 3.00.
                builder.AppendLine(string.Format("old: {0:0.00} / {1:0.00} MB", usedMonoMemBefore/(1024 * 1024.0), heapSizeMonoMemBefore/(1024 * 1024.0)));
                builder.AppendLine(string.Format("new: {0:0.00} / {1:0.00} MB (diff: {2:0.00} MB)",
                    Profiler.GetMonoUsedSize()/(1024 * 1024.0), Profiler.GetMonoHeapSize()/(1024 * 1024.0),
                    diff/(1024 * 1024.0)));
                Debug.Log(builder.ToString());
            }
        }

        public static void PrintUsedMonoMem(string reason)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(reason);
            builder.AppendLine(string.Format("MONO: {0:0.00} / {1:0.00} MB", Profiler.GetMonoUsedSize() / (1024 * 1024.0), Profiler.GetMonoHeapSize() / (1024 * 1024.0)));
            Debug.Log(builder.ToString());
        }
    }
}
