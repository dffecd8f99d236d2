/*
 * Joins several asynchronous completions into one. Each AddCallback hands out a callback and
 * counts it. Once every handed-out callback has run, onAllDone receives the highest result seen.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class ResultCollection
    {
        ApplicationActionResult currentResult;
        int numCallbacks;
        ApplicationActionCompleteCallback onAllDone;

        public ResultCollection(ApplicationActionCompleteCallback onAllDone)
        {
            this.onAllDone = onAllDone;
            this.numCallbacks = 0;
        }

        public ApplicationActionCompleteCallback AddCallback() {
            numCallbacks++;
            return this.Callback;
        }

        /// <summary>
        /// All AddCallback calls must happen before any callback runs; otherwise the count can
        /// reach zero early and onAllDone fires more than once.
        /// </summary>
        void Callback(ApplicationActionResult result)
        {
            if (result > currentResult)
                currentResult = result;

            numCallbacks--;

            if (numCallbacks <= 0 && onAllDone != null)
                onAllDone(currentResult);
        }
    }
}
