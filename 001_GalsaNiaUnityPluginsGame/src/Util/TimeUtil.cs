/*
 * Simple stopwatch shared by all callers: tic records the current time, and toc returns the
 * elapsed ticks of 100 nanoseconds since then.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
    static class TimeUtil
    {
        private static object _tic;

        public static void tic()
        {
            _tic = DateTime.Now;
        }

        public static long toc()
        {
            if (_tic != null && _tic is DateTime)
            {
                DateTime now = DateTime.Now;
                DateTime start = (DateTime)_tic;
                // Clearing the start means a second toc without a new tic returns -1.
                _tic = null;
                return now.Ticks - start.Ticks;
            }

            return -1;
        }
    }
}
