/*
 * Coroutine that yields once per frame until a Stopwatch shows the given number of real-time
 * milliseconds has passed.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class CoroutineHelper
    {
        /// <summary>
        /// Zero or a negative value ends the coroutine without yielding at all.
        /// </summary>
        public static IEnumerator WaitForMiliseconds(int miliseconss)
        {
            var timer = new Stopwatch();
            timer.Start();
            while (timer.ElapsedMilliseconds < miliseconss)
            {
                yield return null;
            }
        }

    }
}
